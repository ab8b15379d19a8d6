/*
 * Copies one object's state looks onto another as a single undoable command. LookFor clones a
 * state and drops its text, position and size, and drops its image or character settings unless
 * both objects share that type. Paint merges each stripped look into a copy of the target's
 * states, matching names without regard to case, and the command swaps whole state lists in or
 * out.
 */
using NortaRo.Core.Commands;

namespace NortaRo.Core.Model;

public static class StatePainting
{
    public static ObjectState LookFor(ObjectState state, SlideObject source, SlideObject target)
    {
        var captured = state.Clone();
        captured.Text = null;
        var props = captured.Props;
        props.X = null;
        props.Y = null;
        props.Width = null;
        props.Height = null;
        var sameKind = source.GetType() == target.GetType();
        // Image fields survive only image-to-image; painting an ImageObject onto a shape clears
        // them.
        if (!sameKind || target is not ImageObject)
        {
            captured.ImageAssetId = null;
            captured.Picture = null;
            captured.Crop = null;
        }

        if (!sameKind || target is not CharacterObject)
        {
            captured.Character = null;
        }

        return captured;
    }

    public static IModelCommand? Paint(SlideObject source, SlideObject target)
    {
        // Painting onto itself, or from an object with no states, yields null rather than an empty
        // command.
        if (ReferenceEquals(source, target) || source.States.Count == 0)
        {
            return null;
        }

        // Separate copies let undo restore the target's original state objects.
        var before = target.States.ToList();
        var after = target.States.ToList();
        foreach (var look in source.States)
        {
            var captured = LookFor(look, source, target);
            var at = after.FindIndex(x => string.Equals(x.Name, look.Name, StringComparison.OrdinalIgnoreCase));
            if (at >= 0)
            {
                // The replaced state keeps the target's name casing and Id; only its look changes.
                captured.Name = after[at].Name; captured.Id = after[at].Id;
                after[at] = captured;
            }
            else
            {
                after.Add(captured);
            }
        }

        return new DelegateCommand($"Paint States onto {target.Name}",
            () =>
            {
                // Both actions rebuild the list from a fixed snapshot, so repeating either gives
                // the same result.
                target.States.Clear();
                foreach (var s in after)
                {
                    target.States.Add(s);
                }
            },
            () =>
            {
                target.States.Clear();
                foreach (var s in before)
                {
                    target.States.Add(s);
                }
            });
    }
}
