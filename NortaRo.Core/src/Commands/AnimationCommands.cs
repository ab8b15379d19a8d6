/*
 * Builds undoable commands that edit a slide object's emphasis and motion-path lists. Each public
 * method computes a new list from the timeline as it stands when the command is built, then passes
 * it to a private setter that wraps it in a property command for the matching timeline property.
 */
using NortaRo.Core.Animation;
using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>
/// Undoable edits of a slide object's emphasis effects and motion paths. Each replaces the whole list on the
/// object's <see cref="Model.TimelineInfo"/>.
/// </summary>
public static class AnimationCommands
{
    /// <summary>
    /// The new effect goes at the end of the list, and its display name is looked up from its kind
    /// for the undo description.
    /// </summary>
    public static IModelCommand AddEmphasis(SlideObject obj, EmphasisSpec spec)
        => SetEmphasis(obj, obj.Timeline.Emphasis.Append(spec).ToList(), $"Add {EmphasisEffects.Get(spec.Kind).DisplayName} Emphasis");

    /// <summary>
    /// Entries are matched by Id, so every entry with that id is replaced, and an unknown id yields
    /// an unchanged copy.
    /// </summary>
    public static IModelCommand ReplaceEmphasis(SlideObject obj, EmphasisSpec spec, string description = "Edit Emphasis")
        => SetEmphasis(obj, obj.Timeline.Emphasis.Select(e => e.Id == spec.Id ? spec : e).ToList(), description);

    /// <summary>
    /// Every entry with that id is dropped; an unknown id still produces a command over an
    /// unchanged copy.
    /// </summary>
    public static IModelCommand RemoveEmphasis(SlideObject obj, string id)
        => SetEmphasis(obj, obj.Timeline.Emphasis.Where(e => e.Id != id).ToList(), "Remove Emphasis");

    public static IModelCommand ClearEmphasis(SlideObject obj)
        => SetEmphasis(obj, [], "Remove Emphasis");

    private static IModelCommand SetEmphasis(SlideObject obj, IReadOnlyList<EmphasisSpec> list, string description)
        => SetPropertyCommand.Create(obj.Timeline, nameof(TimelineInfo.Emphasis), list, description);

    public static IModelCommand AddPath(SlideObject obj, MotionPathSpec spec)
        => SetPaths(obj, obj.Timeline.Paths.Append(spec).ToList(), $"Add {spec.Name} Motion Path");

    public static IModelCommand ReplacePath(SlideObject obj, MotionPathSpec spec, string description = "Edit Motion Path")
        => SetPaths(obj, obj.Timeline.Paths.Select(p => p.Id == spec.Id ? spec : p).ToList(), description);

    public static IModelCommand RemovePath(SlideObject obj, string id)
        => SetPaths(obj, obj.Timeline.Paths.Where(p => p.Id != id).ToList(), "Remove Motion Path");

    private static IModelCommand SetPaths(SlideObject obj, IReadOnlyList<MotionPathSpec> list, string description)
        => SetPropertyCommand.Create(obj.Timeline, nameof(TimelineInfo.Paths), list, description);
}
