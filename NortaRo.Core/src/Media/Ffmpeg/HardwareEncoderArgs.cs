using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Turns a finished software-encode argument list into its hardware-encoder equivalent, for
/// AppSettings -> HardwareVideoEncoder. Only the H.264 operations use this - every export ffmpeg runs is encoded as
/// H.264. Single-GPU assumption: a dual-GPU machine may route via an integrated adapter and report it slower.
/// </summary>
public static class HardwareEncoderArgs
{
    /// <summary>
    /// Hardware first: NVENC -> AMF -> QSV. Poor routing yields a false report only - the probe verifies each candidate.
    /// </summary>
    public static readonly IReadOnlyList<HardwareVideoEncoder> ProbeOrder =
    [
        HardwareVideoEncoder.Nvenc,
        HardwareVideoEncoder.Amf,
        HardwareVideoEncoder.Qsv,
    ];

    /// <summary>Frames encoded by one probe run - enough to open a session and emit output.</summary>
    public const int ProbeFrames = 10;

    /// <summary>How much more CRF a CQP hardware encode gets to buy back the bitrate software bought with rate-control freedom.</summary>
    public const int QualityOffset = 2;

    /// <summary>The ffmpeg <c>-c:v</c> codec name; <see cref="HardwareVideoEncoder.Off"/> is software x264.</summary>
    public static string CodecName(HardwareVideoEncoder encoder) => encoder switch
    {
        HardwareVideoEncoder.Nvenc => "h264_nvenc",
        HardwareVideoEncoder.Qsv => "h264_qsv",
        HardwareVideoEncoder.Amf => "h264_amf",
        _ => "libx264",
    };

    /// <summary>Human-readable provenance for logs and the settings dialog.</summary>
    public static string DisplayName(HardwareVideoEncoder encoder) => encoder switch
    {
        HardwareVideoEncoder.Nvenc => "NVIDIA NVENC (h264_nvenc)",
        HardwareVideoEncoder.Qsv => "Intel Quick Sync (h264_qsv)",
        HardwareVideoEncoder.Amf => "AMD AMF (h264_amf)",
        _ => "Software (libx264)",
    };

    /// <summary>
    /// Markers of ffmpeg failures that stem from a busy encoder rather than from the machine's capability: a busy encode
    /// service is not evidence the GPU lacks H.264 encode, and must not poison the cached capability. NVENC reports
    /// device contention as <c>OpenEncodeSessionEx failed: out of memory</c>.
    /// </summary>
    private static readonly string[] TransientMarkers =
    [
        "OpenEncodeSessionEx failed: out of memory",
        "AMF_OUT_OF_MEMORY",
        "AMF_INPUT_FULL",
        "AMF_RESOURCE_BUSY",
        "MFX_ERR_DEVICE_BUSY",
        "MFX_ERR_MEMORY_ALLOC",
    ];

