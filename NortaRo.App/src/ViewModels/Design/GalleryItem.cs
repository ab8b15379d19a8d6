using System.Windows.Media;

namespace NortaRo.App.ViewModels.Design;

/// <summary>One entry in a gallery: a thumbnail, a name, and the payload applying it.</summary>
public sealed record GalleryItem(
    string Name,
    object Payload,
    ImageSource? Thumbnail = null,
    string? Tooltip = null,
    bool IsCurrent = false,
    string? Group = null);
