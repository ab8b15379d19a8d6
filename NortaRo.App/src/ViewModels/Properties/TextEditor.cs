using System;
using System.Collections.Generic;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>One free-text property (name/caption/URL).</summary>
public sealed class TextEditor(
    string label,
    Func<IReadOnlyList<string?>> read,
    Action<string> write) : PropertyEditor(label)
{
    private string? _value;

    /// <summary>Renders a multi-line text box instead of a single line.</summary>
    public bool MultiLine { get; init; }

    public string? Placeholder { get; init; }

    public string? Value
    {
        get => _value;
        set
        {
            if (value is null || (value == _value && !IsMixed)) return;
            // Assigning the message inside the condition also clears a stale message when the new
            // text passes validation.
            if (Validate is { } v && (ValidationMessage = v(value)) is not null)
            {
                // Refresh re-reads the model, which discards the rejected text from the box.
                Refresh(); // snap the box back to the stored value
                return;
            }
            write(value);
            Refresh();
        }
    }

    /// <summary>Optional veto: returns a message to leave the model
    /// untouched.</summary>
    public Func<string, string?>? Validate { get; init; }

    protected override void RefreshValue()
    {
        var (v, mixed) = Common(read());
        IsMixed = mixed;
        // Mixed and null both show as an empty string. The setter then treats typed empty text as
        // unchanged unless the selection is mixed.
        _value = mixed ? string.Empty : v ?? string.Empty;
        OnPropertyChanged(nameof(Value));
    }
}
