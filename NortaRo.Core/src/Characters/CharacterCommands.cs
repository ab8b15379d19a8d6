using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Characters;

/// <summary>Keeps a character's box width consistent with its body's aspect ratio.</summary>
public static class CharacterCommands
{
    /// <summary>A new character's height: a bust by default, scaled for the figure.</summary>
    public static double DefaultHeight(CharacterFigure figure) => figure switch
    {
        CharacterFigure.Standing => 480,
        CharacterFigure.Sitting => 400,
        _ => 324,
    };

    /// <summary>
    /// Creates a character object on the given preset, sized at its figure's usual height.
    /// </summary>
    public static CharacterObject Create(OpenPeeps library, string? presetId, string name)
    {
        var character = ObjectKinds.Create<CharacterObject>(name);
        var preset = library.FindPreset(presetId);
        if (preset != null)
        {
            character.Look = preset.Look;
            character.Preset = preset.Id;
        }

        // When the preset is unknown or null, the default look is kept and the size still follows
        // its ratio.
        var ratio = library.AspectRatio(character.Look);
        character.Height = DefaultHeight(OpenPeeps.FigureOf(character.Look));
        // Widths are rounded to one decimal place; a 324 bust at ratio 0.75 gets width 243.
        character.Width = Math.Round(character.Height * ratio, 1);
        character.AspectRatio = ratio;

        character.Accessibility.AltText = "Illustrated person";
        return character;
    }

    /// <summary>
    /// Sets the base look, together with the width the new body needs (a sitting body is wider
    /// than a standing one). The horizontal position follows, so the figure stays centred on
    /// where it stood.
    /// </summary>
    public static IModelCommand? SetBaseLook(
        CharacterObject character, CharacterLook look, OpenPeeps library,
        string description = "Change Character")
    {
        // An unchanged look yields no command, so nothing empty lands on the undo stack.
        if (look == character.Look)
        {
            return null;
        }

        var change = SetPropertyCommand.Create(character, nameof(CharacterObject.Look), look, description);

        // The ratios are compared rather than the figures, because only a ratio change needs a new
        // width and position.
        var oldRatio = library.AspectRatio(character.Look);
        var newRatio = library.AspectRatio(look);
        // Ratios within 0.0005 count as equal, so a look whose ratio differs only slightly changes
        // nothing but the look.
        if (Math.Abs(oldRatio - newRatio) < 0.0005)
        {
            return change;
        }

        // The new width keeps the current height; for example, height 400 and ratio 0.6 give width
        // 240.
        var width = Math.Round(character.Height * newRatio, 1);
        return new CompositeCommand(description,
        [
            change,
            SetPropertyCommand.Create(character, nameof(CharacterObject.AspectRatio), newRatio, description),
            SetPropertyCommand.Create(character, nameof(CharacterObject.X),
                Math.Round(character.X + (character.Width - width) / 2, 1), description),
            SetPropertyCommand.Create(character, nameof(CharacterObject.Width), width, description),
        ]);
    }

    /// <summary>
    /// Sets the look of one of the character's states. The base state is the one its timeline
    /// calls "Normal" (or which names none); any other replaces that state's own look, recorded
    /// in <see cref="ObjectState.Character"/>.
    /// </summary>
    public static IModelCommand? SetLook(
        CharacterObject character, string? stateName, Func<CharacterLook, CharacterLook> change,
        string description = "Change Character")
    {
        if (stateName != null && !string.Equals(stateName, "Normal", StringComparison.OrdinalIgnoreCase))
        {
            var state = character.FindState(stateName);
            if (state != null)
            {
                var before = state.Character ?? character.Look;
                var after = change(before);
                // This compares with the state's own look, not the inherited one, so the first
                // edit of a state that borrows the base look is always recorded.
                return after == state.Character
                    ? null
                    : SetPropertyCommand.Create(state, nameof(ObjectState.Character), after, description);
            }
        }

        // An unknown state name falls through to the base look, and that path measures with the
        // default library.
        return SetBaseLook(character, change(character.Look), OpenPeeps.Default, description);
    }

    /// <summary>
    /// A look with one layer changed; <c>null</c> clears facial hair or an accessory and leaves
    /// body, head and face as they are.
    /// </summary>
    public static CharacterLook WithPart(CharacterLook look, CharacterSlot slot, string? partId) => slot switch
    {
        CharacterSlot.Body => look with { Body = partId ?? look.Body },
        CharacterSlot.Head => look with { Head = partId ?? look.Head },
        CharacterSlot.Face => look with { Face = partId ?? look.Face },
        CharacterSlot.FacialHair => look with { FacialHair = partId },
        _ => look with { Accessory = partId },
    };

    /// <summary>
    /// The states that swap only the face — added in one step, not one per face.
    /// </summary>
    public static IModelCommand? AddExpressionStates(
        CharacterObject character, IEnumerable<PeepExpression> expressions)
    {
        var commands = new List<IModelCommand>();
        foreach (var expression in expressions)
        {
            // Names that already exist are skipped, so repeating the call never duplicates a
            // state.
            if (!character.HasState(expression.StateName))
            {
                commands.Add(ModelCommands.AddState(character, new ObjectState
                {
                    Name = expression.StateName,
                    Character = character.Look with { Face = expression.Face },
                }));
            }
        }

        // With nothing to add, null is returned instead of an empty step.
        return commands.Count == 0 ? null : new CompositeCommand("Add Expression States", commands);
    }
}
