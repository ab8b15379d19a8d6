using static NortaRo.Core.Commands.EditorCommands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Tools;

/// <summary>Match size: one undoable resize of the selection to the key object's size.</summary>
public enum MatchSizeMode
{
    Both,
    Width,
    Height
}

public static class MatchSize
{
    /// <summary>The moves that make <paramref name="others"/> match <paramref name="key"/>, ready for ONE bounds batch.
    /// Aspect-locked objects keep their ratio: the other dimension follows the chosen one.</summary>
    public static List<Bounds> Compute(SlideObject key, IEnumerable<SlideObject> others, MatchSizeMode mode)
    {
        var bounds = new List<Bounds>();
        foreach (var o in others)
        {
            // The key object is left out even when it sits in the selection, since it already has
            // the target size.
            if (ReferenceEquals(o, key)) continue;
            double width = o.Width, height = o.Height;
            switch (mode)
            {
                case MatchSizeMode.Width:
                    width = key.Width;
                    // Height scales by the same ratio as width: a 200x100 locked object matched to
                    // a width of 300 becomes 300x150. A zero width skips the scaling, which avoids
                    // a divide by zero.
                    if (o.LockAspectRatio && o.Width > 0) height = o.Height * key.Width / o.Width;
                    break;
                case MatchSizeMode.Height:
                    height = key.Height;
                    if (o.LockAspectRatio && o.Height > 0) width = o.Width * key.Height / o.Height;
                    break;
                default:
                    // In Both mode the ratio lock is not applied, and locked objects take both of
                    // the key's dimensions.
                    width = key.Width; height = key.Height;
                    break;
            }
            // Rounding to two decimals stops floating-point noise from reporting a change; the
            // comparison below uses the rounded values.
            width = Math.Round(width, 2); height = Math.Round(height, 2);
            // Position stays fixed and only objects whose size actually changes are listed, so an
            // empty list means nothing to do.
            if (width != o.Width || height != o.Height) bounds.Add(new Bounds(o, o.X, o.Y, width, height));
        }
        return bounds;
    }

    public static string Caption(MatchSizeMode mode) => mode switch
    {
        MatchSizeMode.Width => "Same Width",
        MatchSizeMode.Height => "Same Height",
        _ => "Same Size"
    };
}
