/*
 * Reads, measures, trims, fades and downmixes WAV files through NAudio readers and writers. Every
 * entry point that takes a path goes through Open, which checks the file and turns library
 * failures into AudioException. Trim turns times into block-aligned byte offsets with ClampRange
 * and BytePosition, then streams the range in block-sized chunks. Peaks and ToMono16 stream whole
 * files and decode each frame's samples with Sample, so memory use does not grow with file length.
 */
using NAudio.Wave;

namespace NortaRo.Core.Media;

/// <summary>
/// Small audio utilities for the PCM WAV files the pipeline produces.
/// </summary>
public static class AudioTools
{
    /// <summary>
    /// The largest WAV file, in bytes, the tools will open.
    /// </summary>
    public const long MaxFileBytes = 500_000_000;

    /// <summary>Clamps a trim range into [0, total] with start before end and a minimum length.</summary>
    public static (TimeSpan Start, TimeSpan End) ClampRange(TimeSpan start, TimeSpan end,
        TimeSpan total, TimeSpan? minLength = null)
    {
        // The range is never allowed to be shorter than this; 10 ms is the default.
        var min = minLength ?? TimeSpan.FromMilliseconds(10);
        // A file with no duration yields an empty range rather than a clip.
        if (total <= TimeSpan.Zero) return (TimeSpan.Zero, TimeSpan.Zero);
        // A reversed range is swapped, so the result always has start at or before end.
        if (end < start) (start, end) = (end, start);
        start = Clamp(start, TimeSpan.Zero, total);
        end = Clamp(end, TimeSpan.Zero, total);
        if (end - start < min)
        {
            // keep the range a valid clip when the caller collapses it
            if (total <= min) return (TimeSpan.Zero, total);
            // The range is widened forward if there is room, otherwise pulled back from the end.
            // For example, with total 5 s, start = end = 4.995 s and min 10 ms, 5.005 s exceeds
            // total, so the result is 4.99 s to 5 s.
            if (start + min <= total) end = start + min;
            else { end = total; start = total - min; }
        }
        return (start, end);
    }

    private static TimeSpan Clamp(TimeSpan v, TimeSpan lo, TimeSpan hi)
        => v < lo ? lo : v > hi ? hi : v;

    /// <summary>The byte position of a time, aligned to whole blocks.</summary>
    public static long BytePosition(WaveFormat format, TimeSpan t)
    {
        // Rounds to the nearest byte and then drops any partial block, so a position never splits
        // a frame. For example, at 176400 bytes/s with BlockAlign 4, 10 µs gives 1.764, which
        // rounds to 2 and then drops to 0.
        long raw = (long)Math.Round(t.TotalSeconds * format.AverageBytesPerSecond);
        return raw - (raw % format.BlockAlign);
    }

    /// <summary>The file's duration.</summary>
    /// <exception cref="AudioException">The file is not a readable WAV file.</exception>
    public static TimeSpan Duration(string path)
    {
        using var reader = Open(path);
        return reader.TotalTime;
    }

    private static WaveFileReader Open(string path)
    {
        try
        {
            // refuse oversized input before reading a byte
            var info = new FileInfo(path);
            // Existence and size are checked through FileInfo, so an oversized file is refused
            // without being opened.
            if (!info.Exists)
                throw new AudioException("The audio file does not exist.");
            if (info.Length > MaxFileBytes)
                throw new AudioException("The audio file is too large.");
            // 44 bytes is the size of the canonical RIFF/WAVE header with no data.
            if (info.Length < 44)
                throw new AudioException("The file is too short to be a WAV file.");
            var reader = new WaveFileReader(path);
            // Both values are later used as divisors and moduli, so zero or negative values would
            // cause division by zero or a broken chunk size.
            if (reader.WaveFormat.BlockAlign <= 0 || reader.WaveFormat.AverageBytesPerSecond <= 0)
            {
                // The reader is released before throwing, because the caller never receives it.
                reader.Dispose();
                throw new AudioException("Unsupported WAV format.");
            }
            return reader;
        }
        catch (AudioException) { throw; }
        catch (Exception ex) when (ex is FormatException or IOException or ArgumentException
                                       or InvalidDataException or InvalidOperationException)
        {
            // Only the listed exception types are wrapped; any other exception reaches the caller
            // unchanged.
            throw new AudioException($"The file is not a readable WAV file ({ex.Message}).", ex);
        }
    }

