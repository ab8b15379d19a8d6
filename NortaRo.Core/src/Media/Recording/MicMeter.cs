namespace NortaRo.Core.Media.Recording;

/// <summary>What the microphone check says about the level it heard.</summary>
public enum MicVerdict { Listening, Silent, Quiet, Good, Loud, Waiting = Listening }

/// <summary>
/// Watches the microphone level while it is being checked, and judges it.
/// Pure: nothing here opens the microphone. The recorder feeds in level
/// reports and calls <see cref="Tick"/> once per reported time, so "how long
/// the level has been like this" means seconds, whatever the report interval is.
/// </summary>
public sealed class MicMeter
{
    /// <summary>Below this everything reads silent, so the scale has a bottom.</summary>
    public const double FloorDb = -60;

    /// <summary>How long the level must be heard before it is judged.</summary>
    public const double HoldSeconds = 2;

    /// <summary>Below this the check reads silent.</summary>
    public const double SilentDb = -50;
    /// <summary>Below this the check reads quiet.</summary>
    public const double QuietDb = -30;
    /// <summary>At or above this the check reads loud.</summary>
    public const double LoudDb = -1;

    readonly object _gate = new();
    readonly Queue<(double Seconds, double Peak)> _recent = new();
    double _pending;  // highest peak reported since the last Tick
    double _now;
    double _level;
    bool _heard;

    /// <summary>The bar's height, 0 to 1, falling back slowly like a peak meter.</summary>
    public double Level { get { lock (_gate) return _level; } }

    /// <summary>Loudest of the last two seconds, in dBFS: the hold the verdict reads.</summary>
    public double HoldDb { get { lock (_gate) { var m = _recent.Count == 0 ? 0 : _recent.Max(r => r.Peak); return ToDb(m); } } }

    /// <summary>Silent, Quiet, Good or Loud — once <see cref="HoldSeconds"/> have passed.</summary>
    public MicVerdict Verdict
    {
        get
        {
            bool settled;
            // No verdict until at least one report has come in and HoldSeconds of ticks have
            // passed.
            lock (_gate) settled = _heard && _now >= HoldSeconds;
            if (!settled) return MicVerdict.Listening;
            double db = HoldDb;
            // -40 dBFS reads Quiet, -1 reads Loud and -20 reads Good. An empty window reads as -61
            // dBFS, which is Silent.
            return db < SilentDb ? MicVerdict.Silent
                : db < QuietDb ? MicVerdict.Quiet
                : db >= LoudDb ? MicVerdict.Loud : MicVerdict.Good;
        }
    }

    /// <summary>What to do about each verdict, or nothing to say yet.</summary>
    public static string? Advice(MicVerdict verdict) => verdict switch
    {
        MicVerdict.Silent => "No sound: check that the microphone is on and not muted.",
        MicVerdict.Quiet => "Too quiet: move closer or turn the microphone up in Windows.",
        MicVerdict.Good => "Good level.",
        MicVerdict.Loud => "Too loud: the sound clips. Move back or turn the microphone down.",
        _ => null,
    };

    /// <summary>One level report. Several can arrive between two Ticks; the
    /// loudest is kept.</summary>
    public void Report(double peak)
    {
        if (double.IsNaN(peak)) return;
        // Peaks are clamped to 0..1, so anything over full scale reads as 0 dBFS.
        lock (_gate) { _pending = Math.Max(_pending, Math.Clamp(peak, 0, 1)); _heard = true; }
    }

    /// <summary>The report interval has ended: remember it and make progress.</summary>
    public void Tick(double seconds)
    {
        lock (_gate)
        {
            _now += Math.Max(0, seconds);
            // A tick with no report between gives a peak of 0, which counts as silence.
            _recent.Enqueue((_now, _pending));
            while (_recent.Count > 0 && _recent.Peek().Seconds < _now - HoldSeconds) _recent.Dequeue();
            double target = Fraction(_pending);
            // The bar rises at once and falls slowly, so a peak is still visible
            // a moment later; the falling speed does not depend on the interval.
            _level = target >= _level ? target : Math.Max(target, _level - 2 *1.0 * Math.Max(0, seconds));
            _pending = 0;
        }
    }

    public void Reset()
    {
        lock (_gate) { _recent.Clear(); _pending = 0; _now = 0; _level = 0; _heard = false; }
    }

    /// <summary>dBFS for a linear peak; true silence has no log, so it gets a floor.</summary>
    public static double ToDb(double peak) => peak > 1e-9 ? 20 * Math.Log10(peak) : FloorDb - 1;

    /// <summary>Where <paramref name="peak"/> sits on the bar, from the floor to 0 dBFS.</summary>
    public static double Fraction(double peak) => Math.Clamp((ToDb(peak) - FloorDb) / -FloorDb, 0, 1);

    /// <summary>
    /// The index, among <paramref name="waveInNames"/>, of the device called
    /// <paramref name="name"/>: an exact match first, otherwise a listed name of
    /// at least 8 characters that <paramref name="name"/> starts with, as listed
    /// names may be cut short. -1 when nothing matches.
    /// </summary>
    public static int MatchDevice(string? name, IReadOnlyList<string> waveInNames)
    {
        if (string.IsNullOrWhiteSpace(name)) return -1;
        for (int i = 0; i < waveInNames.Count; i++)
            if (string.Equals(waveInNames[i], name, StringComparison.OrdinalIgnoreCase)) return i;
        for (int i = 0; i < waveInNames.Count; i++)
            if (waveInNames[i].Length >= 8 && name.StartsWith(waveInNames[i], StringComparison.OrdinalIgnoreCase)) return i;
        return -1;
    }
}
