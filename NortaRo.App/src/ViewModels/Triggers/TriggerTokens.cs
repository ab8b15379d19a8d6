using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>
/// Turns a trigger sentence (see <see cref="TriggerSummary"/>) into editable pieces. What the author
/// set resolves to a <see cref="TriggerToken"/>: the trigger object, the object it acts on, the object
/// state after a "Change state" action, the layer or slide a show/hide/jump action targets, the
/// variable a "Set variable" or "Reset variables" action adjusts, and the value a Boolean "Set
/// variable" action sets it to. Each token carries a dropdown of options, marking the value the
/// trigger already uses; pick one and the trigger is re-saved with it.
///
/// A token's text is looked up in the sentence from where the last token ended; a token whose text
/// is not found there stays plain text.
/// </summary>
public static class TriggerTokens
{
    /// <returns>The sentence split into runs of plain text and tokens.</returns>
    public static IReadOnlyList<TriggerSegment> ForAction(
        string text, Trigger trigger, Slide? slide, Project project,
        Action<IModelCommand> execute, bool editable)
    {
        if (string.IsNullOrEmpty(text)) return [];
        if (!editable || slide is null) return [new TriggerSegment(text)];

        var tokens = new List<TriggerToken>();
        var action = trigger.Action;

        // A state change tied to a choice stays plain text.
        if (action is ChangeStateAction { ChoiceId: not null }) return [new TriggerSegment(text)];

        // A media action can only name a video or audio object.
        var p = action.GetType().GetProperty("ObjectId");
        // Only a writable string ObjectId counts, because the chosen option's id is written back
        // through the same property; any other action yields no object token.
        string? oid = (p is not null
            && p.PropertyType == typeof(string) && p.CanWrite ? p.GetValue(action) : null) as string;
        if (oid?.Length > 0)
        {
            bool media = action is PlayMediaAction or PauseMediaAction or StopMediaAction or SeekMediaAction;
            var options = Objects(slide).Where(o => !media || o is VideoObject or AudioObject).ToList();
            // When the current object is not among the options (unnamed, the artboard, or not a
            // video or audio object for a media action), no token is made and the name stays plain
            // text.
            if (options.FirstOrDefault(o => o.Id == oid) is { } current)
                tokens.Add(new TriggerToken(trigger, slide, false, p!, current.Name,
                    options.Select(o => new TriggerTokenOption(o.Name, o.Id, o.Id == oid)).ToList(), execute));
        }

        // "change to _" is Normal, whatever states that object has - including extras the user added -
        // plus Hidden if it does not have one.
        if (action is ChangeStateAction csa && FindObject(csa.ObjectId, slide) is { } stateOf)
        {
            // Matching against the saved state name ignores case, like the de-duplication in
            // StateNamesOf, so "hidden" on the action still marks the "Hidden" option.
            var names = StateNamesOf(stateOf);
            tokens.Add(new TriggerToken(trigger, slide, false, action.GetType().GetProperty("StateName")!,
                csa.StateName,
                names.Select(n => new TriggerTokenOption(n, n, string.Equals(n, csa.StateName, System.StringComparison.OrdinalIgnoreCase))).ToList(), execute));
        }

        // A layer is chosen from every layer of this slide.
        if (action is ShowLayerAction or HideLayerAction
            && action.GetType().GetProperty("LayerId") is PropertyInfo lp
            && lp.GetValue(action) is string lid && lid.Length > 0
            && slide.Layers.FirstOrDefault(l => l.Id == lid) is { } layer)
        {
            tokens.Add(new TriggerToken(trigger, slide, false, lp, layer.Name,
                slide.Layers.Select(l => new TriggerTokenOption(l.Name, l.Id, l.Id == lid)).ToList(), execute));
        }

        if (action is JumpToSlideAction or LightboxSlideAction
            && action.GetType().GetProperty("SlideId") is PropertyInfo sp
            && sp.GetValue(action) is string sid && sid.Length > 0
            && project.FindSlide(sid) is { } slideOf)
        {
            // Slides are offered from every scene in scene order, not just the current scene, so a
            // jump can target any slide in the project.
            var slides = project.Scenes.SelectMany(s => s.Slides).ToList();
            tokens.Add(new TriggerToken(trigger, slide, false, sp, slideOf.Name,
                slides.Select(s => new TriggerTokenOption(s.Name, s.Id, s.Id == sid)).ToList(), execute));
        }

        // The variable is chosen from every declared variable of its type plus the writable built-ins
        // of that type; if its type is unknown, every declared variable is offered.
        if (action is AdjustVariableAction adjust && adjust.VariableName.Length > 0)
        {
            // A null type means the variable is not known to the project; then every declared
            // variable is offered. The built-ins are still filtered on equality with that null
            // type, so only built-ins whose own type is also unknown join the list.
            var writable = VariableOperators.TypeOf(project, adjust.VariableName);
            var names = project.Variables.Where(v => writable is null || v.Type == writable).Select(v => v.Name)
                .Concat(BuiltInVariables.Writable.Where(n => VariableOperators.TypeOf(project, n) == writable)).ToList();
            tokens.Add(VariableToken(trigger, slide, false, action.GetType().GetProperty("VariableName")!, adjust.VariableName, names, execute));

            // A Boolean set by a literal is a choice between two facts, not a box to fill in.
            if (writable == VariableType.Boolean && adjust.Operation == VariableOperation.Assign
                && adjust.Value is { IsRandom: false, Expression: null, VariableName: null } literal
                && literal.LiteralValue.Type == VariableType.Boolean)
            {
                // The two options carry ready-made literal operands as their values, so picking
                // one replaces the whole Value operand rather than editing the literal in place.
                tokens.Add(new TriggerToken(trigger, slide, false, action.GetType().GetProperty("Value")!, literal.ToString(), new[]
                {
                    new TriggerTokenOption("true", ValueOperand.Literal(VarValue.FromBool(true)), literal.LiteralValue.BoolValue),
                    new TriggerTokenOption("false", ValueOperand.Literal(VarValue.FromBool(false)), !literal.LiteralValue.BoolValue),
                }, execute));
            }
        }

        // Any variable the project declares.
        if (action is ResetVariablesAction { VariableName: { Length: > 0 } reset })
            tokens.Add(VariableToken(trigger, slide, false, action.GetType().GetProperty("VariableName")!,
                reset, project.Variables.Select(v => v.Name).ToList(), execute));

        return Split(text, tokens);
    }

