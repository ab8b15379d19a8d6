using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;
using NortaRo.Core.Templates;
using NortaRo.Core.Model;
using NortaRo.App.Services.Media;

namespace NortaRo.App.ViewModels.Properties;

public sealed partial class PropertiesViewModel : ObservableObject
{
    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private string _subtitle = string.Empty;

    /// <summary>
    /// The sections drawn under the search box and the section toggle. The panel binds
    /// its own collection instead: a panel cannot draw one view into two containers, so
    /// the two could otherwise show either side of a rebuild. The filtering, the
    /// expanding and the parking of groups all read this.
    /// </summary>
    private readonly ObservableCollection<PropertySection> _sections = new();

    /// <summary>The collection the panel binds, kept in step with the sections after each rebuild.</summary>
    public ObservableCollection<PropertySection> PanelSections { get; } = new();

    /// <summary>Groups that left a build, so the next build adopts them instead of building again.</summary>
    private readonly List<PropertySection> _parked = new();

    /// <summary>
    /// During a build this returns the scratch collection, and otherwise the live one; code that
    /// walks sections mid-build therefore sees only what the build has added so far.
    /// </summary>
    public ObservableCollection<PropertySection> Sections
        => _building ?? _sections;

    /// <summary>Sections were retired or taken over by a different object, which may want
    /// their first editor focused, and any caller caching section instances is now stale.</summary>
    public event EventHandler? SectionsRetargeted;

    private Project Project => _doc.Project;
    private Slide? Slide => _doc.CurrentSlide;

    // Whether the open slide is responsive: only those carry breakpoint overrides.
    private bool IsResponsive => Slide?.Mode is SlideLayoutMode.Responsive;

    /// <summary>
    /// The breakpoint whose overrides these fields write: the size being inspected, Normal
    /// included, or <see cref="Breakpoint.Default"/> on a fixed slide. Every per-bp column,
    /// value and remove reads and writes at this, so the canvas selects the size.
    /// </summary>
    private Breakpoint Bp => IsResponsive ? _doc.Breakpoint : Breakpoint.Default;

    public PropertiesViewModel(DocumentViewModel doc, IDialogService dialogs, bool slideOnly = false)
    {
        _slideOnly = slideOnly;
        _doc = doc;
        _dialogs = dialogs;
        doc.Selection.Changed += delegate { QueueRebuild(); };
        doc.PropertyChanged += OnDocPropertyChanged;
        doc.ModelChanged += delegate { Refresh(); };
        Rebuild();
    }

    /// <summary>
    /// The state whose values the form writes for this object, or null when the base is
    /// being edited.
    /// </summary>
    private string? StateFor(SlideObject o) =>
        ReferenceEquals(o, _doc.EditingStateObject) && _doc.EditingStateName is { } s
            && !string.Equals(s, "Normal", StringComparison.OrdinalIgnoreCase)
            && o.FindState(s) != null
                ? s
                : null;

    private void OnDocPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Editing a state changes what a control writes (into that state's sheet, not the
        // base), so it rebuilds rather than retargeting in place - the same as viewing a size.
        if (e.PropertyName is nameof(DocumentViewModel.CurrentSlide)
            or nameof(DocumentViewModel.Breakpoint)
            or nameof(DocumentViewModel.EditingStateObject)
            or nameof(DocumentViewModel.EditingStateName)
            or nameof(DocumentViewModel.ActiveLayer))
        {
            QueueRebuild();
        }
    }

    /// <summary>Rebuilds when the marks of a non-base active layer change.</summary>
    internal void OnLayerMarksChanged()
    {
        if (_doc.ActiveLayer is { IsBase: false })
        {
            QueueRebuild();
        }
    }

    /// <summary>Folds each variable's name and kind into one number. Watching the
    /// wrappers directly would mean re-hooking every rebuild, since the wrappers
    /// are re-created along with the variable they copy.</summary>
    private int VariablesSignature()
    {
        var hash = new HashCode();
        foreach (var v in Project.Variables)
        {
            hash.Add(v.Name);
            hash.Add(v.Type);
        }

        return hash.ToHashCode();
    }

