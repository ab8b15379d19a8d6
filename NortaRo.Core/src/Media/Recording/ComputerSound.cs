using System.Buffers.Binary;
using System.Globalization;

namespace NortaRo.Core.Media.Recording;

/// <summary>
/// The audio format of the computer's own sound: sixteen or twenty-four bit
/// integer PCM, or thirty-two bit floats, at the device's own sample rate
/// and channel count.
/// </summary>
public sealed record ComputerSoundFormat(int SampleRate, int Channels, int BitsPerSample, bool IsFloat)
{
    /// <summary>Bytes per frame across all channels.</summary>
    public int BlockAlign => Channels * BitsPerSample / 8;

    /// <summary>
    /// Float audio is only accepted as 32-bit, which is the only float size Header can describe.
    /// </summary>
    public bool IsValid => SampleRate is >= 1000 and <= 384000
        && Channels is >= 1 and <= 8
        && BitsPerSample is 16 or 24 or 32
        && (!IsFloat || BitsPerSample == 32);
}

/// <summary>
/// A wav track captured on this machine, written from the buffers handed
/// here. Seconds are measured against a clock the caller owns rather than
/// the wall clock, which keeps this track and the other recorder tracks
/// comparable and lets a whole part be thrown away when it could not begin.
/// </summary>
public sealed class ComputerSoundTrack : IDisposable
{
    private const int HeaderBytes = 44;

    public ComputerSoundTrack(string path, ComputerSoundFormat format, IRecorderClock clock)
    {
        if (!format.IsValid)
            throw new ArgumentException("Unsupported sound format.", nameof(format));
        Format = format;
        Path = path;
        _clock = clock;
        _block = format.BlockAlign;
        // The file is opened with read/write access because DiscardPart and CloseCore shrink it
        // and Finish rewrites the header.
        _file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        // A placeholder header with zero sizes is written first; Finish overwrites it once the
        // final length is known.
        _file.Write(Header(format, 0));
    }

    public string Path { get; }

    public ComputerSoundFormat Format { get; }

    /// <summary>Seconds of sound the track will contain once finished.</summary>
    public double Seconds
    {
        get { lock (_gate) return _written / (double)_block / Format.SampleRate; }
    }

    public bool IsOpen { get { lock (_gate) return _open; } }

    private readonly IRecorderClock _clock;
    private readonly FileStream _file;
    private readonly int _block;
    private bool _open;
    /// <summary>
    /// The clock reading taken at Open; frames written since then are compared against elapsed
    /// clock time.
    /// </summary>
    private TimeSpan _openedAt;
    private long _segmentStart;
    private long _partStart;
    private long _written;
    private bool _finished;
    private readonly object _gate = new();

    /// <summary>
    /// Begin a part: close any open segment and remember where the part starts.
    /// </summary>
    public void BeginPart()
    {
        lock (_gate)
        {
            if (_finished)
                return;
            // A segment still open is closed at the current clock time, so the new part begins on
            // a length that matches the clock.
            if (_open)
                CloseCore(_clock.Now - _openedAt);
            // Saving _written here marks how far DiscardPart rolls back to.
            _partStart = _written;
        }
    }

    /// <summary>
    /// Throw the part away, for when it could not begin: the frames it wrote
    /// are dropped.
    /// </summary>
    public void DiscardPart()
    {
        lock (_gate)
        {
            if (_finished)
                return;
            _open = false;
            _written = _partStart;
            // The file is cut back and the write position is moved to the new end, so later frames
            // overwrite the discarded ones.
            _file.SetLength(HeaderBytes + _written);
            _file.Position = HeaderBytes + _written;
        }
    }

    /// <summary>Start accepting frames.</summary>
    public void Open()
    {
        lock (_gate)
        {
            if (_finished || _open)
                return;
            _open = true;
            _openedAt = _clock.Now;
            _segmentStart = _written;
        }
    }

    /// <summary>
    /// Stop accepting frames and pad or trim the segment to its real length.
    /// </summary>
    public void Close(TimeSpan length)
    {
        lock (_gate)
        {
            if (_finished || !_open)
                return;
            CloseCore(length);
        }
    }

    /// <summary>
    /// Append <paramref name="count"/> bytes of device frames, padding with
    /// silence when they lag the clock and keeping only the newest frames
    /// when they run ahead of it, by more than Slack.
    /// </summary>
    public void Write(byte[] buffer, int count)
    {
        ArgumentNullException.ThrowIfNull(buffer);
        lock (_gate)
        {
            if (_finished || !_open || count <= 0)
                return;
            // Only whole frames are kept; for example, 1001 bytes of stereo 16-bit audio (4-byte
            // frames) becomes 1000.
            count = Math.Min(count, buffer.Length) / _block * _block;
            if (count == 0)
                return;
            long due = BytesFor(_clock.Now - _openedAt);
            long at = _written - _segmentStart;
            long slack = BytesFor(Slack);
            // When the frames fall more than Slack behind the clock, enough silence is inserted
            // first that this buffer ends exactly at the due position.
            if (at + count < due - slack)
                Silence(due - count - at);
            else if (at + count > due + slack)
            {
                // When the frames run ahead, only enough of the buffer's tail is kept to reach due
                // + Slack; older frames are dropped.
                long keep = Math.Max(0, due + slack - at) / _block * _block;
                if (keep == 0)
                    return;
                // The kept bytes come from the end of the buffer, so the newest audio survives.
                _file.Write(buffer, count - (int)keep, (int)keep);
                _written += keep;
                return;
            }
            _file.Write(buffer, 0, count);
            _written += count;
        }
    }

