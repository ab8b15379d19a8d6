using System;
using System.Collections.Generic;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>One checkbox property.</summary>
public sealed class BoolEditor(
    string label,
    Func<IReadOnlyList<bool>> read,
    Action<bool> write) : PropertyEditor(label)
{
    private bool? _value;

    public string? Text { get; init; }

    /// <summary>The row's label column: empty when the row label matches
    /// the CheckBox's <see cref="Text"/>, so it isn't shown twice.</summary>
    public string RowLabel
    {
        get => string.Equals(Text, Label, StringComparison.Ordinal) ? string.Empty : Label;
    }

    public bool? Value
    {
        get => _value;
        set
        {
            // Unlike the other editors this ignores IsMixed. Mixed shows as null, so any true or
            // false differs and is written.
            if (value is null || value == _value) return;
            write(value.Value);
            Refresh();
        }
    }

    protected override void RefreshValue()
    {
        var (v, mixed) = Common(read());
        IsMixed = mixed;
        // A null value renders the checkbox as indeterminate.
        _value = mixed ? null : v;
        OnPropertyChanged(nameof(Value));
    }
}
