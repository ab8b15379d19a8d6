// Stand-in for the WpfMath/XamlMath library: lays the parsed formula out in boxes (simple rules
// after TeX's: italic letters, spaced operators, stacked fractions, raised and lowered scripts,
// radicals, stretched fences, matrices, accents) and draws them as glyph outlines and rules.
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace XamlMath;

/// <summary>A laid-out piece: its width and its extent above and below the baseline.</summary>
internal abstract class TexBox
{
    public double Width { get; protected init; }
    public double Ascent { get; protected init; }
    public double Descent { get; protected init; }
    public double Height => Ascent + Descent;

    /// <summary>Adds the piece's outlines to <paramref name="group"/>, its baseline starting at (x, y).</summary>
    public abstract void Draw(GeometryGroup group, double x, double y);
}

/// <summary>A fixed outline with its baseline at y = 0.</summary>
internal sealed class ShapeBox : TexBox
{
    private readonly Geometry _shape;

    public ShapeBox(Geometry shape, double width, double ascent, double descent)
    {
        if (shape.CanFreeze) shape.Freeze();
        _shape = shape;
        Width = width;
        Ascent = ascent;
        Descent = descent;
    }

    public override void Draw(GeometryGroup group, double x, double y)
    {
        if (_shape.IsEmpty()) return;
        // Wrapped, so the outline keeps any transform of its own.
        group.Children.Add(new GeometryGroup { Children = { _shape }, Transform = new TranslateTransform(x, y) });
    }
}

/// <summary>Pieces placed at offsets from the box's own origin.</summary>
internal sealed class StackBox : TexBox
{
    private readonly List<(TexBox Box, double X, double Y)> _parts;

    public StackBox(List<(TexBox Box, double X, double Y)> parts, double? width = null)
    {
        _parts = parts;
        Width = width ?? (parts.Count == 0 ? 0 : parts.Max(p => p.X + p.Box.Width));
        Ascent = parts.Count == 0 ? 0 : Math.Max(0, parts.Max(p => p.Box.Ascent - p.Y));
        Descent = parts.Count == 0 ? 0 : Math.Max(0, parts.Max(p => p.Box.Descent + p.Y));
    }

    public override void Draw(GeometryGroup group, double x, double y)
    {
        foreach (var (box, dx, dy) in _parts) box.Draw(group, x + dx, y + dy);
    }
}

/// <summary>
/// Glyphs come from the named system font through WPF text formatting, with fixed ratios in place
/// of font metrics. WpfMath draws from its own bundled TeX fonts and their metric tables.
/// </summary>
internal sealed class TexLayout(string fontName, bool display)
{
    private readonly FontFamily _family = new(fontName);
    private readonly bool _display = display;

    public TexBox Build(TexNode node, double size, bool displayStyle) => Layout(node, size, displayStyle);

    private double Axis(double size) => size * 0.25;
    private double Rule(double size) => Math.Max(0.5, size * 0.05);

    private TexBox Layout(TexNode node, double size, bool disp) => node switch
    {
        RowNode row => Row(row.Items, size, disp),
        SymNode sym => Symbol(sym, size),
        FracNode frac => Fraction(frac, size, disp),
        RootNode root => Radical(root, size, disp),
        ScriptsNode sc => Scripts(sc, size, disp),
        FenceNode fence => Fence(fence, size, disp),
        MatrixNode m => Matrix(m, size, disp),
        AccentNode a => Accent(a, size, disp),
        SpaceNode sp => new StackBox([], sp.Em * size),
        _ => new StackBox([]),
    };

