using System.Text.Json.Nodes;

namespace NortaRo.Core.IO;

/// <summary>
/// Drops the shape effects that were removed: bevel, 3-D rotation and the perspective
/// that went with it, and text transform (curved text) — a bend left over in an old
/// project no longer draws, so it is not carried along. Shadow, reflection, glow and soft
/// edges are kept.
/// </summary>
public sealed class RemovedEffectsMigration : IProjectMigration
{
    private static readonly string[] EffectKeys =
    {
        "bevel", "rotationX", "rotationY", "perspective"
    };

    /// <summary>
    /// This is the last step; after it a project is at format 15.
    /// </summary>
    public int FromVersion => 14;

    public void Migrate(JsonObject project) => Walk(project);

    private static void Walk(JsonNode? node)
    {
        if (node is JsonObject obj)
        {
            if (obj["effects"] is JsonObject effects)
            {
                foreach (string key in EffectKeys)
                {
                    effects.Remove(key);
                }
            }
            // Curved text went with the effect presets; a bend left in an old project no
            // longer has anything to lay the text out against, so it is dropped too.
            if (obj["paragraphs"] is JsonArray)
            {
                // Only objects that hold paragraphs are text bodies, so a "warp" key elsewhere is
                // kept.
                obj.Remove("warp");
            }
            // The children are copied to a list first, because the walk below removes keys from
            // the objects it visits.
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
}
