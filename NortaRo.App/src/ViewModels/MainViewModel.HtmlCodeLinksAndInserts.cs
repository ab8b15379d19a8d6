using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Content;
using NortaRo.App.ViewModels.Recording;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;
using NortaRo.Core.Text;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The root view model for the main window: it composes the document, the editing surface and
/// the shell commands.
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>The sample document a new HTML code object starts from.</summary>
    private const string SampleHtmlCode =
        "<style>\n  body { font-family: system-ui, sans-serif; margin: 16px; color: #1f2937; }\n" +
        "  .card { padding: 16px 20px; border-radius: 12px; background: #eef2ff; }\n</style>\n" +
        "<div class=\"card\">\n  <h2>Hello!</h2>\n" +
        "  <p>Write or paste HTML here: a fragment like this one, or a whole page from &lt;!doctype html&gt; to &lt;/html&gt;.</p>\n" +
        "</div>\n";

    /// <summary>
    /// Handles when the hotspot canvas requests a freeform hotspot.
    /// </summary>
    [RelayCommand]
    private void DrawFreeformHotspot()
    {
        if (Document?.CurrentSlide is null || _hotspotCanvas is null)
        {
            return;
        }

        _hotspotCanvas.HotspotDrawMode = true;
        StatusText = "Freeform hotspot: click corners or drag an outline; double-click, Enter or " +
                     "click the first point to finish (Esc cancels)";
    }

    private void OnFreeformHotspotDrawn(object? sender, IReadOnlyList<Point> points) =>
        AddFreeformHotspot(points.Select(static p => (p.X, p.Y)).ToList());

    /// <summary>
    /// Inserts a hotspot with a freeform outline, wherever the request came from (the toolbar
    /// mode, or the Freeform Hotspot command): directly on a fixed slide, inside the active
    /// layer — editing, animating and linking exactly like a hotspot a command created — on a
    /// responsive one. Returns <see langword="null"/> when there is nowhere to put it, or too few
    /// usable corners.
    /// </summary>
    /// <param name="outline">The corners, in slide pixels.</param>
    /// <returns>The inserted hotspot.</returns>
    public HotspotObject? AddFreeformHotspot(IReadOnlyList<(double X, double Y)> outline)
    {
        if (Document?.CurrentSlide is not { } slide)
        {
            return null;
        }

        HotspotObject? hotspot =
            HotspotPolygon.Create(outline, ObjectKinds.NextName("Hotspot", slide.AllObjects()));
        // Create returns null when the outline has too few usable corners; nothing is inserted
        // then.
        if (hotspot is null)
        {
            StatusText = "The outline is too small; draw at least three corners";
            return null;
        }

        // A fixed slide takes the hotspot through the common insert path; only responsive slides
        // need the layer handling below.
        if (slide.Mode == SlideLayoutMode.Fixed)
        {
            Insert(slide, hotspot);
            return hotspot;
        }

        // A responsive slide has no canvas insert — a new object always goes into a layer — and
        // must not be dropped on the secondary state being edited: it lives on the current one.
        Layer layer = Document.ActiveLayer is { } active && slide.AllLayers().Contains(active)
            ? active
            : slide.BaseLayer;

        // Attach before inserting: the anchor snapshot is taken against the layer as it is, and
        // the state being edited omits the new object in the first place; remapping afterwards
        // would re-place the object it has no record of.
        SlideObject? forked = Document.AttachToEditedState(hotspot);
        // When attaching forks the object into another location, the insert follows it into the
        // layer that holds the fork instead of the one chosen above.
        if (forked is not null && ObjectLocation.Find(slide, forked) is { } forkedAt)
        {
            layer = forkedAt.Layer;
        }

        // Inserting through the command keeps the new hotspot on the undo history, and selecting
        // it afterwards lets it be edited straight away.
        Document.Execute(ModelCommands.AddObject(layer, hotspot));
        Document.Selection.Select(hotspot);
        // The polygon is known to be set here, because Create only returns a hotspot built from
        // the outline.
        StatusText = $"Inserted {hotspot.Name} (freeform, {hotspot.Polygon!.Count} points)";
        return hotspot;
    }

    #region Insert HTML code

    /// <summary>
    /// Shows the HTML code editor; set by the window. It returns whether the document should be
    /// applied.
    /// </summary>
    [AllowNull]
    public static Func<HtmlCodeEditorViewModel, bool> ShowHtmlCodeDialog { get; set; }

    /// <summary>
    /// Gets the selected HTML code object, or <see langword="null"/> when the selection is
    /// anything else: only a snippet gets the Edit HTML Code... command.
    /// </summary>
    public WebObject? SelectedHtmlCode =>
        Document?.Selection.Primary is WebObject { Source: WebSourceKind.Html } web ? web : null;

    /// <summary>
    /// Inserts a new HTML code object and opens the editor on it.
    /// </summary>
    [RelayCommand]
    private void InsertHtmlCode()
    {
        if (Document?.CurrentSlide is null || ShowHtmlCodeDialog is not { } open)
        {
            return;
        }

        var editor = new HtmlCodeEditorViewModel(SampleHtmlCode, null, true);
        if (open(editor))
        {
            ApplyHtmlCode(editor, existing: null);
        }
    }

    /// <summary>
    /// Opens the editor on the selected — or the given — HTML code object's own code; applying
    /// rewrites its document and title.
    /// </summary>
    [RelayCommand]
    private void EditHtmlCode(WebObject? web)
    {
        web ??= SelectedHtmlCode;
        if (web is null || Document is null || ShowHtmlCodeDialog is not { } open)
        {
            return;
        }

        // The stored document is turned back into its editable form; an empty one starts from
        // the sample.
        string code = HtmlCode.ToEditable(ReadHtmlCode(web));
        // A code that is blank after trimming counts as empty, so whitespace alone also falls back
        // to the sample.
        var editor = new HtmlCodeEditorViewModel(
            code.Trim().Length == 0 ? SampleHtmlCode : code, web.Title, false);
        if (open(editor))
        {
            ApplyHtmlCode(editor, web);
        }
    }

    /// <summary>
    /// Reads a code object's document back from the project assets; empty when the asset is
    /// unknown or unreadable.
    /// </summary>
    /// <param name="web">The HTML code object.</param>
    /// <returns>The document text.</returns>
    public string ReadHtmlCode(WebObject web)
    {
        if (Document is not null && web.HtmlAssetId is { } id &&
            Document.Project.FindAsset(id) is { } asset && Document.Document.Assets.Exists(asset))
        {
            // A read failure is swallowed and the method returns an empty string, which the editor
            // then replaces with the sample.
            try
            {
                using var reader = new StreamReader(
                    Document.Document.Assets.OpenRead(asset), Encoding.UTF8);
                return reader.ReadToEnd();
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Applies the confirmed editor: stores the document in the project assets and creates a new
    /// code object, or rewrites the given one — as one undo step.
    /// </summary>
    /// <param name="editor">The confirmed editor.</param>
    /// <param name="existing">The code object being edited; <see langword="null"/> to create one.</param>
    public void ApplyHtmlCode(HtmlCodeEditorViewModel editor, WebObject? existing)
    {
        DocumentViewModel? doc = Document;
        // Nothing is stored unless the editor reports it can apply, so an invalid document never
        // creates an asset.
        if (doc is null || !editor.CanApply)
        {
            return;
        }

        Asset asset;
        try
        {
            // The document is written as UTF-8 without a byte-order mark, so the stored file
            // begins directly with the markup and reads back the same through ReadHtmlCode.
            using var source = new MemoryStream(new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)
                .GetBytes(editor.BuildDocument()));
            // Importing always yields a new asset, even when the code is unchanged; the edited
            // object is repointed at it rather than the old asset being rewritten.
            asset = doc.Document.Assets.Import(source, "html-code.html");
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("Could not store the HTML code:\n" + e.Message, null);
            return;
        }

        var title = editor.EffectiveTitle;
        if (existing is null)
        {
            // The slide is checked after the asset was imported; if it has gone, the asset stays
            // in storage but is never registered with the project.
            if (doc.CurrentSlide is not { } slide)
            {
                return;
            }

            var web = ObjectKinds.Create<WebObject>(
                ObjectKinds.NextName("HTML Code", slide.AllObjects()));
            // On a fixed slide the new object scales with the slide width and keeps a 1.6 aspect
            // ratio, for example 800 pixels wide and 500 high.
            if (slide.Mode == SlideLayoutMode.Fixed)
            {
                web.WidthMode = SizeMode.Percent;
                web.AspectRatio = 1.6;
            }

            web.Source = WebSourceKind.Html;
            web.HtmlAssetId = asset.Id;
            web.Title = title;

            // The asset and the object are added in one transaction, so a single undo removes both
            // and never leaves an object pointing at an unregistered asset.
            using (doc.Undo.BeginTransaction("Insert " + web.Name))
            {
                doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
                Insert(slide, web);
            }

            StatusText = "HTML code inserted: double-click it or use Edit HTML to change it";
            return;
        }

        // The asset registration and the property changes run as one composite command, so undo
        // restores the previous asset id and source together with it.
        var commands = new List<IModelCommand>
        {
            ModelCommands.AddAsset(doc.Project, asset),
            SetPropertyCommand.Create(existing, nameof(WebObject.Source), WebSourceKind.Html, "Edit HTML"),
            SetPropertyCommand.Create(existing, nameof(WebObject.HtmlAssetId), asset.Id, "Edit HTML"),
        };
        // The title is set only when it changed, so an unchanged title adds no command to the undo
        // step.
        if (existing.Title != title)
        {
            commands.Add(SetPropertyCommand.Create(existing, nameof(WebObject.Title), title, "Edit HTML"));
        }

        doc.Execute(new CompositeCommand("Edit HTML", commands));
        // Sealing the merge keeps a later edit from being folded into this undo step.
        doc.Undo.SealMerge();
        StatusText = "HTML code updated";
    }
    #endregion

    #region Insert Hyperlink

    /// <summary>
    /// Shows the hyperlink editor; set by the window. It returns whether the change should apply.
    /// </summary>
    [AllowNull, MaybeNull]
    public static Func<HyperlinkEditorViewModel, bool> ShowHyperlinkDialog { get; set; }

    /// <summary>Moves the hyperlink shortcut handler from the previous to the next target.</summary>
    /// <param name="previous">The target losing the role.</param>
    /// <param name="next">The target gaining it.</param>
    private void HookHyperlinks(NortaRo.Wpf.Controls.ITextEditTarget? previous,
        NortaRo.Wpf.Controls.ITextEditTarget? next)
    {
        // Unsubscribing from the previous target first keeps one shortcut press from opening the
        // dialog once per target ever hooked.
        if (previous is not null)
        {
            previous.HyperlinkRequested -= OnHyperlinkRequested;
        }

        _linkTarget = next;
        if (next is not null)
        {
            next.HyperlinkRequested += OnHyperlinkRequested;
        }
    }

    /// <summary>Handles a request from the text shortcut.</summary>
    private void OnHyperlinkRequested(object? sender, EventArgs e) => InsertHyperlink();

    /// <summary>
    /// Opens the hyperlink editor on the selection: the rich text's links while its editor is
    /// open, otherwise the selected objects, or, with nothing selected, a new text box that
    /// carries the link.
    /// </summary>
    [RelayCommand]
    private void InsertHyperlink()
    {
        if (Document is null || ShowHyperlinkDialog is not { } open)
        {
            return;
        }

        // While a rich-text edit is running, the link applies to the selected text inside it
        // rather than to whole objects.
        if (Editing && TextTarget is { } target)
        {
            LinkEditorSelection(target, open);
            return;
        }

        if (Document.Selection.Items.Count == 0)
        {
            InsertLinkedTextBox(open);
        }
        else
        {
            LinkSelectedObjects(open);
        }
    }

    /// <summary>Edits the links of the selection inside a running rich-text editor.</summary>
    /// <param name="target">The editor.</param>
    /// <param name="show">Shows the dialog.</param>
    private void LinkEditorSelection(NortaRo.Wpf.Controls.ITextEditTarget target,
        Func<HyperlinkEditorViewModel, bool> show)
    {
        using IDisposable hold = target.HoldTextEdit();
        var editor = new HyperlinkEditorViewModel(
            Document!.Project, target.HyperlinkSelection, false);
        if (!show(editor))
        {
            return;
        }

        target.ApplyHyperlink(editor.RemoveRequested ? null : editor.Spec,
            editor.CanEditText ? editor.Text : null);
        StatusText = editor.RemoveRequested ? "Hyperlink removed" : "Hyperlink added";
    }

    /// <summary>Inserts a text box carrying the typed text and the chosen link.</summary>
    /// <param name="show">Shows the dialog.</param>
    private void InsertLinkedTextBox(Func<HyperlinkEditorViewModel, bool> show)
    {
        Slide? slide = Document?.CurrentSlide;
        if (slide is null)
        {
            return;
        }

        var editor = new HyperlinkEditorViewModel(Document!.Project,
            new HyperlinkSelection(string.Empty, null), false);
        // A cancelled dialog, or one without a link, inserts no text box.
        if (!show(editor) || editor.Spec is not { } spec)
        {
            return;
        }

        SlideObject box = ObjectKinds.Create("text",
            ObjectKinds.NextName(ObjectKinds.Get("text").DisplayName, slide.AllObjects()));
        // The whole plain text carries the link, at a font size of 18.
        box.Text = RichTextLinks.WithLinkEverywhere(RichText.FromPlain(editor.Text, 18), spec);
        Insert(slide, box);
        Document.Undo.SealMerge();
        StatusText = "Text box with a hyperlink inserted";
    }

    /// <summary>Adds or removes the link of every selected object, as one undo step.</summary>
    /// <param name="show">Shows the dialog.</param>
    private void LinkSelectedObjects(Func<HyperlinkEditorViewModel, bool> show)
    {
        DocumentViewModel doc = Document!;
        List<SlideObject> selected = doc.Selection.Items.ToList();
        // The first selected object decides what the dialog shows; the caller only comes here with
        // at least one item selected.
        SlideObject first = selected[0];

        bool withText = LinksItsText(first);
        Layer? owner = doc.CurrentSlide is { } slide ? ObjectLinks.OwnerLayer(slide, first) : null;
        HyperlinkSpec? existing = withText
            ? RichTextLinks.Find(first.Text).FirstOrDefault()?.Spec
            : owner is null ? null : NortaRo.Core.Commands.ObjectLinks.Find(owner, first);

        var editor = new HyperlinkEditorViewModel(
            doc.Project,
            new HyperlinkSelection(selected.Count > 1 ? $"{selected.Count} objects" :
                withText ? first.Text.PlainText : first.Name, existing),
            true);
        // The tooltip is offered for editing only for an object that has no link yet and does not
        // link through its text.
        if (!withText && existing is null)
        {
            editor.Tooltip = first.Tooltip?.Text ?? string.Empty;
        }

        if (!show(editor))
        {
            return;
        }

        HyperlinkSpec? spec = editor.RemoveRequested ? null : editor.Spec;
        List<IModelCommand> commands = [];
        // Objects with text take the link inside their text; others take an object link on the
        // layer that owns them. Objects with neither are skipped.
        foreach (SlideObject o in selected)
        {
            if (LinksItsText(o))
            {
                commands.Add(HyperlinkCommands.SetLinkOnAll(o, spec));
            }
            else if (doc.CurrentSlide is { } here && ObjectLinks.OwnerLayer(here, o) is { } layer)
            {
                commands.Add(NortaRo.Core.Commands.ObjectLinks.Set(layer, o, spec));
            }
        }

        // When no selected object could take a link, nothing is executed and no empty undo step is
        // recorded.
        if (commands.Count == 0)
        {
            StatusText = "This object cannot have a hyperlink here";
            return;
        }

        doc.Execute(new CompositeCommand(
            spec is null ? "Remove Hyperlinks" : "Insert Hyperlink", commands));
        doc.Undo.SealMerge();
        StatusText = spec is null ? "Hyperlinks removed" : "Hyperlink added";
    }

    /// <summary>Gets whether an object carries its link in its own text.</summary>
    private static bool LinksItsText(SlideObject o) =>
        (o is TextBoxObject or ShapeObject) && o.SupportsText &&
        !string.IsNullOrWhiteSpace(o.Text?.PlainText);

    /// <summary>
    /// Raised when the shell should close the File menu after an import changed the document.
    /// </summary>
    public event EventHandler? FileMenuCloseRequested;

    /// <summary>
    /// Opens the Import Questions dialog; when the import changed the document, asks the shell
    /// to close the File menu.
    /// </summary>
    [RelayCommand]
    private void ImportQuestions()
    {
        if (Document is null || System.Windows.Application.Current?.MainWindow is not { } window)
        {
            return;
        }

        DocumentViewModel doc = Document;
        // The undo count before and after the modal dialog is the only signal that the import
        // changed the document.
        int undoCount = doc.Undo.UndoCount;

        Views.QuestionImportWindow.Show(window, doc);

        // A cancelled import leaves the undo history as it was.
        if (doc.Undo.UndoCount != undoCount)
        {
            FileMenuCloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Opens the Import PowerPoint dialog; when the import changed the document, asks the shell
    /// to close the File menu.
    /// </summary>
    [RelayCommand]
    private void ImportPowerPoint()
    {
        if (Document is null || System.Windows.Application.Current?.MainWindow is not { } window)
        {
            return;
        }

        DocumentViewModel doc = Document;
        int undoCount = doc.Undo.UndoCount;

        Views.PowerPointImportWindow.Show(window, doc);
        if (doc.Undo.UndoCount != undoCount)
        {
            FileMenuCloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Opens the Spelling and Grammar dialog on the project text.
    /// </summary>
    [RelayCommand]
    private void CheckSpelling()
    {
        if (Document is null || System.Windows.Application.Current?.MainWindow is not { } window)
        {
            return;
        }

        Views.SpellCheckWindow.Show(window, Document);
    }

    /// <summary>
    /// Records narration and inserts the recording on the current slide.
    /// </summary>
    [RelayCommand]
    private async Task RecordNarrationAsync()
    {
        if (Document?.CurrentSlide is not { } slide ||
            System.Windows.Application.Current?.MainWindow is not { } window)
        {
            return;
        }

        string? recording = Views.RecordNarrationWindow.Show(window);
        if (recording is null)
        {
            return;
        }

        DocumentViewModel doc = Document;
        try
        {
            /* The narration file is prepared before the undo transaction opens. */
            string path = await MediaImportCoordinator.NarrationFileAsync(recording, Media);
            Asset asset = doc.Document.Assets.Import(path);
            AudioObject narration = MediaImportCoordinator.CreateNarrationAudio(asset);

            using (doc.Undo.BeginTransaction("Insert narration"))
            {
                doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
                Insert(slide, narration);
            }

            StatusText = "Narration inserted";
        }
        catch (IOException e)
        {
            _dialogs.ShowError("Could not import the recording: " + e.Message, null);
        }
    }

    /// <summary>
    /// Records the screen and inserts the recorded video, turning the captured clicks into
    /// steps when the recording has them.
    /// </summary>
    /// <param name="mode">The open mode: <c>"webcam"</c>, or any other value to record the screen.</param>
    [RelayCommand]
    private async Task RecordScreenAsync(string mode)
    {
        if (Document?.CurrentSlide is not { } slide ||
            System.Windows.Application.Current?.MainWindow is not { } window)
        {
            return;
        }

        MediaServices media = Media;
        using RecordScreenViewModel vm = Services.Recording.RecordingServices.CreateViewModel(media);

        /* The webcam mode starts the recorder on the camera. */
        bool webcam = mode == "webcam";
        if (webcam)
        {
            vm.Target = NortaRo.Core.Media.Recording.RecordingTarget.Camera;
        }

        string? path = Views.RecordScreenWindow.Show(window, vm);
        if (path is null)
        {
            return;
        }

        DocumentViewModel doc = Document;
        string? stepsNote = null;
        // Step modes were chosen, so the clicks may become simulation steps instead of a video.
        if (vm.StepModes.Count > 0)
        {
            // With no recorded clicks the step insertion is skipped and the count is zero, which
            // falls through to the video path.
            var clicks = vm.RecordedClicks.Count == 0
                ? 0
                : await InsertRecordingStepsAsync(path, vm.RecordedClicks,
                    vm.StepModes, media.Runner, vm.RecordedKeys,
                    new SimulationOptions(56, 4, "Not quite. Try again:",
                        vm.CaptureCursor, vm.ClickSounds,
                        vm.StepAttempts,
                        vm.GradeSteps && vm.CanGradeSteps,
                        MinZoomPercent,
                        vm.GradeTryMeSteps && vm.CanGradeTryMeSteps));
            if (clicks > 0)
            {
                /* The captured clicks became the steps, so the recording itself is not needed. */
                try
                {
                    // A failed delete is ignored; the steps are already in the document.
                    File.Delete(path);
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                }

                return;
            }

            /* Nothing usable captured: the recording still goes on as a video on the slide. */
            stepsNote = "no clicks were recorded, so the recording was inserted as a video";
        }

        PreparedMedia? prepared = null;
        try
        {
            // A null result means preparation was declined or failed and already reported, so
            // nothing is inserted; the finally block still deletes the recording.
            prepared = await MediaImportCoordinator.PrepareAsync(path, _dialogs, media);
            if (prepared is null)
            {
                return;
            }

            Asset asset = doc.Document.Assets.Import(prepared.Path);
            prepared.FillAsset(asset);
            VideoObject video = NortaRo.Core.Media.Recording.RecordedVideo.Create(
                asset, slide, doc.Project.SlideWidth, "Screen Recording", doc.Project.SlideHeight);

            using (doc.Undo.BeginTransaction(webcam ? "Insert webcam recording" : "Insert screen recording"))
            {
                doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
                Insert(slide, video);
                // The layer is looked up after inserting, because the insert decides where the
                // video lands.
                Layer? layer = ObjectLocation.Find(slide, video)?.Layer;
                if (layer is not null)
                {
                    // Fits the layer's timeline to the recording.
                    IModelCommand? wasFitted = MediaTimeline.FitLayer(layer, video, asset);
                    // A null command means the layer's timeline already fits the recording, so no
                    // extra step is executed.
                    if (wasFitted is not null)
                    {
                        doc.Execute(wasFitted);
                    }
                }
            }

            StatusText = webcam ? "Webcam recording inserted" :
                stepsNote is null ? "Screen recording inserted" : "Screen recording inserted: " + stepsNote;
        }
        catch (IOException e)
        {
            _dialogs.ShowError("Could not import the recording: " + e.Message, null);
        }
        finally
        {
            // The prepared media and the raw recording are released on every path, including
            // errors and early returns.
            prepared?.Dispose();
            try
            {
                File.Delete(path);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }
    }

    /// <summary>
    /// Inserts an SVG file as a picture; unsafe parts of the file are removed before it is
    /// stored.
    /// </summary>
    [RelayCommand]
    private void InsertSvg()
    {
        if (Document?.CurrentSlide is not { } slide)
        {
            return;
        }

        // A pending path, when set, is used instead of asking for a file.
        string? path = _pendingSvgPath ?? _dialogs.ShowOpenFile("SVG vector images|*.svg|All files|*.*", "Insert SVG");
        if (path is null)
        {
            return;
        }

        DocumentViewModel doc = Document;
        try
        {
            // The size is checked before the file is parsed, and a file too large is rejected with
            // no asset stored.
            if (SvgPictureImport.IsTooLarge(path))
            {
                _dialogs.ShowError("The SVG file is too large.", null);
                return;
            }

            SvgImportResult result =
                SvgPictureImport.Import(doc.Document.Assets, path, doc.Project.SlideWidth,
                    doc.Project.SlideHeight, slide.Mode == SlideLayoutMode.Responsive);
            using (doc.Undo.BeginTransaction("Insert SVG"))
            {
                doc.Execute(ModelCommands.AddAsset(doc.Project, result.Asset));
                Insert(slide, result.Image);
            }

            // At most four removed parts are named, keeping the status line short.
            StatusText = result.Removed.Count == 0
                ? "SVG inserted"
                : "SVG inserted; removed unsafe parts: " + string.Join(", ", result.Removed.Take(4));
        }
        catch (Exception e) when (e is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("Could not insert the SVG: " + e.Message, null);
        }
    }

    #region Insert Symbol / Field / WordArt

    /// <summary>Gets the symbol gallery groups, with every symbol wired to insert itself.</summary>
    public IReadOnlyList<SymbolItem> SymbolItems =>
        _symbolItems ??= [.. SymbolGroups.SelectMany(g =>
        {
            // Symbols may be multi-character emoji, so they are read as text elements rather
            // than one .NET character at a time.
            List<string> symbols = [];
            // Reading text elements keeps a symbol built from several characters, such as a joined
            // emoji, as one gallery item.
            TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(g.Symbols);
            while (elements.MoveNext())
            {
                symbols.Add((string)elements.Current);
            }

            string[] names = g.Names.Split('|');
            return symbols.Select((symbol, i) =>
                new SymbolItem(symbol, i < names.Length ? names[i] : symbol, g.Group, InsertSymbolCommand));
        })];

    /// <summary>
    /// Inserts a symbol as text, or in a text box of its own.
    /// </summary>
    /// <param name="symbol">The symbol.</param>
    [RelayCommand]
    private void InsertSymbol(string symbol)
    {
        if (string.IsNullOrEmpty(symbol))
        {
            return;
        }

        // The name is looked up for the undo label; a symbol not in the gallery is called
        // "Symbol".
        string name = SymbolItems.FirstOrDefault(s => s.Key == symbol)?.Name ?? "Symbol";
        InsertTextOrBox(symbol, "Symbol " + name, null, true);
    }

    /// <summary>Inserts the field with the given key.</summary>
    /// <param name="key">The field key.</param>
    [RelayCommand]
    private void InsertField(string key)
    {
        FieldChoice? field = FieldChoices.FirstOrDefault(f => f.Key == key);
        if (field is null)
        {
            return;
        }

        InsertTextOrBox(field.Text, field.Name, null, true);
    }

    /// <summary>
    /// Inserts the WordArt sample text formatted with the given style and starts editing it.
    /// </summary>
    /// <param name="key">The style key.</param>
    [RelayCommand]
    private void InsertWordArt(string key)
    {
        if (NortaRo.Core.Model.WordArtStyles.Find(key) is not { } style)
        {
            return;
        }

        /* A running text edit is committed first. */
        if (Editing && TextTarget is SlideCanvas canvas)
        {
            canvas.CommitTextEdit();
        }

        // The style supplies colors and effects; bold and size 44 are fixed for every WordArt.
        RunFormat format = WordArtFormat(style) with
        {
            Bold = true,
            FontSize = 44,
        };
        // Editing starts only when a box was actually inserted.
        if (InsertTextOrBox(WordArtSampleText, "WordArt", box => box.Text = RichTextEditing.MapRuns(box.Text, format.Apply), false) is not null)
        {
            /* Edit the text on screen so the reader can type over the sample at once. */
            EditSelectedText();
        }
    }

    /// <summary>
    /// Gets the run format a WordArt style applies.
    /// </summary>
    /// <param name="s">The style.</param>
    /// <returns>The format.</returns>
    internal static RunFormat WordArtFormat(WordArtStyle s) => new()
    {
        Color = s.Fill,
        OutlineColor = s.Outline ?? "",
        OutlineWidth = s.OutlineWidth,
        GlowColor = s.Glow ?? "",
        GlowSize = s.GlowSize,
        Shadow = s.Shadow,
    };

    /// <summary>Gets the WordArt gallery, its swatches rendered with the current theme colors.</summary>
    public IReadOnlyList<WordArtItem> InsertWordArtItems
    {
        get
        {
            /* Swatches are anchored to the theme colors, so switching the theme changes them. */
            Theme? theme = CurrentTheme;
            // The cache key joins the resolved theme colors, so the gallery is rebuilt only when
            // one of them changes; with no theme the key is empty.
            string key = theme is null ? ""
                : string.Join("|", NortaRo.Core.Theming.ThemeRoles.PaletteSlots.Select(k => theme.ResolveColor("@" + k)));
            if (_insertWordArtItems is null || key != _insertWordArtKey)
            {
                _insertWordArtKey = key;
                _insertWordArtItems = [.. NortaRo.Core.Model.WordArtStyles.All.Select(s =>
                    new WordArtItem(s.Key, s.Name, WordArtPreview(s, theme), InsertWordArtCommand))];
            }

            return _insertWordArtItems;
        }
    }
    #endregion
    #endregion
}
