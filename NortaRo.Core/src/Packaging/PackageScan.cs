using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Versioning;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Packaging;

// Reporting shapes for a package run.

/// <summary>A referenced asset whose file is not on disk — a project can travel
/// between machines where a relative path no longer resolves.</summary>
public sealed record MissingAsset(string AssetId, string Name, AssetKind Kind, int References);

/// <summary>A media link that resolved outside the project folder, and whether
/// its file could be found.</summary>
public sealed record ExternalFile(string Path, bool Exists);

/// <summary>
/// What staging a package found wanting.
/// </summary>
public sealed record PackageInventory(
    IReadOnlyList<MissingAsset> MissingAssets,
    IReadOnlyList<ExternalFile> ExternalFiles)
{
    /// <summary>
    /// Any external file counts against clean, even one that exists; only MissingExternal filters
    /// by existence.
    /// </summary>
    public bool IsClean => MissingAssets.Count == 0 && ExternalFiles.Count == 0;

    /// <summary>
    /// This is evaluated lazily, so it reflects ExternalFiles each time it is enumerated.
    /// </summary>
    public IEnumerable<ExternalFile> MissingExternal => ExternalFiles.Where(f => !f.Exists);
}

/// <summary>The recipe for a package: a snapshot of the model, the asset store
/// where media lives, and where the package goes.</summary>
public sealed record PackageRequest(
    VersionSnapshot Snapshot,
    IAssetStore Assets,
    string OutputPath,
    string ProjectName,
    string? PublishedFolder = null);
