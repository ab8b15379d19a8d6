using System.Globalization;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Editing;

/// <summary>One audio edit operation, applied non-destructively.
/// <para>All fields optional: default = no change.</para>
/// <para>Cuts and fades share the same visual model: the audio strip on the preview (and thumbnail) strip.</para></summary>
public sealed record AudioEditSpec
{
    /// <summary>
    /// Pieces, imported files and untouched checks all come from this list.
    /// </summary>
    public required MediaEditList Cuts { get; init; }

    /// <summary>The clean-up enhancement applied when the user clicks the Clean Up button (<see cref="WithCleanUp"/>).</summary>
    public AudioEditSpec WithCleanUp() => this with { NoiseReduction = true, NoiseReductionDb = CleanUpNoiseReductionDb, Normalize = true };

    /// <summary>The noise reduction amount (dB) applied by <see cref="WithCleanUp"/>.</summary>
    public const double CleanUpNoiseReductionDb = 12;

    /// <summary>
    /// True once both flags are set, whatever NoiseReductionDb is.
    /// </summary>
    public bool IsCleanedUp => NoiseReduction && Normalize;

    /// <summary>Static gain in dB.</summary>
    public double GainDb { get; init; }

    /// <summary>Fade-in duration (seconds, applied with the <c>afade</c> filter).</summary>
    public double FadeIn { get; init; }

    /// <summary>Fade-out duration in seconds (<c>afade</c>; with silence removal the <c>areverse</c> + <c>afade</c> trick).</summary>
    public double FadeOut { get; init; }

    /// <summary>Loudness normalize (<c>loudnorm</c>) in the chain.</summary>
    public bool Normalize { get; init; }

    /// <summary>Noise reduction (<c>afftdn</c>).</summary>
    public bool NoiseReduction { get; init; }

    /// <summary>Noise reduction (<c>afftdn</c>) amount in dB.</summary>
    public double NoiseReductionDb { get; init; } = 12;

    /// <summary>Remove silences (<c>silenceremove</c>).</summary>
    public bool RemoveSilence { get; init; }

    /// <summary>Silence threshold in dB for the silence removal.</summary>
    public double SilenceThresholdDb { get; init; } = -45;

    /// <summary>Minimum silence duration in seconds before silence removal cuts it.</summary>
    public double SilenceMinSeconds { get; init; } = 0.6;

    /// <summary>Speed (0.25-4), done in the filter domain: the <c>atempo</c> chain (speed, no pitch) or <c>asetrate+aresample</c> (pitch).</summary>
    public double Speed { get; init; } = 1;

    public const double MinSpeed = 0.25, MaxSpeed = 4;

    /// <summary>Speed & pitch: true = the speed change also shifts the pitch (asetrate).</summary>
    public bool ChangePitch { get; init; }

    // --- Equalizer (broad bass/mid/treble shelves/ peaks, in dB; 0 = unchanged) ---
    public double BassDb { get; init; }
    public double MidDb { get; init; }
    public double TrebleDb { get; init; }

    /// <summary>The maximum specified for the <c>bass</c>/<c>equalizer</c>/<c>treble</c> gain — the inspector's knob range.</summary>
    public const double MaxEqDb = 12;

    /// <summary>Bass shelf corner, mid peak and treble shelf corner (Hz).</summary>
    public const double BassHz = 100, MidHz = 1000, TrebleHz = 4000;

    /// <summary>The named starting points (bass / mid / treble dB): flat, a clearer voice, less rumble, less hiss,
    /// warmer, brighter, telephone.</summary>
    public static IReadOnlyList<(string Name, double Bass, double Mid, double Treble)> EqualizerPresets { get; } =
    [
        ("Flat", 0, 0, 0),
        ("Clearer voice", -3, 2, 4),
        ("Less rumble", -10, 0, 0),
        ("Less hiss", 0, 0, -8),
        ("Warmer", 4, 0, -3),
        ("Brighter", 0, 0, 5),
        ("Telephone", -12, 6, -12),
    ];

    public AudioEditSpec WithEqualizerPreset(string name)
    {
        var p = EqualizerPresets.FirstOrDefault(p => p.Name == name);
        // An unknown name yields a default tuple with a null Name, and the spec is returned
        // unchanged.
        return p.Name is null ? this : this with { BassDb = p.Bass, MidDb = p.Mid, TrebleDb = p.Treble };
    }

    /// <summary>De-esser amount 0-1 (tames sibilance on spoken voice); <c>deesser</c>.</summary>
    public double DeEss { get; init; }

    public bool HasDeEsser => DeEss > 1e-9;

