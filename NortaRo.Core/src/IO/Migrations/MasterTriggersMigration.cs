using System.Linq;
using System.Text.Json.Nodes;

namespace NortaRo.Core.IO.Migrations;

/// <summary>
/// v9 -> v10: animation trigger groups. `triggers` arrays default to empty
/// (absent = click-to-advance); clean documents are never rewritten.
/// </summary>
public sealed class MasterTriggersMigration : IProjectMigration
{
    /// <inheritdoc />
    public int FromVersion => 9;

    /// <inheritdoc />
    public void Migrate(JsonObject project)
    {
        // Documents without a masters array are left unchanged.
        if (project["masters"] is not JsonArray masters)
        {
            return;
        }
        foreach (JsonObject master in masters.OfType<JsonObject>())
        {
            // Only missing or JSON-null triggers get an empty array; existing arrays, even unusual
            // ones, are kept, so documents already in shape are not rewritten.
            if (master["triggers"] == null)
            {
                master["triggers"] = new JsonArray();
            }
            // Layouts nested under each master get the same empty default.
            if (master["layouts"] is JsonArray masterLayouts)
            {
                foreach (JsonObject layout in masterLayouts.OfType<JsonObject>())
                {
                    if (layout["triggers"] == null)
                    {
                        layout["triggers"] = new JsonArray();
                    }
                }
            }
        }
    }
}
