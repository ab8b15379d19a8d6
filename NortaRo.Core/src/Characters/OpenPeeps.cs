using System.Text.Json;
using System.Text.Json.Serialization;
using NortaRo.Core.Model;

namespace NortaRo.Core.Characters;

/// <summary>Which layer a body part belongs to.</summary>
public enum CharacterSlot
{
    /// <summary>
    /// Body, head and face always hold a part, while facial hair and accessory may be empty.
    /// </summary>
    Body,
    Head,
    Face,
    FacialHair,
    Accessory,
}

/// <summary>One layer's worth of line art.</summary>
public sealed record PeepPath(string Data, PeepInk Ink);

/// <summary>A selectable body part with its artwork.</summary>
public sealed record PeepPart(
    string Id, CharacterSlot Slot, string Name, IReadOnlyList<PeepPath> Paths)
{
    /// <summary>
    /// The figure is worked out from the id alone, so any part asks the same way a body does.
    /// </summary>
    public CharacterFigure Figure => OpenPeeps.FigureOfBody(Id);
}

/// <summary>One placed piece of line art.</summary>
public readonly record struct PlacedPeepPart(PeepPart Part, double X, double Y);

/// <summary>
/// A named look from the library (a preset in the character picker).
/// </summary>
public sealed record PeepPreset(string Id, string Name, CharacterLook Look)
{
    /// <summary>
    /// A preset's figure comes from its body part, which decides its default height and width.
    /// </summary>
    public CharacterFigure Figure => OpenPeeps.FigureOfBody(Look.Body);
}

/// <summary>
/// A state that only swaps the face, given a name rather than ticked by hand.
/// </summary>
public sealed record PeepExpression(string StateName, string Face);
