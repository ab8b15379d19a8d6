using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Button sets — named groups of buttons on a slide. The group is the
/// shared <see cref="SlideObject.ButtonSet"/> name; membership edits
/// are undoable, and adding to a set gives a member the Selected
/// state it needs.
/// </summary>
public static class ButtonSets
{
    /// <summary>The default name of a new set.</summary>
    public const string NamePrefix = "Button Set ";

    /// <summary>Anything but checkboxes, radio buttons, questions,
    /// video, audio, text entries and containers.</summary>
    public static bool CanJoin(SlideObject o)
        => o is not (CheckboxObject or RadioButtonObject or QuizQuestionObject
                     or VideoObject or AudioObject or TextEntryObject or ContainerObject);

    public static IReadOnlyList<string> Names(Slide slide)
        => slide.AllObjects().Select(o => o.ButtonSet).OfType<string>().Distinct(StringComparer.Ordinal).ToList();

    public static IReadOnlyList<SlideObject> Members(Slide slide, string name)
        => slide.AllObjects().Where(o => string.Equals(o.ButtonSet, name, StringComparison.Ordinal)).ToList();

    /// <summary>
    /// Takes the lowest free number, so with sets 1 and 3 present the new name is "Button Set 2".
    /// </summary>
    public static string NewName(Slide slide) { var taken = Names(slide).ToHashSet(StringComparer.Ordinal); int i = 1; while (taken.Contains(NamePrefix + i)) i++; return NamePrefix + i; }

    /// <summary>Join the set <paramref name="name"/>, or leave any
    /// (null) — adding to a set gives a member without one the
    /// Selected state. One undoable step.</summary>
    public static IModelCommand? Assign(IEnumerable<SlideObject> objects, string? name)
    {
        // Objects that cannot join are skipped silently; an empty list still yields an empty
        // composite step.
        var members = objects.Where(CanJoin).ToList();
        var steps = new List<IModelCommand>();
        foreach (var o in members)
        {
            steps.Add(SetPropertyCommand.Create(o, nameof(SlideObject.ButtonSet),
                string.IsNullOrWhiteSpace(name) ? null : name.Trim(), "Button Set"));
            // The Selected state is added only when an object joins a set and has none, and
            // leaving a set never removes it.
            if (!string.IsNullOrWhiteSpace(name) && o.FindState("Selected") is null)
                steps.Add(new InsertItemCommand<ObjectState>(o.States, new ObjectState { Name = "Selected" }, -1, "Add Selected State"));
        }
        // A whitespace-only name clears the set but is still labelled "Button Set", because only
        // null picks the remove label.
        return new CompositeCommand(name is null ? "Remove from Button Set" : "Button Set", steps);
    }
}
