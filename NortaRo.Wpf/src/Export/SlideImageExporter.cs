using NortaRo.Wpf.Rendering;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Export;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using System.Linq;

namespace NortaRo.Wpf.Export;

/// <summary>Every slide (× breakpoint) as an individual image file.</summary>
public sealed class SlideImageExporter : IExportTarget<SlideImageOptions>
{
    public string Name => "Slide images";
    private const double Dpi = 96;   // WYSIWYG export resolution

    /// <summary>
    /// Rendering is WPF (<see cref="Render"/>), and WPF objects are not free-threaded: they must
    /// be created and used on an STA thread. The thread pool is MTA, so we snapshot the project
    /// (the caller edits it while we run) and marshal the whole job onto one dedicated STA thread.
    /// </summary>
    public async Task<ExportResult> ExportAsync(Project project, IAssetStore assets, SlideImageOptions options,
        IProgress<ExportProgress>? progress = null, CancellationToken cancellation = default)
    {
        // The clone is taken on the calling thread before the hand-off, so later edits to the live
        // project cannot change what gets rendered.
        var snapshot = ModelCloner.Clone(project, newIds: false);
        Func<Asset, string?> assetPath = assets.GetFilePath;

        return await StaRunner.RunAsync(() => Export(snapshot, assetPath, options, progress, cancellation), cancellation)
            .ConfigureAwait(false);
    }

    private static ExportResult Export(Project project, Func<Asset, string?> assetPath,
        SlideImageOptions options, IProgress<ExportProgress>? progress, CancellationToken ct)
    {
        Directory.CreateDirectory(options.OutputFolder);
        var written = new List<string>();
        var failed = new List<string>();

        // Ids that no longer resolve give null here; they are kept in the list so each slide's
        // number stays its position in the requested order.
        var wanted = options.SlideIds.Select(id => project.FindSlide(id)!).ToList();
        // Null slides are dropped only after numbering, so a missing slide leaves a gap in the
        // numbers rather than shifting later files.
        var jobs = wanted.Select((s, i) => (s, n: i + 1)).Where(j => j.s is not null)
                         .Select(j => (s: j.s!, j.n)).ToList();
        // The total counts one step per slide and breakpoint, matching the inner loop, so progress
        // reaches total exactly once all jobs finish.
        int total = jobs.Sum(j => BreakpointsFor(j.s, options).Count);
        int done = 0;
        // File names are compared case-insensitively because "Intro.png" and "intro.png" would
        // name the same file on a case-insensitive file system.
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var (slide, n) in jobs)
        {
            foreach (var breakpoint in BreakpointsFor(slide, options))
            {
                // Cancellation is checked before each image, so a cancel stops the export between
                // files and never leaves a half-written file behind.
                ct.ThrowIfCancellationRequested();
                progress?.Report(new ExportProgress(done, total, slide.Name));
                try
                {
                    var image = Render(slide, project, assetPath, breakpoint, options.Scale, options.TargetWidth,
                        options.Format == ImageFormat.Jpeg);
                    // The name is reserved before the write, so a file that later fails to write
                    // still keeps its name and the next duplicate gets "-2".
                    string name = Unique(used, ExportFileNames.ForSlide(n, wanted.Count, slide.Name,
                        slide.Mode == SlideLayoutMode.Responsive ? ImageSizing.Suffix(breakpoint) : null, options.Extension));
                    string path = Path.Combine(options.OutputFolder, name);
                    File.WriteAllBytes(path, Encode(image, options.Format, options.JpegQuality));
                    written.Add(path);
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException or NotSupportedException or ArgumentException)
                {
                    failed.Add(slide.Name + ": " + e.Message);
                }
                // The counter advances for failed images too, so progress still reaches the total.
                done++;
            }
        }

        progress?.Report(new ExportProgress(total, total, "Done"));
        return new ExportResult(written, failed);
    }

    /// <summary>Breakpoints rendered for a slide: one for Absolute, selected sizes for Flow.</summary>
    private static IReadOnlyList<Breakpoint> BreakpointsFor(Slide slide, SlideImageOptions options) =>
        slide.Mode == SlideLayoutMode.Responsive ? options.EffectiveBreakpoints : new[] { Breakpoint.Default };

    /// <summary>Unique file name: <c>name.png</c>, then <c>name-2.png</c>, <c>name-3.png</c>...</summary>
    private static string Unique(HashSet<string> used, string name)
    {
        // HashSet.Add returns false on a duplicate, so a single call both tests the name and
        // reserves it.
        if (used.Add(name)) return name;
        // Find the first free "-N", not just "-2", which a third file could also clash with.
        var stem = Path.GetFileNameWithoutExtension(name);
        var ext = Path.GetExtension(name);
        for (int k = 2; ; k++)
        {
            var candidate = $"{stem}-{k}{ext}";
            if (used.Add(candidate)) return candidate;
        }
    }

    /// <summary>
    /// Renders a slide at a responsive breakpoint *without showing it on screen*:
    /// parented in a detached host and updated so it is fully laid out before its bitmap is taken.
    /// </summary>
    public static BitmapSource Render(Slide slide, Project project, Func<Asset, string?> assetPath,
        Breakpoint breakpoint, double scale, int? targetWidth, bool opaque = false)
    {
        var canvas = SlideRenderer.Render(slide, new RenderContext
        {
            Project = project,
            AssetPath = assetPath,
            Breakpoint = breakpoint,
            ShowContainerOutlines = false,
            GhostHiddenObjects = false,
        });

        var (width, height) = ImageSizing.PixelSize(canvas.Width, canvas.Height, scale, targetWidth);
        // The scale is applied per axis, so sx and sy can differ when PixelSize rounds width and
        // height to whole pixels.
        double sx = width / canvas.Width, sy = height / canvas.Height;
        canvas.LayoutTransform = new ScaleTransform(sx, sy);

        // JPEG has no alpha channel — anything transparent renders BLACK in RenderTargetBitmap.
        var background = canvas.Background ?? (opaque ? Brushes.White : null);
        // The host's fixed size and clip keep the bitmap exactly width × height, even if the
        // scaled canvas overshoots by rounding.
        var host = new Border { Child = canvas, Width = width, Height = height, ClipToBounds = true,
                                Background = opaque && canvas.Background is null ? Brushes.White : background };
        host.Measure(new Size(width, height));
        host.Arrange(new Rect(0, 0, width, height));
        host.UpdateLayout();   // ensures the scale transform and layout are committed before snapshot

        // At 96 DPI one device-independent unit is one pixel, so the bitmap's pixel size equals
        // the host's layout size.
        var target = new RenderTargetBitmap(width, height, Dpi, Dpi, PixelFormats.Pbgra32);
        target.Render(host);
        // Freezing makes the bitmap usable from threads other than the STA thread that created it.
        target.Freeze();
        return target;
    }

    public static byte[] Encode(BitmapSource bitmap, ImageFormat format, int jpegQuality = 90)
    {
        // Quality is clamped to 1..100 before it is set, so out-of-range option values never reach
        // the encoder.
        BitmapEncoder encoder = format == ImageFormat.Jpeg
            ? new JpegBitmapEncoder { QualityLevel = Math.Clamp(jpegQuality, 1, 100) }
            : new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }
}
