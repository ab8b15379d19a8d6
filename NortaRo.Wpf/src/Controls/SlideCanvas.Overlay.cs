/*
 * Paints the editor's overlay layer above the rendered slide in a fixed back-to-front order: grid,
 * guides, container outlines and labels, hover and selection outlines, handles, the mode-specific
 * overlays, and then snapping, drop, marquee and gesture feedback, so later items paint over
 * earlier ones. Slide-space values reach the screen through ToSurface or by explicit
 * multiplication with Zoom. Snap and the per-line rounding put one-pixel strokes on half-pixel
 * centers so they stay crisp. RenderOverlay reads canvas state such as _nodes, _nodeMap, _gesture,
 * _hover, _guides, _spacings, _drop and _ghost to decide what to draw.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO.Packaging;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using Rect = System.Windows.Rect;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The design surface: draws the editing overlay above the rendered slide (grid, guides, container
/// labels, selection boxes and handles, drop/marquee feedback and info badges).
/// </summary>
public partial class SlideCanvas
{
    /// <summary>
    /// Returns without drawing when no slide is set. Text is measured with the overlay's
    /// PixelsPerDip so labels render sharp at the current DPI.
    /// </summary>
    private void RenderOverlay(DrawingContext dc)
    {
        if (Slide is null) return;
        Brush accent = AccentBrush;
        var dpi = VisualTreeHelper.GetDpi(_overlay);
        double ppd = dpi.PixelsPerDip;
        Rect surface = ToSurface(new Rect(new Point(0, 0), _slideSize));

        // Grid (only when zoom makes it legible).
        if (ShowGrid && GridSize * Zoom >= 4)
        {
            // Grid lines are skipped when they would be under 4 screen pixels apart: GridSize 10
            // at Zoom 0.3 gives 3 px and no grid, while at Zoom 0.5 it gives 5 px. The pen is
            // frozen because every line shares it.
            var gridPen = new Pen(s_gridBrush, 1);
            gridPen.Freeze();
            // Starts at GridSize and stops before the slide edge, so no line lies on the border;
            // width 960 with GridSize 100 gives lines at 100 through 900.
            for (double x = GridSize; x < _slideSize.Width; x += GridSize)
            {
                // Rounding and then adding 0.5 centers the 1 px stroke on a device pixel, so 105.3
                // becomes 105.5.
                double sx = Math.Round(surface.Left + x * Zoom) + 0.5;
                dc.DrawLine(gridPen, new Point(sx, surface.Top), new Point(sx, surface.Bottom));
            }
            for (double y = GridSize; y < _slideSize.Height; y += GridSize)
            {
                double sy = Math.Round(surface.Top + y * Zoom) + 0.5;
                dc.DrawLine(gridPen, new Point(surface.Left, sy), new Point(surface.Right, sy));
            }
        }

        DrawGuides(dc, surface, accent);

        // Container borders (faint gray dashed) + name labels;
        // designers must be able to see what they are grouping.
        var borderPen = new Pen(s_containerBrush, 1) { DashStyle = new DashStyle(new[] { 4.0, 3 }, 0) };
        borderPen.Freeze();
        // With no selection this falls back to an empty array, so the Contains checks below simply
        // fail.
        var selectedItems = Selection?.Items ?? Array.Empty<SlideObject>();
        foreach (SceneNode n in _nodes)
        {
            if (n.Object is not ContainerObject container) continue;
            Rect nb = ToSurface(n.Rect);
            dc.DrawRectangle(null, borderPen, Snap(nb));
            // A selected or hovered container always gets a label. Otherwise a root-placed
            // container gets one only if none of its children is a container, and any other
            // container only at depth 1 or less.
            bool showLabel = selectedItems.Contains(container) || _hover?.Object == (SlideObject)container ||
                (n.Placement == PlacementKind.Root ? !container.Children.OfType<ContainerObject>().Any() : n.Depth <= 1);
            // Containers 30 px wide or less on screen get no label.
            if (showLabel && nb.Width > 30)
            {
                string label = string.IsNullOrEmpty(container.Name) ? "Container" : container.Name;
                // The suffix is dropped when a role is set and the name already begins with it,
                // for example role Row and the name "Row 2". Otherwise static containers read "·
                // static", and the rest take their role from StructureQueries.RoleOf, falling back
                // to the layout direction when that role is not row, column or grid.
                string role = container.Role != ContainerRole.None && container.Name.StartsWith(container.Role.ToString(), StringComparison.OrdinalIgnoreCase)
                    ? "" : n.Props.Mode == ContainerMode.Static ? "  · static" : NortaRo.Core.Responsive.StructureQueries.RoleOf(container, n.Parent) switch { ContainerRole.Row => "  · row", ContainerRole.Column => "  · column", ContainerRole.Grid => "  · grid", _ => n.Props.Direction == LayoutDirection.Row ? "  · row" : "  · column" };
                var lt = new FormattedText(label + role, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_labelFace, DividerHit, Brushes.White, ppd);
                // The tab sits on the container's top-left corner, padded 4 px left and right and
                // 1 px top and bottom around the text.
                var tabRect = new Rect(nb.Left, nb.Top - (n.Placement == PlacementKind.Root ? 0 : 0), lt.Width + 8, lt.Height + 2);
                dc.DrawRectangle(s_containerLabel, null, tabRect);
                dc.DrawText(lt, new Point(tabRect.Left + 4, tabRect.Top + 1));
            }
        }
        // The hover outline is skipped during a gesture and for selected objects, which already
        // carry a selection box.
        if (_hover is { } hover && _gesture is null && !selectedItems.Contains(hover.Object))
        {
            var hoverPen = new Pen(accent, 1) { DashStyle = DashStyles.Dot };
            DrawRotatedRect(dc, null, hoverPen, ToSurface(hover.Rect), hover.Rotation);
        }

        // Selection boxes + handles.
        var rectPen = new Pen(accent, 1.25);
        var selectedNodes = SelectedNodes().ToList();
        // Only the object being text-edited gets the dashed pen, which sets its box apart from the
        // other selected boxes.
        Pen? editingPen = _textEditObject is null ? null : new Pen(accent, 1.25) { DashStyle = new DashStyle(new[] { 4.0, 3 }, 0) };
        // Selection boxes are left out in edit-points mode.
        if (!EditPointsMode)
        {
            foreach (SceneNode n in selectedNodes)
                DrawRotatedRect(dc, null, editingPen is not null && n.Object == _textEditObject ? editingPen : rectPen, ToSurface(n.Rect), n.Rotation);
        }
        // Handles are hidden while a marquee or flow drag is in progress.
        if (_gesture is not { Kind: GestureKind.Marquee or GestureKind.FlowDrag })
        {
            if (CurrentHandles() is var (hp, hv))
            {
                // When the second value from CurrentHandles is false, a dashed rectangle spans the
                // centers of handles 0 and 4.
                if (!hv)
                {
                    var dash = new Pen(accent, 1) { DashStyle = DashStyles.Dash };
                    dc.DrawRectangle(null, dash, Snap(new Rect(hp[0].Center, hp[4].Center)));
                }
                var hpen = new Pen(accent, 1.25);
                foreach (var (kind, pt) in hp)
                {
                    // The rotate handle is a circle joined by a line to the Top handle's center.
                    // Every other handle is an 8×8 white square centered on its point.
                    if (kind == HandleKind.Rotate)
                    {
                        var top = hp.First(h => h.Kind == HandleKind.Top).Center;
                        dc.DrawLine(hpen, top, pt);
                        dc.DrawEllipse(Brushes.White, hpen, pt, 5, 5);
                        dc.DrawEllipse(accent, null, pt, 2, 2);
                    }
                    else dc.DrawRectangle(Brushes.White, hpen, new Rect(pt.X - 4, pt.Y - 4, 8, 8));
                }
            }
        }

        // These overlays draw in this order, so each one paints over those called before it.
        DrawTableOverlay(dc, accent);
        DrawTablePenOverlay(dc, accent);
        DrawStructureOverlay(dc, accent);
        DrawCropOverlay(dc, accent);
        DrawBackgroundRemovalOverlay(dc);
        DrawMotionOverlay(dc, accent);
        DrawShapeEditOverlay(dc, accent);
        DrawModel3DOverlay(dc, accent);
        DrawModel3DHotspotOverlay(dc, accent);
        DrawHotspotDraft(dc, accent);
        DrawFreeformDraft(dc, accent);
        DrawShapeDraft(dc, accent);
        DrawHotspotPoints(dc, accent);
        DrawDragDropOverlay(dc, accent);
        DrawEditPoints(dc, accent);
        DrawCommentMarkers(dc, surface);
        DrawAnimationBadges(dc);
        // The badge appears only for a state other than Normal (in any casing) on an object that
        // has a scene node. It sits 6 px below the object's unrotated box.
        if (EditingStateObject is { } esh && EditingStateName is { } esn &&
            !string.Equals(esn, "Normal", StringComparison.OrdinalIgnoreCase) && _nodeMap.TryGetValue(esh, out var esNode))
        {
            Rect er = ToSurface(esNode.Rect);
            var ft = new FormattedText("Editing state: " + esn, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_labelFace, 11, Brushes.Black, ppd);
            var badge = new Rect(er.Left, er.Bottom + 6, ft.Width + DividerHit, ft.Height + 4);
            dc.DrawRoundedRectangle(s_stateBadge, null, badge, 3, 3);
            dc.DrawText(ft, new Point(badge.Left + 5, badge.Top + 2));
        }

        // Distribute spacing guides.
        if (_spacings.Count > 0)
        {
            var sp = new Pen(s_guideBrush, 1);
            // Each guide spans From to To at position At, all in slide units, with 8 px ticks
            // across each end; Horizontal selects a horizontal line.
            foreach (SpacingGuide g in _spacings)
            {
                if (g.Horizontal)
                {
                    double sy = Math.Round(surface.Top + g.At * Zoom) + 0.5;
                    double x1 = surface.Left + g.From * Zoom, x2 = surface.Left + g.To * Zoom;
                    dc.DrawLine(sp, new Point(x1, sy), new Point(x2, sy));
                    dc.DrawLine(sp, new Point(x1, sy - 4), new Point(x1, sy + 4));
                    dc.DrawLine(sp, new Point(x2, sy - 4), new Point(x2, sy + 4));
                }
                else
                {
                    double sx = Math.Round(surface.Left + g.At * Zoom) + 0.5;
                    double y1 = surface.Top + g.From * Zoom, y2 = surface.Top + g.To * Zoom;
                    dc.DrawLine(sp, new Point(sx, y1), new Point(sx, y2));
                    dc.DrawLine(sp, new Point(sx - 4, y1), new Point(sx + 4, y1));
                    dc.DrawLine(sp, new Point(sx - 4, y2), new Point(sx + 4, y2));
                }
            }
        }

        // Edge/center snap guides.
        if (_guides.Count > 0)
        {
            var gp = new Pen(s_guideBrush, 1);
            // A vertical guide is drawn at x = Position from Start to End along y; a horizontal
            // one mirrors that along x.
            foreach (SnapGuide g in _guides)
            {
                if (g.Vertical)
                {
                    double sx = Math.Round(surface.Left + g.Position * Zoom) + 0.5;
                    dc.DrawLine(gp, new Point(sx, surface.Top + g.Start * Zoom), new Point(sx, surface.Top + g.End * Zoom));
                }
                else
                {
                    double sy = Math.Round(surface.Top + g.Position * Zoom) + 0.5;
                    dc.DrawLine(gp, new Point(surface.Left + g.Start * Zoom, sy), new Point(surface.Left + g.End * Zoom, sy));
                }
            }
        }

        // Drop indicator.
        if (_drop is { } d)
        {
            // The target container gets a 2 px outline, and the insertion indicator, when present,
            // is filled solid.
            dc.DrawRectangle(null, new Pen(s_dropBrush, 2), Snap(ToSurface(d.ContainerNode.Rect)));
            if (d.Indicator is { } ind)
                dc.DrawRectangle(s_dropBrush, null, ToSurface(ind));
        }

        // Position ghost + marquee.
        if (_ghost is { } ghost)
        {
            var gp = new Pen(accent, 1) { DashStyle = DashStyles.Dash };
            dc.DrawRectangle(s_marqueeFill, gp, ToSurface(ghost));
        }
        // An empty marquee rectangle draws nothing, for example right after a click with no drag.
        if (_gesture is { Kind: GestureKind.Marquee } m && !m.Marquee.IsEmpty)
        {
            var mp = new Pen(accent, 1) { DashStyle = DashStyles.Dash };
            dc.DrawRectangle(s_marqueeFill, mp, Snap(ToSurface(m.Marquee)));
        }
        DrawZoomArea(dc, accent);

        // Move/resize/rotate info badge below the first selected object.
        if (_gesture is { Kind: GestureKind.Move or GestureKind.Resize or GestureKind.Rotate } tg && selectedNodes.Count > 0)
        {
            // Only the first selected node is described. Move shows its position, Rotate its angle
            // to one decimal place, and Resize its size, with whole numbers rounded, so a Rect at
            // 12.4, 80.6 shows "X 12 · Y 81".
            SceneNode n = selectedNodes[0];
            string info = tg.Kind switch
            {
                GestureKind.Move => $"X {n.Rect.X:0} · Y {n.Rect.Y:0}",
                GestureKind.Rotate => $"{n.Rotation:0.#}°",
                _ => $"{n.Rect.Width:0} × {n.Rect.Height:0}",
            };
            var ft = new FormattedText(info, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_labelFace, 11, Brushes.White, ppd);
            // The badge is placed 8 px below the rotated bounds so it clears a turned object.
            // Subtracting 5 from bx offsets the 5 px text inset, which keeps the text centered
            // under the object.
            Rect b = ToSurface(TransformMath.RotatedBounds(n.Rect, n.Rotation));
            double bx = b.Left + b.Width / 2 - ft.Width / 2 - 5, by2 = b.Bottom + 8;
            var badge = new Rect(bx, by2, ft.Width + DividerHit, ft.Height + 4);
            dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(220, 31, 41, 55)), null, badge, 3, 3);
            dc.DrawText(ft, new Point(badge.Left + 5, badge.Top + 2));
        }
    }

    /// <summary>
    /// Rounds the position to whole pixels plus 0.5 and the size to whole pixels, so 1 px strokes
    /// land on pixel centers. For example, (10.3, 20.7, 50.4, 30.5) becomes (10.5, 21.5, 50, 30),
    /// because Math.Round rounds halves to even. Negative sizes are clamped to zero, since the Rect
    /// constructor rejects them.
    /// </summary>
    private static Rect Snap(Rect r) => new(Math.Round(r.X) + 0.5, Math.Round(r.Y) + 0.5, Math.Max(0, Math.Round(r.Width)), Math.Max(0, Math.Round(r.Height)));

    /// <summary>Draws a surface-space rectangle with the slide rotation about its center.</summary>
    private static void DrawRotatedRect(DrawingContext dc, Brush? fill, Pen? pen, Rect r, double rotation)
    {
        // A rotated box is drawn unsnapped, turned by rotation degrees about its center, and Pop
        // removes the pushed transform so later drawing is unaffected. An unrotated box is snapped
        // for crisp edges.
        if (rotation != 0)
        {
            Point center = TransformMath.Center(r);
            dc.PushTransform(new RotateTransform(rotation, center.X, center.Y));
            dc.DrawRectangle(fill, pen, r);
            dc.Pop();
        }
        else dc.DrawRectangle(fill, pen, Snap(r));
    }
}
