using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Imaging;
using NortaRo.Core.Commands;
using NortaRo.Core.Diagrams;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The shell's view model: the current document, the selection, zoom, and the
/// commands the ribbon and menus bind to.
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>Splits the selected objects' visibility span at the playhead, leaving a
    /// short hidden gap after it.</summary>
    [RelayCommand]
    private void TimelineSplitSpan()
    {
        EditSpans("Split Visibility Span", (target, length) =>
        {
            var playhead = Document!.Playhead;
            var spans = target.Timeline.Spans.ToList();
            // Only a playhead at least 0.05 inside both ends of a span can split it, so neither
            // half is shorter than 0.05.
            var index = spans.FindIndex(s => playhead > s.Start + 0.05 && playhead < s.GetEnd(length) - 0.05);
            if (index < 0)
            {
                // Returning null tells EditSpans to leave this target unchanged.
                return null;
            }

            var span = spans[index];
            var end = span.GetEnd(length);
            // The second half resumes half a unit after the playhead but at least 0.05 before the
            // old end. For example, a span of 2 to 6 split at 3 becomes 2 to 3 and 3.5 to 6; split
            // at 5.8 the gap shrinks and the second half is 5.95 to 6.
            var resume = Math.Min(end - 0.05, playhead + 0.5);
            // The first half keeps its start and ends exactly at the playhead, so the hidden gap
            // runs from the playhead to the resume point.
            spans[index] = TimelineSpan.Of(span.Start, playhead - span.Start);
            // A span that ran to the end keeps doing so after the split, so later changes to the
            // length still stretch it.
            spans.Insert(index + 1, span.UntilEnd ? TimelineSpan.ToEnd(resume) : TimelineSpan.Of(resume, end - resume));
            return spans;
        });
    }

    /// <summary>Removes the visibility span under the playhead, as long as another
    /// one remains.</summary>
    [RelayCommand]
    private void TimelineRemoveSpan()
    {
        EditSpans("Remove Visibility Span", (target, length) =>
        {
            var playhead = Document!.Playhead;
            var spans = target.Timeline.Spans.ToList();
            // The last span is never removed, so an object always keeps at least one span of
            // visibility.
            if (spans.Count < 2)
            {
                return null;
            }

            // Unlike the split, the ends count as inside here, so a playhead exactly on a boundary
            // removes the first span that touches it.
            var index = spans.FindIndex(s => playhead >= s.Start && playhead <= s.GetEnd(length));
            if (index < 0)
            {
                return null;
            }

            spans.RemoveAt(index);
            return spans;
        });
    }

    /// <summary>Swaps rows and columns of every selected chart, as one undoable unit.</summary>
    [RelayCommand]
    private void SwitchChartRowColumn()
    {
        if (Document is not { } document)
        {
            return;
        }

        var charts = document.Selection.Items.OfType<ChartObject>().ToList();
        if (charts.Count == 0)
        {
            StatusText = "Select a chart to switch its rows and columns";
            return;
        }

        // All charts are switched in one composite command, so a single undo restores every
        // selected chart.
        document.Execute(new CompositeCommand(
            "Switch Row/Column",
            charts.Select<ChartObject, IModelCommand>(chart =>
                SetPropertyCommand.Create(chart, nameof(ChartObject.Data), chart.Data.SwitchRowColumn(), "Switch Row/Column"))
            .ToList()));
        // Sealing keeps the next edit from merging into this undo step.
        document.Undo.SealMerge();
        StatusText = "Rows and columns switched: the categories are now the series";
    }

    /// <summary>Whether the single selected object holds text that can become a diagram.</summary>
    public bool CanConvertToDiagram => Document?.Selection is { Count: 1, Primary: { SupportsText: true } primary }
        && primary is not (TableObject or DiagramObject)
        && DiagramText.CanConvert(primary.Text);

    /// <summary>Replaces the selected text object with a diagram of the given type built
    /// from its lines.</summary>
    [RelayCommand]
    private void ConvertTextToDiagram(string? type)
    {
        if (Document is not { } document || document.CurrentSlide is not { } slide
            || !Enum.TryParse<DiagramType>(type, out var diagramType) || !CanConvertToDiagram)
        {
            return;
        }

        var source = document.Selection.Primary!;
        // Without a location there is no owner and index to swap the objects at, so nothing is
        // replaced.
        if (ObjectLocation.Find(slide, source) is not { } location)
        {
            return;
        }

        var diagram = ObjectKinds.Create<DiagramObject>(ObjectKinds.NextName(DiagramSamples.Name(diagramType), slide.AllObjects()));
        diagram.Type = diagramType;
        diagram.Outline = DiagramText.OutlineFrom(source.Text);
        diagram.X = source.X;
        diagram.Y = source.Y;
        // The diagram is at least 240 wide, even when the source text box was narrower.
        diagram.Width = Math.Max(240d, source.Width);
        FitToLayout(diagram, slide.Mode == SlideLayoutMode.Responsive);
        // The alt text lists the outline's items after the diagram type's name, so a screen reader
        // hears the content the diagram now draws.
        diagram.Accessibility.AltText = DiagramSamples.Name(diagramType) + ": "
            + string.Join(", ", DiagramOutline.Parse(diagram.Outline).Select(item => item.Text));

        // Replace removes the source and inserts the diagram at the same index, so the stacking
        // order is kept.
        Replace(document, location, source, diagram, "Convert to Diagram");
        StatusText = "Text converted to a " + DiagramSamples.Name(diagramType) + " diagram";
    }

    /// <summary>Replaces the selected diagram with a bulleted text box holding its outline.</summary>
    [RelayCommand]
    private void ConvertDiagramToText()
    {
        if (Document is not { } document || document.CurrentSlide is not { } slide
            || SelectedDiagram is not { } diagram || ObjectLocation.Find(slide, diagram) is not { } location)
        {
            return;
        }

        var text = ObjectKinds.Create("text", ObjectKinds.NextName(ObjectKinds.Get("text").DisplayName, slide.AllObjects()));
        // The font size is at least 12, so a diagram with a tiny font does not give unreadable
        // text.
        text.Text = DiagramText.TextFrom(diagram.Outline, Math.Max(12d, diagram.FontSize));
        text.X = diagram.X;
        text.Y = diagram.Y;
        text.Width = diagram.Width;
        text.Height = diagram.Height;

        Replace(document, location, diagram, text, "Convert Diagram to Text");
        StatusText = "Diagram converted to a bulleted text box";
    }

    private static void Replace(DocumentViewModel document, ObjectLocation location, SlideObject old, SlideObject replacement, string label)
    {
        // The removal comes first and the insert reuses the old index, so the replacement takes
        // the same place in the owner's list. Both happen in one composite command, so one undo
        // brings the original back.
        document.Execute(new CompositeCommand(label,
        [
            new RemoveItemCommand<SlideObject>(location.Owner, old, label),
            new InsertItemCommand<SlideObject>(location.Owner, replacement, location.Index, label),
        ]));
        document.Undo.SealMerge();
        // The replacement is selected only after the command has run, once it is in the owner.
        document.Selection.Select(replacement);
    }

    [RelayCommand]
    private void ZoomDialog()
    {
        // The dialog gets the zoom as a whole percentage, while Zoom itself is stored as a factor.
        if (_dialogs.ChooseZoom(Math.Round(Zoom * 100), IsZoomToFit) is { } choice)
        {
            ApplyZoomChoice(choice);
        }
    }

    /// <summary>Applies a zoom picked in the dialog: fit to window, or a percentage
    /// kept within the allowed range.</summary>
    public void ApplyZoomChoice(ZoomChoice choice)
    {
        if (choice.Fit)
        {
            IsZoomToFit = true;
            return;
        }

        // A NaN or infinite percent is ignored, so the zoom and the fit mode both stay as they
        // were.
        if (!double.IsFinite(choice.Percent))
        {
            return;
        }

        IsZoomToFit = false;
        // The percent is clamped and then turned into a factor: 250 becomes 2.5, and a value past
        // the limits is pulled back to the nearest one.
        Zoom = Math.Clamp(choice.Percent, MinZoomPercent, MaxZoomPercent) / 100;
    }

    /// <summary>The last shapes inserted, most recent first, as kept in the settings.</summary>
    public IReadOnlyList<string> RecentShapeKeys => _settings.Current.RecentShapes;

    /// <summary>Records that a shape was inserted, so the picker can offer it again.
    /// Saves only when the list changed, and drops the cached gallery so its Recently
    /// Used group is rebuilt.</summary>
    public void NoteRecentShape(string key)
    {
        var recent = ShapePresets.PushRecent(_settings.Current.RecentShapes, key);

        // Skip the write when nothing moved to the front, so inserting the shape
        // already on top is not a file save.
        if (recent.SequenceEqual(_settings.Current.RecentShapes, StringComparer.Ordinal))
        {
            return;
        }

        _settings.Current.RecentShapes = recent.ToList();

        // Drop the cached gallery so its Recently Used group is rebuilt.
        _shapeGallery = null;
        _insertShapeItems = null;
        OnPropertyChanged(nameof(ShapeGallery));
        OnPropertyChanged(nameof(InsertShapeItems));
        OnPropertyChanged(nameof(RecentShapeKeys));

        // The save runs in the background, so inserting a shape does not wait on the disk.
        _settings.SaveInBackground();
    }

    /// <summary>Whether the single selected object on a fixed slide can have its points
    /// edited.</summary>
    public bool CanEditPoints => Document?.CurrentSlide is { Mode: SlideLayoutMode.Fixed } slide
        && Document.Selection.Items is { Count: 1 } selected
        && FreeformEdit.CanEdit(selected[0]);

    /// <summary>Whether the canvas is in point-editing mode.</summary>
    public bool IsEditingPoints => (TextTarget as SlideCanvas)?.EditPointsMode == true;

    /// <summary>Turns the selected preset into a freeform shape, so its points can be
    /// edited directly. Undoable.</summary>
    [RelayCommand]
    private void ConvertToFreeform()
    {
        // CanEditPoints requires a fixed slide and one selected object; anything else leaves the
        // shape unchanged.
        if (!CanEditPoints || Document!.Selection.Primary is not ShapeObject shape)
        {
            return;
        }

        if (FreeformEdit.ConvertToFreeform(shape) is { } command)
        {
            Document.Execute(command);
            Document.Undo.SealMerge();
            StatusText = shape.Name + " is now a freeform: Edit Points moves its outline";
        }
    }

    /// <summary>Turns point-editing on or off for the selected shape, converting a
    /// preset to a freeform first.</summary>
    [RelayCommand]
    private void EditPoints()
    {
        if (TextTarget is not SlideCanvas canvas)
        {
            return;
        }

        // The command toggles: when point editing is already on, it only turns it off.
        if (canvas.EditPointsMode)
        {
            canvas.EditPointsMode = false;
            OnPropertyChanged(nameof(IsEditingPoints));
            return;
        }

        if (!CanEditPoints || Document!.Selection.Primary is not ShapeObject shape)
        {
            StatusText = "Select one shape to edit its points";
            return;
        }

        // A freeform without point data is converted too, not only a preset.
        if (shape.Shape != ShapeKind.Freeform || shape.Freeform is null)
        {
            ConvertToFreeform();
        }

        // The shape change above, made through the command stack, must reach the
        // canvas before point editing reads the selected shape's freeform.
        canvas.FlushUpdate();
        // The canvas may refuse the mode, so the status text below reads the mode back instead of
        // assuming it is on.
        canvas.EditPointsMode = true;
        OnPropertyChanged(nameof(IsEditingPoints));
        StatusText = canvas.EditPointsMode
            ? "Edit Points: drag a point or a handle, click the outline to add a point, Ctrl+click or Delete removes one, Esc ends"
            : "Edit Points works on shapes placed directly on a fixed slide";
    }

    /// <summary>Runs one of the canvas's point-editing commands by name.</summary>
    [RelayCommand]
    private void EditPointsAction(string? action)
    {
        if (action is null || TextTarget is not SlideCanvas canvas)
        {
            return;
        }

        if (!canvas.EditPointsAction(action))
        {
            StatusText = "That point command does not apply here";
        }

        // The action may have ended point editing, so the bound state is refreshed even when the
        // action failed.
        OnPropertyChanged(nameof(IsEditingPoints));
    }

    [RelayCommand]
    private void InsertScrollPanel()
    {
        if (Document?.CurrentSlide is not { } slide)
        {
            return;
        }

        var panel = Core.Interactions.ScrollPanelBuilder.Create(slide.Mode == SlideLayoutMode.Fixed);
        // The name is made unique against every object on the slide.
        panel.Name = ObjectKinds.NextName(panel.Name, slide.AllObjects());
        Insert(slide, panel);
    }

    [RelayCommand]
    private void InsertWebObject(string? source)
    {
        if (Document?.CurrentSlide is not { } slide)
        {
            return;
        }

        var web = ObjectKinds.Create<WebObject>(ObjectKinds.NextName("Web Object", slide.AllObjects()));
        // On a responsive slide the object fills the width and its height follows a 16:10 ratio;
        // on a fixed slide it keeps the default size.
        if (slide.Mode == SlideLayoutMode.Responsive)
        {
            web.WidthMode = SizeMode.Fill;
            web.AspectRatio = 16.0 / 10.0;
        }

        if (source == "folder")
        {
            var folder = _dialogs.ShowFolder(null, "Choose the folder with the HTML files");
            if (folder is null)
            {
                return;
            }

            try
            {
                // The import may throw before anything is added, so a failure leaves the document
                // untouched.
                var (asset, listing) = WebPackageImport.Import(Document.Document, folder);
                web.Source = WebSourceKind.Package;
                web.PackageAssetId = asset.Id;
                web.Entry = WebPackageImport.ChooseEntry(listing);
                web.Title = new DirectoryInfo(folder).Name;
                // The asset and the object go into one transaction, so a single undo removes both
                // and no orphan asset is left behind.
                using (Document.Undo.BeginTransaction("Insert " + web.Name))
                {
                    Document.Execute(ModelCommands.AddAsset(Document.Project, asset));
                    Insert(slide, web);
                }

                if (listing.Skipped.Count > 0)
                {
                    StatusText = $"{listing.Skipped.Count} item(s) of the folder were left out (hidden, linked or unsafe)";
                }
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or InvalidDataException)
            {
                _dialogs.ShowError("Could not read the folder:\n" + error.Message);
            }

            return;
        }

        var address = _dialogs.Prompt("Address of the web page (https://…)", "https://", "Insert Web Object");
        if (address is null)
        {
            return;
        }

        // When the address cannot be normalized, the trimmed text the user typed is kept as it is.
        web.Url = Core.Interactions.WebObjectModel.NormalizeUrl(address) ?? address.Trim();
        web.Title = Core.Interactions.WebObjectModel.Describe(web);
        Insert(slide, web);
    }

    [RelayCommand]
    private void InsertPanorama()
    {
        if (Document?.CurrentSlide is not { } slide)
        {
            return;
        }

        var path = _dialogs.ShowOpenFile(PictureImporter.DialogFilter(false, true), "Insert 360° Image");
        if (path is null)
        {
            return;
        }

        var document = Document;
        Asset asset;
        try
        {
            // The import happens before any change is made, so a read failure leaves the document
            // untouched.
            asset = AssetImport.Import(document.Document, path);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("Could not import the picture:\n" + error.Message);
            return;
        }

        var panorama = ObjectKinds.Create<PanoramaObject>(ObjectKinds.NextName("360 Image", slide.AllObjects()));
        panorama.AssetId = asset.Id;
        panorama.Accessibility.AltText = Path.GetFileNameWithoutExtension(path);

        if (slide.Mode == SlideLayoutMode.Responsive)
        {
            panorama.WidthMode = SizeMode.Fill;
            panorama.AspectRatio = 16d / 9d;
            panorama.MinHeight = 320;
        }
        else
        {
            // On a fixed slide the panorama covers the whole slide.
            panorama.Width = document.Project.SlideWidth;
            panorama.Height = document.Project.SlideHeight;
        }

        // A 360° picture is normally twice as wide as it is high; warn when it is not.
        if (asset.PixelWidth > 0 && !Core.Interactions.PanoramaMath.LooksEquirectangular(asset.PixelWidth, asset.PixelHeight))
        {
            StatusText = "This picture is not twice as wide as it is high; a 360° image is usually 2:1.";
        }

        // As with web objects, the asset and the object share one undo step.
        using (document.Undo.BeginTransaction("Insert " + panorama.Name))
        {
            document.Execute(ModelCommands.AddAsset(document.Project, asset));
            Insert(slide, panorama);
        }
    }

    /// <summary>
    /// Shows the equation dialog for an editor and returns whether the user confirmed.
    /// Assigned by the host.
    /// </summary>
    public static Func<Content.EquationEditorViewModel, bool>? ShowEquationDialog { get; set; }

    /// <summary>Edits an equation: the command parameter when given, else the
    /// selected one.</summary>
    [RelayCommand]
    private void EditEquation(Core.Model.EquationObject? equation)
    {
        if (equation is null)
        {
            equation = SelectedEquation;
        }

        if (equation is null || Document is null || ShowEquationDialog is not { } show)
        {
            return;
        }

        // The editor works on its own copy of the values, and nothing reaches the model unless the
        // dialog is confirmed.
        var editor = Content.EquationEditorViewModel.For(equation, null);
        if (show(editor))
        {
            ApplyEquation(editor, equation);
        }
    }

    public Core.Model.EquationObject? SelectedEquation =>
        Document?.Selection.Primary as Core.Model.EquationObject;

    /// <summary>Commits whatever the editor holds, as one undoable unit.</summary>
    public void ApplyEquation(Content.EquationEditorViewModel editor, Core.Model.EquationObject? existing)
    {
        if (Document?.CurrentSlide is not { } slide || !editor.CanApply)
        {
            return;
        }

        // Round up to whole units.
        var (width, height) = (Math.Ceiling(editor.ObjectSize.Width), Math.Ceiling(editor.ObjectSize.Height));

        if (existing is null)
        {
            var equation = ObjectKinds.Create<Core.Model.EquationObject>(
                ObjectKinds.NextName("Equation", slide.AllObjects()));

            equation.Latex = editor.Latex;
            equation.FontSize = editor.FontSize;
            equation.Display = editor.Display;
            equation.Color = editor.Color;
            equation.Width = width;
            equation.Height = height;
            equation.Accessibility.AltText = Core.Equations.MathSpeech.FromLatex(editor.Latex);

            Insert(slide, equation);
            return;
        }

        // The old Latex is read below, so these commands are only built here and run later, in one
        // composite command.
        var commands = new List<Core.Commands.IModelCommand>
        {
            Core.Commands.SetPropertyCommand.Create(existing, nameof(Core.Model.EquationObject.Latex), editor.Latex, "Edit Equation"),
            Core.Commands.SetPropertyCommand.Create(existing, nameof(Core.Model.EquationObject.FontSize), editor.FontSize, "Edit Equation"),
            Core.Commands.SetPropertyCommand.Create(existing, nameof(Core.Model.EquationObject.Display), editor.Display, "Edit Equation"),
            Core.Commands.SetPropertyCommand.Create(existing, nameof(Core.Model.EquationObject.Color), editor.Color, "Edit Equation"),
            Core.Commands.SetPropertyCommand.Create(existing, nameof(Core.Model.EquationObject.Width), width, "Edit Equation"),
            Core.Commands.SetPropertyCommand.Create(existing, nameof(Core.Model.EquationObject.Height), height, "Edit Equation"),
        };

        // The accessibility text follows the formula only while it is empty or still the
        // formula's own generated description rather than a hand-written one.
        var generated = Core.Equations.MathSpeech.FromLatex(existing.Latex);
        if (string.IsNullOrWhiteSpace(existing.Accessibility.AltText)
            || existing.Accessibility.AltText == generated)
        {
            commands.Add(Core.Commands.SetPropertyCommand.Create(
                existing.Accessibility,
                "AltText",
                Core.Equations.MathSpeech.FromLatex(editor.Latex),
                "Edit Equation"));
        }

        Document.Execute(new Core.Commands.CompositeCommand("Edit Equation", commands));
        Document.Undo.SealMerge();
        StatusText = "Equation updated";
    }

    /// <summary>
    /// Picks a picture file and imports it as an <see cref="Asset"/>, without adding the
    /// asset or assigning it to anything. Returns <c>null</c> when nothing was chosen.
    /// Shared by the picture-fill and picture-bullet commands.
    /// </summary>
    internal async Task<Asset?> ImportFillPictureAsync(string title = "Picture Fill")
    {
        if (Document is null)
        {
            return null;
        }

        var path = _dialogs.ShowOpenFile(PictureImporter.DialogFilter(false, true), title);
        if (path is null)
        {
            return null;
        }

        var document = Document;
        try
        {
            // The import runs on a worker thread, and the dialogs stay on the caller's thread
            // after the await.
            return await Task.Run(() => AssetImport.Import(document.Document, path));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("Could not import the picture:\n" + error.Message);
            return null;
        }
    }

    [RelayCommand]
    private async Task PictureFill()
    {
        if (Document is null || Document.Selection.IsEmpty)
        {
            return;
        }

        var document = Document;
        if (await ImportFillPictureAsync() is not { } asset || !ReferenceEquals(Document, document))
        {
            return;
        }

        using (Document.Undo.BeginTransaction("Picture Fill"))
        {
            // Adding the asset and setting the fill share one transaction, so undo removes them
            // together.
            Document.Execute(ModelCommands.AddAsset(Document.Project, asset));
            SelWrite(nameof(Core.Model.SlideObject.Fill), PicturePaint.Picture(asset.Id));
        }

        StatusText = "Picture fill";
    }

    /// <summary>
    /// Imports a picture and uses it as the bullet for the selected text's paragraphs.
    /// </summary>
    [RelayCommand]
    private async Task PictureBullet()
    {
        if (Document is null || Document.Selection.IsEmpty)
        {
            StatusText = "Select a text object first";
            return;
        }

        // Document is checked again because it may have changed while the import was awaited.
        var document = Document;
        if (await ImportFillPictureAsync("Picture Bullet") is not { } asset || !ReferenceEquals(Document, document))
        {
            return;
        }

        Document.Execute(ModelCommands.AddAsset(Document.Project, asset));
        // The asset is sealed as its own undo step, before the paragraph change is made.
        Document.Undo.SealMerge();
        SetPictureBullet(asset.Id);
    }

    /// <summary>
    /// Sets or clears the picture bullet on the selected paragraphs, undoable.
    /// </summary>
    public void SetPictureBullet(string? assetId) => ApplyParagraph(
        p =>
        {
            // Setting a picture turns an unlisted or numbered paragraph into a bulleted one;
            // clearing the picture leaves the list style as it is.
            if (assetId is not null && (p.List == ListStyle.None || SlideRenderer.IsNumbered(p.List)))
            {
                p.List = ListStyle.Bullet;
            }

            p.ListPicture = assetId;
            return p;
        },
        assetId is null ? "Remove Picture Bullet" : "Picture Bullet");

    [RelayCommand]
    private void TextureFill(string? name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        SelWrite(nameof(Core.Model.SlideObject.Fill), PicturePaint.Texture(name));
        StatusText = "Texture fill";
    }

    /// <summary>Every pattern fill, built once, each tile drawn through the same
    /// renderer every other fill goes through.</summary>
    public IReadOnlyList<PatternFillItem> PatternFillItems => _patternFillItems ??=
        PatternPaint.Names.Select(n => new PatternFillItem(
            n,
            PatternPaint.Display(n),
            // The tiles use fixed sample colors; no theme applies to the gallery.
            WpfColors.ToFillBrush(PatternPaint.Of(n, "#2B4C8C", "#FFFFFF"), null, null),
            PatternFillCommand))
        .ToList();

    /// <summary>Fills the selection with a named pattern. A two-color pattern expands
    /// its `@` references at draw time, so a deck restyle recolors it too.</summary>
    [RelayCommand]
    private void PatternFill(string? name)
    {
        if (Document is null || Document.Selection.IsEmpty || string.IsNullOrEmpty(name)
            || !PatternPaint.Names.Contains(name))
        {
            return;
        }

        using (Document.Undo.BeginTransaction("Pattern Fill"))
        {
            foreach (var shape in Document.Selection.Items.ToList())
            {
                // The fill is read from the state being edited, when there is one, so the pattern
                // builds on what that state shows.
                var current = Document.StateFor(shape) is { } stateId
                    ? shape.FindState(stateId)?.Props.Fill ?? shape.Fill
                    : shape.Fill;

                // Changing the pattern keeps the colors the object already had; a first
                // pick takes a solid fill as the foreground, anything else the first accent.
                string fill;
                if (PatternPaint.TryParse(current, out var old))
                {
                    fill = (old with { Name = name }).Format();
                }
                else
                {
                    // Pictures, gradients, none and empty are not solid colors, so they fall back
                    // to the first accent.
                    var foreground = !string.IsNullOrEmpty(current)
                        && !PicturePaint.IsPicture(current)
                        && !GradientPaint.TryParse(current, out _)
                        && current != "none"
                        ? current
                        : "@accent1";
                    fill = PatternPaint.Of(name, foreground, "#FFFFFF");
                }

                // An unchanged fill is skipped, so no empty undo entries are recorded.
                if (fill != current)
                {
                    SelWriteOne(shape, nameof(Core.Model.SlideObject.Fill), fill);
                }
            }
        }

        StatusText = "Pattern fill: " + PatternPaint.Display(name);
    }
}
