namespace NortaRo.Core.IO;

/// <summary>A place that may still hold a good copy of a damaged or missing media file
/// (<see cref="HistoryAssetSource"/>, <see cref="PackageAssetSource"/>).</summary>
public interface IAssetRecoverySource
{
    /// <summary>Where the copy came from, as told to the user.</summary>
    string Label { get; }

    /// <summary>Writes the file named <paramref name="fileName"/> to <paramref name="destinationPath"/>;
    /// with <paramref name="sha256"/> given, only a copy with that hash counts. False when there is none.</summary>
    bool TryRestore(string fileName, string? sha256, string destinationPath);
}
