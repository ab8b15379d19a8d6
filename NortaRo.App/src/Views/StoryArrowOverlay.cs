using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.App.Views;

/// <summary>
/// The drawn <see cref="StoryGraph"/> made visible. One transparent overlay
/// spans the whole card panel and strokes a curve for every edge over the card targets
/// the virtualised panel registered — lines in
/// WPF, not a rendering package. Routing is deterministic: same placement, same path,
/// horizontal joins exit and enter the adjacent card sides, returns wrap via the rows
/// between. <c>IsHitTestVisible</c> stays off: card clicks and drags keep working.
/// </summary>
public sealed class StoryArrowOverlay : FrameworkElement
{
    // Slide-level target rects in this overlay's coordinate space (panel-local, so a
    // viewport scroll moves them in step), from the panel's live realised slots.
    private readonly Dictionary<string, Rect> _cards = new();
    private IReadOnlyList<StoryEdge> _edges = Array.Empty<StoryEdge>();
    private List<Drawn> _drawn = new();
    private string? _hoverSlide;
    private int _hoverEdge = -1;

    /// <summary>
    /// Off so the overlay never steals card clicks or drags; hover comes from the host calling
    /// Hover with a point.
    /// </summary>
    public StoryArrowOverlay() => IsHitTestVisible = false;

    public IReadOnlyDictionary<string, Rect> Cards => _cards;
    public int DrawnCount => _drawn.Count;

    public void SetEdges(IReadOnlyList<StoryEdge> edges)
    {
        _edges = edges;
        Rebuild();
    }

    /// <summary>
    /// Re-reads the panel's realised geometry; true iff a rebuild was needed (rect map
    /// changed).
    /// </summary>
    public bool UpdateCards(DependencyObject cardsHost)
    {
        // The previous map is copied before clearing so an unchanged layout can skip the rebuild
        // and repaint; equal counts plus every old key matching means the maps are identical.
        var before = new Dictionary<string, Rect>(_cards);
        _cards.Clear();
        Collect(cardsHost);
        if (before.Count == _cards.Count
            && before.All(kv => _cards.TryGetValue(kv.Key, out var r) && r == kv.Value))
        {
            return false;
        }
        Rebuild();
        return true;
    }

