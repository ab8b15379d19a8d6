using System.Collections.ObjectModel;

namespace NortaRo.Core.Model;

/// <summary>A group of related slides.</summary>
public sealed class Scene : ModelObject
{
    /// <summary>
    /// Default display name for a new scene; renaming goes through SetProperty so bound views see
    /// the change.
    /// </summary>
    private string _name = "Scene";
    private string? _startSlideId;

    /// <summary>
    /// Order is playback order, and GetStartSlide falls back to index 0 when StartSlideId matches
    /// no slide.
    /// </summary>
    public ObservableCollection<Slide> Slides { get; set; } = [];

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    /// <summary>
    /// Id of the slide the player opens on; null or unknown falls back to the first slide.
    /// </summary>
    public string? StartSlideId
    {
        get => _startSlideId;
        set => SetProperty(ref _startSlideId, value);
    }

    /// <summary>
    /// MemberwiseClone copies field references, so the copy shares the same Slides collection and
    /// slide instances as the original.
    /// </summary>
    internal Scene ShallowCopy() => (Scene)MemberwiseClone();

    /// <summary>The slide the player opens on: the one named by <see cref="StartSlideId"/>, else the first (null if the scene has no slides).</summary>
    public Slide? GetStartSlide() =>
        Slides.FirstOrDefault(s => s.Id == StartSlideId) ?? Slides.FirstOrDefault();
}
