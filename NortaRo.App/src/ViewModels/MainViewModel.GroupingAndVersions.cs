/*
 * Turns editor actions on the current slide into model commands. These cover freeform drawing,
 * group, ungroup and regroup, the format painter, guides, the hotspot canvas, version history,
 * hotspots and click boxes. Most commands check for a document, build an IModelCommand, run it
 * through Document.Execute, then call Undo.SealMerge so the action stays its own undo step, and
 * finally update the selection and StatusText. Ungroups are recorded in _ungrouped so Regroup can
 * rebuild them later. FormatPainter fills _copiedFormat, _painterSource or _painterRun, which
 * PasteFormat, OnSelectionChangedForPainter and PaintTextSelection then read. Version work goes
 * through one cached VersionRecorder per project path and runs on HistoryJobs.
 */
using System.IO;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Busy;
using NortaRo.App.ViewModels.History;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Jobs;
using NortaRo.Core.Model;
using NortaRo.Core.Versioning;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    // Inserts a drawn shape - a freeform outline or a scribble - as an
    // ordinary shape that can be edited and styled afterwards. Corners are
    // indices into points; null lets the builder infer them.
    public ShapeObject? AddFreeformShape(
        IReadOnlyList<NortaRo.Core.Shapes.PointD> points, bool closed, bool scribble,
        IReadOnlyCollection<int>? corners = null)
    {
        // Without a current slide nothing is inserted, and the caller gets null.
        if (Document?.CurrentSlide is not { } slide)
        {
            return null;
        }
        // Build yields a bounds-and-outline pair; any other result, such as for a drawing that is
        // too small, fails the positional pattern and only sets a status message.
        if (NortaRo.Core.Shapes.FreeformDraw.Build(points, closed, scribble, corners) is not (var bounds, var outline))
        {
            StatusText = "The drawing is too small";
            return null;
        }
        string requested = scribble ? "Scribble" : "Freeform";
        // NextName derives a name from the requested base that does not clash with the slide's
        // existing objects; the cast assumes the "shape" kind creates a ShapeObject.
        var shape = (ShapeObject)ObjectKinds.Create("shape", ObjectKinds.NextName(requested, slide.AllObjects()));
        shape.Shape = ShapeKind.Freeform;
        shape.Freeform = outline;
        shape.Width = bounds.Width;
        shape.Height = bounds.Height;
        // A drawn outline keeps its own proportions, and a fixed height mode keeps the drawn
        // height instead of letting it follow content.
        shape.LockAspectRatio = false;
        shape.HeightMode = SizeMode.Fixed;
        // Closed outlines take the project's object defaults; open strokes get a stroke reference
        // string, as written, and a width of 3 instead.
        if (closed)
        {
            ApplyObjectDefaults(Document.Project, shape);
        }
        else
        {
            shape.Fill = null;          // an open stroke has no fill
            shape.Stroke = "@text";
            shape.StrokeWidth = 3;
        }
        // A responsive slide ignores designer coordinates.
        if (slide.Mode == SlideLayoutMode.Responsive)
        {
            // Insert does the placement here, so X, Y, the layer choice and the explicit SealMerge
            // below are skipped on this path.
            Insert(slide, shape);
            return shape;
        }
        // Place the shape where it was drawn.
        shape.X = bounds.X;
        shape.Y = bounds.Y;
        // The active layer is used only when it belongs to this slide; a layer left active from
        // another slide falls back to the slide's base layer.
        Layer layer = Document.ActiveLayer is { } active
                      && slide.AllLayers().Contains(active)
            ? active
            : slide.BaseLayer;
        // Keep it on the layer of the state being edited.
        if (Document.AttachToEditedState(shape) is { } attached
            && ObjectLocation.Find(slide, attached) is { } location)
        {
            layer = location.Layer;
        }
        // The -1 index is passed through to AddObject unchanged.
        Document.Execute(ModelCommands.AddObject(layer, shape, -1));
        // One drawing is one undo step.
        Document.Undo.SealMerge();
        Document.Selection.Select(shape);
        StatusText = "Inserted " + shape.Name;
        return shape;
    }

    // ----- Group / Ungroup -----

    public bool CanGroupSelection => EditableSelection() is var (slide, items) && NortaRo.Core.Commands.GroupCommands.CanGroup(slide, items);

    /// <summary>
    /// True as soon as any one selected object can be ungrouped, so a mixed selection still enables
    /// Ungroup.
    /// </summary>
    public bool CanUngroupSelection =>
        EditableSelection() is { } sel && sel.Objects.Any(o => NortaRo.Core.Commands.GroupCommands.CanUngroup(sel.Slide, o));

    [RelayCommand(CanExecute = nameof(CanGroupSelection))]
    private void Group()
    {
        // EditableSelection yields a slide and its items; a null result or a missing document ends
        // the command silently.
        if (Document is null || EditableSelection() is not var (slide, items))
        {
            return;
        }
        if (!NortaRo.Core.Commands.GroupCommands.CanGroup(slide, items))
        {
            // The hint depends on the slide mode: responsive slides point to containers, fixed
            // slides to the two-or-more, same-layer rule.
            StatusText = slide.Mode == SlideLayoutMode.Responsive
                ? "Group works on fixed slides; on responsive slides put the objects in a container"
                : "Select two or more objects on the same layer to group them";
            return;
        }
        // The out parameter hands back the new container, which is then selected once the command
        // has run.
        Document.Execute(NortaRo.Core.Commands.GroupCommands.Group(slide, items, out ContainerObject container));
        Document.Undo.SealMerge();
        Document.Selection.Select(container);
        StatusText = $"Grouped {items.Count} objects";
    }

    [RelayCommand(CanExecute = nameof(CanUngroupSelection))]
    private void Ungroup()
    {
        if (Document is null || EditableSelection() is not { } sel)
        {
            return;
        }
        // The Cast relies on CanUngroup accepting only ContainerObject instances.
        List<ContainerObject> groups = sel.Objects.Where(o => NortaRo.Core.Commands.GroupCommands.CanUngroup(sel.Slide, o))
            .Cast<ContainerObject>().ToList();
        if (groups.Count == 0)
        {
            StatusText = "Select a group to ungroup it";
            return;
        }
        var released = new List<SlideObject>();
        // The transaction folds every group's ungroup into one undo step named "Ungroup", even
        // when several groups are selected.
        using (Document.Undo.BeginTransaction("Ungroup"))
        {
            foreach (ContainerObject group in groups)
            {
                Document.Execute(NortaRo.Core.Commands.GroupCommands.Ungroup(sel.Slide, group, out IReadOnlyList<SlideObject> children));
                released.AddRange(children);
                // Each group's name and released children are remembered so Regroup can rebuild
                // that group later.
                RememberUngroup(sel.Slide, group.Name, children);
            }
        }
        Document.Undo.SealMerge();
        // The new selection is every released child across all the ungrouped groups.
        Document.Selection.Set(released);
        StatusText = $"Ungrouped {released.Count} objects";
    }

    // ----- Regroup -----

    private const int MaxUngroupMemory = 32;

    // One ungroup's worth of memory: the slide it happened on, the group's name,
    // and the objects it released.
    private sealed record UngroupMemory(
      Slide Slide,
      string Name,
      IReadOnlyList<SlideObject> Children);

    /// <summary>
    /// Regroup is enabled only when a usable memory exists for the current selection.
    /// </summary>
    public bool CanRegroupSelection => RegroupCandidate() is not null;

    /// <summary>The newest ungroup that released a selected object, while all it released is
    /// still on its slide; null when there is none.</summary>
    private UngroupMemory? RegroupCandidate() =>
        Document is null ? null : _ungrouped.LastOrDefault(u =>
            Document.Selection.Items.Any(u.Children.Contains)
            && u.Children.All(c => ObjectLocation.Find(u.Slide, c) is not null));

    /// <summary>
    /// The memory list is ordered oldest first, and RegroupCandidate takes the last match, so the
    /// newest ungroup wins.
    /// </summary>
    private void RememberUngroup(Slide slide, string name, IReadOnlyList<SlideObject> children)
    {
        // Ungrouping a regrouped group replaces its old memory.
        _ungrouped.RemoveAll(u => u.Children.Any(children.Contains));
        // Children are copied into a new list so later changes to the caller's list do not change
        // the memory.
        _ungrouped.Add(new UngroupMemory(slide, name, [.. children]));
        // Past 32 entries the oldest is dropped; for example, the 33rd ungroup evicts the first
        // one recorded.
        if (_ungrouped.Count > MaxUngroupMemory)
        {
            _ungrouped.RemoveAt(0);
        }
    }

    [RelayCommand(CanExecute = nameof(CanRegroupSelection))]
    private void Regroup()
    {
        if (Document is null || RegroupCandidate() is not { } memory)
        {
            StatusText = "Select an object that was in a group to regroup it";
            return;
        }
        // All remembered children are grouped again, even if only one of them is selected, and the
        // old group name is reused.
        Document.Execute(NortaRo.Core.Commands.GroupCommands.Group(memory.Slide, memory.Children, out ContainerObject container, memory.Name));
        Document.Undo.SealMerge();
        // Once used, the memory is spent.
        _ungrouped.Remove(memory);
        Document.Selection.Select(container);
        StatusText = $"Regrouped {memory.Children.Count} objects as {memory.Name}";
    }

    // ----- Format Painter -----

    // Applies the last copied format to the selection.
    [RelayCommand]
    private void PasteFormat()
    {
        // With nothing selected there is nothing to paste onto, so no message is shown.
        if (Document is null || Document.Selection.IsEmpty)
        {
            return;
        }
        // _copiedFormat is a clone taken when the format was copied, so editing the original
        // object afterwards does not change what gets pasted.
        SlideObject? source = _copiedFormat;
        if (source is null)
        {
            StatusText = "Copy a format first: select an object and press Ctrl+Shift+C";
            return;
        }
        // A one-shot painter ends once a paste is made; a sticky painter stays on.
        if (IsFormatPainterActive && !IsFormatPainterSticky)
        {
            StopFormatPainter();
        }
        // Apply may return null, for example when it produces no change; nothing then runs, but
        // the status still reports the paste.
        IModelCommand? command = FormatPainting.Apply(source, [.. Document.Selection.Items],
            Document.EditBreakpoint, Document.StateFor);
        if (command is not null)
        {
            Document.Execute(command);
            Document.Undo.SealMerge();
        }
        StatusText = $"Pasted the format of {source.Name}";
    }

    // Copies the format of the selected object, or of the text selection
    // while a text box is being edited.
    [RelayCommand]
    private void FormatPainter(string? mode)
    {
        // A second invocation while the painter is on turns it off.
        if (IsFormatPainterActive)
        {
            StopFormatPainter();
            return;
        }
        ITextEditTarget? target = TextTarget;
        // Text editing takes priority: when text is being edited and has a selection format, a
        // text run's format is captured instead of an object's.
        if (target is not null && target.IsEditingText)
        {
            TextSelectionFormat? selected = target.SelectionFormat;
            if (selected is not null)
            {
                // A single selected run is copied whole; otherwise a mixed selection's unknown
                // flags become false, so for example a selection that is partly bold paints as not
                // bold.
                _painterRun = target.SelectionRun is { } run
                  ? RunFormat.From(run)
                  : new RunFormat
                  {
                      Bold = selected.Bold ?? false,
                      Italic = selected.Italic ?? false,
                      Underline = selected.Underline ?? false,
                      Strikethrough = selected.Strikethrough ?? false,
                      FontFamily = selected.FontFamily,
                      FontSize = selected.FontSize,
                      Color = selected.Color
                  };
                IsFormatPainterSticky = mode == "sticky";
                IsFormatPainterActive = true;
                StatusText = "Format Painter: select text to apply the format"
                             + (IsFormatPainterSticky ? ", Esc to stop" : string.Empty);
                return;
            }
        }
        // Object mode: the primary selected object becomes the painter source.
        SlideObject? primary = Document?.Selection.Primary;
        if (primary is null)
        {
            StatusText = "Select the object whose format you want to copy";
            return;
        }
        // _painterSource keeps the live object for selection-driven painting, while the clone in
        // _copiedFormat feeds PasteFormat.
        _painterSource = primary;
        _copiedFormat = ModelCloner.Clone(primary);
        IsFormatPainterSticky = mode == "sticky";
        IsFormatPainterActive = true;
        StatusText = IsFormatPainterSticky
          ? "Format Painter: click objects to apply the format, Esc to stop"
          : "Format Painter: click an object to apply the format";
    }

    [RelayCommand]
    private void StopFormatPainter()
    {
        // The animation painter is stopped first, even when the format painter is already off.
        StopAnimationPainter();
        if (!IsFormatPainterActive)
        {
            return;
        }
        IsFormatPainterActive = false;
        IsFormatPainterSticky = false;
        // _copiedFormat is kept, so PasteFormat still works after the painter is turned off.
        _painterSource = null;
        _painterRun = null;
        StatusText = "Format Painter off";
    }

    // A finished text selection while the painter holds a run's formatting
    // gets that formatting.
    private void PaintTextSelection()
    {
        // _painting blocks re-entry if applying the run format triggers another selection change
        // that calls back in here.
        if (_painting || !IsFormatPainterActive || _painterRun is not { } run
            || TextTarget is not { IsEditingText: true, HasSelectedText: true } target)
        {
            return;
        }
        // Wait until the mouse button is released.
        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
            return;
        }
        // A one-shot painter is turned off before applying, so a later selection change does not
        // paint again.
        if (!IsFormatPainterSticky)
        {
            IsFormatPainterActive = false;
            _painterRun = null;
        }
        // The finally block resets the flag even if ApplyRunFormat throws.
        _painting = true;
        try
        {
            target.ApplyRunFormat(run);
        }
        finally
        {
            _painting = false;
        }
        StatusText = "Applied the text format";
    }

    // Each further selection change applies the source's format to the newly
    // selected objects as its own undo step.
    private void OnSelectionChangedForPainter(object? sender, EventArgs e)
    {
        // Only object mode has a _painterSource; in text mode this handler does nothing.
        if (!IsFormatPainterActive || Document is null || _painterSource is not { } source)
        {
            return;
        }
        // The source is left out, so keeping it selected alongside new targets does not repaint it
        // with its own format.
        List<SlideObject> targets = [.. Document.Selection.Items.Where(o => !ReferenceEquals(o, source))];
        if (targets.Count == 0)
        {
            return;
        }
        IModelCommand? command = FormatPainting.Apply(source, targets,
            Document.EditBreakpoint, Document.StateFor);
        if (command is not null)
        {
            Document.Execute(command);
            Document.Undo.SealMerge();
        }
        StatusText = $"Applied the format of {source.Name}";
        // A one-shot painter turns off after its first application; _copiedFormat stays for later
        // pastes.
        if (!IsFormatPainterSticky)
        {
            IsFormatPainterActive = false;
            _painterSource = null;
        }
    }

    // ----- Guides -----

    [RelayCommand]
    private void AddGuide(string? orientation)
    {
        DocumentViewModel? document = Document;
        if (document is null)
        {
            return;
        }
        // Any value other than "Horizontal" (case-insensitive), null included, produces a vertical
        // guide.
        bool vertical = !string.Equals(orientation, "Horizontal", StringComparison.OrdinalIgnoreCase);
        Project project = document.Project;
        // Centred, and never on top of a guide already there.
        double position = (vertical ? project.SlideWidth : project.SlideHeight) / 2;
        // Starting from the centre, the position steps by GlyphHeight until it is free; for
        // example, on a 1280-wide slide a vertical guide tries 640, then 640 + GlyphHeight, and so
        // on. The check relies on SlideGuide equality, and a null guide list stops the loop at
        // once.
        while (project.Guides?.Contains(new SlideGuide(vertical, position)) == true)
        {
            position += GlyphHeight;
        }
        // A null command adds nothing, leaves ShowGuides as it was and sets no status.
        IModelCommand? command = GuideCommands.Add(project, vertical, position);
        if (command is null)
        {
            return;
        }
        // Guides are switched on so the new guide is visible right away.
        ShowGuides = true;
        document.Execute(command);
        document.Undo.SealMerge();
        StatusText = $"Added a {(vertical ? "vertical" : "horizontal")} guide at {position:0.#} px"
                     + ": drag it to move it, off the slide to delete it";
    }

    [RelayCommand]
    private void ClearGuides()
    {
        // When Clear returns no command, nothing runs and the status is left alone.
        if (Document is not { } document || GuideCommands.Clear(document.Project) is not { } command)
        {
            return;
        }
        document.Execute(command);
        document.Undo.SealMerge();
        StatusText = "Guides cleared";
    }

    // Registered by the main window; null when no canvas is attached.
    public IHotspotCanvas? HotspotCanvas
    {
        get => _hotspotCanvas;
        set
        {
            // Assigning the same canvas again is a no-op, so its handler is never subscribed
            // twice.
            if (_hotspotCanvas == value)
            {
                return;
            }
            // The old canvas is unsubscribed before it is replaced, so it stops reaching this view
            // model.
            if (_hotspotCanvas is not null)
            {
                _hotspotCanvas.FreeformHotspotDrawn -= OnFreeformHotspotDrawn;
            }
            _hotspotCanvas = value;
            if (value is not null)
            {
                value.FreeformHotspotDrawn += OnFreeformHotspotDrawn;
            }
        }
    }

    // ----- Version history -----

    // The jobs that run version work; the media jobs unless set otherwise.
    public IBackgroundJobs HistoryJobs
    {
        // Reading falls back to Media.Jobs and caches it; assigning null makes the next read fall
        // back again.
        get => _historyJobs ??= Media.Jobs;
        set => _historyJobs = value;
    }

    // One recorder per project file, each over its own history folder; the
    // settings are read per record so a Settings change takes effect at once.
    public VersionRecorder RecorderFor(string projectPath)
    {
        // Keying on the full path maps different spellings of the same file to one recorder.
        string key = Path.GetFullPath(projectPath);
        if (!_recorders.TryGetValue(key, out VersionRecorder? recorder))
        {
            // The settings delegate is evaluated on each record rather than captured once.
            _recorders[key] = recorder = new VersionRecorder(
                new FileVersionStore(FileVersionStore.HistoryFolderFor(key)),
                () => _settings.Current.VersionHistory);
        }
        return recorder;
    }

    private void HookVersioning(ProjectDocument doc)
    {
        doc.Saved += OnDocumentSaved;
    }

    // A project save also records an automatic version; a failure never
    // blocks the save.
    private async void OnDocumentSaved(object? sender, DocumentSavedEventArgs e)
    {
        // Only saves raised by a ProjectDocument are recorded.
        if (sender is not ProjectDocument doc)
        {
            return;
        }
        try
        {
            VersionRecorder recorder = RecorderFor(e.Path);
            // The snapshot in the event args is recorded, not the live project, so edits made
            // while the job runs are not included.
            await HistoryJobs.RunAsync("Saving version", ctx
              => recorder.RecordAutomaticAsync(e.Snapshot, doc.Assets, ctx.Token));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
        {
            // Only IO, access and cancellation failures are caught here and logged as warnings;
            // the save itself has already happened.
            _log.LogWarning(ex, "Could not record a version of {Path}", e.Path);
        }
    }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task SaveVersionAsync()
    {
        if (Document is null)
        {
            return;
        }
        // An unsaved project is saved first, because versions need a file path; a cancelled or
        // failed save ends the command.
        if (Document.Document.FilePath is null)
        {
            if (!await SaveDocumentAsync(true))
            {
                return;
            }
        }
        ProjectDocument doc = Document.Document;
        // A null result means the prompt was cancelled; an empty note is still a valid version.
        string? note = _dialogs.Prompt("Describe this version (optional):", "", "Save Version");
        if (note is null)
        {
            return;
        }
        // FilePath is set at this point, either already or by the save above.
        VersionRecorder recorder = RecorderFor(doc.FilePath!);
        // Capturing before the job starts freezes the project as it is now.
        VersionSnapshot snapshot = VersionSnapshot.Capture(doc.Project);
        await HistoryJobs.RunAsync("Saving version", ctx
          => recorder.RecordManualAsync(snapshot, doc.Assets, note, ctx.Token));
        StatusText = "Version saved";
    }

    // Opens the version history view.
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void ShowVersionHistory() => ViewRequested?.Invoke(this, "History");

    // Builds the history viewmodel over the current project's store.
    public VersionHistoryViewModel? CreateVersionHistory()
    {
        var doc = Document?.Document;
        if (doc is null)
        {
            return null;
        }
        if (doc.FilePath is null)
        {
            _dialogs.ShowMessage("Save the project first. Versions are stored next to the project file.", "Version History");
            return null;
        }
        // The delegate captures the current document each time it is called and returns null once
        // no document is open.
        return new VersionHistoryViewModel(RecorderFor(doc.FilePath), _settings.Current.VersionHistory, () =>
        {
            var current = Document?.Document;
            return current is null ? null : (VersionSnapshot.Capture(current.Project), current.Assets, current.Project);
        }, _dialogs, HistoryJobs, RestoreVersionAsync);
    }

    // Restores a version, passing a snapshot of the current state as a backup.
    public async Task RestoreVersionAsync(VersionInfo version)
    {
        var doc = Document?.Document;
        if (doc is null || doc.FilePath is null)
        {
            return;
        }
        var recorder = RecorderFor(doc.FilePath);
        // A snapshot of the current state is taken before the restore and labelled with the
        // version's local time in the short "g" format.
        var backup = VersionSnapshot.Capture(doc.Project);
        var label = $"Before restoring {version.CreatedUtc.ToLocalTime():g}";
        // Restoring runs under the busy indicator, with the token passed to RestoreAsync.
        await Busy.RunAsync($"Restoring the version from {version.CreatedUtc.ToLocalTime():g}…",
            async (_, ct) => await recorder.RestoreAsync(version.Id, doc, backup, label, ct),
            null);
        // The restore changes the open document, not the file on disk, so the message asks for a
        // save.
        StatusText = $"Restored the version from {version.CreatedUtc.ToLocalTime():g} - save to keep it";
    }

    // Inserts a hotspot, rectangular unless the parameter asks for an oval.
    [RelayCommand]
    private void InsertHotspot(string? shape)
    {
        Slide? slide = Document?.CurrentSlide;
        if (slide is null)
        {
            return;
        }
        var box = ObjectKinds.Create<HotspotObject>(ObjectKinds.NextName("Hotspot", slide.AllObjects()));
        // Anything other than "oval" (case-insensitive), null included, keeps the default shape.
        if (string.Equals(shape, "oval", StringComparison.OrdinalIgnoreCase))
        {
            box.Shape = ShapeKind.Ellipse;
        }
        Insert(slide, box);
    }

    // ----- Click boxes -----

    // Inserts one click box with the given options; the toolbar command wraps it.
    public ClickBox? InsertClickBoxWith(ClickBoxOptions? options = null)
    {
        DocumentViewModel? document = Document;
        if (document is null || document.CurrentSlide is null)
        {
            return null;
        }
        Slide slide = document.CurrentSlide;
        // The active layer is used only when it belongs to the current slide; otherwise the base
        // layer is used.
        Layer layer = document.ActiveLayer is { } active
                      && slide.AllLayers().Contains(active)
            ? active
            : slide.BaseLayer;
        ClickBox created = ClickBoxBuilder.Create(document.Project, slide, layer, options);
        // The builder's command and the box insert share one transaction, so one undo removes the
        // box and everything the builder added with it.
        using (document.Undo.BeginTransaction("Insert " + created.Box.Name))
        {
            document.Execute(created.Command);
            Insert(slide, created.Box);
        }
        StatusText = $"Inserted {created.Box.Name}: success and failure captions, {created.Tries.Name} counts missed clicks (edit them in Triggers and Layers)";
        return created;
    }

    // Asks for click box options; null from the picker cancels.
    public Func<ClickBoxOptions, Project, bool, ClickBoxOptions?>? PickClickBoxOptions { get; set; }

    // Inserts a click box, asking for its options first when a picker is set.
    [RelayCommand]
    private void InsertClickBox()
    {
        DocumentViewModel? document = Document;
        if (document is null || document.CurrentSlide is null)
        {
            return;
        }
        ClickBoxOptions? options = null;
        // The picker gets fresh options and false; a null result cancels. With no picker set, null
        // options go to the builder unchanged.
        if (PickClickBoxOptions is { } pick && (options = pick(new ClickBoxOptions(), document.Project, false)) is null)
        {
            return;
        }
        InsertClickBoxWith(options);
    }

    // The selected click box on the current slide, or null.
    public HotspotObject? SelectedClickBox
    {
        get
        {
            DocumentViewModel? document = Document;
            Slide? slide = document?.CurrentSlide;
            // The primary selection counts only if it is a hotspot that ClickBoxBuilder recognises
            // as a click box on the current slide.
            return document?.Selection.Primary is HotspotObject box
                && slide is not null && ClickBoxBuilder.IsClickBox(slide, box)
                ? box : null;
        }
    }

    // Asks for new options, pre-filled from the selected box, and applies them.
    [RelayCommand]
    private void EditClickBox()
    {
        DocumentViewModel? document = Document;
        Slide? slide = document?.CurrentSlide;
        HotspotObject? box = SelectedClickBox;
        if (document is null || slide is null || box is null)
        {
            return;
        }
        // Options that cannot be read, a missing picker, or a cancelled picker all end the edit
        // without change; true tells the picker it is editing.
        ClickBoxOptions? current = ClickBoxBuilder.ReadOptions(slide, box);
        if (current is null || PickClickBoxOptions?.Invoke(current, document.Project, true) is not { } options)
        {
            return;
        }
        EditClickBoxWith(box, options);
    }

    // The path behind the Edit command; false when nothing changes.
    public bool EditClickBoxWith(HotspotObject box, ClickBoxOptions options)
    {
        DocumentViewModel? document = Document;
        Slide? slide = document?.CurrentSlide;
        // Update returns null when there is nothing to apply, and the method then reports false.
        IModelCommand? command = document is not null && slide is not null
            ? ClickBoxBuilder.Update(slide, box, options)
            : null;
        if (command is null || document is null)
        {
            return false;
        }
        document.Execute(command);
        StatusText = $"Updated {box.Name}";
        return true;
    }
}
