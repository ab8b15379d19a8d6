/*
 * Aligns and distributes selected objects in the responsive layout, and runs the timeline commands
 * for cue points, timing and visibility spans. Every method reads the shared Document: its
 * EditBreakpoint, ActiveLayer, Selection and Playhead. Each edit is built as model commands that
 * go through Document.Execute. The multi-command edits are wrapped in one composite, batch or
 * transaction, and most methods then call Undo.SealMerge and report the outcome through
 * StatusText.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Runtime;
using NortaRo.Layout;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels;

/// <summary>The root view-model: owns the open document and exposes the commands the whole UI uses.</summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>Aligns or distributes the objects for the edit breakpoint. In a flow
    /// container the main axis sets the container's justification and the cross axis
    /// each child's own alignment; elsewhere the children's positions are rewritten
    /// as percentages of the container's laid-out rect.</summary>
    private void AlignResponsive(Slide slide, IReadOnlyList<SlideObject> objects, string how)
    {
        // The caller must have an open document, since it is dereferenced without a check. Writes
        // from every container group are collected here and executed together at the end as one
        // batch.
        var doc = Document!;
        var breakpoint = doc.EditBreakpoint;
        var writes = new List<PropertyWrite>();
        var skipped = 0;
        // True for horizontal operations. It is compared below with the flow container's main axis
        // to decide whether the operation maps to the container's justification or to each child's
        // cross-axis alignment.
        var axisMatches = how is "Left" or "Center" or "Right" or "DistributeH";
        // Grouping by parent means each container is laid out once. Objects whose location or
        // parent cannot be found fall into the null group and are only counted as skipped.
        foreach (var group in objects.GroupBy(o => ObjectLocation.Find(slide, o)?.Parent))
        {
            var parent = group.Key;
            if (parent is null) { skipped += group.Count(); continue; }
            var resolved = PropertyCascade.Resolve(parent, breakpoint, null);
            if (resolved.Mode == ContainerMode.Flow)
            {
                var mainIsX = resolved.Direction == LayoutDirection.Row;
                // For example, "Center" in a Row container becomes Justify = Center on the
                // container and leaves the children alone, while "Middle" in the same container
                // sets AlignSelf = Center on each child.
                if (axisMatches == mainIsX)
                {
                    var justify = how switch
                    {
                        "Left" or "Top" => JustifyContent.Start,
                        "Center" or "Middle" => JustifyContent.Center,
                        "Right" or "Bottom" => JustifyContent.End,
                        _ => JustifyContent.SpaceBetween,
                    };
                    writes.Add(EditorCommands.Write(parent, nameof(ContainerObject.Justify), justify, breakpoint, null));
                    continue;
                }
                // Distribution along the cross axis has no flow equivalent, so those objects are
                // skipped.
                if (how.StartsWith("Distribute", StringComparison.Ordinal)) { skipped += group.Count(); continue; }
                // Only alignments reach here, so "Right" and "Bottom" both fall through to End.
                var cross = how switch
                {
                    "Left" or "Top" => AlignSelf.Start,
                    "Center" or "Middle" => AlignSelf.Center,
                    _ => AlignSelf.End,
                };
                foreach (var item in group)
                    writes.Add(EditorCommands.Write(item, nameof(SlideObject.AlignSelf), cross, breakpoint, doc.StateFor(item)));
                continue;
            }

            // Lay out the container's layer as the canvas does, taking the base
            // layer's height where the layer shares it, and place the children
            // within the container's rect.
            var layer = slide.AllLayers().FirstOrDefault(l => l.ResponsiveRoot is not null
                && l.ResponsiveRoot.SelfAndDescendants().Any(o => ReferenceEquals(o, parent)));
            if (layer?.ResponsiveRoot is not { } root) { skipped += group.Count(); continue; }
            var w = doc.Project.Responsive.PreviewWidth(breakpoint, doc.Project.SlideWidth);
            var measurer = new WpfContentMeasurer(doc.Project.Theme);
            // A base-layer height is computed only when LayerHeight.Applies for this layer and the
            // base layer has a responsive root; otherwise no height is matched.
            double? matchHeight = LayerHeight.Applies(slide, layer)
                ? slide.BaseLayer.ResponsiveRoot is { } baseRoot
                    ? LayoutEngine.ComputeLayout(baseRoot, w, new LayoutOptions { Breakpoint = breakpoint, Settings = doc.Project.Responsive, Measurer = measurer }).Height
                    : (double?)null
                : null;
            var result = LayoutEngine.ComputeLayout(root, w, new LayoutOptions
            {
                Breakpoint = breakpoint,
                Settings = doc.Project.Responsive,
                Measurer = measurer,
                MatchHeight = matchHeight,
            });
            var rect = result.Get(parent.Id);
            // A zero-size rect would divide by zero when positions are converted to percentages
            // further down.
            if (rect is null || rect.Value.Width <= 0 || rect.Value.Height <= 0) { skipped += group.Count(); continue; }
            var rr = rect.Value;
            // Children that received no box from the layout are dropped and left unaligned.
            var kids = group.Select(o => (o, box: result.Get(o.Id))).Where(t => t.box is not null).Select(t => (t.o, r: t.box!.Value)).ToList();
            if (kids.Count == 0)
                continue;
            double minL, minT, maxR, maxB;
            // A single child aligns against the container's own rect, while several children align
            // within their joint bounding box. For example, a lone child with "Right" lands flush
            // with the container's right edge.
            if (kids.Count == 1)
            {
                (minL, minT, maxR, maxB) = (rr.X, rr.Y, rr.X + rr.Width, rr.Y + rr.Height);
            }
            else
            {
                minL = kids.Min(t => t.r.X);
                minT = kids.Min(t => t.r.Y);
                maxR = kids.Max(t => t.r.X + t.r.Width);
                maxB = kids.Max(t => t.r.Y + t.r.Height);
            }
            var targets = new List<(SlideObject o, double x, double y)>();
            switch (how)
            {
                case "Left": targets.AddRange(kids.Select(k => (k.o, minL, k.r.Y))); break;
                // Example: minL 100, maxR 300 and a width of 50 give x = (100 + 300 - 50) / 2 =
                // 175.
                case "Center": targets.AddRange(kids.Select(k => (k.o, (minL + maxR - k.r.Width) / 2, k.r.Y))); break;
                case "Right": targets.AddRange(kids.Select(k => (k.o, maxR - k.r.Width, k.r.Y))); break;
                case "Top": targets.AddRange(kids.Select(k => (k.o, k.r.X, minT))); break;
                case "Middle": targets.AddRange(kids.Select(k => (k.o, k.r.X, (minT + maxB - k.r.Height) / 2))); break;
                case "Bottom": targets.AddRange(kids.Select(k => (k.o, k.r.X, maxB - k.r.Height))); break;
                case "DistributeH":
                    // Distribution needs at least three children; fewer are counted as skipped and
                    // receive no targets.
                    if (kids.Count < 3) { skipped += kids.Count; break; }
                    var ordered = kids.OrderBy(k => k.r.X).ToList();
                    // The free space left after all widths is divided evenly between neighbours.
                    // For example, minL 0, maxR 300 and three widths of 50 give a gap of 75 and x
                    // positions 0, 125 and 250.
                    var gapH = (maxR - minL - ordered.Sum(k => k.r.Width)) / (ordered.Count - 1);
                    var sx = minL;
                    foreach (var k in ordered) { targets.Add((k.o, sx, k.r.Y)); sx += k.r.Width + gapH; }
                    break;
                case "DistributeV":
                    if (kids.Count < 3) { skipped += kids.Count; break; }
                    var order = kids.OrderBy(k => k.r.Y).ToList();
                    var gapV = (maxB - minT - order.Sum(k => k.r.Height)) / (order.Count - 1);
                    var sy = minT;
                    foreach (var k in order) { targets.Add((k.o, k.r.X, sy)); sy += k.r.Height + gapV; }
                    break;
            }
            // Both X and Y are written for every target, including the coordinate the operation
            // did not change, and each is stored for the edit breakpoint and the item's state.
            foreach (var (child, x, y) in targets)
            {
                // Absolute positions become percentages of the container rect, rounded to three
                // decimals. For example, rr.X 100, width 400 and x 200 give 25.
                writes.Add(EditorCommands.Write(child, nameof(SlideObject.X), Math.Round((x - rr.X) / rr.Width * 100, 3), breakpoint, doc.StateFor(child)));
                writes.Add(EditorCommands.Write(child, nameof(SlideObject.Y), Math.Round((y - rr.Y) / rr.Height * 100, 3), breakpoint, doc.StateFor(child)));
            }
        }

        // With no writes, the message tells apart objects that did not fit the operation from an
        // empty selection.
        if (writes.Count == 0)
        {
            StatusText = skipped > 0 ? "That alignment does not apply to these objects (select items inside a container)" : "Nothing to align";
            return;
        }
        doc.Execute(new PropertyBatchCommand(how.StartsWith("Distribute", StringComparison.Ordinal) ? "Distribute" : $"Align {how}", writes));
        doc.Undo.SealMerge();
        StatusText = $"Aligned ({how}) for the {breakpoint} layout";
    }

    [RelayCommand]
    private void AddCuePoint()
    {
        var layer = Document?.ActiveLayer; if (layer is null) return;
        // The time is the playhead rounded to two decimals, and the name is numbered from the
        // current cue count.
        var cue = new CuePoint { Name = $"Cue {layer.CuePoints.Count + 1}", Time = Math.Round(Document!.Playhead, 2) };
        Document.Execute(new InsertItemCommand<CuePoint>(layer.CuePoints, cue, -1, "Add Cue Point"));
    }

    [RelayCommand]
    private void DeleteCuePoints()
    {
        var layer = Document?.ActiveLayer; if (layer is null || layer.CuePoints.Count == 0) return;
        // The transaction groups every deletion into one undo step until it is disposed at the end
        // of the method. The loop runs over a copy because the deletions change CuePoints.
        using var txn = Document!.Undo.BeginTransaction("Delete Cue Points");
        foreach (var cue in layer.CuePoints.ToList())
            Document.Execute(IntegrityCommands.DeleteCuePoint(Document.Project, layer, cue));
    }

    [RelayCommand]
    private void TimelineShowUntilEnd()
    {
        if (Document is null || Document.Selection.IsEmpty) return;
        // Clears each selected item's Duration to null in a single composite.
        var commands = Document.Selection.Items.Select(o => (IModelCommand)new SetPropertyCommand<double?>(
            o.Timeline, "Duration",
            () => o.Timeline.Duration,
            v => o.Timeline.Duration = v,
            null, "Show Until End")).ToList();
        Document.Execute(new CompositeCommand("Show Until End", commands));
    }

    [RelayCommand]
    private void TimelineAlignToPlayhead()
    {
        if (Document is null || Document.Selection.IsEmpty) return;
        var time = Document.Playhead;
        var commands = Document.Selection.Items.Select(o =>
            (IModelCommand)EditorCommands.SetTiming(o, time, o.Timeline.Duration, "Align to Playhead")).ToList();
        // Items with no duration count as 0. For example, playhead 4 with durations 2 and 3 gives
        // end 7, so a layer of 5 seconds is lengthened to 7 in the same composite.
        var end = Document.Selection.Items.Max(o => o.Timeline.Duration is { } d ? time + d : 0);
        var layer = Document.ActiveLayer;
        if (layer is not null && end > layer.Duration)
            commands.Add(SetPropertyCommand.Create(layer, nameof(Layer.Duration), Math.Round(end, 2), "Align to Playhead"));
        Document.Execute(new CompositeCommand("Align to Playhead", commands));
        Document.Undo.SealMerge();
    }

    [RelayCommand]
    private void TimelineShowAlways()
    {
        if (Document is null || Document.Selection.IsEmpty) return;
        var commands = Document.Selection.Items.Select(o =>
            SetPropertyCommand.Create(o.Timeline, nameof(TimelineInfo.Spans), new ReadOnlyCollection<TimelineSpan>(new[] { TimelineSpan.ToEnd(0) }), "Show Always")).ToList();
        Document.Execute(new CompositeCommand("Show Always", commands));
        Document.Undo.SealMerge();
        StatusText = "Shown for the whole slide";
    }

    /// <summary>The active layer's cue points for the "Align to cue" button's picker.</summary>
    public IReadOnlyList<TimelineCueChoice> TimelineCueChoices
    {
        get
        {
            var layer = Document?.ActiveLayer;
            // A new list is built on every read, ordered by time. The label formats the time with
            // "0.##" in the current culture, so 1.5 reads "Cue 1 (1.5 s)" and 2 reads "(2 s)".
            return layer is null
                ? new List<TimelineCueChoice>()
                : layer.CuePoints.OrderBy(c => c.Time).Select(c => new TimelineCueChoice(c.Name + " (" + c.Time.ToString("0.##", CultureInfo.CurrentCulture) + " s)", c.Id)).ToList();
        }
    }

    [RelayCommand]
    private void TimelineAlignToCuePoint(string id)
    {
        var layer = Document?.ActiveLayer;
        if (layer is null || Document!.Selection.IsEmpty) return;
        // An id that matches no cue on the active layer does nothing.
        var cue = layer.CuePoints.FirstOrDefault(c => c.Id == id);
        if (cue is null) return;
        var commands = Document.Selection.Items.Select(o =>
            (IModelCommand)EditorCommands.SetTiming(o, cue.Time, o.Timeline.Duration, "Align to Cue Point")).ToList();
        // Works the same way as the playhead alignment, but starts from the cue's time; items with
        // no duration count as 0.
        var end = Document.Selection.Items.Max(o => o.Timeline.Duration is { } d ? cue.Time + d : 0);
        if (end > layer.Duration)
            commands.Add(SetPropertyCommand.Create(layer, nameof(Layer.Duration), Math.Round(end, 2), "Align to Cue Point"));
        Document.Execute(new CompositeCommand("Align to Cue Point", commands));
        Document.Undo.SealMerge();
        StatusText = $"Aligned to {cue.Name}";
    }

    /// <summary>Rewrites the spans of each selected item in one composite, extending
    /// the layer's duration to fit. The change receives the timeline length.</summary>
    private void EditSpans(string description, Func<SlideObject, double, IReadOnlyList<TimelineSpan>?> change)
    {
        var layer = Document?.ActiveLayer;
        if (layer is null || Document!.Selection.IsEmpty) return;
        var commands = new List<IModelCommand>();
        // The length starts at the layer's duration and grows to the largest length any new span
        // list requires.
        var length = layer.Duration;
        foreach (var item in Document.Selection.Items)
        {
            var spans = change(item, layer.Duration);
            // A null result from the change means it could not apply to this item, so the item is
            // left unchanged.
            if (spans is null) continue;
            commands.Add(SetPropertyCommand.Create(item.Timeline, nameof(TimelineInfo.Spans), spans, description));
            length = Math.Max(length, TimelineMath.RequiredLength(spans, layer.Duration));
        }
        // Reached only when the change returned null for every selected item.
        if (commands.Count == 0)
        {
            StatusText = "No room for that on the timeline";
            return;
        }
        // The layer's duration is extended in the same composite, so undoing the span edit also
        // restores the old length.
        if (length > layer.Duration)
            commands.Add(SetPropertyCommand.Create(layer, nameof(Layer.Duration), length, description));
        Document.Execute(new CompositeCommand(description, commands));
        Document.Undo.SealMerge();
        StatusText = description;
    }

    [RelayCommand]
    private void TimelineAddSpan() => EditSpans("Add Visibility Span", (o, len) => TimelineMath.AddSpan(o.Timeline.Spans, Document!.Playhead, 1, len));
}
