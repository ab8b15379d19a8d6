using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.Core.Runtime;

namespace NortaRo.App.Views;

/// <summary>
/// Draws the visual editor's inter-scene navigation: one arrow per
/// <see cref="SceneLink"/>, from the source scene's block to the target scene's.
/// It takes no mouse input, so reading, scrolling and editing are unaffected by
/// it being there.
/// </summary>
public sealed class SceneLinkOverlay : FrameworkElement
{
    /// <summary>
    /// Starts empty so Rebuild can run before the first SetLinks without a null check.
    /// </summary>
    private IReadOnlyList<SceneLink> _links = System.Array.Empty<SceneLink>();
    private readonly Dictionary<string, Rect> _blocks = new();
    private List<Arrow> _drawn = new();

    /// <summary>
    /// Mouse input passes through to the scene blocks underneath.
    /// </summary>
    public SceneLinkOverlay() => IsHitTestVisible = false;

    /// <summary>The measured block rectangles — exposed for tests.</summary>
    public IReadOnlyDictionary<string, Rect> Blocks => _blocks;

    /// <summary>The arrows that were drawn as (link, from, to) — exposed for tests.</summary>
    public IReadOnlyList<(SceneLink Link, Point From, Point To)> Drawn =>
        _drawn.Select(d => (d.Link, d.From, d.To)).ToList();

    public void SetLinks(IReadOnlyList<SceneLink> links)
    {
        _links = links;
        Rebuild();
    }

    /// <summary>
    /// Re-measures where each scene block is and re-routes the arrows, in this
    /// overlay's own coordinates. Returns whether anything had to be redrawn.
    /// </summary>
    public bool UpdateBlocks(DependencyObject host)
    {
        var before = new Dictionary<string, Rect>(_blocks);
        _blocks.Clear();
        // An overlay not yet in a presentation source cannot transform to its blocks, so it then
        // records no blocks and every arrow is skipped.
        if (PresentationSource.FromVisual(this) != null) Collect(host);

        // Same count plus every old key still present with an equal rect means the key sets match,
        // so nothing moved, appeared or vanished.
        if (before.Count == _blocks.Count &&
            before.All(kv => _blocks.TryGetValue(kv.Key, out var r) && r == kv.Value))
            return false;  // nothing moved or resized — skip the redraw

        Rebuild();
        return true;
    }

    private void Collect(DependencyObject parent)
    {
        for (int i = 0, n = VisualTreeHelper.GetChildrenCount(parent); i < n; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            // Recursion stops at a scene block; blocks nested inside another block are never
            // collected.
            if (child is Border { Tag: "sceneBlock", DataContext: ViewModels.SceneItemViewModel vm } b)
            {
                // Hidden, zero-width or detached blocks are left out, so links touching them draw
                // no arrow.
                if (!b.IsVisible || b.ActualWidth <= 0 ||
                    PresentationSource.FromVisual(b) == null) continue;
                var origin = b.TransformToVisual(this).Transform(new Point(0, 0));
                // A later block with the same scene id overwrites the earlier one.
                _blocks[vm.Scene.Id] = new Rect(origin, new Size(b.ActualWidth, b.ActualHeight));
                continue;
            }
            Collect(child);
        }
    }

    private void Rebuild()
    {
        var arrows = new List<Arrow>();
        var byTo = _links.GroupBy(l => l.ToSceneId).ToDictionary(g => g.Key, g => g.ToList());
        var fromMany = _links.GroupBy(l => l.FromSceneId).ToDictionary(g => g.Key, g => g.ToList());

        foreach (var link in _links)
        {
            // A scene with several links gets them spread over its edge instead
            // of all stacking on one point.
            double Spread(List<SceneLink> list, double width)
            {
                // IndexOf uses record equality, so two equal links get the same index and share a
                // lane.
                int i = list.IndexOf(link);
                // Lanes are at most 16 apart and together span at most 60% of the edge. Example: 3
                // links on a 100-wide block give step min(16, 20) = 16 and offsets -16, 0, +16.
                double step = Math.Min(16, width * 0.6 / Math.Max(1, list.Count));
                return (i - (list.Count - 1) / 2.0) * step;
            }
            // Links whose source or target block was not measured are dropped silently.
            if (!_blocks.TryGetValue(link.FromSceneId, out var from) ||
                !_blocks.TryGetValue(link.ToSceneId, out var to)) continue;
            arrows.Add(Route(link, from, to,
                Spread(fromMany[link.FromSceneId], from.Width),
                Spread(byTo[link.ToSceneId], to.Width)));
        }
        _drawn = arrows;
        InvalidateVisual();
    }