    /// <summary>
    /// A realised virtualising panel reports all its slots at once and is not descended into; any
    /// other visual is either a tagged slide border or searched recursively, so nested borders
    /// under a matched one are never visited.
    /// </summary>
    private void Collect(DependencyObject parent)
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is VirtualizingCardPanel panel)
            {
                // Both ends must be in a presentation source, otherwise TransformToVisual has no
                // common root and throws.
                if (panel.IsVisible && panel.ActualWidth > 0
                    && PresentationSource.FromVisual(panel) is not null
                    && PresentationSource.FromVisual(this) is not null)
                {
                    var panelToOverlay = panel.TransformToVisual(this);
                    foreach (var (item, rect) in panel.Slots())
                    {
                        if (item is SlideItemViewModel s)
                        {
                            // A later duplicate slide id overwrites the earlier rect.
                            _cards[s.Slide.Id] = panelToOverlay.TransformBounds(rect);
                        }
                    }
                }
            }
            else
            {
                if (child is Border b && b.Tag as string == "slide"
                    && b.DataContext is SlideItemViewModel slide
                    && b.IsVisible && b.ActualWidth > 0
                    && PresentationSource.FromVisual(b) is not null
                    && PresentationSource.FromVisual(this) is not null)
                {
                    var overlayPoint = b.TransformToVisual(this).Transform(new Point(0, 0));
                    _cards[slide.Slide.Id] =
                        new Rect(overlayPoint, new Size(b.ActualWidth, b.ActualHeight));
                }
                else
                {
                    Collect(child);
                }
            }
        }
    }

    private sealed record Drawn(StoryEdge Edge, Point From, Point C1, Point C2, Point To);

    /// <summary>The hovered arrow's label, if the point is within 7 px of a route.</summary>
    public string? Hover(Point p)
    {
        // A point over a card hovers the slide and suppresses edge picking, so arrows running
        // under a card are not chosen there.
        string? slide = null;
        foreach (var (id, rect) in _cards)
        {
            if (rect.Contains(p))
            {
                slide = id;
                break;
            }
        }
        var edge = -1;
        if (slide == null)
        {
            // Only routes closer than 7 px can win; ties keep the earlier edge.
            var best = 7d;
            for (var i = 0; i < _drawn.Count; i++)
            {
                var d = Distance(_drawn[i], p);
                if (d < best)
                {
                    best = d;
                    edge = i;
                }
            }
        }
        // Repaints only when the hovered slide or edge actually changes, keeping mouse moves
        // cheap.
        if (slide != _hoverSlide || edge != _hoverEdge)
        {
            _hoverSlide = slide;
            _hoverEdge = edge;
            InvalidateVisual();
        }
        return edge < 0 ? null : _drawn[edge].Edge.Label;
    }

    public void ClearHover()
    {
        if (_hoverSlide is null && _hoverEdge < 0)
        {
            return;
        }
        _hoverSlide = null;
        _hoverEdge = -1;
        InvalidateVisual();
    }

    private void Rebuild()
    {
        _drawn = new List<Drawn>();
        foreach (var e in _edges)
        {
            // Edges whose ends are not both realised, and self-loops, are skipped, so DrawnCount
            // can be lower than the edge count.
            if (!_cards.TryGetValue(e.FromSlideId, out var a) || !_cards.TryGetValue(e.ToSlideId, out var b)
                || e.FromSlideId == e.ToSlideId)
            {
                continue;
            }
            _drawn.Add(Route(e, a, b));
        }
        InvalidateVisual();
    }

    private static Drawn Route(StoryEdge e, Rect a, Rect b)
    {
        // Rows count as the same when tops differ by under half the source height, which absorbs
        // small layout offsets.
        var sameRow = Math.Abs(a.Top - b.Top) < a.Height * 0.5;
        // Deterministic nudge for non-linear kinds so stacked arcs don't overlap.
        var nudge = e.Kind switch
        {
            StoryEdgeKind.Next => 10,
            StoryEdgeKind.Previous => -10,
            _ => 0,
        };
        if (sameRow)
        {
            // Panel flows left→right then wraps: forward joins ride the side faces,
            // backward ones detour through the full column gutter beyond the near face.
            var forward = b.Left > a.Left;
            var fy = a.Top + a.Height * 0.4 + nudge;
            var from = new Point(forward ? a.Right : a.Left, fy);
            var to = new Point(forward ? b.Left : b.Right, b.Top + b.Height * 0.4 + nudge);
            // Control handles reach a third of the span, at least 30 px; at 300 px apart they sit
            // 100 px in.
            var tension = Math.Max(30, Math.Abs(to.X - from.X) / 3);
            // Past 1.6 card widths the handles dip up by 55% of the height, so a long same-row arc
            // clears the cards between; with width 100, a 200 px gap triggers it.
            var drop = Math.Abs(to.X - from.X) > a.Width * 1.6 ? -a.Height * 0.55 : 0;
            return new Drawn(e, from,
                new Point(from.X + (forward ? tension : -tension), from.Y + drop),
                new Point(to.X + (forward ? -tension : tension), to.Y + drop), to);
        }
        // Different rows (returns ride the wrap): leave the source bottom, enter the target top.
        var down = b.Top > a.Top;
        var fromC = new Point(a.Left + a.Width / 2 + nudge, down ? a.Bottom : a.Top);
        var toC = new Point(b.Left + b.Width / 2 + nudge, down ? b.Top : b.Bottom);
        // Vertical handles take half the gap, at least 40 px, so near rows still bend visibly.
        var t = Math.Max(40, Math.Abs(toC.Y - fromC.Y) / 2);
        return new Drawn(e, fromC,
            new Point(fromC.X, fromC.Y + (down ? t : -t)),
            new Point(toC.X, toC.Y + (down ? -t : t)), toC);
    }

    /// <summary>
    /// Cubic Bezier point at parameter t in [0,1], the same curve BezierTo draws.
    /// </summary>
    private static Point At(Drawn d, double t)
    {
        var u = 1 - t;
        return new Point(
            u * u * u * d.From.X + 3 * u * u * t * d.C1.X + 3 * u * t * t * d.C2.X + t * t * t * d.To.X,
            u * u * u * d.From.Y + 3 * u * u * t * d.C1.Y + 3 * u * t * t * d.C2.Y + t * t * t * d.To.Y);
    }

    private static double Distance(Drawn d, Point p)
    {
        // Hit distance is sampled at 25 points, so it is approximate on long curves.
        const int n = 24;
        var best = double.MaxValue;
        for (var i = 0; i <= n; i++)
        {
            best = Math.Min(best, (At(d, i / (double)n) - p).Length);
        }
        return best;
    }

    private Brush Colour(StoryEdgeKind k, bool strong) => k switch
    {
        StoryEdgeKind.Previous => TryFindResource("AccentBrush") as Brush ?? Brushes.DodgerBlue,
        StoryEdgeKind.Jump => Brushes.SeaGreen,
        StoryEdgeKind.Next => Brushes.DarkOrange,
        _ => strong ? Brushes.DimGray : Brushes.Gray,
    };

    protected override void OnRender(DrawingContext dc)
    {
        // One pass, two layers: unrelated arrows recede while one is hovered (two-pass
        // so the hovered route always paints on top), and a live path is a flat ~1 px
        // line that fattens only while hovered — the chart stays quiet at rest.
        for (var layer = 0; layer < 2; layer++)
        {
            for (var i = 0; i < _drawn.Count; i++)
            {
                var d = _drawn[i];
                var related = _hoverEdge == i
                    || _hoverSlide != null && (d.Edge.FromSlideId == _hoverSlide || d.Edge.ToSlideId == _hoverSlide);
                // Layer 0 paints unrelated arrows, layer 1 related ones, so hovered routes sit on
                // top.
                if ((layer == 1) != related)
                {
                    continue;
                }
                var dimmed = (_hoverEdge >= 0 || _hoverSlide != null) && !related;
                var brush = Colour(d.Edge.Kind, related);
                var thick = d.Edge.Kind == StoryEdgeKind.Flow ? (related ? 2.2 : 1.2) : (related ? 3.2 : 2.0);
                var pen = new Pen(brush, thick)
                {
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round,
                    DashStyle = d.Edge.Kind == StoryEdgeKind.Next ? DashStyles.Dash : DashStyles.Solid,
                };
                var curve = new StreamGeometry();
                using (var g = curve.Open())
                {
                    g.BeginFigure(d.From, false, false);
                    g.BezierTo(d.C1, d.C2, d.To, true, true);
                }
                curve.Freeze();
                dc.PushOpacity(dimmed ? 0.18 : (d.Edge.Kind == StoryEdgeKind.Flow && !related ? 0.55 : 1));
                dc.DrawGeometry(null, pen, curve);
                // Arrowhead direction follows the chord from t = 0.92 to the end; under 0.01 px it
                // is too short to orient and the head is skipped.
                var tangent = d.To - At(d, 0.92);
                if (tangent.Length > 0.01)
                {
                    tangent.Normalize();
                    var perp = new Vector(-tangent.Y, tangent.X);
                    var head = related ? 11.0 : 9.0;
                    var arrow = new StreamGeometry();
                    using (var g = arrow.Open())
                    {
                        g.BeginFigure(d.To, true, true);
                        g.LineTo(d.To - tangent * head + perp * head * 0.5, true, false);
                        g.LineTo(d.To - tangent * head - perp * head * 0.5, true, false);
                    }
                    arrow.Freeze();
                    dc.DrawGeometry(brush, null, arrow);
                }
                // Balances the PushOpacity above, including when no head is drawn.
                dc.Pop();
            }
        }
    }
}
