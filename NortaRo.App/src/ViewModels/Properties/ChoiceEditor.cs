using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>One option of a <see cref="ChoiceEditor"/>.</summary>
public sealed record ChoiceOption(string Label, object? Value = null, string? Icon = null)
{
    public override string ToString() => Label;
}

/// <summary>One enumerated property (Align, Behavior, Container Type,
/// Action Type, Distribution, …).</summary>
public sealed class ChoiceEditor(
    string label,
    IReadOnlyList<ChoiceOption> options,
    Func<IReadOnlyList<object?>> read,
    Action<object> write) : PropertyEditor(label)
{
    private ChoiceOption? _selected;

    public ObservableCollection<ChoiceOption> Options { get; } = new(options);

    public string Placeholder => IsMixed ? "Mixed" : "None";

    /// <summary>Finds the option for a stored value: exact match first, then
    /// a case-insensitive match for strings. Unknown non-empty values are
    /// added as options when <paramref name="addMissing"/> is set.</summary>
    internal ChoiceOption? Match(object? v, bool addMissing)
    {
        // Equals on boxed values: an enum option never matches its underlying int, and 1 never
        // matches 1.0.
        var match = Options.FirstOrDefault(o => Equals(o.Value, v))
            ?? (v is string vs ? Options.FirstOrDefault(o => o.Value is string os
                && string.Equals(os, vs, StringComparison.OrdinalIgnoreCase)) : null);
        // Null and empty values stay unmatched and show the "None" placeholder instead of adding a
        // blank option.
        if (match is null && v is not (null or "") && addMissing)
        {
            // Values outside the option list add themselves as transient
            // options so display and round-trip stay honest. Enum values
            // use Humanize, else ToString.
            var label = v is Enum e ? Humanize(e.ToString()) : v?.ToString() ?? string.Empty;
            // The added option stays in Options for this editor's lifetime, so it can also count
            // toward the searchable threshold.
            match = new ChoiceOption(label, v!);
            Options.Add(match);
        }
        return match;
    }

    // Segmented shows every option as a mutually-exclusive button instead
    // of a dropdown.
    public bool Segmented { get; init; }

    /// <summary>Compact = icon-only picker; callers supply an
    /// <see cref="ChoiceOption.Icon"/> per option.</summary>
    public bool Compact { get; init; }

    /// <summary>Font-list presentation; not rendered as the plain dropdown.</summary>
    public bool FontPreview { get; init; }

    // Searchable: caller opt-in (long font / voice / track lists) with an
    // automatic floor at 11 entries.
    public bool Searchable { get; init; }

    /// <summary>
    /// Eleven or more options always become searchable, for example once added options push a list
    /// of 10 past the limit.
    /// </summary>
    public bool IsSearchable => Searchable || Options.Count > 10;
    /// <summary>Segmented rows are their own affordance (mutually-exclusive
    /// buttons) and shouldn't also render the ComboBox template.</summary>
    public bool IsDropdown => !Segmented && !FontPreview;

    public ChoiceOption? Selected
    {
        get => _selected;
        set
        {
            // Reference comparison: choosing an equal-valued but separate option instance still
            // writes.
            if (value is null || ReferenceEquals(value, _selected)) return;
            write(value.Value);
            Refresh();
        }
    }

    /// <summary>Enum options from all declared values, labelled by
    /// <paramref name="label"/> when provided, else humanised names.</summary>
    public static IReadOnlyList<ChoiceOption> EnumOptions<TEnum>(Func<TEnum, string>? label = null) where TEnum : struct, Enum
        => Enum.GetValues<TEnum>().Select(v => new ChoiceOption(label?.Invoke(v)
            ?? Humanize(v.ToString())!, v)).ToList();

    // Same, with a per-option icon.
    public static IReadOnlyList<ChoiceOption> EnumOptions<TEnum>(Func<TEnum, string>? label,
        Func<TEnum, string?> icon) where TEnum : struct, Enum
        => Enum.GetValues<TEnum>().Select(v => new ChoiceOption(label?.Invoke(v)
            ?? Humanize(v.ToString())!, v, icon(v))).ToList();

    /// <summary>Turns member names like FadeIn into "Fade in": a space and
    /// a lower-case letter where an upper-case letter follows a non-upper
    /// one.</summary>
    public static string Humanize(string s)
    {
        StringBuilder sb = new();
        for (int i = 0; i < s.Length; i++)
        {
            // Consecutive capitals stay together: "HTMLPage" becomes "HTMLPage", and "FadeIn"
            // becomes "Fade in".
            if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1]))
                sb.Append(' ').Append(char.ToLowerInvariant(s[i]));
            else sb.Append(s[i]);
        }
        return sb.ToString();
    }

    protected override void RefreshValue()
    {
        var (v, mixed) = Common(read());
        IsMixed = mixed;
        // addMissing makes stored values outside the list display as themselves instead of reading
        // as empty.
        _selected = mixed ? null : Match(v, addMissing: true);
        OnPropertyChanged(nameof(Selected));
        OnPropertyChanged(nameof(Placeholder));
    }
}
