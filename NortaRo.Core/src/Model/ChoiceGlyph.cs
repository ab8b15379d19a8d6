using System.Globalization;

namespace NortaRo.Core.Model;

/// <summary>What the mark above the label is: the radio button or the quiz-drop target's tick.</summary>
public enum ChoiceGlyphKind
{
    Radio,
    Check,
    Circle = Radio,
    CheckBox = Check,
}

/// <summary>
/// A renderer-neutral description of one choice mark, so the player and the author's preview
/// draw the same thing.
/// </summary>
/// <param name="Kind">Which mark to draw: the radio knob, or the check drop's tick.</param>
/// <param name="Size">The part's outer side length, CSS pixels.</param>
/// <param name="Ring">The Size-sided outer square, as an SVG-grammar fill value.</param>
/// <param name="Face">The square between the ring and the mark, as an SVG-grammar fill value.</param>
/// <param name="Mark">The fill of the radio's centre dot or the check drop's tick.</param>
/// <param name="Checked">Whether the mark is drawn at all (a selected radio / a filled check drop).</param>
public sealed record ChoiceGlyphLook(ChoiceGlyphKind Kind, double Size, string Ring, string Face, string Mark, bool Checked)
{
    /// <summary>The ring's stroke width.</summary>
    public double RingWidth => Math.Max(1, Size * 0.10);
}

/// <summary>
/// The choice mark's geometry and its theme-neutral defaults (hover/down/selected states and a
/// fresh object's attributes), shared by both renderers.
/// </summary>
public static class ChoiceGlyph
{
    /// <summary>Nominal glyph size per font-size unit.</summary>
    public const double SizePerFont = 0.9090909090909091; // 20 / 22
    /// <summary>Nominal glyph size floor (CSS pixels).</summary>
    public const double MinSize = 10;
    /// <summary>Nominal glyph size cap (CSS pixels).</summary>
    public const double MaxSize = 64;
    /// <summary>The ring's thickness as a ratio of the square side.</summary>
    public const double RingRatio = 0.10;
    /// <summary>The knob's centre dot, side as a ratio of the square side.</summary>
    public const double DotRatio = 0.50;
    /// <summary>A drop corner's cut as a ratio of the square side.</summary>
    public const double CornerRatio = 0.15;
    /// <summary>The drop tick's stroke width as a ratio of the tick box.</summary>
    public const double TickRatio = 0.14;
    /// <summary>Default inset before the glyph (CSS pixels).</summary>
    public const double LeadInset = 6;
    /// <summary>Default gap between the glyph and the label text (CSS pixels).</summary>
    public const double Gap = 8;
    /// <summary>The knob's default resting ring — neutral medium gray.</summary>
    public const string RestRing = "#6B7280";
    /// <summary>The knob's default face color: white.</summary>
    public const string FaceColor = "#FFFFFF";
    /// <summary>The "on" color: a theme parameter token.</summary>
    public const string OnColor = "@accent1";

    /// <summary>The quiz drop's font size.</summary>
    public const double QuizFontSize = 22;

    /// <summary>The tick's control points, fractions of the Size-square.</summary>
    public static IReadOnlyList<(double X, double Y)> TickPoints { get; } =
    [
        (0.24, 0.52), (0.43, 0.70), (0.77, 0.32),
    ];

    /// <summary>The tick's points SVG-grammar encodable — the renderers scale them by the part's size.</summary>
    public static string TickSvgPoints =>
        string.Join(" ", TickPoints.Select(p => F(p.X) + "," + F(p.Y)));

    /// <summary>A choice object's glyph kind: <see cref="RadioButtonObject"/> for the radio, any other for the check.</summary>
    public static ChoiceGlyphKind KindOf(SlideObject o) =>
        o is RadioButtonObject ? ChoiceGlyphKind.Radio : ChoiceGlyphKind.Check;

    /// <summary>The glyph's nominal side for a font size — the authoring size before clamping to the fit.</summary>
    public static double NominalSize(double fontSize) =>
        Math.Clamp(fontSize * SizePerFont, MinSize, MaxSize);

    /// <summary>The glyph's drawn side for a box, capped to the glyph area's own width and height,
    /// so the mark never grows out of its hit area. 0 when the area is hairline.</summary>
    public static double Size(double width, double height, double fontSize) =>
        Math.Max(0, Math.Min(NominalSize(fontSize), Math.Min(Math.Max(0, width), Math.Max(0, height))));

    /// <summary>The label text's font size — the largest non-empty run, or 18.</summary>
    public static double LabelFontSize(RichText? text)
    {
        // Runs with empty text are ignored, so an empty trailing run with a large size does not
        // inflate the label size.
        var sizes = text?.Paragraphs.SelectMany(p => p.Runs).Where(r => r.Text.Length > 0).Select(r => r.FontSize).ToList();
        // Null text or text with no non-empty run falls back to 18.
        return sizes is null || sizes.Count == 0 ? 18 : sizes.Max();
    }

    /// <summary>The label text's offset: <see cref="LeadInset"/>, the glyph, then <see cref="Gap"/>.</summary>
    public static double LabelOffset(double glyphSize) => LeadInset + glyphSize + Gap;

    /// <summary>
    /// Invariant culture keeps a decimal point in the SVG point list whatever the locale; 0.52
    /// formats as "0.52", never "0,52".
    /// </summary>
    private static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>Whether a member state applies the mark's selection — its name carries
    /// "Selected" as a whole-word token ("selected", "Selected All").</summary>
    public static bool IsSelectedState(string? stateName) =>
        stateName is not null && stateName.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Contains("Selected", StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The knob's drawing description at the given size, as both renderers realise it. An absent
    /// or transparent outline draws the rest ring (the on color when checked) and the on-colored mark.
    /// </summary>
    public static ChoiceGlyphLook Resolve(ChoiceGlyphKind kind, double size, string? outline, bool isChecked)
    {
        // Null, empty and "transparent" outlines all mean no explicit outline.
        string? ringColor = string.IsNullOrEmpty(outline) || outline == "transparent" ? null : outline;
        string ring = ringColor ?? (isChecked ? OnColor : RestRing);
        // An explicit outline colors both the ring and the mark; otherwise the mark always takes
        // the on color, checked or not.
        return new ChoiceGlyphLook(kind, size, ring, FaceColor, ringColor ?? OnColor, isChecked);
    }

    /// <summary>
    /// The choice mark's default states: hover and selected recolor the mark to the on color,
    /// down adds a pressed opacity, disabled fades it, and visited carries no change.
    /// </summary>
    public static IEnumerable<ObjectState> DefaultStates()
    {
        yield return new ObjectState { Name = "Hover", Props = { Stroke = OnColor } };
        yield return new ObjectState { Name = "Down", Props = { Stroke = OnColor, Opacity = 0.8 } };
        yield return new ObjectState { Name = "Selected", Props = { Stroke = OnColor } };
        yield return new ObjectState { Name = "Disabled", Props = { Opacity = 0.5 } };
        // Visited is still added with no properties, so every fresh choice object carries all five
        // states.
        yield return new ObjectState { Name = "Visited" };
    }

    /// <summary>A fresh choice object of the given kind: default size and label typography, and the
    /// canonical <see cref="DefaultStates"/>.</summary>
    public static T CreateDefault<T>() where T : SlideObject, new()
    {
        // Every new choice object starts 220 by 36 with an 18 point "Option" label, which is the
        // same size LabelFontSize falls back to.
        var o = new T { Width = 220, Height = 36, Text = RichText.FromPlain("Option", 18) };
        foreach (var s in DefaultStates()) o.States.Add(s);
        return o;
    }
}
