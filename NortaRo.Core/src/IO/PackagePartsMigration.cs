using System.Text.Json.Nodes;

namespace NortaRo.Core.IO;

/// <summary>Records that the project moved from the individual parts/ files to package/catalog.json + package/objects/.</summary>
public sealed class PackagePartsMigration : IProjectMigration
{
    /// <summary>
    /// The document is at version 11 when this migration runs; the version it produces is decided
    /// by whatever runs the migrations.
    /// </summary>
    public int FromVersion => 11;

    /// <summary>
    /// The project JSON is left unchanged on purpose, since only the file layout changed.
    /// </summary>
    public void Migrate(JsonObject project)
    {
        // Nothing to rewrite: the change is in the file layout, not the document.
    }
}
