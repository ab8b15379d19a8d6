using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes.Icons;

/// <summary>
/// Shared rules for a <see cref="ButtonObject"/>'s Lucide icon label, used
/// identically by the canvas, the expanded-view renderer, and the HTML
/// generator.
/// </summary>
public static class ButtonIcons
{
    /// <summary>
    /// The suggested picker icons: arrow-right, arrow-left, chevron-right/left,
    /// play, pause, rotate-ccw (restart), house, check, x, info,
    /// circle-question-mark, download, external-link, volume-2, menu.
    /// </summary>
    public static readonly IReadOnlyList<string> Suggested =
    [
        "arrow-right", "arrow-left", "chevron-right", "chevron-left",
        "play", "pause", "rotate-ccw", "house",
        "check", "x", "info", "circle-question-mark",
        "download", "external-link", "volume-2", "menu"
    ];

    /// <summary>
    /// The icon's stroke colour: an explicit <see cref="ButtonObject.IconColor"/>
    /// wins; else the first non-empty run colour of the label text; else the
    /// "@text" token.
    /// </summary>
    public static string ColorFor(ButtonObject button, RichText? text) =>
        button.IconColor ??
        (text?.Paragraphs.SelectMany(p => p.Runs).Select(r => r.Color)
            .FirstOrDefault(c => !string.IsNullOrWhiteSpace(c))
         ?? "@text");

    /// <summary>
    /// The icon's on-screen edge for a placement and frame size; never negative
    /// — a degenerate button (zero or inside-out bounds) clamps to zero rather
    /// than handing back an inverted size.
    /// </summary>
    public static double IconSize(ButtonIconPlacement placement, double width, double height)
    {
        // Negative bounds clamp to zero first, so the result is never negative. For example, a
        // width of -10 and a height of 50 give 0.
        width = Math.Max(0, width);
        height = Math.Max(0, height);
        // For example, a 200×50 button with the default placement gives min(25, 80) = 25, Top
        // gives min(20, 100) = 20, and IconOnly gives 50 × 0.6 = 30.
        return placement switch
        {
            ButtonIconPlacement.Top => Math.Min(height * 0.4, width * 0.5),
            ButtonIconPlacement.IconOnly => Math.Min(width, height) * 0.6,
            _ => Math.Min(height * 0.5, width * 0.4)
        };
    }

    /// <summary>
    /// Proportional stroke for a size — 2 px scaled on the 24 px viewBox,
    /// 1 px floor.
    /// </summary>
    public static double Stroke(double size) => Math.Max(1, size * 2 / 24d);

    /// <summary>True when a button carries an icon by id.</summary>
    public static bool HasIcon(SlideObject o) => o is ButtonObject { IconId: { Length: > 0 } };
}
