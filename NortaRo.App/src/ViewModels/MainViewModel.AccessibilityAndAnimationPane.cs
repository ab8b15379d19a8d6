using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    public AccessibilityViewModel Accessibility { get; set; } = null!;

    /// <summary>Raised when the Accessibility ribbon tab opens, so the document
    /// can run the checker and move its results onto the canvas.</summary>
    public event EventHandler? AccessibilityRequested;

    [RelayCommand]
    private void ShowAccessibility()
    {
        Accessibility?.Check();
        AccessibilityRequested?.Invoke(this, EventArgs.Empty);
    }

    public IReadOnlyList<PictureTransparencyStep> PictureTransparencySteps => _transparencySteps ??=
        [
            .. new[] { 0, 15, 30, 50, 65, 80, 95 }.Select(v => new PictureTransparencyStep(
            v.ToString(System.Globalization.CultureInfo.InvariantCulture),
            $"{v}%",
            v == 0 ? "No Transparency (0%)" : $"Transparency: {v}%",
            1.0 - v / 100.0,
            SetTransparencyCommand))
        ];

    public bool SelDecorative => Document?.Selection.Primary?.Accessibility.HiddenFromScreenReaders == true;

    // ========== Accessibility commands ==========

    /// <summary>
    /// Give the selected object a text alternative that screen readers speak in
    /// its place. Empty text clears it.
    /// </summary>
    [RelayCommand]
    private void EditAltText()
    {
        if (Document is not { } doc || EditableSelection() is not (_, var objects))
        {
            StatusText = "Select an object to give it alt text";
            return;
        }

        var first = objects[0];
        // The dialog describes the first object, and its current alt text is the starting value,
        // even when several objects are selected. The text that is entered then goes to all of
        // them.
        var noun = first is ImageObject ? "picture" : objects.Count > 1 ? "selected objects" : "object";
        var text = _dialogs.Prompt(
            $"Describe the {noun} for people who cannot see it (read by screen readers). Leave it empty to remove it.",
            first.Accessibility.AltText ?? string.Empty, "Alt Text");
        // A null result means the dialog was cancelled, so nothing changes. An empty string still
        // goes on and removes the alt text.
        if (text is null) return;
        // Text made only of spaces counts as empty and clears the description. Any other text is
        // stored trimmed.
        var alt = text.Trim().Length == 0 ? null : text.Trim();

        // Only objects whose text actually changes get a command. If nothing changes, no step is
        // added to the undo history.
        var commands = objects.Where(o => o.Accessibility.AltText != alt)
            .Select(o => SetPropertyCommand.Create(o.Accessibility, nameof(AccessibilityInfo.AltText), alt, "Alt Text")).ToList();
        // Adding a description turns the "decorative" mark off, so the two do
        // not disagree about one object afterwards.
        if (alt is not null)
            commands.AddRange(objects.Where(o => o.Accessibility.HiddenFromScreenReaders)
                .Select(o => SetPropertyCommand.Create(o.Accessibility, nameof(AccessibilityInfo.HiddenFromScreenReaders), false, "Alt Text")));
        if (commands.Count == 0) return;

        doc.Execute(new CompositeCommand("Alt Text", commands));
        // Sealing ends the merge window, so a later edit of the same property becomes its own undo
        // step and is not folded into this one.
        doc.Undo.SealMerge();
        OnPropertyChanged(nameof(SelDecorative));
        StatusText = alt is null ? "Alt text removed" : "Alt text set";
    }

    /// <summary>A decorative object is skipped by screen readers rather than
    /// giving them an empty description to announce.</summary>
    [RelayCommand]
    private void ToggleDecorative()
    {
        if (Document is not { } doc || EditableSelection() is not (_, var objects)) return;
        // The new state is the opposite of the primary object's mark. Every selected object is set
        // to that one value, so a mixed selection ends up uniform.
        var on = !SelDecorative;
        var commands = objects.Where(o => o.Accessibility.HiddenFromScreenReaders != on)
            .Select(o => SetPropertyCommand.Create(o.Accessibility, nameof(AccessibilityInfo.HiddenFromScreenReaders), on, "Mark as Decorative")).ToList();
        if (commands.Count == 0) return;
        doc.Execute(new CompositeCommand("Mark as Decorative", commands));
        doc.Undo.SealMerge();
        OnPropertyChanged(nameof(SelDecorative));
        StatusText = on ? "Marked as decorative: screen readers skip it" : "No longer decorative: screen readers read it";
    }

    // ========== Animation Painter commands ==========

    /// <summary>
    /// Turns Animation Painter on with the selected object as its source. With
    /// <paramref name="mode"/> "sticky" the animations land on the next object
    /// too, and on every one after it, until Esc.
    /// </summary>
    [RelayCommand]
    private void AnimationPainter(string mode)
    {
        // Invoking the command while the painter is active turns it off, so the same ribbon button
        // works as a toggle.
        if (IsAnimationPainterActive) { StopAnimationPainter(); return; }
        var source = Document?.Selection.Primary;
        if (source is null) { StatusText = "Select the object whose animations you want to copy"; return; }

        // Only one painter can be armed at a time, so Format Painter is stopped before Animation
        // Painter takes over the click.
        if (IsFormatPainterActive) StopFormatPainter();

        _animationPainterSource = source;
        IsAnimationPainterSticky = mode == "sticky";
        IsAnimationPainterActive = true;
        StatusText = IsAnimationPainterSticky
            ? "Animation Painter: click objects to apply the animations, Esc to stop"
            : "Animation Painter: click an object to apply the animations";
    }

    [RelayCommand]
    private void StopAnimationPainter()
    {
        if (!IsAnimationPainterActive) return;
        IsAnimationPainterActive = false;
        IsAnimationPainterSticky = false;
        _animationPainterSource = null;
        StatusText = "Animation Painter off";
    }

    // The canvas owns the mouse, so it cannot apply animations itself; it just
    // selects the object that was clicked, and this carries the animation over.
    private void OnSelectionChangedForAnimationPainter(object? sender, EventArgs e)
    {
        if (!IsAnimationPainterActive || Document is null || _animationPainterSource is not { } source) return;
        // The source object is left out, so clicking it again or keeping it in the selection never
        // copies its animations onto itself.
        var targets = Document.Selection.Items.Where(o => o != source).ToList();
        if (targets.Count == 0) return;

        // A null command means there was nothing to copy. The painter still counts the click and
        // switches off when it is not sticky.
        var command = AnimationPainting.Apply(source, targets, AnimationPainting.Parts.All);
        if (command is not null)
        {
            Document.Execute(command);
            Document.Undo.SealMerge();
        }

        StatusText = $"Applied the animations of {source.Name}";
        // A one-shot painter ends after its first target. A sticky one keeps its source until Esc
        // or the toggle stops it.
        if (!IsAnimationPainterSticky)
        {
            IsAnimationPainterActive = false;
            _animationPainterSource = null;
        }
        RefreshAnimationList();
    }

    // ========== Animations gallery and Animation Pane ==========

    /// <summary>One gallery entry for a single entrance, emphasis, exit or path
    /// effect.</summary>
    private static EffectGalleryItem Entr(string name, string v, string icon) => new("Entrance", name, icon, "entrance", v);

    private static EffectGalleryItem Ex(string name, string v, string icon) => new("Exit", name, icon, "exit", v);

    private static EffectGalleryItem Emph(string name, string v, string icon) => new("Emphasis", name, icon, "emphasis", v);

    private static EffectGalleryItem MPath(string name, string v, string icon) => new("Motion Paths", name, icon, "path", v);

    /// <summary>
    /// The gallery entry for the selection's current look, so the
    /// Animations tab shows the applied effect highlighted rather than the plain
    /// "None" swatch.
    /// </summary>
    public EffectGalleryItem CurrentAnimationGalleryItem
    {
        get
        {
            var target = AnimationOwner;
            if (target is null) return null;
            // The order of these checks sets which tile is highlighted: a selected emphasis, then
            // a selected path, then the entrance, then the exit. An object with both an entrance
            // and an exit shows its entrance.
            if (CurrentEmphasis is { } e)
                return AnimationGallery.FirstOrDefault(i => i.Kind == "emphasis" && i.Value == e.Kind.ToString());
            if (CurrentPath is { } p)
                return AnimationGallery.FirstOrDefault(i => (i.Kind == "path" || i.Kind == "custom") && i.Value == p.Kind.ToString());
            if (target.Timeline.Entrance.Effect != AnimationEffect.None)
                return AnimationGallery.FirstOrDefault(i => i.Kind == "entrance" && i.Value == target.Timeline.Entrance.Effect.ToString());
            if (target.Timeline.Exit.Effect != AnimationEffect.None)
                return AnimationGallery.FirstOrDefault(i => i.Kind == "exit" && i.Value == target.Timeline.Exit.Effect.ToString());
            // Index 0 is taken to be the "None" tile.
            return AnimationGallery[0]; // "None"
        }
    }

    /// <summary>Gallery tile clicked: applies the selected object's animation.</summary>
    [RelayCommand]
    private void ApplyAnimationEffect(EffectGalleryItem? item)
    {
        if (item is null) return;
        switch (item.Kind)
        {
            case "entrance": SetEntrance(item.Value); break;
            case "exit": SetExit(item.Value); break;
            case "emphasis": AddEmphasis(item.Value); break;
            case "path": AddMotionPath(item.Value); break;
            case "custom": DrawMotionPath(); break;
            // Any kind that is not listed here, including the "None" tile, removes all animations
            // from the selection.
            default: RemoveAllAnimations(); break;
        }
        OnPropertyChanged(nameof(CurrentAnimationGalleryItem));
        RefreshAnimationPane();
    }

    [RelayCommand]
    private void RemoveAllAnimations()
    {
        if (Document is null || Document.Selection.IsEmpty)
        {
            StatusText = "Select objects to remove their animations";
            return;
        }
        var commands = new List<IModelCommand>();
        foreach (var o in Document.Selection.Items)
        {
            if (o.Timeline.Entrance.Effect != AnimationEffect.None)
                commands.Add(SetPropertyCommand.Create(o.Timeline, nameof(TimelineInfo.Entrance), o.Timeline.Entrance with { Effect = AnimationEffect.None }));
            if (o.Timeline.Exit.Effect != AnimationEffect.None)
                commands.Add(SetPropertyCommand.Create(o.Timeline, nameof(TimelineInfo.Exit), o.Timeline.Exit with { Effect = AnimationEffect.None }));
            // The removals are gathered into a list before anything runs, because executing them
            // changes the collections being read here.
            commands.AddRange(o.Timeline.Emphasis.Select(e => AnimationCommands.RemoveEmphasis(o, e.Id)).ToList());
            commands.AddRange(o.Timeline.Paths.Select(p => AnimationCommands.RemovePath(o, p.Id)).ToList());
        }
        if (commands.Count == 0) return;
        Document.Execute(new CompositeCommand("Remove Animations", commands));
        Document.Undo.SealMerge();
        RefreshAnimationList();
        StatusText = "Animations removed";
    }

    /// <summary>True when the Animation Pane is the side pane currently open.</summary>
    public bool IsAnimationPaneOpen => SidePane == "AnimationPane";

    [RelayCommand]
    private void ToggleAnimationPane()
    {
        SidePane = IsAnimationPaneOpen ? "" : "AnimationPane";
        RefreshAnimationPane();
        OnPropertyChanged(nameof(IsAnimationPaneOpen));
    }

    /// <summary>Rebuilds the pane list from the current slide's timeline.</summary>
    public void RefreshAnimationPane()
    {
        var rows = new List<AnimationPaneRow>();
        var slide = Document?.CurrentSlide;
        if (slide is not null)
        {
            foreach (var o in slide.AllObjects())
            {
                var tl = o.Timeline;
                // An object with no name shows its kind, so its row is never blank.
                var obj = string.IsNullOrEmpty(o.Name) ? o.Kind : o.Name;
                if (tl.Entrance.Effect != AnimationEffect.None)
                    rows.Add(new AnimationPaneRow(o.Id, obj, "Entrance", null, Label("entrance", tl.Entrance.Effect.ToString()), tl.Start, "Icon.AnimFade"));
                foreach (var e in tl.Emphasis)
                    rows.Add(new AnimationPaneRow(o.Id, obj, "Emphasis", e.Id, NortaRo.Core.Animation.EmphasisEffects.Get(e.Kind).DisplayName, e.Start, "Icon.Emphasis"));
                foreach (var p in tl.Paths)
                    rows.Add(new AnimationPaneRow(o.Id, obj, "Motion path", p.Id, p.Name, p.Start, "Icon.PathGroup"));
                if (tl.Exit.Effect != AnimationEffect.None)
                    rows.Add(new AnimationPaneRow(o.Id, obj, "Exit", null, Label("exit", tl.Exit.Effect.ToString()), tl.Start + (tl.Duration ?? 0d), "Icon.AnimFade"));
            }
        }
        // Sorts by start time, then by kind at equal times: entrance, emphasis, motion path, exit.
        // An entrance and an emphasis that both start at 0 therefore list the entrance first.
        rows = [.. rows.OrderBy(r => r.Start).ThenBy(r => KindOrder(r.Kind))];

        // The bound collection is rebuilt only when the rows differ, so a refresh that changes
        // nothing does not clear the list and lose the pane's selection or scroll position.
        if (!rows.SequenceEqual(AnimationPaneRows))
        {
            AnimationPaneRows.Clear();
            foreach (var r in rows) AnimationPaneRows.Add(r);
        }
        OnPropertyChanged(nameof(IsAnimationPaneOpen));
    }

    /// <summary>
    /// Kinds that are not listed, such as "Exit", sort last when start times are equal.
    /// </summary>
    private static int KindOrder(string k) => k switch { "Entrance" => 0, "Emphasis" => 1, "Motion path" => 2, _ => 3 };

    /// <summary>
    /// Falls back to the raw enum text when no gallery entry matches, so an effect that is missing
    /// from the gallery still gets a label.
    /// </summary>
    private string Label(string kind, string value)
        => AnimationGallery.FirstOrDefault(i => i.Kind == kind && i.Value == value)?.Name ?? value;

    /// <summary>Clicking a pane row selects the owning object and its animation.</summary>
    [RelayCommand]
    private void SelectPaneRow(AnimationPaneRow row)
    {
        if (row is null) return;
        var obj = Document?.CurrentSlide?.AllObjects().FirstOrDefault(o => o.Id == row.ObjectId);
        if (obj is null) return;
        // The selection is reset only when it is not already exactly this object. A redundant
        // selection-changed event could rebuild the animation list and drop the row's animation.
        if (Document.Selection.Primary != obj || Document.Selection.Count != 1)
            Document.Selection.Select(obj);
        RefreshAnimationList(row.AnimationId);
        OnPropertyChanged(nameof(CurrentAnimationGalleryItem));
    }

    /// <summary>Per-row remove button in the Animation Pane (only the clicked animation).</summary>
    [RelayCommand]
    private void RemovePaneRow(AnimationPaneRow row)
    {
        if (row is null) return;
        var obj = Document?.CurrentSlide?.AllObjects().FirstOrDefault(o => o.Id == row.ObjectId);
        if (obj is null) return;
        // Emphasis and motion path rows need an animation id. A row without one falls through to
        // null and nothing is removed.
        IModelCommand cmd = row.Kind switch
        {
            "Entrance" => SetPropertyCommand.Create(obj.Timeline, nameof(TimelineInfo.Entrance), obj.Timeline.Entrance with { Effect = AnimationEffect.None }, "Remove Entrance"),
            "Exit" => SetPropertyCommand.Create(obj.Timeline, nameof(TimelineInfo.Exit), obj.Timeline.Exit with { Effect = AnimationEffect.None }, "Remove Exit"),
            "Emphasis" when row.AnimationId is { } em => AnimationCommands.RemoveEmphasis(obj, em),
            "Motion path" when row.AnimationId is { } mp => AnimationCommands.RemovePath(obj, mp),
            _ => null!,
        };
        if (cmd is null) return;
        Document.Execute(cmd);
        Document.Undo.SealMerge();
        RefreshAnimationList();
        RefreshAnimationPane();
    }

    /// <summary>Per-row play button in the Animation Pane.</summary>
    [RelayCommand]
    private void PlayPaneRow(AnimationPaneRow row)
    {
        if (row is null || _animationTarget is null) return;
        var obj = Document?.CurrentSlide?.AllObjects().FirstOrDefault(o => o.Id == row.ObjectId);
        if (obj is null) return;
        // A false result means the canvas does not preview this kind of row in place, which covers
        // entrance and exit rows.
        if (!_animationTarget.PreviewAnimation(obj, row.AnimationId!))
            StatusText = "Entrance and exit effects play in Preview (F12)";
    }

    /// <summary>
    /// The transition entry matching the current slide's transition kind, so the
    /// gallery highlights the active one.
    /// </summary>
    public EffectGalleryItem CurrentTransitionItem
    {
        get
        {
            if (Document?.CurrentSlide is not { } s) return null;
            // When no transition tile matches the slide's kind, the first tile is highlighted.
            return TransitionGallery.FirstOrDefault(i => i.Value == s.Transition.Kind.ToString()) ?? TransitionGallery[0];
        }
    }

    /// <summary>Gallery pick: applies the transition.</summary>
    [RelayCommand]
    private void ApplyTransitionItem(EffectGalleryItem? item)
    {
        if (item is null) return;
        SetTransition(item.Value);
        OnPropertyChanged(nameof(CurrentTransitionItem));
    }

    /// <summary>Copies the current slide's transition to every other slide.</summary>
    [RelayCommand]
    private void ApplyTransitionToAll()
    {
        var current = Document?.CurrentSlide;
        if (current is null) return;
        var t = current.Transition;
        var commands = Document!.Project.AllSlides()
            .Where(s => s != current && s.Transition != t)
            .Select(s => SetPropertyCommand.Create(s, nameof(Core.Model.Slide.Transition), t))
            .ToList();
        // Closes any open merge window before this command runs, so the change cannot fold into an
        // earlier edit. The seal after it keeps the next edit out of this one, so a single undo
        // restores every slide at once.
        Document.Undo.SealMerge();
        if (commands.Count > 0) Document.Execute(new CompositeCommand("Apply Transition to All", commands));
        Document.Undo.SealMerge();
        StatusText = $"Transition {t.Kind} ({t.Duration:0.##} s) applied to all slides";
    }

    // ========== Motion paths ==========

    /// <summary>The animation canvas the bottom toolbar commands act on.</summary>
    public NortaRo.Wpf.Controls.IAnimationCanvas? AnimationTarget
    {
        get => _animationTarget;
        set
        {
            // Returns early on the same canvas so that the handler is never subscribed twice. The
            // old canvas is unsubscribed so it stops driving this view model.
            if (ReferenceEquals(_animationTarget, value)) return;
            if (_animationTarget is not null) _animationTarget.AnimationEdited -= OnCanvasAnimationEdited;
            _animationTarget = value;
            if (value is not null) value.AnimationEdited += OnCanvasAnimationEdited;
        }
    }

    /// <summary>
    /// The canvas edited the timing of a selected animation directly, so the
    /// animation list is re-read with that animation kept selected.
    /// </summary>
    private void OnCanvasAnimationEdited(object? sender, EventArgs e)
    {
        RefreshAnimationList(_animationTarget?.ActivePathId);
        // Dragging a timeline entry reschedules that animation, so the list the
        // pane shows has to be re-read from the model too. Only while it is the
        // pane on screen: rebuilding a hidden list would cost on every drag.
        if (IsAnimationPaneOpen) RefreshAnimationPane();
    }

    private SlideObject? AnimationOwner => Document?.Selection.Primary;

    /// <summary>The animation selected in the animation list.</summary>
    public AnimationItem? SelectedAnimation
    {
        get => _selectedAnimation;
        set
        {
            // Changes are ignored while the list is being refreshed, so that rebinding the list
            // does not overwrite the selection being restored.
            if (_refreshingAnimations || Equals(_selectedAnimation, value)) return;
            _selectedAnimation = value;
            OnPropertyChanged(nameof(CurrentAnimationGalleryItem));
            if (_animationTarget is not null)
                _animationTarget.ActivePathId = value is { IsPath: true } ? value.Id : null;
            RaiseAnimationOptions();
        }
    }

    private NortaRo.Core.Animation.EmphasisSpec? CurrentEmphasis
    {
        get
        {
            if (AnimationOwner is not { } o || SelectedAnimation is not { IsPath: false } a) return null;
            return o.Timeline.Emphasis.FirstOrDefault(e => e.Id == a.Id);
        }
    }

    private NortaRo.Core.Animation.MotionPathSpec? CurrentPath
    {
        get
        {
            if (AnimationOwner is not { } o || SelectedAnimation is not { IsPath: true } a) return null;
            return o.Timeline.Paths.FirstOrDefault(p => p.Id == a.Id);
        }
    }

    public bool HasSelectedAnimation => CurrentEmphasis is not null || CurrentPath is not null;

    public bool IsEmphasisSelected => CurrentEmphasis is not null;

    public bool IsPathSelected => CurrentPath is not null;
}
