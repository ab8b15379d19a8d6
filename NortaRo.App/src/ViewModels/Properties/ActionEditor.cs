using System.ComponentModel;
using System.Windows.Input;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>A strip of command buttons with an optional read-only info line.</summary>
public sealed class ActionEditor : PropertyEditor
{
    private string? _info;

    public IReadOnlyList<ActionButton> Buttons { get; init; } = Array.Empty<ActionButton>();

    public ActionEditor(string label)
        : base(label)
    {
    }

    /// <summary>The read-only line beneath the buttons; null hides it.</summary>
    public string? Info
    {
        get => _info;
        private set => SetProperty(ref _info, value);
    }

    public Func<string?>? ReadInfo { get; init; }

    /// <summary>
    /// A missing ReadInfo leaves Info null, which hides the line.
    /// </summary>
    protected override void RefreshValue()
        => Info = ReadInfo?.Invoke();
}

/// <summary>A labelled button bound to a command; Primary selects the large button form
/// over an inline one.</summary>
public sealed record ActionButton(string Text, ICommand Command, string? Icon = null, bool Primary = false): INotifyPropertyChanged
{
    /// <summary>
    /// Never raises: the record's values are fixed, and the interface only satisfies bindings that
    /// expect it.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged { add { } remove { } }
}
