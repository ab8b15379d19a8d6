using System.Buffers.Binary;
using System.Globalization;
using System.Linq;

namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Mixes a short generated click into the audio at each recorded click time,
/// so the viewer hears each recorded action.
/// </summary>
public static class ClickSounds
{
    /// <summary>
    /// The most clicks mixed into one track.
    /// </summary>
    public const int MaxClicks = 300;

    /// <summary>
    /// Clicks closer together than this to the previous kept one are dropped.
    /// </summary>
    public const double MinGapSeconds = 0.08;

    /// <summary>
    /// Length of one generated tick, in seconds.
    /// </summary>
    public const double TickSeconds = 0.06;

    /// <summary>
    /// Sample rate of the generated tick.
    /// </summary>
    public const int SampleRate = 48000;

    /// <summary>
    /// Arithmetic giving a small hardware-click tick, as an ffmpeg expression.
    /// </summary>
    public const string TickFormula = "0.35*sin(2*PI*1900*t)*exp(-t*110)+0.18*sin(2*PI*4300*t)*exp(-t*180)";

    /// <summary>
    /// The click times to play: ascending, inside the track, at least
    /// MinGapSeconds apart, at most MaxClicks.
    /// </summary>
    /// <param name="clicks">Raw recorded click times.</param>
    /// <param name="duration">Duration of the final video, in seconds.</param>
    public static IReadOnlyList<double> Times(IEnumerable<RecordedClick> clicks, double duration)
    {
        // Sorted into ascending order before filtering, so the gap test only ever compares against
        // the latest kept time.
        List<double> kept = [];
        foreach (double time in clicks.Select(c => c.Seconds).Where(double.IsFinite)
            .Where(t => t >= 0 && (duration <= 0 || t < duration)).Order())
        {
            // Compared with the last kept time rather than the last raw one, so a run of clicks
            // 0.05 s apart keeps 0.00, 0.10, 0.20 and so on, not just the first.
            if (kept.Count > 0 && time - kept[^1] < MinGapSeconds)
                continue;
            kept.Add(time);
            // The cap applies after gap filtering, so the 300 kept are the earliest spaced clicks,
            // not the earliest raw ones.
            if (kept.Count == MaxClicks)
                break;
        }
        return kept;
    }

    /// <summary>
    /// A filter_complex graph mixing the clicks into the first input's audio,
    /// or into silence when it has none; null when there are no clicks to mix.
    /// </summary>
    /// <param name="times">Click times, in seconds.</param>
    /// <param name="hasAudio">Whether the first input has an audio stream.</param>
    /// <param name="duration">Duration of the track, used when there is none.</param>
    public static string? Graph(IReadOnlyList<double> times, bool hasAudio, double duration)
        => Graph(times, hasAudio ? "[0:a]" : null, duration);

    /// <summary>
    /// A filter_complex graph mixing the clicks into <paramref name="baseLabel"/>'s
    /// audio: the preceding stream's label, or null to start from silence over
    /// <paramref name="duration"/> seconds. Null too when there is nothing to do.
    /// </summary>
    public static string? Graph(IReadOnlyList<double> times, string? baseLabel, double duration)
    {
        // Without a base stream and with no positive duration, anullsrc would have no length to
        // trim to, so no graph is built.
        if (times.Count == 0 || baseLabel is null && duration <= 0)
            return null;

        // Both the base and each tick are brought to 48 kHz so that amix receives matching rates.
        List<string> parts =
        [
            baseLabel is null
                ? $"anullsrc=r={SampleRate}:cl=stereo,atrim=duration={F(duration)}[cbase]"
                : $"{baseLabel}aresample={SampleRate}[cbase]",
            $"aevalsrc=exprs='{TickFormula}':s={SampleRate}:d={F(TickSeconds)},aformat=channel_layouts=stereo" +
                (times.Count > 1 ? $",asplit={times.Count}" + string.Concat(Enumerable.Range(0, times.Count).Select(i => $"[ct{i}]")) : "[ct0]"),
        ];

        // adelay takes whole milliseconds; for example, a click at 1.2345 s becomes 1235 ms, and
        // all=1 delays both channels.
        for (int i = 0; i < times.Count; i++)
            parts.Add($"[ct{i}]adelay={(long)Math.Round(times[i] * 1000)}:all=1[cd{i}]");

        // duration=first keeps the mix as long as the base track, and normalize=0 stops amix from
        // lowering the base volume as more inputs are added.
        parts.Add("[cbase]" + string.Concat(Enumerable.Range(0, times.Count).Select(i => $"[cd{i}]")) +
            $"amix=inputs={times.Count + 1}:duration=first:dropout_transition=0:normalize=0[a]");

        return string.Join(";", parts);
    }

    /// <summary>
    /// A 16-bit mono 48 kHz wav containing one tick.
    /// </summary>
    public static byte[] TickWav()
    {
        // At 48000 Hz a 0.06 s tick is 2880 samples, or 5760 data bytes after the 44-byte header.
        int samples = (int)Math.Round(SampleRate * TickSeconds);
        byte[] wav = new byte[44 + samples * 2];
        Span<byte> header = wav;
        "RIFF"u8.CopyTo(header);
        // The RIFF size counts everything after the first 8 bytes.
        BinaryPrimitives.WriteInt32LittleEndian(header[4..], wav.Length - 8);
        "WAVEfmt "u8.CopyTo(header[8..]);
        BinaryPrimitives.WriteInt32LittleEndian(header[16..], 16);
        BinaryPrimitives.WriteInt16LittleEndian(header[20..], 1);
        BinaryPrimitives.WriteInt16LittleEndian(header[22..], 1);
        BinaryPrimitives.WriteInt32LittleEndian(header[24..], SampleRate);
        BinaryPrimitives.WriteInt32LittleEndian(header[28..], SampleRate * 2);
        BinaryPrimitives.WriteInt16LittleEndian(header[32..], 2);
        BinaryPrimitives.WriteInt16LittleEndian(header[34..], 16);
        "data"u8.CopyTo(header[36..]);
        BinaryPrimitives.WriteInt32LittleEndian(header[40..], samples * 2);
        for (int i = 0; i < samples; i++)
        {
            double t = i / (double)SampleRate;
            // Every sample index here stays below TickSeconds, so the zero branch is never
            // reached.
            double v = t < TickSeconds ? Tick(t) : 0;
            // Clamping before scaling keeps the short conversion in range; the tick's peak stays
            // under 0.53.
            BinaryPrimitives.WriteInt16LittleEndian(header[(44 + i * 2)..], (short)Math.Round(Math.Clamp(v, -1, 1) * short.MaxValue));
        }
        return wav;
    }

    /// <summary>
    /// Instantaneous displacement of the tick placed at time zero.
    /// </summary>
    public static double Tick(double t) => 0.35 * Math.Sin(2 * Math.PI * 1900 * t) * Math.Exp(-t * 110)
        + 0.18 * Math.Sin(2 * Math.PI * 4300 * t) * Math.Exp(-t * 180);

    /// <summary>
    /// Invariant culture keeps a dot decimal separator, so ffmpeg can parse the value under any
    /// locale.
    /// </summary>
    private static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);
}
