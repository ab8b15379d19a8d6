/*
 * Part of the main view model that links pasted and placed objects to shared symbols, inserts
 * Lottie animations and library assets, matches object sizes, opens the media editors, and imports
 * and compresses media-library assets. Most actions first check that a document is open and stop
 * quietly otherwise. They then wrap their model changes in a named undo transaction or a single
 * command, and finish by setting StatusText. Slow file work (importing, compressing) runs on
 * Task.Run first, and the resulting model changes are applied afterwards on the caller's context
 * as undoable commands.
 */
using System.IO;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Services.Media;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Linking;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Media.Lottie;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;
using NortaRo.Publish;


namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    #region Shared symbols

    /// <summary>Give every copy of a symbol its own copy of the symbol's shared triggers. Returns how many triggers were made local.</summary>
    public int MakeTriggersLocal(SymbolDefinition def)
    {
        // Unshare returns null when there is nothing to make local, and then no command runs and
        // the result is 0.
        if (Document is not { } doc || NortaRo.Core.Linking.SymbolTriggers.Unshare(doc.Project, def) is not { } command)
        {
            StatusText = def.Name + " has no shared triggers";
            return 0;
        }
        // The count is read before the command runs, so the message and the return value report
        // the triggers as they were before unsharing.
        int count = def.Triggers.Count;
        doc.Execute(command);
        doc.Undo.SealMerge();
        // With one trigger the message ends "its own trigger on its slide"; with 3 it ends "its
        // own 3 triggers on its slide".
        StatusText = $"Each copy of {def.Name} now has its own {(count == 1 ? "trigger" : $"{count} triggers")} on its slide";
        return count;
    }

    /// <summary>Paste the arranged copies as LINKED copies of their symbols: identical instances sync, everything else stays independent.</summary>
    [RelayCommand]
    public void PasteAsLinked()
    {
        // Needs an open document and a current slide, and refuses master view; no status is set in
        // those cases.
        if (Document is not { } doc || doc.CurrentSlide is not { } slide || doc.IsMasterView) return;
        // Materialize returns a pair: Item1 is the list of fresh copies and Item2 is passed on
        // unchanged to InsertCopies.
        if (!Clipboard.HasContent || Clipboard.Materialize(false) is not { } pasted)
        {
            StatusText = "Copy objects in NortaRo first";
            return;
        }
        // Source ids line up with the copies by index, so sources[i] is the object copy i came
        // from; copies beyond the end of the list have no original.
        IReadOnlyList<string> sources = Clipboard.SourceObjectIds();
        Project project = doc.Project;
        int linkedCount = 0;
        // Symbols created here and the insertion itself share one transaction, so a single undo
        // removes the whole paste.
        using (doc.Undo.BeginTransaction("Paste as Linked"))
        {
            var leftover = new List<SlideObject>();
            for (int i = 0; i < pasted.Item1.Count; i++)
            {
                SlideObject copy = pasted.Item1[i];
                // Already linked to a compatible symbol: keep it linked.
                if (copy.SymbolId != null)
                {
                    SymbolDefinition? already = SymbolSync.Find(project, copy);
                    if (already != null && SymbolSync.Compatible(already, copy)) { linkedCount++; continue; }
                }
                // Any other symbol link is cleared, together with its overrides, before the copy
                // is linked again, so a copy never keeps a stale or incompatible link.
                copy.SymbolId = null;
                copy.SymbolOverrides = null;
                // Copies that cannot be linked are still inserted below, but they are neither
                // counted nor added to leftover.
                if (!SymbolCommands.CanLink(copy)) continue;
                // Bind to the ORIGINAL symbol when that still exists and is the same kind of object.
                SlideObject? original = i < sources.Count ? project.FindObject(sources[i]) : null;
                if (original != null)
                {
                    SymbolDefinition? existing = SymbolSync.Find(project, original);
                    // The copy joins the original's symbol only if SymbolSync reports that symbol
                    // compatible with the copy.
                    if (existing != null && SymbolSync.Compatible(existing, copy)) { copy.SymbolId = existing.Id; linkedCount++; continue; }
                }
                // The original has no matching symbol: make one from it and link the copy to it.
                if (original != null && SymbolCommands.CanLink(original) && original.GetType() == copy.GetType())
                {
                    // The symbol is built from the original and executed at once, so the
                    // definition exists in the project before the copy refers to its id.
                    var (command, definition) = SymbolCommands.Create(project, original);
                    doc.Execute(command);
                    copy.SymbolId = definition.Id;
                    linkedCount++;
                    continue;
                }
                // Leftover copies have no usable original (none found, not linkable, or a
                // different type); they get their own symbols after insertion.
                leftover.Add(copy);
            }
            // Every copy is inserted, linked or not, at the offset the clipboard gives for this
            // slide.
            InsertCopies(slide, pasted.Item1, pasted.Item2, Clipboard.NextPasteOffset(slide.Id), "Paste as Linked");
            // Only leftovers that actually landed on the slide get a symbol made from themselves,
            // and each one counts as a linked copy.
            foreach (SlideObject copy in leftover.Where(c => NortaRo.Core.Model.ObjectLocation.Find(slide, c) != null))
            {
                var (command, _) = SymbolCommands.Create(project, copy);
                doc.Execute(command);
                linkedCount++;
            }
        }
        doc.Undo.SealMerge();
        // For example 0 reports that nothing could be linked, 1 reports one linked copy, and 4
        // reports "Pasted 4 linked copies".
        StatusText = linkedCount switch
        {
            0 => "Pasted (these objects cannot be linked)",
            1 => "Pasted as a linked copy",
            _ => $"Pasted {linkedCount} linked copies",
        };
    }

    /// <summary>Place a linked INSTANCE of a symbol on the current slide. Returns the instance, or null when not possible (no current slide, master view, or no instance could be made).</summary>
    public SlideObject? PlaceLinkedObject(SymbolDefinition def)
    {
        if (Document is not { } doc || doc.CurrentSlide is not { } slide || doc.IsMasterView) return null;
        // The instance is named from the symbol's name with its number stripped, then made unique
        // among the objects already on the slide.
        SlideObject? instance = SymbolCommands.NewInstance(def, ObjectKinds.NextName(StripNumber(def.Name), slide.AllObjects()));
        // NewInstance may give null, and then nothing is inserted and no status is set.
        if (instance == null) return null;
        if (slide.Mode == SlideLayoutMode.Fixed)
        {
            // On fixed slides the object goes onto the active layer only when that layer belongs
            // to this slide; otherwise it goes onto the slide's base layer.
            Layer target = doc.ActiveLayer is { } layer && slide.AllLayers().Contains(layer) ? layer : slide.BaseLayer;
            using (doc.Undo.BeginTransaction("Insert " + def.Name)) doc.Execute(ModelCommands.AddObject(target, instance));
            doc.Selection.Select(instance);
        }
        else
        {
            // Slides that are not fixed go through the shared Insert helper instead of a direct
            // AddObject.
            using (doc.Undo.BeginTransaction("Insert " + def.Name)) Insert(slide, instance);
        }
        doc.Undo.SealMerge();
        StatusText = "Placed a linked copy of " + def.Name;
        return instance;
    }

    #endregion

    #region Linked objects

    /// <summary>Ask the shell to show its linked objects panel. No document means nothing happens.</summary>
    [RelayCommand]
    public void ShowLinkedObjects()
    {
        // With no document or no subscriber nothing is raised.
        if (Document == null || LinkedObjectsRequested == null) return;
        LinkedObjectsRequested(this, EventArgs.Empty);
    }

    #endregion

    #region Lottie

    /// <summary>Import a Lottie file and place it as a vector animation on the current slide.</summary>
    [RelayCommand]
    private void InsertLottie()
    {
        // Without a current slide the file dialog is never shown.
        Slide? slide = Document?.CurrentSlide;
        if (slide == null) return;
        string? path = _dialogs.ShowOpenFile("Lottie animations (*.json;*.lottie)|*.json;*.lottie|All files|*.*", "Insert Animation");
        if (path == null) return;
        // The slide was read from Document, so it is non-null here.
        DocumentViewModel doc = Document!;
        try
        {
            // The importer gets the slide size and whether the slide is responsive, and returns
            // the asset, the animation object and info about the file.
            LottieImportResult imported = LottieInsert.Import(doc.Document.Assets, path, doc.Project.SlideWidth, doc.Project.SlideHeight, slide.Mode == SlideLayoutMode.Responsive);
            // The animation's own name is made unique among the objects on the slide before it is
            // used in the undo caption.
            imported.Animation.Name = ObjectKinds.NextName(imported.Animation.Name, slide.AllObjects());
            // The asset and the animation share one transaction, so one undo removes both.
            using (doc.Undo.BeginTransaction("Insert " + imported.Animation.Name))
            {
                doc.Execute(ModelCommands.AddAsset(doc.Project, imported.Asset));
                Insert(slide, imported.Animation);
            }
            doc.Selection.Select(imported.Animation);
            StatusText = "Animation inserted: " + imported.Info.Summary;
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            // Only invalid data, I/O and access errors become an error dialog; any other exception
            // propagates.
            _dialogs.ShowError("Could not insert the animation: " + ex.Message);
        }
    }

    #endregion

    #region Arrange

    /// <summary>
    /// The mode string must parse as a MatchSizeMode; an unknown value, an empty editable selection
    /// or no document makes the command do nothing.
    /// </summary>
    [RelayCommand] private void MatchSize(string mode)
    {
        if (EditableSelection() is not { } selection || Document == null || !Enum.TryParse(mode, out MatchSizeMode which)) return;
        var (slide, selected) = selection;
        if (slide.Mode == SlideLayoutMode.Responsive) { StatusText = "Match Size works on fixed slides (use Width and Height modes on responsive slides)"; return; }
        // Only objects whose location has no parent take part, so children inside containers are
        // left alone.
        List<SlideObject> objects = [.. selected.Where(o => NortaRo.Core.Model.ObjectLocation.Find(slide, o)?.Parent == null)];
        if (objects.Count < 2) { StatusText = "Select two or more objects; the first one you select sets the size"; return; }
        // The size source is the primary selection when it is one of these objects, and otherwise
        // the first of them.
        SlideObject reference = Document.Selection.Primary is { } primary && objects.Contains(primary) ? primary : objects[0];
        var changes = NortaRo.Core.Tools.MatchSize.Compute(reference, objects, which);
        // Compute returns only the objects whose bounds would change, so an empty result means
        // they already match.
        if (changes.Count == 0) { StatusText = "Already the same size as " + reference.Name; return; }
        // All bounds changes go into one SetBoundsMany command, so the resize undoes as one step.
        Document.Execute(EditorCommands.SetBoundsMany(changes, NortaRo.Core.Tools.MatchSize.Caption(which)));
        Document.Undo.SealMerge();
        StatusText = $"{NortaRo.Core.Tools.MatchSize.Caption(which)} as {reference.Name}: {changes.Count} {(changes.Count == 1 ? "object" : "objects")} resized";
    }

    /// <summary>The media object the selection has focused.</summary>
    private MediaObject? SelectedMedia => Document?.Selection.Primary as MediaObject;

    /// <summary>
    /// Needs a media object in focus, a document and a main window to own the editor.
    /// </summary>
    [RelayCommand] private void OpenCaptionEditor()
    {
        if (SelectedMedia is not { } media || Document is not { } doc || Application.Current?.MainWindow is not { } window) return;
        CaptionEditorWindow.Show(window, doc.Document, media, doc.CurrentSlide!, _dialogs, Media);
    }

    [RelayCommand] private void OpenFullEditor()
    {
        if (SelectedMedia is not { } media || Document is not { } doc || Application.Current?.MainWindow is not { } window) return;
        // Only audio and video objects open an editor; any other media object does nothing. Both
        // pass everyUse false, unlike EditAssetEverywhere.
        switch (media)
        {
            case AudioObject audio:
                AudioEditorWindow.Show(window, doc.Document, audio, _dialogs, Media, everyUse: false);
                break;
            case VideoObject video:
                VideoEditorWindow.Show(window, doc.Document, video, _dialogs, Media, everyUse: false);
                break;
        }
    }

    public bool EditAssetEverywhere(Asset asset)
    {
        if (Document is not { } doc || Application.Current?.MainWindow is not { } window) return false;
        // EditTarget picks the object the editor works on for this asset; anything other than
        // audio or video returns false without opening a window.
        switch (NortaRo.Core.Media.MediaFileCommands.EditTarget(doc.Project, asset))
        {
            case AudioObject audio:
                AudioEditorWindow.Show(window, doc.Document, audio, _dialogs, Media, everyUse: true);
                break;
            case VideoObject video:
                VideoEditorWindow.Show(window, doc.Document, video, _dialogs, Media, everyUse: true);
                break;
            default:
                return false;
        }
        StatusText = "Editing " + asset.OriginalName + ": changes apply to every use";
        return true;
    }

    [RelayCommand] private void ClearPosterFrame()
    {
        // Runs only when the focused media is a video that has a poster asset.
        if (SelectedMedia is not VideoObject video || video.PosterAssetId == null || Document is not { } doc) return;
        // The poster is cleared through a property command, so it can be undone under the caption
        // "Remove Poster Frame".
        doc.Execute(SetPropertyCommand.Create(video, nameof(VideoObject.PosterAssetId), null, "Remove Poster Frame"));
    }

    /// <summary>
    /// Insert a library asset on the current slide. Returns false when nothing was
    /// inserted (no slide in view, or no object could be made from the asset).
    /// </summary>
    public bool InsertAssetOnSlide(Asset asset)
    {
        if (Document?.CurrentSlide is not { } slide) return false;
        // CreateObject gets the slide's objects and may return null, in which case nothing is
        // inserted.
        if (AssetLibrary.CreateObject(Document.Project, asset, slide.AllObjects()) is not { } created) return false;
        // On any slide that is not responsive the aspect ratio is set to 0; responsive slides keep
        // the value CreateObject gave.
        if (slide.Mode != SlideLayoutMode.Responsive) created.AspectRatio = 0;
        using (Document.Undo.BeginTransaction("Insert " + created.Name)) Insert(slide, created);
        StatusText = $"Inserted {created.Name} from the media library";
        return true;
    }

    #endregion

    #region Editing additions (Guide 3)

    public static string LibraryImportFilter
    {
        get
        {
            IEnumerable<string> all = LibraryPictures.Concat(LibraryVideo).Concat(LibraryAudio);
            // Each extension e becomes "*e", joined with semicolons into the first filter, and an
            // "All files" filter follows it.
            return "Pictures, video and audio|" + string.Join(";", all.Select(e => "*" + e)) + "|All files|*.*";
        }
    }

    /// <summary>Import a file into the library (pictures go through the same import job as Insert Picture). Returns the new asset, or null.</summary>
    public async Task<Asset?> ImportIntoLibraryAsync(string path)
    {
        // Returns null at once without a document or when the path does not name an existing file.
        if (Document is not { } doc || !File.Exists(path)) return null;
        // The extension is lowercased before it is looked up in the library lists.
        string ext = Path.GetExtension(path).ToLowerInvariant();
        Asset asset;
        try
        {
            if (LibraryVideo.Contains(ext) || LibraryAudio.Contains(ext))
            {
                // Media is prepared first; the prepared copy becomes the asset.
                using PreparedMedia? prepared = await MediaImportCoordinator.PrepareAsync(path, _dialogs, Media);
                // A null result from preparation ends the import with no asset added.
                if (prepared == null) return null;
                // The asset is imported from the prepared copy's path, not from the original file,
                // and then filled from the prepared data before that copy is disposed.
                asset = await Task.Run(() => doc.Document.Assets.Import(prepared.Path));
                prepared.FillAsset(asset);
            }
            else if (ext == ".svg" || !IsInsertablePicture(path))
            {
                // SVG and files the picture job cannot take are imported as they are.
                asset = await Task.Run(() => doc.Document.Assets.Import(path));
            }
            else
            {
                // Every other picture goes through the shared picture import job.
                asset = (await Task.Run(() => PictureImporter.Import(doc.Document, path, ImageImportPurpose.ConvertForSpeed, _ => null, Imaging))).Asset;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // I/O and access errors are shown with the file name and return null; other exceptions
            // propagate.
            _dialogs.ShowError("Could not import '" + Path.GetFileName(path) + "':\n" + ex.Message, "Import Media");
            return null;
        }
        // Only adding the asset to the project is undoable; the file import done above happens
        // outside the transaction.
        using (doc.Undo.BeginTransaction("Import " + Path.GetFileName(path))) doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
        StatusText = "Added " + Path.GetFileName(path) + " to the media library";
        return asset;
    }

    /// <summary>Switch to the place a referenced asset lives: a slide opens; a master decoration, layout decoration or master shows that layer. False when the target is gone.</summary>
    public bool GoToAssetPlace(object? target)
    {
        // A null target or no open document gives false.
        if (Document is not { } doc || target == null) return false;
        switch (target)
        {
            // A slide is opened only while it is still in the project; the start page is hidden so
            // the slide can be seen.
            case Slide slide when doc.Project.AllSlides().Contains(slide):
                IsStartPageVisible = false;
                doc.Select(slide);
                StatusText = "Slide " + slide.Name;
                return true;
            // A master opens in master view with no layout chosen.
            case SlideMaster master:
                MasterView.OpenOn(master, null);
                return true;
            // A layout opens only when its owning master can be found; otherwise the method
            // returns false.
            case SlideLayout layout when doc.Project.FindMasterOf(layout) is { } owner:
                MasterView.OpenOn(owner, layout);
                return true;
            case SlideObject decoration:
                // Slides are searched first; the first layer holding the object decides the slide
                // and active layer, and the object is then selected.
                foreach (Slide slide in doc.Project.AllSlides())
                    if (slide.AllLayers().FirstOrDefault(l => l.Objects.Contains(decoration)) is { } slideLayer)
                    { IsStartPageVisible = false; doc.Select(slide); doc.ActiveLayer = slideLayer; doc.Selection.Select(decoration); StatusText = decoration.Name + " on slide " + slide.Name; return true; }
                // Then each master's own decorations are checked by reference, and after them its
                // layouts' decorations.
                foreach (SlideMaster master in doc.Project.Masters)
                    if (master.Decorations.Any(o => ReferenceEquals(o, decoration))) { MasterView.OpenOn(master, null); return true; }
                    else if (master.Layouts.FirstOrDefault(l => l.Decorations.Contains(decoration)) is { } layout) { MasterView.OpenOn(master, layout); return true; }
                // An object found on no slide, master or layout gives false.
                return false;
        }
        return false;
    }

    /// <summary>Compress the selected library assets as ONE undoable step while the busy indicator shows.</summary>
    public Task<string?> CompressMediaAsync(IReadOnlyList<Asset> assets) =>
        Busy.RunAsync(assets.Count == 1 ? "Compressing " + assets[0].OriginalName + "…" : $"Compressing {assets.Count} media files…",
            (_, _) => CompressMediaCoreAsync(assets));

    private async Task<string?> CompressMediaCoreAsync(IReadOnlyList<Asset> assets)
    {
        // Returns null without a document or when the list is empty.
        if (Document is not { } doc || assets.Count == 0) return null;
        StringBuilder report = new();
        // Model changes are kept as deferred steps, so every file is compressed before any change
        // runs, and they all run inside one transaction at the end.
        List<Func<IModelCommand?>> steps = [];
        long before = 0, after = 0;

        HashSet<string> pictureIds = [.. assets.Where(a => a.Kind == AssetKind.Image).Select(a => a.Id)];
        if (pictureIds.Count > 0)
        {
            // Only image objects placed on slides and pointing at one of the chosen assets are
            // compressed.
            List<ImageObject> images = [.. doc.Project.AllSlides().SelectMany(s => s.AllObjects()).OfType<ImageObject>()
                .Where(i => i.AssetId is { } id && pictureIds.Contains(id))];
            if (images.Count > 0)
            {
                StatusText = "Compressing pictures...";
                try
                {
                    // The processor is read before Task.Run, so the background work uses the value
                    // taken here.
                    var processor = Imaging.Processor;
                    PictureCompressResult result = await Task.Run(() => PictureCompression.Run(doc.Project, doc.Document.Assets, processor, images, new PictureCompressOptions()));
                    if (result.Command is { } command) steps.Add(() => command);
                    before += result.BytesBefore;
                    // The new size is derived from the savings: 500,000 bytes before with 200,000
                    // saved adds 300,000 to after.
                    after += result.BytesBefore - result.SavedBytes;
                    report.AppendLine(result.Summary);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                { report.AppendLine("Pictures: " + ex.Message); }
            }
            else report.AppendLine("Pictures: only pictures placed on slides can be compressed.");
        }

        List<Asset> media = [.. assets.Where(a => a.Kind is AssetKind.Video or AssetKind.Audio)];
        // When the transcoder is missing no video or audio is compressed; the report then gets one
        // line for all of them.
        if (media.Count > 0 && !Media.Transcoder.IsAvailable) report.AppendLine("Video and audio: FFmpeg is not available.");
        else foreach (Asset asset in media)
        {
            StatusText = "Compressing " + asset.OriginalName + "...";
            // Each file's summary is always reported, but its sizes and steps count only when a
            // replacement asset comes back.
            var (summary, replacement) = await CompressMediaFileAsync(doc, asset);
            report.AppendLine(summary);
            if (replacement is { } rep)
            {
                before += asset.Size;
                after += rep.Size;
                // The replacement asset is added before the replace step runs, so the project
                // already holds the new asset when references to the old id are switched to it.
                steps.Add(() => ModelCommands.AddAsset(doc.Project, rep));
                steps.Add(() => MediaReplacement.Replace(doc.Project, asset.Id, rep.Id, true));
            }
        }

        // When no step was collected, no transaction is opened.
        if (steps.Count > 0)
        {
            // The undo caption names the file when only one asset was chosen, and otherwise reads
            // "Compress Media".
            using (doc.Undo.BeginTransaction(assets.Count == 1 ? "Compress " + assets[0].OriginalName : "Compress Media"))
                foreach (var step in steps)
                    if (step() is { } run) doc.Execute(run);
        }
        // Clamped at 0: 300 bytes before and 350 after report "Nothing became smaller" rather than
        // a negative saving.
        long saved = Math.Max(0, before - after);
        StatusText = saved > 0 ? "Compressed: saved " + NortaRo.Publish.PictureCompressResult.FormatBytes(saved) : "Nothing became smaller";
        // The final status line also ends the returned report.
        report.Append(StatusText);
        return report.ToString();
    }

    #endregion
}
