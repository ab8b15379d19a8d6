/*
 * Inspects a version snapshot's assets into an inventory, writes a package and returns its
 * manifest, or unpacks a package into a folder, with optional job reporting.
 */
using NortaRo.Core.IO;
using NortaRo.Core.Jobs;
using NortaRo.Core.Versioning;

namespace NortaRo.Core.Packaging;

public interface IProjectPackager
{
    PackageInventory Inspect(VersionSnapshot snapshot, IAssetStore assets);

    Task<PackageManifest> PackageAsync(PackageRequest request, IJobContext? job = null, CancellationToken ct = default);

    Task<UnpackResult> UnpackAsync(string packagePath, string targetFolder, IJobContext? job = null, CancellationToken ct = default);
}
