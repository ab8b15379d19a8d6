/*
 * Serves the text-editing side of the slide canvas: it queries and edits the selection in the
 * hosted RichTextBox and lays the editor out in a flow frame as columns or as a stacked panel.
 * OpenFlowFrame builds that frame on the editor host and records the slot's flow settings in
 * shared fields. Every text change then reruns LayoutFlow, which hands off to LayoutColumns or
 * LayoutStacked; both measure the renderer's own output for the model rebuilt from the edited
 * document. CloseFlowFrame undoes the frame and resets the shared state. CharOffset,
 * PositionAtChar and StackIndex convert between text pointers and paragraph/character offsets,
 * counting a line break as one character.
 */
using CommunityToolkit.Mvvm.Messaging;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using MC = System.Windows.Media.Color;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas,
    ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>
    /// Returns false, with no change, when there is no editor or the selection is empty; otherwise
    /// it clears the selected text, refocuses the editor and raises TextSelectionChanged.
    /// </summary>
    public bool DeleteSelectedText()
    {
        if (_textEditor is not { Selection: { IsEmpty: false } } rt)
            return false;
        rt.Selection.Text = string.Empty;
        rt.Focus();
        TextSelectionChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Replaces the current selection with text, or inserts at the caret when the selection is
    /// empty; a null or empty string returns false and changes nothing.
    /// </summary>
    public bool InsertText(string text)
    {
        if (_textEditor is not { } rt || string.IsNullOrEmpty(text))
            return false;
        var sel = rt.Selection;
        sel.Text = text;
        // After the assignment the selection covers the inserted text, so its End puts the caret
        // just after it.
        rt.CaretPosition = sel.End;
        rt.Focus();
        TextSelectionChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public bool HasSelectedText => _textEditor?.Selection is { IsEmpty: false };

    /// <summary>
    /// Line breaks are normalized to "\n" and trailing ones are trimmed, so a selected "ab\r\n"
    /// yields "ab"; an empty selection yields an empty string.
    /// </summary>
    public string SelectedText => _textEditor is { Selection: { IsEmpty: false } sel }
        ? sel.Text.Replace("\r\n", "\n").TrimEnd('\n') : string.Empty;

    public TextRun? SelectionRun
    {
        get
        {
            // Rebuilds the whole model from the editor's document on every read, then finds the
            // run under the selection start by its character offset. This relies on the Paragraph
            // blocks lining up by index with model.Paragraphs.
            if (_textEditor is null || _textEditOriginal is null)
                return null;
            var para0 = _textEditor.Selection.Start.Paragraph;
            if (para0 is null)
                return null;
            var scale = EditScale();
            var model = RichTextFlow.FromFlowDocument(_textEditor.Document, _textEditOriginal, scale, EffectiveTheme);
            var blocks = _textEditor.Document.Blocks.OfType<Paragraph>().ToList();
            var pi = blocks.IndexOf(para0);
            if (pi < 0 || pi >= model.Paragraphs.Count)
                return null;
            // The offset is normalized the same way as SelectedText, so a line break counts as one
            // character.
            int offset = new TextRange(para0.ContentStart, _textEditor.Selection.Start).Text.Replace("\r\n", "\n").Length;
            var runs = model.Paragraphs[pi].Runs;
            int start = 0;
            foreach (var run in runs)
            {
                // A caret on a run boundary picks the following run. For runs "ab" and "cd" at
                // offset 2, the test 2 < 2 fails, start becomes 2, and 2 < 4 returns "cd".
                if (offset < start + run.Text.Length)
                    return run;
                start += run.Text.Length;
            }
            // An offset at or past the paragraph's end falls back to the last non-empty run, then
            // to the last run, and finally to null when the paragraph has no runs.
            return runs.LastOrDefault(r => r.Text.Length > 0) ?? runs.LastOrDefault();
        }
    }

    public TextSelectionFormat? SelectionFormat
    {
        get
        {
            if (_textEditor is null) return null;
            var r = _textEditor.Selection;
            // Tri-state: null when the selection mixes values, since GetPropertyValue then returns
            // UnsetValue; otherwise the result of test.
            bool? Flag(DependencyProperty dp, Func<object, bool> test)
            {
                var v = r.GetPropertyValue(dp);
                return v is null || ReferenceEquals(v, DependencyProperty.UnsetValue) ? null : test(v);
            }
            var scale = EditScale();
            // Bold means SemiBold or heavier. The size is divided by the edit scale and rounded to
            // one decimal, so 36 px at scale 2 reports 18. The colour is #RRGGBB without alpha,
            // and a non-solid brush gives null.
            return new TextSelectionFormat(
                Flag(TextElement.FontWeightProperty, v => (FontWeight)v >= FontWeights.SemiBold),
                Flag(TextElement.FontStyleProperty, v => (FontStyle)v == FontStyles.Italic),
                (r.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection)?.Any(d => d.Location == TextDecorationLocation.Underline),
                (r.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection)?.Any(d => d.Location == TextDecorationLocation.Strikethrough),
                (r.GetPropertyValue(TextElement.FontFamilyProperty) as FontFamily)?.Source,
                r.GetPropertyValue(TextElement.FontSizeProperty) is double fpx ? Math.Round(fpx / scale, 1) : null,
                r.Start.Paragraph is { } para ? RichTextFlow.FromWpfAlignment(para.TextAlignment, para.FlowDirection == FlowDirection.RightToLeft) : null,
                r.GetPropertyValue(TextElement.ForegroundProperty) is SolidColorBrush brush
                    ? $"#{brush.Color.R:X2}{brush.Color.G:X2}{brush.Color.B:X2}" : null);
        }
    }

    /// <summary>The editor's current flow mode, by name.</summary>
    public string TextEditFlow => _flow.ToString();

    // ── region frame: a canvas at the slot that hosts the editor ──

    private void OpenFlowFrame(RichTextBox ed, TextSlot slot, bool rtl)
    {
        // Shares the slot's flow mode, direction, deflated area and vertical alignment with the
        // layout methods through fields.
        _flow = slot.Flow;
        _flowRtl = rtl;
        _flowArea = Deflate(slot.Rect, slot.Inset);
        _flowAlign = slot.VerticalAlign;
        // Zero padding and top alignment keep the editor's text origin at its top-left, which the
        // column offsets and clips measure from.
        ed.Padding = new Thickness(0);
        ed.VerticalContentAlignment = VerticalAlignment.Top;
        var frame = new Canvas { Background = Brushes.Transparent, ClipToBounds = false };
        frame.PreviewMouseDown += OnEditorMouseDown;
        frame.PreviewMouseMove += OnEditorMouseMove;
        frame.PreviewMouseUp += OnEditorMouseUp;
        // In columns mode the editor sits inside an AdornerDecorator within a clip canvas, and
        // that decorator is the visual the later column copies paint from.
        if (_flow == TextFlow.Columns)
        {
            _flowDecorator = new AdornerDecorator { Child = ed };
            _flowClip = new Canvas();
            _flowClip.Children.Add(_flowDecorator);
            frame.Children.Add(_flowClip);
        }
        else
        {
            // In stacked mode the editor is invisible and takes no mouse input. The renderer's
            // stacked panel shows the text, with a selection canvas and a caret rectangle drawn
            // over it.
            ed.Opacity = 0;
            ed.IsHitTestVisible = false;
            _stackSelection = new Canvas { IsHitTestVisible = false };
            // Falls back to the editor's foreground when it has no CaretBrush.
            _stackCaret = new Rectangle { IsHitTestVisible = false, Fill = ed.CaretBrush ?? ed.Foreground };
            frame.Children.Add(ed);
            frame.Children.Add(_stackSelection);
            frame.Children.Add(_stackCaret);
            ed.SelectionChanged += (_, _) => UpdateStackCaret();
        }
        // Every edit re-measures the flow.
        ed.TextChanged += (_, _) =>
        {
            // CloseFlowFrame sets _flow to None, so after closing this handler no longer triggers
            // layout.
            if (_flow != TextFlow.None)
                LayoutFlow(rebuild: true);
        };
        _editorFrame = frame;
        _editorHost.Children.Add(frame);
    }

    private void CloseFlowFrame()
    {
        // Does nothing when no frame is open; otherwise it releases capture, detaches the mouse
        // handlers and clears every piece of shared flow state.
        if (_editorFrame is null)
            return;
        if (_editorFrame.IsMouseCaptured)
            _editorFrame.ReleaseMouseCapture();
        _editorFrame.PreviewMouseDown -= OnEditorMouseDown;
        _editorFrame.PreviewMouseMove -= OnEditorMouseMove;
        _editorFrame.PreviewMouseUp -= OnEditorMouseUp;
        _editorHost.Children.Remove(_editorFrame);
        if (_flowDecorator is not null)
            _flowDecorator.Child = null;  // give the editor back to its host control
        _editorFrame.Children.Clear();    // drop the clip canvas and the copies
        _editorFrame = _flowClip = null;
        _flowDecorator = null;
        _flowCopies.Clear();
        _columns = null;
        _stackView = null;
        _stackCaret = null;
        _stackSelection = null;
        _flow = TextFlow.None;
    }

    /// <summary>
    /// Width and height are clamped to at least 1: a 100-wide rect with insets of 60 and 60 gives
    /// width 1 rather than -20.
    /// </summary>
    private static Rect Deflate(Rect r, Thickness t) =>
        new(r.X + t.Left, r.Y + t.Top, Math.Max(1, r.Width - t.Left - t.Right), Math.Max(1, r.Height - t.Top - t.Bottom));

    private void PlaceOnSlide(FrameworkElement el, Rect r, SceneNode node)
    {
        // The element is laid out in slide units; RenderTransform scales it by the zoom and applies the node's rotation.
        var c = TransformMath.Center(node.Rect);
        var s = Zoom;
        // The rotation follows the scale, so its centre is the node's centre relative to r in
        // zoomed units. With the node centre at (150,100), r at (100,50) and zoom 2, the centre is
        // (100,100).
        var g = new TransformGroup();
        g.Children.Add(new ScaleTransform(s, s));
        if (node.Rotation != 0)
            g.Children.Add(new RotateTransform(node.Rotation, (c.X - r.X) * s, (c.Y - r.Y) * s));
        el.RenderTransform = g;
        var tl = ToSurface(r.TopLeft);
        Canvas.SetLeft(el, tl.X);
        Canvas.SetTop(el, tl.Y);
    }

    // ── layout: where the flow goes, fitted to its measured width ──

    /// <summary>Refreshes the text area from the *current* <see cref="_textEditObject"/> on this node — edits change the box.</summary>
    private void PositionFlow(SceneNode node)
    {
        // Re-reads the slot from the current object because edits can change its box; when no
        // flowing slot is found, the previous area and alignment stay in place.
        if (_textEditObject is { } obj && FindTextSlot(obj, node) is { Flow: not TextFlow.None } slot)
        {
            _flowArea = Deflate(slot.Rect, slot.Inset);
            _flowAlign = slot.VerticalAlign;
        }
        // Rebuilds only when stacked and no panel has been mounted yet; columns re-measure on
        // every call anyway.
        LayoutFlow(rebuild: _flow == TextFlow.Stacked && _stackView is null);
    }

    /// <summary>The edited text rendered by <see cref="SlideRenderer"/>, with every run edit applied.</summary>
    private FrameworkElement? RenderEditedText(out RichText model)
    {
        // Sets the out model before any early return, so callers always get a model, even if it is
        // empty.
        model = RichText.FromPlain(string.Empty);
        if (_textEditor is null || _textEditOriginal is null || _textEditObject is not { } obj
            || !_nodeMap.TryGetValue(obj, out var node))
            return null;
        var scale = EditScale();
        model = RichTextFlow.FromFlowDocument(_textEditor.Document, _textEditOriginal, scale, EffectiveTheme);
        // The clone keeps the ShrinkOnOverflow change off the model that is handed back, and
        // FontScale matches the rendering to the editor's pixel size.
        var live = model.Clone();
        live.ShrinkOnOverflow = false;   // never shrink while editing
        return SlideRenderer.TextFor(live, node.Props with { FontScale = scale }, EffectiveTheme);
    }

    private static T? Find<T>(FrameworkElement? e) where T : FrameworkElement
    {
        // Descends only through ShrinkToFitText content and the last child of a non-empty Grid;
        // any other element ends the search with null.
        while (e is not null)
        {
            if (e is T hit)
                return hit;
            e = e switch
            {
                ShrinkToFitText fit => fit.Content,
                Grid { Children.Count: > 0 } grid => grid.Children[^1] as FrameworkElement,
                _ => null,
            };
        }
        return null;
    }

    private void LayoutFlow(bool rebuild)
    {
        // Returns silently when the frame, editor, edited object or its scene node is missing.
        if (_editorFrame is not { } frame || _textEditor is not { } ed || _textEditObject is not { } obj || !_nodeMap.TryGetValue(obj, out var node))
            return;
        if (_flow == TextFlow.Columns)
            LayoutColumns(frame, ed, node);
        else
            LayoutStacked(frame, ed, node, rebuild);
    }

    /// <summary>Column geometry and flow height, measured on the renderer's <c>TextColumnsPanel</c> at the
    /// area's width; when nothing renders, the editor's own height stands in for a single column.</summary>
    private ColumnSplit MeasureColumns(RichTextBox ed)
    {
        var area = _flowArea;
        var panel = Find<TextColumnsPanel>(RenderEditedText(out var model));
        // Fallback geometry first: for an area 620 wide with 3 columns and gap 10, the width is
        // (620 - 20) / 3 = 200, X(1) = 210, and in RTL X(0) = 620 - 200 = 420.
        int n = Math.Max(1, model.EffectiveColumns);
        double gap = Math.Max(0, model.EffectiveColumnSpacing);
        double width = Math.Max(1, (area.Width - gap * (n - 1)) / n);
        double X(int i) => _flowRtl ? area.Width - (i * (width + gap)) - width : i * (width + gap);

        var cols = new List<(double X, double Top, double Bottom)>();
        double height = 0;
        if (panel is not null)
        {
            panel.Margin = new Thickness(0);
            // Measured at the area's width with unbounded height; the panel's own column width,
            // gap and height then replace the fallback values.
            panel.Measure(new Size(area.Width, double.PositiveInfinity));
            width = panel.ColumnWidth;
            gap = panel.Gap;
            height = panel.DesiredSize.Height;
            var lines = panel.Lines;
            for (int ci = 0; ci < panel.ColumnLines.Count; ci++)
            {
                var (first, last) = panel.ColumnLines[ci];
                // Columns with no lines are skipped, but X(ci) still uses the panel's column
                // index, so the positions of later columns do not shift.
                if (first >= 0 && last >= first)
                    cols.Add((X(ci), lines[first].Top, lines[last].Bottom));
            }
        }
        if (cols.Count == 0)            // no rendering yet (empty flow) — measure the editor itself
        {
            double h = Math.Max(1, ed.ActualHeight);
            cols.Add((X(0), 0, h));
            height = Math.Max(height, h);
        }
        return new ColumnSplit(width, gap, cols.ToArray(), height);
    }

    /// <summary>Columns as a viewport: the vertical alignment positions the whole block, the original editor
    /// shows column 0 through a clip, and each later column is a copy that reads its band of the one editor
    /// through a <c>VisualBrush</c>, so it follows every keystroke.</summary>
    private void LayoutColumns(Canvas frame, RichTextBox ed, SceneNode node)
    {
        if (_flowClip is null || _flowDecorator is null)
            return;
        var split = _columns = MeasureColumns(ed);
        var area = _flowArea;
        // Centre example: area Y 50, height 300, flow height 200 gives a top of 100. A flow taller
        // than the area starts above it, or ends below it when aligned Bottom.
        var top = _flowAlign switch
        {
            VerticalAlignment.Center => area.Y + (area.Height - split.Height) / 2,
            VerticalAlignment.Bottom => area.Bottom - split.Height,
            _ => area.Y,
        };
        frame.Width = area.Width;
        frame.Height = Math.Max(1, split.Height);
        PlaceOnSlide(frame, new Rect(area.X, top, area.Width, split.Height), node);

        ed.Width = split.Width;                     // the wrap width of every column
        ed.MinHeight = 0;                           // keep the editor to its actual lines
        var c0 = split.Cols[0];                     // the original editor is column 0…
        Canvas.SetLeft(_flowDecorator, c0.X);
        // Shifting the decorator up by column 0's top brings that band to the clip's origin. The
        // clip is that band's height, widened past half the gap by 40 on each side.
        Canvas.SetTop(_flowDecorator, -c0.Top);
        _flowClip.Clip = new RectangleGeometry(new Rect(c0.X - split.Gap / 2 - 40, 0, split.Width + split.Gap + 80, c0.Bottom - c0.Top));

        // Keeps one copy per column after the first, trimming from the end and then adding new
        // ones, so existing rectangles are reused between keystrokes.
        while (_flowCopies.Count > split.Cols.Length - 1)
        {
            frame.Children.Remove(_flowCopies[^1]);
            _flowCopies.RemoveAt(_flowCopies.Count - 1);
        }
        while (_flowCopies.Count < split.Cols.Length - 1)
        {
            var copy = new Rectangle();
            _flowCopies.Add(copy);
            frame.Children.Add(copy);
        }
        for (int i = 1; i < split.Cols.Length; i++)
        {
            var (x, t, bot) = split.Cols[i];
            const double bleed = 40;                           // slack on each side of the column
            double w = split.Width + 2 * bleed;
            double h = Math.Max(0.01, bot - t);
            var copy = _flowCopies[i - 1];
            copy.Width = w;
            copy.Height = h;
            Canvas.SetLeft(copy, x - bleed);
            Canvas.SetTop(copy, 0);
            // The Viewbox selects rows t to bot of the decorator, plus bleed on each side, and
            // maps them 1:1 onto the copy. The copy is shifted left by the bleed, so the text
            // lands at x.
            copy.Fill = new VisualBrush(_flowDecorator)
                { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(-bleed, t, w, h),
                  ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, w, h),
                  Stretch = Stretch.Fill, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
        }
    }

    private void LayoutStacked(Canvas frame, RichTextBox ed, SceneNode node, bool rebuild)
    {
        var area = _flowArea;
        // Unlike columns, the frame always fills the whole area; vertical alignment is left to the
        // stacked panel, whose height is set to the area's height.
        frame.Width = area.Width;
        frame.Height = area.Height;
        PlaceOnSlide(frame, area, node);
        ed.Width = area.Width;                       // the wrap width of the area
        if (rebuild || _stackView is null)
        {
            // Mount the renderer's own stacked panel, sized to the area's height.
            if (_stackView is not null)
                frame.Children.Remove(_stackView);
            var panel = Find<StackedTextPanel>(RenderEditedText(out _));
            if (panel is not null)
            {
                (panel.Parent as Panel)?.Children.Remove(panel);
                panel.Margin = new Thickness(0);
                panel.Height = area.Height;
                panel.IsHitTestVisible = false;
                panel.Effect = null;
                _stackView = panel;
                frame.Children.Insert(0, panel);
            }
        }
        else if (_stackView is not null)
            _stackView.Height = area.Height;         // wrap + alignment recompute within
        // Runs on every layout, rebuilt or not, so the caret and selection follow the new wrap.
        UpdateStackCaret();
    }

    /// <summary>The number of characters from the paragraph's start to <paramref name="to"/>; a line break counts as one.</summary>
    private static int CharOffset(Paragraph para, TextPointer to)
    {
        // Text runs add their length, a LineBreak adds one and is skipped whole, and other element
        // boundaries add nothing. For "ab", a break and "cd", a pointer after 'c' gives 2 + 1 + 1
        // = 4. A target past the paragraph's end yields the whole paragraph's count.
        int count = 0;
        var pos = para.ContentStart;
        while (pos is not null && pos.CompareTo(to) < 0)
        {
            var context = pos.GetPointerContext(LogicalDirection.Forward);
            if (context == TextPointerContext.Text)
            {
                int len = pos.GetTextRunLength(LogicalDirection.Forward);
                var end = pos.GetPositionAtOffset(len);
                // The target lies inside this run, so only the part before it is added.
                if (end.CompareTo(to) >= 0)
                    return count + pos.GetOffsetToPosition(to);
                count += len;
                pos = end;
            }
            else if (context == TextPointerContext.ElementStart && pos.GetAdjacentElement(LogicalDirection.Forward) is LineBreak br)
            {
                count++;
                pos = br.ElementEnd;
            }
            else
                pos = pos.GetNextContextPosition(LogicalDirection.Forward);
        }
        return count;
    }

    /// <summary>The position <paramref name="offset"/> characters into the paragraph; a line break counts as one.</summary>
    private static TextPointer PositionAtChar(Paragraph para, int offset)
    {
        // The inverse of CharOffset. For "ab", a break and "cd", offset 2 stops after 'b' (offset
        // <= len favours the earlier run), and offset 3 passes the break and lands before 'c'.
        var pos = para.ContentStart;
        while (pos is not null && pos.CompareTo(para.ContentEnd) < 0)
        {
            var context = pos.GetPointerContext(LogicalDirection.Forward);
            if (context == TextPointerContext.Text)
            {
                int len = pos.GetTextRunLength(LogicalDirection.Forward);
                if (offset <= len)
                    return pos.GetPositionAtOffset(offset);
                offset -= len;
                pos = pos.GetPositionAtOffset(len);
            }
            else if (context == TextPointerContext.ElementStart && pos.GetAdjacentElement(LogicalDirection.Forward) is LineBreak br)
            {
                if (offset == 0)
                    return pos.GetInsertionPosition(LogicalDirection.Forward);
                offset--;
                pos = br.ElementEnd;
            }
            else
                pos = pos.GetNextContextPosition(LogicalDirection.Forward);
        }
        // Offsets beyond the paragraph's length clamp to its last insertion position.
        return para.ContentEnd.GetInsertionPosition(LogicalDirection.Backward);
    }

    /// <summary>The paragraph index and character offset of <paramref name="p"/> in the editor.</summary>
    private (int Paragraph, int Offset) StackIndex(RichTextBox ed, TextPointer p)
    {
        // An empty document maps to (0,0).
        var paras = ed.Document.Blocks.OfType<Paragraph>().ToList();
        if (paras.Count == 0)
            return (0, 0);
        var para = p.Paragraph;
        int index = para is null ? -1 : paras.IndexOf(para);
        // A pointer outside every paragraph maps to the end of the last paragraph when it lies
        // after the first paragraph's start, and otherwise to (0,0).
        if (index < 0)
        {
            if (p.CompareTo(paras[0].ContentStart) > 0)
                return (paras.Count - 1, CharOffset(paras[^1], paras[^1].ContentEnd));
            return (0, 0);
        }
        return (index, CharOffset(para!, p));
    }
}
