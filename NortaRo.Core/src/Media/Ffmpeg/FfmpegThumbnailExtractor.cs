using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Pulls a single frame out of a video as PNG bytes. ffmpeg writes the frame to a temp file, which is read back and
/// deleted afterwards.
/// </summary>
public sealed class FfmpegThumbnailExtractor : IThumbnailExtractor
{
    /// <summary>Cap on how long one thumbnail extract is allowed to run. Tight because this runs on demand and must not stall the GUI.</summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(45);

    private readonly IFfmpegRunner _runner;

    /// <summary>Constructor: the runner supplies the ffmpeg binary.</summary>
    public FfmpegThumbnailExtractor(IFfmpegRunner runner)
    {
        _runner = runner;
    }

    /// <summary>
    /// Returns PNG bytes of the video frame at <paramref name="videoPath"/>'s <paramref name="seconds"/> offset, or
    /// <c>null</c> if ffmpeg is missing or the frame could not be extracted. <paramref name="maxWidth"/> is passed on to
    /// the argument builder.
    /// </summary>
    public async Task<byte[]?> ExtractPngAsync(string videoPath, double seconds, int maxWidth = 0, CancellationToken ct = default)
    {
        if (!File.Exists(videoPath)) return null;

        // We don't want to depend on the caller having a writable temp dir pre-created, so we always create one in
        // %TEMP%\NortaRo\thumbs and clean it up afterwards. The whole thing is wrapped in a finally so an exception
        // (cancellation, IO failure) doesn't strand the partially-written PNG.
        string temp = Path.Combine(Path.GetTempPath(), "NortaRo", "thumbs", $"{Guid.NewGuid():N}.png");
        // CreateDirectory does nothing if the folder exists. The GUID file name keeps concurrent
        // extracts from writing to the same PNG.
        Directory.CreateDirectory(Path.GetDirectoryName(temp)!);
        try
        {
            FfmpegRunResult result = await _runner.RunAsync(
                FfmpegArgs.Thumbnail(videoPath, temp, seconds, maxWidth),
                new FfmpegRunOptions { Timeout = Timeout, StderrCap = 4096 },
                ct).ConfigureAwait(false);

            // Missing file = ffmpeg ran but couldn't extract a frame at the requested time (seek past EOF).
            if (!result.Success || !File.Exists(temp)) return null;

            return await File.ReadAllBytesAsync(temp, ct).ConfigureAwait(false);
        }
        catch (FfmpegNotAvailableException)
        {
            return null;
        }
        catch (FfmpegFailedException)
        {
            return null;
        }
        finally
        {
            // File.Delete does not throw for a missing file, so this is also correct when ffmpeg
            // never wrote the PNG.
            try { File.Delete(temp); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { } // best-effort cleanup
        }
    }
}
