namespace NortaRo.Core.Model;

public sealed class CuePoint : ModelObject
{
    private string _name = "Cue Point";
    public string Name { get => _name; set => SetProperty(ref _name, value); }

    /// <summary>Cue time in seconds on the slide timeline.</summary>
    private double _time;
    /// <summary>
    /// Negative times are clamped to 0, so a cue never sits before the slide starts; -1.5 is stored
    /// as 0.
    /// </summary>
    public double Time { get => _time; set => SetProperty(ref _time, Math.Max(0, value)); }
}