    /// <summary>
    /// A cubic from the source block's bottom edge to the target's top edge (or
    /// from its top edge to the target's bottom edge when the target is above);
    /// the two controls stick out vertically so the curve leaves and enters at
    /// right angles. Blocks side by side get routed over the gap between them.
    /// </summary>
    private static Arrow Route(SceneLink link, Rect a, Rect b, double fromLane, double toLane)
    {
        Point m, n, c1, c2;
        // The 0.5 tolerance lets blocks that touch or overlap by under half a pixel still count as
        // stacked.
        if (b.Top >= a.Bottom - 0.5)
        {
            m = new Point(a.Left + a.Width / 2 + fromLane, a.Bottom);
            n = new Point(b.Left + b.Width / 2 + toLane, b.Top);
            // A bow of at least 24 keeps a short vertical link visibly curved instead of flat.
            double bow = Math.Max(24, (n.Y - m.Y) / 2);
            c1 = new Point(m.X, m.Y + bow);
            c2 = new Point(n.X, n.Y - bow);
        }
        else if (a.Top >= b.Bottom - 0.5)
        {
            m = new Point(a.Left + a.Width / 2 + fromLane, a.Top);
            n = new Point(b.Left + b.Width / 2 + toLane, b.Bottom);
            double bow = Math.Max(24, (m.Y - n.Y) / 2);
            c1 = new Point(m.X, m.Y - bow);
            c2 = new Point(n.X, n.Y + bow);
        }
        else
        {
            // Side by side — leave from the nearer edges, through the gap between them.
            bool right = b.Left >= a.Left;
            // Both ends sit 16 below the lower of the two top edges, with lanes halved so they
            // stay near that line.
            double gapY = Math.Max(a.Top, b.Top) + 16;
            m = new Point(right ? a.Right : a.Left, gapY + fromLane * 0.5);
            n = new Point(right ? b.Left : b.Right, gapY + toLane * 0.5);
            double dx = Math.Abs(n.X - m.X);
            // Bow up over the gap — the more room, the higher.
            double sag = dx > 40 ? Math.Min(60, dx / 4) : 0;
            double bow = Math.Max(16, dx / 3);
            c1 = new Point(m.X + (right ? bow : -bow), m.Y - sag);
            c2 = new Point(n.X + (right ? -bow : bow), n.Y - sag);
        }
        return new Arrow(link, m, c1, c2, n);
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (_drawn.Count == 0) return;
        // Re-resolved on every render so a theme change takes effect on the next redraw.
        var brush = (TryFindResource("TextSecondaryBrush") as Brush) ?? Brushes.Gray;
        foreach (var arrow in _drawn)
        {
            // Links with Count above 1 are drawn thicker.
            var pen = new Pen(brush, arrow.Link.Count > 1 ? 2.2 : 1.6)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round
            };
            var geom = new StreamGeometry();
            using (var gc = geom.Open())
            {
                gc.BeginFigure(arrow.From, isFilled: false, isClosed: false);
                gc.BezierTo(arrow.C1, arrow.C2, arrow.To, isStroked: true, isSmoothJoin: true);
            }
            geom.Freeze();
            dc.DrawGeometry(null, pen, geom);
            // A dot marks where the arrow leaves its source block.
            dc.DrawEllipse(brush, null, arrow.From, 2.5, 2.5);

            // Arrowhead, at the end, pointing into 'to' (the direction of the last control point)
            var dir = arrow.To - arrow.C2;
            // When the last control point coincides with the end there is no direction, so the
            // arrowhead is skipped.
            if (dir.Length < 0.01) continue;
            dir.Normalize();
            // Rotating the direction 90 degrees gives the axis the arrowhead wings spread along.
            var perp = new Vector(-dir.Y, dir.X);
            const double head = 9, wing = 4.5;
            var tip = arrow.To;
            // The head is 9 long and 9 wide, with its base set back from the tip along the
            // incoming direction.
            var head1 = tip - dir * head + perp * wing;
            var head2 = tip - dir * head - perp * wing;
            var hg = new StreamGeometry();
            using (var hc = hg.Open())
            {
                hc.BeginFigure(tip, isFilled: true, isClosed: true);
                hc.LineTo(head1, isStroked: true, isSmoothJoin: false);
                hc.LineTo(head2, isStroked: true, isSmoothJoin: false);
            }
            hg.Freeze();
            dc.DrawGeometry(brush, null, hg);
        }
    }

    private sealed record Arrow(SceneLink Link, Point From, Point C1, Point C2, Point To);
}
