using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>The canvas's motion-path editing and animation preview, as the animation pane uses them.</summary>
public interface IAnimationCanvas
{
    /// <summary>The motion path being edited, by id.</summary>
    string? ActivePathId { get; set; }

    /// <summary>Pen-draw mode for the active path.</summary>
    bool PathDrawMode { get; set; }

    /// <summary>Raised once a motion-path edit commits.</summary>
    event EventHandler? AnimationEdited;

    /// <summary>Plays the object's animations (or only <paramref name="animationId"/>) on the canvas.
    /// Returns false when there is nothing to play.</summary>
    bool PreviewAnimation(SlideObject obj, string? animationId = null);

    /// <summary>Plays the current slide's transition in from <paramref name="previous"/>.
    /// Returns false when there is nothing to play.</summary>
    bool PreviewTransition(Slide? previous);
}