    /// <summary>
    /// Writes the [<paramref name="start"/>,<paramref name="end"/>] range of the WAV as a new WAV,
    /// optionally fading the first and last <paramref name="fade"/>.
    /// </summary>
    public static TimeSpan Trim(string input, string output, TimeSpan start, TimeSpan end,
        TimeSpan? fade = null)
    {
        // Writing to the input while it is being read would overwrite its own source, so matching
        // full paths are refused, ignoring case.
        if (string.Equals(Path.GetFullPath(input), Path.GetFullPath(output),
                StringComparison.OrdinalIgnoreCase))
            throw new AudioException("The output must be a different file.");
        using var reader = Open(input);
        var (from, to) = ClampRange(start, end, reader.TotalTime);
        long from0 = BytePosition(reader.WaveFormat, from);
        // The end is capped at the data length in case rounding in BytePosition goes past the last
        // byte.
        long to0 = Math.Min(reader.Length, BytePosition(reader.WaveFormat, to));
        if (to0 <= from0) throw new AudioException("The selected range is empty.");

        reader.Position = from0;
        using var writer = new WaveFileWriter(output, reader.WaveFormat);
        // Holds a quarter second rounded down to whole blocks, plus one more block so the buffer
        // is never empty for very low byte rates. For example, 176400 / 4 = 44100 bytes, plus 4
        // gives 44104.
        var buf = new byte[reader.WaveFormat.AverageBytesPerSecond / 4
                           / reader.WaveFormat.BlockAlign * reader.WaveFormat.BlockAlign
                         + reader.WaveFormat.BlockAlign];
        long remaining = to0 - from0;
        long total = remaining;
        // Fades are only applied to 16-bit PCM, because ApplyFade16 decodes samples only in that
        // layout. For any other format fadeBytes is 0 and the fade is skipped.
        long fadeBytes = fade is { } f && reader.WaveFormat.Encoding == WaveFormatEncoding.Pcm
                        && reader.WaveFormat.BitsPerSample == 16
            ? BytePosition(reader.WaveFormat, f) : 0;
        while (remaining > 0)
        {
            int want = (int)Math.Min(buf.Length, remaining);
            // Reads are cut to whole blocks, so the fade loop and the writer never get a partial
            // frame.
            int read = reader.Read(buf, 0, want - (want % reader.WaveFormat.BlockAlign));
            // Stops early if the file ends before the range does.
            if (read <= 0) break;
            if (fadeBytes > 0)
                ApplyFade16(buf, read, reader.WaveFormat, total - remaining, total, fadeBytes);
            writer.Write(buf, 0, read);
            remaining -= read;
        }
        // The returned length is based on the bytes actually written, which can be shorter than
        // the requested range.
        return TimeSpan.FromSeconds((double)writer.Length
                                    / reader.WaveFormat.AverageBytesPerSecond);
    }

    private static void ApplyFade16(byte[] buf, int count, WaveFormat fmt,
        long offset, long total, long fadeBytes)
    {
        for (int b = 0; b + fmt.BlockAlign <= count; b += fmt.BlockAlign)
        {
            long pos = offset + b;
            double gain = 1.0;
            // The gain rises linearly from the clip's start and falls linearly toward its end. For
            // example, with fadeBytes 1000, a block at position 250 gets gain 0.25.
            if (pos < fadeBytes) gain = (double)pos / fadeBytes;
            else if (total - pos < fadeBytes) gain = (double)(total - pos) / fadeBytes;
            if (gain >= 1.0) continue;
            for (int ch = 0; ch < fmt.Channels; ch++)
            {
                int i = b + ch * 2;
                // Decodes a little-endian signed 16-bit sample, scales it, and writes it back low
                // byte first.
                short v = (short)Math.Round((short)(buf[i] | (buf[i + 1] << 8)) * gain);
                buf[i] = (byte)(v & 0xFF);
                buf[i + 1] = (byte)((v >> 8) & 0xFF);
            }
        }
    }