    private void QueueRebuild()
    {
        // Only the first change in a burst schedules a rebuild; the flag stays set until Rebuild
        // clears it at its start.
        if (_rebuildQueued)
        {
            return;
        }
        _rebuildQueued = true;
        // Deferred at background priority, and queued only once until it runs, so a
        // burst of changes rebuilds a single time.
        Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, Rebuild);
        // In tests there is no dispatcher to defer to, so rebuild inline.
        if (Application.Current == null)
        {
            Rebuild();
        }
    }

    /// <summary>
    /// Pushes the current values into the existing editors without rebuilding them.
    /// A rebuild would tear down the control the user is interacting with; since
    /// editing a property raises Changed again, a controlled editor handed back a
    /// value during the gap between writing it and our echo would snap back.
    /// </summary>
    public void Refresh()
    {
        // A queued rebuild will replace these editors anyway, so refreshing them now would only
        // spend work on controls about to be merged away.
        if (_rebuildQueued)
        {
            return;
        }
        // The variables signature is compared before any editor refresh: a renamed, added or
        // retyped variable changes the choices editors offer, and refreshing in place would leave
        // those lists stale.
        if (VariablesSignature() != _variablesSignature)
        {
            QueueRebuild();
            return;
        }
        // An editor's getter may reach any corner of the model the selection can
        // point at, and the selection can momentarily outlive the model behind it
        // (for instance while an import replaces it). Newly built editors tolerate
        // that one frame - the next Changed rebuilds them - but these do not, so
        // checking that every selected object still belongs to the current slide
        // keeps them from ever seeing a half-old, half-new model.
        if (_doc.Selection.Items.Any(o => Slide is null || !Slide.AllObjects().Contains(o)))
        {
            QueueRebuild();
            return;
        }
        UpdateTitle();
        foreach (var section in Sections)
        {
            foreach (var editor in section.Editors)
            {
                editor.Refresh();
            }
        }
    }

    public void Rebuild()
    {
        // Cleared first so a change raised during the build queues another rebuild rather than
        // being swallowed.
        _rebuildQueued = false;
        _variablesSignature = VariablesSignature();
        // Built into a scratch collection and swapped in at the end: Clear() on an
        // ObservableCollection raises a Reset event, which the section list widget
        // handles by rebuilding all of its children - which is what makes the
        // properties panel flicker on every edit.
        var scratch = new ObservableCollection<PropertySection>();
        // While this is set, Sections returns the scratch list, so every Section(...) call and the
        // overridden-only filter write into the new build and never touch what is on screen.
        _building = scratch;
        try { BuildSections(); }
        finally { _building = null; }

        // The merge lands the freshly built sections on the existing ones, reusing editors where
        // it can and parking groups that fall out, so the panel's controls survive a rebuild. It
        // returns true only when a held section now describes a different object.
        if (EditorReuse.Merge(_sections, scratch, _parked))
        {
            // Something the writers hold began describing a different object: the
            // page asks its host for a focus it no longer loses to a section's own
            // timing, and extensions drop what they cached about the old instances.
            SectionsRetargeted?.Invoke(this, EventArgs.Empty);
        }
        ApplySearch();
        // Runs after ApplySearch so the panel copy picks up each section's visibility and
        // expansion from this build, not the last one.
        EditorReuse.SyncPanel(PanelSections, _sections, _parked);
    }

    private void BuildSections()
    {
        var slide = Slide;
        UpdateTitle();

        if (slide == null)
        {
            EmptyMessage = "No slide to edit. Add a slide from the Slides tab (Ctrl+M).";
            Hint = null;
            return;
        }
        EmptyMessage = null;

        // Only selected objects that are still on the current slide are edited.
        var objs = _doc.Selection.Items.Where(o => slide.AllObjects().Contains(o)).ToList();
        Hint = objs.Count == 0 && !_slideOnly ? "Slide and project settings. Select an object to edit it." : null;

        if (objs.Count == 0 || _slideOnly)
        {
            BuildSlide(slide);
        }
        else
        {
            BuildObjects(slide, objs);
        }

        foreach (var section in Sections)
        {
            foreach (var e in section.Editors)
            {
                e.Refresh();
            }
        }

        // The filter runs only on a responsive slide at a non-default breakpoint with objects
        // selected; at base every value is the base, so there is nothing to tell apart.
        if (_overriddenOnly && IsResponsive && Bp != Breakpoint.Default && objs.Count > 0)
        {
            // Hide non-overridden editors before one is ever drawn: removing a control
            // that is already on screen has to reflow the properties panel's scroll
            // state, and that is the main act that jitters the panel.
            ApplyOverriddenFilter();
        }
    }

    // --- property search and section groups ---------------------------------

    private string _searchText = string.Empty;
    /// <summary>
    /// What the search box holds: a section shows its whole group whenever the word
    /// names its header, and otherwise only the controls whose label or hint carries it.
    /// Sections that end up empty take themselves and their header away.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value ?? string.Empty))
            {
                ApplySearch();
            }
        }
    }

    public bool NoSearchResults => SearchText.Length > 0 && Sections.All(s => !s.IsVisible);

    public void ApplySearch()
    {
        var search = _searchText.Trim();
        foreach (var section in Sections)
        {
            // A header match shows its whole group, so every editor in it counts as a hit whatever
            // its own label says.
            var group = search.Length > 0 && section.Header.Contains(search, StringComparison.OrdinalIgnoreCase);
            var any = false;
            foreach (var editor in section.Editors)
            {
                var hit = search.Length == 0 || group
                    || editor.Label.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || editor.Hint?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;
                editor.IsFilteredOut = !hit;
                any |= hit;
            }
            section.IsVisible = any;
            // Searching opens every group so a hit is not sitting behind a collapsed
            // header; clearing the search hands each group back to the reader's choice.
            if (search.Length > 0)
            {
                section.SetExpandedTransient(true);
            }
            else
            {
                // Each group goes back to the expansion the reader last chose for its key, or to
                // the default for that key when none is remembered.
                section.SetExpandedTransient(SectionMemory.TryGet(section.Key) ?? PropertySection.DefaultExpanded(section.Key));
            }
        }
        OnPropertyChanged(nameof(NoSearchResults));
    }

    [RelayCommand]
    private void ToggleAllSections()
    {
        // Expand everything unless a visible group is already open, in which case
        // collapse everything.
        var expand = !Sections.Any(s => s.IsVisible && s.IsExpanded);
        foreach (var section in Sections)
        {
            section.IsExpanded = expand;
        }
    }

    // --- overridden-only view ------------------------------------------------

    public bool CanFilterOverrides
    {
        get => _canFilterOverrides;
        private set => SetProperty(ref _canFilterOverrides, value);
    }

    public bool ShowOverriddenOnly
    {
        get => _overriddenOnly;
        set
        {
            if (SetProperty(ref _overriddenOnly, value))
            {
                Rebuild();
            }
        }
    }

    /// <summary>
    /// Filters to editors carrying an explicit override at the current breakpoint.
    /// </summary>
    private void ApplyOverriddenFilter()
    {
        // Both loops walk a copy because they remove from the collection they read.
        foreach (var section in Sections.ToList())
        {
            // The Overrides section manages all overrides, so it is never filtered.
            if (section.Key == "overrides")
            {
                continue;
            }
            foreach (var e in section.Editors.ToList())
            {
                // An editor with no probe cannot report an override, so it is dropped along with
                // the ones whose probe says the value is inherited.
                if (e.OverrideProbe is not { } probe || !probe().Overridden)
                {
                    section.Editors.Remove(e);
                }
            }
            if (section.Editors.Count == 0)
            {
                Sections.Remove(section);
            }
        }
    }

    private void UpdateTitle()
    {
        var items = _doc.Selection.Items;
        CanFilterOverrides = Slide != null && IsResponsive && _doc.Breakpoint != Breakpoint.Default;
        if (Slide == null)
        {
            Title = "No slide";
            Subtitle = string.Empty;
            ContextBadge = null;
            return;
        }
        if (items.Count == 0)
        {
            Title = Slide.Name;
            Subtitle = IsResponsive ? "Responsive slide" : "Slide";
        }
        else if (items.Count == 1)
        {
            Title = items[0].Name;
            Subtitle = KindName(items[0]);
        }
        else
        {
            Title = $"{items.Count} objects";
            Subtitle = string.Join(", ", items.Select(KindName).Distinct());
        }

        // A state view says so up front: every value the form shows is that state's, so
        // the title and badge are the only place that distinguishes it from the base.
        if (items.Count == 1 && ReferenceEquals(items[0], _doc.EditingStateObject))
        {
            // Uses the same check as the badge: only a single selected object that is the
            // state-editing object gets the state title, and a state missing from the object reads
            // as Normal.
            Title = items[0].Name + ": " + (StateFor(items[0]) ?? "Normal") + " state";
        }

        ContextBadge = items.Count == 1 && ReferenceEquals(items[0], _doc.EditingStateObject)
            ? "Editing " + (StateFor(items[0]) ?? "Normal") + " state"
            : IsResponsive && _doc.Breakpoint != Breakpoint.Default
                ? $"Editing {_doc.Breakpoint} overrides"
                : _doc.ActiveLayer is { IsBase: false } layer
                    ? "Editing layer " + layer.Name
                    : null;
    }

    private static string KindName(SlideObject o) =>
        MouseCursor.IsPointer(o)
            ? "Mouse pointer"
            : o is ShapeObject sh
                ? ChoiceEditor.Humanize(sh.Shape.ToString())
                : ObjectKinds.Get(o.Kind).DisplayName;

    /// <summary>Executes a command; ends the undo merge unless a scrub is under way.</summary>
    private void Run(IModelCommand? cmd)
    {
        if (cmd == null)
        {
            return;
        }
        _doc.Execute(cmd);
        // A scrub keeps merging into one undo step until it ends.
        if (!PropertyEditor.Scrubbing)
        {
            _doc.Undo.SealMerge();
        }
    }

    private ActionEditor ChoiceStatesAction(IReadOnlyList<SlideObject> objs) =>
        new("States")
        {
            ReadInfo = () => objs.Count == 1
                ? string.Join(", ", new[] { "Normal" }.Concat(objs[0].States.Select(s => s.Name)))
                : null,
            Buttons = new[]
            {
                new ActionButton("Reset built-in states", new RelayCommand(() =>
                    Run(ChoiceCommands.ResetBuiltInStates(objs))), "Icon.ResetInherited")
            },
            Hint = "Restore the built-in Hover, Down, Selected, Disabled and Visited looks (your own states are kept)."
        };

    // --- helpers -------------------------------------------------------------

    private void SetPlain<T>(IReadOnlyList<SlideObject> objs, Func<SlideObject, object> target, string prop, T value, string? description = null)
    {
        var cmds = objs.Select(o => SetPropertyCommand.Create(target(o), prop, value,
                description ?? "Change " + ChoiceEditor.Humanize(prop)))
            .ToList();
        // A single object gets its command directly; several are wrapped in one composite so one
        // undo reverts every object together.
        Run(cmds.Count == 1 ? cmds[0] : new CompositeCommand(description ?? "Change " + ChoiceEditor.Humanize(prop), cmds));
    }

    /// <summary>
    /// The value the form displays for an overridable property: while state editing is on it
    /// is the state's own override, otherwise the inherited cascade entry.
    /// </summary>
    private object? Effective(SlideObject o, string prop)
    {
        if (StateFor(o) is { } state)
        {
            // The state's own override wins; when it sets nothing for this property the value
            // falls through to the cascade at the current breakpoint.
            var local = OverridableProperties.Get(prop).GetOverride(o.FindState(state)!.Props);
            if (local is not null)
            {
                return local;
            }
        }
        return PropertyCascade.GetEffectiveValue(o, Bp, prop);
    }

    /// <summary>True at base/Normal when the cascade entry comes from this object's own override set
    /// rather than the theme-derived base. Drives whether the per-property Revert affordance shows at
    /// base - themed-but-not-overridden at md+ is the canonical "inherited" case (no Revert).</summary>
    private bool IsLocalOverride(SlideObject o, string prop)
    {
        // Only objects tied to a placeholder or a shape style have a theme-derived base to differ
        // from, so no other object ever reports a local override.
        if (o.PlaceholderIdx is null && o.ShapeStyleId is null) return false;
        return Bp == Breakpoint.Default && StateFor(o) == null
            && o.OverriddenProps?.Contains(prop) == true;
    }

    /// <summary>Writes an overridable property to every object at the current breakpoint, or - at base on a
    /// themed object - into the object's own override set (the property becomes locally owned), so the theme
    /// no longer fights the edit.</summary>
    private void WriteOverridable(IReadOnlyList<SlideObject> objs, string prop, object value, string label)
    {
        foreach (var o in objs)
        {
            if (o.PlaceholderIdx is not null || o.ShapeStyleId is not null)
            {
                // Marking local applies only at the base breakpoint outside state editing; a
                // breakpoint or state write already lands in its own override and leaves the base
                // set alone.
                if (Bp == Breakpoint.Default && StateFor(o) == null
                    && OverridableProperties.Get(prop).AppliesTo(o))
                {
                    // Run directly, not through Run, so the mark is not its own undo step and
                    // lands before the value write that follows.
                    ThemeCommands.MarkLocal(o, prop).Execute();
                }
            }
        }
        WriteOverridableCore(objs, prop, value, label);
    }

    private void WriteOverridableCore(IReadOnlyList<SlideObject> objs, string prop, object value, string label)
    {
        // Objects the property does not apply to are skipped, so a mixed selection writes only
        // where the property exists; the description names a state only when one object is
        // selected.
        Run(new PropertyBatchCommand(EditorCommands.DescribeChange(label, Bp, objs.Count == 1 ? StateFor(objs[0]) : null),
            objs.Where(o => OverridableProperties.Get(prop).AppliesTo(o))
                .Select(o => EditorCommands.Write(o, prop, value, Bp, StateFor(o)))));
    }

    private static NumberEditor WithPresets(NumberEditor e, IReadOnlyList<NortaRo.Wpf.Controls.Chip> presets)
    {
        e.Presets = presets;
        return e;
    }

    /// <summary>Editors at a concrete breakpoint offer an "inherited" choice that drops the override;
    /// at the base breakpoint there is nothing to inherit.</summary>
    private bool InheritedHere() => IsResponsive && Bp != Breakpoint.Default;

    /// <summary>A signer video a learner can show with its sign language button. One video
    /// only: the picture frame and the button are one each.</summary>
    private void BuildSignLanguage(IReadOnlyList<VideoObject> videos)
    {
        // Returns before any section is created, so a multi-video or web-video selection shows no
        // Sign language group at all.
        if (videos.Count != 1 || WebVideo.Of(videos[0]) != null)
        {
            // The picture frame and the button are one each, so signing applies to a
            // single video only; YouTube and named-site videos have neither.
            return;
        }
        var only = videos[0];
        var objs = new List<SlideObject> { only };
        var s = Section("Sign language", "sign");
        var editor = s.Add(new ActionEditor("Signer video")
        {
            ReadInfo = () => only.SignLanguageAssetId is not { } id ? "None: add a video of the signer, filmed to the same timeline"
                : Project.FindAsset(id) is { } asset ? asset.OriginalName
                : "None: add a video of the signer, filmed to the same timeline",
            Buttons = new ActionButton[]
                { new(only.SignLanguageAssetId == null ? "Add..." : "Replace...",
                      new AsyncRelayCommand(() => ChooseSignLanguageAsync(only)), "Icon.SignLanguage") }
                .Concat(only.SignLanguageAssetId == null
                    ? Array.Empty<ActionButton>()
                    : new[] { new ActionButton("Remove", new RelayCommand(
                        () => SetPlain(objs, o => o, nameof(VideoObject.SignLanguageAssetId), (string?)null, "Remove Sign Language")),
                        "Icon.Delete") })
                .ToArray()
        });
        // Corner and size only mean something once a signer video is set, so they are left out
        // until then.
        if (only.SignLanguageAssetId == null)
        {
            return;
        }
        editor.Add(new ChoiceEditor("Corner",
            ChoiceEditor.EnumOptions<SignLanguageCorner>(c => c switch
            {
                SignLanguageCorner.BottomLeft => "Bottom left",
                SignLanguageCorner.TopRight => "Top right",
                SignLanguageCorner.TopLeft => "Top left",
                _ => "Bottom right",
            }),
            () => new object[] { only.SignLanguageCorner },
            c => SetPlain(objs, o => o, nameof(VideoObject.SignLanguageCorner), c, "Sign Language Corner")));
        editor.Add(new NumberEditor("Size", () => new[] { only.SignLanguageSize },
            n => SetPlain(objs, o => o, nameof(VideoObject.SignLanguageSize), Math.Clamp(n, 10d, 50d), "Sign Language Size"))
        { Unit = "%", Minimum = 10, Maximum = 50, Step = 1, Decimals = 0, Slider = true, EndGesture = _doc.Undo.SealMerge,
            Hint = "Width of the signer's picture, in percent of the video's width." })
            .Add(new HeadingEditor("Learners", "The signer plays muted in step with the video; learners hide or show it with its button."));
    }

    private async Task ChooseSignLanguageAsync(VideoObject video)
    {
        var path = _dialogs.ShowOpenFile("Video|*.mp4;*.webm|All files|*.*", "Sign Language Video");
        if (path is null)
        {
            return;
        }
        var prepared = await MediaImportCoordinator.PrepareAsync(path, _dialogs);
        if (prepared is null)
        {
            return;
        }
        Asset asset;
        try
        {
            var store = _doc.Document.Assets;
            var file = prepared.Path;
            // The copy runs off the UI thread; the prepared file is disposed in every path,
            // including a failed import.
            asset = await Task.Run(() => store.Import(file));
            prepared.FillAsset(asset);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("Could not import the file:\n" + ex.Message);
            return;
        }
        finally
        {
            prepared.Dispose();
        }
        // Adding the asset and pointing the video at it are one transaction, so a single undo
        // removes both and never leaves the video naming an asset that is not in the project.
        using (_doc.Undo.BeginTransaction("Sign Language"))
        {
            _doc.Execute(ModelCommands.AddAsset(Project, asset));
            _doc.Execute(SetPropertyCommand.Create(video, nameof(VideoObject.SignLanguageAssetId), asset.Id! , "Sign Language"));
        }
    }

    private void BuildChromaKey(IReadOnlyList<VideoObject> videos)
    {
        if (videos.Count == 0 || videos.Any(v => WebVideo.Of(v) != null))
        {
            // A file-less player cannot be played through a key: its colours never reach
            // the renderer's decoder.
            return;
        }
        var objs = videos.Cast<SlideObject>().ToList();
        // Colour, tolerance and soft edge are offered only when every selected video is already
        // keyed, so they never show a mix of keyed and unkeyed values.
        var all = videos.All(v => v.ChromaKeyColor != null);
        var s = Section("Transparent color", "chroma")
            .Add(new BoolEditor("Key",
                () => videos.Select(v => v.ChromaKeyColor != null).ToList(),
                v => SetPlain(objs, o => o, nameof(VideoObject.ChromaKeyColor), v ? "#00B140" : null, v ? "Transparent Color On" : "Transparent Color Off"))
            { Text = "Make a colour transparent (green screen)", Icon = "Icon.ChromaKey",
                Hint = "The key colour becomes see-through in the course, so a presenter filmed in front of a green or blue screen stands on the slide." });
        if (!all)
        {
            return;
        }
        var editor = s.Add(new ColorEditor("Color", Project.Theme,
            () => videos.Select(static v => v.ChromaKeyColor).ToList(),
            v =>
            {
                // A theme colour reference that does not normalize directly is resolved through
                // the slide's theme first; a value neither form accepts writes nothing.
                var color = ChromaKey.NormalizeColor(v) ?? ChromaKey.NormalizeColor(
                    ProjectThemes.ResolverFor(Project, Slide!).ResolveColor(v));
                if (color != null)
                {
                    SetPlain(objs, o => o, nameof(VideoObject.ChromaKeyColor), color, "Transparent Color");
                }
            }) { AllowNone = false, Icon = "Icon.Colors" });
        editor.Add(new NumberEditor("Tolerance",
            () => videos.Select(v => v.ChromaTolerance).ToList(),
            v => SetPlain(objs, o => o, nameof(VideoObject.ChromaTolerance), ChromaKey.Clamp(v), "Transparent Color Tolerance"))
            { Minimum = 0, Maximum = 100, Step = 1, Decimals = 0, Slider = true, EndGesture = _doc.Undo.SealMerge,
                Hint = "Higher keys out more shades of the colour." });
        editor.Add(new NumberEditor("Soft edge",
            () => videos.Select(v => v.ChromaSoftness).ToList(),
            v => SetPlain(objs, o => o, nameof(VideoObject.ChromaSoftness), ChromaKey.Clamp(v), "Transparent Color Soft Edge"))
            { Minimum = 0, Maximum = 100, Step = 1, Decimals = 0, Slider = true, EndGesture = _doc.Undo.SealMerge,
                Hint = "Fades the border between keyed and kept pixels (hair, motion blur)." })
            .Add(new HeadingEditor("Preview", "The key shows in Preview and the published course; the slide canvas shows the plain video."));
    }
}
