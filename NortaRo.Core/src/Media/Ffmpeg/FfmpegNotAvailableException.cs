using System;
using System.IO;

namespace NortaRo.Core.Media.Ffmpeg;

// No working ffmpeg was found; the message is worded for the user.
public sealed class FfmpegNotAvailableException : InvalidOperationException
{
    public FfmpegNotAvailableException() : base("FFmpeg was not found. NortaRo includes it in its ffmpeg folder: reinstall NortaRo, or choose an ffmpeg.exe in File > Media > Use a different FFmpeg.") { }
}

// ffmpeg ran and failed. The message carries the last stderr line - FFmpeg is chatty, and that last line
// is the actual error rather than the banner above it.
public sealed class FfmpegFailedException : IOException
{
    /// <summary>
    /// With stderrTail "banner\nNo such file\n" the message becomes "&lt;message&gt;: No such
    /// file"; a blank tail leaves the message unchanged.
    /// </summary>
    public FfmpegFailedException(string message, int exitCode, string stderrTail) : base(message + (string.IsNullOrWhiteSpace(stderrTail) ? string.Empty : ": " + LastLine(stderrTail)))
    {
        ExitCode = exitCode;
        StderrTail = stderrTail;
    }

    public int ExitCode { get; }
    public string StderrTail { get; }

    private static string LastLine(string text)
    {
        var lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Text made only of newlines yields no entries, so the trimmed text, which is empty, is
        // returned.
        return lines.Length == 0 ? text.Trim() : lines[^1];
    }
}
