using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>Edits of checkboxes and radio buttons: their groups, the initially selected button
/// and their built-in states.</summary>
public static class ChoiceCommands
{
    /// <summary>The radio groups on a slide, in the order they first appear.</summary>
    public static IReadOnlyList<string> Groups(Slide slide) =>
        slide.AllObjects().OfType<RadioButtonObject>().Select(r => r.GroupName)
            .Where(g => !string.IsNullOrEmpty(g)).Distinct(StringComparer.Ordinal).ToList();

    /// <summary>The first "groupN" name no radio on the slide uses.</summary>
    public static string NewGroupName(Slide slide)
    {
        var used = Groups(slide).ToHashSet(StringComparer.Ordinal);
        int n = 1;
        while (used.Contains("group" + n)) n++;
        return "group" + n;
    }

    /// <summary>Puts the buttons in a group (a blank name keeps them where they are).</summary>
    public static IModelCommand? SetGroup(Slide? slide, IReadOnlyList<RadioButtonObject> radios, string? group)
    {
        var name = group?.Trim();
        List<IModelCommand> commands = string.IsNullOrEmpty(name) ? [] : radios
            .Where(r => r.GroupName != name)
            .Select(r => SetPropertyCommand.Create(r, nameof(RadioButtonObject.GroupName), name)).ToList();
        return Group("Radio Group", commands);
    }

    /// <summary>Sets whether the buttons start selected; selecting one clears the others of its
    /// group on the slide, since a group holds one choice.</summary>
    public static IModelCommand? SetInitiallySelected(Slide? slide, IReadOnlyList<RadioButtonObject> radios, bool value)
    {
        var commands = new List<IModelCommand>();
        if (value && slide is not null)
        {
            var groups = radios.Select(r => r.GroupName).ToHashSet(StringComparer.Ordinal);
            foreach (var other in slide.AllObjects().OfType<RadioButtonObject>())
                if (other.IsChecked && !radios.Contains(other) && groups.Contains(other.GroupName))
                    commands.Add(SetPropertyCommand.Create(other, nameof(RadioButtonObject.IsChecked), false));
        }
        foreach (var r in radios.Where(r => r.IsChecked != value))
            commands.Add(SetPropertyCommand.Create(r, nameof(RadioButtonObject.IsChecked), value));
        return Group(value ? "Initially Selected" : "Not Initially Selected", commands);
    }

    /// <summary>Puts back the built-in Hover, Down, Selected, Disabled and Visited looks; the
    /// objects' own states are kept.</summary>
    public static IModelCommand? ResetBuiltInStates(IEnumerable<SlideObject> objects)
    {
        var commands = new List<IModelCommand>();
        foreach (var o in objects)
        {
            foreach (var fresh in ChoiceGlyph.DefaultStates())
            {
                var old = o.States.FirstOrDefault(s => string.Equals(s.Name, fresh.Name, StringComparison.OrdinalIgnoreCase));
                int at = old is null ? -1 : o.States.IndexOf(old);
                if (old is not null) commands.Add(new RemoveItemCommand<ObjectState>(o.States, old));
                commands.Add(new InsertItemCommand<ObjectState>(o.States, fresh, at));
            }
        }
        return Group("Reset Built-in States", commands);
    }

    /// <summary>One undo step, or null when nothing changes.</summary>
    private static IModelCommand? Group(string description, List<IModelCommand> commands) =>
        commands.Count == 0 ? null : new CompositeCommand(description, commands);
}
