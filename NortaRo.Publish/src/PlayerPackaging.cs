using System.Text;
using System.Text.Json.Nodes;
using NortaRo.Player;

namespace NortaRo.Publish;

/// <summary>How the web player's script ships.</summary>
public enum PlayerPackagingMode
{
    /// <summary>One <c>player.js</c> with every feature (previews, and publishes that do not split the player).</summary>
    Monolithic,
    /// <summary>A core <c>player.js</c> plus one module file under <c>modules/</c> per feature the course uses.</summary>
    SplitFiles,
    /// <summary>One script inlined in the page, with only the features the course uses.</summary>
    SingleFile,
}

/// <summary>The player scripts of one publish: the core script, its feature modules and the packager's warnings.
/// <see cref="CoreOriginalBytes"/> is the core's size before minifying, null when it was not minified.</summary>
public sealed record PlayerBundle(
    string CoreScript,
    long? CoreOriginalBytes,
    IReadOnlyList<PlayerModuleFile> Modules,
    IReadOnlyList<string> Warnings);

/// <summary>Builds the player scripts a publish ships (<see cref="PlayerFeatures"/>).</summary>
public static class PlayerPackaging
{
    /// <summary>The folder the feature modules are written to.</summary>
    public const string ModulesFolder = "modules";

    /// <summary>The player for a course that uses <paramref name="features"/>, packaged as <paramref name="mode"/>.</summary>
    public static PlayerBundle Build(IEnumerable<string> features, PlayerPackagingMode mode, bool minify)
    {
        var warnings = new List<string>();
        var used = features.Where(f => PlayerFeatures.All.Any(p => p.Id == f)).Distinct(StringComparer.Ordinal)
            .OrderBy(f => f, StringComparer.Ordinal).ToList();
        string core;
        var modules = new List<PlayerModuleFile>();
        switch (mode)
        {
            case PlayerPackagingMode.SingleFile:
                core = PlayerFeatures.BuildCoreScript(used);
                break;
            case PlayerPackagingMode.SplitFiles:
                var scripts = used.Select(PlayerFeatures.BuildModuleScript).ToList();
                var files = scripts.ToDictionary(s => s.Feature, s => ModulesFolder + "/" + s.Feature + ".js", StringComparer.Ordinal);
                core = PlayerFeatures.BuildCoreScript([], files, scripts.SelectMany(s => s.Imports));
                foreach (var script in scripts)
                {
                    var (text, original) = Minified(files[script.Feature], script.Script, minify, warnings);
                    modules.Add(new PlayerModuleFile(script.Feature, files[script.Feature], text, original));
                }

                break;
            default:
                core = PlayerResources.ReadText(PlayerResources.PlayerJs);
                break;
        }

        var (coreText, coreOriginal) = Minified(PlayerResources.PlayerJs, core, minify, warnings);
        return new PlayerBundle(coreText, coreOriginal, modules, warnings);
    }

    private static (string Text, long? OriginalBytes) Minified(string name, string script, bool minify, List<string> warnings)
    {
        if (!minify)
        {
            return (script, null);
        }

        var (text, warning) = PublishMinifier.Js(script, name);
        if (warning != null)
        {
            warnings.Add(warning);
            return (text, null);
        }

        return (text, Encoding.UTF8.GetByteCount(script));
    }
}

/// <summary>Finds the player features a story uses.</summary>
public static class PlayerFeatureScan
{
    /// <summary>Object kinds that need a feature of their own.</summary>
    private static readonly Dictionary<string, string> s_kinds = new(StringComparer.Ordinal)
    {
        ["chart"] = "chart",
        ["diagram"] = "diagram",
        ["equation"] = "equation",
        ["dial"] = "dial",
        ["panorama"] = "panorama",
        ["lottie"] = "lottie",
        ["model3d"] = "model3d",
    };

