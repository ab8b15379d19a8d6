using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Content;
using NortaRo.App.ViewModels.Media;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Commands;
using NortaRo.Core;
using NortaRo.Core.Characters;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Imaging;
using NortaRo.Imaging;
using NortaRo.Core.Shapes;
using NortaRo.Core.Shapes.Icons;
using NortaRo.Core.Charts;
using NortaRo.Layout;
using NortaRo.Core.Validation;
using NortaRo.Publish;
using NortaRo.Wpf.Rendering;
using NortaRo.App.Views;
using System.Windows;
using System.Windows.Media.Animation;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Raised to open one of the content windows.
    /// </summary>
    public event EventHandler<ContentWindow>? ContentWindowRequested;

    /// <summary>The icon library, built when the window first asks for it.</summary>
    public Content.IconGalleryViewModel IconGallery =>
        _iconGallery ??= new Content.IconGalleryViewModel(IconLibrary.Default);

    /// <summary>
    /// Asks the window to show the colour-vision view of the open document.
    /// </summary>
    [RelayCommand]
    private void ShowColorVision()
    {
        // With no document open, no view is requested.
        if (Document is not null)
            ViewRequested?.Invoke(this, ColorVisionView);
    }

    /// <summary>
    /// The Art > Expressions buttons: put the character wearing one Open Peeps emotion
    /// face, over the document record and so on the live character too, as one undoable
    /// command. Every selected character changes, as the other character commands do.
    /// </summary>
    [RelayCommand]
    private void SetCharacterExpression(string? faceId)
    {
        // An unknown or null face id is ignored, so no character gets a face the library cannot
        // show.
        if (Document is null || OpenPeeps.Default.Find(faceId) is null) return;
        var cast = Document.Selection.Items.OfType<CharacterObject>().ToList();
        var commands = cast.Select(c => CharacterCommands.SetLook(
                c, Document.StateFor(c), look => look with { Face = faceId },
                "Change Expression"))
            .OfType<IModelCommand>().ToList();
        // A single command runs on its own rather than inside a composite. With no selected
        // characters, nothing runs.
        if (commands.Count == 1) Document.Execute(commands[0]);
        else if (commands.Count > 1)
            Document.Execute(new CompositeCommand("Change Expression", commands));
    }

    /// <summary>
    /// Art > Expressions > All: widen the character's per-state looks to every one of
    /// the Open Peeps emotion faces, one undoable overwrite of the document record.
    /// </summary>
    [RelayCommand]
    private void AddCharacterExpressionStates()
    {
        if (Document is null || SelectedCharacter is not { } character) return;
        var command = CharacterCommands.AddExpressionStates(
            character, OpenPeeps.Default.Expressions);
        // A null command means there were no states to add.
        if (command is not null) Document.Execute(command);
        else StatusText = "The character already has every expression state.";
    }

    /// <summary>The chart the Design tab's data editor opens over.</summary>
    public ChartObject? SelectedChart => Document?.Selection.Primary as ChartObject;

    /// <summary>
    /// Inserts a simple editable chart of <paramref name="type"/> at the centre of
    /// the current slide, named just like a shape or an icon.
    /// </summary>
    [RelayCommand]
    private void InsertChart(string? type)
    {
        // A type string that does not name a ChartType value inserts nothing.
        if (Document?.CurrentSlide is not { } slide
            || !Enum.TryParse(type, out ChartType chartType)) return;
        // The name is made unique among the objects already on the slide.
        var chart = ObjectKinds.Create<ChartObject>(
            ObjectKinds.NextName($"{chartType} Chart", slide.AllObjects()));
        chart.Type = chartType;
        if (chartType is ChartType.Pie or ChartType.Doughnut)
        {
            // The pie sample has one ring, making the doughnut visibly different.
            chart.Data = ChartData.PieSample;
            chart.Title = ChartData.PieSample.Series[0].Name;
            chart.Width = chart.Height;
        }
        if (chartType == ChartType.Scatter)
        {
            chart.Data = ChartData.ScatterSample;
            chart.CategoryAxisTitle = "Hours studied";
            chart.ValueAxisTitle = "Score";
            chart.Title = "Score by hours studied";
        }
        // Set after the title, so the alt text can include the sample's title.
        chart.Accessibility.AltText = ChartAltText.For(chartType, chart.Title);
        Insert(slide, chart);
        StatusText = $"{chartType} chart inserted: use the Edit Data button beside it to enter your values";
    }

    /// <summary>
    /// The Design tab's Edit Data button: opens the chart in the wide window with
    /// its full values grid.
    /// </summary>
    [RelayCommand]
    private void EditChartData()
    {
        if (Document is not { } document) return;
        if (SelectedChart is not { } chart)
        {
            StatusText = "Select a chart to edit its data";
            return;
        }
        PropertiesViewModel.OpenChartData?.Invoke(document, chart);
    }

    /// <summary>
    /// The chart Type buttons: changes the type of every selected chart, as one
    /// undoable step.
    /// </summary>
    [RelayCommand]
    private void ChangeChartType(string? type)
    {
        if (Document is null || !Enum.TryParse(type, out ChartType kind)) return;
        var charts = Document.Selection.Items.OfType<ChartObject>()
            .Where(c => c.Type != kind).ToList();
        // Charts already of the chosen type are left out. If none remain, no empty step is
        // recorded.
        if (charts.Count == 0) return;
        Document.Execute(new CompositeCommand("Change Chart Type",
            charts.Select(c => SetPropertyCommand.Create(c, nameof(ChartObject.Type), kind))
                .ToList()));
        // Sealed so a second type change becomes its own undo step.
        Document.Undo.SealMerge();
        StatusText = $"Chart type: {kind}";
    }

    /// <summary>The zoom percentage as the zoom box shows it.</summary>
    public string ZoomText => $"{Zoom * 100:0}%";

    [RelayCommand]
    private void InsertIcon(string? iconId)
    {
        // A null or unknown icon id inserts nothing.
        if (Document?.CurrentSlide is not { } slide
            || iconId is null
            || IconLibrary.Default.Find(iconId) is not { } icon) return;
        // The "shape" kind is cast straight to ShapeObject, because the icon is applied as a
        // shape's geometry.
        var shape = (ShapeObject)ObjectKinds.Create("shape",
            ObjectKinds.NextName(icon.Name, slide.AllObjects()));
        IconInsertion.Apply(shape, icon);
        Insert(slide, shape);
    }
    [RelayCommand]
    private void ShowContentWindow(string? window)
    {
        // Requests with an unknown window name, or with no open document, are dropped.
        if (Document is null || !Enum.TryParse(window, out ContentWindow which)) return;
        ContentWindowRequested?.Invoke(this, which);
    }

    /// <summary>
    /// A picture's native pixels: its managed asset holds them once it has been
    /// inserted, else they are read from the asset's file.
    /// </summary>
    private (double Width, double Height) PicturePixels(ImageObject picture)
    {
        // A picture with no asset id, or an asset not in the project, also reports (0, 0).
        if (Document is not { } document || picture.AssetId is not { } id) return (0, 0);
        var asset = document.Project.FindAsset(id);
        if (asset is null) return (0, 0);
        // The stored size is used only when both sides are positive. Otherwise the file is
        // decoded, and (0, 0) means the size is unknown.
        if (asset.PixelWidth > 0 && asset.PixelHeight > 0)
            return (asset.PixelWidth, asset.PixelHeight);
        var path = document.Document.Assets.GetFilePath(asset);
        var bitmap = path is null ? null : SlideRenderer.LoadImage(path);
        return bitmap is null ? (0, 0) : (bitmap.PixelWidth, bitmap.PixelHeight);
    }

    /// <summary>
    /// The Fill and Fit buttons and the Crop to Aspect Ratio choices, for every
    /// selected picture. Fit clears the crop and, on a fixed-canvas slide, fits the
    /// frame to the picture; a ratio such as "16:9" crops the picture to that aspect.
    /// </summary>
    [RelayCommand]
    private void CropFit(string? how)
    {
        if (Document is not { } document || how is null) return;
        var pictures = document.Selection.Items.OfType<ImageObject>().ToList();
        if (pictures.Count == 0)
        {
            StatusText = "Select a picture first";
            return;
        }
        double aspect = 0;
        if (how is not ("Fill" or "Fit"))
        {
            // A ratio parses with the invariant culture, so "1.5:1" reads the same in every
            // locale. For example, "16:9" gives an aspect of about 1.778. A missing colon, extra
            // parts, text, or a zero or negative side make the command do nothing.
            var parts = how.Split(':');
            if (parts.Length != 2
                || !double.TryParse(parts[0], System.Globalization.CultureInfo.InvariantCulture, out var w)
                || !double.TryParse(parts[1], System.Globalization.CultureInfo.InvariantCulture, out var h)
                || w <= 0 || h <= 0) return;
            aspect = w / h;
        }
        // Frames are moved or resized only on fixed-canvas slides. Elsewhere only the crop
        // changes.
        var onSlide = document.CurrentSlide is { } slide
            && slide.Mode == SlideLayoutMode.FixedCanvas;
        var commands = new List<IModelCommand>();
        int unknown = 0;
        foreach (var picture in pictures)
        {
            var (pixelWidth, pixelHeight) = PicturePixels(picture);
            // Pictures whose pixel size cannot be found are skipped and counted, so the status can
            // say why nothing happened.
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                unknown++;
                continue;
            }
            CropPercents? crop = null;
            (double X, double Y, double Width, double Height)? bounds = null;
            switch (how)
            {
                case "Fill":
                    crop = PictureCropFit.Fill(pixelWidth, pixelHeight,
                        picture.Width, picture.Height);
                    break;
                case "Fit":
                    // Fit clears the crop on all four sides.
                    crop = new CropPercents(0, 0, 0, 0);
                    if (onSlide)
                        bounds = PictureCropFit.Fit(pixelWidth, pixelHeight,
                            picture.X, picture.Y, picture.Width, picture.Height);
                    break;
                default:
                    if (onSlide)
                    {
                        var resized = PictureCropFit.ToAspect(pixelWidth, pixelHeight, aspect,
                            picture.X, picture.Y, picture.Width, picture.Height);
                        if (resized is { } r)
                        {
                            crop = r.Crop;
                            bounds = (r.X, r.Y, r.Width, r.Height);
                        }
                    }
                    // Used when the slide is not fixed-canvas or ToAspect gives no result. Only
                    // the crop changes and the frame keeps its size and place.
                    crop ??= PictureCropFit.CenteredCrop(pixelWidth, pixelHeight, aspect);
                    break;
            }
            var state = document.StateFor(picture);
            if (crop is { } c)
                commands.Add(StateLook.SetCrop(picture, state,
                    new PictureCrop(c.Left, c.Top, c.Right, c.Bottom), null));
            if (bounds is { } b)
            {
                // A picture with no state record has its bounds set directly. Otherwise the four
                // values are written for that state at the desktop breakpoint, batched into one
                // command.
                if (state is null)
                    commands.Add(ModelCommands.SetBounds(picture, b.X, b.Y, b.Width, b.Height));
                else
                    // One undo step with the crop above.
                    commands.Add(new PropertyBatchCommand("Crop",
                    [
                        EditorCommands.Write(picture, nameof(ImageObject.X), b.X, Breakpoint.Desktop, state),
                        EditorCommands.Write(picture, nameof(ImageObject.Y), b.Y, Breakpoint.Desktop, state),
                        EditorCommands.Write(picture, nameof(ImageObject.Width), b.Width, Breakpoint.Desktop, state),
                        EditorCommands.Write(picture, nameof(ImageObject.Height), b.Height, Breakpoint.Desktop, state),
                    ]));
            }
        }
        if (commands.Count == 0)
        {
            // The size message appears only when every picture was skipped. One skipped picture
            // among changed ones gives no message.
            StatusText = unknown > 0
                ? "The picture's size is not known: re-insert it to crop it to a ratio"
                : "Nothing to change";
            return;
        }
        var title = how is "Fill" or "Fit" ? $"Crop: {how}" : $"Crop to Aspect Ratio {how}";
        document.Execute(new CompositeCommand(title, commands));
        // Sealed so a following crop or move starts its own undo step instead of merging into this
        // one.
        document.Undo.SealMerge();
        StatusText = title;
    }

    /// <summary>
    /// Opens the crop-to-shape window over the picture's own bitmap.
    /// </summary>
    [RelayCommand]
    private void EditCropShape()
    {
        if (Document?.Selection.Primary is not ImageObject { } picture)
            return;
        // Without a main window to own the dialog, nothing opens.
        if (Application.Current?.MainWindow is not { } owner)
            return;
        // The picture's source file, so the window's preview shows the crop on it.
        var asset = picture.AssetId is null ? null : Document.Project.FindAsset(picture.AssetId);
        var path = asset is null ? null : Document.Document.Assets.GetFilePath(asset);
        // The source may be null when the asset or its file is missing. The window still opens
        // without a preview bitmap.
        var source = path is null ? null : SlideRenderer.LoadImage(path);
        var result = CropShapeWindow.Show(owner, picture, source);
        if (result is not null)
            ApplyCropShape(result);
    }

    /// <summary>
    /// Applies the crop-to-shape window's answer to the selected pictures as one
    /// undoable step: the mask shape, its adjustments and any freeform outline.
    /// With neither a shape nor an outline the crop is removed again.
    /// </summary>
    public void ApplyCropShape(CropShapeResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        if (Document is null)
            return;
        var commands = new List<IModelCommand>();
        foreach (var picture in Document.Selection.Items.OfType<ImageObject>())
        {
            // Only properties that really differ get a command, so pictures already matching the
            // answer add nothing. If none differ, no undo step is recorded.
            if (picture.MaskShape != result.Shape)
                commands.Add(SetPropertyCommand.Create(picture, nameof(ImageObject.MaskShape), result.Shape));
            if (!SameAdjust(picture.MaskAdjust, result.Adjust))
                commands.Add(SetPropertyCommand.Create(picture, nameof(ImageObject.MaskAdjust), result.Adjust));
            if (picture.MaskOutline != result.Outline)
                commands.Add(SetPropertyCommand.Create(picture, nameof(ImageObject.MaskOutline), result.Outline));
        }
        if (commands.Count == 0)
            return;
        // An outline outranks a shape when choosing the title, so a freeform crop reads "Freeform
        // Crop" even when a shape is also set.
        var title = result.Shape is null && result.Outline is null ? "Remove Crop to Shape"
            : result.Outline is not null ? "Freeform Crop" : "Crop to Shape";
        Document.Execute(new CompositeCommand(title, commands));
        // Sealing ends merging, so the next edit cannot fold into this step and one undo removes
        // exactly this crop.
        Document.Undo.SealMerge();
    }

    /// <summary>
    /// Null and empty adjustment lists count as the same, so a picture with no adjustments gets no
    /// command when the window answers with an empty list. Otherwise the lists must match element
    /// by element, in order.
    /// </summary>
    private static bool SameAdjust(IReadOnlyList<double>? a, IReadOnlyList<double>? b) =>
        (a is null || a.Count == 0)
            ? b is null || b.Count == 0
            : b is not null && a.SequenceEqual(b);
}
