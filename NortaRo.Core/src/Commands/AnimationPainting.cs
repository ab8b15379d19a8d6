using NortaRo.Core.Animation;
using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>
/// What the animation painter copies, and a single undoable command for it.
///
/// Emphasis effects and motion paths are copied <b>by value</b> with freshly generated identifiers, so no two
/// objects share one.
/// </summary>
public static class AnimationPainting
{
    [Flags]
    public enum Parts
    {
        None = 0,
        EntranceExit = 1 << 0,
        Emphasis = 1 << 1,
        Paths = 1 << 2,
        Timing = 1 << 3,
        All = EntranceExit | Emphasis | Paths | Timing
    }

    /// <summary>True when the source carries anything at all to copy.</summary>
    public static bool HasAnimations(SlideObject source)
        => source.Timeline.Entrance.Effect != AnimationEffect.None
           || source.Timeline.Exit.Effect != AnimationEffect.None
           || source.Timeline.Emphasis.Count > 0
           || source.Timeline.Paths.Count > 0;

    /// <summary>
    /// The command that copies <paramref name="source"/> onto <paramref name="targets"/>, or null when there is no
    /// change to make — a no-op command would still push an undo entry and light the Undo button for nothing.
    /// </summary>
    public static IModelCommand? Apply(SlideObject source, IReadOnlyList<SlideObject> targets, Parts parts = Parts.All)
    {
        var from = source.Timeline;
        var commands = new List<IModelCommand>();
        foreach (var to in targets)
        {
            // The source is skipped when it is among the targets. Otherwise its own effects would
            // be reissued with new ids.
            if (ReferenceEquals(to, source)) continue;
            var timeline = to.Timeline;

            if (parts.HasFlag(Parts.EntranceExit))
            {
                // Entrance and Exit are compared by value, and only differing ones are set.
                if (timeline.Entrance != from.Entrance)
                    commands.Add(SetPropertyCommand.Create(timeline, nameof(TimelineInfo.Entrance), from.Entrance));
                if (timeline.Exit != from.Exit)
                    commands.Add(SetPropertyCommand.Create(timeline, nameof(TimelineInfo.Exit), from.Exit));
            }
            // The list is replaced only when either side has effects. When both are empty nothing
            // is queued, even though the lists are different instances.
            if (parts.HasFlag(Parts.Emphasis) && (timeline.Emphasis.Count > 0 || from.Emphasis.Count > 0))
                commands.Add(SetPropertyCommand.Create(timeline, nameof(TimelineInfo.Emphasis),
                    from.Emphasis.Select(e => e with { Id = NewId() }).ToList()));
            if (parts.HasFlag(Parts.Paths) && (timeline.Paths.Count > 0 || from.Paths.Count > 0))
                commands.Add(SetPropertyCommand.Create(timeline, nameof(TimelineInfo.Paths),
                    from.Paths.Select(p => p with { Id = NewId(), Nodes = p.Nodes.ToList() }).ToList()));
            // Timing is compared element by element, and a copied list is assigned.
            if (parts.HasFlag(Parts.Timing) && !timeline.Spans.SequenceEqual(from.Spans))
                commands.Add(SetPropertyCommand.Create(timeline, nameof(TimelineInfo.Spans), from.Spans.ToList()));
        }
        return commands.Count > 0 ? new CompositeCommand("Animation Painter", commands) : null;
    }

    /// <summary>
    /// Eight hex characters from a GUID are short, so uniqueness is likely but not guaranteed.
    /// </summary>
    private static string NewId() => Guid.NewGuid().ToString("N")[..8];
}
