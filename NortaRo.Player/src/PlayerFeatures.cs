using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace NortaRo.Player;

/// <summary>
/// A player feature whose code can ship as its own module script instead of riding in the monolithic <c>player.js</c>.
/// </summary>
/// <param name="Id">
/// The feature identifier. It names the generated module wrapper (<c>NortaRoPlayer._feature(Id, ...)</c>).
/// </param>
/// <param name="Title">The feature's display name.</param>
/// <param name="Parts">The source parts (the <c>js/</c> files) that make up the feature, in concatenation order.</param>
public sealed record PlayerFeature(string Id, string Title, IReadOnlyList<string> Parts);

/// <summary>
/// A feature's module script.
/// </summary>
/// <param name="Feature">The feature identifier.</param>
/// <param name="Script">The script's content.</param>
/// <param name="Imports">
/// The core names the feature uses but does not declare itself, sorted; the module reads them off the object its
/// wrapper receives.
/// </param>
public sealed record PlayerModuleScript(string Feature, string Script, IReadOnlyList<string> Imports);

/// <summary>
/// The web player's optional features: every feature's source parts and the code that ships it on its own.
/// </summary>
public static class PlayerFeatures
{
    /// <summary>Every feature, in a stable order.</summary>
    public static readonly IReadOnlyList<PlayerFeature> All =
    [
        new("chart", "Charts", ["js/31-chart.js", "js/39-chart-axis.js"]),
        new("diagram", "Diagrams", ["js/31-diagram.js"]),
        new("equation", "Equations", ["js/31-equation.js"]),
        new("dial", "Dials", ["js/34-dial.js"]),
        new("panorama", "360° images and 360° video", ["js/32-view360.js", "js/38c-panorama.js", "js/39b-view360-extras.js", "js/48b-video360.js"]),
        new("lottie", "Animated vector pictures (Lottie)", ["js/38f-lottie.js"]),
        new("model3d", "3D models", ["js/33-model3d-rig.js", "js/48-model3d-math.js", "js/48a-model3d.js", "js/48c-model3d-anim.js"]),
        new("videofx", "Video chroma key and sign language", ["js/56d-chroma-key.js", "js/56e-sign-language.js"]),
        new("freeform", "Freeform drag and drop with slide objects", ["js/42b-freeform-objects.js"]),
        new("answerobjects", "Question answers made of slide objects (fields, rating buttons, drop-downs, drag items)", ["js/42c-answer-objects.js"]),
        new("review", "Review comments (review packages only)", ["js/66-review.js"])
    ];

    /// <summary>The catalogue's ids, in declaration order.</summary>
    public static IReadOnlyList<string> Ids => [.. All.Select(f => f.Id)];

    /// <summary>The catalogued feature with <paramref name="id"/>.</summary>
    /// <exception cref="ArgumentException">Unknown id.</exception>
    public static PlayerFeature Get(string id) =>
        All.FirstOrDefault(f => f.Id == id) ?? throw new ArgumentException($"Unknown player feature '{id}'.", nameof(id));

