using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Equations;
using WpfMath.Parsers;
using WpfMath.Rendering;
using XamlMath;

namespace NortaRo.Wpf.Equations;

/// <summary>A rendered LaTeX expression in DIPs at its working size. The caller draws it
/// black-filled — geometry has no color of its own.</summary>
/// <param name="Geometry">Glyph outlines origin-aligned to the returned size, or null when
/// nothing renderable came out.</param>
/// <param name="Errors">The parse errors, plus a render failure reported as a diagnostic —
/// the caller counts, logs and badges them. Never thrown.</param>
public sealed record EquationDrawing(Geometry? Geometry, Size Size, IReadOnlyList<string> Errors);

/// <summary>The WPF math renderer — LaTeX to frozen geometry, no visuals. Stateless, so it
/// can be called per expression at any time.</summary>
public sealed class WpfMathRenderer : IEquationRenderer
{
    private const string TextFont = "Cambria Math";

    /// <summary>The app's one renderer.</summary>
    public static IEquationRenderer Default { get; } = new WpfMathRenderer();

    public EquationDrawing Render(string latex, double fontSize, bool display)
    {
        LatexParseResult parse = LatexParser.Parse(latex);
        List<string> errors = [.. parse.Errors.Select(e => e.Message)];

        string xaml = WpfMathLowering.Lower(parse.Root);
        // An empty lowering result means nothing renderable, so parse errors are returned without
        // a geometry and with a zero size.
        if (xaml.Length == 0) return new EquationDrawing(null, new Size(), errors);

        try
        {
            TexFormula formula = WpfTeXFormulaParser.Instance.Parse(xaml);
            // Display style sets the larger stacked layout for fractions and limits; text style
            // keeps the formula inline-height.
            TexEnvironment mask = WpfTeXEnvironment.Create(
                display ? TexStyle.Display : TexStyle.Text, fontSize, TextFont,
                Brushes.Black);
            Geometry local = formula.RenderToGeometry(
                mask, fontSize);

            // Origin-align so the caller's own scale/offset map onto the true bounds.
            Rect bounds = local.Bounds;
            if (bounds.IsEmpty) return new EquationDrawing(null, new Size(), errors);

            // Combining with an empty geometry under a transform bakes the offset into a new
            // PathGeometry, so the result starts at 0,0 and carries no transform.
            PathGeometry flat = Geometry.Combine(Geometry.Empty, local,
                GeometryCombineMode.Union,
                new TranslateTransform(-bounds.X, -bounds.Y));
            // Freezing makes the geometry read-only and usable from another thread, which
            // per-expression callers may rely on.
            flat.Freeze();
            // Sizes are rounded up to whole DIPs, e.g. 41.2 × 13.6 becomes 42 × 14, so the
            // reported box never clips the outlines.
            return new EquationDrawing(flat,
                new Size(Math.Ceiling(bounds.Width), Math.Ceiling(bounds.Height)), errors);
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            // A renderer bug must never take a whole deck generation down with it.
            errors.Add(e.Message);
            return new EquationDrawing(null, new Size(), errors);
        }
    }
}