    /// <summary>Even-out (dynamics) amount 0-1: an <c>acompressor</c> — softer sections up, loud ones down.</summary>
    public double EvenOut { get; init; }

    public bool HasEvenOut => EvenOut > 1e-9;

    public bool HasEqualizer => Math.Abs(BassDb) > 1e-9 || Math.Abs(MidDb) > 1e-9 || Math.Abs(TrebleDb) > 1e-9;

    /// <summary>
    /// Values within 1e-9 of neutral count as unchanged, so rounding noise alone never forces a
    /// re-encode.
    /// </summary>
    public bool IsNoOp(double sourceLength) => Cuts.IsUntouched(sourceLength)
        && Math.Abs(GainDb) < 1e-9 && FadeIn <= 0 && FadeOut <= 0
        && !Normalize && !NoiseReduction && !RemoveSilence && Math.Abs(Speed - 1) < 1e-9 && !HasEqualizer && !HasDeEsser && !HasEvenOut;

    /// <summary>Result times are exact only without silence removal, which shortens the audio by its content.</summary>
    public bool HasExactTimes => !RemoveSilence;

    public IMediaTimeMap TimeMap => new EditListTimeMap(Cuts, Speed);
    /// <summary>
    /// A non-positive speed is treated as 1 to avoid dividing by zero or flipping the sign.
    /// </summary>
    public double ResultLength => Cuts.Length / (Speed > 0 ? Speed : 1);
}

/// <summary>Audio edit → a single FFmpeg <c>-filter_complex</c> graph.</summary>
public static class AudioEditArgs
{
    public static List<string> Build(string input, string output, AudioEditSpec spec, int sampleRate, int channels)
    {
        var args = new List<string>
        {
            "-hide_banner", "-nostdin", "-y", "-loglevel", "error",
            "-progress", "pipe:1", "-nostats", "-i", Path.GetFullPath(input) // main input is always stream 0
        };
        foreach (var f in spec.Cuts.ImportedFiles)
        {
            // Each import is added in ImportedFiles order; Graph relies on this order for its
            // input indices.
            args.AddRange(["-i", Path.GetFullPath(f)]); // main input keeps index 0; each added file gets 1, 2, …
        }

        args.AddRange(["-filter_complex", Graph(spec, sampleRate, channels), "-map", "[out]", "-vn"]);
        args.AddRange(FfmpegArgs.AudioCodecArgs(Path.GetExtension(output).ToLowerInvariant()));
        // faststart moves the index to the start of an .m4a file.
        if (Path.GetExtension(output).Equals(".m4a", StringComparison.OrdinalIgnoreCase))
        {
            args.AddRange(["-movflags", "+faststart"]);
        }

        args.Add(Path.GetFullPath(output));
        return args;
    }