    /// <summary>Object fields that need a feature of their own.</summary>
    private static readonly Dictionary<string, string> s_fields = new(StringComparer.Ordinal)
    {
        ["video360"] = "panorama",
        ["chroma"] = "videofx",
        ["sign"] = "videofx",
        ["answerObjects"] = "answerobjects",
        ["choiceObjects"] = "answerobjects",
    };

    /// <summary>The features <paramref name="story"/> uses, sorted; they are also written into the story as
    /// <c>features</c>, so the player knows which modules to load.</summary>
    public static IReadOnlyList<string> Stamp(JsonObject story)
    {
        var found = new SortedSet<string>(StringComparer.Ordinal);
        Visit(story, found);
        story["features"] = new JsonArray(found.Select(f => (JsonNode)JsonValue.Create(f)!).ToArray());
        return found.ToList();
    }

    private static void Visit(JsonNode? node, SortedSet<string> found)
    {
        switch (node)
        {
            case JsonObject o:
                if (o["kind"] is JsonValue kind && kind.TryGetValue<string>(out var k) && s_kinds.TryGetValue(k, out var byKind))
                {
                    found.Add(byKind);
                }

                // A drag interaction made of slide objects is played by the freeform feature.
                if (o["drag"] is JsonObject drag && drag["objects"] is JsonValue objects && objects.TryGetValue<bool>(out var free) && free)
                {
                    found.Add("freeform");
                }

                foreach (var (key, value) in o)
                {
                    if (s_fields.TryGetValue(key, out var byField) && value != null)
                    {
                        found.Add(byField);
                    }

                    Visit(value, found);
                }

                break;
            case JsonArray a:
                foreach (var item in a)
                {
                    Visit(item, found);
                }

                break;
        }
    }
}

/// <summary>Whitespace and comment minifying of the published scripts and styles. Each returns the text and a
/// warning; on a warning the text is the input unchanged.</summary>
public static class PublishMinifier
{
    /// <summary>Drops comments, and whitespace that separates nothing, from a stylesheet.</summary>
    public static (string Text, string? Warning) Css(string css, string name)
    {
        var sb = new StringBuilder(css.Length);
        char quote = '\0';
        for (var i = 0; i < css.Length; i++)
        {
            var c = css[i];
            if (quote != '\0')
            {
                sb.Append(c);
                if (c == '\\' && i + 1 < css.Length) sb.Append(css[++i]);
                else if (c == quote) quote = '\0';
                continue;
            }

            if (c is '"' or '\'')
            {
                quote = c;
                sb.Append(c);
                continue;
            }

            if (c == '/' && i + 1 < css.Length && css[i + 1] == '*')
            {
                var end = css.IndexOf("*/", i + 2, StringComparison.Ordinal);
                if (end < 0) return (css, $"{name} was not minified: a comment is not closed.");
                i = end + 1;
                continue;
            }

            if (char.IsWhiteSpace(c))
            {
                while (i + 1 < css.Length && char.IsWhiteSpace(css[i + 1])) i++;
                var prev = sb.Length > 0 ? sb[^1] : '{';
                var next = i + 1 < css.Length ? css[i + 1] : '}';
                if (prev is '{' or '}' or ';' or ':' or ',' or '>' || next is '{' or '}' or ';' or ',' or '>')
                {
                    continue;
                }

                sb.Append(' ');
                continue;
            }

            sb.Append(c);
        }

        if (quote != '\0') return (css, $"{name} was not minified: a string is not closed.");
        return (sb.ToString(), null);
    }

    /// <summary>Drops indentation, trailing spaces and blank lines from a script. Line breaks stay, so no statement
    /// can run into the next.</summary>
    public static (string Text, string? Warning) Js(string js, string name)
    {
        if (js.Contains('`'))
        {
            // Indentation inside a template string is text, so it is left alone.
            var kept = string.Join("\n", js.Replace("\r\n", "\n").Split('\n').Select(l => l.TrimEnd()).Where(l => l.Length > 0));
            return (kept + "\n", null);
        }

        var lines = js.Replace("\r\n", "\n").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);
        return (string.Join("\n", lines) + "\n", null);
    }
}
