namespace NortaRo.Wpf.Rendering;

/// <summary>How much of a character a thumbnail shows.</summary>
public enum CharacterThumbnailCrop
{
    /// <summary>The whole frame, body included.</summary>
    Full,
    /// <summary>The head and what sits on it, without the body.</summary>
    Head,
    /// <summary>The whole character: the same as <see cref="Full"/>.</summary>
    Whole = Full,
}