    /// <summary>The audio graph -> a single labelled output (<c>[out]</c>): the cuts (and the silenced/ added sections) are
    /// joined by <c>concat</c>, then silence removal -> noise reduction -> equalizer -> de-esser -> even-out -> speed
    /// -> gain -> normalize -> fades.</summary>
    public static string Graph(AudioEditSpec spec, int sampleRate, int channels)
    {
        var inv = CultureInfo.InvariantCulture;
        // A non-positive sample rate falls back to 44100, and any channel count above 1 is treated
        // as stereo.
        var rate = sampleRate > 0 ? sampleRate : 44100;
        var layout = channels <= 1 ? "mono" : "stereo";
        // concat needs every input on the same sample rate and layout, so each piece is formatted
        // the same; despite the name the layout is mono for one channel or less.
        var toStereo = $"aformat=sample_rates={rate}:channel_layouts={layout}"; // every piece on one format for concat
        var pieces = spec.Cuts.Pieces;
        var imports = spec.Cuts.ImportedFiles;
        var g = new System.Text.StringBuilder();
        for (var i = 0; i < pieces.Count; i++)
        {
            var p = pieces[i];
            if (p.IsAdded)
            {
                // Added sections are generated silence of the piece's length, so they need no
                // input stream.
                g.Append(string.Create(inv, $"anullsrc=r={rate}:cl={layout}:d={Num(p.Length)},{toStereo}[p{i}];"));
                continue;
            }

            if (p.Kind == PieceKind.Imported)
            {
                // Input index is 1 plus the file's position in ImportedFiles, matching the order
                // the -i arguments were added in Build; a file not in the list gives index 0, the
                // main input.
                var idx = 1 + imports.ToList().FindIndex(f => string.Equals(f, p.File, StringComparison.OrdinalIgnoreCase));
                // The piece is padded with silence then trimmed to its timeline length, so an
                // import shorter than its slot still fills it exactly and concat stays aligned.
                g.Append(string.Create(inv, $"[{idx}:a]atrim=start={Num(p.SourceStart)}:end={Num(p.SourceEnd)},asetpts=PTS-STARTPTS{PieceTempo(p)},{toStereo},apad,atrim=end={Num(p.Length)}"))
                    .Append(p.HasGain ? ",volume=" + Num(p.GainDb) + "dB" : string.Empty).Append($"[p{i}];");
                continue;
            }

            g.Append(string.Create(inv, $"[0:a]atrim=start={Num(p.SourceStart)}:end={Num(p.SourceEnd)},asetpts=PTS-STARTPTS{PieceTempo(p)},{toStereo}"))
                .Append(p.Kind == PieceKind.Muted ? ",volume=0" : p.HasGain ? ",volume=" + Num(p.GainDb) + "dB" : string.Empty).Append($"[p{i}];");
        }

        // A single piece skips concat and passes through anull, so the graph always ends in one
        // labelled stream.
        g.Append(string.Concat(pieces.Select((_, i) => $"[p{i}]"))).Append(pieces.Count == 1 ? "anull" : $"concat=n={pieces.Count}:v=0:a=1");
        var chain = new List<string>();
        if (spec.RemoveSilence)
        {
            chain.Add(string.Create(inv, $"silenceremove=stop_periods=-1:stop_duration={Num(spec.SilenceMinSeconds)}:stop_threshold={Num(spec.SilenceThresholdDb)}dB"));
        }

        if (spec.NoiseReduction)
        {
            // afftdn's nr is clamped to 0.01-97 before being written.
            chain.Add(string.Create(inv, $"afftdn=nr={Num(Math.Clamp(spec.NoiseReductionDb, 0.01, 97.0))}:nf=-30"));
        }
        // Equalizer + de-esser (each only when its control is non-zero).
        chain.AddRange(Equalizer(spec));
        if (DeEsser(spec) is { } de)
        {
            chain.Add(de);
        }

        if (EvenOut(spec) is { } eo)
        {
            chain.Add(eo);
        }
        // Speed + pitch; gain, normalize and the fades follow.
        if (Math.Abs(spec.Speed - 1) > 1e-9)
        {
            // Speed is clamped to 0.25-4 here even though the property itself is not
            // range-checked.
            var s = Math.Clamp(spec.Speed, AudioEditSpec.MinSpeed, AudioEditSpec.MaxSpeed);
            if (spec.ChangePitch)
            {
                // Resampling at rate*s and declaring it as rate plays the audio s times faster
                // with pitch shifted; e.g. 44100 at 1.5 gives asetrate=66150, then back to 44100.
                chain.Add(string.Create(inv, $"asetrate={Num(rate * s)},aresample={rate}")); // pitch follows the speed
            }
            else
            {
                chain.AddRange(AtempoChain(s));
            } // tempo only
        }
        if (Math.Abs(spec.GainDb) > 1e-9)
        {
            chain.Add("volume=" + Num(spec.GainDb) + "dB");
        }
        if (spec.Normalize)
        {
            chain.Add(FfmpegArgs.Loudnorm());
        }
        if (spec.FadeIn > 0)
        {
            chain.Add("afade=t=in:st=0:d=" + Num(spec.FadeIn));
        }
        if (spec.FadeOut > 0)
        {
            // ResultLength is taken after cuts and speed, because the fade runs after the speed
            // filters in the chain.
            var t = spec.ResultLength;
            if (spec.RemoveSilence)
            {
                // Fade-out that survives silenceremove (unknown result length): reverse, fade in over 'd', reverse back.
                chain.AddRange(["areverse", "afade=t=in:st=0:d=" + Num(spec.FadeOut), "areverse"]);
            }
            else
            {
                // Without silence removal the result length is known, so the fade starts FadeOut
                // before the end, clamped at 0, and never lasts longer than the audio; e.g. length
                // 3 s and FadeOut 5 s gives st=0, d=3.
                chain.Add("afade=t=out:st=" + Num(Math.Max(0, t - spec.FadeOut)) + ":d=" + Num(Math.Min(spec.FadeOut, t)));
            }
        }

        // With no chain the joined pieces are labelled [out] directly; otherwise they go to [cat]
        // and the chain writes [out].
        g.Append('[').Append(chain.Count == 0 ? "out" : "cat").Append(']');
        return chain.Count > 0 ? g + ";[cat]" + string.Join(',', chain) + "[out]" : g.ToString();
    }

