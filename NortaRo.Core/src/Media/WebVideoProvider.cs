namespace NortaRo.Core.Media;

/// <summary>The sites a <see cref="WebVideoLink"/> points to.</summary>
public enum WebVideoProvider
{
    YouTube,
    Vimeo,
}
