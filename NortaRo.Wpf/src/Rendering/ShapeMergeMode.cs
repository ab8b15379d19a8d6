namespace NortaRo.Wpf.Rendering;

/// <summary>How <see cref="ShapeMerge.Merge"/> joins the selected shapes.</summary>
public enum ShapeMergeMode
{
    Union,
    Combine,
    Fragment,
    Intersect,
    Subtract,
}
