using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>
/// The single-file variant: <c>assets/</c> folded into the HTML as <c>data:</c> URIs, the script and
/// stylesheet inlined, so the whole course is one file the viewer opens directly. The two limits
/// bound what the single file will embed, and an asset left behind keeps its path and stays in
/// <c>assets/</c>, which is why that folder is kept whenever anything stays.
/// </summary>
public static class SingleFileBuild
{
    /// <summary>The largest asset folded into the HTML; a bigger one stays an <c>assets/</c> file.</summary>
    public const long MaxAssetBytes = 16L * 1024 * 1024;

    /// <summary>The most <c>assets/</c> may weigh in all for a single file; past it they stay.</summary>
    public const long MaxTotalBytes = 64L * 1024 * 1024;

    public sealed class Texts
    {
        public required string Story { get; set; }
        public required List<(string, string)> Variants { get; set; }
        public required string CourseCss { get; set; }
    }

    /// <summary>
    /// Folds each file of <paramref name="outDir"/>'s <c>assets/</c> that <paramref name="texts"/>
    /// reference into them as <c>data:</c> URIs, smallest first, and deletes it. A file stays when it
    /// is referenced by none of the texts or would push the HTML past <see cref="MaxAssetBytes"/> /
    /// <see cref="MaxTotalBytes"/>.
    /// </summary>
    public static (List<PublishSizeEntry> embedded, List<string> left) EmbedAssets(
        string outDir, Texts texts, ICollection<string> warnings)
    {
        var embedded = new List<PublishSizeEntry>();
        var left = new List<string>();
        var assetsDir = Path.Combine(outDir, "assets");
        if (!Directory.Exists(assetsDir)) return (embedded, left);

        long total = 0;
        var tooBig = 0;
        var overTotal = 0;
        // Files are taken smallest first, so the total limit admits as many files as possible
        // before it is reached. The ordinal name tie-break keeps the order the same from run to
        // run.
        foreach (var file in Directory.EnumerateFiles(assetsDir).Select(f => new FileInfo(f)).OrderBy(f => f.Length).ThenBy(f => f.Name, StringComparer.Ordinal))
        {
            // Texts refer to an asset by its escaped file name, so the match uses the same
            // escaping. For example, "a b.png" is looked for as "assets/a%20b.png".
            var reference = "assets/" + Uri.EscapeDataString(file.Name);
            // The lookahead needs a quote, parenthesis, '#' or '?' right after the name, so
            // "assets/a.png" is not matched inside "assets/a.png.bak". Because the delimiter is
            // not consumed, the replacement keeps it.
            var pattern = new Regex(Regex.Escape(reference) + "(?=[\"')#?])", RegexOptions.CultureInvariant);
            bool Referenced(string s) =>
                s.Contains(reference, StringComparison.Ordinal) && pattern.IsMatch(s);
            // A file no text refers to is skipped before the limits are checked, so it counts
            // toward neither warning and stays where it is.
            if (!(Referenced(texts.Story) || Referenced(texts.CourseCss) || texts.Variants.Any(v => Referenced(v.Item2))))
                continue;
            // This limit and the total are measured against the size on disk, not the base64
            // length, which is about a third larger.
            if (file.Length > MaxAssetBytes)
            {
                tooBig++;
                continue;
            }
            // A file that fails here is only counted and skipped, and the loop goes on to the next
            // file.
            if (total + file.Length > MaxTotalBytes)
            {
                overTotal++;
                continue;
            }

            var uri = "data:" + MimeType(file.Name) + ";base64," + Convert.ToBase64String(File.ReadAllBytes(file.FullName));
            string Rewrite(string s) =>
                !s.Contains(reference, StringComparison.Ordinal) ? s : pattern.Replace(s, _ => uri);
            texts.Story = Rewrite(texts.Story);
            texts.CourseCss = Rewrite(texts.CourseCss);
            // Each variant keeps its first item, and only the second item is rewritten.
            texts.Variants = texts.Variants.Select(v => (v.Item1, Rewrite(v.Item2))).ToList();
            total += file.Length;
            // The size recorded is the data URI's length, which is what this file adds to the
            // HTML.
            embedded.Add(new PublishSizeEntry("assets/" + file.Name, PublishSizeReport.KindOf(file.Name), uri.Length, null, Embedded: true));
            file.Delete();
            left.Add("assets/" + file.Name);
        }

        if (tooBig > 0)
            warnings.Add($"Single file: {tooBig} asset(s) over {PublishSizeReport.Format(MaxAssetBytes)} stay as separate files in assets/.");
        if (overTotal > 0)
            warnings.Add($"Single file: {overTotal} asset(s) stay as separate files in assets/ (more than {PublishSizeReport.Format(MaxTotalBytes)} of assets in all).");
        // These folders are only reported here; this method never embeds them.
        if (Directory.Exists(Path.Combine(assetsDir, "three")) || Directory.Exists(Path.Combine(outDir, "web")))
            warnings.Add("Single file: the 3D library and web packages stay as separate files next to index.html.");
        // An emptied assets folder goes.
        if (!Directory.EnumerateFileSystemEntries(assetsDir).Any()) Directory.Delete(assetsDir);
        return (embedded, left);
    }

    /// <summary>
    /// A data URI's media type, from a file's extension (a generic type where the format is unknown).
    /// </summary>
    public static string MimeType(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".gif" => "image/gif",
        ".webp" => "image/webp",
        ".avif" => "image/avif",
        ".svg" => "image/svg+xml",
        ".bmp" => "image/bmp",
        ".ico" => "image/x-icon",
        ".mp4" or ".m4v" => "video/mp4",
        ".webm" => "video/webm",
        ".ogv" => "video/ogg",
        ".mov" => "video/quicktime",
        ".mp3" => "audio/mpeg",
        ".wav" => "audio/wav",
        ".ogg" or ".opus" => "audio/ogg",
        ".m4a" or ".aac" => "audio/mp4",
        ".flac" => "audio/flac",
        ".woff" => "font/woff",
        ".woff2" => "font/woff2",
        ".ttf" => "font/ttf",
        ".otf" => "font/otf",
        ".glb" => "model/gltf-binary",
        ".gltf" => "model/gltf+json",
        ".vtt" => "text/vtt",
        ".json" => "application/json",
        ".pdf" => "application/pdf",
        ".htm" or ".html" => "text/html",
        _ => "application/octet-stream",
    };

    /// <summary>
    /// Escapes a script's text so it can sit inline without ending its element or opening a
    /// comment: <c>&lt;\/script</c> for a script end, <c>&lt;\!--</c> for a comment start.
    /// </summary>
    public static string InlineScript(string js) =>
        Regex.Replace(js, @"</(script)", @"<\/$1", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
             .Replace("<!--", @"<\!--", StringComparison.Ordinal);

    /// <summary>
    /// The same for a stylesheet's text: <c>&lt;\/style</c> for an end that would end the element.
    /// </summary>
    public static string InlineStyle(string css) =>
        Regex.Replace(css, @"</(style)", @"<\/$1", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
