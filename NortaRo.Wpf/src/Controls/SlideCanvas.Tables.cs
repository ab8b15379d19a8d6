/*
 * Handles table interactions on the slide canvas. These are dragging across cells to extend a
 * selection or dragging a border to resize, keyboard moves between cells, an inline rich-text
 * editor over one cell, the selection marquee and border-drag guide, and a pen mode that draws or
 * erases grid lines. Shared fields tie these together: _tableDrag holds an active drag, _anchor
 * and _focus bound the selection that _selRange stores, and _cellEdit marks that the open editor
 * belongs to a cell. Each table change here runs through Undo.Execute followed by Undo.SealMerge.
 * Mouse capture taken at the start of a drag or pen stroke is released when it ends.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas : System.Windows.Controls.Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    // ----- table interactions ---- //

    private void TableDragMove(System.Windows.Point p)
    {
        // Converts the slide-space pointer into coordinates local to the table node, since drag
        // data stores the node rectangle.
        var d = _tableDrag;
        if (d is null) return;
        var local = new System.Windows.Point(p.X - d.NodeRect.X, p.Y - d.NodeRect.Y);
        if (d.SelectCells)
        {
            // The grid is scaled to the node's size so CellAt works in local units. Clamping 0.01
            // inside the far edges keeps a pointer dragged past the table mapped to the last row
            // or column rather than to no cell.
            var metrics = d.Table.Grid.Scaled(d.NodeRect.Width, d.NodeRect.Height);
            var m = new TableMetrics(metrics, d.NodeRect.Width, d.NodeRect.Height);
            var cell = m.CellAt(System.Math.Clamp(local.X, 0, d.NodeRect.Width - 0.01),
                                   System.Math.Clamp(local.Y, 0, d.NodeRect.Height - 0.01));
            // Work is done only when the pointer enters a different cell, so the selection event
            // is not raised on every pixel of movement.
            if (cell is not null && cell.Value != _focus)
            {
                d.EditAt = null; // any drag supersedes a held double-click edit intent
                _focus = cell.Value;
                // The range runs from the fixed anchor to the cell under the pointer, so dragging
                // back toward the anchor shrinks it again.
                _selRange = TableOps.Expand(metrics, new CellRange(_anchor.Row, _anchor.Col, cell.Value.row, cell.Value.col));
                RaiseTableSelection();
            }
        }
        else
        {
            // For a border drag only the coordinate across the border matters. The table itself is
            // untouched until EndTableDrag, and the overlay redraw shows the dashed guide at the
            // new position.
            d.Position = ClampBorder(d, d.Column ? local.X : local.Y);
            _overlay.InvalidateVisual();
        }
    }

    private void EndTableDrag()
    {
        var d = _tableDrag;
        if (d is null) return;
        // Clearing the drag before anything else makes a repeated call return early and stops
        // DrawTableOverlay from drawing the guide.
        _tableDrag = null;
        _surface.ReleaseMouseCapture();
        if (!d.SelectCells && Undo is not null)
        {
            var m = new TableMetrics(d.Table.Grid.Scaled(d.NodeRect.Width, d.NodeRect.Height), d.NodeRect.Width, d.NodeRect.Height);
            // The new size is the border position minus this column's left or this row's top edge.
            // For example, a column starting at 100 with its border dropped at 160 gets width 60.
            double size = d.Column ? d.Position - m.X(d.Index) : d.Position - m.Y(d.Index);
            // An interior column border moves width between two neighbours, keeping the table's
            // total width. Example: with X(1)=100, X(3)=260 and the border dropped at 160, the
            // column becomes 60 wide and its neighbour 100. Both widths are set in one command, so
            // a single undo restores both.
            if (d.Column && d.Index + 1 < d.Table.Grid.Columns)
            {
                double right = m.X(d.Index + 2) - d.Position; // the neighbour's width splits with this one
                Undo.Execute(TableCommands.Edit(d.Table,
                    g => TableOps.SetColumnWidth(TableOps.SetColumnWidth(g, d.Index, size), d.Index + 1, right),
                    "Resize Column"));
            }
            else
            {
                // A row or the last column changes only its own size, so the table grows or
                // shrinks.
                Undo.Execute(d.Column ? TableCommands.ResizeColumn(d.Table, d.Index, size)
                                      : TableCommands.ResizeRow(d.Table, d.Index, size));
            }
            Undo.SealMerge();
        }
        _overlay.InvalidateVisual();
        // A double-click that began on a cell edits it once the drag settles. A real drag
        // (EditAt already consumed) or a selection already in flight leaves the intent unused.
        if (d.SelectCells && d.EditAt is { } at && Selection is { Count: 1 } sel
            && ReferenceEquals(sel.Primary, d.Table) && TextView is null)
            BeginCellEdit(d.Table, _focus.Row, _focus.Col, at);
    }

    /// <summary>Keeps a dragged border between the columns/rows it separates, so resizing one
    /// can never invert or collapse a neighbour — or the block.</summary>
    private static double ClampBorder(TableDrag d, double pos)
    {
        var m = new TableMetrics(d.Table.Grid.Scaled(d.NodeRect.Width, d.NodeRect.Height), d.NodeRect.Width, d.NodeRect.Height);
        // Rows have only a lower bound, 20 units below the row's top, so they can be dragged as
        // tall as wanted.
        if (!d.Column)                                                    // rows keep a readable floor
            return System.Math.Max(m.Y(d.Index) + 20, pos);
        double left = m.X(d.Index) + BarButton;                           // never narrower than the bar button
        if (d.Index + 1 >= d.Table.Grid.Columns)                          // last column: can't cross the block edge
            return System.Math.Max(left, pos);
        // The upper bound leaves the next column at least BarButton wide, measured from its right
        // edge X(Index+2).
        double right = m.X(d.Index + 2) - BarButton;
        // When the two columns together are narrower than two bar buttons, the border stays at its
        // current place X(Index+1) regardless of the pointer.
        return right < left ? m.X(d.Index + 1)                            // block narrower than two buttons
                            : System.Math.Clamp(pos, left, right);
    }

    /// <summary>
    /// Returns true when the key was consumed by table navigation or editing, false to let other
    /// handlers see it.
    /// </summary>
    private bool TableKeyDown(System.Windows.Input.KeyEventArgs e, Key key)
    {
        var t = CurrentTable();
        if (t is null || Undo is null) return false;
        bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        var g = t.Grid;
        switch (key)
        {
            case Key.Up or Key.Down or Key.Left or Key.Right:             // function-test contract: arrows navigate cells
                // Breaking out of the switch returns false, so Ctrl+arrows are left to other
                // handlers.
                if (ctrl) break;
                var (r, c) = _focus;
                if (key == Key.Up) r--; else if (key == Key.Down) r++;
                else if (key == Key.Left) c--; else c++;
                // Focus stops at the table edges rather than wrapping to the next row or column.
                r = System.Math.Clamp(r, 0, g.Rows - 1); c = System.Math.Clamp(c, 0, g.Columns - 1);
                _focus = (r, c);
                // Without Shift, the anchor follows the focus and the selection becomes that
                // cell's span. With Shift, the anchor stays put and the range is extended from it.
                if (!shift) { _anchor = (r, c); _selRange = g.SpanOf(r, c); }
                else _selRange = TableOps.Expand(g, new CellRange(_anchor.Row, _anchor.Col, r, c));
                RaiseTableSelection();
                return true;
            case Key.Tab:                                                // function-test contract: Tab/Shift+Tab navigate, past the end makes a row
                var step = Step(g, _focus.Row, _focus.Col, shift ? -1 : 1);
                // Tab past the last visible cell inserts a row after the last one and moves to its
                // first column. Shift+Tab at the first cell does nothing but still consumes the
                // key.
                if (step is null && !shift)
                {
                    Undo.Execute(TableCommands.InsertRow(t, g.Rows - 1, true));
                    Undo.SealMerge();
                    // t.Grid is read again rather than g, since g still refers to the grid from
                    // before the insert.
                    step = (t.Grid.Rows - 1, 0);
                }
                if (step is not null)
                {
                    _focus = _anchor = step.Value;
                    _selRange = t.Grid.SpanOf(step.Value.Row, step.Value.Col);
                    RaiseTableSelection();
                }
                return true;
            case Key.Return or Key.F2:
                BeginCellEdit(t, _focus.Row, _focus.Col);
                return true;
        }
        return false;
    }

    /// <summary>The next visible cell stepping through the reading order (row-major, covered
    /// cells skipped), or null at the edge.</summary>
    private static (int Row, int Col)? Step(TableGrid g, int row, int col, int dir)
    {
        // Cells are indexed row-major. With 3 columns, stepping forward from (1,2) gives i=6,
        // which is (2,0). Stepping back from (0,0) gives i=-1 and so returns null.
        int i = row * g.Columns + col + dir;
        while (i >= 0 && i < g.Cells.Count)
        {
            // Cells marked Covered are skipped, so stepping only lands on cells that are shown.
            if (!g.Cells[i].Covered) return (i / g.Columns, i % g.Columns);
            i += dir;
        }
        return null;
    }

    /// <summary>Opens the shared rich-text editor over the cell under a slide point.</summary>
    public void BeginCellEdit(TableObject table, System.Windows.Point slidePoint,
        System.Windows.Point? surfacePoint = null, bool selectWord = false)
    {
        // Falls back to the top-left cell when the table has no rendered node or the point is over
        // no cell.
        int row = 0, col = 0;
        if (_nodeMap.TryGetValue(table, out var node))
        {
            var m = new TableMetrics(table.Grid.Scaled(node.Rect.Width, node.Rect.Height), node.Rect.Width, node.Rect.Height);
            if (m.CellAt(slidePoint.X - node.Rect.X, slidePoint.Y - node.Rect.Y) is { } cell)
                (row, col) = cell;
        }
        BeginCellEdit(table, row, col, surfacePoint, selectWord);
    }

    public void BeginCellEdit(TableObject table, int row, int col, System.Windows.Point? surfacePoint = null, bool selectWord = false)
    {
        FlushIfPending();
        // Nothing opens when there is no project or the table has no rendered node.
        if (Project is null || !_nodeMap.TryGetValue(table, out var node)) return;
        CommitTextEdit();                                    // a cell edit supersedes any shape editor
        (row, col) = table.Grid.OwnerOf(System.Math.Clamp(row, 0, table.Grid.Rows - 1),
                                        System.Math.Clamp(col, 0, table.Grid.Columns - 1));
        // The requested row and column were clamped into the grid and passed through OwnerOf, so
        // the editor opens on the cell OwnerOf returns.
        var cell = table.Grid[row, col];
        var theme = EffectiveTheme;
        var resolved = TableStyles.Resolve(TableStyles.Get(table.StyleId), theme);
        // The display text folds in the style's text color for the row and the cell's bold flag.
        // CommitCellEdit passes the same two inputs to TableText.FromEditor when converting back.
        var display = TableText.ForDisplay(cell, TableStyles.CellTextColor(table, resolved, row), TableStyles.CellBold(table, row, col));
        // The original display text is kept as the base for converting the edited document back
        // and for detecting whether anything changed.
        _textEditOriginal = display;
        _textEditState = null;
        _textEditObject = table;                             // bridge / text ribbon address the cell
        // _cellEdit routes Tab handling and committing to the cell paths in TryCellEditorKey and
        // CommitCellEdit.
        _cellEdit = (table, row, col);
        _selTable = table;
        // Anchor, focus and selection collapse onto the edited cell, so the overlay and ribbon
        // describe the same cell as the editor.
        _anchor = _focus = (row, col);
        _selRange = table.Grid.SpanOf(row, col);
        var slot = FindTextSlot(table, node);
        // The shrink factor comes from the rendered text slot, or 1.0 when no slot is found.
        _textEditShrink = slot?.Shrink ?? 1.0;
        _textEditNaturalLines = SlideRenderer.IsSingleTextBlock(display);

        double scale = EditScale();
        // The document is built at EditScale so it matches the on-screen size. CommitCellEdit
        // converts back with the same scale.
        var doc = RichTextFlow.ToFlowDocument(display, scale, theme, null, _textEditNaturalLines);
        var fg = WpfColors.ToBrush(TableStyles.CellTextColor(table, resolved, row), theme) ?? System.Windows.Media.Brushes.Black;
        _textEditor = new System.Windows.Controls.RichTextBox
        {
            Document = doc,
            AcceptsReturn = true,
            AcceptsTab = false,
            Template = InlineEditorTemplate,     // no focus ring / template chrome
            FocusVisualStyle = null,
            Background = System.Windows.Media.Brushes.Transparent,
            BorderThickness = new System.Windows.Thickness(0),
            Padding = slot?.Inset ?? new System.Windows.Thickness(display.Padding.Left, display.Padding.Top,
                                                                  display.Padding.Right, display.Padding.Bottom),
            Foreground = fg,
            CaretBrush = CaretBrushFor(display, theme) ?? fg,    // caret tracks the inserted format
            VerticalContentAlignment = slot?.VerticalAlign ?? VerticalAlignment.Top
        };
        // Zero page padding is set now and again on Loaded, so the slot inset supplied through
        // Padding is the only margin.
        doc.PagePadding = new System.Windows.Thickness(0);
        _textEditor.Loaded += (_, _) => doc.PagePadding = new System.Windows.Thickness(0);
        _textEditor.PreviewKeyDown += OnTextEditorKeyDown;
        CommandManager.AddPreviewExecutedHandler(_textEditor, OnTextEditorCommand);
        _textEditor.ContextMenu = EditorMenu();
        // Losing keyboard focus commits the edit, unless KeepEditingFor accepts the element
        // receiving focus.
        _textEditor.LostKeyboardFocus += (_, a) =>
        {
            if (KeepEditingFor(a.NewFocus)) return;
            CommitTextEdit();
        };
        _textEditor.SelectionChanged += (_, _) => { TextSelectionChanged?.Invoke(this, EventArgs.Empty); UpdateMiniToolbar(); };
        _textEditor.TextChanged += (_, _) => QueueLineStackingSync();
        // Height changes reposition the editor so it stays placed as text wraps onto more lines.
        _textEditor.SizeChanged += (_, e) => { if (e.HeightChanged) PositionTextEditor(); };
        _textEditor.PreviewMouseDown += OnEditorMouseDown;
        _textEditor.PreviewMouseMove += OnEditorMouseMove;
        _textEditor.PreviewMouseUp += OnEditorMouseUp;
        _editorHost.Children.Add(_textEditor);
        PositionTextEditor();
        // The rendered table element is hidden under the editor so its text is not drawn twice.
        if (_elements.TryGetValue(table, out var te) && te is not null) HideEditedText(te);
        _textEditor.Loaded += (s, _) => ListMarkerAdorner.Attach((System.Windows.Controls.RichTextBox)s, theme);
        // Caret placement waits for Loaded, when the editor is in the visual tree. A pending
        // _selectOnOpen action is used once and wins if it returns true. Otherwise, with no
        // surface point, all text is selected. With a point, the caret goes to that position (or
        // the document end if none is found), or the word there is selected when selectWord is
        // set.
        _textEditor.Loaded += (_, _) =>
        {
            var ed = _textEditor;
            if (ed is null) return;
            ed.Focus();
            var preEdit = _selectOnOpen;
            _selectOnOpen = null;
            if (preEdit?.Invoke(ed) == true) return;
            if (surfacePoint is not { } sp) { ed.SelectAll(); return; }
            ed.UpdateLayout();                               // ContentStart is valid only once laid out
            var pos = EditorPositionAt(sp) ?? ed.Document.ContentEnd;
            var word = selectWord ? WordAt(pos, true) : null;
            if (word is not null) ed.Selection.Select(word.Start, word.End);
            else ed.CaretPosition = pos;
        };
        TextSelectionChanged?.Invoke(this, EventArgs.Empty);  // ribbon reflects the new cell at once
        RaiseTableSelection();
    }

    /// <summary>Tab navigates cells; Shift+Tab goes backwards (function-test contract).</summary>
    private bool TryCellEditorKey(System.Windows.Input.KeyEventArgs e)
    {
        // Only Tab is handled, and only while a cell editor is open.
        if (_cellEdit is not var (t, row, col) || e.Key != Key.Tab) return false;
        // Ctrl+Tab inserts a literal tab when an editor exists; if it does not, the key falls
        // through to cell navigation.
        if ((Mods & ModifierKeys.Control) != 0)
        {
            // Ctrl+Tab types a literal tab character
            if (_textEditor is { } ed)
            {
                ed.Selection.Text = "\t";
                ed.Selection.Select(ed.Selection.End, ed.Selection.End);   // caret after the tab
                e.Handled = true;
                return true;
            }
        }
        bool back = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        // The current cell is committed before stepping, so its text is stored before any row
        // insert and before the next editor opens.
        CommitTextEdit();
        var step = Step(t.Grid, row, col, back ? -1 : 1);
        // This follows the same append-a-row rule as TableKeyDown, but only when Undo is
        // available. Without it, Tab at the last cell just closes the editor.
        if (step is null && !back && Undo is not null)
        {
            Undo.Execute(TableCommands.InsertRow(t, t.Grid.Rows - 1, true));
            Undo.SealMerge();
            step = (t.Grid.Rows - 1, 0);
        }
        // When there is no step, as with Shift+Tab at the first cell, the editor stays closed but
        // the key is still marked handled.
        if (step is not null) BeginCellEdit(t, step.Value.Row, step.Value.Col);
        e.Handled = true;
        return true;
    }

    /// <summary>Commits the live cell editor into the table (style-aware char colors).</summary>
    private void CommitCellEdit()
    {
        // _committing blocks re-entry while a commit is in progress, and the finally block resets
        // it even if the commit throws.
        if (_committing || _textEditor is null || _cellEdit is not var (t, row, col) ||
            _textEditOriginal is null || Project is null) return;
        _committing = true;
        try
        {
            var theme = EffectiveTheme;
            var resolved = TableStyles.Resolve(TableStyles.Get(t.StyleId), theme);
            var rich = RichTextFlow.FromFlowDocument(_textEditor.Document, _textEditOriginal, EditScale(), theme);
            bool bold = TableStyles.CellBold(t, row, col);
            // The original is run through the same FromEditor conversion below, so the text
            // comparison is like for like.
            var stored = TableText.FromEditor(rich, TableStyles.CellTextColor(t, resolved, row), bold);
            var align = stored.Paragraphs.FirstOrDefault()?.Align ?? TextAlign.Left;
            var cur = t.Grid[row, col];
            // The cell counts as changed if its text differs, which is not checked when both old
            // and new plain text are empty, or if either alignment differs. An untouched empty
            // cell therefore adds no undo step.
            bool changed = (stored.PlainText.Length != 0 || _textEditOriginal.PlainText.Length != 0) &&
                !SameText(stored, TableText.FromEditor(_textEditOriginal, TableStyles.CellTextColor(t, resolved, row), bold))
                || align != cur.HAlign || stored.VerticalAlign != cur.VAlign;
            // The editor closes whether or not anything changed, and before the edit command runs.
            CloseTextEditor();
            if (!changed || Undo is null) return;
            // No text and at most one paragraph stores null instead. A cleared cell therefore
            // becomes null, while two empty paragraphs from a typed Return are kept.
            bool empty = stored.PlainText.Length == 0 && stored.Paragraphs.Count <= 1;
            Undo.Execute(TableCommands.Edit(t, g =>
            {
                var moved = TableOps.SetText(g, row, col, empty ? null : stored);
                moved[row, col].HAlign = align;            // horizontal alignment stays cell-level
                moved[row, col].VAlign = stored.VerticalAlign;
                return moved;
            }, "Edit Cell"));
            Undo.SealMerge();
        }
        finally { _committing = false; }
    }

    // ----- table overlay ---- //

    /// <summary>Selection marquee and table drag feedback over the surface.</summary>
    private void DrawTableOverlay(DrawingContext dc, System.Windows.Media.Brush accent)
    {
        var t = CurrentTable();
        if (t is null || !_nodeMap.TryGetValue(t, out var node)) return;
        // The selection rectangle is measured in node-local units, then offset by the node
        // position and mapped to surface coordinates.
        var m = new TableMetrics(t.Grid.Scaled(node.Rect.Width, node.Rect.Height), node.Rect.Width, node.Rect.Height);
        var (x, y, w, h) = m.RectOf(_selRange);
        var bounds = ToSurface(new System.Windows.Rect(node.Rect.X + x, node.Rect.Y + y, w, h));
        // The marquee is skipped when the whole table is selected and while a cell editor is open.
        if (_selRange.RowCount != t.Grid.Rows || _selRange.ColCount != t.Grid.Columns)
            if (_cellEdit is null)  // no filled range where the caret lives
                dc.DrawRectangle(s_marqueeFill, new System.Windows.Media.Pen(accent, 2), bounds);
        // During a border drag, a dashed guide is drawn across the full table at the drag
        // position.
        if (_tableDrag is { SelectCells: false } d)
        {
            var pen = new System.Windows.Media.Pen(accent, 1.5) { DashStyle = System.Windows.Media.DashStyles.Dash };
            var outline = ToSurface(node.Rect);
            if (d.Column)
            {
                double lx = ToSurface(new System.Windows.Point(node.Rect.X + d.Position, node.Rect.Y)).X;
                dc.DrawLine(pen, new System.Windows.Point(lx, outline.Top), new System.Windows.Point(lx, outline.Bottom));
            }
            else
            {
                double ly = ToSurface(new System.Windows.Point(node.Rect.X, node.Rect.Y + d.Position)).Y;
                dc.DrawLine(pen, new System.Windows.Point(outline.Left, ly), new System.Windows.Point(outline.Right, ly));
            }
        }
    }

    public event EventHandler? TablePenChanged;
    public TablePenMode TablePen
    {
        get => _tablePen;
        set
        {
            // Setting the same mode is a no-op. A change drops any stroke in progress, releases
            // capture only when the pen is turned off, resets the cursor, redraws and notifies
            // listeners.
            if (_tablePen == value) return;
            _tablePen = value;
            _tablePenDrag = null;
            if (_surface.IsMouseCaptured && value == TablePenMode.None) _surface.ReleaseMouseCapture();
            _surface.Cursor = null;
            _overlay.InvalidateVisual();
            TablePenChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Draws a grid line between two slide points; snaps to the nearest existing border
    /// so strokes meet on it instead of crossing.</summary>
    public bool DrawTableLine(System.Windows.Point from, System.Windows.Point to)
    {
        var table = CurrentTable();
        if (table is null || Undo is null || !_nodeMap.TryGetValue(table, out var node)) return false;
        var rect = node.Rect;
        double dx = to.X - from.X, dy = to.Y - from.Y;
        // Strokes shorter than 4 screen pixels are ignored. At Zoom 2 that threshold is 2 slide
        // units.
        if (System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy)) < 4 / Zoom) return false;
        // The dominant axis sets the orientation, and an exact diagonal counts as horizontal.
        bool horizontal = System.Math.Abs(dx) >= System.Math.Abs(dy);
        var grid = table.Grid;
        // kx and ky convert slide units to grid units. Max(1, …) avoids division by zero for a
        // degenerate rectangle.
        double kx = grid.TotalWidth / System.Math.Max(1, rect.Width), ky = grid.TotalHeight / System.Math.Max(1, rect.Height);
        // The line sits at the stroke's midpoint across it, running from a to b along it. Example:
        // a horizontal stroke from (10,50) to (90,54) in a rectangle at the origin with unit scale
        // gives at=52, a=10, b=90.
        double at = horizontal ? ((from.Y + to.Y) / 2 - rect.Y) * ky : ((from.X + to.X) / 2 - rect.X) * kx;
        double a = horizontal ? (from.X - rect.X) * kx : (from.Y - rect.Y) * ky;
        double b = horizontal ? (to.X - rect.X) * kx : (to.Y - rect.Y) * ky;
        // The snap radius is 5 screen pixels, converted to grid units along the axis across the
        // line.
        double snap = 5 / Zoom * (horizontal ? ky : kx);          // snap radius in grid coordinates
        // A trial run that returns the same grid instance means the stroke changes nothing, so no
        // undo step is recorded.
        if (ReferenceEquals(TableDrawOps.DrawLine(grid, horizontal, at, a, b, snap), grid)) return false;
        Undo.Execute(TableCommands.Edit(table, g => TableDrawOps.DrawLine(g, horizontal, at, a, b, snap), "Draw Table"));
        Undo.SealMerge();
        RaiseTableSelection();
        return true;
    }

    /// <summary>Removes the segment under the pointer.</summary>
    public bool EraseTableLine(System.Windows.Point at)
    {
        var table = CurrentTable();
        if (table is null || Undo is null || !_nodeMap.TryGetValue(table, out var node)) return false;
        var rect = node.Rect;
        var grid = table.Grid;
        double kx = grid.TotalWidth / System.Math.Max(1, rect.Width), ky = grid.TotalHeight / System.Math.Max(1, rect.Height);
        double ax = (at.X - rect.X) * kx, ay = (at.Y - rect.Y) * ky;
        // The erase tolerance is 6 screen pixels, converted with the larger of the two scales.
        double tol = 6 / Zoom * System.Math.Max(kx, ky);
        // Checking first keeps a miss from adding an empty undo step.
        if (!TableDrawOps.CanEraseAt(grid, ax, ay, tol)) return false;
        Undo.Execute(TableCommands.Edit(table, g => TableDrawOps.EraseAt(g, ax, ay, tol), "Erase Line"));
        Undo.SealMerge();
        RaiseTableSelection();
        return true;
    }

    private bool TryTablePenMouseDown(System.Windows.Point p, MouseButtonEventArgs e)
    {
        if (_tablePen == TablePenMode.None) return false;
        var table = CurrentTable();
        // A press outside the table plus a 6-pixel margin turns the pen off and returns false, so
        // the press is handled normally.
        if (table is null || !_nodeMap.TryGetValue(table, out var node) ||
            !Inflate(node.Rect, 6 / Zoom).Contains(p)) { TablePen = TablePenMode.None; return false; }
        e.Handled = true;
        // Erasing acts on the press itself, while drawing waits for the release.
        if (_tablePen == TablePenMode.Erase) { EraseTableLine(p); return true; }
        // The stroke starts and ends at the press point; TablePenMove then updates only the end.
        _tablePenDrag = (table, p, p);
        _surface.CaptureMouse();
        return true;
    }

    private bool TablePenMove(System.Windows.Point p)
    {
        if (_tablePenDrag is not var (t, from, _)) return false;
        _tablePenDrag = (t, from, p);
        _overlay.InvalidateVisual();
        return true;
    }

    private bool TablePenUp()
    {
        if (_tablePenDrag is not var (t, from, to)) return false;
        _tablePenDrag = null;
        _surface.ReleaseMouseCapture();
        // The line is drawn only if the same table is still current.
        if (CurrentTable() == t) DrawTableLine(from, to);   // a click (no drag) draws nothing
        _overlay.InvalidateVisual();
        return true;
    }
}
