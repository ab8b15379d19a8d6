using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Design;

/// <summary>
/// One editable design value: a label, a text field, and the error (if any) from applying it.
/// The getter reads the current value; the setter validates and applies it, returning an error
/// message when the text is rejected. An optional <c>swatch</c> previews a color field;
/// <c>info</c> derives a one-line summary after every edit and on <see cref="Refresh"/>.
/// </summary>
public sealed partial class EditorRow : ObservableObject
{
    private readonly Func<string> _get;
    private readonly Func<string, string?> _set;
    private readonly Func<string?>? _info;
    private readonly Func<string, System.Windows.Media.Brush?>? _swatch;
    private string _value = string.Empty;

    public EditorRow(string label, Func<string> get, Func<string, string?> set, string? hint = null,
                     Func<string?>? info = null, Func<string, System.Windows.Media.Brush?>? swatch = null)
    {
        Label = label;
        Hint = hint;
        _get = get;
        _set = set;
        _info = info;
        _swatch = swatch;
        Refresh();
    }

    public string Label { get; }
    public string? Hint { get; }

    public string Value
    {
        get => _value;
        set
        {
            // Equality check keeps a binding that echoes the same text from re-applying it, so no
            // duplicate Changed event and no second model write.
            if (_value == value) return;
            _value = value;
            // The text is stored even when rejected, so the field keeps what the user typed while
            // Error shows why; the model keeps its previous value.
            Error = _set(value);
            OnPropertyChanged();
            // Changed fires only for accepted edits; a rejected value never raises it.
            if (Error is null) Changed?.Invoke(this, EventArgs.Empty);
            // Derived values refresh on every edit, rejected ones included, so the swatch previews
            // the typed text.
            RefreshDerived();
        }
    }

    [ObservableProperty]
    private string? _error;

    /// <summary>Derived summary line; null when there is nothing useful to show.</summary>
    [ObservableProperty]
    private string? _info2;

    /// <summary>Preview swatch for color fields; null when no swatch is provided.</summary>
    [ObservableProperty]
    private System.Windows.Media.Brush? _swatchBrush;

    /// <summary>Raised after a successful (committed) edit.</summary>
    public event EventHandler? Changed;

    /// <summary>Re-reads the value from the model.</summary>
    public void Refresh()
    {
        // A null from the getter (an inherited, unset field) shows as an empty field.
        _value = _get() ?? string.Empty;
        // Reloading from the model clears any error left by an earlier rejected edit.
        Error = null;
        OnPropertyChanged(nameof(Value));
        RefreshDerived();
    }

    /// <summary>Recomputes <see cref="Info2"/>/<see cref="SwatchBrush"/> from the
    /// current value.</summary>
    public void RefreshDerived()
    {
        Info2 = _info?.Invoke();
        SwatchBrush = _swatch?.Invoke(_value);
    }
}

/// <summary>One text style in the editor: its editable fields (every one blank = inherit).</summary>
public sealed class TextStyleRow
{
    public TextStyleRow(TextStyle style, Action changed)
    {
        Style = style;
        Fields =
        [
            new EditorRow("Font", () => style.Font,
                v => { style.Font = string.IsNullOrWhiteSpace(v) ? null : v.Trim(); changed(); return null; },
                "A family, +major (heading font) or +minor (body font); empty inherits"),
            new EditorRow("Size step", () => style.SizeStep?.ToString(CultureInfo.InvariantCulture),
                v => Num(v, d => style.SizeStep = d is null ? null : (int)Math.Round(d.Value), changed, -4, 12),
                "Steps on the modular font scale (0 = base size); empty inherits"),
            new EditorRow("Size px", () => style.SizePx?.ToString("0.##", CultureInfo.InvariantCulture),
                v => Num(v, d => style.SizePx = d, changed, 6, 400),
                "Explicit size in px (overrides the step)"),
            new EditorRow("Weight", () => style.Weight?.ToString(CultureInfo.InvariantCulture),
                v => Num(v, d => style.Weight = d is null ? null : (int)Math.Round(d.Value), changed, 100, 900)),
            new EditorRow("Color", () => style.Color,
                v => { if (!string.IsNullOrWhiteSpace(v) && !ThemeColorRef.IsRef(v) && !Rgba.TryParse(v, out _)) return "Enter #RRGGBB or @role"; style.Color = string.IsNullOrWhiteSpace(v) ? null : v.Trim(); changed(); return null; }),
            new EditorRow("Line height", () => style.LineHeight?.ToString("0.##", CultureInfo.InvariantCulture),
                v => Num(v, d => style.LineHeight = d, changed, 0.8, 3.0)),
            new EditorRow("Based on", () => style.BasedOn,
                v => { style.BasedOn = string.IsNullOrWhiteSpace(v) ? null : v.Trim(); changed(); return null; },
                "Parent style id"),
        ];
    }

    public TextStyle Style { get; }
    public string Name => Style.Name;
    public IReadOnlyList<EditorRow> Fields { get; }

    /// <summary>
    /// Parses invariant-culture numbers and applies them only within [min, max]; blank text stores
    /// null, meaning inherit.
    /// </summary>
    private static string? Num(string? text, Action<double?> set, Action changed, double min, double max)
    {
        // Blank input also counts as an edit: the value is cleared and changed runs.
        if (string.IsNullOrWhiteSpace(text)) { set(null); changed(); return null; }
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return "Enter a number";
        // Bounds are inclusive and checked before rounding, so a Size step of 12.4 passes and
        // rounds to 12, while 12.6 is rejected. The message trims to two decimals, e.g. "Between
        // 0.8 and 3".
        if (d < min || d > max) return $"Between {min:0.##} and {max:0.##}";
        set(d); changed(); return null;
    }
}
