/*
 * Runs the table pen mode on the canvas. Over the current table, the cursor shows a pen in Draw
 * mode and a cross otherwise. Escape, or any selection other than a single table, sets the mode to
 * None. A drag in progress is previewed as a dashed horizontal or vertical line clamped to the
 * table's bounds.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    private bool TablePenHoverCursor(Point p)
    {
        if (_tablePen == TablePenMode.None)
        {
            return false;
        }
        var table = CurrentTable();
        // With no current table, no layout node, or the point outside its rect, this returns
        // false.
        if (table is null || !_nodeMap.TryGetValue(table, out var node) || !node.Rect.Contains(p))
        {
            return false;
        }
        _surface.Cursor = _tablePen == TablePenMode.Draw ? Cursors.Pen : Cursors.Cross;
        return true;
    }
    private bool TablePenKey(Key key)
    {
        if (key != Key.Escape || _tablePen == TablePenMode.None)
        {
            return false;
        }
        TablePen = TablePenMode.None;
        return true;
    }
    private void TablePenSelectionChanged()
    {
        if (_tablePen != TablePenMode.None &&
            Selection is not { Count: 1, Primary: TableObject })
        {
            TablePen = TablePenMode.None;
        }
    }
    private void DrawTablePenOverlay(DrawingContext dc, Brush accent)
    {
        if (_tablePenDrag is not (var table, var p0, var p1) || !_nodeMap.TryGetValue(table, out var node))
        {
            return;
        }
        var g = node.Rect;
        var dx = p1.X - p0.X;
        var dy = p1.Y - p0.Y;
        // Drags shorter than 2 screen pixels draw nothing; at zoom 0.5 that is 4 slide units.
        if (Math.Max(Math.Abs(dx), Math.Abs(dy)) < 2 / Zoom)
        {
            return;
        }
        Point a;
        Point b;
        // The larger delta picks the orientation, and ties go horizontal. For example, dx=30 and
        // dy=10 draw a horizontal line at the mean y.
        if (Math.Abs(dx) >= Math.Abs(dy))
        {
            var y = Math.Clamp((p0.Y + p1.Y) / 2, g.Top, g.Bottom);
            a = new(Math.Clamp(p0.X, g.Left, g.Right), y);
            b = new(Math.Clamp(p1.X, g.Left, g.Right), y);
        }
        else
        {
            var x = Math.Clamp((p0.X + p1.X) / 2, g.Left, g.Right);
            a = new(x, Math.Clamp(p0.Y, g.Top, g.Bottom));
            b = new(x, Math.Clamp(p1.Y, g.Top, g.Bottom));
        }
        dc.DrawLine(new Pen(accent, 2) { DashStyle = System.Windows.Media.DashStyles.Dash }, ToSurface(a), ToSurface(b));
    }
    /// <summary>
    /// Rect is a struct, so the parameter copy is inflated on every side and returned.
    /// </summary>
    private static Rect Inflate(Rect r, double by)
    {
        r.Inflate(by, by);
        return r;
    }

}
