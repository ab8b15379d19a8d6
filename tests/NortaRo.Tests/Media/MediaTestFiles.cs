using System.Globalization;
using NortaRo.Core.Jobs;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Ffmpeg;
using Xunit;

namespace NortaRo.Tests.Media;

/// <summary>
/// A scratch folder per test class, the media pipeline joined as the program joins it (ffmpeg found
/// by <see cref="FfmpegLocator"/>), and media made with ffmpeg: a few seconds of colour and tone.
/// </summary>
public abstract class MediaTestFiles : IDisposable
{
    protected MediaTestFiles()
    {
        Folder = Path.Combine(Path.GetTempPath(), "nortaro-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Locator = new FfmpegLocator();
        Runner = new FfmpegRunner(Locator);
        Probe = new FfmpegMediaProbe(Runner);
        Transcoder = new FfmpegMediaTranscoder(Runner);
        Jobs = new BackgroundJobs();
        Ingest = new MediaIngestService(Probe, Transcoder, Jobs);
    }

    protected string Folder { get; }
    protected FfmpegLocator Locator { get; }
    protected IFfmpegRunner Runner { get; }
    protected IMediaProbe Probe { get; }
    protected IMediaTranscoder Transcoder { get; }
    protected BackgroundJobs Jobs { get; }
    protected MediaIngestService Ingest { get; }

    protected string PathOf(string name) => Path.Combine(Folder, name);

    /// <summary>A 320x240 colour picture with a 440 Hz tone, <paramref name="seconds"/> long.</summary>
    protected Task<string> MakeVideoAsync(string name, double seconds = 3) => MakeAsync(name,
        "-f", "lavfi", "-i", $"testsrc=size=320x240:rate=25:duration={S(seconds)}",
        "-f", "lavfi", "-i", $"sine=frequency=440:sample_rate=44100:duration={S(seconds)}",
        "-shortest", "-pix_fmt", "yuv420p");

    /// <summary>Mono 44.1 kHz PCM: a second of tone, <paramref name="gap"/> seconds of silence, a second of tone.</summary>
    protected Task<string> MakeToneGapToneAsync(string name, double gap = 1) => MakeAsync(name,
        "-f", "lavfi", "-i", "sine=frequency=440:sample_rate=44100:duration=1",
        "-f", "lavfi", "-i", $"anullsrc=r=44100:cl=mono:d={S(gap)}",
        "-f", "lavfi", "-i", "sine=frequency=660:sample_rate=44100:duration=1",
        "-filter_complex", "[0:a][1:a][2:a]concat=n=3:v=0:a=1[a]", "-map", "[a]", "-ac", "1", "-c:a", "pcm_s16le");

    private async Task<string> MakeAsync(string name, params string[] arguments)
    {
        var output = PathOf(name);
        var result = await Runner.RunAsync(["-hide_banner", "-y", "-loglevel", "error", "-nostdin", .. arguments, output]);
        Assert.True(result.Success, result.Stderr);
        return output;
    }

    private static string S(double v) => v.ToString(CultureInfo.InvariantCulture);

    public void Dispose()
    {
        try { Directory.Delete(Folder, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        GC.SuppressFinalize(this);
    }
}
