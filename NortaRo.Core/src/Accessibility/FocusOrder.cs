using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Accessibility;

/// <summary>The order a keyboard user travels through a slide's controls.</summary>
public static class FocusOrder
{
    /// <summary>The objects a keyboard focus travels through, in the order that travel goes.
    /// A keyboard reaches anything reachable by pointing, plus anything given a positive tab
    /// index to be part of the path. Groups are containers, never destinations; states are
    /// staged presentations of a single page and are not part of the page's own path.</summary>
    public static IReadOnlyList<SlideObject> Candidates(Slide slide, Layer layer)
    {
        // Ids of objects that are the source of a pointer or focus trigger; these are reachable by
        // pointing and so belong in the keyboard path.
        var sources = new HashSet<string>(slide.AllTriggers()
            .Where(t => t.Event is ClickEvent or DoubleClickEvent or RightClickEvent or HoverEvent
                or MouseDownEvent or MouseUpEvent or FocusGainedEvent or FocusLostEvent)
            .Select(t => t.Event.GetSourceObjectId())
            .OfType<string>());
        return layer.AllObjects().Where(o =>
            o is not ContainerObject &&
            !StateObjects.IsMember(o) &&
            (Interactive(o) || sources.Contains(o.Id) ||
             o.Accessibility.TabIndex is > 0)).ToList();
    }

    /// <summary>
    /// Control types that take focus on their own, with or without a trigger.
    /// </summary>
    public static bool Interactive(SlideObject o) => o is
        ButtonObject or CheckboxObject or RadioButtonObject or TextEntryObject or SliderObject or
        DialObject or DropdownObject or MarkerObject;

    /// <summary>The path as the player takes it: positive indices first in ascending order,
    /// then the rest in document order (the stacking the page is built in).</summary>
    public static IReadOnlyList<SlideObject> Current(Slide slide, Layer layer) =>
        Candidates(slide, layer)
            .Select((o, i) => (o, i))
            .OrderBy(x => x.o.Accessibility.TabIndex is > 0 ? x.o.Accessibility.TabIndex.Value : int.MaxValue)
            .ThenBy(x => x.i)
            .Select(x => x.o)
            .ToList();

    /// <summary>Whether the path is author-directed rather than document order.</summary>
    public static bool IsCustom(Slide slide, Layer layer) =>
        Candidates(slide, layer).Any(o => o.Accessibility.TabIndex is > 0);

    /// <summary>Top to bottom, then left to right — the natural reading order of a layout.</summary>
    public static IReadOnlyList<SlideObject> TopToBottom(IEnumerable<SlideObject> objects) =>
        objects.OrderBy(o => System.Math.Round(o.Y / 20)).ThenBy(o => o.X).ToList();

    /// <summary>The path as a command: ranks handed out in order to the rows that are in the path
    /// and clear from the rows that are not.</summary>
    public static IModelCommand? Apply(IReadOnlyList<FocusOrderRow> rows)
    {
        // Collects only actual changes, so an unchanged row adds nothing to undo history.
        var cs = new List<IModelCommand>();
        var rank = 0;
        foreach (var r in rows)
        {
            var a = r.Object.Accessibility;
            // Ranks run 1, 2, 3… over visible rows only, so hidden rows leave no gaps in the
            // numbering.
            int? index = r.Hidden ? null : ++rank;
            if (a.TabIndex != index) cs.Add(SetPropertyCommand.Create(a, nameof(a.TabIndex), index));
            if (a.HiddenFromScreenReaders != r.Hidden) cs.Add(SetPropertyCommand.Create(a, nameof(a.HiddenFromScreenReaders), r.Hidden));
            // Blank and whitespace-only text are treated as the same as none, and values are
            // trimmed before comparing, so padding alone never produces a change.
            var alt = string.IsNullOrWhiteSpace(r.AltText) ? null : r.AltText.Trim();
            if ((string.IsNullOrWhiteSpace(a.AltText) ? null : a.AltText.Trim()) != alt)
                cs.Add(SetPropertyCommand.Create(a, nameof(a.AltText), alt));
        }
        // Null when there is nothing to change, so callers can skip pushing an empty command.
        return cs.Count == 0 ? null : new CompositeCommand("Change Focus Order", cs);
    }

    /// <summary>Back to the document's own order on every object the page has.</summary>
    public static IModelCommand? Reset(Layer layer)
    {
        // Covers every object on the layer, not only path candidates, so stray indices on
        // non-candidates are cleared as well.
        var cs = layer.AllObjects()
            .Where(o => o.Accessibility.TabIndex != null)
            .Select(o => SetPropertyCommand.Create(o.Accessibility, nameof(o.Accessibility.TabIndex), null))
            .ToList();
        return cs.Count == 0 ? null : new CompositeCommand("Reset Focus Order", cs);
    }
}

/// <summary>One object's standing in the keyboard path: its place in the travel, whether
/// anything skips it, and how it is announced.</summary>
/// <param name="Object">The object, for its identity, kind and label.</param>
/// <param name="Hidden">Left out of the keyboard path and hidden from screen readers.</param>
/// <param name="AltText">How it is announced. Blank clears it.</param>
public sealed record FocusOrderRow(SlideObject Object, bool Hidden, string AltText);
