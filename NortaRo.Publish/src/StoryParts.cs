using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace NortaRo.Publish;

/// <summary>
/// The packaged course data as scripts the browser fetches: one root script and one part script per slide.
/// </summary>
public static class StoryParts
{
    public const string SlidesFolder = "slides";

    public const int EagerPartLimit = 40;
    public const string Registry = "CF_PARTS";

    /// <summary>The slide fields that are moved out into a slide's part script.</summary>
    public static readonly IReadOnlyList<string> PartKeys = ["layers", "events"];

    public static string RootPath(string? languageCode = null) => languageCode is null ? "story.js" : $"story.{SafeCode(languageCode)}.js";

    public static string PartPath(int index, string? languageCode = null) => $"{SlidesFolder}/{(languageCode is null ? "" : SafeCode(languageCode) + "/")}{(index + 1).ToString(CultureInfo.InvariantCulture)}.js";

    /// <summary>
    /// Cuts a document's oversized fields out into one script each, in the package-local convention (a <c>part</c> path and a
    /// <c>partHash</c> content hash on the node). Every slide without a <c>draw</c> field becomes its own script; slide order is kept.
    /// </summary>
    public static IReadOnlyList<DataFile> Split(string storyJson, string? languageCode = null)
    {
        if (JsonNode.Parse(storyJson)?.AsObject() is not { } story)
            throw new InvalidDataException("The story is not a JSON object.");

        List<DataFile> files = [];

        if (story[SlidesFolder] is JsonArray slides)
            for (int i = 0; i < slides.Count; i++)
                if (slides[i] is JsonObject slide && !slide.ContainsKey("draw"))
                {
                    string path = PartPath(i, languageCode);
                    JsonObject node = new() { ["id"] = slide["id"]?.DeepClone() };

                    foreach (string key in PartKeys)
                        if (slide[key] is JsonNode value)
                        {
                            slide.Remove(key);
                            node[key] = value;
                        }

                    string script = Script(path, node.ToJsonString(NortaRo.Core.IO.JsonFormats.CompactRelaxed));

                    slide["part"] = path;
                    slide["partHash"] = ShortHash(script);
                    files.Add(new DataFile(path, script));
                }

        string rootPath = RootPath(languageCode);
        story["storyFormat"] = 2;
        files.Add(new DataFile(rootPath, Script(rootPath, story.ToJsonString(NortaRo.Core.IO.JsonFormats.CompactRelaxed))));
        return files;
    }

    public static string Script(string key, string json) =>
        $"/* NortaRo course data: generated, do not edit. */\n(window.{Registry}=window.{Registry}||{{}})[\"{key}\"]={EscapeScript(json)};\n";

    /// <summary>Reads a script back ("<c>(window.CF_PARTS=...)["key"]=json;</c>"); <c>null</c> when it is not one of ours.</summary>
    public static JsonObject? ReadScript(string script, out string? key)
    {
        key = null;
        const string prefix = $"(window.{Registry}=window.{Registry}||{{}})[\"";
        int start = script.IndexOf(prefix, StringComparison.Ordinal);
        if (start < 0)
            return null;

        int keyStart = start + prefix.Length, keyEnd = script.IndexOf("\"]=", keyStart, StringComparison.Ordinal);
        if (keyEnd < 0)
            return null;

        key = script[keyStart..keyEnd];
        string json = script[(keyEnd + 3)..].TrimEnd().TrimEnd(';');
        try { return JsonNode.Parse(json) as JsonObject; } catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>Reassembles one root document from the root script and every part it names, beside the folder they were packaged under.</summary>
    public static JsonObject? Join(string packageFolder, string? languageCode = null)
    {
        string rootPath = Path.Combine(packageFolder, RootPath(languageCode));
        if (!File.Exists(rootPath))
            return null;

        JsonObject root = ReadScript(File.ReadAllText(rootPath), out _) ?? throw new InvalidDataException($"{RootPath(languageCode)} is not a course data script.");
        root.Remove("storyFormat");
        JsonArray slides = root[SlidesFolder] as JsonArray ?? [];

        foreach (JsonObject slide in slides.OfType<JsonObject>())
            if (slide["part"]?.GetValue<string>() is { } path)
            {
                slide.Remove("part");
                slide.Remove("partHash");
                JsonObject extra = ReadScript(File.ReadAllText(Path.Combine(packageFolder, path.Replace('/', Path.DirectorySeparatorChar))), out _)
                    ?? throw new InvalidDataException($"{path} is not a course data script.");
                foreach (string key in PartKeys)
                    if (extra[key] is JsonNode value)
                    {
                        extra.Remove(key);
                        slide[key] = value;
                    }
            }

        return root;
    }

    /// <summary>A short content hash (lower-case hexadecimal), short enough for a cache key and for humans.</summary>
    public static string ShortHash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).Substring(0, 12).ToLowerInvariant();

    /// <summary>One data file for a package: its package-relative path and its complete, self-registering script.</summary>
    public sealed record DataFile(string Path, string Script);

    internal static string EscapeScript(string json) => json.Replace("<", "\\u003c").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");

    private static string SafeCode(string code) => new(code.Where(c => char.IsAsciiLetterOrDigit(c) || c == '-').ToArray());
}
