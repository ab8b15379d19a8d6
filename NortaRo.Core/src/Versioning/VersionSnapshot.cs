using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Versioning;

/// <summary>
/// A versionable snapshot of a course: its JSON project model plus its asset table. Non-asset
/// files in a project folder are NOT captured.
/// </summary>
public sealed record VersionSnapshot(
    string ProjectJson,
    IReadOnlyList<Asset> Assets,
    string Title,
    int SlideCount)
{
    /// <summary>Captures a snapshot from a live project (JSON round-trip + asset table).</summary>
    public static VersionSnapshot Capture(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // The JSON text is the hash input, so any change in serializer output, even one that
        // leaves the content the same, makes a new hash.
        return FromUtf8(ProjectSerializer.Default.SerializeUtf8(project), project);
    }

    /// <summary>
    /// Captures from bytes already serialised by <see cref="ProjectSerializer.Default"/> — the save
    /// path already has those, so it need not pay for a second serialisation just to make a version
    /// of the same state.
    /// </summary>
    public static VersionSnapshot FromUtf8(byte[] utf8Json, Project project) =>
        FromJson(Encoding.UTF8.GetString(utf8Json), project);

    /// <inheritdoc cref="FromUtf8"/>
    public static VersionSnapshot FromJson(string json, Project project)
    {
        // Copies the asset list so that later edits to the project do not change the snapshot,
        // although the Asset objects themselves are shared.
        return new VersionSnapshot(json, project.Assets.ToList(), project.Title, project.AllSlides().Count());
    }

    /// <summary>SHA-256 (hex) of the project JSON — the deduplication key.</summary>
    public string ComputeHash() =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(ProjectJson)));
}
