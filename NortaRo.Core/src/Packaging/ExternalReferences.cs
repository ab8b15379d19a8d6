using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using NortaRo.Core.IO;

namespace NortaRo.Core.Packaging;

/// <summary>External media references (local absolute paths) found in a project document.</summary>
public static partial class ExternalReferences
{
    // Three native path families, each anchored at the start of the value: a drive path, a UNC share, or a
    // file URI. A relative path never starts with any of them.
    [GeneratedRegex(@"^(?:[A-Za-z]:[\\/]|\\\\[^\\/]+[\\/]|file:///)", RegexOptions.CultureInvariant)]
    private static partial Regex LocalPathPattern();

    /// <summary>Whether a single-line value longer than three characters starts like a local path.</summary>
    public static bool IsLocalPath(string value) => value.Length > 3 && !value.Contains('\n') && LocalPathPattern().IsMatch(value);

    /// <summary>file:/// references become ordinary native paths: strip the scheme then UNESCAPE the whole
    /// remainder, so no literal "%20" is left behind.</summary>
    public static string ToFilePath(string value)
    {
        const string prefix = "file:///";
        if (!value.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase)) return value;
        // Unescaping happens before separators are swapped, and the whole rest is unescaped, so
        // "%20" becomes a space.
        // The root slash after the scheme is kept; it is dropped only before a drive letter ("/C:/...").
        var rest = Uri.UnescapeDataString(value[(prefix.Length - 1)..]);
        if (rest.Length > 2 && rest[2] == ':' && char.IsLetter(rest[1])) rest = rest[1..];
        return rest.Replace('/', System.IO.Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Each local-path string appears once, in first-seen document order; duplicates that differ
    /// only in case count as one.
    /// </summary>
    public static IReadOnlyList<string> Find(string projectJson)
    {
        var found = new List<string>();
        var seen = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        // Returning null tells the walk to replace nothing, so finding never changes the document.
        Walk(JsonNode.Parse(projectJson)!, v =>
        {
            if (IsLocalPath(v) && seen.Add(v)) found.Add(v);
            return null;
        });
        return found;
    }

    /// <summary>Rewrites external references that have a stored destination into safe project-relative
    /// paths, then re-serializes in the indented format.</summary>
    public static string Rewrite(string projectJson, IReadOnlyDictionary<string, string> map)
    {
        var root = JsonNode.Parse(projectJson)!;
        // The lookup ignores case to match how Find dedupes, so any casing of a found path is
        // rewritten.
        var lookup = new Dictionary<string, string>(map, System.StringComparer.OrdinalIgnoreCase);
        Walk(root, v => lookup.TryGetValue(v, out var safe) ? safe : null);
        return root.ToJsonString(JsonFormats.Indented);
    }

    private static void Walk(JsonNode? node, System.Func<string, string?> visit)
    {
        switch (node)
        {
            case JsonObject obj:
                // Keys are copied to a list first because assigning a replacement while
                // enumerating the object would alter the collection being walked.
                foreach (var key in obj.Select(kv => kv.Key).ToList())
                {
                    // Only string values are visited; numbers, booleans and nulls are skipped, and
                    // objects and arrays are walked into.
                    if (obj[key] is JsonValue { } val && val.TryGetValue<string>(out var s))
                    {
                        var replacement = visit(s);
                        if (replacement is not null) obj[key] = replacement;
                    }
                    else Walk(obj[key], visit);
                }
                break;
            case JsonArray arr:
                for (int i = 0; i < arr.Count; i++)
                {
                    // Array items are replaced in place by index, keeping their order and
                    // position.
                    if (arr[i] is JsonValue { } val && val.TryGetValue<string>(out var s))
                    {
                        var replacement = visit(s);
                        if (replacement is not null) arr[i] = replacement;
                    }
                    else Walk(arr[i], visit);
                }
                break;
        }
    }
}
