namespace NortaRo.Core.Animation;

/// <summary>What the renderer needs to draw one frame of a slide transition.</summary>
/// <remarks>
/// Offsets are fractions of the slide, so no host has to know the width the player is drawn at. Clip rings
/// are normalised to the slide; the host turns them into its geometry. A null clip draws the element as it
/// stands.
/// </remarks>
public readonly record struct TransitionFrame(
    double NewX, double NewY, double NewOpacity, double NewScale,
    double OldX, double OldY, bool OldOnTop, IReadOnlyList<(double X, double Y)[]>? Clip);
