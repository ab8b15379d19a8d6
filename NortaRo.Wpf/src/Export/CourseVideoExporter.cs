using System.IO;
using NortaRo.Core.Export;
using NortaRo.Core.IO;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Export;

/// <summary>
/// The course as an MP4: each slide drawn as a still (with its mouse cursor animated as frames when
/// asked for) on one STA thread, the stills joined by ffmpeg's concat list for as long as
/// <see cref="CourseVideoPlanner"/> keeps each slide, and the slides' sounds mixed in at their places.
/// </summary>
public sealed class CourseVideoExporter : IExportTarget<CourseVideoOptions>
{
    private readonly IFfmpegRunner _runner;
    private readonly IMediaProbe _probe;

    public CourseVideoExporter(IFfmpegRunner runner, IMediaProbe probe)
    {
        _runner = runner;
        _probe = probe;
    }

    public string Name => "Course video";

    public async Task<ExportResult> ExportAsync(Project project, IAssetStore assets, CourseVideoOptions options,
        IProgress<ExportProgress>? progress = null, CancellationToken cancellation = default)
    {
        // The project is read from a copy taken now, so edits made while the export runs do not show.
        var snapshot = ModelCloner.Clone(project, newIds: false);
        Func<Asset, string?> assetPath = assets.GetFilePath;
        var slides = options.SlideIds.Select(id => snapshot.FindSlide(id)).OfType<Slide>().ToList();
        if (slides.Count == 0) return new ExportResult([], ["No slides to export."]);
        var plan = CourseVideoPlanner.Plan(snapshot, slides, assetPath, options.DefaultSlideSeconds, options.IncludeAudio);
        var warnings = plan.Warnings.ToList();
        var work = Path.Combine(Path.GetTempPath(), "nortaro-video-" + Guid.NewGuid().ToString("N"));
        try
        {
            Directory.CreateDirectory(work);
            int total = plan.Slides.Count + 1;
            // WPF draws on one STA thread; every frame file is written there, in playing order.
            var frames = await StaRunner.RunAsync(() =>
            {
                var list = new List<(string Path, double Seconds)>();
                for (int i = 0; i < plan.Slides.Count; i++)
                {
                    cancellation.ThrowIfCancellationRequested();
                    var item = plan.Slides[i];
                    progress?.Report(new ExportProgress(i, total, item.Slide.Name));
                    var prefix = $"slide-{i + 1:D4}";
                    if (options.AnimateCursor && VideoCursorTrack.For(item.Slide, snapshot) is { } track)
                    {
                        CursorFrames.Render(track, snapshot, assetPath, options, item.Seconds, work, prefix, list, cancellation);
                        continue;
                    }
                    var still = SlideImageExporter.Render(item.Slide, snapshot, assetPath, Breakpoint.Desktop, 1.0,
                        options.EffectiveWidth, opaque: true);
                    var path = Path.Combine(work, prefix + ".png");
                    File.WriteAllBytes(path, SlideImageExporter.Encode(still, ImageFormat.Png));
                    list.Add((path, item.Seconds));
                }
                return list;
            }, cancellation).ConfigureAwait(false);

            progress?.Report(new ExportProgress(plan.Slides.Count, total, "Encoding video"));
            var listPath = Path.Combine(work, "slides.txt");
            await File.WriteAllTextAsync(listPath, ConcatList.Build(frames), cancellation).ConfigureAwait(false);
            int width = options.EffectiveWidth;
            int height = (int)Math.Round(width * snapshot.SlideHeight / Math.Max(1, snapshot.SlideWidth));
            var output = Path.GetFullPath(options.OutputPath);
            if (Path.GetDirectoryName(output) is { Length: > 0 } folder) Directory.CreateDirectory(folder);
            var audio = plan.AllAudio.ToList();
            var result = await _runner.RunAsync(
                FfmpegArgs.CourseVideo(listPath, audio, width, height, options.Fps, options.Quality, plan.TotalSeconds, output),
                null, cancellation).ConfigureAwait(false);
            if (!result.Success)
                throw new InvalidOperationException(result.TimedOut
                    ? "ffmpeg took too long to encode the video."
                    : "ffmpeg could not encode the video: " + LastLine(result.Stderr));
            // The length written is checked against the plan: a slide whose picture ran short
            // would shift every sound after it.
            var made = await _probe.ProbeAsync(output, cancellation).ConfigureAwait(false);
            if (made.Duration is { } length && Math.Abs(length.TotalSeconds - plan.TotalSeconds) > 0.5)
                warnings.Add($"The video is {length.TotalSeconds:0.0} s long, not the planned {plan.TotalSeconds:0.0} s.");
            progress?.Report(new ExportProgress(total, total, "Done"));
            return new ExportResult([output], warnings);
        }
        finally
        {
            // A temporary folder that cannot be removed is left behind rather than failing the export.
            try
            {
                if (Directory.Exists(work)) Directory.Delete(work, recursive: true);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    private static string LastLine(string text) =>
        text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault() ?? string.Empty;
}
