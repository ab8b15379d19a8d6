namespace NortaRo.Publish;

/// <summary>The re-encoding quality of published pictures (<see cref="PublishImageOptions.LossyQuality"/>).</summary>
public enum ImageQualityPreset
{
    /// <summary>No re-compression.</summary>
    Original,
    High,
    Medium,
    Low,
    /// <summary><see cref="PublishImageOptions.CustomQuality"/>.</summary>
    Custom,
}

/// <summary>The file format published pictures are written in.</summary>
public enum ImageOutputFormat
{
    /// <summary>Each picture keeps its own format.</summary>
    Original,
    WebP,
    /// <summary>AVIF, with the picture in its own format as the fallback.</summary>
    Avif,
}
