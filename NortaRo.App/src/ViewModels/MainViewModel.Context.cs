using System.Linq;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// Case 20. Explorer, ribbon tabs and the canvas menu talk to the same selection
/// and the same slide set. All `TargetSlides` mutations are one undo step.
/// </summary>
public sealed partial class MainViewModel
{
    #region View

    /// A copy of each chosen slide, in order, placed after the last chosen
    /// slide in its scene. Each copy comes with its own variables.
    private void DuplicateSlides()
    {
        // Nothing happens without an open document and at least one target slide; the set is taken
        // once, so its order decides the order of the copies.
        if (Document is { } doc && TargetSlides is { Count: > 0 } sources)
        {
            if (sources.Count == 1)
            {
                // A single slide goes through ModelCommands.DuplicateSlide, which hands back the
                // new slide; wrapping it in WithFreshVariables keeps the fresh variables and the
                // insert in one command.
                var command = ModelCommands.DuplicateSlide(doc.Project, sources[0], out var copy);
                doc.Execute(WithFreshVariables(doc.Project, new[] { copy }, command));
                doc.Select(copy);
                return;
            }

            // This list is shared by every factory below and is read when each factory runs, not
            // when it is built, so each insert sees the copies made before it.
            var copies = new System.Collections.Generic.List<Slide>();
            var last = sources[^1];
            doc.ExecuteSequence($"Duplicate {sources.Count} Slides", sources.Select(s => new System.Func<IModelCommand>(() =>
            {
                // The scene is looked up from the last source slide, not from s, so every copy
                // lands in that slide's scene even when the sources come from several scenes.
                var scene = doc.Project.FindSceneOf(last);
                if (scene is null) return null;
                var copy = ModelCloner.CloneSlide(s, newIds: true);
                copy.Name = s.Name + " (copy)";
                // The first copy goes right after the last source, and each later one after the
                // previous copy; with the last source at index 5 and two sources, run in order,
                // the copies end up at 6 and 7.
                var index = scene.Slides.IndexOf(copies.Count > 0 ? copies[^1] : last) + 1;
                copies.Add(copy);
                return WithFreshVariables(doc.Project, new[] { copy }, new InsertItemCommand<Slide>(scene.Slides, copy, index, "Duplicate Slide " + s.Name));
            })));
            doc.RemarkAfterAction(copies, copies.FirstOrDefault());
            StatusText = $"Duplicated {sources.Count} slides";
        }
    }

    /// <summary>
    /// Slides created by copying an existing one must not own that slide's
    /// variables.
    /// </summary>
    internal static IModelCommand WithFreshVariables(Project project, System.Collections.Generic.IReadOnlyList<Slide> copies, IModelCommand insert)
    {
        // The fresh-variable commands come before the insert inside the composite, and the
        // composite takes the insert's description; when there are none, the insert is returned as
        // is.
        var fresh = VariableCommands.FreshVariablesForSlides(project, copies);
        return fresh.Count == 0 ? insert : new CompositeCommand(insert.Description, fresh.Append(insert));
    }

    /// <summary>
    /// Each target slide is stored as a serialized fragment, so later edits to those slides do not
    /// change what gets pasted.
    /// </summary>
    private void CopySlides()
    {
        if (TargetSlides is { Count: > 0 } slides)
        {
            // Copy the model, not the rendering.
            _slideClipboard = slides.Select(s => ProjectSerializer.SerializeFragmentUtf8(s)).ToList();
            StatusText = "Copied " + SlidesText(slides);
        }
    }

