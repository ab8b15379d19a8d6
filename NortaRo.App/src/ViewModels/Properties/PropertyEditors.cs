using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>A collapsible group of editors.</summary>
public sealed partial class PropertySection : ObservableObject
{
    /// <summary>Default expand/collapse state: sections listed in
    /// <see cref="FoldedByDefault"/> start collapsed; the session's
    /// per-section memory wins over this default.</summary>
    public static bool DefaultExpanded(string key)
        => !FoldedByDefault.Contains(key);

    /// <summary>
    /// Keys compare ordinally, so a section key must match its entry here exactly, case included,
    /// to start folded.
    /// </summary>
    public static IReadOnlySet<string> FoldedByDefault { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        // Fill / effects
        "fshadow", "freflection", "fglow",
        "fsoftedges", "fcorner", "fcolumns",
        // Text / paragraph / font
        "scrop", "pindent", "ptabs",
        "pspacing", "fontspacing", "fonteffects",
        "fontlanguage", "bulleted", "numbered",
        // Player / Questions / LMS / Responsive / Labels
        "player.seek", "player.input", "player.window",
        "player.branding", "player.panels", "player.captions",
        "player.labels", "player.audio", "qnew",
        "qtimer", "lms.advanced", "proj.lms.lrs",
        "resp.landscape", "resp.text", "resp.boxes",
        "labels.panels", "labels.quiz", "labels.media",
        "labels.messages", "labels.other",
        // Effects + Accessibility + Tooltip + ButtonSet + Sign
        "effects", "a11y", "tooltip", "buttonset", "sign",
        // Chroma / Web Sandbox / Marker label
        "chroma",
        "websandbox", "markerlabel",
        // Project
        "project",
        // Root
        "root",
        // Slide transition
        "transition",
        // Presenter text
        "notes",
    };

    /// <summary>
    /// The field initialiser is overwritten in the constructor; writing the field directly skips
    /// OnIsExpandedChanged, so building a section never stores anything in SectionMemory.
    /// </summary>
    [ObservableProperty] private bool _isExpanded = true;

    /// <summary>Section-level visibility.</summary>
    [ObservableProperty] private bool _isVisible = true;

    /// <summary>
    /// Every user toggle is recorded per key, so later sections with the same key reopen in the
    /// state the user last chose.
    /// </summary>
    partial void OnIsExpandedChanged(bool value)
    {
        if (!_transient)
            SectionMemory.Set(Key, value);
    }

    /// <summary>A programmatic expand/collapse must not overwrite the
    /// user's saved per-section expansion — guard flag consumed by
    /// <see cref="OnIsExpandedChanged"/>.</summary>
    private bool _transient;

    /// <summary>
    /// Expands or collapses without recording the change. The flag is cleared only after the
    /// assignment returns, so a throwing change handler would leave later user toggles unrecorded.
    /// </summary>
    public void SetExpandedTransient(bool value)
    {
        _transient = true;
        IsExpanded = value;
        _transient = false;
    }
    public ObservableCollection<PropertyEditor> Editors { get; } = new();
    public string? Icon { get; init; }
    public string Header { get; }
    public string Key { get; }

    public PropertySection(string header, string key)
    {
        Header = header;
        Key = key;
        // Key is assigned before this call and before the memory lookup below, because both read
        // it.
        Icon = SectionIcons.For(key);
        // Session memory beats the fold default.
        _isExpanded = SectionMemory.TryGet(key) ?? DefaultExpanded(key);
    }

    public PropertySection Add(PropertyEditor e)
    {
        // Null editors are ignored, so builders can chain Add with editors that may not exist for
        // this selection.
        if (e is not null) Editors.Add(e);
        return this;
    }
}

/// <summary>
/// One property row: a label over a control, an "overridden" marker and
/// reset. Editors REFLECT the selection and WRITE through the facet they
/// were built with; same-value writes are suppressed.
/// </summary>
public abstract partial class PropertyEditor : ObservableObject
{
    // ── Live-drag transaction ──
    // A scrub runs between BeginScrub and EndScrub; EndGesture fires once
    // at the end of the gesture, never per tick.

    public static bool Scrubbing { get; private set; }

    /// <summary>
    /// Scrubbing is static, so one drag marks every editor as scrubbing until some editor calls
    /// EndScrub.
    /// </summary>
    public static void BeginScrub() => Scrubbing = true;

    /// <summary>
    /// Clears the shared flag first, then runs this row's EndGesture once, so the whole drag counts
    /// as one gesture.
    /// </summary>
    public void EndScrub()
    {
        Scrubbing = false;
        EndGesture?.Invoke();
    }

