using System.Globalization;
using System.Text.RegularExpressions;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>
/// What an author pasted as "video" instead of a file: a YouTube or Vimeo link. The
/// lesson then plays the provider's own stream in the provider's embedded player. The
/// project stores the link and nothing else. A host that is neither provider, or an id
/// of the wrong shape, is not guessed at: the parse yields no link at all.
/// </summary>
public static partial class WebVideo
{
    /// <summary>The id grammars: an id is spliced into player and poster URLs, so it must
    /// not be able to carry a path or query of its own.</summary>
    [GeneratedRegex("^[A-Za-z0-9_-]{11}$")] private static partial Regex YouTubeId();
    /// <summary>
    /// Three to twelve digits only, so a Vimeo id can carry no slash, query or fragment into the
    /// player or oEmbed URLs it is spliced into.
    /// </summary>
    [GeneratedRegex("^\\d{3,12}$")] private static partial Regex VimeoId();

    /// <summary>Start offsets such as <c>90</c>, <c>90s</c>, <c>1m30s</c> or
    /// <c>1h2m3s</c>.</summary>
    [GeneratedRegex("^(?:(?<h>\\d+)h)?(?:(?<m>\\d+)m)?(?:(?<s>\\d+)s?)?$")]
    private static partial Regex TimeSpec();

