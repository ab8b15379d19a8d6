namespace NortaRo.Publish;

/// <summary>
/// A baked picture: the source asset and the file it was written to.
/// </summary>
public sealed record BakedPicture(string AssetId, string Path, string FileName);

/// <summary>
/// Output of the picture-effect bake.
/// </summary>
public sealed record PictureEffectResult(
    IReadOnlyDictionary<string, IReadOnlyDictionary<string, BakedPicture>> Objects,
    IReadOnlyList<string> Messages)
{
    /// <summary>Distinct baked files, one per file name.</summary>
    public IEnumerable<BakedPicture> Files =>
        Objects.Values.SelectMany(m => m.Values).DistinctBy(b => b.FileName);
}
