using System.Text.Json;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>
/// The whole of a web video that may be *fetched*: its poster image, and only its poster
/// — the provider's player renders the video itself, so no stream is ever downloaded.
/// </summary>
public static class WebVideoThumbnail
{
    /// <summary>Downloads stop here — a runaway or hostile host must not be able to
    /// park unbounded memory.</summary>
    public const int MaxBytes = 4 * 1024 * 1024;

    /// <summary>The asset name a link's poster is bundled under.</summary>
    public static string FileName(WebVideoLink link)
    {
        ArgumentNullException.ThrowIfNull(link);
        return (link.Provider == WebVideoProvider.YouTube ? "youtube-" : "vimeo-") + link.Id + "-poster.jpg";
    }

    /// <summary>The already-bundled poster of <paramref name="link"/>, so re-running the
    /// author's action re-points at the copy the project already carries instead of
    /// downloading again.</summary>
    public static Asset? FindExisting(Project project, WebVideoLink link)
    {
        ArgumentNullException.ThrowIfNull(project);
        var name = FileName(link);
        return project.Assets.FirstOrDefault(
            a => string.Equals(a.OriginalName, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The poster URLs to try for a YouTube video id, best first: not every upload has
    /// the big thumbnails, hence the fallback chain — CDN paths, never a page fetch.
    /// </summary>
    public static IReadOnlyList<Uri> YouTubeCandidates(string id) =>
    [
        new Uri("https://i.ytimg.com/vi/" + id + "/maxresdefault.jpg"),
        new Uri("https://i.ytimg.com/vi/" + id + "/sddefault.jpg"),
        new Uri("https://i.ytimg.com/vi/" + id + "/hqdefault.jpg"),
    ];

    /// <summary>Vimeo names the poster through its oEmbed endpoint; <c>width</c> asks
    /// for a 1280 px rendition.</summary>
    public static Uri VimeoOEmbed(string id) => new(
        "https://vimeo.com/api/oembed.json?width=1280&url="
        + Uri.EscapeDataString("https://vimeo.com/" + id));

    /// <summary>The <c>thumbnail_url</c> of a Vimeo oEmbed document — and only one that
    /// points over HTTPS at Vimeo's image CDN (`*.vimeocdn.com`), never whatever a
    /// document chose to name. null when absent or foreign.</summary>
    public static Uri? ThumbnailFromOEmbed(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }
        try
        {
            using var doc = JsonDocument.Parse(json);
            // Any non-object root, a missing or non-string thumbnail_url, a relative URI, plain
            // http or a host outside vimeocdn.com all collapse to null.
            return doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty("thumbnail_url", out var v)
                && v.ValueKind == JsonValueKind.String
                && Uri.TryCreate(v.GetString(), UriKind.Absolute, out var thumb)
                && thumb.Scheme == Uri.UriSchemeHttps
                && (thumb.Host.EndsWith(".vimeocdn.com", StringComparison.OrdinalIgnoreCase)
                    || thumb.Host.Equals("vimeocdn.com", StringComparison.OrdinalIgnoreCase))
                ? thumb : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>True when <paramref name="b"/> starts like a JPEG, PNG or WebP image, so
    /// an error page served under a 200 or a hostile host's HTML is refused instead of
    /// bundled as a picture.</summary>
    public static bool LooksLikePicture(ReadOnlySpan<byte> b)
        => (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF)          // JPEG
            || (b.Length > 8 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47) // PNG
            || (b.Length > 12 && b[0] == 0x52 && b[1] == 0x49 && b[2] == 0x46 && b[3] == 0x46
                && b[8] == 0x57 && b[9] == 0x45 && b[10] == 0x42 && b[11] == 0x50);            // WebP

    /// <summary>
    /// A size-capped download of a link's poster through <paramref name="http"/>. Null on
    /// any failure — a missing poster, an offline box, any hostile reply — and the caller
    /// just inserts without a bundled poster.
    /// </summary>
    public static async Task<byte[]?> DownloadAsync(WebVideoLink link, HttpClient http,
                                                    CancellationToken cancel = default)
    {
        ArgumentNullException.ThrowIfNull(link);
        ArgumentNullException.ThrowIfNull(http);
        try
        {
            if (link.Provider == WebVideoProvider.YouTube)
            {
                // Candidates are tried in order and the first that passes the size and signature
                // checks wins; if all three fail there is no poster.
                foreach (var candidate in YouTubeCandidates(link.Id))
                {
                    if (await GetPictureAsync(http, candidate, cancel).ConfigureAwait(false) is { } art)
                    {
                        return art;
                    }
                }
                return null;
            }
            // The oEmbed reply is read whole with no size cap; only the image fetched after it is
            // limited to MaxBytes.
            using (var metadata = await http.GetAsync(VimeoOEmbed(link.Id), cancel).ConfigureAwait(false))
            {
                if (!metadata.IsSuccessStatusCode)
                {
                    return null;
                }
                var json = await metadata.Content.ReadAsStringAsync(cancel).ConfigureAwait(false);
                return ThumbnailFromOEmbed(json) is { } thumb
                    ? await GetPictureAsync(http, thumb, cancel).ConfigureAwait(false)
                    : null;
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException
                                        or IOException or InvalidOperationException)
        {
            // A failed or cancelled fetch just means no poster.
            return null;
        }
    }

    private static async Task<byte[]?> GetPictureAsync(HttpClient http, Uri url,
                                                       CancellationToken cancel)
    {
        // ResponseHeadersRead lets the declared length be checked before any body is read; an
        // absent Content-Length compares false and falls to the streamed cap below.
        using var reply = await http
            .GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel)
            .ConfigureAwait(false);
        if (!reply.IsSuccessStatusCode || reply.Content.Headers.ContentLength > MaxBytes)
        {
            return null;
        }
        await using var stream = await reply.Content.ReadAsStreamAsync(cancel).ConfigureAwait(false);
        using var ms = new MemoryStream();
        var buffer = new byte[81920];
        int read;
        while ((read = await stream.ReadAsync(buffer, cancel).ConfigureAwait(false)) > 0)
        {
            ms.Write(buffer, 0, read);
            // Checked after each write, so a body without a declared length, or one longer than
            // declared, is cut off at most one buffer past MaxBytes.
            if (ms.Length > MaxBytes)
            {
                return null;
            }
        }
        var bytes = ms.ToArray();
        // Anything under 2048 bytes is refused even with a valid signature, as is anything whose
        // first bytes are not JPEG, PNG or WebP.
        return bytes.Length >= 2048 && LooksLikePicture(bytes) ? bytes : null;
    }
}
