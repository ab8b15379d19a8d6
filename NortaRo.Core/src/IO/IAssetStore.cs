using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>Where a project's media files live: a work folder (<see cref="FileAssetStore"/>)
/// or an opened package read on demand (<see cref="PackageAssetStore"/>).</summary>
public interface IAssetStore : IDisposable
{
    /// <summary>The folder the store's files are written to.</summary>
    string RootDirectory { get; }

    /// <summary>The full path of the asset's file.</summary>
    string GetFilePath(Asset asset);

    bool Exists(Asset asset);

    Stream OpenRead(Asset asset);

    /// <summary>Imports a media file; the returned asset names the stored copy.</summary>
    Asset Import(string sourcePath);

    /// <summary>Imports from a stream; the name decides kind and content type.</summary>
    Asset Import(Stream data, string originalName);
}
