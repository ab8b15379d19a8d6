namespace NortaRo.Core.Media.Editing;

/// <summary>A text overlay burned in over a window of export time (seconds).</summary>
public sealed record TextOverlay(
    string TextFile,        // caption file
    string FontFile,        // font path on disk
    int X, int Y,           // pixel placement
    int FontSize = 36,
    string Color = "white",
    double From = 0, double? To = null);

/// <summary>An image / logo overlay over a window of export time (seconds).</summary>
public sealed record ImageOverlay(
    string ImageFile,       // png / jpg path on disk
    int X, int Y,           // pixel placement of the top-left corner
    int Width = 0,
    double From = 0, double? To = null);

/// <summary>
/// A resolved timeline-transition boundary: a cut in the export
/// plan that gets a transition between the preceding and following
/// exported pieces. Seconds are source (media) time and Order is the
/// boundary's index in plan order.
/// </summary>
public sealed record CutTransitionAt(
    double SourceTime,
    int Order,
    CutTransitionKind? Kind,
    double? Seconds = null);
