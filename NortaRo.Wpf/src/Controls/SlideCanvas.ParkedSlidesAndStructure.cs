namespace NortaRo.Wpf.Controls;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    private List<PropertyWrite> ConnectorWritesFor(
        IReadOnlyList<(SlideObject Shape, Rect Rect, double Rotation)> moved)
    {
        // An empty move list or no slide gives an empty write list, so callers can apply the
        // result without checking.
        if (Slide is null || moved.Count == 0) return new();
        // proxies carry the already-moved geometry the connectors should target
        var proxies = new Dictionary<string, SlideObject>(StringComparer.Ordinal);
        foreach (var (shape, r, rot) in moved)
            proxies[shape.Id] = new ShapeObject { X = r.X, Y = r.Y, Width = r.Width, Height = r.Height,
                Rotation = rot, FlipH = shape.FlipH, FlipV = shape.FlipV };
        var all = Slide.AllObjects().ToList();
        var byId = all.ToDictionary(o => o.Id, o => o, StringComparer.Ordinal);
        // Lookups prefer the moved proxy over the live object, so connectors route to post-move
        // geometry even though the model still holds the old positions.
        return ShapeCommands.RerouteWrites(all, proxies.Keys.ToHashSet(StringComparer.Ordinal),
            id => proxies.TryGetValue(id, out var p) ? p : byId.GetValueOrDefault(id));
    }

    public IReadOnlyList<Slide> ParkedSlides => _parked.Select(static p => p.Slide!).ToList();

    // Test hook: (layer canvases on the content canvas, visible layers, elements in the visible layers).
    public (int Layers, int OverlayLayers, int OverlayElements) LayerCounts
    {
        get
        {
            // Counting without the flush could report the layers as they were before a pending
            // structure update.
            FlushIfPending(); // materialise any deferred structure-actions update before counting
            var layers = _content.Children.OfType<Canvas>().ToList();
            var shown = layers.Where(l => l.Visibility == Visibility.Visible).ToList();
            return (layers.Count, shown.Count, shown.Sum(l => l.Children.Count));
        }
    }
    public int VisualSetsBuilt { get; private set; } // cold builds only: the reuse test asserts this stays put

    // Point _set at a set and alias its dictionaries. Old references (captured gesture lists,
    // multi-snap callbacks) keep pointing at the old dictionaries, which only belong to parked sets
    // whose gestures are gone by the time one parks.
    private void UseSet(SlideVisuals set)
    {
        _set = set;
        if (!_content.Children.Contains(set.Layer)) _content.Children.Add(set.Layer);
        set.Layer.Visibility = Visibility.Visible;
        _elements = set.Elements;
        _reflections = set.Reflections;
        _elementSizes = set.ElementSizes;
        _scrollSeen = set.ScrollSeen;
        _dirty = set.Dirty;
        _unsubscribe = set.Unsubscribe;
        _decorations = set.Decorations;
    }

    // A set is parkable only while it holds something worth keeping and the displayed content is
    // what the model says: no apply / playback / preview pose stacked on it (those scenes are
    // presentations, not document state), and no text-edit gesture in flight.
    private bool CanParkCurrent() =>
        _subscribedSlide is not null &&
        _elements.Count >= ParkMinimumVisuals &&
        !IsTimelinePlayback && _playbackOriginals.Count == 0 && !IsPreviewing && _textEditObject is null;

    // Move the displayed set to the parked shelf and put a fresh one on the canvas.
    private void Park()
    {
        var set = _set;
        set.Slide = _subscribedSlide;
        set.Decorations = _decorations;
        // Removing any earlier parked copy of the same slide before inserting keeps at most one
        // parked set per slide, so TryRestore's FindIndex by reference always finds the newest
        // pixels.
        _parked.RemoveAll(p => ReferenceEquals(p.Slide, set.Slide)); // two copies of a slide's pixels never coexist
        _parked.Insert(0, set);
        // The shelf is most-recent-first because Park inserts at index 0, so trimming from the end
        // evicts the least recently viewed set and releases it before removal.
        while (_parked.Count > 3) // three parked sets is plenty: most lesson stepping alternates two
        {
            ReleaseSet(_parked[^1]);
            _parked.RemoveAt(_parked.Count - 1);
        }
        set.Layer.Visibility = Visibility.Collapsed;
        // Clearing the subscription fields hands ownership of the live subscriptions to the parked
        // set's Unsubscribe list; they now run only when ReleaseSet drops that set.
        _subscribedSlide = null; // so Unsubscribe() below does not double-count
        _subscribedProject = null;
        // UseSet aliases the canvas dictionaries to the fresh set, so later builds write into the
        // new set and never into the one just parked.
        UseSet(new SlideVisuals());
    }

    // Tear the displayed set down outright (close, or a slide that lost its subscription).
    private void DiscardCurrent()
    {
        Unsubscribe();
        ReleaseSet(_set);
    }

    private bool TryRestore(Slide slide, Project project)
    {
        var hit = _parked.FindIndex(p => ReferenceEquals(p.Slide, slide));
        if (hit < 0) return false;
        var set = _parked[hit];
        // The restored set leaves the shelf while displayed, so a slide never sits both on the
        // canvas and parked at once.
        _parked.RemoveAt(hit); // displayed again; it re-parks if the user moves away
        UseSet(set);
        // The subscription fields are set after UseSet so a later Park or DiscardCurrent sees this
        // slide as the owner of the restored set's subscriptions.
        _subscribedSlide = slide;
        _subscribedProject = project;
        return true;
    }

    // A parked slide whose model state may have diverged gets its visual state dropped.
    private void ParkedSlideChanged(SlideVisuals set)
    {
        if (_parked.Remove(set)) ReleaseSet(set);
    }

    /// <summary>App-level multi-slide undo (Ap I.6.1): a transaction touched these slides, so their
    /// parked visual states are stale and drop on the spot. Null means the set is unknown; every
    /// parked state drops. Safe to call when nothing is parked (the common, single-slide case).</summary>
    public void NoteModelChanged(IReadOnlySet<string>? touchedSlideIds)
    {
        if (_parked.Count == 0) return;
        if (touchedSlideIds is null) { DropParkedSlides(); return; }
        // Iterating a snapshot because ParkedSlideChanged removes entries from _parked during the
        // loop.
        foreach (var p in _parked.ToList())
            if (p.Slide is { } s && touchedSlideIds.Contains(s.Id))
                ParkedSlideChanged(p);
    }

    private void DropParkedSlides()
    {
        foreach (var p in _parked) ReleaseSet(p);
        _parked.Clear();
    }

    // Detach one set from the content canvas and drop its visual state.
    private void ReleaseSet(SlideVisuals set)
    {
        // Running every unsubscribe before clearing the collections detaches model handlers first,
        // so no late change event can write into a set being emptied.
        foreach (var u in set.Unsubscribe) u();
        set.Unsubscribe.Clear();
        // Removing the layer from the content canvas comes before clearing its children, so a
        // released set leaves no element in the visual tree.
        _content.Children.Remove(set.Layer);
        set.Layer.Children.Clear();
        set.Dirty.Clear();
        set.ElementSizes.Clear();
        set.Elements.Clear();
        set.Reflections.Clear();
        set.Decorations = Array.Empty<FrameworkElement>();
    }

    private void CountBuild() => VisualSetsBuilt++;

    /// <summary>The app's container options for catalogue additions; project-level, so the canvas
    /// has no opinion of its own.</summary>
    public Func<NortaRo.Core.Responsive.StructureOptions>? StructureOptionsProvider { get; set; }

    /// <summary>An empty zone's add ✛ was clicked; the app opens the append-only picker.</summary>
    public event EventHandler<AddContentEventArgs>? AddContentRequested;

    // ----- Structure-editing affordances (read-only test hooks + runner) -----

    // Buttons present on the current structure handle bar: (action name, enabled) plus the drag
    // grip marker ("Grip"). Empty when the selection isn't a columns/rows container.
    public IReadOnlyList<(string Action, bool Enabled)> StructureButtons =>
        _structButtons.Select(b => (b.Grip ? "Grip" : b.Action!.Value.ToString(), b.Enabled)).ToList();

    // Visible empty-zone + buttons, one per empty container that is currently visible.
    public IReadOnlyList<ContainerObject> EmptyDropZones => _addButtons.Select(a => a.Container).ToList();

    // Screen (view) rect of the + button for a given container, or null when its + is hidden.
    public Rect? AddButtonRect(ContainerObject c) =>
        _addButtons.Where(a => ReferenceEquals(a.Container, c)).Select(a => (Rect?)a.Bounds).FirstOrDefault();

    // Screen rect of a structure button by name ("Add", "Duplicate", "Remove", "Replace", "Grip").
    public Rect? StructureButtonRect(string name) =>
        _structButtons.Where(b => (b.Grip ? "Grip" : b.Action!.Value.ToString()) == name)
            .Select(b => (Rect?)b.Rect).FirstOrDefault();

    // Divider drag handle for a given slot boundary.
    public Rect? DividerRect(int index) =>
        _dividers.Where(d => d.Index == index).Select(d => (Rect?)d.Screen).FirstOrDefault();

    public IReadOnlyList<(ContainerObject Row, int Index)> StructureDividers =>
        _dividers.Select(d => (d.Row, d.Index)).ToList();

    /// <summary>Fire a structure action against the current selection: the same StructureEditing path
    /// the buttons and shortcuts take, one undo transaction; the new handle bar draws on the next
    /// overlay frame. Returns whether anything changed.</summary>
    public bool RunStructureAction(StructureAction action)
    {
        if (Slide is null || Undo is null || Selection is null) return false;
        HideBarTip(); // reliable dismissal after an action
        // materialise any deferred Geometry-action update first, so the structure run sees current
        // layout, then seal it apart (a geometry nudge then a structure action keeps its own undo)
        FlushIfPending();
        // The options provider is read at call time, so each action uses the project's current
        // container options; a null provider passes null.
        var r = StructureEditing.Run(Undo, Slide, Selection.Primary, action, StructureOptionsProvider?.Invoke());
        // A no-op action returns before SealMerge, so it leaves the merge state of the previous
        // edit untouched.
        if (!r.Done) return false;
        // Sealing after the run keeps a later geometry nudge from merging into this structure
        // step's undo entry.
        Undo.SealMerge();
        // A structure change rebuilds the scene here and now, so the new handle bar draws against
        // the updated layout.
        FlushUpdate();
        // The selection follows the action's result when one is given; otherwise nothing stays
        // selected, since the old primary may no longer exist.
        if (r.Select is { } sel) Selection.Select(sel);
        else Selection.Clear();
        _overlay.InvalidateVisual();
        return true;
    }

    // Structure chrome: rings and + buttons on empty zones, then the dividers and handle bar of a
    // single selected, non-root container.
    private void DrawStructureOverlay(DrawingContext dc, Brush accent)
    {
        // The hit lists are cleared before every early return, so hit tests never see buttons,
        // zones or dividers from a frame where they are no longer drawn.
        _structButtons.Clear();
        _addButtons.Clear();
        _dividers.Clear();
        // structure chrome only on structured slides
        if (Slide is null || Slide.Mode != SlideLayoutMode.Responsive) return;
        var dpi = VisualTreeHelper.GetDpi(_overlay);
        var pixelsPerDip = dpi.PixelsPerDip;
        DrawEmptyColumns(dc, accent, pixelsPerDip);
        if (_gesture?.Kind is GestureKind.FlowDrag)
            return; // hide chrome while kicking the handle away (document Ao 5.1, 5.8)
        if (Selection is not { Count: 1 } || Selection.Primary is not ContainerObject c) return;
        // The root container gets no dividers or handle bar; a container missing from the node map
        // is skipped.
        if (!_nodeMap.TryGetValue(c, out var node) || node.Placement == PlacementKind.Root) return;
        var ctx = StructureEditing.Find(Slide, c);
        if (!ctx.Any) return;
        // dividers of the container's row, then its handle bar
        DrawDividers(dc, accent, pixelsPerDip, ctx.Row);
        DrawHandleBar(dc, pixelsPerDip, c, node, ctx);
    }

    // Empty container zones: dashed border + muted label, "+" button. Only empty framed containers
    // that are origins or sit at the root get them, and only when large enough on screen.
    private void DrawEmptyColumns(DrawingContext dc, Brush accent, double dpi)
    {
        var pen = new Pen(s_containerBrush, 1) { DashStyle = new DashStyle(new double[] { 3, 3 }, 0) };
        pen.Freeze();
        foreach (var node in _nodes)
        {
            if (node.Object is not ContainerObject ec || ec.Children?.Count != 0 || node.Props.Mode != ContainerMode.Flow) continue;
            if (ec.Role != ContainerRole.None && node.Placement != PlacementKind.Root) continue;
            var r = node.Rect; // model space
            var scr = ToSurface(r);
            // Zones smaller than 60 by 44 surface units get no ring or button, so tiny empty
            // containers stay uncluttered.
            if (scr.Width < 60 || scr.Height < 44) continue;
            var full = new Rect(scr.Left + 6, scr.Top + 6, scr.Width - EditButtonGap, scr.Height - EditButtonGap);
            dc.DrawRoundedRectangle(s_marqueeFill, pen, full, 4, 4);
            // The label shrinks with width: over 170 shows the long text, over 90 the short one,
            // and narrower shows only the button.
            var label = full.Width > 170 ? "Drop or click + to add content" : full.Width > 90 ? "Drop or click +" : string.Empty;
            var mid = full.Top + full.Height / 2;
            // With a label the 22-unit button sits 24 above the middle so the text fits under it;
            // without one it is centred at 11 above.
            var bx = new Rect(full.Left + full.Width / 2 - 11, mid - (label.Length > 0 ? 24 : 11), 22, 22);
            dc.DrawEllipse(accent, null, new Point(bx.Left + 11, bx.Top + 11), 11, 11);
            var glyph = new Pen(Brushes.White, 2) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            dc.DrawLine(glyph, new Point(bx.Left + 6, bx.Top + 11), new Point(bx.Right - 6, bx.Top + 11));
            dc.DrawLine(glyph, new Point(bx.Left + 11, bx.Top + 6), new Point(bx.Left + 11, bx.Bottom - 6));
            if (label.Length > 0)
            {
                var lab = new FormattedText(label, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_labelFace, 11, s_containerLabel, dpi);
                dc.DrawText(lab, new Point(full.Left + (full.Width - lab.Width) / 2, bx.Bottom + 4));
            }
            _addButtons.Add((bx, ec));
        }
    }

    // Dividers between the slots of a horizontal row of 2-12 slots: a dotted hairline and a drag
    // tab per boundary. Rows whose slots have set spans or hold a single child get none. While a
    // divider of this row drags, a dark readout of the split ("40% / 60%") shows above the row.
    private void DrawDividers(DrawingContext dc, Brush accent, double dpi, ContainerObject row)
    {
        // Only rows whose layout direction is the default value get dividers; a row missing from
        // the node map gets none.
        if (row is null || !_nodeMap.TryGetValue(row, out var rn) || rn.Props.Direction != default) return;
        var cols = row.Children?.Count ?? 0;
        if (cols is < 2 or > 12) return;
        // Indexing the node map directly assumes every child of a mapped row has its own node.
        var cols1 = row.Children!.Select(ch => _nodeMap[ch]).ToList();
        if (cols1.Any(static n => n.Props.WidthMode != SizeMode.Fill)) return; // varying widths: locked
        if (cols1.Any(n => (n.Object as ContainerObject)?.Children?.Count == 1)) return; // single-slot
        var drag = new Pen(accent, 1) { DashStyle = DashStyles.Dot };
        for (var d = 0; d < cols1.Count - 1; d++)
        {
            var rect = cols1[d].Rect; var rect1 = cols1[d + 1].Rect;
            // With a left slot ending at 300 and the next starting at 316, the divider sits at x =
            // 308.
            var x = (rect.Right + rect1.X) / 2; // layout gap midline
            var top = Math.Min(rect.Y, rect1.Y); var bot = Math.Max(rect.Bottom, rect1.Bottom);
            var sc = ToSurface(new Rect(x, top, 0, bot - top));
            var mid = sc.Top + sc.Height / 2; // the drag tab sits at the vertical center
            var dragging = _divDrag is { } dd && ReferenceEquals(dd.Row, row) && dd.Index == d;
            dc.DrawLine(drag, new Point(sc.Left, sc.Top), new Point(sc.Left, sc.Bottom)); // hairline slot boundary
            var tab = new Rect(sc.Left - 4, mid - 16, 8, 32);
            dc.DrawRoundedRectangle(dragging ? accent : Brushes.White, new Pen(accent, 1.25), tab, 3, 3);
            var bar = new Pen(dragging ? Brushes.White : accent, 1);
            dc.DrawLine(bar, new Point(tab.Left + 3, tab.Top + 9), new Point(tab.Left + 3, tab.Bottom - 9));
            dc.DrawLine(bar, new Point(tab.Right - 3, tab.Top + 9), new Point(tab.Right - 3, tab.Bottom - 9));
            // The hit rect starts 5 left of the hairline and is DividerHit wide, so the drag
            // target can be wider than the 8-unit tab.
            _dividers.Add(new Divider(row, d, new Rect(sc.Left - 5, sc.Top, DividerHit, sc.Height)));
        }
        if (_divDrag is { } dd2 && ReferenceEquals(dd2.Row, row))
        {
            var tf = new FormattedText(StructureMath.Describe(dd2.Current.Select(v => (double)v).ToList()), System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, s_labelFace, 11.5, Brushes.White, dpi);
            var anchor = ToSurface(rn.Rect);
            // The readout is centred over the row and sits 30 above it, clamped to at least 2 from
            // the top so it never leaves the surface.
            var box = new Rect(anchor.Left + anchor.Width / 2 - tf.Width / 2 - 6, Math.Max(2, anchor.Top - 30), tf.Width + 12, tf.Height + 6);
            dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(235, 31, 41, 55)), null, box, 4, 4);
            dc.DrawText(tf, new Point(box.Left + 6, box.Top + 3));
        }
    }
}
