/*
 * Backs the 3D model panel and related commands by reading the primary selected Model3DObject and
 * sending edits through RunModels or EditModelEffects. Those helpers execute one command on the
 * document, call SealMerge on its undo history and re-raise the panel's properties. RaiseModel3D
 * subscribes to the current document's undo changes and notifies every panel binding. While it
 * does so, the _raisingModel3D flag makes setters that bindings write back during notification
 * return without issuing commands. Scene info comes from Model3DVisuals.PeekScene; a scene that is
 * not loaded yet starts a background load that raises the panel again when it finishes. Gallery
 * thumbnails are keyed by asset and lighting so that stale renders can be dropped.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using NortaRo.App.Services;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;
using NortaRo.Core.Templates;
using NortaRo.Wpf.Rendering;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>The clips the selected model offers (None, then each animation the file
    /// defines with its length). Rebuilt only when the selected model changes.</summary>
    public IReadOnlyList<Model3DChoice> Model3DClips
    {
        // Caches the list by the primary model's asset id, so the clip list is rebuilt only when
        // that id differs from the cached key.
        get
        {
            var doc = Document;
            string? key = (doc?.Selection.Primary as Model3DObject)?.AssetId;
            if (key == _model3dClipsKey)
            {
                return _model3dClips!;
            }

            // The "None" entry always comes first and carries a null clip name.
            var list = new List<Model3DChoice> { new("None", null) };
            ModelInfo? info = SelectedSceneInfo();
            if (info != null)
            {
                // Each label shows the duration with at most one decimal while the value stays the
                // bare name, e.g. a clip "Walk" of 4.0 s becomes "Walk (4 s)" with value "Walk".
                list.AddRange(info.Clips.Select(c =>
                    new Model3DChoice($"{c.Name} ({c.Duration:0.#} s)", c.Name)));
            }

            // The key is cached only once scene info exists, so a list built while the scene is
            // still loading (just "None") is rebuilt on the next read after loading finishes.
            _model3dClipsKey = info != null ? key : null;
            return _model3dClips = list;
        }
    }

    public bool Model3DHasClips
    {
        // True only when the loaded scene reports at least one clip; false while the scene is
        // loading.
        get { ModelInfo? info = SelectedSceneInfo(); return info != null && info.Clips != null && info.Clips.Count > 0; }
    }

    public string Model3DClip
    {
        // The getter reads only the primary model, but the setter below writes every selected
        // model.
        get { return (Document?.Selection.Primary as Model3DObject)?.AnimationClip ?? string.Empty; }
        set
        {
            // Ordinal comparison skips the command when a binding writes back the value it already
            // shows.
            if (!string.Equals(value, Model3DClip, StringComparison.Ordinal))
            {
                RunModels(m => Model3DCommands.Set(m, nameof(Model3DObject.AnimationClip), value, "3D Model Scene"));
            }
        }
    }

    public ModelClipPlayback Model3DClipPlayback
    {
        // With no model selected, the panel shows Loop; the lighting and learner getters below
        // likewise fall back to Studio and false.
        get { return (Document?.Selection.Primary as Model3DObject)?.ClipPlayback ?? ModelClipPlayback.Loop; }
        set
        {
            if (value != Model3DClipPlayback)
            {
                RunModels(m => Model3DCommands.Set(m, nameof(Model3DObject.ClipPlayback), value, "3D Model Scene Playback"));
            }
        }
    }

    public ModelLighting Model3DLighting
    {
        get { return (Document?.Selection.Primary as Model3DObject)?.Lighting ?? ModelLighting.Studio; }
        set
        {
            if (value != Model3DLighting)
            {
                RunModels(m => Model3DCommands.Set(m, nameof(Model3DObject.Lighting), value, "3D Model Lighting"));
            }
        }
    }

    public bool Model3DLearnerRotate
    {
        get { return (Document?.Selection.Primary as Model3DObject)?.LearnerRotate ?? false; }
        set
        {
            if (value != Model3DLearnerRotate)
            {
                RunModels(m => Model3DCommands.Set(m, nameof(Model3DObject.LearnerRotate), value, "3D Model Learner Rotation"));
            }
        }
    }

    public bool Model3DLearnerPanZoom
    {
        get { return (Document?.Selection.Primary as Model3DObject)?.LearnerPanZoom ?? false; }
        set
        {
            if (value != Model3DLearnerPanZoom)
            {
                RunModels(m => Model3DCommands.Set(m, nameof(Model3DObject.LearnerPanZoom), value, "3D Model Learner Pan & Zoom"));
            }
        }
    }

    public string Model3DInfo
    {
        // SelectedSceneInfo returns null while loading, so Describe is called with null until the
        // scene arrives.
        get { return Model3DService.Describe(SelectedSceneInfo()); }
    }

    /// <summary>Applies a model edit to every selected model as one undoable step, then
    /// refreshes the 3D panel.</summary>
    private void RunModels(Func<IReadOnlyList<Model3DObject>, IModelCommand?> build)
    {
        // Returns without effect during RaiseModel3D's notifications, with no open document, or
        // when no model is selected.
        var models = SelectedModels();
        if (_raisingModel3D || Document == null || models.Count == 0)
        {
            return;
        }

        // The build delegate receives all selected models and returns one command, so a
        // multi-selection edit is a single undoable step.
        Document.Execute(build(models)!);
        Document.Undo.SealMerge();
        // Raises the whole panel again so the other fields and the gallery reflect the edit.
        RaiseModel3D();
    }

    /// <summary>The loaded scene behind the selected model, if it is loaded already; null
    /// while it is still loading (the info fields refresh when it arrives).</summary>
    private ModelInfo? SelectedSceneInfo()
    {
        var doc = Document;
        var model = doc?.Selection.Primary as Model3DObject;
        // Returns null when there is no document, the primary selection is not a 3D model, or the
        // model has no asset id.
        if (doc == null || model?.AssetId == null)
        {
            return null;
        }

        Asset? asset = doc.Project.FindAsset(model.AssetId);
        if (asset == null)
        {
            return null;
        }

        string path = doc.AssetPath(asset);
        // PeekScene answers synchronously from loaded scenes only; it does not start a load.
        if (Model3DVisuals.PeekScene(path) is { } scene)
        {
            return scene.Info;
        }

        // Starts the load without awaiting it; the getter returns null now and the panel is raised
        // again once the scene exists.
        _ = RaiseModel3DWhenReady(path);
        return null;
    }

    private async Task RaiseModel3DWhenReady(string path)
    {
        // Raises again only when a scene arrived and a 3D model is still selected, so a load that
        // finishes after the selection moved changes nothing.
        if (await Model3DVisuals.LoadSceneAsync(path) is not null && IsModel3DSelection)
        {
            RaiseModel3D();
        }
    }

    /// <summary>
    /// Drops the undo subscription when the watched document is no longer the given one; passing
    /// the same document keeps it.
    /// </summary>
    private void ReleaseModel3DWatch(DocumentViewModel? current)
    {
        if (_model3dWatchedDoc != null && _model3dWatchedDoc != current)
        {
            _model3dWatchedDoc.Undo.Changed -= OnModel3DUndoChanged;
            _model3dWatchedDoc = null;
        }
    }

    /// <summary>Notifies the 3D panel's bindings after the selected card's 3D object
    /// changed (a new selection, an edit, or an undo/redo).</summary>
    private void RaiseModel3D()
    {
        // Moves the undo subscription to the current document whenever it differs from the watched
        // one, so undo and redo on the shown document refresh the panel.
        if (!ReferenceEquals(_model3dWatchedDoc, Document))
        {
            if (_model3dWatchedDoc != null)
            {
                _model3dWatchedDoc.Undo.Changed -= OnModel3DUndoChanged;
            }

            _model3dWatchedDoc = Document;
            if (Document != null)
            {
                Document.Undo.Changed += OnModel3DUndoChanged;
            }
        }

        // Re-entrancy guard: a notification that leads back here, e.g. through a binding, returns
        // after the subscription check.
        if (_raisingModel3D)
        {
            return;
        }

        // While true, RunModels, AddModel3DEffect and EditModelEffects ignore setter calls made by
        // bindings reacting to these notifications.
        _raisingModel3D = true;
        try
        {
            foreach (string p in new[]
            {
                nameof(IsModel3DSelection), nameof(Model3DLighting), nameof(Model3DClips),
                nameof(Model3DHasClips), nameof(Model3DClip), nameof(Model3DClipPlayback),
                nameof(Model3DLearnerRotate), nameof(Model3DLearnerPanZoom), nameof(Model3DInfo),
                nameof(IsModel3DPanZoom)
            })
            {
                OnPropertyChanged(p);
            }

            // The effect options are raised inside the guard; that method saves and restores the
            // flag, so it stays true here.
            RaiseModel3DEffectOptions();
        }
        finally
        {
            _raisingModel3D = false;
        }

        // This runs after the flag is cleared so that setting IsModel3DPanZoom is not blocked by
        // the guard.
        if (!IsModel3DSelection && IsModel3DPanZoom)
        {
            // Leaving the 3D selection backs the Pan & Zoom mode out.
            IsModel3DPanZoom = false;
        }

        OnModel3DHotspotState(this, EventArgs.Empty);
        RefreshModel3DGallery();
    }

    private void OnModel3DUndoChanged(object? sender, UndoChangedEventArgs e)
    {
        // Undo changes that do not leave a 3D model selected are ignored.
        if (IsModel3DSelection)
        {
            RaiseModel3D();
        }
    }

    /// <summary>Keeps the gallery's thumbnails current: the named angles for the selected
    /// model's lighting (rendered on a background task, then cached).</summary>
    private void RefreshModel3DGallery()
    {
        // Gallery items are created once, on first use, and share one apply command that runs the
        // preset on every selected model.
        if (Model3DViewItems.Count == 0)
        {
            var apply = new RelayCommand<Model3DViewItem>(i =>
            {
                if (i != null)
                {
                    RunModels(m => Model3DCommands.ApplyPreset(m, i.Preset));
                }
            });
            foreach (var v in ModelViewPresets.All)
            {
                Model3DViewItems.Add(new Model3DViewItem(v, apply));
            }
        }

        Model3DObject? source = (Document?.Selection.Primary as Model3DObject);
        // With no model selected, current stays null and no item is marked current.
        var current = source == null ? null
            : ModelViewMath.NearestPreset(source.GetView(), 1.0);
        // Marks the single item whose preset key matches the nearest preset to the model's view.
        foreach (var item in Model3DViewItems)
        {
            item.IsCurrent = current != null && item.Preset.Key == current.Key;
        }

        string? asset = source?.AssetId;
        Asset? file = asset == null ? null : Document?.Project.FindAsset(asset);
        // Without a model or its asset, thumbnails are cleared only if a gallery was filled
        // before, and the key is reset so the next model renders anew.
        if (file == null)
        {
            if (_model3dGalleryAsset != null)
            {
                foreach (var item in Model3DViewItems)
                {
                    item.Thumbnail = null;
                }
            }

            _model3dGalleryAsset = null;
            return;
        }

        // The key joins asset id and lighting, e.g. "a1|Studio", so a lighting change re-renders
        // the thumbnails while an unchanged pair returns early.
        string key = asset + "|" + source!.Lighting;
        if (key == _model3dGalleryAsset)
        {
            return;
        }

        // Set before rendering starts; FillModel3DGallery compares against it to drop results for
        // a selection that has moved on.
        _model3dGalleryAsset = key;
        string path = Document!.AssetPath(file);
        ModelLighting lighting = source!.Lighting;
        // Not awaited, so the panel refresh does not wait for the thumbnails.
        _ = FillModel3DGallery(key, path, lighting);
    }

    /// <summary>Renders the named angles of the selected model and gives each gallery item
    /// its thumbnail (small models render on the dispatcher, so the thumbnails appear at
    /// once; heavy models go through the background renders).</summary>
    private async Task FillModel3DGallery(string key, string path, ModelLighting lighting)
    {
        // Uses a loaded scene when there is one, otherwise waits for the load.
        NortaRo.Wpf.Rendering.Model3DScene? scene = Model3DVisuals.PeekScene(path)
                   ?? await Model3DVisuals.LoadSceneAsync(path);
        if (scene == null)
        {
            return;
        }

        // Models with at most 60,000 triangles are snapshotted on the UI dispatcher at Background
        // priority, one queued callback per gallery item.
        if (scene.Info.Triangles <= 60_000)
        {
            foreach (var item in Model3DViewItems)
            {
                var it = item;
                Application.Current?.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        // Drop it if the selection moved on while the snapshot was queued.
                        if (_model3dGalleryAsset == key)
                        {
                            // Every thumbnail is 56 by 56 and is built from the preset's X, Y and
                            // Z, with the key, scene and lighting passed along to the cached
                            // renderer.
                            it.Thumbnail = Model3DVisuals.CachedSnapshot(
                                key, scene,
                                new ModelView(it.Preset.X, it.Preset.Y, it.Preset.Z, 1, 0, 0),
                                lighting, 56, 56);
                        }
                    }));
            }

            return;
        }

        // Larger models render one item at a time over a snapshot of the items, checking the key
        // before each render and again before assigning its result.
        foreach (var item in Model3DViewItems.ToList())
        {
            if (_model3dGalleryAsset != key)
            {
                return;
            }

            BitmapSource img = await Model3DVisuals.CachedSnapshotAsync(
                key, scene,
                new ModelView(item.Preset.X, item.Preset.Y, item.Preset.Z, 1, 0, 0),
                lighting, 56, 56);
            if (_model3dGalleryAsset == key)
            {
                item.Thumbnail = img;
            }
        }
    }

    /// <summary>The 3D animation shown for the selected model ("none" without a model).</summary>
    public string Model3DEffect
    {
        get
        {
            var model = Document?.Selection.Primary as Model3DObject;
            // Without a selected model the effect reads "none"; otherwise the service reports the
            // primary model's effect.
            return model == null ? "none" : Model3DService.CurrentEffect(model);
        }
        // Because the setter goes through AddModel3DEffect, a binding writing back during
        // RaiseModel3D is ignored by its guard.
        set { AddModel3DEffect(value); }
    }

    /// <summary>Adds the named 3D animation to every selected model.</summary>
    [RelayCommand]
    private void AddModel3DEffect(string? effect)
    {
        if (_raisingModel3D || Document == null)
        {
            return;
        }

        // With a document but no selected model, only a status hint is shown.
        if (SelectedModels().Count == 0)
        {
            StatusText = "Select a 3D model to add a 3D animation";
            return;
        }

        var cmd = Model3DService.SetEffect(SelectedModels(), effect);
        // A null command means the service had nothing to apply, so neither the document nor the
        // status changes.
        if (cmd == null)
        {
            return;
        }

        Document.Execute(cmd);
        Document.Undo.SealMerge();
        // The animation list is refreshed because the effect is added to the models' animations.
        RefreshAnimationList();
        StatusText = cmd.Description;
        RaiseModel3DEffectOptions();
    }

    public bool Model3DHasEffects
    {
        // True when any selected model, not only the primary one, has model effects.
        get { return SelectedModels().Any(Model3DService.HasModelEffects); }
    }

    /// <summary>The first selected model's 3D-effect options (direction, intensity and
    /// shake axis); the direction getter shows Up where none is set.</summary>
    private (NortaRo.Core.Model.AnimationDirection Direction, double Intensity,
             NortaRo.Core.Model.ModelAxis Axis) FirstEffectOptions()
    {
        // All option getters read this through the service, which takes its values from the first
        // selected model.
        return Model3DService.FirstEffectOptions(SelectedModels());
    }

    public AnimationDirection Model3DEffectDirection
    {
        get
        {
            var d = FirstEffectOptions().Direction;
            // A None direction is reported as FromBottom.
            return d == AnimationDirection.None ? AnimationDirection.FromBottom : d;
        }
        set
        {
            // Each option setter passes one transform for AnimationSpec and one for EmphasisSpec
            // along with an undo description, and the service builds a single command from them.
            EditModelEffects(
                a => a with { Direction = value },
                e => e with { Direction = value },
                "3D Effect Direction");
        }
    }

    public double Model3DEffectIntensity
    {
        get { return FirstEffectOptions().Intensity; }
        set
        {
            EditModelEffects(
                a => a with { Intensity = value },
                e => e with { Intensity = value },
                "3D Effect Intensity");
        }
    }

    /// <summary>The shaking model's local axis.</summary>
    public ModelAxis Model3DEffectAxis
    {
        get { return FirstEffectOptions().Axis; }
        set
        {
            EditModelEffects(
                a => a with { Axis = value },
                e => e with { Axis = value },
                "3D Effect Axis");
        }
    }

    /// <summary>The shared editing pipeline of the 3D effect options.</summary>
    private void EditModelEffects(Func<AnimationSpec, AnimationSpec> anim,
        Func<EmphasisSpec, EmphasisSpec> emph, string description)
    {
        if (_raisingModel3D || Document == null)
        {
            return;
        }

        var cmd = Model3DService.EditEffects(SelectedModels(), anim, emph, description);
        // A null command means the selection has no 3D effect to edit, so the user is told to add
        // one.
        if (cmd == null)
        {
            StatusText = "Add a 3D animation first (Arrive, Turntable, Swing, Jump & Turn or Leave)";
            return;
        }

        Document.Execute(cmd);
        Document.Undo.SealMerge();
        RaiseModel3DEffectOptions();
    }

    private void RaiseModel3DEffectOptions()
    {
        // Saving the flag, rather than resetting it to false, keeps it true when this is called
        // from inside RaiseModel3D's guarded block.
        bool saved = _raisingModel3D;
        _raisingModel3D = true;
        try
        {
            foreach (string p in new[] { nameof(Model3DEffect), nameof(Model3DHasEffects),
                                         nameof(Model3DEffectDirection), nameof(Model3DEffectIntensity),
                                         nameof(Model3DEffectAxis) })
            {
                OnPropertyChanged(p);
            }
        }
        finally
        {
            _raisingModel3D = saved;
        }
    }

    /// <summary>
    /// Insert a real 3D model (.glb / .gltf / .obj / .stl / .ply / .3mf) as a card 3D
    /// object.
    /// </summary>
    [RelayCommand]
    private async Task InsertModel3D(string? source)
    {
        // The slide and document are captured before any await so they can be checked again once
        // the file has loaded.
        Slide? slide = Document?.CurrentSlide;
        if (slide == null)
        {
            return;
        }

        DocumentViewModel doc = Document!;
        Model3DService.LoadedModel? loaded = await LoadModel3DAsync(
                                             source);
        // Gives up when loading failed or was cancelled, or when another document became current
        // during the load.
        if (loaded == null || doc != Document)
        {
            return;
        }

        // The imported model is stored into the document's asset store before the undo
        // transaction; only adding it to the project is undoable.
        Asset asset = ModelImporter.StoreGlb(doc.Document.Assets, loaded.Result, loaded.Name);
        // Loads the scene first so the new card can render its model when it appears.
        await PrepareModel3DAsync(doc, asset);
        // The slide may have been deleted while awaiting, so insertion stops if it is no longer
        // among the project's slides or bank slides.
        if (doc != Document || !doc.Project.AllSlidesAndBankSlides().Contains(slide))
        {
            return;
        }

        var model = Model3DService.CreateObject(slide, asset, loaded.Name);
        // The asset registration and the object insert form one transaction, so a single undo
        // removes both.
        using (doc.Undo.BeginTransaction("Insert " + model.Name))
        {
            doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
            Insert(slide, model);
        }

        doc.Selection.Select(model);
        if (loaded.Result.Warnings.Count > 0)
        {
            StatusText = string.Join(" ", loaded.Result.Warnings);
        }

        // Raises the panel for the newly selected model.
        RaiseModel3D();
    }

    /// <summary>Loads the model's 3D scene while a status note is shown, then restores the
    /// earlier status text unless something else replaced the note meanwhile.</summary>
    private async Task PrepareModel3DAsync(DocumentViewModel doc, Asset asset)
    {
        // Restores the earlier status only while the note is still shown, so a message set during
        // the load is kept.
        string previous = StatusText;
        StatusText = "Preparing the 3D model…";
        await Model3DVisuals.LoadSceneAsync(doc.AssetPath(asset));
        if (StatusText == "Preparing the 3D model…")
        {
            StatusText = previous;
        }
    }

    /// <summary>Replaces the selected 3D model's file.</summary>
    [RelayCommand]
    private async Task ChangeModel3D(string? source)
    {
        var doc = Document;
        // Only the primary selected model gets the new file.
        if (doc?.Selection.Primary is not Model3DObject model)
        {
            return;
        }

        Model3DService.LoadedModel? loaded = await LoadModel3DAsync(source);
        // Stops when the load failed or was cancelled, or the document changed while loading.
        if (loaded is not { } got || doc != Document)
        {
            return;
        }

        Asset asset = ModelImporter.StoreGlb(doc.Document.Assets, got.Result, got.Name);
        await PrepareModel3DAsync(doc, asset);
        if (doc != Document)
        {
            return;
        }

        // The new file's clip list is passed with the change so the command can take the file's
        // clips into account.
        doc.Execute(Model3DCommands.ChangeModel(doc.Project, model, asset, got.Result.Info.Clips));
        if (loaded.Result.Warnings.Count > 0)
        {
            StatusText = string.Join(" ", loaded.Result.Warnings);
        }

        RaiseModel3D();
    }

    /// <summary>Rotation (back to the front view) or size (the common 360 pt width) back
    /// to the normal values — every selected model.</summary>
    [RelayCommand]
    private void ResetModel3D(string? what)
    {
        // Only "size" passes true; any other value, null included, passes false.
        RunModels(m => Model3DCommands.Reset(m, what == "size"));
    }

    /// <summary>Fits the model's frame to its shown shape, or with "frame" frames the
    /// model's shape — every selected model.</summary>
    [RelayCommand]
    private void FitModel3DToFrame(string? what)
    {
        if (Document == null)
        {
            return;
        }

        // The document is captured so the local SceneOf below keeps using it.
        var doc = Document;
        // The model's own points, read from its file; null when the file can't be read.
        Model3DScene? SceneOf(Model3DObject m) => doc.Project.FindAsset(m.AssetId) is { } asset
            ? Model3DVisuals.PeekScene(doc.AssetPath(asset)) : null;
        // Any value other than "frame", null included, fits the frame to the model; "frame" fits
        // the model into its frame instead.
        if (what != "frame")
        {
            // A model whose scene is not loaded or has no points maps to null.
            RunModels(ms => Model3DCommands.FitFrame(ms, m => SceneOf(m) is { Points: { } points } scene
                ? ModelViewMath.FitFrameToModel(m.GetView(), points, scene.Info.Bounds, m.X, m.Y, m.Width, m.Height)
                : null));
        }
        else
        {
            // The aspect is width over height, with the height floored at 1, e.g. 360 by 240 gives
            // 1.5; a model without a loaded scene keeps its current view.
            RunModels(ms => Model3DCommands.SetView(ms, m => SceneOf(m) is { Points: { } points } scene
                ? ModelViewMath.FitToFrame(m.GetView(), points, scene.Info.Bounds, m.Width / Math.Max(1, m.Height))
                : m.GetView(), "Fit 3D Model to Frame"));
        }
    }

    /// <summary>One named angle from the gallery — every selected model.</summary>
    [RelayCommand]
    private void ApplyModel3DView(string? key)
    {
        // An unknown or null key finds no preset and nothing happens.
        ModelViewPreset? preset = ModelViewPresets.Find(key);
        if (preset != null)
        {
            RunModels(m => Model3DCommands.ApplyPreset(m, preset));
        }
    }

    /// <summary>The context menu's Edit Alt Text on the selected 3D model.</summary>
    [RelayCommand]
    private void EditModel3DAltText()
    {
        var doc = Document;
        if (doc?.Selection.Primary is not Model3DObject model)
        {
            return;
        }

        string? text = _dialogs.Prompt(
            "Describe the model for people who cannot see it (read by screen readers; shown when 3D is not available).",
            model.Accessibility.AltText ?? string.Empty, "Alt Text");
        // Null means the prompt was cancelled; an empty answer is still stored, after trimming.
        if (text == null)
        {
            return;
        }

        doc.Execute(SetPropertyCommand.Create(model.Accessibility, nameof(AccessibilityInfo.AltText),
            text.Trim(), "Alt Text"));
        doc.Undo.SealMerge();
    }

    /// <summary>Resolves the source (null/empty asks for a file), reads the model and
    /// reports a file that cannot be read.</summary>
    private async Task<Model3DService.LoadedModel?> LoadModel3DAsync(string? source)
    {
        // The open-file dialog is passed as a callback, so it is shown only when the source needs
        // it; its filter also offers FBX.
        var resolved = Model3DService.Resolve(source, () => _dialogs.ShowOpenFile(
            "3D models|*.glb;*.gltf;*.obj;*.stl;*.ply;*.3mf;*.fbx|"
            + "glTF (*.glb, *.gltf)|*.glb;*.gltf|Wavefront OBJ (*.obj)|*.obj|STL (*.stl)|*.stl|"
            + "PLY (*.ply)|*.ply|3MF (*.3mf)|*.3mf|FBX (*.fbx)|*.fbx|All files|*.*",
            "Insert 3D Model"));
        // Null here means no source was chosen or resolved, and nothing is reported.
        if (resolved == null)
        {
            return null;
        }

        StatusText = "Reading " + resolved.Name + "...";
        (Model3DService.LoadedModel? loaded, string error) = await Model3DService.LoadAsync(resolved);
        // On failure the status is cleared and the error text is shown in a dialog.
        if (loaded == null)
        {
            StatusText = string.Empty;
            _dialogs.ShowError(error);
            return null;
        }

        // Reports the triangle count with group separators, e.g. "chair.glb: 12,345 triangles".
        StatusText = $"{loaded.Name}: {loaded.Result.Info.Triangles:N0} triangles";
        return loaded;
    }

    /// <summary>Inserts a mouse pointer over the selected object (or on empty stage): it
    /// walks over and clicks it, and its motion path's end is draggable to re-target the
    /// click.</summary>
    [RelayCommand]
    private void InsertMousePointer(string? style)
    {
        var doc = Document;
        Slide? slide = doc?.CurrentSlide;
        if (doc == null || slide == null)
        {
            return;
        }

        // Pointers are only allowed on fixed-layout slides; other modes get a status message
        // instead.
        if (slide.Mode != SlideLayoutMode.Fixed)
        {
            StatusText = "Mouse pointers go on fixed slides (they move to a place on the slide).";
            return;
        }

        Project project = doc.Project;
        double w = project.SlideWidth;
        double h = project.SlideHeight;
        // Existing pointers are skipped when choosing the target, so inserting with a pointer
        // selected aims at the next non-pointer item.
        SlideObject? target = doc.Selection.Items.FirstOrDefault(o => !MouseCursor.IsPointer(o));
        (double x, double y) anchor = target != null
            ? (target.X + target.Width / 2, target.Y + target.Height / 2)
            : (w * 0.6, h * 0.55);

        // The pointer walks over from a little up-left of the target and clicks at it.
        (double x, double y) start = (
            Math.Clamp(anchor.x - w * 0.3, w * 0.05, w * 0.95),
            Math.Clamp(anchor.y - h * 0.3, h * 0.05, h * 0.95));
        // If clamping pulled the start within 40 (summed x and y distance) of the anchor, it moves
        // down-right instead; e.g. on 1280 by 720, anchor (50, 30) clamps to start (64, 36),
        // distance 20, so start becomes (370, 210).
        if (Math.Abs(start.x - anchor.x) + Math.Abs(start.y - anchor.y) < 40)
        {
            start = (Math.Clamp(anchor.x + w * 0.25, 0, w), Math.Clamp(anchor.y + h * 0.25, 0, h));
        }

        Asset? sound = null;
        if (style == "arrow-sound")
        {
            // The "arrow-sound" style imports a click sound as a new asset with a duration of 0.1
            // s.
            using var stream = new MemoryStream(ClickSounds.TickWav());
            sound = doc.Document.Assets.Import(stream, "click.wav");
            sound.DurationSeconds = 0.1;
        }

        // "hand" selects the hand cursor; every other style, null included, uses the arrow.
        IReadOnlyList<SlideObject> objects = MouseCursor.Create(
            new MouseCursorOptions(style == "hand" ? MouseCursorStyle.Hand : MouseCursorStyle.Arrow),
            start, anchor, w, h, sound);
        // Objects go on the active layer, or on the slide's base layer when none is active.
        Layer layer = doc.ActiveLayer ?? slide.BaseLayer;

        // The sound asset and all pointer objects are added in one transaction, so a single undo
        // removes them together.
        using (doc.Undo.BeginTransaction("Insert Mouse Pointer"))
        {
            if (sound != null)
            {
                doc.Execute(ModelCommands.AddAsset(project, sound));
            }

            foreach (SlideObject o in objects)
            {
                doc.Execute(ModelCommands.AddObject(layer, o));
            }
        }

        doc.Undo.SealMerge();
        // The first created object is selected.
        doc.Selection.Select(objects[0]);
        StatusText = target != null
            ? "Mouse pointer added: it moves to '" + target.Name + "' and clicks. Drag the end of its motion path to change where it goes."
            : "Mouse pointer added. Drag the end of its motion path to where it should click.";
    }

    /// <summary>True when the selection is a text box, or a shape that holds text, that can
    /// be saved as the default text box or shape.</summary>
    public bool CanSetAsDefault
    {
        get
        {
            SlideObject? obj = Document?.Selection.Primary;
            // Shapes qualify only when they support text; text boxes always qualify.
            return obj is TextBoxObject || (obj is ShapeObject && obj.SupportsText);
        }
    }

    public string SetAsDefaultHeader
    {
        // Any selection other than a text box, including none, gets the shape wording.
        get { return Document?.Selection.Primary is TextBoxObject ? "Set as Default Text Box" : "Set as Default Shape"; }
    }
}
