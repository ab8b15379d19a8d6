/*
 * Handles the editor commands for opening bundled samples, saving the selection as a PNG,
 * inserting screenshots, hiding, locking and revealing objects, and formatting shapes (fill,
 * gradient, outline, dashes, shadow, glow, soft edges). Most edits here wrap their property writes
 * in one command, pass it to Document.Execute, then call Undo.SealMerge so the next edit starts a
 * separate undo step. The commands share Document and its Selection, report through StatusText,
 * and remember LastFill and LastOutline for later presets. RaiseShapeFormat re-announces every
 * selection-dependent property so bound controls refresh when the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Recording;
using NortaRo.App.ViewModels.Recording;
using NortaRo.App.Views;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Export;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>The bundled samples, opened on demand as new projects.</summary>
    public NortaRo.Core.Samples.SampleLibrary SampleLibrary
    {
        // Created lazily with two null arguments on first read; the setter lets another library
        // replace it.
        get => _sampleLibrary ??= new NortaRo.Core.Samples.SampleLibrary(null, null);
        set => _sampleLibrary = value;
    }

    [RelayCommand]
    private async Task<bool> NewFromSample(string id)
    {
        // An id that Find no longer knows only sets a status message; a sample found with an Error
        // is reported in a dialog instead.
        var sample = SampleLibrary.Find(id);
        if (sample == null)
        {
            StatusText = "That sample is no longer available.";
            return false;
        }
        if (sample.Error != null)
        {
            _dialogs.ShowError($"The sample '{sample.Name}' cannot be opened:\n{sample.Error}", "Samples");
            return false;
        }
        // The user is asked about closing the current document before anything is loaded;
        // declining leaves everything as it was.
        if (!await ConfirmCloseAsync()) return false;

        NortaRo.Core.Model.Project project;
        NortaRo.Core.IO.IAssetStore assets;
        try
        {
            (project, assets) = SampleLibrary.Open(sample);
        }
        catch (NortaRo.Core.IO.ProjectFormatException ex)
        {
            // Only ProjectFormatException is turned into a dialog; any other exception from Open
            // propagates to the caller.
            _dialogs.ShowError(ex.Message, "Samples");
            return false;
        }
        // Save As / Save use DocumentPath — keeping the sample's bundle path would
        // write the project back into Samples\<id>\project.xml.
        SetDocument(ProjectDocument.FromLoaded(project, assets, null, unsaved: false));
        // Marks the freshly loaded project's undo position as saved.
        Document?.Undo.MarkSaved();
        IsStartPageVisible = false;
        IsTemplateGalleryVisible = false;
        StatusText = $"New project from sample {sample.Name}";
        return true;
    }

    [RelayCommand]
    private void SaveAsPicture()
    {
        var doc = Document;
        // Returns when there is no document or the selection is empty.
        if (doc?.Selection is not { IsEmpty: false }) return;

        var items = doc.Selection.Items;
        // One object suggests its own name, several suggest "Picture"; characters invalid in file
        // names become underscores, so "Logo:v2" becomes "Logo_v2.png".
        var name = items.Count == 1 ? items[0].Name : "Picture";
        foreach (var invalid in Path.GetInvalidFileNameChars())
            name = name.Replace(invalid, '_');

        var path = _dialogs.ShowSaveFile(SavePictureFilter, name + ".png", "Save as Picture");
        // A null path means the save dialog was cancelled.
        if (path != null) SaveSelectionAsPicture(path);
    }

    /// <summary>
    /// Writes the selected objects as a PNG. Fixed slides are drawn at twice their size;
    /// on other layouts only a single picture can be saved, by copying its file.
    /// </summary>
    public bool SaveSelectionAsPicture(string path)
    {
        var doc = Document;
        // Needs both a non-empty selection and a current slide; either missing returns false
        // without a message.
        if (doc?.Selection is not { IsEmpty: false } || doc.CurrentSlide is not { } slide) return false;

        var objects = doc.Selection.Items.ToList();
        try
        {
            if (slide.Mode != SlideLayoutMode.Fixed)
            {
                // Outside fixed layouts the only path is a plain file copy: exactly one
                // ImageObject whose asset resolves to an existing file, overwriting the target.
                if (objects.Count == 1
                    && objects[0] is ImageObject { AssetId: { } assetId }
                    && doc.Project.FindAsset(assetId) is { } asset
                    && doc.AssetPath(asset) is { } source
                    && File.Exists(source))
                {
                    File.Copy(source, path, true);
                    StatusText = "Saved the picture to " + Path.GetFileName(path);
                    return true;
                }
                StatusText = "Save as Picture works for objects on fixed slides (and single pictures)";
                return false;
            }

            // Renders at scale 2; the tuple carries the PNG bytes in Item1 and the pixel width and
            // height in Item3 and Item4, which the status line reports.
            if (ObjectPictureRenderer.Render(doc.Project, slide, objects, doc.AssetPath, 2d) is not { } picture)
            {
                StatusText = "Nothing to draw as a picture";
                return false;
            }
            File.WriteAllBytes(path, picture.Item1);
            StatusText = $"Saved {picture.Item3} x {picture.Item4} picture to {Path.GetFileName(path)}";
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The picture could not be saved:\n" + ex.Message, null);
            return false;
        }
    }

    [RelayCommand]
    private async Task InsertScreenshotAsync(string mode)
    {
        // Needs a current slide to insert into and the main window to own the capture UI.
        if (Document?.CurrentSlide == null || Application.Current?.MainWindow is not { } owner) return;

        var screen = new Win32Screen();
        var capture = new GdiScreenCapture(screen);
        BitmapSource? picture;
        // "clip" goes straight to region picking; any other mode opens the screenshot window,
        // which returns a picture or asks for clipping instead.
        if (mode == "clip")
        {
            picture = await ClipScreenAsync(owner, screen, capture);
        }
        else
        {
            var screenshot = new ScreenshotViewModel(capture);
            ScreenshotWindow.Show(owner, screenshot);
            picture = screenshot.ClippingRequested
                ? await ClipScreenAsync(owner, screen, capture)
                : screenshot.Picture;
        }
        if (picture == null) return;

        string path;
        try
        {
            // The capture is written to a temporary PNG named from the current time, so it can be
            // inserted like any picture file.
            path = GdiScreenCapture.SavePng(picture, GdiScreenCapture.TempPath(DateTime.Now));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("Could not save the screenshot: " + ex.Message, null);
            return;
        }

        try
        {
            // The status line is only updated when the insert completes without throwing.
            await InsertPictureFilesAsync([path]);
            StatusText = $"Screenshot inserted ({picture.PixelWidth} x {picture.PixelHeight} pixels)";
        }
        finally
        {
            // The temporary folder is only a courtesy clean-up.
            try
            {
                // Runs in finally so the temporary folder goes whether or not the insert
                // succeeded; failures to delete are swallowed.
                Directory.Delete(Path.GetDirectoryName(path)!, true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }
    }

    /// <summary>
    /// Hides the window, grabs the whole desktop and lets the user pick a region of it;
    /// null when the pick is cancelled or falls outside the desktop.
    /// </summary>
    private static async Task<BitmapSource?> ClipScreenAsync(Window owner, IScreenInfo screen, IScreenCapture capture)
    {
        // The virtual screen spans every monitor, so the capture and the pick cover the whole
        // desktop.
        var desktop = screen.VirtualScreen;
        // The window is hidden and the delay awaited so the app itself is not in the capture.
        owner.Hide();
        BitmapSource full;
        ScreenRegion? picked;
        try
        {
            await Task.Delay(HideDelay);
            // The desktop is captured before the picker opens, so the picker's own overlay is
            // never in the bitmap.
            full = capture.CaptureRegion(desktop);
            picked = await new RegionPicker(screen).PickAsync(CancellationToken.None);
        }
        finally
        {
            // In finally so the window comes back even if capturing or picking throws.
            owner.Show();
            owner.Activate();
        }

        // CropWithin yields null when the picked region lies outside the desktop, which cancels
        // like an empty pick.
        if (picked is not { } region || ScreenshotMath.CropWithin(desktop, region) is not { } crop) return null;

        var clipped = new CroppedBitmap(full, new Int32Rect(crop.X, crop.Y, crop.Width, crop.Height));
        // Freezing makes the cropped bitmap immutable so it can be shared across threads.
        clipped.Freeze();
        return clipped;
    }

    [RelayCommand]
    private void ShowSelectionPane()
    {
        ViewRequested?.Invoke(this, SelectionPaneView);
    }

    [RelayCommand]
    private void RenameSelected()
    {
        var selection = Document?.Selection;
        // Renaming needs exactly one selected object; when TextTarget is not a SlideCanvas the
        // command does nothing further.
        if (selection is not { Count: 1 } || selection.Primary is not { } target)
        {
            StatusText = "Select one object to rename it";
            return;
        }
        if (TextTarget is SlideCanvas canvas) canvas.BeginRename(target);
    }

    [RelayCommand]
    private void HideSelected()
    {
        // The property is passed by name; the status callback receives the object name or count
        // built in SetOnSelection.
        SetOnSelection("EditorHidden", "Hide",
            n => "Hid " + n + " - show it again with the eye in the Timeline or Show All Hidden Objects on the slide's menu");
    }

    [RelayCommand]
    private void LockSelected()
    {
        SetOnSelection("Locked", "Lock",
            n => "Locked " + n + " - unlock with the lock in the Timeline or Unlock All Objects on the slide's menu");
    }

    /// <summary>Turns a flag on for every editable selected object as one undo step, then clears the selection.</summary>
    private void SetOnSelection(string property, string verb, Func<string, string> status)
    {
        // EditableSelection returning null (nothing editable selected) ends the command; its Item2
        // holds the objects to change.
        if (Document == null || EditableSelection() is not { } selection) return;

        var objects = selection.Item2;
        // Names the undo step, e.g. one object "Box" gives "Hide Box", three give "Hide 3
        // objects".
        var name = objects.Count == 1 ? objects[0].Name : $"{objects.Count} objects";
        Document.Execute(new CompositeCommand(verb + " " + name,
            objects.Select(o => SetPropertyCommand.Create(o, property, true, null)).ToList<IModelCommand>()));
        Document.Undo.SealMerge();
        // The selection is cleared after the flag is set, so hidden or locked objects do not stay
        // selected.
        Document.Selection.Clear();
        StatusText = status(name);
    }

    /// <summary>
    /// Evaluated on every read by scanning all objects of the current slide; false when there is no
    /// document or slide.
    /// </summary>
    public bool HasHiddenObjects => Document?.CurrentSlide?.AllObjects().Any(o => o.EditorHidden) ?? false;

    public bool HasLockedObjects => Document?.CurrentSlide?.AllObjects().Any(o => o.Locked) ?? false;

    [RelayCommand]
    private void ShowAllHidden()
    {
        ClearOnSlide("EditorHidden", o => o.EditorHidden, "Show All", "Showed");
    }

    [RelayCommand]
    private void UnlockAll()
    {
        ClearOnSlide("Locked", o => o.Locked, "Unlock All", "Unlocked");
    }

    /// <summary>
    /// Turns a flag off for every object on the current slide that has it, then selects
    /// those that are now both visible and unlocked.
    /// </summary>
    private void ClearOnSlide(string property, Func<SlideObject, bool> isOn, string verb, string done)
    {
        var slide = Document?.CurrentSlide;
        if (slide == null) return;

        var targets = slide.AllObjects().Where(isOn).ToList();
        // With nothing flagged there is no command, no selection change and no status message.
        if (targets.Count == 0) return;

        Document!.Execute(new CompositeCommand(verb,
            targets.Select(o => SetPropertyCommand.Create(o, property, false, null)).ToList<IModelCommand>()));
        Document.Undo.SealMerge();

        // Only objects that end up neither hidden nor locked and sit directly in a layer's Objects
        // list are selected; unlocking three objects of which one is still hidden selects two but
        // reports "Unlocked 3 objects".
        var selectable = targets
            .Where(o => !o.EditorHidden && !o.Locked && slide.AllLayers().Any(l => l.Objects.Contains(o)))
            .ToList();
        if (selectable.Count > 0) Document.Selection.Set(selectable);
        StatusText = $"{done} {targets.Count} object{(targets.Count == 1 ? "" : "s")}";
    }

    public bool IsPictureSelection => Document?.Selection.Primary is ImageObject;

    public bool IsMediaSelection => Document?.Selection.Primary is MediaObject;

    public bool IsButtonSelection => Document?.Selection.Primary is ButtonObject;

    /// <summary>
    /// True for any primary object other than a picture, media or table.
    /// </summary>
    public bool IsDrawingSelection =>
        Document?.Selection.Primary is { } primary
        && primary is not (ImageObject or MediaObject or TableObject);

    public double SelCornerRadius
    {
        // A null from SelValue reads as 0.
        get => Convert.ToDouble(SelValue("CornerRadius") ?? 0d);
        // Negative radii are clamped to 0.
        set => SelWrite("CornerRadius", Math.Max(0d, value));
    }

    public bool SelLockAspect
    {
        get => Document?.Selection.Primary?.LockAspectRatio ?? false;
        // The identity target writes LockAspectRatio on each selected object itself.
        set => SetEach(o => o, "LockAspectRatio", value, "Lock Aspect Ratio");
    }

    private void RaiseShapeFormat()
    {
        // Every selection-dependent property is raised here; adding one means listing it so bound
        // controls refresh.
        foreach (var name in new[]
                 {
                     nameof(IsPictureSelection), nameof(IsMediaSelection), nameof(IsButtonSelection),
                     nameof(IsDrawingSelection), nameof(SelCornerRadius), nameof(SelLockAspect),
                     nameof(MediaAutoPlay), nameof(MediaLoop), nameof(MediaControls),
                 })
        {
            OnPropertyChanged(name);
        }
        RaiseTextFormat();
        RaiseFormatTab();
        RaiseModel3D();
        RaiseMediaOptions();
    }

    private void SetPictureLook(string prop, object? value, string description)
    {
        if (Document == null) return;

        // Only pictures in the selection are changed; other selected objects are ignored.
        var pictures = Document.Selection.Items.OfType<ImageObject>().ToList();
        if (pictures.Count == 0) return;

        // StateLook.SetPicture receives Document.StateFor so each picture is changed in its
        // current state.
        Document.Execute(new CompositeCommand(description,
            StateLook.SetPicture(pictures, Document.StateFor, prop, value, description)));
        Document.Undo.SealMerge();
    }

    /// <summary>Sets one property on whatever <paramref name="target"/> picks from each selected object, as one undo step.</summary>
    private void SetEach<T>(Func<SlideObject, object?> target, string prop, T value, string description,
        Func<SlideObject, bool>? filter = null)
    {
        if (Document == null || Document.Selection.IsEmpty) return;

        // A null filter keeps every object; a target that returns null skips that object.
        var commands = Document.Selection.Items
            .Where(o => filter?.Invoke(o) ?? true)
            .Select(target)
            .Where(t => t != null)
            .Select(t => SetPropertyCommand.Create(t!, prop, value, description))
            .ToList<IModelCommand>();
        if (commands.Count == 0) return;

        // A lone command runs unwrapped; several are grouped into one composite undo step.
        Document.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand(description, commands));
        Document.Undo.SealMerge();
    }

    [RelayCommand]
    private void ShapeFill(string? color)
    {
        // Only a real color is remembered; null or empty writes a null fill, removing it.
        if (!string.IsNullOrEmpty(color)) LastFill = color;
        SelWrite("Fill", string.IsNullOrEmpty(color) ? null : color);
    }

    /// <summary>
    /// Builds a gradient from the primary object's current color (the last stop of an
    /// existing gradient), lightened or darkened by the preset.
    /// </summary>
    [RelayCommand]
    private void GradientFill(string preset)
    {
        var primary = Document?.Selection.Primary;
        if (primary == null) return;

        // The color is read from the object's current state when one exists and has a fill,
        // otherwise from the object's own Fill.
        var state = Document!.StateFor(primary);
        var current = state == null
            ? primary.Fill
            : primary.FindState(state)?.Props.Fill ?? primary.Fill;

        string? baseColor;
        // An existing gradient contributes its last stop; otherwise the current fill or, if none,
        // LastFill.
        if (GradientPaint.TryParse(current, out var gradient))
        {
            var stops = gradient.Stops;
            baseColor = stops[stops.Count - 1].Color;
        }
        else
        {
            baseColor = current ?? LastFill;
        }
        // If the base is still a gradient, the theme's first accent is used instead.
        if (GradientPaint.IsGradient(baseColor)) baseColor = "@accent1";

        // Theme references are resolved only to compute the shades; the stops keep baseColor
        // itself. Light is Shade(+0.55), dark Shade(-0.45).
        var resolved = Document.Project.Theme.ResolveColor(baseColor) ?? baseColor;
        var light = GradientPaint.Shade(resolved, 0.55);
        var dark = GradientPaint.Shade(resolved, -0.45);

        // Light presets run from the lighter shade to the base, the Dark presets from the base to
        // the darker shade; "None" writes the plain base color, and an unknown preset yields null
        // and changes nothing.
        var fill = preset switch
        {
            "None" => baseColor,
            "Down" => GradientPaint.Linear(180d, light, baseColor),
            "Up" => GradientPaint.Linear(0d, light, baseColor),
            "Right" => GradientPaint.Linear(90d, light, baseColor),
            "Left" => GradientPaint.Linear(270d, light, baseColor),
            "Diagonal" => GradientPaint.Linear(135d, light, baseColor),
            "Radial" => GradientPaint.RadialOf(light, baseColor),
            "DarkDown" => GradientPaint.Linear(180d, baseColor, dark),
            "DarkRight" => GradientPaint.Linear(90d, baseColor, dark),
            "DarkRadial" => GradientPaint.RadialOf(baseColor, dark),
            _ => null,
        };
        if (fill == null) return;

        // The gradient comes from the primary object but is written to the whole selection.
        SelWrite("Fill", fill);
        StatusText = preset == "None" ? "Solid fill" : "Gradient fill";
    }

    /// <summary>Sets the outline color; an object without an outline width also gets a 1px outline.</summary>
    [RelayCommand]
    private void ShapeOutline(string? color)
    {
        if (Document == null || Document.Selection.IsEmpty) return;
        if (!string.IsNullOrEmpty(color)) LastOutline = color;

        // Each write carries the document's edit breakpoint and the object's current state.
        var breakpoint = Document.EditBreakpoint;
        var writes = new List<PropertyWrite>();
        foreach (var obj in Document.Selection.Items)
        {
            writes.Add(EditorCommands.Write(obj, "Stroke", string.IsNullOrEmpty(color) ? null : color,
                breakpoint, Document.StateFor(obj)));
            // Choosing a color for an object whose StrokeWidth is 0 also sets it to 1; clearing
            // the color leaves the width untouched.
            if (!string.IsNullOrEmpty(color) && obj.StrokeWidth <= 0d)
                writes.Add(EditorCommands.Write(obj, "StrokeWidth", 1d, breakpoint, Document.StateFor(obj)));
        }
        Document.Execute(new PropertyBatchCommand(string.IsNullOrEmpty(color) ? "No Outline" : "Shape Outline", writes));
        Document.Undo.SealMerge();
    }

    [RelayCommand]
    private void OutlineWeight(string w)
    {
        // Parsed with the invariant culture so "0.5" works in every locale; text that does not
        // parse does nothing.
        if (!double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var weight)) return;

        // Objects without a stroke first get LastOutline as their color, as their own undo step
        // ahead of the width write.
        var unstroked = Document?.Selection.Items.Where(o => o.Stroke == null).ToList();
        if (unstroked is { Count: > 0 })
        {
            var breakpoint = Document!.EditBreakpoint;
            var color = string.IsNullOrEmpty(LastOutline) ? null : LastOutline;
            Document.Execute(new PropertyBatchCommand("Shape Outline",
                unstroked.Select(o => EditorCommands.Write(o, "Stroke", color, breakpoint, Document.StateFor(o)))
                    .ToList<PropertyWrite>()));
            Document.Undo.SealMerge();
        }
        SelWrite("StrokeWidth", weight);
    }

    [RelayCommand]
    private void OutlineDash(string dash)
    {
        var doc = Document;
        // An unknown dash name, no document or an empty selection ends the command.
        if (!Enum.TryParse(dash, out StrokeDash style) || doc == null || doc.Selection.IsEmpty) return;

        var commands = doc.Selection.Items
            .Select(o => StateLook.SetStrokeDash(o, doc.StateFor(o), style, "Outline Dashes"))
            .ToList<IModelCommand>();
        // A lone command runs unwrapped; several are grouped into one composite undo step.
        doc.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand("Outline Dashes", commands));
        doc.Undo.SealMerge();
    }

    /// <summary>
    /// Runs <paramref name="build"/> on the effects each selected object edits in its current
    /// state; the command that creates those effects goes in front of the object's changes.
    /// </summary>
    private void SetEffects(string description, Action<ObjectEffects, List<IModelCommand>> build)
    {
        if (Document == null || Document.Selection.IsEmpty) return;

        var commands = new List<IModelCommand>();
        IModelCommand? ensure = null;
        foreach (var obj in Document.Selection.Items)
        {
            // ensure is set anew for each object. EffectsToEdit sets it when the object's current
            // state has no effects of its own yet.
            var effects = StateLook.EffectsToEdit(obj, Document.StateFor(obj), out ensure);
            var before = commands.Count;
            build(effects, commands);
            // The ensure command goes in front of that object's changes, and only if build added
            // any; e.g. with 4 commands before and 5 added, ensure lands at index 4.
            if (ensure != null && commands.Count > before) commands.Insert(before, ensure);
        }
        // When no object produced a change, nothing is executed.
        if (commands.Count == 0) return;

        Document.Execute(new CompositeCommand(description, commands));
        Document.Undo.SealMerge();
    }

    /// <summary>
    /// Writes one effect property with a null description; the surrounding composite supplies the
    /// undo name.
    /// </summary>
    private static IModelCommand Fx(ObjectEffects fx, string prop, object? v)
        => SetPropertyCommand.Create(fx, prop, v, null);

    [RelayCommand]
    private void SetShadow(string preset)
    {
        SetEffects("Shadow", (fx, c) => AddShadow(fx, c, EffectPresets.Shadow(preset)));
    }

    private static void AddShadow(ObjectEffects fx, List<IModelCommand> c, ShadowLook? p)
    {
        // Shadow is true only when a look is given; a null look writes Shadow false and leaves
        // blur, distance, angle and opacity as they were.
        c.Add(Fx(fx, "Shadow", p != null));
        if (p == null) return;

        c.Add(Fx(fx, "ShadowBlur", p.Blur));
        c.Add(Fx(fx, "ShadowDistance", p.Distance));
        c.Add(Fx(fx, "ShadowAngle", p.Angle));
        c.Add(Fx(fx, "ShadowOpacity", p.Opacity));
    }

    [RelayCommand]
    private void SetGlow(string? color)
    {
        // An empty or null color clears the glow.
        SetEffects("Glow", (fx, c) => c.Add(Fx(fx, "GlowColor", string.IsNullOrEmpty(color) ? null : color)));
    }

    [RelayCommand]
    private void SetSoftEdges(string px)
    {
        // Text that does not parse as a number sets soft edges to 0.
        SetEffects("Soft Edges", (fx, c) => c.Add(Fx(fx, "SoftEdges",
            double.TryParse(px, NumberStyles.Float, CultureInfo.InvariantCulture, out var size) ? size : 0d)));
    }
}
