using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NortaRo.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The Layers panel: rows in Player stacking order (top → bottom), with new / duplicate
/// / delete / reorder / rename / visibility commands and a right-click menu builder.
/// </summary>
public sealed partial class LayersViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;
    private bool _syncing;

    public ObservableCollection<LayerRow> Rows { get; } = [];

    /// <summary>Layer thumbnails for the panel and the right-click menu. Created lazily — WPF
    /// contexts only; when off, rows keep their fallback glyph.</summary>
    private ThumbnailService? _thumbnails;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(DeleteCommand), nameof(DuplicateCommand),
                       nameof(MoveUpCommand), nameof(MoveDownCommand), nameof(CopyCommand))]
    private LayerRow? _selected;

    /// <summary>Player "Dim Other Layers while Editing" — dims every non-focused, editable
    /// layer's objects so the focused layer reads as active. Transient editor state
    /// (like ShowWhileEditing), lives on the panel rather than the project model.</summary>
    [ObservableProperty] private bool _dimOtherLayers = true;

    public LayersViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        doc.ModelChanged += (_, _) => Sync();
        doc.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(DocumentViewModel.CurrentSlide) or nameof(DocumentViewModel.ActiveLayer))
                Sync();
        };
        SelectedLayersChanged += (_, _) =>
        {
            doc.Properties.OnLayerMarksChanged();
            doc.SlideSettings.OnLayerMarksChanged();
        };
        Sync();
    }

    /// <summary>The layer selection changed — the notification for a marks-only change.
    /// Subscribers recompute marks idempotently.</summary>
    public event EventHandler? SelectedLayersChanged;

    /// <summary>A row's IsSelected changed through any path (checkbox, slide navigation,
    /// clear).</summary>
    internal void OnRowMarked() => SelectedLayersChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>The layer clipboard — shared across the session, so a layer can be copied out
    /// of one slide and pasted into another.</summary>
    public static LayerClipboard Clipboard => LayerClipboard.Shared;

    /// <summary>Shell notification for copy/paste — the status bar stand-in like the canvas's,
    /// since these run from the panel's right-click menu.</summary>
    public event Action<string>? StatusMessage;

    /// <summary>
    /// The effective selection (the selected rows; falls back to the selected row's layer when
    /// none are marked). Single source of truth funneling every layer command through its
    /// scalar logic. Projected base-EXCLUSIVE — the Base row shows for navigation only.
    /// </summary>
    public IReadOnlyList<Layer> SelectedLayers
    {
        get
        {
            // A HashSet is used only for membership testing. The result is rebuilt from
            // slide.Layers, so it always comes back in back→front slide order no matter which
            // order the rows were marked in.
            var layers = Rows.Where(r => r.IsSelected && !r.IsBase)
                             .Select(r => r.Layer).ToHashSet();
            var selected = Selected;
            // The fallback applies only when no row is checked. A checked set always wins over the
            // focused row.
            if (layers.Count == 0 && selected != null && !selected.IsBase)
                layers.Add(selected.Layer);
            var slide = _doc.CurrentSlide;
            // With no current slide the result is empty, even if rows are still marked.
            return slide is null ? [] : slide.Layers.Where(layers.Contains).ToList();
        }
    }

    /// <summary>
    /// A MULTI-layer Properties request (context menu on a selected row) — the panel opens
    /// the dedicated multi-layer editor instead. Never fires for the base row.
    /// </summary>
    public event Action<IReadOnlyList<Layer>>? MultiPropertiesRequested;

    /// <summary>Double-click a row or "Layer Properties…" on a single layer — the panel opens the
    /// dedicated editor.</summary>
    public event Action<Layer>? PropertiesRequested;

    partial void OnSelectedChanged(LayerRow? value)
    {
        // Syncs also assign Selected. The _syncing guard stops that echo from writing ActiveLayer
        // back into the document and re-entering Sync.
        if (!_syncing && value != null) _doc.ActiveLayer = value.Layer;
        DeleteCommand.NotifyCanExecuteChanged();
    }

    private void Sync()
    {
        // This is reset in finally, so an exception during the row sync can't leave the panel
        // ignoring user selection for good.
        _syncing = true;
        try
        {
            var slide = _doc.CurrentSlide;
            // Base row at the bottom: the base layer is the panel's doorway to Slide Properties.
            var layers = slide is null ? [] : slide.Layers.Reverse().Append(slide.BaseLayer).ToList();
            // Existing rows are reused by layer identity, so IsSelected, IsRenaming and Thumbnail
            // survive a re-sync. Only layers new to the slide get fresh rows.
            var existing = Rows.ToDictionary(r => r.Layer);
            DocumentViewModel.SyncList(Rows, layers.Select(l =>
                existing.TryGetValue(l, out var r) ? r : new LayerRow(this, l)).ToList());
            foreach (var r in Rows) r.Refresh();
            // When the active layer isn't on this slide, selection falls back to the last row,
            // which is the Base row.
            Selected = Rows.FirstOrDefault(r => r.Layer == _doc.ActiveLayer) ?? Rows.LastOrDefault();
        }
        finally { _syncing = false; }

        // This runs after the try. The clipboard may have been filled on another slide, so Paste's
        // availability is re-checked on every sync.
        PasteCommand.NotifyCanExecuteChanged();
        AttachThumbnails();
    }

    /// <summary>
    /// Lazily hosts the ThumbnailService: invalidation rides ModelChanged (every model edit),
    /// the watch is the current slide's layer rows. WPF contexts only — headless the service stays
    /// null and rows keep their fallback glyph.
    /// </summary>
    private void AttachThumbnails()
    {
        // Without a WPF Application (tests, headless), thumbnails are never created and rows keep
        // their fallback glyph.
        if (System.Windows.Application.Current is null) return;      // WPF contexts only
        if (_thumbnails == null)
        {
            _thumbnails = new ThumbnailService();
            // This subscription is added once, when the service is first created. Later syncs only
            // invalidate, so handlers don't pile up.
            _doc.ModelChanged += (_, _) => _thumbnails.Invalidate();
            _thumbnails.Attach(() => _doc.Project, _doc.AssetPath, () =>
            {
                var s = _doc.CurrentSlide;
                return s is null ? new List<(Slide, string, Action<System.Windows.Media.ImageSource?>)>()
                                 : Rows.Select(r => (s, r.Layer.Id, (Action<System.Windows.Media.ImageSource?>)
                                     (img => r.Thumbnail = img))).ToList();
            });
        }
        else _thumbnails.Invalidate();
    }

    [RelayCommand]
    private void ShowProperties(LayerRow? row)
    {
        var layers = SelectedLayers;
        // The multi-layer editor opens only when the clicked row is itself one of the marked
        // layers, or when there's no row context. Right-clicking an unmarked row, or the Base row,
        // edits just that one layer.
        if (layers.Count > 1 && (row == null || (!row.IsBase && layers.Contains(row.Layer)))) // base entry is single-only
        {
            MultiPropertiesRequested?.Invoke(layers);
            return;
        }
        if ((row ?? Selected)?.Layer is { } l) PropertiesRequested?.Invoke(l);
    }

    /// <summary>Open the active layer in the floating Layer Properties window (no row context).</summary>
    public void ShowActiveLayerProperties()
    {
        if (_doc.ActiveLayer is { } l) PropertiesRequested?.Invoke(l);
    }

    /// <summary>Right-click menu for a layer row. Base layer gets only the Slide Properties row +
    /// New + Paste — no destructive Delete, no move, no rename targeting the base.</summary>
    internal IReadOnlyList<LayerMenuEntry> BuildMenu(LayerRow row)
    {
        if (row.IsBase)
        {
            return
            [
                new LayerMenuEntry("Slide Properties...", ShowPropertiesCommand, "Icon.Settings"),
                LayerMenuEntry.Separator,
                new LayerMenuEntry("New Layer", NewCommand, "Icon.NewLayer"),
                new LayerMenuEntry("Paste Layer", PasteCommand, "Icon.Paste", "Ctrl+V"),
            ];
        }
        return
        [
            new LayerMenuEntry("Layer Properties...", ShowPropertiesCommand, "Icon.Settings"),
            new LayerMenuEntry("Rename", RenameCommand, "Icon.Rename", "F2"),
            new LayerMenuEntry("Duplicate", DuplicateCommand, "Icon.Duplicate"),
            new LayerMenuEntry("Copy", CopyCommand, "Icon.Copy", "Ctrl+C"),
            new LayerMenuEntry("Paste", PasteCommand, "Icon.Paste", "Ctrl+V"),
            new LayerMenuEntry("Delete", DeleteCommand, "Icon.Delete", "Del"),
            LayerMenuEntry.Separator,
            new LayerMenuEntry("Move Up", MoveUpCommand, "Icon.MoveUp"),
            new LayerMenuEntry("Move Down", MoveDownCommand, "Icon.MoveDown"),
            LayerMenuEntry.Separator,
            new LayerMenuEntry("New Layer", NewCommand, "Icon.NewLayer"),
        ];
    }

    [RelayCommand]
    private void New()
    {
        var slide = _doc.CurrentSlide;
        if (slide is null) return;
        var name = ObjectNames.Unique("Layer", slide.Layers.Select(l => l.Name));
        var layer = slide.CreateLayer(name);     // appended at the TOP (end of list)
        _doc.Execute(ModelCommands.AddLayer(slide, layer));
        _doc.ActiveLayer = layer;
    }

    private bool IsSlideLayer() => Selected?.Layer is { IsBase: false };

    [RelayCommand(CanExecute = nameof(IsSlideLayer))]
    private void Duplicate()
    {
        var slide = _doc.CurrentSlide;
        var selection = SelectedLayers;
        if (slide is null || selection.Count == 0) return;
        // The copies are collected inside Dup, which runs when each command is built. That makes
        // them available here after execution, to set the new selection.
        var copies = new List<Layer>();        // filled at execute, for selection parking
        IModelCommand Dup(Layer l)
        {
            var copy = ModelCloner.Clone(l);
            // Names are checked against AllLayers, which includes the base, so a copy can never
            // share a name with any layer on the slide.
            copy.Name = LayerClipboard.UniqueName(l.Name + " copy", slide.AllLayers().Select(x => x.Name));
            copies.Add(copy);
            // Each copy goes directly above its source. The index is read at execute time, so
            // earlier inserts in the same sequence are accounted for.
            return ModelCommands.AddLayer(slide, copy, slide.Layers.IndexOf(l) + 1);
        }
        if (selection.Count == 1) _doc.Execute(Dup(selection[0]));
        else _doc.ExecuteSequence($"Duplicate {selection.Count} Layers",
            selection.Select(l => (Func<IModelCommand>)(() => Dup(l))));
        if (copies.Count == 0) return;

        // The last copy becomes active. For a multi-selection that is the front-most duplicate.
        _doc.ActiveLayer = copies[^1];
        if (copies.Count > 1)                  // multi-layer: the COPIES take the panel selection
        {
            foreach (var r in Rows) r.IsSelected = copies.Contains(r.Layer);
            StatusMessage?.Invoke($"Duplicated {copies.Count} layers");
        }
    }

    [RelayCommand(CanExecute = nameof(IsSlideLayer))]
    private void Copy()
    {
        var slide = _doc.CurrentSlide;
        if (slide is null) return;
        var n = Clipboard.Copy(_doc.Project, slide, SelectedLayers);
        if (n > 0) StatusMessage?.Invoke(n == 1
            ? $"Copied layer {SelectedLayers[0].Name}" : $"Copied {n} layers");
        PasteCommand.NotifyCanExecuteChanged();
    }

    private bool CanPaste() => Clipboard.HasContent;

    [RelayCommand(CanExecute = nameof(CanPaste))]
    private void Paste()
    {
        var slide = _doc.CurrentSlide;
        if (slide is null) return;
        var reason = Clipboard.CannotPasteReason(_doc.Project, slide);
        if (reason != null) { StatusMessage?.Invoke(reason); return; }

        // A multi-layer clipboard pastes above the selected layer, all in ONE undo step.
        var index = Selected is { IsBase: false } s ? slide.Layers.IndexOf(s.Layer) + 1 : slide.Layers.Count;
        var cmd = Clipboard.Paste(_doc.Project, slide, index, out var pasted);
        if (cmd == null) return;
        _doc.Execute(cmd);
        // pasted is read only after a non-null command, which assumes a successful paste yields at
        // least one layer.
        _doc.ActiveLayer = pasted[^1];
        StatusMessage?.Invoke(pasted.Count == 1
            ? $"Pasted layer {pasted[0].Name}" : $"Pasted {pasted.Count} layers");
    }

    [RelayCommand(CanExecute = nameof(IsSlideLayer))]
    private void Delete()
    {
        var slide = _doc.CurrentSlide; var selection = SelectedLayers;
        if (slide is null || selection.Count == 0) return;
        if (selection.Count == 1)
        {
            var l = selection[0];
            // Confirmation is asked only when the layer has objects. Empty layers are deleted
            // without asking.
            if (l.AllObjects().Any() && !_doc.Dialogs.AskYesNo($"Delete layer \"{l.Name}\" and its objects?")) return;
            // The active layer is parked on the base before the delete, so it never points at a
            // layer that has just been removed.
            _doc.ActiveLayer = slide.BaseLayer;                      // doc hint + parked in the unit
            _doc.Execute(IntegrityCommands.DeleteLayer(_doc.Project, slide, l));
            return;
        }
        if (selection.Any(l => l.AllObjects().Any())
            && !_doc.Dialogs.AskYesNo($"Delete {selection.Count} layers and their objects?"))
            return;
        _doc.ActiveLayer = slide.BaseLayer;
        // Each inner command re-checks membership and emits null once the layer is gone.
        _doc.ExecuteSequence($"Delete {selection.Count} Layers",
            selection.Select(l => (Func<IModelCommand?>)(() => slide.Layers.Contains(l)
                ? IntegrityCommands.DeleteLayer(_doc.Project, slide, l) : null)));
        StatusMessage?.Invoke($"Deleted {selection.Count} layers");
    }

    [RelayCommand(CanExecute = nameof(IsSlideLayer))]
    private void MoveUp() => Move(+1);                // up = toward the end of the back→front list

    [RelayCommand(CanExecute = nameof(IsSlideLayer))]
    private void MoveDown() => Move(-1);              // down = toward index 0 (back)

    private void Move(int delta)
    {
        var slide = _doc.CurrentSlide; var selection = SelectedLayers;
        if (slide is null || selection.Count == 0) return;
        if (selection.Count == 1)
        {
            // The single-layer path simply ignores a step past either end of the list.
            var idx = slide.Layers.IndexOf(selection[0]) + delta;
            if (idx < 0 || idx >= slide.Layers.Count) return;
            _doc.Execute(new MoveItemCommand<Layer>(slide.Layers, selection[0], idx));
            return;
        }
        // Moving up walks the selection front-to-back and moving down walks it back-to-front. That
        // way each layer steps into a slot its neighbour in the selection has already left, and
        // the group keeps its internal order.
        var ordered = delta > 0 ? selection.Reverse().ToList() : selection;   // top-down/bottom-up so their relative order survives
        var target = slide.Layers.IndexOf(ordered[0]) + delta;
        // Only the lead layer of the ordered group is bounds-checked. When it can't move, nothing
        // moves, so a selection pressed against the top or bottom is never reshuffled.
        if (target < 0 || target >= slide.Layers.Count) return;                // the whole group moves as a block, else not at all
        _doc.ExecuteSequence($"Move {selection.Count} Layers",
            ordered.Select(l => (Func<IModelCommand?>)(() => new MoveItemCommand<Layer>(
                slide.Layers, l, slide.Layers.IndexOf(l) + delta))));
    }

    /// <summary>Drag-and-drop reorder: drop <paramref name="row"/> onto <paramref name="target"/>
    /// (take its slot). No-op for the base row or a drop onto itself.</summary>
    public bool MoveTo(LayerRow row, LayerRow target)
    {
        var slide = _doc.CurrentSlide;
        if (slide is null || row.Layer.IsBase || row == target) return false;
        var from = slide.Layers.IndexOf(row.Layer);
        // A drop onto the Base row sends the layer to index 0, the back of the stack.
        var to = target.Layer.IsBase ? 0 : slide.Layers.IndexOf(target.Layer);
        if (from < 0 || to < 0 || from == to) return false;
        _doc.Execute(new MoveItemCommand<Layer>(slide.Layers, row.Layer, to));
        // The row is looked up again by layer after the move, in case executing re-synced the Rows
        // collection.
        Selected = Rows.FirstOrDefault(r => r.Layer == row.Layer) ?? Selected;
        return true;
    }

    [RelayCommand]
    private void Rename(LayerRow? row)
    {
        var r = row ?? Selected; if (r is null) return;
        // Only one row can be in rename mode at a time.
        foreach (var other in Rows) other.IsRenaming = false;
        Selected = r; r.IsRenaming = true;
    }

    /// <summary>In-place rename commit (blank with IsRenaming cleared = cancel), collision-checked
    /// per slide. Straight funnel (SetPropertyCommand), no live coupling to worry about.</summary>
    public bool CommitRename(LayerRow row, string? text)
    {
        // Rename mode is cleared first, so every exit below (cancel, unchanged or collision)
        // leaves the row out of rename mode.
        row.IsRenaming = false;
        var layer = row.Layer;
        var name = text?.Trim();
        // Text is trimmed before comparing, so blank, whitespace-only or unchanged input counts as
        // a cancel and no command is run.
        if (string.IsNullOrEmpty(name) || name == layer.Name) return false;
        var slide = _doc.CurrentSlide;
        if (slide is null) return false;
        // Names are compared case-insensitively across all of the slide's layers, the base
        // included. "Intro" clashes with "intro", while the layer being renamed is excluded from
        // the check.
        if (slide.AllLayers().Any(x => x != layer
            && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
        { _doc.Dialogs.ShowError($"A layer named \"{name}\" already exists on this slide."); return false; }
        _doc.Execute(SetPropertyCommand.Create(layer, nameof(Layer.Name), name, "Rename Layer"));
        return true;
    }

    internal void ToggleVisible(LayerRow row)
    {
        // The base row toggles EditorVisible, and other layers toggle ShowWhileEditing. Each
        // toggle is its own undoable step, labelled by the state it leaves behind.
        _doc.Execute(row.IsBase
            ? SetPropertyCommand.Create(row.Layer, nameof(Layer.EditorVisible), !row.Layer.EditorVisible,
                row.Layer.EditorVisible ? "Hide Base Layer in Editor" : "Show Base Layer in Editor")
            : SetPropertyCommand.Create(row.Layer, nameof(Layer.ShowWhileEditing), !row.Layer.ShowWhileEditing,
                row.Layer.ShowWhileEditing ? "Hide Layer While Editing" : "Show Layer While Editing"));
    }
}
