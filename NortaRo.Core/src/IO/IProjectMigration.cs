using System.Text.Json.Nodes;

namespace NortaRo.Core.IO;

/// <summary>One format update step: upgrades a project's JSON from <see cref="FromVersion"/>
/// to the next version, in place (<see cref="ProjectSerializer.DefaultMigrations"/>).</summary>
public interface IProjectMigration
{
    /// <summary>The format version this step reads.</summary>
    int FromVersion { get; }

    void Migrate(JsonObject project);
}
