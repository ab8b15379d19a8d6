using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>One entry in a token's edit flyout. <see cref="IsCurrent"/> marks the live value
/// and makes re-picking it a no-op.</summary>
/// <param name="Label">Display text.</param>
/// <param name="Value">The candidate property value (a string, <c>TriggerEvent</c>, ...).</param>
/// <param name="IsCurrent">True for the value the token currently shows.</param>
public sealed record TriggerTokenOption(string Label, object? Value, bool IsCurrent);

/// <summary>
/// One editable piece of a trigger's message: a single action or event property
/// rendered inline in its sentence. Selecting a value writes that one property of a
/// fresh clone of the action/event and swaps the clone in through an undoable command.
/// </summary>
public sealed class TriggerToken
{
    private readonly Trigger _trigger;
    private readonly bool _onEvent;
    private readonly PropertyInfo _property;
    private readonly Action<IModelCommand> _execute;
    private readonly Slide? _slide;

    /// <summary>
    /// Internal; tokens are created only by <see cref="TriggerTokens"/>.
    /// </summary>
    /// <param name="trigger">The trigger the property lives in.</param>
    /// <param name="slide">The slide the trigger lives on, for object-scoped option lists.</param>
    /// <param name="onEvent">True for an event-side token.</param>
    /// <param name="property">The property backing the token.</param>
    /// <param name="text">Current display text.</param>
    /// <param name="options">Selectable values.</param>
    /// <param name="execute">Command dispatcher used by the token.</param>
    internal TriggerToken(Trigger trigger, Slide? slide, bool onEvent, PropertyInfo property, string text, IReadOnlyList<TriggerTokenOption> options, Action<IModelCommand> execute)
    {
        this._slide = slide;
        _trigger = trigger;
        _onEvent = onEvent;
        _property = property;
        Text = text;
        Options = options;
        _execute = execute;
    }

    /// <summary>Current display text ("Slide 4", "Go"), cached when the segment was created.</summary>
    public string Text { get; }

    /// <summary>Name of the backing property ("ObjectId", "URL", "LinkKind", ...).</summary>
    public string PropertyName => _property.Name;

    /// <summary>Selectable values, assembled when the segment was created.</summary>
    public IReadOnlyList<TriggerTokenOption> Options { get; }

    /// <summary>Applies <paramref name="option"/>: clones the action/event
    /// object, sets the property's new value on the clone (then, for a state target, falls
    /// back to "Normal" when the new object lacks the old state name), and executes a
    /// set-property command on the trigger.</summary>
    /// <param name="option">The selected option.</param>
    public void Choose(TriggerTokenOption option)
    {
        // Picking the value already shown returns before any clone is made, so no command runs and
        // the undo history gets no entry.
        if (option.IsCurrent)
            return;

        // Event and action are handled the same way. The side is fixed when the token is built,
        // and the cast back below must match it.
        var current = _onEvent ? (object)_trigger.Event : _trigger.Action;
        // The record's compiler-generated clone method copies the event or action, so the live
        // object is never changed in place. Swapping in the whole copy through one command is what
        // keeps the change undoable.
        var clone = current.GetType().GetMethod("<Clone>$")!.Invoke(current, null)!;
        // Option values must match the property's type; a mismatched value makes SetValue throw
        // before any command runs.
        _property.SetValue(clone, option.Value);
        // Keep the chosen state name when the newly picked object also has it: the common
        // case is hopping from one state-bearing object to another, and which objects carry
        // which names is data, not a rule to hardcode.
        if (clone is ChangeStateAction state && _property.Name == nameof(ChangeStateAction.ObjectId))
        {
            // The lookup uses the token's slide, which may be null. When no object is found the
            // state name is kept unchanged.
            var picked = TriggerTokens.FindObject(state.ObjectId, _slide);
            // State names are compared without regard to case, so "hover" on the new object keeps
            // a chosen "Hover".
            if (picked is not null && !TriggerTokens.StateNamesOf(picked).Contains(state.StateName, StringComparer.OrdinalIgnoreCase))
            {
                // This changes only the clone, so the object swap and the state reset go into
                // history as a single step.
                state.StateName = "Normal"; // the baseline every object has
            }
        }
        // The cast picks the typed overload. Event-side clones must be TriggerEvent and
        // action-side clones TriggerAction, or this throws.
        _execute(_onEvent
            ? SetPropertyCommand.Create(_trigger, nameof(Trigger.Event), (TriggerEvent)clone, "Change Trigger")
            : SetPropertyCommand.Create(_trigger, nameof(Trigger.Action), (TriggerAction)clone, "Change Trigger"));
    }
}

/// <summary>A contiguous run of a trigger's sentence (text is never empty). <see cref="Token"/> is
/// null for plain text, set for the in-place editable runs of a trigger's sentence.</summary>
/// <param name="Text">Run text; never empty.</param>
/// <param name="Token">Owning token, or null for plain text.</param>
public sealed record TriggerSegment(string Text, TriggerToken? Token = null);