    /// <summary>Close any open segment, then write the final header sizes.</summary>
    public void Finish()
    {
        lock (_gate)
        {
            if (_finished)
                return;
            if (_open)
                CloseCore(_clock.Now - _openedAt);
            // Set before closing the stream, so every later call returns early instead of touching
            // a disposed file.
            _finished = true;
            // The length is set again here because CloseCore may have padded or trimmed the file
            // just before.
            _file.SetLength(HeaderBytes + _written);
            _file.Position = 0;
            _file.Write(Header(Format, _written));
            _file.Flush();
            _file.Dispose();
        }
    }

    public void Dispose() => Finish();

    private void CloseCore(TimeSpan length)
    {
        _open = false;
        // A negative length counts as zero, so the whole segment is trimmed away.
        long due = BytesFor(length < TimeSpan.Zero ? TimeSpan.Zero : length);
        long at = _written - _segmentStart;
        if (at < due)
            Silence(due - at);
        else if (at > due)
        {
            // Trimming only ever removes bytes from this segment, never from earlier ones, since
            // due is measured from _segmentStart.
            _written = _segmentStart + due;
            _file.SetLength(HeaderBytes + _written);
            _file.Position = HeaderBytes + _written;
        }
    }

    /// <summary>
    /// Rounded to whole frames before multiplying, so the result is always a multiple of the block
    /// size.
    /// </summary>
    private long BytesFor(TimeSpan span) => (long)Math.Round(span.TotalSeconds * Format.SampleRate) * _block;

    private void Silence(long bytes)
    {
        // Any partial frame is dropped, so the data stays aligned to frames.
        bytes = bytes / _block * _block;
        if (bytes <= 0)
            return;
        Span<byte> zero = stackalloc byte[4096];
        zero.Clear();
        for (long left = bytes; left > 0;)
        {
            // Each write is capped at the largest whole-frame multiple that fits in 4096 bytes.
            int step = (int)Math.Min(left, zero.Length / _block * _block);
            _file.Write(zero[..step]);
            left -= step;
        }
        _written += bytes;
    }

    /// <summary>
    /// How far frames may drift from the event clock before the track is
    /// padded or trimmed.
    /// </summary>
    public static readonly TimeSpan Slack = TimeSpan.FromMilliseconds(60);

    /// <summary>
    /// A canonical wav header for PCM or float of the given format. The data
    /// size is clamped below two gigabytes so the header stays valid.
    /// </summary>
    public static byte[] Header(ComputerSoundFormat format, long dataBytes)
    {
        // Capped at int.MaxValue minus 44 so the RIFF size field does not overflow; a longer
        // recording keeps a header that understates its size.
        int size = (int)Math.Min(dataBytes, int.MaxValue - HeaderBytes);
        byte[] wav = new byte[HeaderBytes];
        Span<byte> header = wav;
        "RIFF"u8.CopyTo(header);
        BinaryPrimitives.WriteInt32LittleEndian(header[4..], size + HeaderBytes - 8);
        "WAVEfmt "u8.CopyTo(header[8..]);
        BinaryPrimitives.WriteInt32LittleEndian(header[16..], 16);
        // A format code of 3 marks IEEE float and 1 marks integer PCM.
        BinaryPrimitives.WriteInt16LittleEndian(header[20..], (short)(format.IsFloat ? 3 : 1));
        BinaryPrimitives.WriteInt16LittleEndian(header[22..], (short)format.Channels);
        BinaryPrimitives.WriteInt32LittleEndian(header[24..], format.SampleRate);
        BinaryPrimitives.WriteInt32LittleEndian(header[28..], format.SampleRate * format.BlockAlign);
        BinaryPrimitives.WriteInt16LittleEndian(header[32..], (short)format.BlockAlign);
        BinaryPrimitives.WriteInt16LittleEndian(header[34..], (short)format.BitsPerSample);
        "data"u8.CopyTo(header[36..]);
        BinaryPrimitives.WriteInt32LittleEndian(header[40..], size);
        return wav;
    }
}

/// <summary>
/// Facts about the computer's own sound: the device name it is shown and
/// stored under, and the graph mixing it under the recorded audio.
/// </summary>
public static class ComputerSound
{
    /// <summary>
    /// The name of the computer's own sound as a recording device.
    /// </summary>
    public const string DeviceName = "Sound from this computer (speakers and headphones)";

    /// <summary>
    /// The graph mixing input <paramref name="input"/>'s audio under the
    /// recorded audio of input 0: both are resampled to 48 kHz stereo and
    /// padded or trimmed to <paramref name="duration"/>.
    /// Labelled output <paramref name="output"/>.
    /// </summary>
    public static string Graph(int input, bool hasRecordedAudio, double duration, string output)
    {
        string seconds = duration.ToString("0.###", CultureInfo.InvariantCulture);
        // apad followed by atrim forces the stream to exactly the requested length, whether it
        // runs short or long.
        string system = $"[{input}:a]aresample={48000},aformat=channel_layouts=stereo"
            + $",apad,atrim=duration={seconds}";
        if (!hasRecordedAudio)
            return system + output;
        // Recorded audio is listed first so that duration=first follows the recorded track's
        // length.
        return system + "[csys];[0:a]aresample=" + 48000
            + ",aformat=channel_layouts=stereo,apad,atrim=duration=" + seconds
            + "[cmic];[cmic][csys]amix=inputs=2:duration=first:dropout_transition=0:normalize=0"
            + output;
    }

    /// <summary>
    /// The recording device the computer's sound is chosen as.
    /// </summary>
    public static AudioInputDevice Device { get; } = new(DeviceName, true)
    { IsComputerSound = true };
}
