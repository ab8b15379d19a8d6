/*
 * Edits one colour property across the selection. RefreshValue reduces the read values with Common
 * and keeps null when they differ. The Value setter writes and then re-reads.
 */
using System;
using System.Collections.Generic;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>One colour property (fill/line/shadow/text/button colours).</summary>
public sealed class ColorEditor(
    string label,
    NortaRo.Core.Model.Theme theme,
    Func<IReadOnlyList<string?>> read,
    Action<string?> write) : PropertyEditor(label)
{
    private string? _value;

    public NortaRo.Core.Model.Theme Theme { get; } = theme;
    public bool AllowNone { get; init; } = true;
    public bool AllowAlpha { get; init; }

    public string? Value
    {
        get => _value;
        set
        {
            // Null is not rejected, so "no colour" can be written. When the selection is mixed,
            // _value is null, so choosing null still writes and unifies it.
            if (value == _value && !IsMixed) return;
            write(value);
            Refresh();
        }
    }

    protected override void RefreshValue()
    {
        var (v, mixed) = Common(read());
        IsMixed = mixed;
        _value = mixed ? null : v;
        OnPropertyChanged(nameof(Value));
    }
}