    private TexBox Row(IReadOnlyList<TexNode> items, double size, bool disp)
    {
        var parts = new List<(TexBox, double, double)>();
        double x = 0;
        for (int i = 0; i < items.Count; i++)
        {
            var kind = KindOf(items[i]);
            // Relations get a thick space each side, binary operators a medium one; neither at the
            // start of a row, where they read as signs.
            double gap = kind switch
            {
                SymKind.Relation when i > 0 => 5.0 / 18,
                SymKind.Binary when i > 0 && KindOf(items[i - 1]) is not (SymKind.Binary or SymKind.Relation) => 4.0 / 18,
                SymKind.Function when i > 0 => 1.0 / 18,
                _ => 0,
            } * size;
            x += gap;
            var box = Layout(items[i], size, disp);
            parts.Add((box, x, 0));
            x += box.Width + gap;
            if (kind is SymKind.Punctuation) x += 3.0 / 18 * size;
            else if (kind is SymKind.Function && i + 1 < items.Count && KindOf(items[i + 1]) is SymKind.Identifier or SymKind.Number)
                x += 3.0 / 18 * size;
        }
        return new StackBox(parts, Math.Max(0, x));
    }

    private static SymKind KindOf(TexNode node) => node switch
    {
        SymNode s => s.Kind,
        ScriptsNode { Base: SymNode b } => b.Kind,
        _ => SymKind.Ordinary,
    };

    private TexBox Glyphs(string text, double size, bool italic, bool bold = false)
    {
        var face = new Typeface(_family, italic ? FontStyles.Italic : FontStyles.Normal,
            bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
        var formatted = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, face,
            Math.Max(0.5, size), Brushes.Black, 1.0);
        var geometry = formatted.BuildGeometry(new Point(0, -formatted.Baseline));
        // Italic letters lean past their advance; a little room keeps a script clear of them.
        var width = formatted.WidthIncludingTrailingWhitespace + (italic ? size * 0.04 : 0);
        return new ShapeBox(geometry, width, formatted.Baseline * 0.78, (formatted.Height - formatted.Baseline) * 0.7);
    }

    private TexBox Symbol(SymNode sym, double size) => sym.Kind switch
    {
        SymKind.Large => Glyphs(sym.Text, size * (_display ? 1.6 : 1.25), false),
        _ => Glyphs(sym.Text, size, sym.Italic),
    };

    private TexBox Fraction(FracNode frac, double size, bool disp)
    {
        // In display style the parts keep the size; inline they shrink, down to a floor.
        double part = disp ? size : Math.Max(size * 0.75, 4);
        var num = Layout(frac.Numerator, part, false);
        var den = Layout(frac.Denominator, part, false);
        double rule = Rule(size), gap = size * (disp ? 0.2 : 0.12), pad = size * 0.12;
        double width = Math.Max(num.Width, den.Width) + 2 * pad;
        double axis = Axis(size);
        var parts = new List<(TexBox, double, double)>
        {
            (num, (width - num.Width) / 2, -(axis + rule / 2 + gap + num.Descent)),
            (den, (width - den.Width) / 2, -axis + rule / 2 + gap + den.Ascent),
        };
        if (frac.Bar)
            parts.Add((Bar(width - pad, rule), pad / 2, -axis));
        return new StackBox(parts, width + size * 0.1);
    }

    /// <summary>A horizontal rule of <paramref name="width"/>, centred on its baseline.</summary>
    private static TexBox Bar(double width, double thickness) =>
        new ShapeBox(new RectangleGeometry(new Rect(0, -thickness / 2, Math.Max(0, width), thickness)), width, thickness / 2, thickness / 2);

