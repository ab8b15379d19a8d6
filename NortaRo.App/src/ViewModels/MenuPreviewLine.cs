using System.Windows;

namespace NortaRo.App.ViewModels;

/// <summary>One line in the menu preview, styled as a heading or a slide in the built
/// course's contents.</summary>
public sealed record MenuPreviewLine(
    string Text,
    string? Number,
    bool IsHeading,
    int Level,
    string? SlideId,
    bool IsCurrent = false)
{
    /// <summary>
    /// The preview indents each level by 16 units, narrower than the editor's 22.
    /// </summary>
    public Thickness Indent => new(Level * 16, 0, 0, 0);
}
