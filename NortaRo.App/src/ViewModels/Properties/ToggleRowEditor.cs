using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>A row of toggle buttons, each bound to a shared bool.</summary>
public sealed class ToggleRowEditor : PropertyEditor
{
    public ObservableCollection<ToggleItem> Items { get; } = new();

    public ToggleRowEditor(string label)
        : base(label)
    {
    }

    protected override void RefreshValue()
    {
        foreach (var item in Items)
            item.Refresh();
    }
}

public sealed class ToggleItem : ObservableObject
{
    private Func<bool?> _read;
    private Action<bool> _write;

    /// <summary>
    /// The read delegate may return null for indeterminate, and the write delegate always receives
    /// a definite bool.
    /// </summary>
    public ToggleItem(string text, string? icon, string? tooltip, Func<bool?> read, Action<bool> write)
    {
        _read = read;
        _write = write;

        Text = text;
        Icon = icon;
        Tooltip = tooltip;
        // Set here so that an object initializer's Style replaces it, because init runs after the
        // constructor.
        Style = "Normal";
    }

    public string Text { get; }

    public string? Icon { get; }

    public string? Tooltip { get; }

    /// <summary>The button's style name; "Normal" unless set.</summary>
    public string? Style { get; init; }

    private bool? _isChecked;

    /// <summary>Three-state: null when the read value is indeterminate; setting null
    /// writes true.</summary>
    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            // A null from the three-state cycle is written as true. The checkbox then shows the
            // re-read value, not the value it was set to.
            _write(value ?? true);
            Refresh();
        }
    }

    public void Refresh()
    {
        // The backing field only ever holds the model's value, never what the UI last set.
        _isChecked = _read();
        OnPropertyChanged(nameof(IsChecked));
    }
}