    public Action? EndGesture { get; init; }

    public string? ValidationMessage
    {
        get => _validationMessage;
        set => SetProperty(ref _validationMessage, value);
    }

    public bool IsFilteredOut
    {
        get => _filteredOut;
        set => SetProperty(ref _filteredOut, value);
    }

    public bool IsFolded
    {
        get => _isFolded;
        set => SetProperty(ref _isFolded, value);
    }

    private bool _isMixed;
    private bool _isOverridden;
    private string? _overrideInfo;
    private string? _validationMessage;
    private bool _filteredOut;
    private bool _isFolded;

    protected PropertyEditor(string label)
    {
        Label = label;
    }

    public string Label { get; }
    public string? Hint { get; init; }
    public string? Icon { get; init; }

    /// <summary>True when the selection's values for this field differ.</summary>
    public bool IsMixed { get => _isMixed; protected set => SetProperty(ref _isMixed, value); }

    /// <summary>Override marker: this object carries a local value, as
    /// reported by <see cref="OverrideProbe"/>.</summary>
    public bool IsOverridden
    {
        get => _isOverridden;
        private set => SetProperty(ref _isOverridden, value);
    }

    /// <summary>True when nothing is overridden locally and
    /// <see cref="InheritedProbe"/> reports the inherited value in effect.</summary>
    public bool IsInherited { get => _isInherited; private set => SetProperty(ref _isInherited, value); }
    private bool _isInherited;

    /// <summary><see cref="IsInherited"/> probe — same shape as
    /// <see cref="OverrideProbe"/>.</summary>
    public Func<bool>? InheritedProbe { get; init; }

    /// <summary>A short source for the override marker's tooltip ("set
    /// explicitly", "border differs").</summary>
    public string? OverrideInfo { get => _overrideInfo; private set => SetProperty(ref _overrideInfo, value); }

    /// <summary>Reports whether the selection overrides this value and
    /// where the value comes from.</summary>
    public Func<(bool Overridden, string? Source)>? OverrideProbe { get; init; }

    public Action? ResetAction { get; init; }

    /// <summary>False when this editor can't apply to the current selection;
    /// the row is greyed out rather than removed. Set from
    /// <see cref="DisabledProbe"/>.</summary>
    public bool IsEnabled { get => _isEnabled; private set => SetProperty(ref _isEnabled, value); }
    private bool _isEnabled = true;

    /// <summary>Tooltip line explaining the disabled state. Null when
    /// <see cref="IsEnabled"/> is true.</summary>
    public string? DisabledReason { get => _disabledReason; private set => SetProperty(ref _disabledReason, value); }
    private string? _disabledReason;

    /// <summary>The disabled-state probe: returns the reason, or null when
    /// the editor applies. Rows without a probe stay enabled.</summary>
    public Func<string?>? DisabledProbe { get; set; }

    /// <summary>Re-read value + mixed + override source from the
    /// selection.</summary>
    public void Refresh()
    {
        // The value is re-read before any probe runs, so the probes see the values just written.
        RefreshValue();
        // The probe runs AFTER RefreshValue so it sees the new values.
        var disabled = DisabledProbe?.Invoke();
        DisabledReason = disabled;
        // An empty string still counts as a reason and disables the row; only null enables it.
        IsEnabled = disabled is null;
        // Without an OverrideProbe the marker and its source keep their previous values and are
        // not cleared.
        if (OverrideProbe is { } ov)
        {
            var (overridden, source) = ov();
            IsOverridden = overridden;
            OverrideInfo = source;
        }
        // Inherited only when nothing overrides locally.
        IsInherited = !IsOverridden && (InheritedProbe?.Invoke() ?? false);
    }

    /// <summary>Raises change notification for every property.</summary>
    internal void NotifyAllChanged() => OnPropertyChanged(string.Empty);

    /// <summary>Runs the row's <see cref="ResetAction"/>.</summary>
    [RelayCommand]
    private void Reset() => ResetAction?.Invoke();

    protected abstract void RefreshValue();

    /// <summary>The shared "is the selection unanimous" reduction:
    /// first value vs all, else mixed.</summary>
    protected static (T? Value, bool Mixed) Common<T>(IReadOnlyList<T> values)
    {
        // An empty selection reads as the default value and not mixed, so editors show blank
        // rather than "Mixed".
        if (values.Count == 0) return (default, false);
        var first = values[0];
        // Uses default equality, so doubles that differ only by rounding noise count as mixed.
        return values.Skip(1).All(v => EqualityComparer<T>.Default.Equals(v, first))
            ? (first, false)
            : (default, true);
    }
}
