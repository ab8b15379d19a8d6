namespace NortaRo.App.ViewModels.Content;

/// <summary>The order a course video plays the slides in: slide order, or following Next navigation
/// and branching.</summary>
public enum VideoSlideOrder
{
    Linear,
    Following,
}
