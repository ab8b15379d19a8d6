/*
 * A bindable row for a voice list. The descriptive strings and catalog voice are fixed at
 * construction; Status is the only mutable value and raises PropertyChanged on every set, even
 * when the value is unchanged.
 */
using NortaRo.Core.Media.Speech;

namespace NortaRo.App.Views;

public sealed class VoiceRow(
    string key,
    string language,
    string name,
    string quality,
    string size,
    PiperCatalogVoice voice) : System.ComponentModel.INotifyPropertyChanged
{
    private string _status = string.Empty;

    public string Key { get; } = key;
    public string Language { get; } = language;
    public string Name { get; } = name;
    public string Quality { get; } = quality;
    public string Size { get; } = size;
    public PiperCatalogVoice Voice { get; } = voice;

    public string Status
    {
        get => _status;
        set
        {
            _status = value;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Status)));
        }
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
}
