/*
 * Runs the mouse side of in-place text editing: click, double-click, triple-click, shift-click and
 * drag selection inside the editor, plus resuming the same edit after a grip is dragged. It keeps
 * line heights and the shrink-to-fit scale in step with the live document, and drives the
 * horizontal ruler's indent and tab markers. Selection changes flow to the ruler as new markers,
 * and ruler drags flow back as paragraph formatting. It also resolves the effective theme, runs
 * transition previews and handles zoom-area mode, which goes from mouse down (start point),
 * through move (preview rectangle), to mouse up (zoom). State shared across calls includes
 * _resumeTextEdit and _selectOnOpen, which carry a selection from a grip gesture into the editor
 * that reopens afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Layout;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Export;
using NortaRo.Wpf.Rendering;
using WM = System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Slide editing surface: selection handles, in-place text editing, rulers and zoom.
/// </summary>
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget,
    ITextEditTarget
{
    private static Brush? CaretBrushFor(RichText text, Theme theme)
    {
        // Takes the colour of the first run with non-empty text across all paragraphs; the result
        // is null when no run has text or that run has no colour.
        var color = text.Paragraphs.SelectMany(p => p.Runs).FirstOrDefault(r => r.Text.Length > 0)?.Color;
        return color is null ? null : WpfColors.ToBrush(color, theme);
    }

    // === Structured text editing ====================================================

    private TextPointer? EditorPositionAt(Point surfacePoint)
    {
        var editor = _textEditor;
        if (editor == null) return null;
        // When an editor frame is present, hit testing goes through FlowPositionAt. Otherwise the
        // point is translated into editor coordinates, and snapToText returns the nearest position
        // rather than null for points beside the text.
        if (_editorFrame is not null) return FlowPositionAt(editor, surfacePoint);
        var point = _surface.TranslatePoint(surfacePoint, editor);
        return editor.GetPositionFromPoint(point, snapToText: true);
    }

    private void OnEditorMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left || _textEditor is not { } editor) return;
        var point = PointerOnSurface(e);
        if (HitHandle(point) != HandleKind.None && _textEditObject is { } textObj)
        {
            // A grip: the gesture goes to the object, and a mere click resumes editing
            // with the same selection afterwards.
            _resumeTextEdit = (textObj, Steps(editor.Document.ContentStart, editor.Selection.Start), Steps(editor.Document.ContentStart, editor.Selection.End), _cellEdit is { } c ? (c.Item2, c.Item3) : null);
            OnSurfaceMouseDown(_surface, e);
            // Only a move or resize gesture keeps the resume record; any other outcome drops it,
            // so editing does not reopen unexpectedly.
            if (_gesture is not { Kind: GestureKind.Move or GestureKind.Resize }) _resumeTextEdit = null;
            e.Handled = true;
            return;
        }
        var pointer = EditorPositionAt(point);
        if (pointer == null) return;
        editor.Focus();
        if (e.ClickCount >= 3)
        {
            // Triple click: the whole paragraph.
            if (pointer.Paragraph is { } p)
                editor.Selection.Select(p.ContentStart, p.ContentEnd);
            _editorDrag = null;
        }
        else if (e.ClickCount == 2)
        {
            if (WordAt(pointer, trailingSpace: true) is { } word) editor.Selection.Select(word.Start, word.End);
            _editorDrag = null;
        }
        else
        {
            // Without Shift, the clicked point becomes the anchor. With Shift, the selection
            // extends from the remembered anchor, but only if that anchor is in this editor's
            // document (it may come from an earlier editor); otherwise it extends from the current
            // selection start.
            var anchor = (Mods & ModifierKeys.Shift) == 0
                ? pointer
                : _editorAnchor is { } a && a.IsInSameDocument(pointer) ? a : editor.Selection.Start;
            _editorAnchor = anchor;
            editor.Selection.Select(anchor, pointer);
            // _editorDrag holds the anchor while the button is down. Capture goes to the frame
            // when there is one, otherwise to the editor, so moves outside the text still arrive.
            _editorDrag = anchor;
            (_editorFrame as UIElement ?? editor).CaptureMouse();
        }
        e.Handled = true;
    }

    private void OnEditorMouseMove(object sender, MouseEventArgs e)
    {
        if (_textEditor is not { } editor) return;
        var point = PointerOnSurface(e);
        if (_editorDrag is { } anchor)
        {
            // During a drag the selection runs from the fixed anchor to the pointer; positions
            // that cannot be resolved leave the selection unchanged.
            if (EditorPositionAt(point) is { } pos) editor.Selection.Select(anchor, pos);
            e.Handled = true;
            return;
        }
        var h = HitHandle(point);
        // When no drag is active, hovering over a grip shows that grip's resize cursor; elsewhere
        // the editor's own cursor is restored.
        editor.Cursor = h == HandleKind.None ? null : CursorFor(h);
    }

    private void OnEditorMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left || _textEditor is not { } editor) return;
        var captor = _editorFrame as UIElement ?? editor;
        // Ignores releases that do not end a drag or capture started by this editor.
        if (_editorDrag == null && !captor.IsMouseCaptured) return;
        _editorDrag = null;
        if (captor.IsMouseCaptured) captor.ReleaseMouseCapture();
        // The notification is queued on the dispatcher rather than raised inline, so subscribers
        // such as the ruler run after this mouse-up has finished.
        Dispatcher.BeginInvoke(() => TextSelectionChanged?.Invoke(this, EventArgs.Empty));
        e.Handled = true;
    }

    private void ResumeTextEditAfterGesture()
    {
        // The record is consumed exactly once, and it is cleared before any early exit.
        if (_resumeTextEdit is not (var obj, var start, var end, var cell)) return;
        _resumeTextEdit = null;
        // Editing resumes only if the gesture left that same object as the sole selection.
        if (Selection is not { } sel || sel.Count != 1 || !ReferenceEquals(sel.Primary, obj)) return;
        // The callback rebuilds pointers from the saved step counts in the new editor's document
        // and restores the selection.
        _selectOnOpen = ed =>
        {
            var anchor = AtSteps(ed.Document.ContentStart, start);
            var head = AtSteps(ed.Document.ContentStart, end);
            ed.Selection.Select(anchor, head);
            return true;
        };
        // A saved cell reopens that cell of the table; anything else reopens plain text editing.
        if (cell is (var row, var col) && obj is TableObject table)
            BeginCellEdit(table, row, col, null, selectWord: false);
        else
            BeginTextEdit(obj, null, selectWord: false);
        // If no edit actually opened, the pending callback is dropped so it cannot apply to a
        // later, unrelated edit.
        if (_textEditObject == null) _selectOnOpen = null;
    }

    /// <summary>
    /// Counts insertion positions from the first one at or after from until reaching or passing to,
    /// stopping at the document end. For "ab", counting from the start to after 'b' gives 2.
    /// </summary>
    private static int Steps(TextPointer from, TextPointer to)
    {
        int count = 0;
        var position = from.GetInsertionPosition(LogicalDirection.Forward);
        while (position.CompareTo(to) < 0 && position.GetNextInsertionPosition(LogicalDirection.Forward) is { } next)
        {
            count++;
            position = next;
        }
        return count;
    }

    /// <summary>
    /// The inverse of Steps: it walks forward the given number of insertion positions and stops
    /// early at the end of the document, so a count that is too large clamps there.
    /// </summary>
    private static TextPointer AtSteps(TextPointer from, int steps)
    {
        var position = from.GetInsertionPosition(LogicalDirection.Forward);
        for (int i = 0; i < steps && position.GetNextInsertionPosition(LogicalDirection.Forward) is { } next; i++)
            position = next;
        return position;
    }

    private void QueueLineStackingSync()
    {
        // Coalesces calls: any number of requests before the background callback runs schedule
        // only one pass.
        if (_lineSyncQueued) return;
        _lineSyncQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            // The flag is cleared before the work runs, so edits made during the pass can queue a
            // new one.
            _lineSyncQueued = false;
            SyncLineStacking();
            RefitShrink();
        });
    }

    private void RefitShrink()
    {
        // Live refitting applies only to horizontal shrink-on-overflow text edited directly, not
        // in a cell or a frame, and only for an object that has a layout node.
        if (_textEditor is not { } editor || _textEditOriginal is not { ShrinkOnOverflow: true } original
            || original.Direction != TextDirection.Horizontal || _cellEdit.HasValue || _editorFrame != null
            || _textEditObject is not { } obj || !_nodeMap.TryGetValue(obj, out var node)) return;
        if (FindTextSlot(obj, node) is not { } slot || slot.Local.HasValue || slot.Text is not ShrinkToFitText) return;
        var text = RichTextFlow.FromFlowDocument(editor.Document, original, EditScale(), EffectiveTheme);
        if (SlideRenderer.TextFor(text, node.Props, EffectiveTheme) is not ShrinkToFitText fit) return;
        fit.Measure(slot.Rect.Size);
        // The scale is kept relative to the shrink in effect when editing began. For example, a
        // current fit of 0.8 against 1.0 at open gives 0.8; changes under 1e-6 skip repositioning.
        var shrink = fit.Scale / _textEditShrink;
        if (Math.Abs(shrink - _liveShrink) < 1e-6) return;
        _liveShrink = shrink;
        PositionTextEditor();
    }

    private void SyncLineStacking()
    {
        if (_textEditor is not { } editor || _textEditOriginal == null) return;
        var scale = EditScale();
        var text = RichTextFlow.FromFlowDocument(editor.Document, _textEditOriginal, scale, EffectiveTheme);
        // When the text is a single block, every paragraph uses natural line height (NaN);
        // otherwise each paragraph gets a computed line height.
        _textEditNaturalLines = SlideRenderer.IsSingleTextBlock(text);
        var blocks = editor.Document.Blocks.OfType<Paragraph>().ToList();
        // Document paragraphs and model paragraphs are paired by index, up to the shorter of the
        // two lists.
        for (int i = 0; i < blocks.Count && i < text.Paragraphs.Count; i++)
        {
            var para = text.Paragraphs[i];
            // Line height follows the paragraph's largest run, with 18 used when the paragraph has
            // no runs.
            double fontSize = para.Runs.Count == 0 ? 18 : para.Runs.Max(r => r.FontSize);
            double wanted = _textEditNaturalLines ? double.NaN : para.LineHeightPx(fontSize, scale);
            double current = blocks[i].LineHeight;
            // A paragraph is updated only when its NaN-ness differs or its value differs by more
            // than 1e-6, which avoids rewriting unchanged blocks.
            if (double.IsNaN(wanted) ? !double.IsNaN(current) : double.IsNaN(current) || Math.Abs(current - wanted) > 1e-6)
                RichTextFlow.SetLineStacking(blocks[i], wanted);
        }
    }

    public Ruler HorizontalRuler => _hRuler;

    private void InstallTextRuler()
    {
        // Puts the tab selector in the ruler corner. Selection changes refresh the markers, and
        // ruler edits are applied back to the paragraphs.
        _corner.Child = _hRuler.CreateTabSelector();
        TextSelectionChanged += (_, _) => UpdateTextRuler();
        _hRuler.TextMarkersChanged += (_, change) => ApplyRulerChange(change);
    }

    public RulerTextMarkers? TextRulerMarkers()
    {
        // Returns null, meaning no text markers, unless a plain (non-cell) text object is being
        // edited unrotated, horizontally and left-to-right.
        if (_textEditor is not { } editor || _textEditObject is not { } obj || _cellEdit.HasValue
            || _textEditOriginal is not { } original || !_nodeMap.TryGetValue(obj, out var node)) return null;
        if (Math.Abs(node.Rotation % 360) > 0.01 || original.Direction != TextDirection.Horizontal
            || editor.Document.FlowDirection == FlowDirection.RightToLeft) return null;

        var rect = node.Rect;
        // For radio buttons and checkboxes, the ruler spans only the label area.
        if (obj is RadioButtonObject or CheckboxObject)
        {
            var label = SlideRenderer.ChoiceLabelRect(obj, rect.Width, rect.Height, node.Props.FontScale);
            rect = new Rect(rect.X + label.X, rect.Y, label.Width, rect.Height);
        }
        var left = rect.X + original.Padding.Left;
        var width = Math.Max(0, rect.Width - original.Padding.Left - original.Padding.Right);
        // With several columns, the ruler covers one column: a width of 300 with 2 columns and
        // spacing 20 gives (300 - 20) / 2 = 140.
        if (original.EffectiveColumns > 1)
            width = Math.Max(0, (width - (original.EffectiveColumns - 1) * original.EffectiveColumnSpacing) / original.EffectiveColumns);

        var paragraph = editor.Selection.Start.Paragraph;
        // The paragraph's Tag carries its model; when there is none, a default paragraph is used.
        var para = paragraph?.Tag as TextParagraph ?? new TextParagraph();
        int levelIndent = para.ListLevel * ParkMinimumVisuals;
        IReadOnlyList<TabStop>? ordered = para.TabStops?.OrderBy(t => t.Position).ToList();
        var tabs = ordered ?? Array.Empty<TabStop>();

        if (para.List != ListStyle.None)
        {
            // A uniform font size across the paragraph comes back as a double; mixed sizes fall
            // back to the paragraph's own FontSize. Without a paragraph, 18 scaled by the node's
            // font scale is used.
            double fontSize = paragraph != null
                ? new TextRange(paragraph.ContentStart, paragraph.ContentEnd).GetPropertyValue(TextElement.FontSizeProperty) is double size ? size : paragraph.FontSize
                : 18 * node.Props.FontScale;
            var body = levelIndent + para.IndentLeft;
            return new RulerTextMarkers(left, left + width, body, body, Math.Max(18, fontSize * 1.3), tabs, true);
        }
        var firstLine = para.FirstLineIndent;
        return new RulerTextMarkers(left, left + width,
            levelIndent + para.IndentLeft + Math.Max(0, firstLine),
            levelIndent + para.IndentLeft + Math.Max(0, -firstLine), 0, tabs, false);
    }

    private void UpdateTextRuler() => _hRuler.SetTextMarkers(TextRulerMarkers());

    private void ApplyRulerChange(RulerTextChange change)
    {
        if (_textEditor == null) return;
        var markers = change.Markers;
        if (change.Part == RulerTextPart.Tab)
        {
            // Tabs are sorted by position, and an empty set is stored as null. Each paragraph gets
            // its own copy of the list.
            var stops = markers.Tabs.OrderBy(t => t.Position).ToList();
            ApplyParagraphFormat(p =>
            {
                p.TabStops = stops.Count == 0 ? null : stops.ToList();
                return p;
            });
        }
        else
        {
            ApplyParagraphFormat(p =>
            {
                int levelIndent = p.ListLevel * ParkMinimumVisuals;
                if (p.List != ListStyle.None)
                {
                    // For lists only the body marker matters, and it is stored relative to the
                    // list level, floored at zero.
                    p.IndentLeft = Math.Max(0, markers.Body - levelIndent);
                }
                else
                {
                    p.IndentLeft = Math.Max(0, Math.Min(markers.FirstLine, markers.Body) - levelIndent);
                    p.FirstLineIndent = markers.FirstLine - markers.Body;
                }
                return p;
            });
        }
        // Markers are rebuilt only when the drag ends, not on every intermediate change.
        if (change.Final) UpdateTextRuler();
    }

    public string PreviewBackground
    {
        get => (string)GetValue(PreviewBackgroundProperty);
        set => SetValue(PreviewBackgroundProperty, value);
    }

    public Theme? PreviewTheme
    {
        get => (Theme?)GetValue(PreviewThemeProperty);
        set => SetValue(PreviewThemeProperty, value);
    }

    public int ThemeRevision
    {
        get => (int)GetValue(ThemeRevisionProperty);
        set => SetValue(ThemeRevisionProperty, value);
    }

    public Theme EffectiveTheme
        => PreviewTheme ?? (_themeCache ??= Project is { } project ? ThemeView.ForSlide(project, Slide, null, default) : new Theme());

    private void ThemeChanged()
    {
        _themeCache = null;
        Refresh();
    }

    private void RebuildDecorations(Project project, Slide slide)
        => _decorations = SlideRenderer.DecorationVisuals(slide, CreateRenderContext(project));

    public TransitionPreviewRun? TransitionPreview => _transitionRun;

    public bool PreviewTransition(Slide? previous)
    {
        StopTransitionPreview();
        if (Slide is not { } slide || Project is not { } project) return false;
        if (_updateQueued) FlushUpdate();
        var width = _page.Width;
        var height = _page.Height;
        // Returns false without starting a preview when the page size is unknown or smaller than 2
        // in either dimension.
        if (double.IsNaN(width) || double.IsNaN(height) || width < 2 || height < 2) return false;
        var dpiScale = VisualTreeHelper.GetDpi(this).DpiScaleX;
        // Frames are rendered at the page size in device pixels, clamped to 64–1920; for example,
        // 800 wide at 1.5 DPI scale gives 1200.
        int pixelWidth = (int)Math.Clamp(Math.Round(width * dpiScale), 64d, 1920d);
        var incoming = SlideImageExporter.Render(slide, project, AssetPathResolver, Breakpoint, 1, pixelWidth, true);
        var outgoing = previous == null ? null : SlideImageExporter.Render(previous, project, AssetPathResolver, Breakpoint, 1, pixelWidth, true);
        // The completion callback clears the run so TransitionPreview reports null once it ends.
        _transitionRun = TransitionPreviewRun.Start(_surface, _origin, outgoing, incoming, width, height, slide.Transition, true,
            () => _transitionRun = null);
        return true;
    }

    public void StopTransitionPreview() => _transitionRun?.Stop();

    public bool ZoomAreaMode
    {
        get => (bool)GetValue(ZoomAreaModeProperty);
        set => SetValue(ZoomAreaModeProperty, value);
    }

    private void OnZoomAreaModeChanged()
    {
        // Switching the mode either way discards any drag in progress and its preview rectangle.
        _zoomAreaStart = null;
        _zoomAreaRect = Rect.Empty;
        _surface.Cursor = ZoomAreaMode ? Cursors.Cross : null;
        if (ZoomAreaMode) Focus();
        _overlay.InvalidateVisual();
    }

    public static double ZoomForArea(Size slideArea, Size viewport)
    {
        if (slideArea.Width <= 0 || slideArea.Height <= 0 || viewport.Width <= 0 || viewport.Height <= 0) return 1;
        // Picks the largest factor that fits both dimensions, clamped to 0.1–8. A 400×300 area in
        // an 800×900 viewport gives min(2, 3) = 2; degenerate sizes give 1.
        return Math.Clamp(Math.Min(viewport.Width / slideArea.Width, viewport.Height / slideArea.Height), 0.1, 8);
    }

    public void ZoomToArea(Rect slideArea)
    {
        if (slideArea.IsEmpty || slideArea.Width <= 0 || slideArea.Height <= 0) return;
        // Falls back to the actual size while the viewport is not yet measured, and keeps an
        // 8-unit margin.
        var viewWidth = _scroll.ViewportWidth > 0 ? _scroll.ViewportWidth : _scroll.ActualWidth;
        var viewHeight = _scroll.ViewportHeight > 0 ? _scroll.ViewportHeight : _scroll.ActualHeight;
        IsZoomToFit = false;
        Zoom = ZoomForArea(slideArea.Size, new Size(Math.Max(1, viewWidth - 8), Math.Max(1, viewHeight - 8)));
        // Layout runs before and after the surface update so the scroll extent reflects the new
        // zoom before centring.
        _scroll.UpdateLayout();
        UpdateSurface();
        _scroll.UpdateLayout();
        CenterOn(new Point(slideArea.X + slideArea.Width / 2, slideArea.Y + slideArea.Height / 2));
    }

    private void CenterOn(Point slidePoint)
    {
        var surfacePoint = ToSurface(slidePoint);
        // Offsets are floored at zero, so points near the top-left edge cannot be centred.
        _scroll.ScrollToHorizontalOffset(Math.Max(0, surfacePoint.X - _scroll.ViewportWidth / 2));
        _scroll.ScrollToVerticalOffset(Math.Max(0, surfacePoint.Y - _scroll.ViewportHeight / 2));
        _scroll.UpdateLayout();
        UpdateRulers();
    }

    public Rect ZoomAreaPreview => _zoomAreaRect;

    private bool TryZoomAreaMouseDown(Point screen, MouseButtonEventArgs e)
    {
        if (!ZoomAreaMode || e.ChangedButton != MouseButton.Left) return false;
        _zoomAreaStart = screen;
        _zoomAreaRect = Rect.Empty;
        _surface.CaptureMouse();
        e.Handled = true;
        return true;
    }

    private bool ZoomAreaMouseMove(Point screen)
    {
        if (_zoomAreaStart is not { } start) return false;
        // The preview rectangle is kept in slide coordinates, spanning from the start point to the
        // pointer.
        _zoomAreaRect = new Rect(ToSlide(start), ToSlide(screen));
        _overlay.InvalidateVisual();
        return true;
    }

    private bool ZoomAreaMouseUp(Point screen)
    {
        if (_zoomAreaStart is not { } start) return false;
        _surface.ReleaseMouseCapture();
        FinishZoomArea(start, screen);
        return true;
    }

    public void FinishZoomArea(Point startSurface, Point endSurface)
    {
        var start = ToSlide(startSurface);
        var end = ToSlide(endSurface);
        // A drag counts only when it moves at least 6 surface units on both axes; anything smaller
        // is treated as a click that zooms 2× at the release point, converted to viewport
        // coordinates by subtracting the scroll offsets.
        bool dragged = Math.Abs(endSurface.X - startSurface.X) >= 6 && Math.Abs(endSurface.Y - startSurface.Y) >= 6;
        ZoomAreaMode = false;
        if (dragged)
        {
            ZoomToArea(new Rect(start, end));
            return;
        }
        var viewportPoint = new Point(endSurface.X - _scroll.HorizontalOffset, endSurface.Y - _scroll.VerticalOffset);
        ZoomBy(2, viewportPoint);
    }

    private bool ZoomAreaKeyDown(Key key)
    {
        if (!ZoomAreaMode || key != Key.Escape) return false;
        // Escape during a drag also releases the mouse capture that mouse down took.
        if (_zoomAreaStart.HasValue) _surface.ReleaseMouseCapture();
        ZoomAreaMode = false;
        return true;
    }

    private void DrawZoomArea(DrawingContext dc, Brush accent)
    {
        // Draws nothing unless a drag is in progress and has produced a non-empty rectangle.
        if (!_zoomAreaStart.HasValue || _zoomAreaRect.IsEmpty) return;
        var pen = new Pen(accent, 1.5) { DashStyle = DashStyles.Dash };
        dc.DrawRectangle(s_marqueeFill, pen, ToSurface(_zoomAreaRect));
    }

    public bool IsZoomPreviewing => _zoomPreview != null;

    public (double, double, double)? ZoomPreviewCamera { get; private set; }
}
