using System.Text;
using System.Text.Json.Nodes;
using NortaRo.Core.IO;
using NortaRo.Core.Media;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>
/// The checks a template package (untrusted input) passes on its way in: safe entry paths,
/// asset types whose bytes match their extension, cleaned SVG, script actions counted or
/// removed, external links listed, and fresh ids through every part.
/// </summary>
public static class TemplateSanitizer
{
    /// <summary>The asset file types a package may carry (lower case, with the dot).</summary>
    public static IReadOnlySet<string> AssetExtensions { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp", ".svg",
        ".mp3", ".wav", ".ogg", ".m4a", ".aac", ".mp4", ".webm", ".mov", ".m4v",
        ".woff", ".woff2", ".ttf", ".otf", ".glb", ".json", ".vtt", ".srt",
    };

    /// <summary>Why an entry path is unsafe (absolute, parent folders, control or reserved
    /// characters, too long); null when it is fine.</summary>
    public static string? CheckPath(string name)
    {
        if (string.IsNullOrEmpty(name)) return "has no name";
        if (name.Length > 260) return "has a path that is too long";
        if (name.StartsWith('/') || name.StartsWith('\\') || (name.Length > 1 && name[1] == ':')) return "has an absolute path";
        if (name.Contains('\\')) return "uses backslashes";
        if (name.Split('/').Any(p => p is ".." or ".")) return "points outside the package";
        if (name.Contains("//", StringComparison.Ordinal)) return "has an empty folder name";
        if (name.Any(c => char.IsControl(c) || c is ':' or '*' or '?' or '"' or '<' or '>' or '|')) return "has characters that are not allowed";
        return null;
    }

