using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NortaRo.Core.IO.Migrations;

/// <summary>
/// v6 -> v7: 3D viewpoints and animations. The media block is shapeless; the one guard is on
/// entrance and exit effect specs — an <c>intensity</c> that is not a number or an
/// <c>axis</c> that is not a string is removed. Documents in the known shape are left
/// untouched.
/// </summary>
public sealed class Model3DMigration : IProjectMigration
{
    /// <inheritdoc />
    public int FromVersion => 6;

    /// <inheritdoc />
    public void Migrate(JsonObject project) => Walk(project);

    /// <summary>
    /// Walks the whole document because entrance and exit specs can appear at any depth.
    /// </summary>
    private static void Walk(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                if (obj["entrance"] is JsonObject entrance)
                {
                    Clean(entrance);
                }
                if (obj["exit"] is JsonObject exit)
                {
                    Clean(exit);
                }
                // Recurses over a snapshot because Clean removes properties.
                foreach (JsonNode? child in obj.Select(kv => kv.Value).ToList())
                {
                    Walk(child);
                }
                break;
            case JsonArray array:
                foreach (JsonNode? child in array.ToList())
                {
                    Walk(child);
                }
                break;
        }
    }

    private static void Clean(JsonObject spec)
    {
        // Removes any intensity that is not a number, such as a string "2" or an explicit JSON
        // null.
        if (spec["intensity"] is { } intensity && intensity.GetValueKind() != JsonValueKind.Number)
        {
            spec.Remove("intensity");
        }
        // Removes any axis that is not a string. Numeric and string values are left untouched, so
        // a document already in shape is not changed.
        if (spec["axis"] is { } axis && axis.GetValueKind() != JsonValueKind.String)
        {
            spec.Remove("axis");
        }
    }
}
