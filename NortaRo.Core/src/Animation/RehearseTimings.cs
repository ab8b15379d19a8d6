using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Animation;

/// <summary>
/// Rehearse Timings — assigns each object on the slide an absolute Start time
/// from the rehearsal marks, in display order: the responsive root's Children
/// when one is installed, else the flat <see cref="Layer.Objects"/>, each
/// stable-sorted by authored Start. Durations are untouched.
/// </summary>
public static class RehearseTimings
{
    /// <summary>The top-level display order, stable-sorted by Start.</summary>
    public static IReadOnlyList<SlideObject> Order(Layer layer)
    {
        var container = layer.ResponsiveRoot;
        var visible = container is null ? layer.Objects : container.Children;
        // The index tie-break keeps objects with equal Start in their display order.
        return visible.Select((o, i) => (o, i)).OrderBy(x => x.o.Timeline.Start).ThenBy(x => x.i).Select(x => x.o).ToList();
    }

    /// <summary>
    /// The single undoable edit (null when nothing changes): Start per object,
    /// plus a longer layer duration when <paramref name="totalSeconds"/> or the
    /// last mark plus half a second exceeds it.
    /// </summary>
    public static IModelCommand? Apply(Layer layer, IReadOnlyList<SlideObject> order, IReadOnlyList<double> marks, double totalSeconds)
    {
        var commands = new List<IModelCommand>();
        // Extra marks or extra objects are ignored; only the overlapping prefix is paired.
        int n = Math.Min(order.Count, marks.Count);
        for (int i = 0; i < n; i++)
        {
            var obj = order[i];
            // Negative marks clamp to 0; rounding to hundredths makes 1.234 become 1.23.
            double s = Math.Round(Math.Max(0, marks[i]), 2);
            // Changes under half a hundredth are skipped, so an unchanged rehearsal yields no
            // commands and Apply returns null.
            if (Math.Abs(obj.Timeline.Start - s) >= 0.005)
                commands.Add(EditorCommands.SetTiming(obj, s, obj.Timeline.Duration, "Rehearse Timings"));
        }
        // The half-second pads past the last mark; 4.2 as the latest mark with totalSeconds 3
        // gives 4.7.
        double total = Math.Round(Math.Max(totalSeconds, n > 0 ? marks.Take(n).Max() + 0.5 : 0), 2);
        // The layer is only lengthened here, never shortened.
        if (total > layer.Duration + 0.005) commands.Add(SetPropertyCommand.Create(layer, nameof(Layer.Duration), total, "Rehearse Timings"));
        return commands.Count == 0 ? null : new CompositeCommand("Rehearse Timings", commands);
    }
}