    /// A dropdown of variable names. The variable the sentence already names is kept in the list even
    /// if it is no longer declared, so the sentence can be shown as it is.
    private static TriggerToken VariableToken(Trigger trigger, Slide slide, bool onEvent, PropertyInfo property,
        string current, List<string> names, Action<IModelCommand> execute)
    {
        // The missing current name goes first, so an undeclared variable heads the list; a
        // declared one keeps its position among the others.
        if (!names.Contains(current, System.StringComparer.Ordinal)) names.Insert(0, current);
        return new TriggerToken(trigger, slide, onEvent, property, current,
            names.Select(n => new TriggerTokenOption(n, n, n == current)).ToList(), execute);
    }

    /// <summary>The object the event's sentence names, as a dropdown over every object of the slide. The
    /// variable it names instead, a "Variable changed" trigger's, is a dropdown too - of every variable
    /// the project declares.</summary>
    public static IReadOnlyList<TriggerSegment> ForEvent(string text, Trigger trigger,
        Slide? slide, Action<IModelCommand> execute, bool editable,
        Project? project = null)
    {
        if (!editable || slide is null) return [new TriggerSegment(text)];

        // A "Variable changed" trigger whose name is set takes the variable route even if its
        // event also has an ObjectId; the object lookup below is reached only when this does not
        // apply. Without a project the variable stays plain text.
        if (trigger.Event is VariableChangeEvent { VariableName: { Length: > 0 } variable } && project is not null)
            return Split(text, [VariableToken(trigger, slide, true, trigger.Event.GetType().GetProperty("VariableName")!,
                variable, project.Variables.Select(v => v.Name).ToList(), execute)]);

        var p = trigger.Event.GetType().GetProperty("ObjectId");
        string? oid = (p is not null
            && p.PropertyType == typeof(string) && p.CanWrite
            ? p.GetValue(trigger.Event) : null) as string;
        if (oid?.Length > 0)
        {
            var options = Objects(slide).ToList();
            // An event names at most one thing, so the split is made with a single token; an id
            // not found among the named objects leaves the whole sentence plain.
            if (options.FirstOrDefault(o => o.Id == oid) is { } current)
                return Split(text,
                [
                    new TriggerToken(trigger, slide, true, p!, current.Name,
                        options.Select(o => new TriggerTokenOption(o.Name, o.Id, o.Id == oid)).ToList(), execute),
                ]);
        }

        return [new TriggerSegment(text)];
    }

    /// <summary>
    /// The slide that <paramref name="layer"/> is on, or null.
    /// </summary>
    public static Slide? SlideOf(Layer layer, Project project)
        => project.Scenes.SelectMany(s => s.Slides).FirstOrDefault(s => s.AllLayers().Contains(layer));

    /// <summary>Everything a trigger sentence may name: every object of the slide except the artboard
    /// itself and any object with no name (one the sentence prints as nothing).</summary>
    internal static IEnumerable<SlideObject> Objects(Slide slide)
        => slide.AllObjects().Where(o => o != slide.ResponsiveRoot && !string.IsNullOrEmpty(o.Name));

    /// <summary>
    /// Unlike Objects, this searches every object including the artboard and unnamed ones, so a
    /// state token can be offered for an object whose name the sentence may not print; Split then
    /// leaves it plain.
    /// </summary>
    internal static SlideObject? FindObject(string id, Slide slide)
        => slide.AllObjects().FirstOrDefault(o => o.Id == id);

    internal static IReadOnlyList<string> StateNamesOf(SlideObject o)
    {
        // For example, states "Selected" and "hidden" give Normal, Selected, hidden: Hidden is not
        // added again because the check ignores case.
        var names = new List<string> { "Normal" };
        foreach (var state in o.States)
            if (!names.Contains(state.Name, System.StringComparer.OrdinalIgnoreCase)) names.Add(state.Name);
        if (!names.Contains("Hidden", System.StringComparer.OrdinalIgnoreCase)) names.Add("Hidden");
        return names;
    }

    internal static IReadOnlyList<TriggerSegment> Split(string text, IReadOnlyList<TriggerToken> tokens)
    {
        var output = new List<TriggerSegment>();
        int position = 0;
        foreach (var token in tokens)
        {
            int at = text.IndexOf(token.Text, position, System.StringComparison.Ordinal);
            // Tokens must be given in the order their text appears in the sentence: the search
            // starts where the last token ended, so a token placed earlier in the sentence than
            // its predecessor is not found and stays plain text. An empty token text is skipped,
            // since IndexOf would match it at the current position.
            if (at < 0 || token.Text.Length == 0) continue;
            if (at > position) output.Add(new TriggerSegment(text[position..at]));
            output.Add(new TriggerSegment(token.Text, token));
            position = at + token.Text.Length;
        }
        // Whatever follows the last matched token becomes one final plain run; a sentence with no
        // matched token comes back as a single plain segment.
        if (position < text.Length) output.Add(new TriggerSegment(text[position..]));
        return output;
    }
}