    private TexBox Scripts(ScriptsNode sc, double size, bool disp)
    {
        var nucleus = Layout(sc.Base, size, disp);
        double small = Math.Max(size * 0.7, 4);
        var sub = sc.Sub is null ? null : Layout(sc.Sub, small, false);
        var sup = sc.Sup is null ? null : Layout(sc.Sup, small, false);
        // Big operators in display style take their scripts as limits above and below.
        if (_display && disp && sc.Base is SymNode { Kind: SymKind.Large } or SymNode { Text: "lim" })
        {
            double w = Math.Max(nucleus.Width, Math.Max(sub?.Width ?? 0, sup?.Width ?? 0));
            double g = size * 0.12;
            var limits = new List<(TexBox, double, double)> { (nucleus, (w - nucleus.Width) / 2, 0) };
            if (sup is not null) limits.Add((sup, (w - sup.Width) / 2, -(nucleus.Ascent + g + sup.Descent)));
            if (sub is not null) limits.Add((sub, (w - sub.Width) / 2, nucleus.Descent + g + sub.Ascent));
            return new StackBox(limits, w);
        }
        double supShift = Math.Max(nucleus.Ascent - small * 0.45, size * 0.38);
        double subShift = Math.Max(nucleus.Descent + small * 0.1, size * 0.2);
        if (sup is not null && sub is not null)
        {
            // Keep a clear gap between the two scripts.
            double clash = size * 0.12 - ((supShift - sup.Descent) - (sub.Ascent - subShift));
            if (clash > 0) { supShift += clash / 2; subShift += clash / 2; }
        }
        var parts = new List<(TexBox, double, double)> { (nucleus, 0, 0) };
        double x = nucleus.Width + size * 0.03;
        if (sup is not null) parts.Add((sup, x, -supShift));
        if (sub is not null) parts.Add((sub, x, subShift));
        return new StackBox(parts, x + Math.Max(sup?.Width ?? 0, sub?.Width ?? 0) + size * 0.05);
    }

    private TexBox Radical(RootNode root, double size, bool disp)
    {
        var body = Layout(root.Body, size, disp);
        double rule = Rule(size), gap = size * 0.12;
        double top = body.Ascent + gap + rule;
        double bottom = Math.Max(body.Descent, size * 0.1);
        double sign = size * 0.55;
        // The sign: a short tick, down to the bottom, up to the top, then over the body.
        var path = new PathGeometry();
        var figure = new PathFigure { StartPoint = new Point(0, -top * 0.45), IsClosed = false };
        figure.Segments.Add(new PolyLineSegment(
        [
            new Point(sign * 0.25, -top * 0.55),
            new Point(sign * 0.55, bottom),
            new Point(sign, -top + rule / 2),
            new Point(sign + body.Width + size * 0.1, -top + rule / 2),
        ], true));
        path.Figures.Add(figure);
        var stroked = path.GetWidenedPathGeometry(new Pen(Brushes.Black, rule) { LineJoin = PenLineJoin.Miter });
        var parts = new List<(TexBox, double, double)>();
        double x = 0;
        if (root.Index is not null)
        {
            var index = Layout(root.Index, Math.Max(size * 0.55, 4), false);
            parts.Add((index, 0, -(top * 0.5 + index.Descent)));
            x = Math.Max(0, index.Width - sign * 0.45);
        }
        parts.Add((new ShapeBox(stroked, sign + body.Width + size * 0.1, top + rule, bottom + rule), x, 0));
        parts.Add((body, x + sign + size * 0.05, 0));
        return new StackBox(parts);
    }

    private TexBox Fence(FenceNode fence, double size, bool disp)
    {
        var body = Layout(fence.Body, size, disp);
        double axis = Axis(size);
        // Delimiters grow to cover the body evenly about the math axis.
        double half = Math.Max(Math.Max(body.Ascent - axis, body.Descent + axis), size * 0.5) + size * 0.1;
        var parts = new List<(TexBox, double, double)>();
        double x = 0;
        if (fence.Open.Length > 0)
        {
            var open = Delimiter(fence.Open, size, half);
            parts.Add((open, x, 0));
            x += open.Width;
        }
        parts.Add((body, x, 0));
        x += body.Width;
        if (fence.Close.Length > 0)
        {
            var close = Delimiter(fence.Close, size, half);
            parts.Add((close, x, 0));
            x += close.Width;
        }
        return new StackBox(parts, x);
    }