    /// <summary>The <c>equalizer</c>: a low shelf (bass), a mid peak, a high shelf (treble) — only the non-zero bands.</summary>
    public static IReadOnlyList<string> Equalizer(AudioEditSpec spec)
    {
        // Each band's gain is limited to ±MaxEqDb whatever the spec holds.
        static double G(double db) => Math.Clamp(db, -AudioEditSpec.MaxEqDb, AudioEditSpec.MaxEqDb);
        var list = new List<string>();
        if (Math.Abs(spec.BassDb) > 1e-9)
        {
            list.Add($"bass=g={Num(G(spec.BassDb))}:f={Num(AudioEditSpec.BassHz)}:t=q:w=0.7");
        }

        if (Math.Abs(spec.MidDb) > 1e-9)
        {
            list.Add("equalizer=f=" + Num(AudioEditSpec.MidHz) + ":t=o:w=1:g=" + Num(G(spec.MidDb)));
        }

        if (Math.Abs(spec.TrebleDb) > 1e-9)
        {
            list.Add($"treble=g={Num(G(spec.TrebleDb))}:f={Num(AudioEditSpec.TrebleHz)}:t=q:w=0.7");
        }

        return list; // flat = no filters = untouched by FFmpeg
    }

    /// <summary>The <c>deesser</c> (sibilance reduction; spoken voice): the amount sets the intensity (i), with a fixed
    /// mid-wide detection (m=0.5), frequency (f=0.5) and output mode (s=o); null = off.</summary>
    public static string? DeEsser(AudioEditSpec spec) => !spec.HasDeEsser
        ? null
        : "deesser=i=" + Num(Math.Clamp(spec.DeEss, 0, 1)) + ":m=0.5:f=0.5:s=o";

    /// <summary>One even-out amount → the three <c>acompressor</c> targets — threshold dB, ratio, makeup dB:
    /// 0 → -12 dB / 1.5:1 / +2 dB, 1 → -30 dB / 6:1 / +12.5 dB.</summary>
    public static (double ThresholdDb, double Ratio, double MakeupDb) EvenOutCurve(double strength)
    {
        // Strength outside 0-1 is clamped, so the curve runs from -12 dB/1.5:1 to -30 dB/6:1
        // linearly.
        var t = Math.Clamp(strength, 0.0, 1.0);
        var threshold = -12.0 - 18.0 * t;
        var ratio = 1.5 + 4.5 * t;
        // Makeup restores half the gain the compressor takes off at the threshold, capped at 18
        // dB; e.g. strength 1: 30*(1-1/6)*0.5 = 12.5 dB.
        var makeup = Math.Min(18.0, -threshold * (1.0 - 1.0 / ratio) * 0.5);
        return (threshold, ratio, makeup);
    }

    /// <summary>One even-out (dynamics) amount → the <c>acompressor</c> spec: threshold -12 dB (mild) → -30 dB (strong), ratio 1.5:1 → 6:1, makeup so quieter sections come up but loud ones still come down.</summary>
    public static string? EvenOut(AudioEditSpec spec)
    {
        static double Lin(double db) => Math.Pow(10, db / 20); // acompressor parameters are linear amplitude units, not dB
        if (!spec.HasEvenOut)
        {
            return null;
        }

        var curve = EvenOutCurve(spec.EvenOut);
        return $"acompressor=threshold={Num(Lin(curve.ThresholdDb))}:ratio={Num(curve.Ratio)}:attack=5:release=200:makeup={Num(Lin(curve.MakeupDb))}:knee=2.8";
    }

    /// <summary>One tempo step — the piece's rate when non-1, from its own speed.</summary>
    public static string PieceTempo(EditPiece p) => p.HasSpeed ? "," + string.Join(',', AtempoChain(p.Rate)) : string.Empty;

    /// <summary><c>atempo</c> accepts 0.5-2 per instance → chain the instances for extreme values.</summary>
    public static IReadOnlyList<string> AtempoChain(double speed)
    {
        var list = new List<string>();
        var rem = speed;
        // Halving while above 2 and doubling while below 0.5 leaves a remainder inside atempo's
        // 0.5-2; e.g. 3 gives atempo=2,atempo=1.5 and 0.25 gives atempo=0.5,atempo=0.5. The
        // tolerances stop an exact 2 or 0.5 from adding an extra step.
        for (; rem > 2.000000001; rem /= 2)
        {
            list.Add("atempo=2");
        }

        for (; rem < 0.499999999; rem /= 0.5)
        {
            list.Add("atempo=0.5");
        }

        list.Add("atempo=" + Num(rem));
        return list;
    }

    /// <summary>
    /// Invariant culture with up to six decimals keeps filter arguments free of locale separators;
    /// e.g. 0.6 gives "0.6", 2.0 gives "2".
    /// </summary>
    private static string Num(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);
}