    private void PasteSlides()
    {
        // Pasting needs a current slide that belongs to a scene, because that slide is the
        // fallback anchor.
        if (Document is not { } doc || doc.CurrentSlide is not { } current || _slideClipboard is not { Count: > 0 }) return;
        if (doc.Project.FindSceneOf(current) is not { } scene) return;
        // With more than one target slide, the paste goes after the last one, as long as it is
        // still in a scene; otherwise it goes after the current slide. For example, targets S2 and
        // S7 put the paste after S7.
        var at = TargetSlides is { Count: > 1 } target ? doc.Project.FindSceneOf(target[^1]) is { } s2 ? (target[^1], s2) : (current, scene) : (current, scene);
        var after = at;
        // Each paste clones the deserialized slides with new ids, so pasting the same clipboard
        // twice yields distinct slides.
        var pasted = _slideClipboard.Select(json => ModelCloner.CloneSlide(ProjectSerializer.DeserializeFragment<Slide>(json), newIds: true)).ToList();
        if (pasted.Count == 1)
        {
            doc.Execute(WithFreshVariables(doc.Project, pasted, ModelCommands.AddSlide(after.Item2, pasted[0], after.Item2.Slides.IndexOf(after.Item1) + 1)));
            doc.Select(pasted[0]);
            return;
        }
        // One composite. Inserting one at a time and Execute() would overwrite
        // the first insert's description, and Ctrl+Z would remove one slide.
        var index = after.Item2.Slides.IndexOf(after.Item1) + 1;
        doc.Execute(WithFreshVariables(doc.Project, pasted, new CompositeCommand($"Paste {pasted.Count} Slides",
            pasted.Select((c, i) => ModelCommands.AddSlide(after.Item2, c, index + i)).ToList())));
        doc.RemarkAfterAction(pasted, pasted[0]);
    }

    /// The user may have slides selected in another scene than the one they
    /// right-clicked (case 20). Moving acts on the whole selection: one undo
    /// step.
    private void MoveSlidesToScene(Scene scene)
    {
        if (Document is not { } doc || TargetSlides is not { Count: > 0 }) return;
        // Slides already in the destination scene are left out. For example, a selection of three
        // with one already there moves two.
        var movable = TargetSlides.Where(s => !ReferenceEquals(doc.Project.FindSceneOf(s), scene)).ToList();
        if (movable.Count == 0) return;
        // MoveSlide is used only when the whole selection is one slide; otherwise the movable
        // slides go through MoveSlides together. Either way they are appended at the end of the
        // scene.
        if (movable.Count == 1 && TargetSlides.Count == 1) doc.MoveSlide(movable[0], scene, scene.Slides.Count);
        else doc.MoveSlides(movable, scene, scene.Slides.Count);
        StatusText = "Moved " + SlidesText(movable) + " to " + scene.Name;
    }

    /// The target is the same set the other read-outs use (case 20): an
    /// Explorer selection must not be overruled by the current slide's
    /// flag. If any slide of the set is visible the whole set is hidden,
    /// and only an all-hidden set is shown again.
    private void ToggleHideSlides()
    {
        var targets = TargetSlides;
        if (targets is not { Count: > 0 }) return;
        // Example: one visible and two hidden slides give hide = true, so all three end up hidden.
        // A slide already in the wanted state yields null and gets no command.
        bool hide = targets.Any(s => !s.Hidden);
        WriteSlides(hide ? $"Hide {targets.Count} Slides" : $"Show {targets.Count} Slides", s =>
            s.Hidden == hide ? null : SetPropertyCommand.Create(s, nameof(Slide.Hidden), hide, hide ? "Hide Slide" : "Show Slide"));
        StatusText = hide ? SlidesText(targets) + " hidden: Next and Previous skip " + (targets.Count == 1 ? "it" : "them") + "; jumps still reach " + (targets.Count == 1 ? "it" : "them") : SlidesText(targets) + " shown again";
        // IsSlideHidden is raised by hand because the change happens through commands, not through
        // that property.
        OnPropertyChanged(nameof(IsSlideHidden));
    }

    [RelayCommand]
    private void ShowCanvasSlideProperties()
    {
        // The canvas variant looks only at the current slide, not the target set, and does nothing
        // in master view.
        if (Document is { IsMasterView: false, CurrentSlide: { } slide })
            ViewRequested?.Invoke(this, SlidePropertiesView + slide.Id);
    }

    private void ShowSlideProperties()
    {
        // The view key is SlidePropertiesView followed by the ids of every target slide, joined by
        // commas.
        if (Document is { IsMasterView: false } && TargetSlides is { Count: > 0 } set)
            ViewRequested?.Invoke(this, SlidePropertiesView + string.Join(",", set.Select(t => t.Id)));
    }

    [RelayCommand]
    private void MarkAllSlidesInScene()
    {
        // The scene comes from the selected slide; with no document or no selected slide, nothing
        // is marked.
        var scene = Document?.SelectedSlide?.Scene;
        if (scene is null) return;
        Document.MarkSlides(scene.Slides);
        StatusText = $"{scene.Slides.Count} slides selected";
    }

    #endregion

