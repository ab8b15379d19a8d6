using NortaRo.Core.IO.Parts;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>One asset the package will ship — what to write, and at which entry.</summary>
internal sealed record PlannedAsset(
    Asset Asset,
    string File,
    string Entry,
    AssetDigest Digest,
    bool Writes)
{
    /// <summary>The manifest row this asset becomes.</summary>
    public AssetEntryInfo Row => new(File, Entry, Digest.Sha256, Digest.Length);
}
