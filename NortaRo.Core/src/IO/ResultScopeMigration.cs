using System.Text.Json.Nodes;

namespace NortaRo.Core.IO;

/// <summary>
/// Results slides can score only the questions that are on them. A project saved before
/// that had every results slide score every question in the course, which is what its
/// slides did.
/// </summary>
/// <remarks>
/// No data changes here: the old shape — a results slide with an empty question selection
/// — still reads, and still means every question in the course.
/// </remarks>
public sealed class ResultScopeMigration : IProjectMigration
{
    /// <summary>
    /// A step that changes nothing still has to exist, so the chain from 10 to 11 has no gap and
    /// the step shows in the report.
    /// </summary>
    public int FromVersion => 10;

    public void Migrate(JsonObject project) { }
}
