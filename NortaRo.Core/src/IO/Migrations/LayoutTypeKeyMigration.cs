using System;
using System.Linq;
using System.Text.Json.Nodes;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.Core.IO.Migrations;

/// <summary>
/// v4 -> v5: layout matching identity. Name-stamped (classic) layouts gain the
/// <c>typeKey</c> their registered name maps to (canonical names via the old
/// hardcoded sets, modern names via the migration registry); feedback-role layouts
/// gain the role's canonical key. Custom classic designs persist no key and keep
/// resolving by the preserved <c>matchingName</c>.
/// </summary>
public sealed class LayoutTypeKeyMigration : IProjectMigration
{
    /// <inheritdoc />
    public int FromVersion => 4;

    /// <inheritdoc />
    public void Migrate(JsonObject project)
    {
        if (project["masters"] is not JsonArray masters)
        {
            return;
        }
        foreach (JsonObject master in masters.OfType<JsonObject>())
        {
            if (master["layouts"] is not JsonArray layouts)
            {
                continue;
            }
            foreach (JsonObject layout in layouts.OfType<JsonObject>())
            {
                string? name = layout["name"]?.GetValue<string>();
                // matchingName keeps the original name so that custom layouts with no key still
                // resolve by it.
                if (layout["matchingName"] == null && name != null)
                {
                    layout["matchingName"] = name;
                }
                // Layouts that already have a key are skipped, leaving earlier or hand-set keys
                // unchanged.
                if (layout["typeKey"] != null)
                {
                    continue;
                }
                // Responsive layouts get no name-based key; they can only gain one through their
                // role.
                string? key = layout["mode"]?.GetValue<string>() == nameof(SlideLayoutMode.Responsive)
                    ? null
                    : LayoutTypeKeys.FromName(name);
                // The role fallback applies only when name lookup gave nothing and the role parses
                // as a LayoutRole.
                if (key == null && Enum.TryParse(layout["role"]?.GetValue<string>(), out LayoutRole role))
                {
                    key = TemplateLayoutCatalog.FeedbackKey(role);
                }
                // When neither lookup matches, typeKey stays absent rather than being written as
                // null.
                if (key != null)
                {
                    layout["typeKey"] = key;
                }
            }
        }
    }
}