    /// <summary>
    /// <paramref name="url"/> as a provider video, or null when it is not one.
    /// </summary>
    public static WebVideoLink? Parse(string url)
    {
        var candidate = (url ?? string.Empty).Trim();
        if (candidate.Length == 0)
        {
            return null;
        }
        // A scheme-less "youtu.be/id" is still an address, not an error. https is the
        // assumption — a scheme that was *typed* as something else still fails the scheme test below.
        if (!candidate.Contains("://", StringComparison.Ordinal))
        {
            candidate = "https://" + candidate;
        }
        if (!Uri.TryCreate(candidate, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
        {
            return null;
        }
        // `www.`/`m.` are authorings of the same service, not different ones; only a
        // *leading* one is stripped, so `evilyoutube.com` stays unknown.
        var host = uri.Host.ToLowerInvariant();
        if (host.StartsWith("www.", StringComparison.Ordinal))
        {
            host = host[4..];
        }
        if (host.StartsWith("m.", StringComparison.Ordinal))
        {
            host = host[2..];
        }
        var segments = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var query = ParseQuery(uri.Query);
        // A query t wins over start, and both win over a #t= fragment; an absent or unreadable
        // value yields 0, meaning no start offset.
        var start = ParseTime(query.GetValueOrDefault("t") ?? query.GetValueOrDefault("start") ?? Fragment(uri.Fragment));

        string? id = null;
        switch (host)
        {
            case "youtube.com":
            case "youtube-nocookie.com":
            case "music.youtube.com":
                // Only the canonical watch URL and paths whose kind is `v`, `embed`,
                // `shorts` or `live`, followed by the id, are accepted.
                {
                    // Only a path of exactly "watch" reads the v query key; "/watch/extra" falls
                    // through and yields no id.
                    if (segments is ["watch"])
                    {
                        id = query.GetValueOrDefault("v");
                    }
                    else if (segments.Length >= 2
                        && segments[0] is "v" or "embed" or "shorts" or "live")
                    {
                        id = segments[1];
                    }
                    // The id from either form must match the eleven-character grammar, so a
                    // missing v key or a longer path piece gives null rather than a link.
                    var parsedYouTubeId = id != null && YouTubeId().IsMatch(id) ? id : null;
                    return parsedYouTubeId != null
                        ? new WebVideoLink(WebVideoProvider.YouTube, parsedYouTubeId, start)
                        : null;
                }
            case "youtu.be" when segments.Length >= 1:
                id = segments[0];
                var parsedYouTuBeId = id != null && YouTubeId().IsMatch(id) ? id : null;
                return parsedYouTuBeId != null
                    ? new WebVideoLink(WebVideoProvider.YouTube, parsedYouTuBeId, start)
                    : null;
            case "vimeo.com":
                // The last numeric segment is the id: /123 and /channels/staffpicks/123
                // name the same Vimeo video.
                id = segments.LastOrDefault(VimeoId().IsMatch);
                return id != null ? new WebVideoLink(WebVideoProvider.Vimeo, id, start) : null;
            case "player.vimeo.com":
                // The player host accepts only "/video/{id}"; anything else under it is not
                // treated as a video.
                id = segments.Length >= 2 && segments[0] == "video" ? segments[1] : null;
                return id != null && VimeoId().IsMatch(id)
                    ? new WebVideoLink(WebVideoProvider.Vimeo, id, start)
                    : null;
            default:
                return null;
        }
    }

    /// <summary>
    /// A project object for <paramref name="link"/> (<see cref="VideoObject"/>): an empty
    /// <see cref="MediaObject.AssetId"/> plus a <see cref="MediaObject.Url"/> that names
    /// the stream is how the lesson tells a web video from a file the project bundles.
    /// The link's start offset becomes the object's trim start.
    /// </summary>
    public static VideoObject CreateObject(WebVideoLink link, Slide slide,
                                           double slideWidth, string name)
    {
        ArgumentNullException.ThrowIfNull(link);
        // The placeholder Asset only feeds RecordedVideo.Create; the AssetId it sets is cleared
        // right after, since an empty AssetId is what marks a web video.
        var video = RecordedVideo.Create(new Asset(), slide, slideWidth, name, 0);
        video.AssetId = null;
        video.Url = link.WatchUrl;
        // A zero start leaves TrimStart as Create set it rather than writing 0 over it.
        if (link.Start > 0)
        {
            video.TrimStart = link.Start;
        }
        return video;
    }

    /// <summary>The link a project object plays, or null when it plays a file (or is
    /// not a video at all).</summary>
    public static WebVideoLink? Of(MediaObject m)
        => m is VideoObject && m.AssetId == null ? Parse(m.Url) : null;

    /// <summary>
    /// The address the embedded player is pointed at: the provider's embed URL, not the
    /// watch URL, carrying the object's controls, mute, loop and trim settings.
    /// <c>rel=0</c> keeps YouTube's related videos to the same channel.
    /// </summary>
    public static string EmbedUrl(WebVideoLink link, MediaObject m)
    {
        ArgumentNullException.ThrowIfNull(link);
        ArgumentNullException.ThrowIfNull(m);
        // An author-set trim start overrides the start carried in the link; the link's start is
        // used only when the trim is 0 or less.
        var start = m.TrimStart > 0 ? m.TrimStart : link.Start;
        var query = new List<string>();
        if (link.Provider == WebVideoProvider.YouTube)
        {
            query.Add("enablejsapi=1");
            query.Add("rel=0");
            query.Add("playsinline=1");
            if (!m.ShowControls) query.Add("controls=0");
            if (m.Muted) query.Add("mute=1");
            if (m.Loop)
            {
                query.Add("loop=1");
                // YouTube's player only loops a single embedded video when that video is also
                // named as its playlist, hence the id repeated here.
                query.Add("playlist=" + link.Id);
            }
            if (start > 0) query.Add("start=" + Seconds(start));
            // An end at or before the start is dropped, so the player never receives an empty or
            // inverted range; e.g. start 90, end 60 sends only start=90.
            if (m.TrimEnd is { } end && end > start) query.Add("end=" + Seconds(end));
            return "https://www.youtube-nocookie.com/embed/" + link.Id + "?" + string.Join('&', query);
        }
        // `dnt` asks Vimeo's player not to track the viewer.
        query.Add("api=1");
        query.Add("dnt=1");
        if (!m.ShowControls) query.Add("controls=0");
        if (m.Muted) query.Add("muted=1");
        if (m.Loop) query.Add("loop=1");
        var player = "https://player.vimeo.com/video/" + link.Id + "?" + string.Join('&', query);
        // Vimeo takes the start as a "#t=90s" fragment rather than a query key; a fractional 90.7
        // still becomes 90s.
        return start > 0 ? player + "#t=" + Seconds(start) + "s" : player;
    }

    /// <summary>Whole seconds, rounded down.</summary>
    private static string Seconds(double s)
        => ((long)Math.Floor(s)).ToString(CultureInfo.InvariantCulture);

    private static string? Fragment(string fragment)
        => fragment.StartsWith("#t=", StringComparison.Ordinal) ? fragment[3..] : null;

    /// <summary>`90`, `90s`, `1m30s` → seconds; anything unreadable → 0.</summary>
    public static double ParseTime(string? value)
    {
        // A group that holds more digits than fit in an int, for example a very long "t" value,
        // reads as 0.
        static int G(Match m, string n) => m.Groups[n].Success
            && int.TryParse(m.Groups[n].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var v) ? v : 0;

        if (string.IsNullOrWhiteSpace(value))
        {
            return 0;
        }
        // The whole value must match; "1m30s" is 60 + 30 = 90, a bare "90" counts as seconds, and
        // "1:30" or "abc" gives 0.
        var match = TimeSpec().Match(value.Trim().ToLowerInvariant());
        return match.Success ? G(match, "h") * 3600 + G(match, "m") * 60 + G(match, "s") : 0;
    }

    /// <summary>First occurrence of a key wins — a later duplicate is ignored.</summary>
    private static Dictionary<string, string> ParseQuery(string query)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var cut = pair.IndexOf('=');
            // A pair without '=' still records its key, with an empty value.
            var key = Uri.UnescapeDataString(cut < 0 ? pair : pair[..cut]);
            if (!result.ContainsKey(key))
            {
                // Form-encoding '+' becomes a space before unescaping, so a literal plus must
                // arrive as %2B.
                result[key] = cut < 0 ? string.Empty
                    : Uri.UnescapeDataString(pair[(cut + 1)..].Replace('+', ' '));
            }
        }
        return result;
    }
}
