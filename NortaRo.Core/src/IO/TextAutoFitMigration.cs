using System.Text.Json.Nodes;

namespace NortaRo.Core.IO;

/// <summary>
/// Projects saved before autofit stored <c>hug</c> only where it really sized: a hugging
/// text box or shape overflowed the height it had, and its own height then said what was
/// rendered. Autofit now keeps the stored height when the text still fits it — the height
/// a box was saved with is a box whose height is kept — and sizes the text into it
/// instead. Converting those boxes to <c>fixed</c> keeps their stored height, which is the
/// box that was saved, while a box that really overflowed is still open-ended in the
/// editor.
/// </summary>
public sealed class TextAutoFitMigration : IProjectMigration
{
    /// <summary>
    /// Only the version 8 step; projects at 9 or later keep their hug settings.
    /// </summary>
    public int FromVersion => 8;

    public void Migrate(JsonObject project) => Walk(project);

    private static void Walk(JsonNode? node)
    {
        if (node is JsonObject obj)
        {
            // A slide is recognised by having a baseLayer object, wherever it sits in the project.
            if (IsFixedSlide(obj))
            {
                foreach (JsonObject layer in Layers(obj))
                {
                    FixLayer(layer);
                }
            }
            // The walk goes on into slides too, but their layers are plain objects without a
            // baseLayer, so each layer is fixed once.
            foreach (JsonNode? child in obj.Select(kv => kv.Value).ToList())
            {
                Walk(child);
            }
        }
        else if (node is JsonArray arr)
        {
            foreach (JsonNode? child in arr.ToList())
            {
                Walk(child);
            }
        }
    }

    // The layers stored in one slide: its base layer and any extra ones.
    private static IEnumerable<JsonObject> Layers(JsonObject slide)
    {
        if (slide["baseLayer"] is JsonObject baseLayer)
        {
            yield return baseLayer;
        }
        if (slide["layers"] is JsonArray layers)
        {
            foreach (JsonObject layer in layers.OfType<JsonObject>())
            {
                yield return layer;
            }
        }
    }

    // A responsive slide keeps no size of its own: what reads as hug is a dropped size,
    // and there is nothing to convert.
    private static bool IsFixedSlide(JsonObject o) =>
        o["baseLayer"] is JsonObject &&
        (o["mode"] is not JsonValue mode ||
         !mode.TryGetValue<string>(out string? m) ||
         string.Equals(m, "fixed", StringComparison.OrdinalIgnoreCase));

    private static void FixLayer(JsonObject layer)
    {
        if (layer["objects"] is not JsonArray objects)
        {
            return;
        }
        foreach (JsonObject o in objects.OfType<JsonObject>())
        {
            string? kind = Kind(o);
            // Only text boxes and shapes change; other objects with a hug height keep it.
            if (kind != "text" && kind != "shape")
            {
                continue;
            }
            if (o["heightMode"] is JsonValue v && v.TryGetValue<string>(out string? hm) &&
                string.Equals(hm, "hug", StringComparison.OrdinalIgnoreCase))
            {
                // The height stored next to it is left as it was, and it becomes the box's height.
                o["heightMode"] = "fixed";
            }
        }
    }

    private static string? Kind(JsonObject o) =>
        o["$type"] is JsonValue v && v.TryGetValue<string>(out string? kind) ? kind : null;
}
