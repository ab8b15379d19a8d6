using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace NortaRo.Core.IO.Migrations;

/// <summary>
/// v2 -> v3: fluid-stage properties.
/// Rewrites the two shape-breaking renames anywhere an element can sit (live stage, snapshot
/// pipeline elements and layout `others` alike): the text-element <c>wrap: bool</c> becomes
/// <c>wrapMode: WrapMode</c> and the image <c>stretch: string</c> becomes <c>fit: ImageFit</c>.
/// Image <c>crop</c> gains its (identity) default by ordinary property-default binding.
/// </summary>
public sealed class ResponsiveUpgradeMigration : IProjectMigration
{
    /// <inheritdoc />
    public int FromVersion => 2;

    /// <inheritdoc />
    public void Migrate(JsonObject project) => Walk(project);

    private static void Walk(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                // Only a real boolean wrap is renamed; a non-boolean wrap stays as it is and is
                // not turned into wrapMode.
                if (obj["wrap"] is JsonValue wrapValue && wrapValue.TryGetValue(out bool wrapped))
                {
                    obj.Remove("wrap");
                    // true maps to Wrap and false to NoWrap.
                    obj["wrapMode"] = wrapped ? "Wrap" : "NoWrap";
                }
                if (obj["$type"] is JsonValue typeValue
                    && typeValue.TryGetValue(out string? type)
                    && type == "image")
                {
                    // A missing or non-string stretch falls back to uniformToFill, which the
                    // switch below turns into Cover.
                    string? stretch = obj["stretch"] is JsonValue s && s.TryGetValue(out string? sv) ? sv : null;
                    obj.Remove("stretch");
                    // Matching ignores case, and any unknown value, uniformToFill included,
                    // becomes Cover.
                    obj["fit"] = (stretch ?? "uniformToFill").ToLowerInvariant() switch
                    {
                        "uniform" => "Contain",
                        "fill" => "Fill",
                        "none" => "None",
                        _ => "Cover",
                    };
                }
                // Iterates a snapshot so the renames above do not disturb the enumeration; nested
                // elements are reached at any depth.
                foreach (KeyValuePair<string, JsonNode?> property in obj.ToList())
                {
                    Walk(property.Value);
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
}
