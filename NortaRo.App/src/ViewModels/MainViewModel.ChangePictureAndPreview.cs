/*
 * Swaps the picture behind the selected images and builds and shows an HTML preview.
 * ChangePictureAsync imports the file off the UI thread, then in one undo transaction adds the
 * asset and updates each selected image: either its active state look, or the object itself with
 * crops, transparency seeds, aspect ratio and height reset. PreviewProjectAsync resolves the
 * scope, builds the preview through the busy service with cancellation, and opens the preview
 * window with a chapter list whose picks change the current slide.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using NortaRo.App.Services;
using NortaRo.App.Services.Busy;
using NortaRo.App.Services.Preview;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Core.Templates;
using NortaRo.Imaging;
using NortaRo.Publish;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Media;
using NortaRo.Imaging.Magick;
using Microsoft.Extensions.Logging;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    public async Task ChangePictureAsync(string path)
    {
        // Only ImageObject items in the selection count, and with none the method returns before
        // importing anything.
        var selected = Document?.Selection.Items.OfType<ImageObject>().ToList();
        if (selected == null || selected.Count <= 0)
            return;

        var doc = Document!;
        var imaging = Imaging;

        Asset asset;
        try
        {
            // The import runs on the thread pool, and only IO and access errors become a dialog;
            // other exceptions leave the task.
            asset = await Task.Run(() => NortaRo.App.Services.Imaging.PictureImporter.Import(
                doc.Document, path, NortaRo.Core.Media.Imaging.ImageImportPurpose.Picture, null, imaging).Asset);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError(ex.Message);
            return;
        }

        var slide = doc.CurrentSlide;
        // Every command below joins this one transaction, so a single undo reverts the added asset
        // and all per-image changes together.
        using var transaction = doc.Undo.BeginTransaction("Change Picture");
        doc.Execute(ModelCommands.AddAsset(doc.Project, asset));

        foreach (var image in selected)
        {
            // When the image has a look for its current state, only that state's asset and crop
            // change, and the object's own AssetId, crops and seeds stay as they were.
            var state = StateLook.Find(image, doc.StateFor(image));
            if (state != null)
            {
                doc.Execute(SetPropertyCommand.Create(state, "ImageAssetId", asset.Id, "Change State Picture"));
                if (!StateLook.CropFor(image, state.Name).IsEmpty)
                {
                    doc.Execute(SetPropertyCommand.Create(state, nameof(ObjectState.Crop), PictureCrop.None, "Change State Picture"));
                }
                continue;
            }

            doc.Execute(SetPropertyCommand.Create(image, nameof(ImageObject.AssetId), asset.Id));
            // The crop edges are read by reflection, and only nonzero edges get a command, so
            // edges already at zero add nothing to the undo history.
            foreach (var cropProperty in new[] { nameof(ImageObject.CropLeft), nameof(ImageObject.CropTop), nameof(ImageObject.CropRight), nameof(ImageObject.CropBottom) })
            {
                if ((double)typeof(ImageObject).GetProperty(cropProperty)!.GetValue(image)! != 0)
                    doc.Execute(SetPropertyCommand.Create(image, cropProperty, 0.0));
            }
            // If either seed has a value, both are cleared together.
            if (image.TransparentSeedX.HasValue || image.TransparentSeedY.HasValue)
            {
                doc.Execute(SetPropertyCommand.Create(image, nameof(ImageObject.TransparentSeedX), null));
                doc.Execute(SetPropertyCommand.Create(image, nameof(ImageObject.TransparentSeedY), null));
            }

            // A picture with no pixel size skips the ratio and height updates, which keeps the
            // division below from dividing by zero.
            if (asset.PixelWidth <= 0 || asset.PixelHeight <= 0)
                continue;

            var ratio = (double)asset.PixelWidth / asset.PixelHeight;
            // The stored ratio is only replaced when it is positive; a 1600×900 picture stores
            // 1.7778.
            if (image.AspectRatio > 0)
                doc.Execute(SetPropertyCommand.Create(image, nameof(ImageObject.AspectRatio), Math.Round(ratio, 4)));

            if (slide == null)
                continue;

            var location = ObjectLocation.Find(slide, image);
            // Height follows width only for top-level objects on fixed-layout slides; a width of
            // 400 at ratio 1.7778 gives a height of 225.
            if (location != null && location.Parent == null && slide.Mode == SlideLayoutMode.Fixed && image.Width > 0)
                doc.Execute(SetPropertyCommand.Create(image, nameof(SlideObject.Height), Math.Round(image.Width / ratio, 2)));
        }
    }

    [RelayCommand]
    private async Task PreviewProjectAsync(string scope = "Project")
    {
        var slide = Document?.CurrentSlide;
        // IsBusy stops a second preview from starting while one is still building.
        if (slide == null || IsBusy)
            return;

        var project = Document!.Project;
        var (s, scopeId) = PreviewService.ResolveScope(scope, project, slide);
        // Outside slide scope, the window gets multi-size mode if any slide in the whole project
        // is responsive.
        var multi = s != PublishScope.Slide
            ? project.AllSlides().Any(x => x.Mode == SlideLayoutMode.Responsive)
            : slide.Mode == SlideLayoutMode.Responsive;
        var start = PreviewService.ResolveStart(scope, slide);

        var title = $"Preview — {(s == PublishScope.Slide ? slide.Name : s == PublishScope.Scene ? "scene" : start != null ? $"{project.Title}, from {slide.Name}" : project.Title)}";
        IsBusy = true;
        StatusText = "Building preview…";
        var started = Stopwatch.GetTimestamp();

        // Start WebView2 early so the preview window opens faster.
        var owner = Application.Current?.MainWindow;
        if (owner != null)
            _ = PreviewWebHost.WarmUpAsync(owner);

        try
        {
            var assets = Document!.Document.Assets;
            // Cancelling through the busy service surfaces as OperationCanceledException, which is
            // caught below.
            var result = await Busy.RunAsync(
                s == PublishScope.Slide ? "Building the slide preview…"
                    : s == PublishScope.Scene ? "Building the scene preview…"
                    : "Building the project preview…",
                (_, ct) => PreviewBuilder.BuildAsync(project, assets, s, scopeId, null, ct, start),
                new BusyOptions { CanCancel = true });

            StatusText = result.Warnings.Count > 0
                ? $"Preview ready ({result.Warnings.Count} warning(s))"
                : "Preview ready";
            _log.LogInformation(
                "Preview built in {Ms:0} ms ({Scope})", Stopwatch.GetElapsedTime(started).TotalMilliseconds, s);

            // Chapters are the slides in the preview's scope.
            var doc = Document!;
            // Project scope lists every slide, and scene scope lists that scene's slides, falling
            // back to the current slide if the scene id is not found. Each chapter carries its
            // background picture path, or an empty string when there is none.
            var chapters = (s == PublishScope.Project ? project.AllSlides()
                : s == PublishScope.Scene ? project.Scenes.FirstOrDefault(x => x.Id == scopeId)?.Slides
                    ?? (IReadOnlyList<Slide>)new[] { slide }
                : new[] { slide })
                .Select(x => new PreviewSlide(
                    x.BackgroundAssetId is { } bg && doc.Project.FindAsset(bg) is { } picture ? doc.AssetPath(picture) : "",
                    x.Name))
                .ToList();
            PreviewWindow.Show(result.EntryFile, title, multi, Document!.PreviewWidth, true,
                chapters, slideId =>
                {
                    // A pick is ignored when no slide is current, when it names the current slide,
                    // or when the id is not found.
                    if (doc.CurrentSlide == null || doc.CurrentSlide.Id == slideId)
                        return;
                    if (doc.Project.FindSlide(slideId) is { } picked) doc.Select(picked);
                }, started);
        }
        catch (OperationCanceledException)
        {
            StatusText = "Preview cancelled";
        }
        catch (NotImplementedException)
        {
            _dialogs.ShowMessage("Preview needs the HTML publisher, which is not available in this build yet.", "Preview");
            StatusText = "Preview unavailable";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            _log.LogError(ex, "Preview failed");
            _dialogs.ShowError("Preview failed:\n" + ex.Message);
            StatusText = "Preview failed";
        }
        finally
        {
            // IsBusy is reset even after a failure or cancellation, including exceptions that the
            // filters above let through.
            IsBusy = false;
        }
    }
}
