using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>Editing the layer a media object belongs to from the object's side.</summary>
public static class MediaTimeline
{
    /// <summary>
    /// The command that lengthens a layer so it lasts until its media object has finished
    /// playing, or null when the layer already does.
    /// </summary>
    /// <remarks>
    /// The played length comes from the trim and the file's length. When it is not known,
    /// the layer is left as it is.
    /// </remarks>
    public static IModelCommand? FitLayer(Layer layer, MediaObject media, Asset asset)
    {
        // A length of zero or less is treated as unknown, and the layer is only fitted when the
        // played length is known and positive.
        if (MediaTrim.PlayedLength(media, asset.DurationSeconds > 0 ? asset.DurationSeconds : null)
            is not ({ } segment and > 0))
        {
            return null;
        }

        // The layer has to last from the object's start on the timeline to the end of what it
        // plays.
        double duration = Math.Round(media.Timeline.Start + segment, 2);
        // The half-hundredth tolerance matches the two-place rounding, so a layer already that
        // long gets no command. Layers are only lengthened, never shortened.
        return duration > layer.Duration + 0.005
            ? SetPropertyCommand.Create(layer, nameof(Layer.Duration), duration, "Fit Timeline to Media")
            : null;
    }
}
