using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NortaRo.Wpf.Rendering;

/// <summary>Lays out a text box's columns: <c>ColumnCount</c> copies of its text, each <c>Gap</c>
/// apart, with each column cut to the whole lines that fit its height — balanced across the columns,
/// greedy fill first (so the first column takes the most). Every copy is measured and arranged at full
/// size under a clip, offset by its column's first line. Right-to-left boxes order the columns from the
/// right.</summary>
public sealed class TextColumnsPanel : FrameworkElement
{
    private readonly double _gap;
    private readonly bool _rightToLeft;
    private double _columnWidth;
    private readonly List<FrameworkElement> _copies = new();
    private List<(double Top, double Bottom)> _lines = new();
    private List<(int First, int Last)> _columns = new();

    public int ColumnCount { get; }
    public double Gap => _gap;
    public double ColumnWidth => _columnWidth;
    /// <summary>The slice of the <see cref="Lines"/> list each column shows.</summary>
    public IReadOnlyList<(int First, int Last)> ColumnLines => _columns;
    /// <summary>One (top, bottom) pair per flow line, measured at the column width.</summary>
    public IReadOnlyList<(double Top, double Bottom)> Lines => _lines;

    public FrameworkElement ColumnContent(int index) => _copies[index];

    public TextColumnsPanel(int columns, double gap, bool rightToLeft, Func<FrameworkElement> build)
    {
        // At least one column and a gap of at least 0, so the width division below always holds.
        ColumnCount = Math.Max(1, columns);
        _gap = Math.Max(0, gap);
        _rightToLeft = rightToLeft;
        for (int i = 0; i < ColumnCount; i++)
        {
            var copy = build();
            _copies.Add(copy);
            // Children must be registered as visual and logical children, or WPF won't render them
            // or pass down inherited properties.
            AddVisualChild(copy);
            AddLogicalChild(copy);
        }
    }

    protected override int VisualChildrenCount => _copies.Count;
    protected override Visual GetVisualChild(int index) => _copies[index];
    protected override IEnumerator LogicalChildren => _copies.GetEnumerator();

    protected override Size MeasureOverride(Size availableSize)
    {
        // Infinite width means an unconstrained measure: copies take their natural width and the
        // column width follows from them.
        double width = double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
        // For example, 500 px across 3 columns with a 10 px gap gives (500 - 20) / 3 = 160 px per
        // column.
        _columnWidth = Math.Max(1, (width - _gap * (ColumnCount - 1)) / ColumnCount);
        foreach (var c in _copies)
            c.Measure(new Size(width <= 0 ? double.PositiveInfinity : _columnWidth, double.PositiveInfinity));
        if (width <= 0)
            _columnWidth = _copies.Max(c => c.DesiredSize.Width);
        // Every copy measures at the same width, so the first copy's lines are every copy's lines
        _lines = LinesOf(_copies[0]);
        double height = Balance(_lines, ColumnCount, out _columns);
        return new Size(width <= 0 ? _columnWidth * ColumnCount + _gap * (ColumnCount - 1) : width, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Every copy is arranged at its full text height and shifted up by its first line, so only
        // the clip decides what shows.
        double copyHeight = _copies[0].DesiredSize.Height;
        for (int i = 0; i < _copies.Count; i++)
        {
            double x = i * (_columnWidth + _gap);
            if (_rightToLeft) x = finalSize.Width - x - _columnWidth;
            // Columns past the balanced split get an empty range and are hidden.
            var (first, last) = i < _columns.Count ? _columns[i] : (-1, -2);
            var copy = _copies[i];
            if (first < 0 || last < first)
            {
                // a column without lines keeps its slot and hides its copy
                copy.Arrange(new Rect(x, 0, _columnWidth, copyHeight));
                // An empty clip hides the copy but keeps it in the tree, so measuring it again
                // stays cheap.
                copy.Clip = Geometry.Empty;
                continue;
            }
            double top = _lines[first].Top;
            double bottom = _lines[last].Bottom;
            copy.Arrange(new Rect(x, -top, _columnWidth, copyHeight));
            // the clip spans the gaps on both sides so ink overhanging the column edge stays visible
            copy.Clip = new RectangleGeometry(
                new Rect(-_gap / 2 - 40, top, _columnWidth + _gap + 80, bottom - top));
        }
        return finalSize;
    }

    /// <summary>The flow lines of a laid-out panel: each child (a TextBlock, or a DockPanel whose last
    /// TextBlock holds the text) is split into equal lines of its TextBlock's
    /// <see cref="TextBlock.LineHeight"/>, or taken as one line when none is set. Returns each line's top
    /// and bottom in panel coordinates.</summary>
    public static List<(double Top, double Bottom)> LinesOf(FrameworkElement stack)
    {
        var lines = new List<(double, double)>();
        if (stack is not Panel panel) return lines;
        double y = 0;
        foreach (UIElement child in panel.Children)
        {
            var margin = (child as FrameworkElement)?.Margin ?? default;
            double top = y + margin.Top;
            // Margins are excluded from a line's height but still advance y, so gaps between
            // paragraphs fall between lines.
            double height = Math.Max(0, child.DesiredSize.Height - margin.Top - margin.Bottom);
            var flow = child as TextBlock ?? (child as DockPanel)?.Children.OfType<TextBlock>().LastOrDefault();
            double lineHeight = flow is { LineHeight: > 0 and var lh } ? lh : height;
            // Rounding absorbs small measuring error. For example, 61 px at a 20 px line height
            // gives 3 lines.
            int n = lineHeight <= 0 ? 0 : Math.Max(1, (int)Math.Round(height / lineHeight));
            if (height > 0)
                for (int k = 0; k < n; k++)
                    lines.Add((top + k * height / n, top + (k + 1) * height / n));
            y += child.DesiredSize.Height;
        }
        return lines;
    }

    /// <summary>Split the lines into at most <paramref name="columns"/> consecutive runs of near-equal height
    /// (binary search over the best achievable max, then a greedy fill — first column takes the most).
    /// Returns the resulting column height.</summary>
    public static double Balance(IReadOnlyList<(double Top, double Bottom)> lines, int columns,
        out List<(int First, int Last)> split)
    {
        split = new List<(int, int)>();
        if (lines.Count == 0) return 0;
        double total = lines[^1].Bottom - lines[0].Top;
        // The lower bound is the tallest single line, since a line can't be split, or an even
        // share of the total, whichever is larger.
        double lo = Math.Max(lines.Max(l => l.Bottom - l.Top), total / columns);
        double hi = total;
        // The 40 iterations and the 0.01 px stop keep the search bounded even when the two limits
        // never close.
        for (int i = 0; i < 40 && hi - lo > 0.01; i++)
        {
            double m = (lo + hi) / 2;
            if (Fill(lines, columns, m) is not null) hi = m; else lo = m;
        }
        // hi always fills, because the total height fits one column, so the fallback is only a
        // guard.
        split = Fill(lines, columns, hi) ?? [(0, lines.Count - 1)];
        return split.Max(c => lines[c.Last].Bottom - lines[c.First].Top);
    }

    private static List<(int First, int Last)>? Fill(IReadOnlyList<(double Top, double Bottom)> lines, int columns, double height)
    {
        var split = new List<(int, int)>();
        for (int i = 0; i < lines.Count;)
        {
            if (split.Count == columns) return null;
            int first = i;
            double top = lines[first].Top;
            // Greedy: each column takes lines until the next one would pass the height, with 0.01
            // px of float tolerance.
            for (i++; i < lines.Count && lines[i].Bottom - top <= height + 0.01; i++) { }
            split.Add((first, i - 1));
        }
        return split;
    }
}
