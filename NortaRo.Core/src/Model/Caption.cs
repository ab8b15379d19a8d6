namespace NortaRo.Core.Model;

using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

/// <summary>
/// One line of caption text shown during a time slice of the slide timeline.
/// </summary>
public sealed class CaptionCue : ModelObject
{
    private double _start;
    /// <summary>
    /// A new cue spans 0 to 2 seconds.
    /// </summary>
    private double _end = 2;
    private string _text = string.Empty;
    private string? _speaker;

    /// <summary>Start, in seconds from the slide's beginning.</summary>
    public double Start
    {
        get => _start;
        set => SetProperty(ref _start, Math.Max(0, value));
    }

    /// <summary>End, in seconds from the slide's beginning.</summary>
    public double End
    {
        get => _end;
        // Start and End are clamped independently, so End may sit below Start. Duration reports 0
        // for such a cue.
        set => SetProperty(ref _end, Math.Max(0, value));
    }

    /// <summary>
    /// The caption line.
    /// </summary>
    public string Text
    {
        get => _text;
        set => SetProperty(ref _text, value ?? string.Empty);
    }

    /// <summary>Optional speaker label.</summary>
    public string? Speaker
    {
        get => _speaker;
        // Blank or whitespace-only speakers are stored as null, so an empty label never shows.
        set => SetProperty(ref _speaker, string.IsNullOrWhiteSpace(value) ? null : value);
    }

    [JsonIgnore]
    public double Duration => Math.Max(0, End - Start);
}

/// <summary>
/// A timed set of caption cues in one language.
/// </summary>
public sealed class CaptionTrack : ModelObject
{
    private string _language = "en";
    private string _label = "English";

    /// <summary>Language tag; blank falls back to "en".</summary>
    public string Language
    {
        get => _language;
        // Trimmed, so " fr " is stored as "fr".
        set => SetProperty(ref _language, string.IsNullOrWhiteSpace(value) ? "en" : value.Trim());
    }

    /// <summary>Display name of the track.</summary>
    public string Label
    {
        get => _label;
        // Null becomes empty. Unlike Language, there is no default name.
        set => SetProperty(ref _label, value ?? string.Empty);
    }

    public ObservableCollection<CaptionCue> Cues { get; set; } = new();
}
