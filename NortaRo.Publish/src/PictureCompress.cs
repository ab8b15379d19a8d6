namespace NortaRo.Publish;

/// <summary>Settings for compressing the pictures of a course.</summary>
public sealed record PictureCompressOptions
{
    public double Density { get; init; } = 2.0;

    public bool DeleteCroppedAreas { get; init; } = true;

    public int Quality { get; init; } = 85;

    public double MaxViewportWidth { get; init; } = 1920;
    public double MaxViewportHeight { get; init; } = 1080;
}

/// <summary>One picture, before and after compression.</summary>
public sealed record PictureCompressItem(string Name, long BytesBefore, long BytesAfter, string Note)
{
    /// <summary>
    /// Never negative: a picture that grew after compression counts as zero bytes saved rather than
    /// a negative saving.
    /// </summary>
    public long Saved => Math.Max(0, BytesBefore - BytesAfter);
}
