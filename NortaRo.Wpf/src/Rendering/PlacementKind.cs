namespace NortaRo.Wpf.Rendering;

/// <summary>How a scene node sits relative to its parent.</summary>
public enum PlacementKind
{
    /// <summary>A slide-level object, placed by its own position.</summary>
    Root,
    /// <summary>A child laid out by its container's flow.</summary>
    Flow,
    /// <summary>A child of an absolute-mode container, kept where it is.</summary>
    Static,
    /// <summary>A child placed by its own absolute position.</summary>
    Absolute,
    /// <summary>A child placed by a position given as a share of its parent.</summary>
    Percent,
    /// <summary>A normally placed object: the same as <see cref="Root"/>.</summary>
    Normal = Root,
}
