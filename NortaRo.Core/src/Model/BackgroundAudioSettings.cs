namespace NortaRo.Core.Model;

using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
/// Authored background-audio rules for the published course.
/// </summary>
public sealed class BackgroundAudioSettings : ObservableObject
{
    /// <summary>
    /// Never null: the setter turns null into an empty array, so Tracks.Count and IsEnabled cannot
    /// throw.
    /// </summary>
    private IReadOnlyList<string> _tracks = Array.Empty<string>();
    private double _volume = 0.35;
    private double _fadeSeconds = 1.5;
    private double _duckLevel = 0.25;
    private bool _loop = true;
    private bool _duckUnderMedia = true;
    private bool _showToggle = true;

    /// <summary>Ordered package paths of the media assets to play. Empty = off.</summary>
    public IReadOnlyList<string> Tracks
    {
        get => _tracks;
        set => SetProperty(ref _tracks, value ?? Array.Empty<string>());
    }

    /// <summary>Playback gain, 0..1.</summary>
    public double Volume
    {
        get => _volume;
        // NaN and infinities fall back to the 0.35 default before clamping, and 1.4 is stored as
        // 1.
        set => SetProperty(ref _volume, Math.Clamp(double.IsFinite(value) ? value : 0.35, 0, 1));
    }

    /// <summary>Fade length in seconds, 0..10.</summary>
    public double FadeSeconds
    {
        get => _fadeSeconds;
        // A non-finite length becomes 0, which means no fade, and 12 is stored as 10.
        set => SetProperty(ref _fadeSeconds, Math.Clamp(double.IsFinite(value) ? value : 0, 0, 10));
    }

    /// <summary>Whether playback starts over after the last track.</summary>
    public bool Loop
    {
        get => _loop;
        set => SetProperty(ref _loop, value);
    }

    /// <summary>
    /// Lower the volume while other media plays.
    /// </summary>
    public bool DuckUnderMedia
    {
        get => _duckUnderMedia;
        set => SetProperty(ref _duckUnderMedia, value);
    }

    /// <summary>Fraction of <see cref="Volume"/> kept while ducked, 0..1.</summary>
    public double DuckLevel
    {
        get => _duckLevel;
        // The ducked gain is Volume × DuckLevel. With the defaults that is 0.35 × 0.25 = 0.0875.
        set => SetProperty(ref _duckLevel, Math.Clamp(double.IsFinite(value) ? value : 0.25, 0, 1));
    }

    /// <summary>Show the speaker control.</summary>
    public bool ShowToggle
    {
        get => _showToggle;
        set => SetProperty(ref _showToggle, value);
    }

    /// <summary>
    /// Derived, never serialized: true when there is at least one track.
    /// </summary>
    [JsonIgnore]
    public bool IsEnabled => Tracks.Count > 0;
}
