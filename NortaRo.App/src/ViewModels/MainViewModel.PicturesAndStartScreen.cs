using System.IO;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;
using NortaRo.Publish;
using NortaRo.Wpf.Editing;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The main window's view-model: owns the open <see cref="DocumentViewModel"/> and the
/// document-level commands (New / Open / Save / Undo / Redo / zoom ...).
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Builds the nine Brightness/Contrast gallery steps from -40% to +40% in steps of 10. Each
    /// step carries a grey swatch for brightness and a dark/bright pair for contrast.
    /// </summary>
    private IReadOnlyList<PictureAdjustStep> BuildAdjustSteps()
    {
        var steps = new List<PictureAdjustStep>();
        for (int v = -40; v <= 40; v += 10)
        {
            // The step as a fraction, so -40 becomes -0.4.
            double s = v / 100.0;
            // The brightness swatch grey is 128 + 2.5·v, which runs from 28 at -40 up to 228 at
            // +40. Clamping keeps the cast into a byte in range.
            byte mono = (byte)Math.Clamp(128 + v * 2.5, 0, 255);
            // The contrast pair spreads around mid-grey by 70·(1+s). At -40 the spread is 42,
            // giving 86 and 170; at +40 it is 98, giving 30 and 226.
            double spread = 70 * (1 + s);
            byte dark = (byte)Math.Clamp(128 - spread, 0, 255);
            byte bright = (byte)Math.Clamp(128 + spread, 0, 255);
            // The "+0;-0" format forces a sign, so labels read "+10%" or "-10%". The zero step is
            // labelled "0%" and "Normal" instead of "+0%".
            steps.Add(new PictureAdjustStep(v.ToString("0", System.Globalization.CultureInfo.InvariantCulture), v == 0 ? "0%" : $"{v:+0;-0}%",
                v == 0 ? "Normal" : $"{v:+0;-0}%", $"#{mono:X2}{mono:X2}{mono:X2}",
                System.Windows.Media.Color.FromRgb(dark, dark, dark),
                System.Windows.Media.Color.FromRgb(bright, bright, bright),
                PictureBrightnessCommand, PictureContrastCommand));
        }
        return steps;
    }

    /// <summary>Picture ▸ Crop ▸ Crop: show/hide the interactive crop overlay. Cropping is
    /// a non-destructive rectangle for any picture; the companion crop commands keep this
    /// toggle visible for that whole edit.</summary>
    public bool IsCropMode
    {
        // Without a slide canvas as the text target there is no crop overlay, so the toggle reads
        // off.
        get => (TextTarget as NortaRo.Wpf.Controls.SlideCanvas)?.CropMode ?? false;
        set
        {
            if (TextTarget is NortaRo.Wpf.Controls.SlideCanvas canvas && canvas.CropMode != value) canvas.CropMode = value;
            // The change is raised even when the canvas refused or already matched, so a bound
            // toggle re-reads the real state.
            OnPropertyChanged(nameof(IsCropMode));
        }
    }

    /// <summary>Crop mode is rectangle-only now (shapes cropped to a shape left its handles
    /// stranded mid-picture); selecting a non-picture switches it off.</summary>
    private void LeaveCropIfNotPicture()
    {
        // Only turns crop off, never on, so choosing a picture again does not re-enter crop mode
        // by itself.
        if (!IsPictureSelection && IsCropMode) IsCropMode = false;
    }

    /// <summary>Picture ▸ Picture Effects ▸ Artistic Effects ▸ colour overlays: recolour the
    /// selected picture(s).</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureTint(string? color)
    {
        // A blank colour does nothing, so a tint never sets the mode without also setting its
        // colour.
        if (Document == null || string.IsNullOrWhiteSpace(color)) return;
        var images = Document.Selection.Items.OfType<NortaRo.Core.Model.ImageObject>().ToList();
        // Mode first, and value second so the pair replays as one durable operation.
        var commands = NortaRo.Core.Model.StateLook.SetPicture(images,
            Document.StateFor, "Recolor", NortaRo.Core.Model.ImageRecolor.Tint);
        // The colour commands are appended after the mode commands, so inside the single composite
        // the mode is applied before the value.
        commands.AddRange(NortaRo.Core.Model.StateLook.SetPicture(images,
            o => Document.StateFor(o), "RecolorColor", color));
        if (commands.Count > 0)
            Document.Execute(new NortaRo.Core.Commands.CompositeCommand("Recolor", commands));
    }

    /// <summary>
    /// No argument means 0, which is no blur.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureBlur(string? v)
        => SetPictureLook("Blur", double.Parse(v ?? "0", System.Globalization.CultureInfo.InvariantCulture), "Blur");

    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureSharpen(string? v)
        => SetEach<double>(o => o as NortaRo.Core.Model.ImageObject, "Sharpen",
            double.Parse(v ?? "0", System.Globalization.CultureInfo.InvariantCulture), "Sharpen");

    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureArtistic(string? effect)
    {
        // Effect names match without regard to case. An unknown name is ignored rather than
        // clearing an existing effect.
        if (!Enum.TryParse<NortaRo.Core.Model.ArtisticEffect>(effect, true, out var kind)) return;
        SetEach<NortaRo.Core.Model.ArtisticEffect>(o => o as NortaRo.Core.Model.ImageObject, "Artistic", kind,
            kind == NortaRo.Core.Model.ArtisticEffect.None ? "No Artistic Effect" : "Artistic Effect");
    }

    /// <summary>
    /// No argument means a strength of 50.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureArtisticAmount(string? v)
        => SetEach<double>(o => o as NortaRo.Core.Model.ImageObject, "ArtisticAmount",
            double.Parse(v ?? "50", System.Globalization.CultureInfo.InvariantCulture), "Artistic Effect Strength");

    /// <summary>The ribbon's shape gallery for Crop ▸ Cut ▸ Shape — the framed picture shapes.
    /// Geometries built once, frozen, shared by every invocation.</summary>
    public IReadOnlyList<ShapeCommandItem> CropToShapeItems =>
        _cropToShapeItems ??= NortaRo.Core.Media.Imaging.PictureMask.Menu
            .Select(kind => new ShapeCommandItem(
                kind.ToString(), NortaRo.Core.Media.Imaging.PictureMask.Name(kind),
                System.Windows.Media.Geometry.Parse("F1 " + NortaRo.Core.Shapes.ShapeLibrary.Get(kind)
                    .Build(GlyphHeight, 16.0, null).D),
                true, "Shapes", PictureCropToShapeCommand))
            .Select(item => { item.Glyph.Freeze(); return item; })
            .ToList();

    /// <summary>Set the selected picture to an exact crop shape.</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureCropToShape(string? kind)
    {
        // A shape is accepted only when the picture mask supports it. Any other name becomes null.
        ShapeKind? shape = Enum.TryParse<ShapeKind>(kind, out var parsed) && NortaRo.Core.Media.Imaging.PictureMask.Supports(parsed)
            ? parsed : null;
        // "None" is the one name allowed through with a null shape, and it clears the crop shape.
        // Any other unsupported name does nothing.
        if (shape == null && kind != "None") return;
        ApplyCropShape(new NortaRo.App.Views.CropShapeResult(shape, null, null));
    }

    /// <summary>Picture ▸ Format ▸ Colour ▸ Transparent Color ▸ Pick Color on Picture — put the canvas
    /// into pick mode (the next canvas click samples the image instead of selecting).</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PickPictureTransparentColor()
    {
        // Sampling needs exactly one picture, because the sampled colour belongs to a single
        // image.
        if (TextTarget is not NortaRo.Wpf.Controls.SlideCanvas canvas
            || Document is not { } || Document.Selection.Items.OfType<NortaRo.Core.Model.ImageObject>().Count() != 1)
        {
            StatusText = "Select one picture first";
            return;
        }
        canvas.PictureColorPickMode = true;
        // The flag is read back after setting it, so the message reflects whether the canvas
        // actually entered pick mode.
        StatusText = canvas.PictureColorPickMode
            ? "Click the colour on the picture that should become transparent (Escape cancels)"
            : "Select one picture first";
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureTransparentColor(string? color)
    {
        // "none" / "transparent" resets; "@accent1" etc resolve to their current project-theme
        // colour when the theme knows the role.
        string? value = string.IsNullOrWhiteSpace(color) || color.Equals("none", StringComparison.OrdinalIgnoreCase)
            || color == "transparent" ? null : color;
        // A theme role the theme cannot resolve is kept as the literal "@..." text.
        if (value != null && value.StartsWith('@')
            && Document?.Project.Theme.ResolveColor(value) is { } palette) value = palette;

        // The value is worked out before the document check. Only the commands need a document.
        if (Document == null) return;
        // The colour AND the two clicked-point seeds cleared with it go as ONE undo entry —
        // a stale seed pair must never outlive its colour.
        var commands = Document.Selection.Items.OfType<NortaRo.Core.Model.ImageObject>()
            .Where(i => !i.Locked)
            .SelectMany(i => new NortaRo.Core.Commands.IModelCommand[]
            {
                NortaRo.Core.Commands.SetPropertyCommand.Create(i, nameof(i.TransparentColor), value),
                NortaRo.Core.Commands.SetPropertyCommand.Create(i, nameof(i.TransparentSeedX), null),
                NortaRo.Core.Commands.SetPropertyCommand.Create(i, nameof(i.TransparentSeedY), null),
            })
            .ToList();
        // Locked pictures are skipped. When every selected picture is locked, nothing is executed
        // and no empty undo entry is made.
        if (commands.Count > 0) Document.Execute(new NortaRo.Core.Commands.CompositeCommand(value == null ? "No Transparent Color" : "Set Transparent Color", commands));
    }

    /// <summary>
    /// No argument means a tolerance of 10.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureTransparentTolerance(string? v)
        => SetEach<double>(o => o as NortaRo.Core.Model.ImageObject, "TransparentTolerance",
            double.Parse(v ?? "10", System.Globalization.CultureInfo.InvariantCulture), "Transparency Tolerance");

    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureTransparentFeather(string? v)
        => SetEach<double>(o => o as NortaRo.Core.Model.ImageObject, "TransparentFeather",
            double.Parse(v ?? "0", System.Globalization.CultureInfo.InvariantCulture), "Transparency Soft Edge");

    [CommunityToolkit.Mvvm.Input.RelayCommand] private void PictureTransparentContiguous(string? v)
    {
        // No argument flips the flag; an explicit argument sets it.
        bool on = v != null ? bool.Parse(v) : !(Document?.Selection.Items.OfType<NortaRo.Core.Model.ImageObject>().FirstOrDefault()?.TransparentContiguous ?? false);
        SetEach<bool>(o => o as NortaRo.Core.Model.ImageObject, "TransparentContiguous",
            on, on ? "Connected Area Only" : "Every Matching Pixel");
        // Connected-area mode needs a start point. This hint appears only when a colour is set but
        // no seed has been picked yet.
        if (on && Document?.Selection.Items.OfType<NortaRo.Core.Model.ImageObject>()
            .Any(i => i.TransparentColor != null && i.TransparentSeedX == null) == true)
            StatusText = "Use Pick Color on Picture to choose where the connected area starts";
    }

    /// <summary>The Insert Picture dialog's filter — every raster, Windows metafile
    /// AND SVG format this application can import.</summary>
    public static string PictureFileFilter => NortaRo.App.Services.Imaging.PictureImporter.DialogFilter(true, true);

    /// <summary>Backstage ▸ Options ▸ Downscale Large Pictures: resize big images while
    /// inserting.</summary>
    public bool DownscaleLargePictures
    {
        get => Imaging.Settings.DownscaleLargePictures;
        set
        {
            // Setting the same value skips both the settings save and the change notification.
            if (value == DownscaleLargePictures) return;
            Imaging.Settings.DownscaleLargePictures = value;
            Imaging.Save();
            OnPropertyChanged(nameof(DownscaleLargePictures));
        }
    }

    /// <summary>True when <paramref name="path"/> can be inserted as a picture — either of the
    /// two shared gates agreeing.</summary>
    public static bool IsInsertablePicture(string? path)
        => NortaRo.Core.Media.Imaging.ImageFormatSniffer.IsImportExtension(path)
           || NortaRo.App.Services.Imaging.PictureImporter.IsPicture(path);

    /// <summary>Insert Picture ▸ From File: one undoable command per picture. The import runs
    /// on the thread pool — a multi-image TIFF fax or a very large PNG can stall the
    /// UI thread for seconds.</summary>
    public async Task InsertPictureFilesAsync(IReadOnlyList<string> paths)
    {
        Slide? slide = Document?.CurrentSlide;
        // With no slide or no files, nothing is inserted and no status is shown.
        if (slide == null || paths.Count == 0) return;
        var doc = Document!;
        var notes = new List<string?>();
        // Each inserted picture is shifted 20 further than the last, so several pictures cascade
        // instead of stacking exactly. An SVG file does not advance the shift.
        int offset = 0;
        foreach (string path in paths)
        {
            if (Path.GetExtension(path).Equals(".svg", StringComparison.OrdinalIgnoreCase))
            {
                // The Insert Picture dialog offers SVG alongside raster formats; an SVG goes
                // through the SVG import instead.
                InsertSvgFile(path);
                continue;
            }
            NortaRo.App.Services.Imaging.ImportedPicture imported;
            try
            {
                // Only a TIFF is probed for pages. A probe that returns nothing counts as one
                // page.
                int pages = await Task.Run(() => NortaRo.Core.Media.Imaging.ImageFormatSniffer.Detect(path) ==
                    NortaRo.Core.Media.Imaging.ImageFormatKind.Tiff
                    ? Imaging.Processor.Probe(path)?.FrameCount ?? 1 : 1);
                // The page question appears only for a multi-page TIFF and runs on the UI thread
                // between the two background steps.
                int? tiffPage = pages <= 1 ? null : ChooseTiffPage(pages);
                // The chosen page is captured in the lambda, so the importer receives the same
                // index for every request.
                imported = await Task.Run(() => NortaRo.App.Services.Imaging.PictureImporter.Import(
                    doc.Document, path, NortaRo.Core.Media.Imaging.ImageImportPurpose.InsertPicture,
                    _ => tiffPage, Imaging));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Only file-access errors are reported and skipped, and the remaining files still
                // import. Any other exception stops the whole batch.
                _dialogs.ShowError($"Could not import the picture '{Path.GetFileName(path)}':\n{ex.Message}");
                continue;
            }
            var asset = imported.Asset;
            var image = (ImageObject)ObjectKinds.Create("image", ObjectKinds.NextName(Path.GetFileNameWithoutExtension(path), slide.AllObjects()));
            image.AssetId = asset.Id;
            image.Stretch = ImageStretch.Uniform;   // fit, preserve ratio
            // A picture with unknown pixel size keeps the default object size.
            if (asset.PixelWidth > 0 && asset.PixelHeight > 0)
            {
                // Ratio-locked to the source pixels.
                if (slide.Mode == SlideLayoutMode.Responsive) image.AspectRatio = Math.Round(asset.PixelWidth / (double)asset.PixelHeight, 4);
                // A sensible on-slide size: fit comfortably, never enlarge past 1 px/pt.
                double f = Math.Min(1.0, Math.Min(doc.Project.SlideWidth * 0.6 / asset.PixelWidth, doc.Project.SlideHeight * 0.6 / asset.PixelHeight));
                // The scale f is min(1, 0.6·slide width ÷ pixel width, 0.6·slide height ÷ pixel
                // height). For example, a 2000×1000 picture on a 960×540 slide gets f = min(0.288,
                // 0.324) = 0.288, so it is inserted at 576×288. A small picture keeps f = 1.
                image.Width = Math.Round(asset.PixelWidth * f);
                image.Height = Math.Round(asset.PixelHeight * f);
            }
            image.X += offset; image.Y += offset; offset += 20;
            image.Accessibility.AltText = Path.GetFileNameWithoutExtension(path);
            // Asset first so the object never references a missing asset if the step fails.
            using (var tx = doc.Undo.BeginTransaction("Insert " + image.Name))
            {
                // Both steps sit inside one transaction, so the asset and the object undo
                // together.
                doc.Execute(NortaRo.Core.Commands.ModelCommands.AddAsset(doc.Project, asset));
                Insert(slide, image);
            }
            string? message = imported.Message;
            // Importer notes are gathered and shown once, joined with "; ", after the whole batch.
            if (message != null) notes.Add(Path.GetFileName(path) + ": " + message);
        }
        if (notes.Count > 0) StatusText = "Picture " + string.Join("; ", notes);
    }

    /// <summary>Ask which page of a multi-image TIFF (e.g. a fax) to insert, defaulting to the
    /// first; null when the answer is not a number.</summary>
    private int? ChooseTiffPage(int pages)
        => int.TryParse(_dialogs.Prompt($"This TIFF file has {pages} pages. Which page do you want to insert (1 to {pages})?", "1", "Insert Picture"), out var n)
            ? Math.Clamp(n, 1, pages) - 1 : null;

    /// <summary>Route a picked SVG file through <see cref="InsertSvgCommand"/>.</summary>
    private void InsertSvgFile(string path)
    {
        // Stash the path across the synchronous command run only: a field outliving the call
        // would shadow a path the next Paste or Insert-from-File supplies.
        string? previous = _pendingSvgPath;
        // The previous value is restored rather than cleared, so a nested call leaves the outer
        // path intact.
        _pendingSvgPath = path;
        try { InsertSvgCommand.Execute(null); }
        finally { _pendingSvgPath = previous; }
    }

    /// <summary>Our own copy just wrote the system clipboard — remember the written sequence
    /// number so the next Paste can recognise it as an internal copy. Overwritten on every
    /// in-app copy: only the most recent one ever needs to win.</summary>
    private void MarkInAppCopy() => _inAppCopySequence = ClipboardSequence();

    /// <summary>
    /// Only files that still exist and pass the picture gate are kept. Other dropped paths are
    /// silently left out.
    /// </summary>
    private List<string> ClipboardPictureFiles()
        => SystemClipboard.FileDropList().Where(f => File.Exists(f) && IsInsertablePicture(f)).ToList();

    /// <summary>The system clipboard's change sequence.</summary>
    private uint ClipboardSequence() => SystemClipboard.Sequence;

    // The name of the shadow preset matching the primary selection's effects: "None",
    // "Glow", a preset name, or "Custom".
    public string ShadowPresetName
    {
        get
        {
            var o = Document?.Selection.Primary;
            if (o == null) return "None";
            var fx = NortaRo.Core.Model.StateLook.EffectsFor(o, Document!.StateFor(o));
            // An empty glow colour counts as no glow.
            if (!fx.Shadow && (fx.GlowColor is not { Length: > 0 })) return "None";
            // A shadow matches a preset when blur and distance agree within 0.01 and opacity
            // within 0.005. Angle is not compared. A shadow that matches no preset reads "Custom".
            return !fx.Shadow ? "Glow" : ShadowPresets.FirstOrDefault(p => p.On
                && Math.Abs(p.Blur - fx.ShadowBlur) < 0.01 && Math.Abs(p.Distance - fx.ShadowDistance) < 0.01
                && Math.Abs(p.Opacity - fx.ShadowOpacity) < 0.005)?.Name ?? "Custom";
        }
        set => ApplyShadowPreset(value);
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand] private void ApplyShadowPreset(string name)
    {
        // Preset names match without regard to case. An unknown name, including "Custom", changes
        // nothing.
        var preset = ShadowPresets.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        if (preset is null) return;
        SetEffects("Shadow: " + preset.Name, (fx, c) =>
        {
            c.Add(Fx(fx, nameof(fx.Shadow), preset.On));
            // A preset that turns the shadow off leaves the stored blur, distance, angle and
            // opacity untouched.
            if (preset.On)
            {
                c.Add(Fx(fx, nameof(fx.ShadowBlur), preset.Blur));
                c.Add(Fx(fx, nameof(fx.ShadowDistance), preset.Distance));
                c.Add(Fx(fx, nameof(fx.ShadowAngle), preset.Angle));
                c.Add(Fx(fx, nameof(fx.ShadowOpacity), preset.Opacity));
            }
            // The glow is written even for shadow presets, so applying one replaces any existing
            // glow.
            c.Add(Fx(fx, nameof(fx.GlowColor), preset.Glow));
        });
        // Raised by hand because the name is computed from the effects and has no backing field.
        OnPropertyChanged(nameof(ShadowPresetName));
    }

    /// <summary>Home ▸ Font ▸ Typography preset: set the full font, size, bold, italic and
    /// decoration values where the preset defines them. Heading chooses the project
    /// theme's heading font.</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private void ApplyTypography(string? name)
    {
        var preset = TypographyPresets.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        if (preset is null) return;
        var theme = Document?.Project.Theme;
        var format = new NortaRo.Wpf.Editing.RunFormat
        {
            FontFamily = preset.Heading ? theme?.HeadingFont : string.Empty,
            FontSize = preset.Size,
            Bold = preset.Bold,
            Italic = preset.Italic,
            Underline = false,
            Color = string.Empty
            // Character spacing, hyperlink and superscript/subscript are intentionally not
            // preset values.
        };
        ApplyRun(format, "Typography: " + preset.Name);
    }

    /// <summary>Animation ▸ Timing: the shared (uniform) duration of the selection's entrance
    /// and exit effects, or null when there is none or the timings differ.</summary>
    public double? AnimationSeconds
    {
        get
        {
            // Effects left at their default value are not counted, so an object with only an
            // entrance still reports that entrance's duration.
            var durations = Document?.Selection.Items
                .SelectMany(o => new[] { o.Timeline.Entrance, o.Timeline.Exit })
                .Where(a => a.Effect != default)
                .Select(a => a.Duration)
                .Distinct()
                .ToList();
            // With no selection, no effects, or two or more different durations, the result is
            // null.
            return durations is { Count: 1 } ? durations[0] : null;
        }
        // Clearing the box (null) changes nothing.
        set { if (value is { } v) SetAnimationSpeed(v.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
    }

    /// <summary>Animation ▸ Timing ▸ Duration: both effects of every selected object get
    /// the gallery value (or an arbitrary typed duration), as ONE undo entry.</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand] private void SetAnimationSpeed(string? value)
    {
        // An empty selection or a null value makes no undo entry.
        if (Document == null || Document.Selection.IsEmpty || value is null) return;
        // A gallery speed label ("Medium") wins over a typed seconds value.
        double d = NortaRo.App.ViewModels.Properties.PresetSets.DurationValues
            .FirstOrDefault(x => string.Equals(x.Label, value, StringComparison.OrdinalIgnoreCase)).Label is not null
            ? NortaRo.App.ViewModels.Properties.PresetSets.DurationValues
                .First(x => string.Equals(x.Label, value, StringComparison.OrdinalIgnoreCase)).Seconds
            : double.TryParse(value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : double.NaN;
        // An unparsable text (NaN), an infinite value, zero or a negative duration is rejected.
        if (!double.IsFinite(d) || d <= 0) return;
        var commands = new List<NortaRo.Core.Commands.IModelCommand>();
        foreach (var o in Document.Selection.Items)
        {
            // Both effects are rewritten even when one is unused, so any effect added later starts
            // at the same duration.
            commands.Add(NortaRo.Core.Commands.SetPropertyCommand.Create(o.Timeline, nameof(o.Timeline.Entrance),
                o.Timeline.Entrance with { Duration = d }));
            commands.Add(NortaRo.Core.Commands.SetPropertyCommand.Create(o.Timeline, nameof(o.Timeline.Exit),
                o.Timeline.Exit with { Duration = d }));
        }
        Document.Execute(new NortaRo.Core.Commands.CompositeCommand($"Animation Speed {d:0.##} s", commands));
        Document.Undo.SealMerge();
        OnPropertyChanged(nameof(AnimationSeconds));
    }

    public PublishViewModel Publish { get; }
    public StartScreenViewModel StartScreen => _startScreen ??= new StartScreenViewModel(this, _settings, null, null, null, null);
    public IReadOnlyList<RecentFileItem> RecentFiles => _settings.Current.RecentFiles
        .Select(p => new RecentFileItem(p)).ToList();

    /// <summary>Shared preview sessions for every builder.
    ///
    /// Reads the picture export options live from <see cref="Imaging"/>, so Preview shows
    /// the picture as the chosen settings would output it.</summary>
    public NortaRo.App.Services.PreviewService PreviewBuilder
        => _previewService ??= new NortaRo.App.Services.PreviewService(
            _publisher, () => Imaging.CreatePreviewImageOptions(), null);

    /// <summary>Raised with a view name when a command wants the shell to switch to
    /// another view.</summary>
    public event EventHandler<string>? ViewRequested;

    [RelayCommand] private async Task StartNew() => await NewAsync();
    [RelayCommand] private async Task StartResponsive()
    {
        var previous = Document;
        await NewAsync();
        if (Document == null || ReferenceEquals(Document, previous)) return;
        Slide? slide = Document?.CurrentSlide;
        // Only a blank fixed slide is converted. If NewAsync was cancelled or left objects, the
        // slide stays as it is.
        if (slide != null && slide.Mode == SlideLayoutMode.Fixed && !slide.AllObjects().Any())
        {
            Document!.Execute(NortaRo.Core.Commands.SlideCommands.ConvertToResponsive(Document.Project, slide));
        }
        // Marking the document saved means the automatic conversion does not by itself make the
        // new project count as modified.
        Document?.Undo.MarkSaved();
    }

    [RelayCommand] private async Task StartOpen()
    {
        string? path = _dialogs.ShowOpenFile("NortaRo project (*.cfproj)|*.cfproj", "Open Project");
        if (path is null) return;
        await OpenPathAsync(path);
    }

    [RelayCommand] private void StartDemo() => LoadDemo();
    [RelayCommand] private async Task StartRecent(string? path) => await OpenRecent(path);

    // ---- File ▸ Open Recent: each entry opens its own project file ------------------

    /// <summary>Open one of the most recent projects (MRU list); a missing file is dropped
    /// from the list with a message instead of crashing the load.</summary>
    [RelayCommand]
    private async Task OpenRecent(string? path)
    {
        if (path is null) return;
        // The existence check comes before the close prompt, so a dead entry is dropped without
        // asking to close the current project.
        if (!File.Exists(path))
        {
            _dialogs.ShowError("The file no longer exists:\n" + path);
            _settings.RemoveRecent(path);
            OnPropertyChanged(nameof(RecentFiles));
            return;
        }
        // If the user cancels closing, the current project stays open and the recent list is
        // unchanged.
        if (!await ConfirmCloseAsync()) return;
        await OpenPathAsync(path);
        // The list is refreshed after opening because opening can reorder or add recent entries.
        OnPropertyChanged(nameof(RecentFiles));
    }

    // ---- Native File tab actions (PowerPoint File>Publish / Animations) -------------

    /// <summary>Publish tab: switch the Backstage to its Publish page.</summary>
    [RelayCommand] private void ShowPublish() => ViewRequested?.Invoke(this, "Publish");

    // ---- Animations: interactive State triggers -------------------------------------

    /// <summary>States tab: switch the Backstage to its States page.</summary>
    [RelayCommand] private void ShowStatesTab() => ViewRequested?.Invoke(this, "States");

    /// <summary>States page's Trigger ▸ New: ask the shell for the add-trigger view.</summary>
    [RelayCommand] private void AddTrigger() => ViewRequested?.Invoke(this, "AddTrigger");
}
