using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Layout;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The editing surface. Turns mouse input into gestures: move, corner-resize, rotate, click-to-select, double-click
/// editing, Shift/Ctrl multi-select, and a rubber-band marquee over empty canvas.
/// </summary>
public partial class SlideCanvas : System.Windows.Controls.Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    public System.IDisposable HoldTextEdit() { _textEditHolds++; return new TextEditHold(this); }

    /// <summary>
    /// Outlines a selected hotspot question's regions: unselected ones dotted, the selected one (or the one being dragged)
    /// with a 2px highlight, plus the area currently being drawn. Clipped to the question's bounds.
    /// </summary>
    private void DrawHotspotQuestionOverlay(DrawingContext dc, Brush accent)
    {
        QuizQuestionObject? quiz = Selection is { Count: 1 } ? Selection.Primary as QuizQuestionObject : null;
        QuestionSpec? spec = quiz is { QuestionType: QuestionType.Hotspot } ? quiz.Spec : null;
        // Only a lone selected hotspot-click question placed at the root and unrotated gets the
        // overlay; the area rects are axis-aligned, so a rotated question would misplace them.
        if (spec == null || !_nodeMap.TryGetValue(quiz!, out var node) || node.Placement != PlacementKind.Root || quiz!.Rotation != 0)
            return;
        // Everything below is clipped to the question's on-screen bounds; every path out of this
        // method after this point must Pop the clip, including the early return for a short trace.
        dc.PushClip(new RectangleGeometry(new Rect(ToSurface(node.Rect.TopLeft), ToSurface(node.Rect.BottomRight))));
        var dot = new Pen(accent, 1) { DashStyle = DashStyles.Dot };
        var sel = new Pen(accent, 1.25);
        for (int i = 0; i < spec.Regions.Count; i++)
        {
            var rr = HotspotAreaRect(quiz!, i);
            if (rr == null) continue;
            Rect r = rr.Value;
            var sr = new Rect(ToSurface(r.TopLeft), ToSurface(r.BottomRight));
            // A region counts as selected either through the selection's sub-item or because it is
            // the one being dragged, so the highlight follows the drag before the selection is
            // updated.
            bool selected = Selection.SubItem == spec.Regions[i] || (_hotspotAreaDrag is { } d && d.Index == i);
            dc.DrawRectangle(null, selected ? new Pen(accent, 2) : dot, sr);
            if (selected)
            {
                var outline = NortaRo.Wpf.Rendering.HotspotVisual.OutlineOf(spec.Regions[i], sr);
                if (outline != null) dc.DrawGeometry(null, new Pen(accent, 1.5), outline);
            }
            // Every region gets a 7x7 white square centred on its bottom-right corner, whether
            // selected or not.
            dc.DrawRectangle(System.Windows.Media.Brushes.White, sel, new Rect(sr.Right - 3.5, sr.Bottom - 3.5, 7, 7));
        }
        // Index -1 marks a new area being drawn on the picture; its start point and current point
        // are stored as fractions of the picture rect, so they stay valid if the picture moves or
        // scales.
        if (_hotspotAreaDrag is { Index: -1 } pic && HotspotPictureRect(quiz!) is { } pr)
        {
            // Maps a fraction back to surface space: with a picture at X=100 and Width=200, a
            // fraction of 0.25 gives slide X=150.
            Point FromFraction((double X, double Y) f) => ToSurface(new Point(pr.X + f.X * pr.Width, pr.Y + f.Y * pr.Height));
            Rect area = new(FromFraction(pic.StartFraction), FromFraction(pic.At));
            var p = new Pen(accent, 1.5) { DashStyle = DashStyles.Dash };
            if (pic.Trace is { } trace)
            {
                // A trace needs at least two points to form a segment; the clip is popped here
                // because this return skips the Pop at the end.
                if (trace.Count < 2) { dc.Pop(); return; }
                // The stroke drawn so far, shown as a closed outline.
                var rib = new StreamGeometry();
                using (var c = rib.Open())
                {
                    c.BeginFigure(FromFraction(trace[0]), isFilled: false, isClosed: true);
                    for (int i = 1; i < trace.Count; i++) c.LineTo(FromFraction(trace[i]), isStroked: true, isSmoothJoin: false);
                }
                dc.DrawGeometry(null, p, rib);
            }
            else if ((Mods & ModifierKeys.Shift) != 0) dc.DrawEllipse(null, p, new Point(area.X + area.Width / 2, area.Y + area.Height / 2), area.Width / 2, area.Height / 2);
            else dc.DrawRectangle(null, p, area);
        }
        dc.Pop();
    }

    public event System.EventHandler? HyperlinkRequested;
    public HyperlinkSelection? HyperlinkSelection
    {
        get
        {
            if (_textEditor == null) return null;
            var selection = _textEditor.Selection;
            // The link is looked up at both ends, so a selection that starts or ends inside a link
            // still finds it.
            var link = LinkAt(selection.Start) ?? LinkAt(selection.End);
            if (link != null)
                return new HyperlinkSelection(selection.IsEmpty
                    ? new TextRange(link.ContentStart, link.ContentEnd).Text : selection.Text,
                    link.Tag as NortaRo.Core.Text.HyperlinkSpec);
            return new HyperlinkSelection(selection.Text, null);
        }
    }

    /// <summary>Applies a hyperlink to the editor's selection: a null spec removes the links it touches, an existing link
    /// under an empty selection is updated in place, an empty selection inserts a new linked run, and a range is relinked
    /// paragraph by paragraph.</summary>
    public void ApplyHyperlink(NortaRo.Core.Text.HyperlinkSpec? spec, string? displayText)
    {
        if (_textEditor == null) return;
        var selection = _textEditor.Selection;
        var link = LinkAt(selection.Start) ?? LinkAt(selection.End);
        if (spec == null)
        {
            // Removal covers links inside the selection plus the one under the caret; Distinct
            // stops a link found both ways from being unwrapped twice.
            IEnumerable<Hyperlink> touching = link != null ? new[] { link } : System.Array.Empty<Hyperlink>();
            // Materialised with ToList because unwrapping changes the document being enumerated.
            foreach (var l in LinksIn(selection).Concat(touching).Distinct().ToList())
                NortaRo.Wpf.Editing.RichTextFlow.Unwrap(l);
        }
        else if (link != null && selection.IsEmpty)
        {
            link.Tag = spec;
            link.ToolTip = spec.Tooltip;
            // The text is rewritten only when it differs, so an unchanged label keeps its runs and
            // formatting.
            if (!string.IsNullOrEmpty(displayText) && new TextRange(link.ContentStart, link.ContentEnd).Text != displayText)
                new TextRange(link.ContentStart, link.ContentEnd).Text = displayText;
        }
        else if (selection.IsEmpty)
        {
            // With no display text the link target itself becomes the visible text.
            var run = new Run(string.IsNullOrEmpty(displayText) ? spec.Link : displayText);
            CopyFormat(run, selection.Start);
            // The Hyperlink constructor inserts itself at the caret position, so the new object
            // does not need to be kept.
            new Hyperlink(run, selection.Start) { Tag = spec, ToolTip = spec.Tooltip, TextDecorations = TextDecorations.Underline, Cursor = Cursors.IBeam };
        }
        else
        {
            // Existing links in the range are unwrapped first, so the new links never nest inside
            // old ones.
            foreach (var l in LinksIn(selection).ToList())
                NortaRo.Wpf.Editing.RichTextFlow.Unwrap(l);
            // Links are made per paragraph because a Hyperlink is an inline and cannot span
            // paragraph boundaries.
            foreach (var part in ParagraphParts(selection).ToList())
                new Hyperlink(part.Start, part.End) { Tag = spec, ToolTip = spec.Tooltip, TextDecorations = TextDecorations.Underline, Cursor = Cursors.IBeam };
        }
        // Focus returns to the editor and listeners are told, so toolbar state follows the new
        // link state.
        _textEditor.Focus();
        RaiseTextSelectionChanged();
    }
    private void RaiseTextSelectionChanged() => TextSelectionChanged?.Invoke(this, EventArgs.Empty);
    private void RequestHyperlink() => HyperlinkRequested?.Invoke(this, EventArgs.Empty);
    /// <summary>
    /// Matches Ctrl+Shift+K exactly; Alt held as well does not match.
    /// </summary>
    private bool IsHyperlinkKey(KeyEventArgs e) => e.Key == Key.K && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt)) == (ModifierKeys.Control | ModifierKeys.Shift);
    /// <summary>The editor context menu supplied by the owning host; when it yields null the built-in menu is used.</summary>
    public Func<ContextMenu?>? TextEditorMenuProvider { get; set; }
    private ContextMenu? EditorMenu() => TextEditorMenuProvider?.Invoke() ?? CreateEditorMenu();
    /// <summary>The context menu of the open text editor, or null when no edit is open.</summary>
    public ContextMenu? TextEditorContextMenu => _textEditor?.ContextMenu;
    /// <summary>The editor's right-click menu: the clipboard commands plus the hyperlink actions.</summary>
    private ContextMenu CreateEditorMenu()
    {
        var menu = new ContextMenu();
        menu.Items.Add(new MenuItem { Header = "Cut", Command = ApplicationCommands.Cut });
        menu.Items.Add(new MenuItem { Header = "Copy", Command = ApplicationCommands.Copy });
        menu.Items.Add(new MenuItem { Header = "Paste", Command = ApplicationCommands.Paste });
        menu.Items.Add(new Separator());
        var add = new MenuItem { Header = "Hyperlink...", InputGestureText = "Ctrl+Shift+K" };
        add.Click += (_, _) => RequestHyperlink();
        var unlink = new MenuItem { Header = "Remove Hyperlink" };
        unlink.Click += (_, _) => ApplyHyperlink(null, null);
        menu.Items.Add(add); menu.Items.Add(unlink);
        // Enablement is recomputed each time the menu opens, because the selection can change
        // between openings.
        menu.Opened += (_, _) => unlink.IsEnabled = HyperlinkSelection?.Existing != null;
        return menu;
    }
    /// <summary>The hyperlink ancestor of a text position, or null.</summary>
    private static Hyperlink? LinkAt(TextPointer? p)
    {
        // Walks the logical parents up through content elements; the walk stops at the first
        // parent that is not a FrameworkContentElement.
        for (var d = p?.Parent; d != null; d = (d as FrameworkContentElement)?.Parent)
            if (d is Hyperlink sought) return sought;
        return null;
    }
    /// <summary>Every hyperlink intersecting a range.</summary>
    private IEnumerable<Hyperlink> LinksIn(TextRange range)
    {
        if (_textEditor == null) yield break;
        foreach (var para in _textEditor.Document.Blocks.OfType<Paragraph>())
            foreach (var link in Descendants(para.Inlines).OfType<Hyperlink>())
                if (link.ContentStart.CompareTo(range.End) < 0 && link.ContentEnd.CompareTo(range.Start) > 0) yield return link;
    }
    // All inlines of a collection, descending into spans.
    private static IEnumerable<Inline> Descendants(InlineCollection inlines)
    {
        foreach (var i in inlines)
        {
            yield return i;
            if (i is Span s) foreach (var d in Descendants(s.Inlines)) yield return d;
        }
    }
    // The range split into one non-empty TextRange per paragraph it covers.
    private IEnumerable<TextRange> ParagraphParts(TextRange range)
    {
        if (_textEditor == null) yield break;
        // The block list is copied because callers insert hyperlinks while enumerating.
        foreach (var para in _textEditor.Document.Blocks.OfType<Paragraph>().ToList())
        {
            var s = para.ContentStart.CompareTo(range.Start) > 0 ? para.ContentStart : range.Start;
            var e = para.ContentEnd.CompareTo(range.End) < 0 ? para.ContentEnd : range.End;
            // Empty slices are skipped, and the Paragraph check drops a clamped start that lands
            // in a different paragraph.
            if (s.CompareTo(e) < 0 && ReferenceEquals(s.Paragraph, para)) yield return new TextRange(s, e);
        }
    }
    // Copies the character formatting (font only) of the element at a position onto a new run.
    private static void CopyFormat(Run target, TextPointer from)
    {
        // When the position's parent is not a text element, the run keeps its default formatting.
        if (from.Parent is not TextElement source) return;
        target.FontFamily = source.FontFamily;
        target.FontSize = source.FontSize;
        target.FontWeight = source.FontWeight;
        target.FontStyle = source.FontStyle;
    }
    /// <summary>The active layout drag's spacing guides, for the surface to render.</summary>
    public IReadOnlyList<SpacingGuide>? SpacingGuides => _spacings;

    /// <summary>Test seam: when set, replaces the live pointer position.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public System.Windows.Point? SimulatedPointer { get; set; }

    /// <summary>Test seam: when set, replaces the live keyboard modifiers.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public System.Windows.Input.ModifierKeys? SimulatedModifiers { get; set; }

    /// <summary>Test seam: when set, replaces the live left-button state.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public bool? SimulatedLeftButtonPressed { get; set; }
    private ModifierKeys Mods => SimulatedModifiers ?? Keyboard.Modifiers;
    /// <summary>Supplied by the host: duplicates the given objects in place, used by a Ctrl-drag.</summary>
    public Func<IReadOnlyList<SlideObject>, IReadOnlyList<SlideObject>>? DuplicateInPlace { get; set; }
    [ System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never) ]
    public UIElement? SurfaceElement => _surface;

    private Point PointerOnSurface(MouseEventArgs e) => SimulatedPointer ?? e.GetPosition(_surface);

    private void OnSurfaceMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Taking focus first lets keyboard shortcuts reach the canvas after the click.
        Focus();
        // A live text edit is committed before anything else, even without a slide.
        if (_textEditObject != null) CommitTextEdit();
        // Pending changes are flushed before hit testing, so the click is tested against current
        // layout.
        FlushIfPending();
        if (Slide == null || Selection == null) return;
        Point sp = PointerOnSurface(e);
        Point spt = ToSlide(sp);
        var mods = Mods;
        bool additive = (mods & (ModifierKeys.Shift | ModifierKeys.Control)) != 0;
        // The handlers run in priority order and the first one that consumes the press wins, so
        // moving a handler changes which tool takes precedence.
        if (TryZoomAreaMouseDown(sp, e)) return;
        if (TryTablePenMouseDown(spt, e)) return;
        if (TryPenMouseDown(spt, e)) return;
        if (TryBackgroundRemovalMouseDown(sp, e)) return;
        // Most handlers only take single clicks, so a double-click reaches the object editors
        // further down.
        if (e.ClickCount == 1 && TryPictureColorPickMouseDown(sp, e)) return;
        if (TryHotspotMouseDown(sp, spt, e)) return;
        if (TryFreeformMouseDown(sp, spt, e)) return;
        if (TryShapeDrawMouseDown(spt, e)) return;
        if (e.ClickCount == 1 && TryEditPointsMouseDown(sp, e)) return;
        if (e.ClickCount == 1 && TryHotspotPointMouseDown(sp, spt, e)) return;
        if (e.ClickCount == 1 && TryDragDropPartMouseDown(sp, spt, e)) return;
        if (e.ClickCount == 1 && TryCropMouseDown(sp, spt, e)) return;
        if (e.ClickCount == 1 && TryTableMouseDown(sp, spt, e)) return;
        if (e.ClickCount == 1 && TryStructureMouseDown(sp, spt, e)) return;
        if (e.ClickCount == 1 && TryMotionMouseDown(sp, spt, e)) return;
        if (e.ClickCount == 1 && TryShapeEditMouseDown(sp, spt, e)) return;
        // Shift or Ctrl clicks bypass the 3D handlers so multi-select still works over 3D objects.
        if (e.ClickCount == 1 && !additive && TryModel3DHotspotMouseDown(sp, e)) return;
        if (e.ClickCount == 1 && !additive && TryModel3DMouseDown(sp, e)) return;
        if (TryGuideMouseDown(sp, spt, e)) return;
        if (e.ClickCount == 2)
        {
            var hit = HitTest(spt);
            if (hit != null)
            {
                // double-click: select then open the editor for that object kind
                Selection.Select(hit);
                if (hit is TableObject t) BeginCellEdit(t, spt, sp, true);
                else if (hit.SupportsText) BeginTextEdit(hit, sp, true);
                else if (hit is not QuizQuestionObject quizHit || !BeginChoiceEditAt(quizHit, spt) && !BeginDragDropCaptionEditAt(quizHit, spt))
                {
                    if (CanvasEditButtons.For(hit) is { OnDoubleClick: true } && EditObjectCommand.CanExecute(hit, this)) EditObjectCommand.Execute(hit, this);
                    else ObjectActivated?.Invoke(this, hit);
                }
            }
            // Double-click consumed here: it never falls through to rotate/resize/marquee.
            e.Handled = true;
            return;
        }
        // A plain single click may pick a choice, but it still falls through to gesture setup.
        if (e.ClickCount == 1 && !additive) TrySelectChoice(spt);
        var g = new Gesture { StartSlide = spt, StartScreen = sp };
        // Handles are ignored while modifiers are held, so Shift/Ctrl presses on a handle act as
        // selection clicks.
        var handle = additive ? HandleKind.None : HitHandle(sp);
        if (handle != HandleKind.None)
        {
            ConfigureHandleGesture(g, handle);
        }
        else
        {
            var hit = HitTest(spt);
            var (clickTarget, drillTarget) = GroupAwareTarget(hit);
            g.ClickTarget = clickTarget;
            g.DrillTarget = drillTarget;
            if (clickTarget == null)
            {
                g.Kind = GestureKind.Marquee;
                g.Additive = additive;
                // An additive marquee starts from the existing selection; a plain one starts empty
                // and clears the selection.
                g.MarqueeBase = additive ? Selection.Items.ToList() : new List<SlideObject>();
                if (!additive) Selection.Clear();
            }
            else if ((mods & ModifierKeys.Control) != 0 && DuplicateInPlace != null)
            {
                // Ctrl+drag: move a duplicate of the selection.
                g.CopyDrag = true;
                // Remembers whether the target was already selected, so the release can tell a
                // plain click from a drag.
                g.ClickWasSelected = Selection.Contains(clickTarget);
                if (!g.ClickWasSelected) Selection.Add(clickTarget);
                g.Kind = GestureKind.Pending;
            }
            else if (additive)
            {
                Selection.Toggle(clickTarget);
                g.Kind = GestureKind.Pending;
                g.ClickTarget = null;           // already applied — a motionless release must not toggle again
            }
            else
            {
                g.ClickWasSelected = Selection.Contains(clickTarget);
                // An already selected target is kept as is, so dragging one member moves the whole
                // selection.
                if (!g.ClickWasSelected) Selection.Select(clickTarget);
                g.Kind = GestureKind.Pending;
            }
        }
        _gesture = g;
        UpdateEditButton();
        // Capture keeps move and up events arriving while the pointer leaves the surface.
        _surface.CaptureMouse();
        e.Handled = true;
    }

    private void ConfigureHandleGesture(Gesture g, HandleKind handle)
    {
        // Root-placed nodes are excluded from handle gestures.
        var nodes = SelectedNodes().Where(n => n.Placement != PlacementKind.Root).ToList();
        g.Kind = handle == HandleKind.Rotate ? GestureKind.Rotate : GestureKind.Resize;
        g.Handle = handle;
        g.Items = nodes.Select(n => new GestureItem { Node = n, Rect0 = n.Rect, Rotation0 = n.Rotation }).ToList();
        // A single node keeps its own rect and rotation; several nodes share the union of their
        // rotated bounds with rotation 0, e.g. two 10x10 boxes at x=0 and x=20 give a 30-wide
        // group.
        g.Group0 = nodes.Count == 1 ? nodes[0].Rect : TransformMath.Union(nodes.Select(n => TransformMath.RotatedBounds(n.Rect, n.Rotation)));
        g.Rotation0 = nodes.Count == 1 ? nodes[0].Rotation : 0;
        g.Center0 = TransformMath.Center(g.Group0);
        Undo?.SealMerge();                 // each direct manipulation is its own undo step
    }

    /// <summary>The position of the selection's handle of the given kind, in surface coordinates, or null.</summary>
    public Point? HandleSurfacePoint(HandleKind kind)
    {
        var hs = CurrentHandles();
        if (hs == null) return null;
        // Returns the first matching handle, or null when none of that kind is shown.
        return hs.Value.Item1.Where(h => h.Item1 == kind).Select(h => (Point?)h.Item2).FirstOrDefault();
    }

    /// <summary>Starts a handle drag (no mouse capture) on an existing handle via the same gesture machinery the mouse
    /// path uses, and seals the undo step.</summary>
    public bool BeginHandleDrag(Point screen)
    {
        var kind = HitHandle(screen);
        if (kind == HandleKind.None) return false;
        var g = new Gesture { StartSlide = ToSlide(screen), StartScreen = screen };
        ConfigureHandleGesture(g, kind);
        _gesture = g;
        UpdateEditButton();
        return true;
    }
    /// <summary>Continues the handle drag to the given surface point.</summary>
    public void HandleDragTo(Point screen)
    {
        var g = _gesture;
        if (g == null) return;
        // Only resize and rotate gestures respond; any other gesture kind ignores the call.
        if (g.Kind == GestureKind.Resize) DoResize(g, ToSlide(screen));
        else if (g.Kind == GestureKind.Rotate) DoRotate(g, ToSlide(screen));
    }
    /// <summary>Ends the handle drag.</summary>
    public void EndHandleDrag() => EndGesture(false);
}
