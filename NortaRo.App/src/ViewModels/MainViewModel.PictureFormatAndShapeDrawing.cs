using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;
using NortaRo.Publish;
using MediaColor = System.Windows.Media.Color;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    // ----- Effects / Text Styles --------------------------------------------------

    [RelayCommand]
    private void SetReflection(string? on) =>
        SetEffects("Reflection", (fx, c) => c.Add(Fx(fx, "Reflection", on == "true")));

    public IReadOnlyList<MenuCommandItem> TextStyleItems =>
        TextStyles.Select(t => new MenuCommandItem(t, ApplyTextStyleCommand, t)).ToList();

    public IReadOnlyList<MenuCommandItem> PaletteItems =>
        ThemePalettes.Select(t => new MenuCommandItem(t.Name, ApplyPaletteCommand, t)).ToList();

    public IReadOnlyList<MenuCommandItem> FontItems =>
        ThemeFonts.Select(t => new MenuCommandItem(t, ApplyFontCommand, t)).ToList();

    /// <summary>Apply one named text style to the text being edited or the selected text boxes.
    /// Headings take the theme's heading font; anything else is the plain body style.</summary>
    [RelayCommand]
    private void ApplyTextStyle(string? name)
    {
        // With no document open, the headings get a null font family.
        var headingFont = Document?.Project.Theme.HeadingFont;
        // Headings leave Strikethrough as it is. Hyperlink sets only underline and colour, keeping
        // the font and size. Any other name, including null, resets to the 18-point body style.
        var format = name switch
        {
            "Heading 1" => new RunFormat { FontFamily = headingFont, FontSize = 40, Bold = true, Italic = false, Underline = false, Color = string.Empty },
            "Heading 2" => new RunFormat { FontFamily = headingFont, FontSize = 32, Bold = true, Italic = false, Underline = false, Color = string.Empty },
            "Heading 3" => new RunFormat { FontFamily = headingFont, FontSize = 26, Bold = true, Italic = false, Underline = false, Color = string.Empty },
            "Heading 4" => new RunFormat { FontFamily = headingFont, FontSize = 22, Bold = true, Italic = true, Underline = false, Color = string.Empty },
            "Hyperlink" => new RunFormat { Underline = true, Color = "@hyperlink" },
            _ => new RunFormat { FontFamily = string.Empty, FontSize = 18, Bold = false, Italic = false, Underline = false, Strikethrough = false, Color = string.Empty },
        };
        ApplyRun(format, "Text Style " + name);
    }

    [RelayCommand]
    private void Flip(string? axis)
    {
        // Each object's flag is toggled on its own, so a mixed selection stays mixed.
        if (Document is null || Document.Selection.IsEmpty) return;
        var horizontal = axis == "H";
        List<IModelCommand> commands =
        [
            .. Document.Selection.Items.Select(o =>
                SetPropertyCommand.Create(o, horizontal ? "FlipH" : "FlipV", horizontal ? !o.FlipH : !o.FlipV, null)),
        ];
        Document.Execute(new CompositeCommand(horizontal ? "Flip Horizontal" : "Flip Vertical", commands));
        // The flip is sealed so that repeated flips don't merge into one undo step.
        Document.Undo.SealMerge();
    }

    // ----- Picture Format ---------------------------------------------------------

    [RelayCommand]
    private void PictureBrightness(string? v) =>
        SetPictureLook("Brightness", double.Parse(v ?? "0", CultureInfo.InvariantCulture), "Brightness");

    [RelayCommand]
    private void PictureSaturation(string? v) =>
        SetPictureLook("Saturation", double.Parse(v ?? "100", CultureInfo.InvariantCulture), "Color Saturation");

    [RelayCommand]
    private void PictureTemperature(string? v) =>
        SetPictureLook("ColorTemperature", double.Parse(v ?? "6500", CultureInfo.InvariantCulture), "Color Tone");

    [RelayCommand]
    private void PictureContrast(string? v) =>
        SetPictureLook("Contrast", double.Parse(v ?? "0", CultureInfo.InvariantCulture), "Contrast");

    [RelayCommand]
    private void PictureRecolor(string? v)
    {
        // A value that isn't a known ImageRecolor name is ignored and nothing changes.
        if (Enum.TryParse<ImageRecolor>(v, out var recolor))
            SetPictureLook("Recolor", recolor, "Recolor");
    }

    [RelayCommand]
    private void ResetPicture() => ResetPictures(false);

    [RelayCommand]
    private void ResetPictureAndSize() => ResetPictures(true);

    /// <summary>Undo every picture adjustment on the selected pictures, optionally with
    /// the original size. A picture shown in one of its states resets that state's
    /// picture and crop instead.</summary>
    private void ResetPictures(bool withSize)
    {
        if (Document is null) return;
        var pictures = Document.Selection.Items.OfType<ImageObject>().ToList();
        if (pictures.Count == 0) return;

        IEnumerable<IModelCommand> Reset(ImageObject i)
        {
            // A picture shown in one of its states has only that state's picture and crop cleared.
            // The picture's own adjustments and size stay untouched.
            if (StateLook.Find(i, Document.StateFor(i)) is { } state)
                return
                [
                    SetPropertyCommand.Create(state, "Picture", null, "Reset State Picture"),
                    SetPropertyCommand.Create(state, "Crop", null, "Reset State Picture"),
                ];
            var size = withSize ? ResetSizeCommands(i) : Array.Empty<IModelCommand>();
            return ResetPictureCommands(i).Concat(size);
        }

        // One composite command covers every selected picture, so one undo restores them all.
        var commands = pictures.SelectMany(Reset).ToList();
        Document.Execute(new CompositeCommand(withSize ? "Reset Picture & Size" : "Reset Picture", commands));
    }

    /// <summary>The picture's original frame, kept centred where it is now; nothing
    /// when the asset is missing or has no size to go back to.</summary>
    private IEnumerable<IModelCommand> ResetSizeCommands(ImageObject i)
    {
        // This is an iterator, so these checks run only when the commands are enumerated, which is
        // inside Reset.
        if (Document is null || i.AssetId is null) yield break;
        if (Document.Project.FindAsset(i.AssetId) is not { } asset) yield break;
        var project = Document.Project;
        // The frame is centred on the picture's current centre. OriginalFrame returns null when
        // there is no size to go back to, and then nothing is resized.
        if (ImageSizing.OriginalFrame(asset.PixelWidth, asset.PixelHeight, project.SlideWidth, project.SlideHeight,
                i.X + i.Width / 2, i.Y + i.Height / 2) is not { } frame)
            yield break;
        var (x, y, width, height) = frame;
        yield return SetPropertyCommand.Create(i, "X", x, null);
        yield return SetPropertyCommand.Create(i, "Y", y, null);
        yield return SetPropertyCommand.Create(i, "Width", width, null);
        yield return SetPropertyCommand.Create(i, "Height", height, null);
    }

    private static IModelCommand[] ResetPictureCommands(ImageObject i)
    {
        IModelCommand Set(string property, object? value) => SetPropertyCommand.Create(i, property, value, null);
        return
        [
            Set("Brightness", 0.0),
            Set("Contrast", 0.0),
            Set("Recolor", ImageRecolor.None),
            Set("CropLeft", 0.0),
            Set("Saturation", 100.0),
            Set("ColorTemperature", 6500.0),
            Set("CropTop", 0.0),
            Set("CropRight", 0.0),
            Set("CropBottom", 0.0),
            Set("RecolorColor", null),
            Set("Blur", 0.0),
            Set("Sharpen", 0.0),
            Set("TransparentColor", null),
            Set("TransparentTolerance", 10.0),
            Set("TransparentFeather", 0.0),
            Set("TransparentContiguous", false),
            Set("TransparentSeedX", null),
            Set("TransparentSeedY", null),
            Set("Artistic", ArtisticEffect.None),
            Set("ArtisticAmount", 0.0),
            Set("MaskShape", null),
            Set("MaskAdjust", null),
            Set("MaskOutline", null),
            Set("BackgroundRemoval", null),
        ];
    }

    [RelayCommand]
    private async Task CompressPictures()
    {
        if (Document is null) return;
        var anySelected = Document.Selection.Items.OfType<ImageObject>().Any();
        if (_dialogs.CompressPictures(anySelected) is not { } request) return;
        var result = await ApplyCompressPicturesAsync(request);
        if (result is not null)
            _dialogs.ShowMessage(CompressReport(result), "Compress Pictures");
    }

    /// <summary>Compress the project's pictures (or only the selected ones) off the UI
    /// thread, then apply the result as one undoable command.</summary>
    public async Task<PictureCompressResult?> ApplyCompressPicturesAsync(PictureCompressRequest request)
    {
        var doc = Document;
        if (doc is null) return null;
        // A null list means every picture in the project. An empty list means "selected only" was
        // asked for with nothing selected.
        var only = request.SelectedOnly ? doc.Selection.Items.OfType<ImageObject>().ToList() : null;
        if (only is { Count: 0 })
        {
            StatusText = "Select a picture to compress";
            return null;
        }
        // The processor is read here on the UI thread before the work moves off it.
        var processor = Imaging.Processor;
        StatusText = "Compressing pictures...";
        PictureCompressResult result;
        try
        {
            result = await Task.Run(() =>
                PictureCompression.Run(doc.Project, doc.Document.Assets, processor, only, request.Options, CancellationToken.None));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError(e.Message, "Compress Pictures");
            return null;
        }
        // The result is applied on the UI thread after the await, as one command. There may be no
        // command when nothing was changed.
        if (result.Command is { } command)
            doc.Execute(command);
        StatusText = result.Summary;
        return result;
    }

    private static string CompressReport(PictureCompressResult result)
    {
        // The report lists at most 30 pictures, and the rest are counted in one line. For example,
        // 45 items produce 30 lines and then "... and 15 more".
        const int listed = 30;
        var report = new StringBuilder(result.Summary).AppendLine().AppendLine();
        foreach (var item in result.Items.Take(listed))
        {
            report.Append(item.Name).Append(": ").Append(item.Note);
            // Byte sizes are shown only for pictures that actually saved space.
            if (item.Saved > 0)
                report.Append(" (").Append(PictureCompressResult.FormatBytes(item.BytesBefore))
                      .Append(" to ").Append(PictureCompressResult.FormatBytes(item.BytesAfter)).Append(')');
            report.AppendLine();
        }
        if (result.Items.Count > listed)
            report.Append("... and ").Append(result.Items.Count - listed).AppendLine(" more");
        return report.ToString();
    }

    // ----- Media Playback ---------------------------------------------------------

    /// <summary>Start the selected clips by themselves, or wait for a click (the course author's choice).</summary>
    public bool MediaAutoPlay
    {
        // The getters read only the primary selection, while the setters write to every selected
        // clip.
        get => Document?.Selection.Primary is MediaObject m && m.AutoPlay;
        set => SetEach(o => o as MediaObject, "AutoPlay", value, value ? "Start Automatically" : "Start When Clicked");
    }

    /// <summary>Repeat the selected clips until the learner leaves the slide.</summary>
    public bool MediaLoop
    {
        get => Document?.Selection.Primary is MediaObject m && m.Loop;
        set => SetEach(o => o as MediaObject, "Loop", value, "Loop");
    }

    /// <summary>Show transport controls in the player.</summary>
    public bool MediaControls
    {
        get => Document?.Selection.Primary is MediaObject m && m.ShowControls;
        set => SetEach(o => o as MediaObject, "ShowControls", value, "Show Controls");
    }

    [RelayCommand]
    private void MediaVolume(string? v)
    {
        // A null value means full volume. The value is parsed invariantly, so the decimal point is
        // a dot whatever the culture is.
        var volume = double.Parse(v ?? "1", CultureInfo.InvariantCulture);
        SetEach(o => o as MediaObject, "Volume", volume, "Volume");
        // Dragging the slider to zero is the usual way to mute; make the checkbox agree.
        SetEach(o => o as MediaObject, "Muted", volume <= 0, "Mute");
    }

    [RelayCommand]
    private void EditSelectedText()
    {
        if (TextTarget is SlideCanvas c && Document?.Selection.Primary is { SupportsText: true } o)
            c.BeginTextEdit(o);
    }

    // ----- Project / FormatShape dialogs ------------------------------------------

    /// <summary>Ask the shell to open one project-scope dialog; no id means the LMS one.</summary>
    [RelayCommand]
    private void ShowProjectDialog(string? id) => ViewRequested?.Invoke(this, "Project:" + (id ?? "Lms"));

    /// <summary>Open the shape Format box on one of its tab pages (the Format ribbon's
    /// dialog launchers).</summary>
    [RelayCommand]
    private void ShowFormatDialog(string? page) => ViewRequested?.Invoke(this, "Dialog:" + (page ?? "FormatShape"));

    // Drawn Shape -----------------------------------------------------------------

    /// <summary>The canvas Draw Shape talks to - the board registers itself, same as
    /// <see cref="TextTarget"/>.</summary>
    public IShapeDrawCanvas? ShapeDrawCanvas
    {
        get => _shapeDrawCanvas;
        set
        {
            // Returning early for the same canvas stops ShapeDrawn from being subscribed twice,
            // which would add every drawn shape twice.
            if (ReferenceEquals(_shapeDrawCanvas, value)) return;
            // The old canvas is unhooked before the new one is hooked, so only the registered
            // canvas raises OnShapeDrawn.
            if (_shapeDrawCanvas is not null)
                _shapeDrawCanvas.ShapeDrawn -= OnShapeDrawn;
            _shapeDrawCanvas = value;
            if (value is not null)
                value.ShapeDrawn += OnShapeDrawn;
        }
    }

    /// <summary>Arm Draw Shape for one Shape Library preset, or the Text Box tool for "text".</summary>
    [RelayCommand]
    private void DrawShape(string? key)
    {
        var slide = Document?.CurrentSlide;
        if (slide is null || key is null) return;
        var text = key == "text";
        // Freeform has a tool of its own rather than a preset.
        if (!text && StartFreeformTool(key)) return;
        var preset = text ? null : ShapePresets.Find(key);
        if (!text && preset is null) return;
        if (!text) NoteRecentShape(key);
        if (_shapeDrawCanvas is null || slide.Mode == SlideLayoutMode.Responsive)
        {   // nothing to drag on (no canvas, or Flow view) - place it at the default size
            if (text) InsertObject(key);
            else InsertShape(key);
            return;
        }
        // Any connector counts as a line for the tool's Shift snapping. AddDrawnShape, however,
        // lays out only straight and elbow connectors by their span and angle.
        var isLine = preset?.Kind is ShapeKind.StraightConnector or ShapeKind.ElbowConnector
                     || preset is not null && ShapeLibrary.IsConnector(preset.Kind);
        _shapeDrawCanvas.ShapeDrawTool = new ShapeDrawTool(key, preset?.Kind, isLine);
        // Tell the author what a drag and a click will do.
        StatusText = text
            ? "Text Box: drag on the slide to draw it, or click to place it; Esc cancels"
            : $"{ShapeLibrary.Get(preset!.Kind).DisplayName}: drag on the slide to draw it (Shift keeps it " +
              $"{(isLine ? "at 45°" : "even")}, Ctrl from the centre), or click to place it; Esc cancels";
    }

    /// <summary>Keep drawing more of the same preset until Esc - the Shape Library's
    /// right-click Lock Drawing Mode. Selecting another shape unlocks again (Draw Shape
    /// re-arms without the lock).</summary>
    [RelayCommand]
    private void DrawShapeLocked(string? key)
    {
        DrawShape(key);
        var tool = _shapeDrawCanvas?.ShapeDrawTool;
        // Lock is switched on only when DrawShape actually armed this same key. If it returned
        // early (no slide, unknown key, Flow view or the freeform tool), the tool is left as it
        // was.
        if (tool is not null && !tool.Locked && tool.Key == key)
        {   // DrawShape armed it; switch the lock on
            // ShapeDrawTool is replaced with a copy rather than changed in place, so the canvas's
            // setter sees the new tool.
            _shapeDrawCanvas!.ShapeDrawTool = tool with { Locked = true };
            StatusText += " - Lock Drawing Mode: the tool stays on until Esc";
        }
    }

    private void OnShapeDrawn(object? sender, ShapeDrawing d) => AddDrawnShape(d);

    /// <summary>Turn a finished drag (or a click) on the canvas into one new object on the
    /// current slide - on the edited state's layer when a state is being edited - with the
    /// preset's defaults; a new text box opens for typing.</summary>
    public SlideObject? AddDrawnShape(ShapeDrawing d)
    {
        var doc = Document;
        if (doc?.CurrentSlide is not { } slide) return null;
        SlideObject made;
        if (d.Key == "text")
        {   // The Text Box tool: a text box where the Insert tab's Text Box makes one
            var t = ObjectKinds.Create("text",
                ObjectKinds.NextName(ObjectKinds.Get("text").DisplayName, slide.AllObjects()));
            ApplyObjectDefaults(doc.Project, t);
            Place(t, d, line: false);
            // The click check comes after Place, so the width of 24 set here replaces whatever
            // size Place left behind.
            if (d.Clicked && t is TextBoxObject box)
            {   // A click is the old placement: one character-width box, growing as you type
                box.WordWrap = false;
                box.Width = 24;
            }
            made = t;
        }
        else
        {
            if (ShapePresets.Find(d.Key) is not { } preset) return null;
            var shape = (ShapeObject)ObjectKinds.Create("shape",
                ObjectKinds.NextName(ShapeLibrary.Get(preset.Kind).DisplayName, slide.AllObjects()));
            ShapePresets.Apply(preset, shape);
            ApplyObjectDefaults(doc.Project, shape);
            var line = preset.Kind is ShapeKind.StraightConnector or ShapeKind.ElbowConnector;
            Place(shape, d, line);
            // Flips are set only for a drag, because a click has no direction.
            if (!d.Clicked && !line && ShapeLibrary.IsConnector(preset.Kind))
            {   // A connector drawn right to left or bottom to top is flipped to match
                // the direction it was drawn in.
                shape.FlipH = d.End.X < d.Start.X;
                shape.FlipV = d.End.Y < d.Start.Y;
            }
            // A dragged shape takes the proportions it was drawn with, so its aspect
            // lock starts off; a click's default size and a line keep theirs.
            if (!d.Clicked && !line)
                shape.LockAspectRatio = false;
            made = shape;
        }
        // The active layer is used only if it belongs to this slide. A layer left over from
        // another slide falls back to the base layer.
        var layer = doc.ActiveLayer is { } a && slide.AllLayers().Contains(a) ? a : slide.BaseLayer;
        // When a state is being edited, the new object goes on the layer where the attached state
        // object sits, which overrides the choice above.
        var attached = doc.AttachToEditedState(made);
        if (attached is not null)
        {
            var loc = ObjectLocation.Find(slide, attached);
            if (loc is not null) layer = loc.Layer;
        }
        doc.Execute(ModelCommands.AddObject(layer, made));
        // The add is sealed so that the next edit, such as typing into a new text box, becomes its
        // own undo step and doesn't merge into the insert.
        doc.Undo.SealMerge();
        doc.Selection.Select(made);
        StatusText = "Inserted " + made.Name;
        // This runs after Select, because EditSelectedText edits the primary selection.
        if (made is TextBoxObject) EditSelectedText();   // open it for typing, like the Ribbon's Text Box
        return made;
    }

    /// <summary>Set the drag rectangle as the new object's rectangle, rounded to a
    /// hundredth. Lines take the drag's span for their width and its angle for their
    /// rotation. A click only moves the object, keeping its default size.</summary>
    private static void Place(SlideObject o, ShapeDrawing d, bool line)
    {
        static double R(double v) => Math.Round(v, 2);
        if (d.Clicked)
        {   // A click is the default size where the drop landed
            o.X = R(d.Box.X);
            o.Y = R(d.Box.Y);
            return;
        }
        switch (line)
        {
            case true:
                // The span between the two points, centred on their midpoint, and the
                // angle for the drawn direction.
                {
                    var dx = d.End.X - d.Start.X;
                    var dy = d.End.Y - d.Start.Y;
                    // A click with no movement would give a length of zero, and the floor of 1
                    // keeps the line at least one unit long.
                    var length = Math.Max(1, Math.Sqrt(dx * dx + dy * dy));
                    o.Width = R(length);
                    // The line is laid out unrotated around the midpoint of the drag and then
                    // turned about its centre. For example, from (100, 100) to (200, 100) the
                    // length is 100, so X = (100 + 200 - 100) / 2 = 100.
                    o.X = R((d.Start.X + d.End.X - length) / 2);
                    // The object's current height is kept, so the line's box straddles the
                    // midpoint vertically. Height has to be set before Place is called.
                    o.Y = R((d.Start.Y + d.End.Y - o.Height) / 2);
                    // Atan2 takes y before x, so with y growing down the slide the angle is
                    // measured clockwise from the slide's right. For example, a drag from (100,
                    // 100) to (100, 200) gives dx 0, dy 100, so the angle is 90 and the line
                    // points down.
                    var angle = Math.Atan2(dy, dx) * 180 / Math.PI;   // 0 the slide right, 90 down
                    // Atan2 returns a value from -180 to 180, and a negative angle is shifted into
                    // 0 to 360. For example, a drag straight up gives -90, which is stored as a
                    // rotation of 270.
                    o.Rotation = R(angle < 0 ? angle + 360 : angle);
                    break;
                }
            case false:
                o.X = R(d.Box.X);
                o.Y = R(d.Box.Y);
                o.Width = R(Math.Max(1, d.Box.Width));
                o.Height = R(Math.Max(1, d.Box.Height));
                break;
        }
    }

    /// <summary>
    /// The gallery is built once, on first use, and then cached.
    /// </summary>
    public IReadOnlyList<ShapeGalleryGroup> ShapeGallery => _shapeGallery ??= BuildShapeGallery();
}
