using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>
/// Gathers caption cues from the layers and video objects that carry them.
/// </summary>
public static class MediaCues
{
    /// <summary>Every cue on the given video objects.</summary>
    public static IEnumerable<CuePoint> Of(IEnumerable<SlideObject> objects)
        => objects.OfType<MediaObject>().SelectMany(m => m.CuePoints);

    /// <summary>Every cue captioning the project's media: slide objects and layer objects.</summary>
    public static IEnumerable<CuePoint> AllIn(Project project)
        => project.AllSlides().SelectMany(s => s.AllLayers().SelectMany(l => l.CuePoints)
            .Concat(Of(s.AllObjects())));

    /// <summary>Every cue on the slide's layers and video objects.</summary>
    public static IEnumerable<CuePoint> AllIn(Slide slide)
        => slide.AllLayers().SelectMany(l => l.CuePoints).Concat(Of(slide.AllObjects()));

    /// <summary>
    /// The time (seconds) of a media object's cue, or null when the object carries no cue with
    /// that id.
    /// </summary>
    public static double? TimeOf(MediaObject media, string cueId)
        => media.CuePoints.FirstOrDefault(c => c.Id == cueId)?.Time;
}