    /// <summary>A delimiter glyph stretched to reach <paramref name="half"/> above and below the axis.</summary>
    private TexBox Delimiter(string text, double size, double half)
    {
        var face = new Typeface(_family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        var formatted = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, face,
            Math.Max(0.5, size), Brushes.Black, 1.0);
        var glyph = formatted.BuildGeometry(new Point(0, -formatted.Baseline));
        var ink = glyph.Bounds;
        if (ink.IsEmpty) return new StackBox([], formatted.WidthIncludingTrailingWhitespace);
        double axis = Axis(size);
        // One glyph is scaled vertically here. WpfMath instead picks a larger size of the
        // delimiter or builds it from extension pieces.
        double stretch = Math.Max(1, 2 * half / Math.Max(1e-6, ink.Height));
        // Centre the ink on the axis, then stretch it vertically about the axis.
        var transform = new TransformGroup();
        transform.Children.Add(new TranslateTransform(0, -axis - (ink.Top + ink.Height / 2)));
        transform.Children.Add(new ScaleTransform(1, stretch, 0, -axis));
        var placed = glyph.Clone();
        placed.Transform = transform;
        // Wrapped, so the stretch stays when the box sets its own placement transform.
        var flat = new GeometryGroup { Children = { placed } };
        double width = formatted.WidthIncludingTrailingWhitespace + size * 0.05;
        return new ShapeBox(flat, width, axis + ink.Height * stretch / 2, Math.Max(0, ink.Height * stretch / 2 - axis));
    }

    private TexBox Matrix(MatrixNode m, double size, bool disp)
    {
        if (m.Rows.Count == 0) return new StackBox([]);
        var cells = m.Rows.Select(r => r.Select(c => Layout(c, size, false)).ToList()).ToList();
        int columns = cells.Max(r => r.Count);
        var widths = Enumerable.Range(0, columns)
            .Select(c => cells.Max(r => c < r.Count ? r[c].Width : 0)).ToArray();
        double colGap = size * 0.8, rowGap = size * 0.35;
        var parts = new List<(TexBox, double, double)>();
        double y = 0;
        var baselines = new List<double>();
        for (int r = 0; r < cells.Count; r++)
        {
            double ascent = Math.Max(cells[r].Count == 0 ? 0 : cells[r].Max(b => b.Ascent), size * 0.7);
            double descent = Math.Max(cells[r].Count == 0 ? 0 : cells[r].Max(b => b.Descent), size * 0.25);
            if (r > 0) y += rowGap;
            y += ascent;
            baselines.Add(y);
            double x = 0;
            for (int c = 0; c < cells[r].Count; c++)
            {
                parts.Add((cells[r][c], x + (widths[c] - cells[r][c].Width) / 2, y));
                x += widths[c] + colGap;
            }
            y += descent;
        }
        // The whole grid sits centred on the math axis.
        double shift = -(y / 2) - Axis(size);
        var centred = parts.Select(p => (p.Item1, p.Item2, p.Item3 + shift)).ToList();
        return new StackBox(centred, widths.Sum() + colGap * (columns - 1));
    }

    private TexBox Accent(AccentNode a, double size, bool disp)
    {
        var body = Layout(a.Body, size, disp);
        double rule = Rule(size) * 0.8, gap = size * 0.08;
        if (a.Kind == "underline")
            return new StackBox([(body, 0, 0), (Bar(body.Width, rule), 0, body.Descent + gap + rule)], body.Width);
        if (a.Kind is "overline" or "bar")
            return new StackBox([(body, 0, 0), (Bar(body.Width, rule), 0, -(body.Ascent + gap + rule))], body.Width);
        string mark = a.Kind switch
        {
            "vec" => "→",
            "hat" or "widehat" => "^",
            "tilde" or "widetilde" => "~",
            "dot" => "˙",
            _ => "¨",
        };
        var accent = Glyphs(mark, size * (a.Kind == "vec" ? 0.7 : 0.9), false);
        return new StackBox(
        [
            (body, 0, 0),
            (accent, Math.Max(0, (body.Width - accent.Width) / 2), -(body.Ascent + gap + accent.Descent)),
        ], Math.Max(body.Width, accent.Width));
    }
}