    /// <summary>Every code part the feature catalogue accounts for, shared or not.</summary>
    private static readonly Lazy<HashSet<string>> s_featureParts =
        new(() => [.. All.SelectMany(f => f.Parts)], LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>The names the core script binds at its top level, plus <c>global</c>, the script wrapper's parameter.
    /// Cached.</summary>
    private static readonly Lazy<HashSet<string>> s_coreNames = new(() =>
    {
        var names = new HashSet<string>(StringComparer.Ordinal) { "global" };
        foreach (var part in CoreParts())
            names.UnionWith(TopLevelNames(PlayerResources.ReadPart(part)));
        return names;
    });

    private static readonly Regex s_functionDecl =
        new(@"^function\s+([A-Za-z_$][\w$]*)", RegexOptions.Multiline | RegexOptions.CultureInvariant);

    private static readonly Regex s_declarator =
        new(@"^\s*([A-Za-z_$][\w$]*)\s*(?:=|$)", RegexOptions.CultureInvariant);

    private static readonly HashSet<string> s_keywords = new(StringComparer.Ordinal)
    {
        "break", "case", "catch", "continue", "debugger", "default", "delete", "do", "else", "finally", "for",
        "function", "if", "in", "instanceof", "new", "return", "switch", "this", "throw", "try", "typeof", "var",
        "void", "while", "with", "null", "true", "false", "let", "const"
    };

    private static readonly Regex s_identifier =
        new(@"(?<![\w$.])[A-Za-z_$][\w$]*", RegexOptions.CultureInvariant);

    /// <summary>The core script's parts: every part that belongs to no named feature.</summary>
    public static IReadOnlyList<string> CoreParts() =>
        PlayerResources.ListScriptParts().Where(p => !s_featureParts.Value.Contains(p)).ToList();

    /// <summary>The names the core script binds at its top level: everything a feature module may need from the core.
    /// <c>global</c> is the script wrapper's alias for the window object.</summary>
    public static IReadOnlySet<string> CoreNames => s_coreNames.Value;

    /// <summary>The core script: every core part, plus the parts of the features named in
    /// <paramref name="inlineFeatures"/>. When <paramref name="moduleFiles"/> names any feature modules, a tail maps each
    /// feature id to its module's file name and defines <c>CORE_EXPORTS</c>, which hands the modules the core bindings
    /// named in <paramref name="exports"/>; every export must be a core binding.</summary>
    public static string BuildCoreScript(IEnumerable<string> inlineFeatures,
        IReadOnlyDictionary<string, string>? moduleFiles = null, IEnumerable<string>? exports = null)
    {
        // Fail on unknown ids instead of silently shipping an incomplete player (Get throws ArgumentException).
        var inline = inlineFeatures.Select(Get).SelectMany(f => f.Parts).ToHashSet(StringComparer.Ordinal);
        // Core parts, with the inline features' parts slotted back exactly where the monolith has them, so the script
        // reads identically to it when every feature is inline.
        var parts = PlayerResources.ListScriptParts().Where(p => !s_featureParts.Value.Contains(p) || inline.Contains(p));
        string? tail = null;
        if (moduleFiles is not null && moduleFiles.Count > 0)
        {
            var js = new StringBuilder();
            foreach (var (feature, file) in moduleFiles.OrderBy(m => m.Key, StringComparer.Ordinal))
            {
                // Get is the authority on ids (unknown -> ArgumentException).
                js.Append("FEATURE_FILES['").Append(Get(feature).Id)
                    .Append("'] = '").Append(JsString(file)).Append("';\n");
            }
            // A name no core part declares would bind undefined in a module, so it fails here instead.
            var exportNames = (exports ?? []).Distinct(StringComparer.Ordinal).OrderBy(n => n, StringComparer.Ordinal).ToList();
            var unknown = exportNames.Where(n => !CoreNames.Contains(n)).ToList();
            if (unknown.Count > 0)
                throw new InvalidOperationException("Not core bindings: " + string.Join(", ", unknown));
            js.Append("CORE_EXPORTS = function () { return { ")
                .Append(string.Join(", ", exportNames.Select(n => n + ": " + n)))
                .Append(" }; };\n");
            tail = js.ToString();
        }
        return PlayerResources.Concatenate(parts, tail);
    }

    /// <summary>A feature's module script: its parts wrapped in <c>NortaRoPlayer._feature</c>, with the core names it
    /// uses but does not declare itself read off the wrapper's argument.</summary>
    /// <exception cref="ArgumentException">Unknown id.</exception>
    public static PlayerModuleScript BuildModuleScript(string featureId)
    {
        var feature = Get(featureId);
        var body = new StringBuilder();
        foreach (var part in feature.Parts)
        {
            body.Append("\n/* ---- ").Append(part).Append(" ---- */\n")
                .Append(PlayerResources.ReadPart(part).Replace("\r\n", "\n").TrimEnd()).Append('\n');
        }
        var own = feature.Parts.SelectMany(p => TopLevelNames(PlayerResources.ReadPart(p))).ToHashSet(StringComparer.Ordinal);
        var imports = Identifiers(body.ToString()).Where(n => CoreNames.Contains(n) && !own.Contains(n))
            .OrderBy(n => n, StringComparer.Ordinal).ToList();
        var js = new StringBuilder();
        js.Append("/* NortaRo web player - feature module '").Append(feature.Id).Append("' (").Append(feature.Title)
            .Append("), generated from the parts under web/js; do not edit the published copy. */\n");
        js.Append("NortaRoPlayer._feature('").Append(feature.Id).Append("', function (cf) {\n'use strict';\n");
        if (imports.Count > 0)
            js.Append("var ").Append(string.Join(", ", imports.Select(n => n + " = cf." + n))).Append(";\n");
        js.Append(body);
        js.Append("});\n");
        return new PlayerModuleScript(feature.Id, js.ToString(), imports);
    }

    /// <summary>A part's own top-level names: <c>function</c> declarations written flush left and the names declared by
    /// <c>var</c> statements that open a line, one name or several per statement (string values and brackets are skipped
    /// over).</summary>
    public static IReadOnlySet<string> TopLevelNames(string source)
    {
        var text = source.Replace("\r\n", "\n");
        var names = new HashSet<string>(StringComparer.Ordinal);
        foreach (Match m in s_functionDecl.Matches(text))
            names.Add(m.Groups[1].Value);
        for (var at = 0; at < text.Length;)
        {
            var hit = text.IndexOf("var ", at, StringComparison.Ordinal);
            if (hit < 0) break;
            at = hit + 4;
            if (hit > 0 && text[hit - 1] != '\n') continue; // `var` opens a line
            foreach (var d in SplitDeclarators(text, hit + 4))
            {
                var name = s_declarator.Match(d);
                if (name.Success && !s_keywords.Contains(name.Groups[1].Value))
                    names.Add(name.Groups[1].Value);
            }
        }
        return names;
    }

    /// <summary>The declarator list of a var statement (from <paramref name="start"/> to the statement's semicolon), split
    /// at top-level commas; bracket contents, string values, and comments are skipped over. A list that runs past the
    /// end of the text returns the text read so far.</summary>
    private static List<string> SplitDeclarators(string text, int start)
    {
        var items = new List<string>();
        int depth = 0, mark = start, at;
        for (at = start; at < text.Length; at++)
        {
            var c = text[at];
            if (c is '"' or '\'')
            {
                for (at++; at < text.Length && text[at] != c; at++)
                    if (text[at] == '\\')
                        at++;
                continue;
            }
            if (c == '/' && at + 1 < text.Length && text[at + 1] == '/')
            {
                while (at < text.Length && text[at] != '\n') at++;
                continue;
            }
            if (c == '/' && at + 1 < text.Length && text[at + 1] == '*')
            {
                var end = text.IndexOf("*/", at + 2, StringComparison.Ordinal);
                at = end < 0 ? text.Length : end + 1;
                continue;
            }
            if (c is '(' or '[' or '{') depth++;
            else if (c is ')' or ']' or '}') depth--;
            else if (depth == 0 && c == ',') { items.Add(text[mark..at]); mark = at + 1; }
            else if (depth == 0 && c == ';') { items.Add(text[mark..at]); return items; }
        }
        items.Add(text[mark..]);
        return items;
    }

    /// <summary>Every identifier-shaped token in <paramref name="source"/> that does not follow a dot, so property
    /// accesses are not mistaken for references.</summary>
    public static IReadOnlySet<string> Identifiers(string source) =>
        s_identifier.Matches(source).Select(m => m.Value).ToHashSet(StringComparer.Ordinal);

    private static string JsString(string s) => s.Replace(@"\", @"\\").Replace("'", @"\'");
}

/// <summary>
/// Reads player resources embedded into the web-player library. Each file's embedded resource name is
/// "NortaRo.Player.&lt;relative path&gt;", backslashes in the path read as slashes.
///
/// The web player's source lives in <c>js/</c> as small parts; they are assembled here into one <c>player.js</c>.
/// </summary>
public static class PlayerResources
{
    private const string Prefix = "NortaRo.Player.";
    private const string PartsFolder = "js/";

    /// <summary>The assembled player script's file name.</summary>
    public const string PlayerJs = "player.js";

    /// <summary>The player stylesheet's resource file name; it is also its published name next to the page.</summary>
    public const string PlayerCss = "player.css";

    /// <summary>
    /// The player's content files (the assembled player.js and every embedded file outside <c>js/</c>), as
    /// resource-relative paths, in a deterministic order. Parts are not listed: the assembled script is the one way to
    /// ship them.
    /// </summary>
    public static IReadOnlyList<string> ListFiles() =>
        RawNames().Select(n => n.rel).Where(p => !p.StartsWith(PartsFolder, StringComparison.Ordinal))
            .Append(PlayerJs).Distinct(StringComparer.Ordinal).OrderBy(n => n, StringComparer.Ordinal).ToList();

    /// <summary>The script parts (<c>js/*.js</c>), in concatenation order.</summary>
    public static IReadOnlyList<string> ListScriptParts() =>
        RawNames().Select(n => n.rel)
            .Where(p => p.StartsWith(PartsFolder, StringComparison.Ordinal) && p.EndsWith(".js", StringComparison.Ordinal))
            .OrderBy(p => p, StringComparer.Ordinal).ToList();

    /// <summary>The full assembled player script, every part included.</summary>
    public static string BuildPlayerScript() => s_script.Value;

    /// <summary>Opens a player file by its relative path (see <see cref="ListFiles"/>). <see cref="PlayerJs"/> is the
    /// assembled script; embedded parts themselves are equally addressable.</summary>
    /// <exception cref="FileNotFoundException">The path does not name an embedded player file.</exception>
    public static Stream Open(string relativePath)
    {
        if (relativePath == PlayerJs)
            return new MemoryStream(new System.Text.UTF8Encoding(false).GetBytes(s_script.Value), writable: false);

        var name = RawNames().FirstOrDefault(n => n.rel == relativePath).res;
        return (name is null ? null : s_assembly.GetManifestResourceStream(name))
            ?? throw new FileNotFoundException($"Embedded player file '{relativePath}' not found.", relativePath);
    }

    /// <summary>Returns a player file's text (see <see cref="Open"/>), decoded as UTF-8.</summary>
    public static string ReadText(string relativePath)
    {
        if (relativePath == PlayerJs)
            return s_script.Value;

        using var stream = Open(relativePath);
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Copies all player files, preserving their relative paths, under <paramref name="directory"/>.
    /// </summary>
    public static void CopyAllTo(string directory)
    {
        foreach (var relativePath in ListFiles())
        {
            var dest = Path.Combine(directory, relativePath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            using var source = Open(relativePath);
            using var output = File.Create(dest);
            source.CopyTo(output);
        }
    }

    private static IEnumerable<(string res, string rel)> RawNames() =>
        s_assembly.GetManifestResourceNames().Where(n => n.StartsWith(Prefix, StringComparison.Ordinal))
            .Select(n => (res: n, rel: n[Prefix.Length..].Replace('\\', '/')));

    private static string BuildScript() => Concatenate(ListScriptParts(), null);

    /// <summary>
    /// Assembles the listed files (resource-relative paths, in order - the web player's <c>js/*.js</c> parts go here)
    /// into one script under a generated header, each part headed by its path so the seams stay findable.
    /// </summary>
    /// <param name="parts">The parts in concatenation order.</param>
    /// <param name="tail">Extra code placed inside the player's scope after every part - <c>null</c> for the full script,
    /// the feature module tables for the core script when feature modules are split off.</param>
    public static string Concatenate(IEnumerable<string> parts, string? tail)
    {
        var js = new StringBuilder();
        js.Append("/* NortaRo web player - generated from the parts under web/js; do not edit the published copy. */\n");
        js.Append("(function (global) {\n'use strict';\n");
        foreach (var p in parts)
        {
            js.Append("\n/* ---- ").Append(p).Append(" ---- */\n");
            js.Append(ReadPart(p).Replace("\r\n", "\n").TrimEnd()).Append('\n');
        }
        if (tail is not null)
            js.Append("\n/* ---- feature modules (generated) ---- */\n").Append(tail);
        js.Append("\n})(typeof window !== 'undefined' ? window : (typeof globalThis !== 'undefined' ? globalThis : this));\n");
        return js.ToString();
    }

    /// <summary>A part's text, cached after the first read.</summary>
    public static string ReadPart(string path) => s_parts.GetOrAdd(path, ReadRaw);

    private static string ReadRaw(string path)
    {
        var name = RawNames().First(n => n.rel == path).res;
        using var stream = s_assembly.GetManifestResourceStream(name)!;
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static readonly System.Reflection.Assembly s_assembly = typeof(PlayerResources).Assembly;
    private static readonly Lazy<string> s_script = new(BuildScript, LazyThreadSafetyMode.ExecutionAndPublication);
    private static readonly ConcurrentDictionary<string, string> s_parts =
        new(StringComparer.Ordinal);
}