    /// <summary>
    /// <c>true</c> when an ffmpeg stderr tail carries a known busy / out-of-sessions marker - the verdict for THIS
    /// attempt must not be trusted or cached.
    /// </summary>
    public static bool IsTransientFailure(string? stderr)
    {
        // A null or empty stderr never counts as transient, so the failure is treated as a real
        // capability verdict.
        if (string.IsNullOrEmpty(stderr)) return false;
        foreach (string marker in TransientMarkers)
        {
            // A case-insensitive match catches the markers whatever casing the driver uses.
            if (stderr.Contains(marker, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    /// <summary>
    /// <c>true</c> when <paramref name="args"/> software-encodes H.264 - an export always does; the audio- and
    /// stream-copy operations never contain this codec, so they are left untouched.
    /// </summary>
    public static bool UsesSoftwareH264(IReadOnlyList<string> args) => IndexOfX264(args) >= 0;

    /// <summary>
    /// Rebuilds <paramref name="args"/> with the machine's hardware encoder in place of <c>libx264</c>, preserving
    /// every other setting the export asked for. <c>null</c> when <paramref name="encoder"/> is
    /// <see cref="HardwareVideoEncoder.Off"/> or the list is not an x264 encode.
    /// </summary>
    /// <remarks>
    /// The CRF and profile are read off the argument tail the builder wrote - never re-derived from the project - so a
    /// rewrite can only ever agree with what the software path would have encoded.
    /// </remarks>
    public static List<string>? Rewrite(IReadOnlyList<string> args, HardwareVideoEncoder encoder)
    {
        // Off returns null so the caller keeps the software arguments unchanged.
        if (encoder == HardwareVideoEncoder.Off) return null;
        int codec = IndexOfX264(args);
        if (codec < 0) return null;

        // 23 is used when no -crf follows the codec or its value does not parse.
        int crf = 23;
        string? profile = null;

        // The scan starts after the "-c:v libx264" pair and eats option/value pairs. The first
        // option outside the recognised set stops it and is copied through. Example: [-i, in,
        // -c:v, libx264, -preset, superfast, -crf, 20, -c:a, aac, out] gives codec=2, crf=20 and
        // tail=8, rebuilt as -i in, the block, then -c:a aac out.
        int tail = codec + 2;
        // Requiring tail + 1 keeps a trailing lone argument, such as the output path, out of the
        // scan.
        while (tail + 1 < args.Count)
        {
            string option = args[tail];
            if (option == "-crf")
            {
                if (int.TryParse(args[tail + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                    crf = value;
            }
            else if (option == "-profile:v")
            {
                profile = args[tail + 1];
            }
            else if (option is not ("-preset" or "-pix_fmt" or "-tune"))
            {
                break;
            }
            tail += 2;
        }

        var rebuilt = new List<string>(args.Count + 8);
        for (int i = 0; i < codec; i++) rebuilt.Add(args[i]);
        rebuilt.AddRange(EncoderBlock(encoder, crf, profile));
        for (int i = tail; i < args.Count; i++) rebuilt.Add(args[i]);
        return rebuilt;
    }

    /// <summary>
    /// The hardware encoder block: the codec and its knobs, plus the <c>-profile:v</c> pair when a profile was given.
    /// </summary>
    /// <remarks>
    /// Preset and tune are re-derived rather than lifted from the x264 flags (<c>-preset superfast</c>,
    /// <c>-tune fastdecode</c>), which a vendor encoder rejects. What survives is the delivery contract: 4:2:0 8-bit
    /// output (<c>-pix_fmt</c>) and the profile.
    /// <para>
    /// The central quality knob then moves into each vendor's quality mode at CRF + <see cref="QualityOffset"/>: CQP on
    /// AMF, global quality on QSV and CQ with no bitrate target on NVENC. Encoder lookahead is deliberately not
    /// requested - it multiplies session memory and can trigger the very out-of-memory failures this switch exists to avert.
    /// </para>
    /// </remarks>
    public static List<string> EncoderBlock(HardwareVideoEncoder encoder, int crf, string? profile)
    {
        // Clamp after offsetting: a payload carrying -crf 200 must not reach NVENC as -cq 202.
        int q = Math.Clamp(crf + QualityOffset, 1, 51);
        // The invariant culture keeps the number as plain ASCII digits whatever the machine
        // locale.
        string quantizer = q.ToString(CultureInfo.InvariantCulture);

        List<string> block;
        switch (encoder)
        {
            case HardwareVideoEncoder.Nvenc:
                block =
                [
                    "-c:v", "h264_nvenc",
                    "-preset", "p5",
                    "-rc", "vbr",
                    "-cq", quantizer,
                    "-b:v", "0",
                    "-pix_fmt", "yuv420p",
                ];
                break;
            case HardwareVideoEncoder.Qsv:
                // nv12 and yuv420p are both 4:2:0 8-bit and differ only in plane layout, so QSV
                // and AMF keep the same delivery format as NVENC.
                block =
                [
                    "-c:v", "h264_qsv",
                    "-preset", "veryslow",
                    "-global_quality", quantizer,
                    "-bf", "3",
                    "-b_strategy", "1",
                    "-adaptive_i", "1",
                    "-adaptive_b", "1",
                    "-pix_fmt", "nv12",
                ];
                break;
            case HardwareVideoEncoder.Amf:
                block =
                [
                    "-c:v", "h264_amf",
                    "-quality", "balanced",
                    "-rc", "cqp",
                    "-qp_i", quantizer,
                    "-qp_p", quantizer,
                    "-qp_b", quantizer,
                    "-pix_fmt", "nv12",
                ];
                break;
            default:
                // Off never reaches here (Rewrite returns null); fall back to x264 rather than emit nothing.
                block = ["-c:v", "libx264", "-preset", "medium",
                         "-crf", crf.ToString(CultureInfo.InvariantCulture), "-pix_fmt", "yuv420p"];
                break;
        }
        // The profile pair always comes last in the block, after pix_fmt.
        if (profile is not null) block.AddRange(["-profile:v", profile]);
        return block;
    }

    /// <summary>
    /// One disposable probe encode: a synthetic clip pushed through the candidate block, so the verdict rests on
    /// encoder behaviour, never on the machine's recorded driver inventory.
    /// </summary>
    public static List<string> ProbeEncode(HardwareVideoEncoder encoder, string output)
    {
        // -nostdin keeps the probe from waiting on console input, and -y lets it overwrite a stale
        // probe file. The lavfi testsrc2 source needs no input file.
        var args = new List<string>
        {
            "-hide_banner", "-nostdin", "-y", "-loglevel", "error",
            "-f", "lavfi", "-i", "testsrc2=size=320x240:rate=25",
            "-frames:v", ProbeFrames.ToString(CultureInfo.InvariantCulture),
        };
        // A probe always runs at CRF 23, so quantizer 25, with no profile.
        args.AddRange(EncoderBlock(encoder, 23, null));
        // A full path keeps the output location independent of the process working directory.
        args.Add(Path.GetFullPath(output));
        return args;
    }

    /// <summary>
    /// A probe decode: roll an encoded file's first video stream through the null muxer. A clean exit shows the encoded
    /// stream decodes end to end, not merely that the encoder accepted its options.
    /// </summary>
    public static List<string> ProbeDecode(string input) =>
    [
        "-hide_banner", "-nostdin",
        "-i", Path.GetFullPath(input),
        "-map", "0:v:0",
        "-f", "null", "-",
    ];

    /// <summary>
    /// Frames the decoder emitted according to the last <c>frame=N</c> progress line in the stderr tail, or <c>null</c>
    /// when the tail carries no such line.
    /// </summary>
    public static int? DecodedFrames(string stderr)
    {
        // The last match is used, since the stderr tail holds several successive progress lines.
        // Example: "frame=    5 ... frame=   10" gives 10.
        MatchCollection matches = Regex.Matches(stderr ?? string.Empty, @"frame=\s*(\d+)");
        return matches.Count == 0
            ? null
            : int.Parse(matches[^1].Groups[1].Value, CultureInfo.InvariantCulture);
    }

    private static int IndexOfX264(IReadOnlyList<string> args)
    {
        // The bound keeps the value read at i + 1 in range. The index returned is the option's
        // position, not its value's, and only the first matching pair counts.
        for (int i = 0; i + 1 < args.Count; i++)
        {
            string option = args[i];
            if ((option == "-c:v" || option == "-vcodec") && args[i + 1] == "libx264") return i;
        }
        return -1;
    }
}
