using System;
using System.Text.Json.Nodes;
using NortaRo.Core.Shapes.Icons;

namespace NortaRo.Core.IO;

/// <summary>
/// Version 8: the icon outline weight is proportional to the size drawn.
/// </summary>
/// <remarks>
/// Every stroke weight of an icon shape that is not the default weight is multiplied by 64 over the
/// smaller side of the icon. An icon without a usable width and height is left as it is.
/// </remarks>
public sealed class IconStrokeMigration : IProjectMigration {
    /// <summary>
    /// The weight a 64 pt icon gets by default; such strokes already scale and are left unchanged.
    /// </summary>
    private static readonly double DefaultWeight = IconOutline.ProportionalStroke(64);

    public int FromVersion => 7;

    public void Migrate(JsonObject project) => Walk(project);

    static void Walk(JsonNode? node) {
        switch (node) {
            case JsonObject o when IsIcon(o):
                Rescale(o);
                // Rescaling happens before recursion, so an icon nested in an icon is scaled by
                // its own size afterwards too.
                foreach (var v in o.Select(kv => kv.Value).ToList()) Walk(v);
                break;
            case JsonObject o:
                foreach (var v in o.Select(kv => kv.Value).ToList()) Walk(v);
                break;
            case JsonArray a:
                foreach (var v in a.ToList()) Walk(v);
                break;
        }
    }

    static bool IsIcon(JsonObject o) =>
        o["$type"] is JsonValue { } t && t.TryGetValue(out string? n) && n == "shape"
        && o["shape"] is JsonValue { } k && k.TryGetValue(out string? s)
        && string.Equals(s, "Icon", StringComparison.OrdinalIgnoreCase);

    static void Rescale(JsonObject icon) {
        var width = Number(icon["width"]);
        var height = Number(icon["height"]);
        if (width is null || height is null || Math.Min(width.Value, height.Value) <= 0) return;
        // the weights were made for a 64 pt icon; scale them to the smaller side drawn
        var drawn = Math.Min(width.Value, height.Value);
        // For example, a 128 by 200 icon gives a factor of 64 / 128 = 0.5, so a stroke of 3
        // becomes 1.5.
        ScaleWeights(icon, 64 / drawn);
    }

    static void ScaleWeights(JsonObject o, double factor) {
        foreach (var (key, v) in o.Select(kv => (kv.Key, kv.Value)).ToList()) {
            switch (v) {
                case JsonObject child:
                    ScaleWeights(child, factor);
                    break;
                case JsonArray children:
                    foreach (var c in children.OfType<JsonObject>()) ScaleWeights(c, factor);
                    break;
                default:
                    if (key == "strokeWidth" && Number(v) is { } w && w > 0
                        && Math.Abs(w - DefaultWeight) > 0.01) {
                        o[key] = Math.Round(w * factor, 2);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Anything that is not a number, including a numeric string, counts as missing.
    /// </summary>
    static double? Number(JsonNode? node) =>
        node is JsonValue v && v.TryGetValue(out double d) ? d : null;
}
