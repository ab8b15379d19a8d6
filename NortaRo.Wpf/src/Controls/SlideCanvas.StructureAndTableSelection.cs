using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas : Control, NortaRo.Wpf.Controls.IHotspotCanvas,
                           NortaRo.Wpf.Controls.ITableTarget, NortaRo.Wpf.Controls.ITablePenTarget,
                           NortaRo.Wpf.Controls.IFreeformCanvas, NortaRo.Wpf.Controls.ITextEditTarget,
                           NortaRo.Wpf.Controls.IAnimationCanvas, NortaRo.Wpf.Controls.IShapeDrawCanvas
{
    // Draws the controls over the node, in canvas coordinates (the overlay's device space is physical
    // pixels — we hand it dpi and work in DIPs here).
    private void DrawHandleBar(DrawingContext dc, double dpi, ContainerObject sel, SceneNode node, NortaRo.Core.Commands.StructureEditing.Context ctx)
    {
        var m = ToSurface(node.Rect);
        string label = ctx.Column != null && ctx.Row != null
            ? $"Column {ctx.Row.Children.IndexOf(ctx.Column) + 1} of {ctx.Row.Children.Count}"
            : ctx.Row == null ? $"Grid · {sel.Children.Count} rows"
            : $"Row · {ctx.Row.Children.Count} column{(ctx.Row.Children.Count == 1 ? "" : "s")}";
        var ft = new FormattedText(label, CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, s_labelFace, 11, Brushes.White, dpi);

        var buttons = new (StructureAction? A, bool Grip, string Icon, string Tip)[]
        {
            (null, true, "Icon.StructGrip", "Drag to reorder"),
            (StructureAction.AddColumnBefore, false, "Icon.StructAddColLeft", "Add column left (Ctrl+Alt+Left)"),
            (StructureAction.AddColumnAfter, false, "Icon.StructAddColRight", "Add column right (Ctrl+Alt+Right)"),
            (StructureAction.AddRowBefore, false, "Icon.StructAddRowAbove", "Add row above (Ctrl+Alt+Up)"),
            (StructureAction.AddRowAfter, false, "Icon.StructAddRowBelow", "Add row below (Ctrl+Alt+Down)"),
            (StructureAction.Duplicate, false, "Icon.StructDuplicate", "Duplicate (Ctrl+D)"),
            (StructureAction.DeleteObject, false, "Icon.Delete", "Delete (Del)"),
        };

        // The width is an 8 px label pad on each side, then each button plus a 2 px gap, then a 4
        // px tail. This must match the bxn advance in the loop below.
        double barW = 8 + ft.Width + 8 + buttons.Length * (BarButton + 2) + 4;
        // The bar starts at the node's left edge and is kept at least 2 px inside the overlay.
        // Math.Max keeps the upper bound from dropping below 2 when the bar is wider than the
        // overlay.
        double bx = Math.Clamp(m.Left, 2, Math.Max(2, _overlay.ActualWidth - barW - 2));
        double by = m.Top - BarHeight - 3;
        // When there is no room above the node, the bar drops inside the node's top edge, still
        // clamped to stay within the overlay's bottom.
        if (by < 2) by = Math.Min(m.Top + 3, Math.Max(2, _overlay.ActualHeight - BarHeight - 2));
        var barRect = new Rect(bx, by, barW, BarHeight);
        dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(240, 31, 41, 55)), null, barRect, 6, 6);
        dc.DrawText(ft, new Point(barRect.Left + 8, barRect.Top + (BarHeight - ft.Height) / 2));

        // The ! on the action is sound because this helper is only reached for non-grip buttons,
        // which always carry an action.
        bool EnabledAt(StructureAction? a) => Slide != null && NortaRo.Core.Commands.StructureEditing.CanRun(Slide, sel, a!.Value);

        double bxn = barRect.Left + 8 + ft.Width + 8;
        foreach (var b in buttons)
        {
            // The grip has no StructureAction to check, so it is enabled whenever the selection is
            // unlocked.
            bool enabled = b.Grip ? Slide != null && !sel.Locked : EnabledAt(b.A);
            var r = new Rect(bxn, barRect.Top + 2, BarButton, BarButton);
            dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb((byte)(enabled ? 255 : 90), 255, 255, 255)) { Opacity = 0.92 }, null, r, 4, 4);
            // The alpha of the button face and this opacity both fade disabled buttons. Pop must
            // pair with this push on both the image and the glyph paths.
            dc.PushOpacity(enabled ? 1.0 : 0.35);
            // Real art where it exists; the glyph only as the fallback.
            if (TryFindResource(b.Icon) is System.Windows.Media.ImageSource art)
                dc.DrawImage(art, new Rect(r.Left + (BarButton - 16) / 2, r.Top + (BarButton - 16) / 2, 16, 16));
            else dc.DrawText(new FormattedText(b.Grip ? "::" : b.A!.Value.ToString()[0].ToString(),
                CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_labelFace, 11, Brushes.Black, dpi), new Point(r.Left + 8, r.Top + 5));
            dc.Pop();
            // The rectangles recorded here are the hit targets for mouse-down and hover, so a
            // button is clickable exactly where it was drawn.
            _structButtons.Add(new StructButton(r, b.A, b.Grip, enabled, b.Tip, b.Icon));
            bxn += BarButton + 2;
        }
    }

    /// <summary>
    /// Mouse-down on the on-canvas structure controls: + add (opens the placement popover),
    /// an action button, and a grip or divider drag.
    /// </summary>
    private bool TryStructureMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (!StructurePointerDown(screen)) return false;
        e.Handled = true;
        return true;
    }

    public bool StructurePointerDown(Point screen)
    {
        if (Slide == null || Selection == null || Undo == null) return false;
        var p = ToSlide(screen);

        // "+" on a row: selects the clicked row and opens the placement popover for it.
        foreach (var (btn, row) in _addButtons)
            if (btn.Contains(screen)) { Selection.Select(row); AddContentRequested?.Invoke(this, new AddContentEventArgs(row, screen)); return true; }

        foreach (var b in _structButtons)
        {
            if (!b.Rect.Contains(screen)) continue;
            // A click on a disabled button is still swallowed so it does not fall through to
            // selection. The hover tooltip already carries the "(unavailable here)" note.
            if (!b.Enabled) return true;               // the tooltip already explains it
            if (b.Grip)
            {
                // The grip starts a pending object drag on the current primary selection, marked
                // as already selected. The selection therefore stays unchanged when the gesture
                // resolves.
                _gesture = new Gesture
                {
                    StartSlide = p,
                    StartScreen = screen,
                    ClickTarget = Selection.Primary,    // a grip is a gesture, not a hit test
                    ClickWasSelected = true,
                    Kind = GestureKind.Pending,
                };
                _surface.CaptureMouse();
            }
            else RunStructureAction(b.Action!.Value);
            return true;
        }

        foreach (var d in _dividers)
        {
            if (!d.Screen.Contains(screen)) continue;
            var nodes = d.Row.Children.Select(c => _nodeMap.GetValueOrDefault(c)).ToList();
            // Every column must be mounted and have a positive weight. Otherwise the mouse-down
            // falls through, because the unit conversion and the resize math need a full set of
            // positive weights.
            if (nodes.Any(c => c == null) || StructureQueries.Weights(d.Row, WriteBreakpoint) is not { } w
                || w.Any(v => v <= 0)) return false;
            var starts = StructureMath.ToUnits(w);
            // The row's width is taken from the union of its first and last column nodes. Width is
            // floored at 1 so the drag delta division cannot divide by zero.
            var col = System.Windows.Rect.Union(nodes[0]!.Rect, nodes[^1]!.Rect);   // the whole row, slide-space
            // Seal any open merge window first, so the drag never merges into the preceding command.
            Undo.SealMerge();
            _divDrag = new DividerDrag { Row = d.Row, Index = d.Index, Start = starts, Current = starts, StartX = p.X, Width = Math.Max(1, col.Width), Screen = d.Screen };
            _surface.CaptureMouse();
            _overlay.InvalidateVisual();
            return true;
        }
        return false;
    }

    public void StructurePointerMove(Point screen) => DividerDragMove(ToSlide(screen));
    public void StructurePointerUp() { if (_divDrag != null) EndDividerDrag(); }
    public string? DividerTooltip => _divDrag == null ? null
        : NortaRo.Core.Responsive.StructureMath.Describe(_divDrag.Current.Select(v => v / 12.0).ToList());
    public Point SlideToSurface(Point slidePoint) => ToSurface(slidePoint);

    private void DividerDragMove(Point p)
    {
        if (_divDrag is not { } d) return;
        var next = StructureMath.ResizeDivider(d.Start, d.Index, (p.X - d.StartX) / d.Width);
        // Moves that do not change the snapped units are dropped, so small jitter issues no
        // command and no redraw.
        if (next.SequenceEqual(d.Current)) return;
        d.Current = next;
        // The units are twelfths (the tooltip says the drag snaps to 1/12), so dividing by 12
        // gives fractional ratios. For example, units 4, 8 become ratios 0.333…, 0.667.
        Execute(StructureCommands.SetRatios(d.Row, WriteBreakpoint, next.Select(v => v / 12.0).ToArray(), "Resize Columns"));
        _overlay.InvalidateVisual();
    }

    private void EndDividerDrag()
    {
        _divDrag = null;
        _surface.ReleaseMouseCapture();
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
    }
    private bool StructureHoverCursor(Point screen)
    {
        var btn = _structButtons.FirstOrDefault(b => b.Rect.Contains(screen));
        if (btn != null)
        {
            _surface.Cursor = btn.Enabled ? (btn.Grip ? Cursors.SizeAll : Cursors.Hand) : Cursors.Arrow;
            ShowBarTip(btn.Rect, btn.Enabled ? btn.Tip : btn.Tip + " (unavailable here)");
            return true;
        }
        var add = _addButtons.FirstOrDefault(a => a.Bounds.Contains(screen));
        if (add.Container != null) { _surface.Cursor = Cursors.Hand; ShowBarTip(add.Bounds, "Add content to this column"); return true; }
        var div = _dividers.FirstOrDefault(d => d.Screen.Contains(screen));
        if (div != null)
        {
            _surface.Cursor = Cursors.SizeWE;
            ShowBarTip(new Rect(div.Screen.Left, div.Screen.Top + div.Screen.Height / 2 - 16, div.Screen.Width, Pad),
                "Drag to resize columns (snaps to 1/12)");
            return true;
        }
        HideBarTip();
        return false;
    }

    /// <summary>Show (or keep) the explainer tooltip anchored under a chrome target.</summary>
    private void ShowBarTip(Rect target, string text)
    {
        _barTip ??= new ToolTip { Placement = PlacementMode.Relative, PlacementTarget = _surface, StaysOpen = true, IsHitTestVisible = false };
        // The content is reassigned only when the text changes or the tip was closed, so repeated
        // hover calls only move the tip.
        if (_barTipText != text || !_barTip.IsOpen)
        {
            _barTip.Content = text;
            _barTipText = text;
        }
        _barTip.HorizontalOffset = target.Left;
        _barTip.VerticalOffset = target.Bottom + 4;
        _barTip.IsOpen = true;
    }

    /// <summary>
    /// The cached text is cleared so that OverlayTooltip reports null once the tip is hidden.
    /// </summary>
    private void HideBarTip() { if (_barTip is { IsOpen: true }) _barTip.IsOpen = false; _barTipText = null; }

    /// <summary>The resource key a structure button resolves its icon from — one per action plus
    /// the grip.</summary>
    public string? StructureButtonIconKey(string name)
        => _structButtons.FirstOrDefault(b => (b.Grip ? "Grip" : b.Action!.Value.ToString()) == name)?.Icon;

    /// <summary>Test surface: show or hide the overlay tooltip for a screen point the way
    /// a real hover does.</summary>
    public void ShowOverlayTooltipAt(Point screen)
    {
        // Hover and this test entry share one code path, so the tooltip shown matches what a real
        // hover would show.
        if (StructureHoverCursor(screen)) return;   // shows through the single path
        HideBarTip();
    }

    /// <summary>Test surface: what the structure-affordance tooltip currently says.</summary>
    public string? OverlayTooltip => _barTip is { IsOpen: true } ? _barTipText : null;

    /// <summary>
    /// Ctrl+Alt+Arrow on the selected structured container = add a column/row.
    /// </summary>
    private bool StructureKeyDown(Key key) => HandleStructureKey(key, Keyboard.Modifiers);

    /// <summary>
    /// Ctrl+Alt+Arrow → add, Ctrl+Alt+Shift+Arrow → remove, on the selected
    /// structured container. Returns whether the chord applied.
    /// </summary>
    public bool HandleStructureKey(Key key, ModifierKeys mods)
    {
        // Only Ctrl and Alt held together form a structure chord. Shift picks remove over add, and
        // any other modifier is ignored rather than refused.
        if ((mods & ModifierKeys.Control) == 0 || (mods & ModifierKeys.Alt) == 0) return false;
        bool shift = (mods & ModifierKeys.Shift) != 0;
        StructureAction? action = key switch
        {
            // Remove is the shifted add.
            Key.Left => shift ? StructureAction.RemoveColumnBefore : StructureAction.AddColumnBefore,
            Key.Right => shift ? StructureAction.RemoveColumnAfter : StructureAction.AddColumnAfter,
            Key.Up => shift ? StructureAction.RemoveRowBefore : StructureAction.AddRowBefore,
            Key.Down => shift ? StructureAction.RemoveRowAfter : StructureAction.AddRowAfter,
            _ => null
        };
        // Structural commands run in authoring mode only.
        if (action == null || Slide?.Mode != SlideLayoutMode.Responsive) return false;
        RunStructureAction(action.Value);
        return true;
    }

    // --- Table editing ---------------------------------------------------

    /// <summary>Selected-cell range changed (Table tab enablement, ribbon state).</summary>
    public event EventHandler? TableSelectionChanged;

    /// <summary>The selected table — null unless exactly one table is selected.</summary>
    public NortaRo.Core.Model.TableObject? Table => CurrentTable();

    /// <summary>Selected-cell range on the selected table (null without one).</summary>
    public NortaRo.Core.Model.CellRange? CellSelection
        => CurrentTable() != null ? _selRange : null;

    /// <summary>
    /// Selects a cell range on the selected table.
    /// </summary>
    public void SelectCells(NortaRo.Core.Model.CellRange range)
    {
        var tb = CurrentTable();
        if (tb == null) return;
        var r = NortaRo.Core.Model.TableOps.Expand(tb.Grid, range);
        _selRange = r;
        _anchor = (r.Row1, r.Col1);
        _focus = (r.Row2, r.Col2);
        RaiseTableSelection();
    }

    /// <summary>Enter on a selected table: edit its focused cell.</summary>
    public void BeginCellEdit()
    {
        var tb = CurrentTable();
        if (tb != null) BeginCellEdit(tb, _focus.Item1, _focus.Item2);
    }

    // ---- Keyboard ------------------------------------------------------

    // PREVIEW: command keys must reach tunnelling handlers before the
    // control's built-in key handling swallows them.
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);

        // Table pen keys, checked before they are consumed as text.
        if (!e.Handled && _textEditor == null && TablePenKey(e.Key))
        {
            e.Handled = true;
            return;
        }

        // Freeform Edit Points tool keys.
        if (!e.Handled && _textEditor == null && EditPointsKey(e)) { e.Handled = true; return; }

        // A selected question part takes the delete keys before the cell clear below.
        if (!e.Handled && _textEditor == null && QuestionPartDeleteKey(e.Key)) { e.Handled = true; return; }

        // Backspace / Delete clears the selected cells.
        if (!e.Handled && (e.Key == Key.Back || e.Key == Key.Delete) && _textEditor == null && Undo != null && ClearSelectedCells())
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Clears the text of the selected cells as one undo step. Returns false when no
    /// table is selected or the whole table is selected.
    /// </summary>
    public bool ClearSelectedCells()
    {
        var tb = CurrentTable();
        if (tb == null || Undo == null) return false;
        var r = _selRange;
        // With the whole table selected, Backspace and Delete are left to the object handling
        // instead of blanking every cell. The false return lets the key fall through.
        if (r.RowCount == tb.Grid.Rows && r.ColCount == tb.Grid.Columns) return false;

        bool any = false;
        for (int row = r.Row1; row <= r.Row2; row++)
            for (int col = r.Col1; col <= r.Col2; col++)
                if (tb.Grid[row, col].Text is { } text && text.PlainText.Length > 0) any = true;

        // Nothing is recorded when every selected cell is already empty, so the key press adds no
        // empty undo step. It still counts as handled.
        if (any)
        {
            Undo.Execute(TableCommands.Edit(tb, g =>
            {
                for (int row = r.Row1; row <= r.Row2; row++)
                    for (int col = r.Col1; col <= r.Col2; col++)
                        if (!g[row, col].Covered) g = TableOps.SetText(g, row, col, (RichText?)null);
                return g;
            }, "Clear Cells"));
            // Sealing after the clear keeps the next edit from merging into this undo step, so
            // "Clear Cells" undoes on its own.
            Undo.SealMerge();
        }
        return true;
    }

    private void RaiseTableSelection()
    {
        _overlay.InvalidateVisual();
        TableSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The single selected, mounted table; resets the cell selection to the whole
    /// table when the table changes or the range no longer fits its grid.</summary>
    private NortaRo.Core.Model.TableObject? CurrentTable()
    {
        if (Selection?.Primary is TableObject tb && Selection.Count == 1 && _nodeMap.ContainsKey(tb))
        {
            // Switching to another table starts the selection over as the whole table. A range
            // from the previous table has no meaning on this one.
            if (_selTable != tb)
            {
                _selTable = tb;
                _selRange = new CellRange(0, 0, tb.Grid.Rows - 1, tb.Grid.Columns - 1);
                _anchor = (0, 0);
                _focus = (tb.Grid.Rows - 1, tb.Grid.Columns - 1);
            }
            var grid = tb.Grid;
            // The range is reset when any corner falls outside the grid, for example after rows or
            // columns were deleted while the table stayed selected. A stale range would index past
            // the grid in the clear loop and in the overlay.
            if (_selRange.Row2 >= grid.Rows || _selRange.Col2 >= grid.Columns || _selRange.Row1 >= grid.Rows || _selRange.Col1 >= grid.Columns)
            {
                _selRange = new CellRange(0, 0, grid.Rows - 1, grid.Columns - 1);
                _anchor = (0, 0);
                _focus = (grid.Rows - 1, grid.Columns - 1);
            }
            return tb;
        }
        _selTable = null;
        return null;
    }

    /// <summary>
    /// Mouse-down inside a table: border drag on the selected table, otherwise cell
    /// selection (Shift extends from the anchor); a second click on the focused cell edits it.
    /// The outer band is left to the object gestures.
    /// </summary>
    private bool TryTableMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (Slide == null || Selection == null || (Keyboard.Modifiers & ModifierKeys.Control) != 0) return false;
        if (HitHandle(screen) != default) return false;
        if (HitTest(p) is not TableObject tb || !_nodeMap.TryGetValue(tb, out var node)) return false;

        var rect = node.Rect;
        double edge = 5 / Zoom;
        var local = new Point(p.X - rect.X, p.Y - rect.Y);
        // Clicks within 5 screen pixels of the table's outer edge (divided by Zoom to get slide
        // units) are declined. This leaves the band to the object move and resize gestures.
        if (local.X < edge || local.Y < edge || local.X > rect.Width - edge || local.Y > rect.Height - edge) return false;

        var grid = tb.Grid.Scaled(rect.Width, rect.Height);
        var metrics = new TableMetrics(grid, rect.Width, rect.Height);
        // Border drags are offered only on a table that is already the sole selection. A first
        // click into a table selects a cell instead of grabbing a border.
        if (Selection.Contains(tb) && Selection.Count == 1)
        {
            int colBorder = metrics.ColumnBorderAt(local.X, 4 / Zoom);
            int rowBorder = metrics.RowBorderAt(local.Y, 4 / Zoom);
            if (colBorder >= 0 || rowBorder >= 0)
            {
                _tableDrag = new TableDrag
                {
                    Table = tb,
                    NodeRect = rect,
                    Column = colBorder >= 0,
                    Index = colBorder >= 0 ? colBorder : rowBorder,
                    Position = colBorder >= 0 ? local.X : local.Y,
                };
                _surface.CaptureMouse();
                e.Handled = true;
                return true;
            }
        }

        if (metrics.CellAt(local.X, local.Y) is not { } cell) return false;
        // This is read before the selection is changed below, so it reflects whether the table was
        // already the sole selection before this click.
        bool wasSelected = Selection.Contains(tb) && Selection.Count == 1 && _selTable == tb;
        // A plain single click on the cell that already has focus, with the range being exactly
        // that cell's span, arms an edit. The edit position travels with the drag and is applied
        // on release, so a drag that extends the selection does not open the editor.
        bool edit = wasSelected && e.ClickCount == 1 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0
            && cell.Item1 == _focus.Item1 && cell.Item2 == _focus.Item2
            && _selRange == grid.SpanOf(cell.Item1, cell.Item2);

        if (!Selection.Contains(tb) || Selection.Count != 1) Selection.Select(tb);
        _selTable = tb;
        // Shift extends from the anchor only when this table was already selected. On a first
        // click the old anchor belongs to another state, so Shift falls back to a fresh
        // single-cell selection.
        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && wasSelected)
            _selRange = TableOps.Expand(grid, new CellRange(_anchor.Item1, _anchor.Item2, cell.Item1, cell.Item2));
        else
        {
            _anchor = cell;
            _selRange = grid.SpanOf(cell.Item1, cell.Item2);
        }
        _focus = cell;
        _tableDrag = new TableDrag { Table = tb, NodeRect = rect, SelectCells = true, EditAt = edit ? screen : null };
        _surface.CaptureMouse();
        RaiseTableSelection();
        e.Handled = true;
        return true;
    }

    /// <summary>Resize cursor over an inner border of the selected table.</summary>
    private bool TableHoverCursor(Point p)
    {
        if (Selection is not { Count: 1 } || Selection.Primary is not TableObject tb || !_nodeMap.TryGetValue(tb, out var node)) return false;

        var rect = node.Rect;
        var local = new Point(p.X - rect.X, p.Y - rect.Y);
        if (local.X < 0 || local.Y < 0 || local.X > rect.Width || local.Y > rect.Height) return false;

        var metrics = new TableMetrics(tb.Grid.Scaled(rect.Width, rect.Height), rect.Width, rect.Height);
        // The 5/Zoom margin matches the outer band that the mouse-down leaves to object gestures.
        // This keeps the outer edges from showing a resize cursor for a drag that would not start.
        if (metrics.ColumnBorderAt(local.X, 4 / Zoom) >= 0 && local.X > 5 / Zoom && local.X < rect.Width - 5 / Zoom)
        {
            _surface.Cursor = Cursors.SizeWE;
            return true;
        }
        if (metrics.RowBorderAt(local.Y, 4 / Zoom) >= 0 && local.Y > 5 / Zoom && local.Y < rect.Height - 5 / Zoom)
        {
            _surface.Cursor = Cursors.SizeNS;
            return true;
        }
        return false;
    }
}
