namespace NortaRo.Core.Media.Editing;

/// <summary>What an <see cref="EditPiece"/> plays. Names that stand for the same kind share its value.</summary>
public enum PieceKind
{
    /// <summary>A kept span of the source.</summary>
    Source,
    Normal = Source,
    Original = Source,

    /// <summary>A source span kept in place with its sound silenced.</summary>
    Muted,
    Gap = Muted,

    /// <summary>Added silence (a gap with no picture of its own).</summary>
    Inserted,
    Silence = Inserted,

    /// <summary>A placed media file.</summary>
    Imported,
    Video = Imported,

    /// <summary>A placed picture shown for a while.</summary>
    Still,
    Picture = Still,

    /// <summary>One source frame held for a while.</summary>
    Freeze,
    Hold = Freeze,
}

/// <summary>Where a source time inside a removed stretch lands on the edited timeline.</summary>
public enum SnapDirection
{
    /// <summary>At the start of the next kept source piece.</summary>
    Forward,
    Right = Forward,

    /// <summary>At the end of the last kept source piece before it.</summary>
    Backward,
    Left = Backward,
}

/// <summary>
/// The transition at a cut. Dissolve (1), Wipe, Slide and Circle follow each other in the order of
/// <see cref="CutBlend"/>, one above its value.
/// </summary>
public enum CutTransitionKind
{
    None = 0,
    HardCut = None,
    Dissolve = 1,
    Wipe = 2,
    Slide = 3,
    Circle = 4,
    Dip = 5,
    DipToBlack = Dip,
}

/// <summary>The xfade blends a cut can draw.</summary>
public enum CutBlend
{
    Dissolve,
    Wipe,
    Slide,
    Circle,
}

/// <summary>How a transition clip shows through the overlap (see <see cref="TransitionMask"/>).</summary>
public enum TransitionMaskShape
{
    /// <summary>Nothing shows.</summary>
    None,
    Empty = None,

    /// <summary>The whole frame, at the mask's opacity.</summary>
    Whole,

    /// <summary>The frame shifted sideways by From / To.</summary>
    Slide,
    Scratch = Slide,

    /// <summary>A vertical band from From to To (fractions of the width).</summary>
    Band,
    Wipe = Band,

    /// <summary>The frame with a circular hole of radius From.</summary>
    Circle,
    Shrink = Circle,

    /// <summary>Only a circle of radius From.</summary>
    HollowCircle,
    Expand = HollowCircle,
}

/// <summary>A handle of the crop box, or its body.</summary>
public enum CropHandle
{
    None,
    Move,
    Left,
    Right,
    Top,
    Bottom,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
}

/// <summary>
/// How an edit moves media times; <see cref="EditListTimeMap"/> is the program's map.
/// </summary>
public interface IMediaTimeMap
{
    /// <summary>The new length, when known.</summary>
    double? NewLength { get; }

    /// <summary>The new time of a source time, or null where it was removed.</summary>
    double? Point(double sourceTime);

    /// <summary>A source span on the new timeline, or null where none of it is left.</summary>
    (double NewStart, double NewEnd)? Range(double sourceStart, double sourceEnd);
}
