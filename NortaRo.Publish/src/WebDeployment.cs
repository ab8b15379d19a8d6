using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace NortaRo.Publish;

/// <summary>
/// Prepares a published folder for a web server (<see cref="PublishWebOptions"/>): the page's robots and
/// content-security meta tags, content-hashed file names for long caching, and assets served from another address.
/// </summary>
public static class WebDeployment
{
    /// <summary>The files whose names get a content hash: the scripts and styles the page loads.</summary>
    private static bool IsHashed(string path) =>
        path is "player.js" or "player.css" or "course.css" ||
        (path.StartsWith("story", StringComparison.Ordinal) && path.EndsWith(".js", StringComparison.Ordinal)) ||
        (path.StartsWith(StoryParts.SlidesFolder + "/", StringComparison.Ordinal) && path.EndsWith(".js", StringComparison.Ordinal)) ||
        (path.StartsWith(PlayerPackaging.ModulesFolder + "/", StringComparison.Ordinal) && path.EndsWith(".js", StringComparison.Ordinal));

    /// <summary>
    /// The asset base address as the publisher uses it: null when blank, otherwise an absolute http(s) address that ends
    /// in '/'.
    /// </summary>
    /// <exception cref="ArgumentException">The address is not an absolute http or https address.</exception>
    public static string? NormalizeBaseUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        var trimmed = url.Trim();
        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            throw new ArgumentException("The asset base URL must be an absolute http:// or https:// address.", nameof(url));
        }

        if (!string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
        {
            throw new ArgumentException("The asset base URL cannot have a query or a fragment.", nameof(url));
        }

        return trimmed.EndsWith('/') ? trimmed : trimmed + "/";
    }

    /// <summary>Whether the course runs author scripts, which a content security policy must then allow.</summary>
    public static bool NeedsEval(string storyJson) =>
        storyJson.Contains("\"executeJavaScript\"", StringComparison.Ordinal);

    /// <summary>The page's extra head elements for <paramref name="web"/>; null when there are none (a preview, or no
    /// option set). A single file keeps everything inline, so its policy allows inline code and data addresses only.</summary>
    public static string? HeadMeta(PublishWebOptions? web, bool needsEval, bool singleFile, bool production)
    {
        if (web == null || !production)
        {
            return null;
        }

        var sb = new StringBuilder();
        if (web.NoIndex)
        {
            sb.Append("<meta name=\"robots\" content=\"noindex, nofollow\">\n");
        }

        if (web.ContentSecurityPolicy)
        {
            var self = singleFile ? "'none'" : "'self'";
            var remote = NormalizeBaseUrl(web.AssetBaseUrl) is { } baseUrl && !singleFile
                ? " " + new Uri(baseUrl).GetLeftPart(UriPartial.Authority)
                : string.Empty;
            var policy = $"default-src {self}{remote}; " +
                $"script-src {(singleFile ? "" : "'self' ")}'unsafe-inline'{(needsEval ? " 'unsafe-eval'" : "")}{remote}; " +
                $"style-src {(singleFile ? "" : "'self' ")}'unsafe-inline'{remote}; " +
                $"img-src {(singleFile ? "" : "'self' ")}data: blob:{remote}; " +
                $"media-src {(singleFile ? "" : "'self' ")}data: blob:{remote}; " +
                $"font-src {(singleFile ? "" : "'self' ")}data:{remote}; " +
                "frame-src https:; connect-src 'self' https:; object-src 'none'; base-uri 'none'";
            sb.Append("<meta http-equiv=\"Content-Security-Policy\" content=\"").Append(WebUtility.HtmlEncode(policy)).Append("\">\n");
        }

        return sb.Length == 0 ? null : sb.ToString();
    }

    /// <summary>
    /// Renames the page's scripts and styles to content-hashed names and points every reference at them, then points
    /// the references to <c>assets/</c> at the asset base address. <paramref name="files"/> is updated to the new names.
    /// </summary>
    public static void Apply(string outDir, PublishWebOptions web, List<string> files)
    {
        var baseUrl = NormalizeBaseUrl(web.AssetBaseUrl);
        var texts = files.Where(f => f == "index.html" || f.EndsWith(".js", StringComparison.Ordinal) || f.EndsWith(".css", StringComparison.Ordinal))
            .Distinct(StringComparer.Ordinal).ToList();

        if (baseUrl != null)
        {
            foreach (var file in texts)
            {
                var path = Path.Combine(outDir, file.Replace('/', Path.DirectorySeparatorChar));
                var text = File.ReadAllText(path);
                var changed = text.Replace("\"assets/", "\"" + baseUrl + "assets/", StringComparison.Ordinal)
                    .Replace("(assets/", "(" + baseUrl + "assets/", StringComparison.Ordinal)
                    .Replace("'assets/", "'" + baseUrl + "assets/", StringComparison.Ordinal);
                if (!ReferenceEquals(changed, text) && changed != text)
                {
                    File.WriteAllText(path, changed, new UTF8Encoding(false));
                }
            }
        }

        if (!web.HashFileNames)
        {
            return;
        }

        // Parts first, then the root scripts that name them, then the page: a file is hashed after every file it names.
        var renames = new Dictionary<string, string>(StringComparer.Ordinal);
        var order = files.Where(IsHashed).Distinct(StringComparer.Ordinal)
            .OrderBy(f => f.Contains('/') ? 0 : f.StartsWith("story", StringComparison.Ordinal) ? 1 : 2).ToList();
        foreach (var file in order)
        {
            var path = Path.Combine(outDir, file.Replace('/', Path.DirectorySeparatorChar));
            var text = Rewrite(File.ReadAllText(path), renames);
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..10].ToLowerInvariant();
            var hashed = Path.ChangeExtension(file, hash + Path.GetExtension(file));
            File.WriteAllText(Path.Combine(outDir, hashed.Replace('/', Path.DirectorySeparatorChar)), text, new UTF8Encoding(false));
            File.Delete(path);
            renames[file] = hashed;
        }

        var index = Path.Combine(outDir, "index.html");
        if (File.Exists(index))
        {
            File.WriteAllText(index, Rewrite(File.ReadAllText(index), renames), new UTF8Encoding(false));
        }

        for (var i = 0; i < files.Count; i++)
        {
            if (renames.TryGetValue(files[i], out var renamed))
            {
                files[i] = renamed;
            }
        }
    }

    /// <summary>Points quoted references to renamed files at their new names (a <c>?v=</c> cache key is dropped, the
    /// hash in the name takes its place).</summary>
    private static string Rewrite(string text, IReadOnlyDictionary<string, string> renames)
    {
        foreach (var (from, to) in renames)
        {
            foreach (var q in new[] { '"', '\'' })
            {
                var start = 0;
                while ((start = text.IndexOf(q + from, start, StringComparison.Ordinal)) >= 0)
                {
                    var end = start + 1 + from.Length;
                    if (end < text.Length && text[end] == '?')
                    {
                        var close = text.IndexOf(q, end);
                        if (close > end)
                        {
                            text = text[..(start + 1)] + to + text[close..];
                            start += to.Length;
                            continue;
                        }
                    }

                    if (end < text.Length && text[end] == q)
                    {
                        text = text[..(start + 1)] + to + text[end..];
                        start += to.Length;
                        continue;
                    }

                    start = end;
                }
            }
        }

        return text;
    }
}
