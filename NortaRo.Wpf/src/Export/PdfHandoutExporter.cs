using System.IO;
using NortaRo.Core.Export;
using NortaRo.Core.Export.Pdf;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Export;

/// <summary>
/// Exports slides as a PDF handout: the chosen slides that exist are
/// rendered static as PNG images through <see cref="SlideImageExporter"/> into a temporary folder,
/// and the seam's <see cref="IPdfExporter"/> composes the single PDF from them.
/// </summary>
public sealed class PdfHandoutExporter : IExportTarget<PdfHandoutOptions>
{
    /// <summary>Rendered width in pixels of a handout image.</summary>
    public const int PictureWidth = 1280;
    private IPdfExporter _pdf;

    public PdfHandoutExporter(IPdfExporter pdf) => _pdf = pdf;

    public string Name => "PDF handout";

    /// <remarks>
    /// The slides are rendered static with <b>no viewport</b> at <see cref="PictureWidth"/>; a slide that
    /// fails to render is reported as a warning and left out of the PDF.
    /// </remarks>
    public async Task<ExportResult> ExportAsync(Project project, IAssetStore assets, PdfHandoutOptions options,
        IProgress<ExportProgress>? progress = null, CancellationToken cancellation = default)
    {
        // Snapshot the output-affecting project against later mutation: render reads below reflect it.
        var snapshot = ModelCloner.Clone(project, newIds: false);
        // A new GUID folder keeps concurrent exports from sharing files.
        var work = Path.Combine(Path.GetTempPath(), "coursetool-handout-" + Guid.NewGuid().ToString("N"));
        // A missing asset resolves to a path inside the work folder that is never written. The
        // renderer therefore meets a missing file instead of a null path.
        Func<Asset, string?> assetPath = a => assets.Exists(a)
            ? assets.GetFilePath(a)
            : Path.Combine(work, "missing-" + a.FileName);
        try
        {
            Directory.CreateDirectory(work);
            // Slides the snapshot no longer holds are dropped before rendering, so FindSlide on
            // line 349 cannot return null.
            var ids = options.SlideIds.Where(id => snapshot.FindSlide(id) is not null).ToList();
            var warnings = new List<string>();

            var names = await StaRunner.RunAsync(() =>
            {
                var rendered = new List<string?>();
                for (var i = 0; i < ids.Count; i++)
                {
                    cancellation.ThrowIfCancellationRequested();
                    var slide = snapshot.FindSlide(ids[i])!;
                    // The total is ids.Count + 1 because composing the PDF counts as the final
                    // step.
                    progress?.Report(new ExportProgress(i, ids.Count + 1, slide.Name));

                    try
                    {
                        var bitmap = SlideImageExporter.Render(slide, snapshot, assetPath,
                            Breakpoint.Desktop, 1.0, targetWidth: PictureWidth, opaque: true);
                        // Images are named by their position in ids, so the names stay unique and
                        // ordered even when a slide fails.
                        var name = $"slide-{i + 1:D4}.png";
                        File.WriteAllBytes(Path.Combine(work, name),
                            SlideImageExporter.Encode(bitmap, ImageFormat.Png)); // a handout image is a PNG
                        rendered.Add(name);
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or NotSupportedException or ArgumentException)
                    {
                        warnings.Add(slide.Name + ": " + ex.Message);
                        // Adding null keeps names aligned by index with ids, which the pairing on
                        // line 372 depends on.
                        rendered.Add(null);
                    }
                }

                return rendered;
            }, cancellation).ConfigureAwait(false);

            progress?.Report(new ExportProgress(ids.Count, ids.Count + 1, "Writing PDF"));
            // Only slides that rendered are passed to the PDF composer. Each image is keyed by its
            // slide id.
            var images = ids.Select((id, i) => (id, names[i]))
                .Where(x => x.Item2 != null)
                .ToDictionary(x => x.Item1, x => x.Item2!);
            await _pdf.ComposeAsync(snapshot, images, work, options, cancellation).ConfigureAwait(false);
            return new ExportResult([options.OutputPath], warnings);
        }
        catch (OperationCanceledException)
        {
            // A cancel is not a failure.
            return new ExportResult([], []);
        }
        catch (Exception ex)
        {
            // PDF composition and the renderer can fail beyond this exporter's own set; the contract is
            // degrade-not-crash.
            return new ExportResult([], ["PDF handout: " + ex.Message]);
        }
        finally
        {
            // Failing to clean up the temporary folder is ignored, so it never replaces the
            // export's result.
            try
            {
                if (Directory.Exists(work))
                    Directory.Delete(work, recursive: true);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
