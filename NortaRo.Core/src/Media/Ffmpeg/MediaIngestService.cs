using NortaRo.Core.Jobs;
namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// The import side of media: probe a source, decide whether it should be
/// converted to a web-friendly cut, and do that on the job queue.
///
/// Converting is opt-in per import, because it rewrites video and
/// takes a while.
/// </summary>
public sealed class MediaIngestService
{
    private readonly IMediaProbe _probe;
    private readonly IMediaTranscoder _transcoder;
    private readonly IBackgroundJobs _jobs;

    public MediaIngestService(IMediaProbe probe, IMediaTranscoder transcoder, IBackgroundJobs jobs)
    {
        _probe = probe;
        _transcoder = transcoder;
        _jobs = jobs;
    }

    /// <summary>Whether conversion will work at all.</summary>
    public bool IsAvailable => _transcoder.IsAvailable;

    /// <summary>
    /// Probes a file and reports whether it needs converting, without
    /// converting it. Cheap enough to run the moment a file is picked.
    /// </summary>
    public async Task<IngestAnalysis> AnalyzeAsync(string path, CancellationToken ct = default)
    {
        var info = await _probe.ProbeAsync(path, ct).ConfigureAwait(false);
        // A file the probe cannot read gets no compatibility verdict, so Decide treats it as never
        // converting.
        var compat = info is null ? null : WebCompatibility.Evaluate(info, Path.GetExtension(path));
        return new IngestAnalysis(path, info, compat);
    }

    /// <summary>
    /// Whether to convert under a given policy, given what the file is.
    /// Pure, so the rule that matters is testable without ffmpeg.
    ///
    /// The second value is a display hint: when the policy skips a
    /// conversion the file genuinely needed, the importer can say so
    /// instead of silently carrying on.
    /// </summary>
    public static (bool Convert, bool NeedsButSkipping) Decide(
        ImportConversionMode mode, IngestAnalysis analysis)
    {
        // An unprobed file is never converted and never flagged, whatever the mode, since there is
        // nothing known to act on.
        if (analysis.Info is null || mode == ImportConversionMode.Never)
            return (false, false);

        // Any mode other than Always or WhenNeeded skips conversion but still reports whether the
        // file needed one, so the importer can warn.
        return mode switch
        {
            ImportConversionMode.Always => (true, false),
            ImportConversionMode.WhenNeeded => (analysis.NeedsConversion, false),
            _ => (false, analysis.NeedsConversion),
        };
    }

    /// <summary>Converts, as a tracked background job. Returns the output path.</summary>
    public Task<string> ConvertAsync(
        IngestAnalysis analysis, WebTranscodeOptions options, string workDirectory)
    {
        // Conversion needs the probed info to pick the output extension and hand stream details to
        // the transcoder.
        var info = analysis.Info
            ?? throw new InvalidOperationException("The file was not analyzed.");

        var baseName = Path.GetFileNameWithoutExtension(analysis.Path);
        var output = Path.Combine(workDirectory, baseName + options.OutputExtension(info.HasVideo));
        Directory.CreateDirectory(workDirectory);

        // An output that would overwrite the source gets a suffix instead.
        if (string.Equals(
            Path.GetFullPath(output), Path.GetFullPath(analysis.Path),
            StringComparison.OrdinalIgnoreCase))
        {
            // For example, clip.mp4 converted into its own folder becomes clip.web.mp4.
            output = Path.Combine(workDirectory, baseName + ".web" + Path.GetExtension(output));
        }

        return _jobs.RunAsync($"Converting {Path.GetFileName(analysis.Path)}", async ctx =>
        {
            // The message names the container for video and the audio format name for audio-only
            // sources.
            ctx.SetMessage("Converting to " + (info.HasVideo
                ? (options.VideoFormat == WebVideoFormat.WebmVp9 ? "WebM" : "MP4")
                : options.AudioFormat.ToString()));

            await _transcoder.TranscodeToWebAsync(
                analysis.Path, output, options, info, new Progress<double>(ctx.Report), ctx.Token).ConfigureAwait(false);
            return output;
        });
    }

    /// <summary>
    /// Converts <paramref name="input"/> into <paramref name="output"/> for the web inside a job the
    /// caller already runs, reporting to its <paramref name="context"/>.
    /// </summary>
    public Task ConvertForWebAsync(
        string input, string output, MediaInfo info, WebTranscodeOptions options, IJobContext context)
        => _transcoder.TranscodeToWebAsync(
            input, output, options, info, new Progress<double>(context.Report), context.Token);

    /// <summary>
    /// Converts a recorded narration WAV to MP3 in the given directory.
    /// This exists because narration comes out of an engine
    /// that cannot be told which format to write (Piper WAV-only,
    /// PocketTTS PCM blobs muxed as .wav), while embedded audio wants a
    /// small format.
    ///
    /// Returns the new full path, or null when it cannot convert (the file
    /// is not actually audio, or ffmpeg fails) — callers keep the WAV in that
    /// case rather than losing the narration.
    /// </summary>
    public async Task<string?> EncodeNarrationAsync(
        string wavPath, string outputDirectory)
    {
        // A file that does not probe as media returns null before any directory is created or job
        // queued.
        var info = await _probe.ProbeAsync(wavPath).ConfigureAwait(false);
        if (info is null) return null;

        Directory.CreateDirectory(outputDirectory);
        // An existing MP3 with the same base name in the output directory is the target path, so
        // the job writes to it.
        var output = Path.Combine(
            outputDirectory, Path.GetFileNameWithoutExtension(wavPath) + ".mp3");
        var options = new WebTranscodeOptions
        {
            AudioFormat = WebAudioFormat.Mp3,
            Quality = MediaQuality.High,
        };

        try
        {
            return await _jobs.RunAsync("Encoding narration", async ctx =>
            {
                await _transcoder.TranscodeToWebAsync(
                    wavPath, output, options, info, new Progress<double>(ctx.Report), ctx.Token).ConfigureAwait(false);
                return output;
            }).ConfigureAwait(false);
        }
        catch (FfmpegFailedException)
        {
            return null;
        }
    }

    /// <summary>Runs an edit pass as a tracked job.</summary>
    public Task<string> RunEditAsync(
        string title, string input, string output, MediaEditSpec spec, MediaInfo info)
        => _jobs.RunAsync(title, async ctx =>
        {
            await _transcoder.EditAsync(
                input, output, spec, info, new Progress<double>(ctx.Report), ctx.Token).ConfigureAwait(false);
            return output;
        });
}