    #region Selected-group context tab

    /// <summary>
    /// The tooltip names the step Ctrl+Z would undo, falling back to a plain label when the stack
    /// has no description.
    /// </summary>
    public string UndoToolTip => Document?.Undo.UndoDescription is { } undo ? "Undo " + undo + " (Ctrl+Z)" : "Undo (Ctrl+Z)";
    public string RedoToolTip => Document?.Undo.RedoDescription is { } redo ? "Redo " + redo + " (Ctrl+Y)" : "Redo (Ctrl+Y)";

    public double TransitionDuration
    {
        // The getter reads only the current slide and shows 0.5 when there is none.
        get => Document?.CurrentSlide?.Transition.Duration ?? 0.5;
        set
        {
            if (Document?.CurrentSlide is null) return;
            // Only target slides whose duration differs from the new value by at least 0.000001
            // get a command, and negative values become 0. For example, setting 1.2 on slides at
            // 1.2 and 0.5 yields a single command, executed without a composite.
            var commands = TargetSlides.Where(x => System.Math.Abs(x.Transition.Duration - value) >= 0.000001).Select(x => SetPropertyCommand.Create(x, nameof(Slide.Transition), x.Transition with { Duration = System.Math.Max(0, value) }, "Transition Duration")).ToList();
            if (commands.Count > 0) Document.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand("Transition Duration", commands));
        }
    }

    public double AnimationDuration
    {
        get => Document?.Selection.Primary?.Timeline.Entrance.Duration ?? 0.5;
        set
        {
            // The test is true both when Document is null (null != false) and when the selection
            // is empty.
            if (Document?.Selection.IsEmpty != false) return;
            // Each selected object gets the same duration, clamped to at least 0.05, so entering 0
            // stores 0.05; the other entrance settings are kept through the with copy.
            var commands = Document.Selection.Items.Select(o => SetPropertyCommand.Create(o.Timeline, nameof(TimelineInfo.Entrance), o.Timeline.Entrance with { Duration = System.Math.Max(0.05, value) }, "Animation Duration")).ToList();
            Document.Execute(new CompositeCommand("Animation Duration", commands));
        }
    }

    /// <summary>
    /// Re-raises every context-tab value and command state at once, so bindings that depend on the
    /// document, selection or undo stack pick up a change made anywhere.
    /// </summary>
    private void RaiseContextProperties()
    {
        OnPropertyChanged(nameof(UndoToolTip));
        OnPropertyChanged(nameof(RedoToolTip));
        OnPropertyChanged(nameof(TransitionDuration));
        OnPropertyChanged(nameof(AnimationDuration));
        OnPropertyChanged(nameof(ExitDuration));
        RaiseTransitionContext();
        RaiseAnimationContext();
        RaiseSelectionFormat();
        RaiseShapeFormat();
        OnPropertyChanged(nameof(CanGroupSelection));
        OnPropertyChanged(nameof(CanUngroupSelection));
        OnPropertyChanged(nameof(CanRegroupSelection));
        NotifySelectionCommands();
    }

    #endregion

    #region Story panel

    /// <summary>
    /// Falls back to the project's first scene when no slide is selected; it is null only without a
    /// document or without scenes.
    /// </summary>
    private Scene CurrentScene => Document?.SelectedSlide?.Scene ?? Document?.Project.Scenes.FirstOrDefault();

    [RelayCommand]
    private void NewScene()
    {
        if (Document is null) return;
        // The name is based on the scene count, so with three scenes the new one is "Scene 4"; it
        // starts with one fixed slide so it can be selected at once.
        var scene = new Scene { Name = $"Scene {Document.Project.Scenes.Count + 1}" };
        var slide = Slide.CreateFixed("Untitled Slide");
        scene.Slides.Add(slide);
        // The new scene goes right after the current one, and -1 is passed when there is no
        // current scene.
        var index = CurrentScene is { } current ? Document.Project.Scenes.IndexOf(current) + 1 : -1;
        Document.Execute(ModelCommands.AddScene(Document.Project, scene, index));
        Document.Select(slide);
        StatusText = "Added " + scene.Name;
    }

    [RelayCommand]
    private void DuplicateScene()
    {
        if (Document is null || CurrentScene is not { } scene) return;
        // The clone gets new ids, so the copy and its slides do not collide with the source scene,
        // and it is inserted right after it.
        var copy = ModelCloner.Clone<Scene>(scene, newIds: true);
        copy.Name = scene.Name + " (copy)";
        // Copied slides must not share the source slides' variables (see
        // WithFreshVariables).
        Document.Execute(WithFreshVariables(Document.Project, copy.Slides, ModelCommands.AddScene(Document.Project, copy, Document.Project.Scenes.IndexOf(scene) + 1)));
        if (copy.Slides.FirstOrDefault() is { } first) Document.Select(first);
    }

    [RelayCommand]
    private void RenameScene()
    {
        if (Document is null || CurrentScene is not { } scene) return;
        var name = _dialogs.Prompt("Scene name:", scene.Name, "Rename Scene");
        // A blank or unchanged answer leaves the scene as it is; the comparison uses the raw
        // input, while the stored name is trimmed.
        if (string.IsNullOrWhiteSpace(name) || name == scene.Name) return;
        Document.Execute(SetPropertyCommand.Create(scene, nameof(Scene.Name), name.Trim(), "Rename Scene"));
    }

    [RelayCommand]
    private void DeleteScene()
    {
        if (Document is null || CurrentScene is not { } scene) return;
        // The last remaining scene cannot be deleted.
        if (Document.Project.Scenes.Count <= 1) { StatusText = "A project needs at least one scene"; return; }
        if (!_dialogs.AskYesNo($"Delete scene \"{scene.Name}\" and its {scene.Slides.Count} slide(s)?")) return;
        // References to the scene's slide ids in result scopes are dropped before the delete, and
        // all of it is one undo step; a lone delete command runs without a composite.
        var commands = IntegrityCommands.DropFromResultScopes(Document.Project, scene.Slides.Select(x => x.Id).ToList()).ToList();
        commands.Add(ModelCommands.DeleteScene(Document.Project, scene));
        Document.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand("Delete Scene " + scene.Name, commands));
    }

    #endregion

    #region Slide context menu

    [RelayCommand]
    private void CopySlide() => CopySlides();

    [RelayCommand]
    private void CutSlide()
    {
        // Cut is refused when the target set covers every slide in the project. The copy runs
        // before the delete so the clipboard holds the slides being removed.
        if (Document?.CurrentSlide is null || TargetSlides.Count >= Document.Project.Scenes.Sum(sc => sc.Slides.Count)) return;
        CopySlide();
        DeleteSlides();
    }

    /// Follows the selection when concrete slides are targeted (case 20),
    /// so moving a multi-slide selection is one undo step.
    [RelayCommand]
    private void MoveSlideToScene(Scene scene) { if (scene is not null) MoveSlidesToScene(scene); }

    [RelayCommand]
    private void PasteSlide() => PasteSlides();

    [RelayCommand]
    private void RenameSlide()
    {
        if (Document?.CurrentSlide is not { } slide) return;
        var name = _dialogs.Prompt("Slide title:", slide.Name, "Rename Slide");
        if (string.IsNullOrWhiteSpace(name) || name == slide.Name) return;
        Document.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), name.Trim(), "Rename Slide"));
    }

    [RelayCommand]
    private void SetStartSlide()
    {
        if (Document?.CurrentSlide is not { } slide || Document.Project.StartSlideId == slide.Id) return;
        Document.Execute(SetPropertyCommand.Create(Document.Project, nameof(Project.StartSlideId), slide.Id, "Start Slide"));
    }

    #endregion

    #region View tab

    [RelayCommand]
    private void ToggleStoryView(string mode)
    {
        // "Story" switches story view on, "Normal" switches it off, and any other value toggles
        // the current state.
        if (Document is not null) Document.IsStoryView = mode == "Story" || (mode != "Normal" && !Document.IsStoryView);
    }

    [RelayCommand]
    private void SlideSize()
    {
        if (Document is null) return;
        var project = Document.Project;
        // Nothing changes when the dialog returns no request.
        if (_dialogs.ChangeStorySize(project.SlideWidth, project.SlideHeight) is { } request)
            ChangeStorySize(request.Width, request.Height, request.Mode, request.Anchor);
    }

    /// One undo step.
    public bool ChangeStorySize(double width, double height, StoryResizeMode mode, StoryAnchor anchor)
    {
        // Resize returning no command means there was nothing to apply; the method then returns
        // false and executes nothing.
        if (Document is null || StorySizeCommands.Resize(Document.Project, width, height, mode, anchor) is not { } command) return false;
        Document.Execute(command);
        Document.Undo.SealMerge();
        // The "0" format rounds both dimensions to whole numbers in the status text.
        StatusText = $"Story size {Document.Project.SlideWidth:0}×{Document.Project.SlideHeight:0}";
        return true;
    }

    #endregion

    #region Design tab

    [RelayCommand]
    private void ApplyPalette(ThemePalette palette)
    {
        if (Document is null || palette is null) return;
        var c = Document.Project.Theme.Colors;
        // Values and property names are paired by position, so both arrays must keep the same
        // order; the theme name is set in the same composite.
        var values = new[] { palette.Background, palette.Text, palette.Accent1, palette.Accent2, palette.Accent3, palette.Accent4, palette.Accent5, palette.Accent6 };
        var commands = new[] { nameof(ThemeColors.Background), nameof(ThemeColors.Text), nameof(ThemeColors.Accent1), nameof(ThemeColors.Accent2), nameof(ThemeColors.Accent3), nameof(ThemeColors.Accent4), nameof(ThemeColors.Accent5), nameof(ThemeColors.Accent6) }.Select((n, i) => SetPropertyCommand.Create(c, n, values[i])).ToList();
        commands.Add(SetPropertyCommand.Create(Document.Project.Theme, nameof(Theme.Name), palette.Name));
        Document.Execute(new CompositeCommand("Theme Colors " + palette.Name, commands));
        StatusText = "Applied " + palette.Name + " colors";
    }

    [RelayCommand]
    private void ApplyFont(string font)
    {
        if (Document is null || font is null) return;
        var theme = Document.Project.Theme;
        // The body font takes the chosen font as is, and the heading font does too, except that
        // "Segoe UI" maps to "Segoe UI Semibold"; both changes are one undo step.
        Document.Execute(new CompositeCommand("Theme Font " + font, new[] { SetPropertyCommand.Create(theme, nameof(Theme.BodyFont), font), SetPropertyCommand.Create(theme, nameof(Theme.HeadingFont), font == "Segoe UI" ? "Segoe UI Semibold" : font) }));
    }

    #endregion

    #region Transitions & animations tab

    [RelayCommand]
    private void SelectSlideProperties()
    {
        if (Document is null) return;
        // Clearing the object selection first makes the properties view show the slides rather
        // than selected objects.
        Document.Selection.Clear();
        ShowSlideProperties();
    }

    [RelayCommand]
    private void SetTransition(string kind)
    {
        // The kind must parse as a TransitionKind name; an unknown name or no current slide leaves
        // everything unchanged.
        if (Document?.CurrentSlide is null || !System.Enum.TryParse(kind, out TransitionKind k)) return;
        // Slides that already have this kind yield null, so only the slides that change get
        // commands.
        WriteSlides($"Transition {k}", x => x.Transition.Kind == k ? null : SetPropertyCommand.Create(x, nameof(Slide.Transition), x.Transition with { Kind = k }, $"Transition {k}"));
        StatusText = TargetSlides.Count > 1 ? $"Transition: {k} on {TargetSlides.Count} slides" : $"Transition: {k}";
    }

    private void SetAnimation(string effect, bool entrance)
    {
        // The same status text is shown when the effect name fails to parse as when nothing is
        // selected.
        if (Document is null || Document.Selection.IsEmpty || !System.Enum.TryParse(effect, out AnimationEffect e)) { StatusText = "Select objects to animate"; return; }
        var name = entrance ? nameof(TimelineInfo.Entrance) : nameof(TimelineInfo.Exit);
        // Only Effect is replaced in the entrance or exit record; duration and the other settings
        // of each object are kept.
        var commands = Document.Selection.Items.Select(o => SetPropertyCommand.Create(o.Timeline, name, (entrance ? o.Timeline.Entrance : o.Timeline.Exit) with { Effect = e }, $"{name} {e}")).ToList();
        Document.Execute(new CompositeCommand($"{name} {e}", commands));
        Document.Undo.SealMerge();
        StatusText = $"{name} animation: {e}";
    }

    [RelayCommand]
    private void SetEntrance(string effect) => SetAnimation(effect, true);

    [RelayCommand]
    private void SetExit(string effect) => SetAnimation(effect, false);

    #endregion
}