    /// <summary>The overview waveform: peak amplitude per bucket across all channels,
    /// streamed so memory stays bounded for long narrations.</summary>
    public static float[] Peaks(string path, int buckets)
    {
        // The bucket count is clamped to 1 through 4096, so an invalid request still returns a
        // usable array.
        buckets = Math.Clamp(buckets, 1, 4096);
        using var reader = Open(path);
        var fmt = reader.WaveFormat;
        int bytes = fmt.BitsPerSample / 8;
        if (bytes is < 1 or > 4) throw new AudioException("Unsupported sample size.");
        long frames = reader.Length / fmt.BlockAlign;
        var peaks = new float[buckets];
        if (frames == 0) return peaks;
        // Leftover frames go into the last bucket. For example, with 10 frames and 4 buckets,
        // perBucket is 2, and frames 6 to 9 all go to bucket 3.
        long perBucket = Math.Max(1, frames / buckets);
        var buf = new byte[fmt.BlockAlign * 4096];
        long frame = 0;
        int read;
        while ((read = reader.Read(buf, 0, buf.Length)) > 0)
        {
            for (int f = 0; f + fmt.BlockAlign <= read; f += fmt.BlockAlign, frame++)
            {
                int bucket = (int)Math.Min(buckets - 1, frame / perBucket);
                for (int ch = 0; ch < fmt.Channels; ch++)
                {
                    float v = Math.Abs(Sample(buf, f + ch * bytes, fmt));
                    if (v > peaks[bucket]) peaks[bucket] = v;
                }
            }
        }
        return peaks;
    }

    private static float Sample(byte[] b, int o, WaveFormat f) => f.BitsPerSample switch
    {
        8 => (b[o] - 128) / 128f,
        16 => (short)(b[o] | (b[o + 1] << 8)) / 32768f,
        24 => ((b[o] << 8 | b[o + 1] << 16 | b[o + 2] << 24) >> 8) / 8388608f,
        32 when f.Encoding == WaveFormatEncoding.IeeeFloat =>
            Math.Clamp(BitConverter.ToSingle(b, o), -1f, 1f),
        32 => BitConverter.ToInt32(b, o) / 2147483648f,
        _ => 0f,
    };

    /// <summary>Peak level (0..1) of a 16-bit PCM buffer.</summary>
    public static float Level16(byte[] buffer, int count)
    {
        int max = 0;
        // A trailing odd byte is ignored because it cannot form a whole sample.
        for (int i = 0; i + 1 < count; i += 2)
        {
            short s = (short)(buffer[i] | (buffer[i + 1] << 8));
            int v = Math.Abs((int)s);
            if (v > max) max = v;
        }
        // The division maps -32768 to exactly 1; Min keeps the result within 0 to 1.
        return Math.Min(1f, max / 32768f);
    }

    /// <summary>Downmixes any PCM/float WAV to 16-bit mono by averaging the channels.</summary>
    public static void ToMono16(string input, string output)
    {
        using var reader = Open(input);
        var fmt = reader.WaveFormat;
        if (fmt.Encoding != WaveFormatEncoding.Pcm && fmt.Encoding != WaveFormatEncoding.IeeeFloat
            || fmt.BitsPerSample is not (8 or 16 or 24 or 32))
            throw new AudioException("Only PCM and float WAV files can be converted.");
        var target = new WaveFormat(fmt.SampleRate, 16, 1);
        using var writer = new WaveFileWriter(output, target);
        int bytes = fmt.BitsPerSample / 8;
        var buf = new byte[fmt.BlockAlign * 4096];
        // Holds 4096 mono 16-bit frames, matching the 4096 frames that buf holds, so a full read
        // always fits.
        var outBuf = new byte[8192];
        int n;
        while ((n = reader.Read(buf, 0, buf.Length)) > 0)
        {
            int o = 0;
            for (int f = 0; f + fmt.BlockAlign <= n; f += fmt.BlockAlign)
            {
                float sum = 0;
                for (int ch = 0; ch < fmt.Channels; ch++)
                    sum += Sample(buf, f + ch * bytes, fmt);
                // The channel values are averaged and then scaled to 16 bits; the clamp catches
                // overshoot caused by rounding.
                short v = (short)Math.Clamp(Math.Round(sum / fmt.Channels * 32767),
                    short.MinValue, short.MaxValue);
                outBuf[o++] = (byte)(v & 0xFF);
                outBuf[o++] = (byte)((v >> 8) & 0xFF);
            }
            writer.Write(outBuf, 0, o);
        }
    }
}