    /// <summary>Whether the first bytes are those of a file of type <paramref name="ext"/>.</summary>
    public static bool MagicMatches(string ext, byte[] bytes)
    {
        bool At(int offset, params byte[] sig) => bytes.Length >= offset + sig.Length && bytes.AsSpan(offset, sig.Length).SequenceEqual(sig);
        bool Ascii(int offset, string sig) => At(offset, Encoding.ASCII.GetBytes(sig));
        string Head() => Encoding.UTF8.GetString(bytes, 0, Math.Min(bytes.Length, 1024)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
        return ext.ToLowerInvariant() switch
        {
            ".png" => At(0, 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A),
            ".jpg" or ".jpeg" => At(0, 0xFF, 0xD8, 0xFF),
            ".gif" => Ascii(0, "GIF87a") || Ascii(0, "GIF89a"),
            ".webp" => Ascii(0, "RIFF") && Ascii(8, "WEBP"),
            ".bmp" => Ascii(0, "BM"),
            ".svg" => Head().StartsWith('<') && Encoding.UTF8.GetString(bytes, 0, Math.Min(bytes.Length, 4096)).Contains("<svg", StringComparison.OrdinalIgnoreCase),
            ".mp3" => Ascii(0, "ID3") || (bytes.Length > 1 && bytes[0] == 0xFF && (bytes[1] & 0xE0) == 0xE0),
            ".wav" => Ascii(0, "RIFF") && Ascii(8, "WAVE"),
            ".ogg" => Ascii(0, "OggS"),
            ".aac" => Ascii(0, "ADIF") || (bytes.Length > 1 && bytes[0] == 0xFF && (bytes[1] & 0xF6) == 0xF0),
            ".m4a" or ".mp4" or ".mov" or ".m4v" => Ascii(4, "ftyp") || Ascii(4, "moov") || Ascii(4, "wide") || Ascii(4, "mdat"),
            ".webm" => At(0, 0x1A, 0x45, 0xDF, 0xA3),
            ".woff" => Ascii(0, "wOFF"),
            ".woff2" => Ascii(0, "wOF2"),
            ".ttf" => At(0, 0x00, 0x01, 0x00, 0x00) || Ascii(0, "true"),
            ".otf" => Ascii(0, "OTTO"),
            ".glb" => Ascii(0, "glTF"),
            ".json" => Head() is { Length: > 0 } h && h[0] is '{' or '[',
            ".vtt" => Head().StartsWith("WEBVTT", StringComparison.Ordinal),
            ".srt" => Head() is { Length: > 0 } s && char.IsAsciiDigit(s[0]),
            _ => false,
        };
    }

    /// <summary>The SVG with scripts, handlers and outside references removed; null (with
    /// <paramref name="why"/>) when it is not a readable SVG.</summary>
    public static byte[]? SanitizeSvg(byte[] bytes, out string why, out int removed)
    {
        removed = 0;
        try
        {
            var info = SvgSanitizer.Sanitize(Encoding.UTF8.GetString(bytes));
            removed = info.Removed.Count;
            why = string.Empty;
            return Encoding.UTF8.GetBytes(info.Svg);
        }
        catch (InvalidDataException ex)
        {
            why = ex.Message.TrimEnd('.');
            return null;
        }
    }

    private static IEnumerable<TriggerAction> Actions(Slide slide) => slide.AllTriggers().SelectMany(t => t.AllActions());

    /// <summary>How many script (JavaScript) actions the slide's triggers hold.</summary>
    public static int CountScripts(Slide slide) => Actions(slide).Count(a => a is ExecuteJavaScriptAction);

    /// <summary>Removes every script action: a trigger whose main action is a script goes; script
    /// actions in its other branches are dropped.</summary>
    public static void StripScripts(Slide slide)
    {
        foreach (var layer in slide.AllLayers())
        {
            foreach (var t in layer.Triggers.Where(t => t.Action is ExecuteJavaScriptAction).ToList())
                layer.Triggers.Remove(t);
            foreach (var t in layer.Triggers)
            {
                if (t.ElseActions.Any(a => a is ExecuteJavaScriptAction))
                    t.ElseActions = t.ElseActions.Where(a => a is not ExecuteJavaScriptAction).ToList();
                if (t.ElseIfs.Any(b => b.Actions.Any(a => a is ExecuteJavaScriptAction)))
                    t.ElseIfs = t.ElseIfs.Select(b => b with { Actions = b.Actions.Where(a => a is not ExecuteJavaScriptAction).ToList() }).ToList();
            }
        }
    }

    /// <summary>The outside web addresses the slide opens or embeds (links, web objects, web media).</summary>
    public static IEnumerable<string> ExternalUrls(Slide slide)
    {
        static bool Web(string? url) => url is not null
            && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            && url.Length > "https://".Length;
        var urls = new List<string>();
        foreach (var a in Actions(slide).OfType<JumpToUrlAction>())
            if (Web(a.Url)) urls.Add(a.Url);
        foreach (var o in slide.AllObjects())
        {
            if (o is WebObject w && Web(w.Url)) urls.Add(w.Url!);
            if (o is MediaObject m && Web(m.Url)) urls.Add(m.Url);
        }
        return urls.Distinct(StringComparer.Ordinal);
    }

    /// <summary>Gives every generated "id" in the nodes a new id and rewrites every reference to it
    /// across all of them, so the parts keep pointing at each other. Readable ids (such as
    /// "title") are kept. Returns the old → new map.</summary>
    public static Dictionary<string, string> RegenerateIds(IEnumerable<JsonNode> nodes, Func<string>? newId = null)
    {
        newId ??= Ids.New;
        var list = nodes.ToList();
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var n in list) Collect(n, map, newId);
        foreach (var n in list) Remap(n, map);
        return map;
    }

    /// <summary>The same for one node.</summary>
    public static Dictionary<string, string> RegenerateIds(JsonNode node, Func<string>? newId = null) => RegenerateIds([node], newId);

    private static void Collect(JsonNode? node, Dictionary<string, string> map, Func<string> newId)
    {
        switch (node)
        {
            case JsonObject o:
                foreach (var (k, v) in o)
                {
                    if (k == "id" && v is JsonValue jv && jv.TryGetValue<string>(out var id)
                        && !ModelCloner.IsSemanticId(id) && !map.ContainsKey(id))
                    {
                        map[id] = newId();
                        continue;
                    }
                    Collect(v, map, newId);
                }
                break;
            case JsonArray a:
                foreach (var v in a) Collect(v, map, newId);
                break;
        }
    }

    private static void Remap(JsonNode? node, Dictionary<string, string> map)
    {
        switch (node)
        {
            case JsonObject o:
                foreach (var k in o.Select(kv => kv.Key).ToList())
                {
                    // The type discriminator is never an id.
                    if (k == "$type") continue;
                    var v = o[k];
                    if (v is JsonValue jv && jv.TryGetValue<string>(out var s) && map.TryGetValue(s, out var mapped)) o[k] = mapped;
                    else Remap(v, map);
                }
                break;
            case JsonArray a:
                for (var i = 0; i < a.Count; i++)
                    if (a[i] is JsonValue jv && jv.TryGetValue<string>(out var s) && map.TryGetValue(s, out var mapped)) a[i] = mapped;
                    else Remap(a[i], map);
                break;
        }
    }
}
