/*
 * Builds the property panel's sections for a 3D model's hotspots, a slide layer or a multi-layer
 * selection, a layout's feedback-layer defaults, a slide (with its layers, responsive settings,
 * layout, transition, notes, root container and project settings) and theme style links. Each
 * Build method opens a section with Section and adds editors. Their getter lambdas read the model
 * when called, and their setters wrap each change in a command passed to Run, or to RunTheme for
 * theme styles. Changes that alter which editors exist, such as choosing or removing a hotspot or
 * any change to the hotspot collection, call QueueRebuild instead of patching editors in place.
 * The hotspot selection (_model3dHotspotId) and the watched hotspot collection
 * (_watchedModel3DHotspots) are fields that outlive each rebuild.
 */
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;
using System.Collections.Specialized;


namespace NortaRo.App.ViewModels.Properties;

public sealed partial class PropertiesViewModel
{
    /// <summary>Returns the fill's color with the given transparency (0–100 %);
    /// fully transparent gives null.</summary>
    public static string? WithTransparency(string? fill, double percent)
    {
        // Input is clamped first, so -10 acts as 0 and 150 acts as 100. At 100 the result is null
        // rather than a color with zero alpha.
        percent = Math.Clamp(percent, 0, 100);
        if (percent >= 100) return null;
        // A null or unparseable fill falls back to white. The parsed fill's own alpha is discarded
        // and replaced by the computed one.
        byte r = 255, g = 255, b = 255;
        if (fill is not null && ColorValue.TryParse(fill, out var pr, out var pg, out var pb, out _))
            (r, g, b) = (pr, pg, pb);
        // Alpha is 255 scaled by the opacity that remains. 25 % gives 255 × 0.75 = 191.25, which
        // rounds to 191. 50 % gives 127.5, which Math.Round's default to-even rounding turns into
        // 128.
        return ColorValue.Format(r, g, b, (byte)Math.Round(255 * (1 - percent / 100)));
    }

    /// <summary>
    /// Id of the hotspot the 3D hotspots section edits. Assigning a different id rebuilds the panel
    /// so the per-hotspot editors switch to it.
    /// </summary>
    public string? Model3DHotspotId
    {
        get => _model3dHotspotId;
        set
        {
            // The equality check stops a repeated assignment of the same id from queueing another
            // rebuild.
            if (_model3dHotspotId == value) return;
            _model3dHotspotId = value;
            QueueRebuild();
        }
    }

    /// <summary>
    /// Keeps a single subscription, to the Hotspots collection of the model being shown, so
    /// hotspots added or removed by any command rebuild the panel.
    /// </summary>
    private void WatchModel3DHotspots(Model3DObject? model)
    {
        var hotspots = model?.Hotspots;
        // When the collection is the one already watched, returning here stops repeated builds
        // from stacking duplicate handlers.
        if (ReferenceEquals(hotspots, _watchedModel3DHotspots)) return;
        // The old handler is removed before switching, so a model that is no longer shown stops
        // triggering rebuilds. A null model leaves nothing watched.
        if (_watchedModel3DHotspots is not null)
            _watchedModel3DHotspots.CollectionChanged -= OnModel3DHotspotsChanged;
        _watchedModel3DHotspots = hotspots;
        if (hotspots is not null)
            hotspots.CollectionChanged += OnModel3DHotspotsChanged;
    }

    private void OnModel3DHotspotsChanged(object? sender, NotifyCollectionChangedEventArgs e) => QueueRebuild();

    /// <summary>
    /// Runs on every build for a 3D model. The watch is refreshed first, so the section stays tied
    /// to the collection it lists.
    /// </summary>
    private void BuildModel3DHotspots(Model3DObject model)
    {
        WatchModel3DHotspots(model);
        var section = Section("3D hotspots", "model3dhotspots");
        // A stale or unset id, for example one whose hotspot was deleted, falls back to the first
        // hotspot, or to null when the list is empty.
        var selected = model.Hotspots.FirstOrDefault(x => x.Id == _model3dHotspotId) ?? model.Hotspots.FirstOrDefault();
        // The field is written rather than the property, so correcting the selection during a
        // build does not queue yet another rebuild.
        _model3dHotspotId = selected?.Id;
        section.Add(new ActionEditor("Hotspots")
        {
            ReadInfo = () => model.Hotspots.Count == 0
                ? "None yet. Use 3D Model > Manage Hotspots and double-click the model to pin one to its surface."
                : $"{model.Hotspots.Count} of 40. Drag a marker on the canvas to move it over the surface.",
            Icon = "Icon.AddHotspot",
            Buttons =
            [
                new ActionButton("Remove hotspot", new RelayCommand(() =>
                {
                    // selected is the hotspot captured when this section was built. The
                    // can-execute lambda below tests the same captured value.
                    if (selected is null) return;
                    // Clearing the id before the rebuild makes the next build pick the first
                    // remaining hotspot.
                    _model3dHotspotId = null;
                    Run(Model3DCommands.RemoveHotspot(model, selected));
                    QueueRebuild();
                }, () => selected is not null), "Icon.Delete"),
            ],
        });
        // With no hotspots, only the info row and its remove button are shown. Every editor below
        // needs a hotspot to bind to.
        if (selected is not { } hotspot) return;

        // Blank labels are listed as "(no title)". Each option's value is the hotspot id, and
        // choosing one goes through Model3DHotspotId, which rebuilds the panel.
        section.Add(new ChoiceEditor("Hotspot",
                model.Hotspots.Select(x => new ChoiceOption(string.IsNullOrWhiteSpace(x.Label) ? "(no title)" : x.Label, x.Id)).ToList(),
                () => [hotspot.Id], v => Model3DHotspotId = (string?)v)
            {
                Icon = "Icon.Marker",
            });
        // The title is trimmed before it is stored, so pasted leading or trailing spaces never
        // reach the label.
        section.Add(new TextEditor("Title", () => [hotspot.Label],
                v => Run(SetPropertyCommand.Create(hotspot, nameof(Model3DHotspot.Label), v.Trim(), "3D Hotspot Title")))
            {
                Icon = "Icon.TextBox",
                Hint = "Bold first line of the label, read by screen readers. Translatable. Write the description on the canvas (click the marker).",
            });
        section.Add(new ChoiceEditor("Open", OpenOnOptions, () => [hotspot.OpenOn],
                v => Run(SetPropertyCommand.Create(hotspot, nameof(Model3DHotspot.OpenOn), (MarkerOpenOn)v!, "3D Hotspot Open")))
            {
                Icon = "Icon.Action",
                Hint = "When the label opens: on click or on hover.",
            });
        section.Add(new ColorEditor("Icon color", Project.Theme, () => [hotspot.IconColor],
                v => Run(SetPropertyCommand.Create(hotspot, nameof(Model3DHotspot.IconColor), v, "3D Hotspot Color")))
            {
                Icon = "Icon.Colors",
            });
        section.Add(new ActionEditor("Icon")
        {
            ReadInfo = () => MarkerIcons.Name(((IMarkerContent)hotspot).IconKey),
            Buttons =
            [
                new ActionButton("Choose icon…", new RelayCommand(() =>
                {
                    // The picker receives the current icon key and color, with a fixed default
                    // color when the hotspot has none. A null result leaves the hotspot unchanged.
                    var key = PickMarkerIcon?.Invoke(((IMarkerContent)hotspot).IconKey, hotspot.IconColor ?? "#2B7DE9");
                    if (key is not null)
                        Run(SetPropertyCommand.Create(hotspot, "Glyph", key, "3D Hotspot Icon"));
                }, () => PickMarkerIcon is not null), "Icon.InsertIcons"),
            ],
            Hint = "Pick the hotspot's icon from the gallery.",
        });
        section.Add(new BoolEditor("Pulse", () => [hotspot.Pulse],
                v => Run(SetPropertyCommand.Create(hotspot, nameof(Model3DHotspot.Pulse), v, "3D Hotspot Pulse")))
            {
                Icon = "Icon.Marker",
                Text = "Pulse until opened",
            });
    }

    /// <summary>
    /// Shows one layer's settings, or a shared header for a multi-layer selection, with inheritance
    /// probes and resets in the single case.
    /// </summary>
    private void BuildLayer(Layer layer)
    {
        // When this layer belongs to a selection of two or more, the header counts the whole
        // selection; otherwise the list holds just this layer. The list only sets the header and
        // the single flag, while the editors below read and write layer itself.
        var layers = _doc.Layers?.SelectedLayers is { Count: > 1 } sel && sel.Contains(layer)
            ? (IReadOnlyList<NortaRo.Core.Model.Layer>)sel
            : [layer];
        var single = layers.Count == 1;
        // The hooks take a property name and return the editor's override probe and reset action.
        // Refresh is passed so the panel can update after a reset.
        var (resolveH, resetH) = LayerDialogs.InheritanceHooks(_doc, layer, Refresh);

        var section = Section(single ? "Layer: " + layer.Name : $"Layers: {layers.Count} selected", "layer");
        // Renaming is offered only for a single layer. After the rename command, the layer rows
        // are refreshed so they show the new name.
        section.Add(!single ? null : new TextEditor("Name", () => [layer.Name],
                v => { Run(SetPropertyCommand.Create(layer, nameof(Layer.Name), v.Trim(), "Rename Layer")); RefreshLayerTabs(); }));
        // For a multi-layer selection the hooks are replaced by functions that return null, so the
        // editors get no override probe and no reset action.
        var resolveBg = single ? resolveH : (string _) => null;
        var resetBg = single ? resetH : (string _) => null;
        section.Add(new ColorEditor("Background", Project.Theme, () => [layer.Background],
                v => Run(SetPropertyCommand.Create(layer, nameof(Layer.Background), v, "Layer Background")))
            {
                // The hint depends on how the layer presents: a dialog falls back to its default
                // dim, while other layers show the base layer through.
                AllowAlpha = true,
                Hint = layer.Presentation == LayerPresentation.Dialog
                    ? "Fill behind this layer's objects. None = the dialog's default dim"
                    : "Fill behind this layer's objects, over the whole slide. None = see-through (the base layer shows)",
                OverrideProbe = resolveBg("Background"),
                ResetAction = resetBg("Background"),
            })
           .Add(new BoolEditor("Other layers", () => [layer.HideOtherLayers],
                v => Run(SetPropertyCommand.Create(layer, nameof(Layer.HideOtherLayers), v, "Layer Visibility")))
            {
                OverrideProbe = resolveBg("HideOtherLayers"),
                ResetAction = resetBg("HideOtherLayers"),
                Text = "Hide other slide layers",
            })
           .Add(new BoolEditor("Base objects", () => [layer.HideBaseObjects],
                v => Run(SetPropertyCommand.Create(layer, nameof(Layer.HideBaseObjects), v, "Layer Visibility")))
            {
                OverrideProbe = resolveBg("HideBaseObjects"),
                ResetAction = resetBg("HideBaseObjects"),
                Text = "Hide objects on the base layer",
            })
           .Add(new BoolEditor("Base clicks", () => [layer.PreventBaseClicks],
                v => Run(SetPropertyCommand.Create(layer, nameof(Layer.PreventBaseClicks), v, "Layer Input")))
            {
                OverrideProbe = resolveBg("PreventBaseClicks"),
                ResetAction = resetBg("PreventBaseClicks"),
                Text = "Prevent clicking on the base layer",
            })
           .Add(new BoolEditor("Base timeline", () => [layer.PauseBaseTimeline],
                v => Run(SetPropertyCommand.Create(layer, nameof(Layer.PauseBaseTimeline), v, "Layer Timeline")))
            {
                OverrideProbe = resolveBg("PauseBaseTimeline"),
                ResetAction = resetBg("PauseBaseTimeline"),
                Text = "Pause timeline of base layer",
            });
    }

    /// <summary>Slide defaults that apply to every feedback layer: how the box presents
    /// and what its effects do when true.</summary>
    private void BuildFeedbackLayerDefaults(SlideLayout layout)
    {
        // A slide without stored defaults shows the values of a newly created layer. Edits are
        // saved on the layout through LayerInheritance.SetDefault instead of being written to this record.
        var d = layout.LayerDefaults ?? LayerDefaults.From(new Layer());
        // The info row counts layers on every slide whose LayoutId equals this layout's id. For
        // example, three slides that each hold one such layer give "3 feedback layers". When the
        // layout has no defaults, the row shows a fixed message instead.
        var section = Section("Feedback layers", "layer")
            .Add(new ActionEditor("Layers") { ReadInfo = () => LayerDefaultsInfo(layout)})
            .Add(new ChoiceEditor("Present as", ChoiceEditor.EnumOptions<LayerPresentation>(), () => [d.Presentation],
                v => Run(LayerInheritance.SetDefault(Project, layout, nameof(LayerDefaults.Presentation), (LayerPresentation)v!))));
        // Every setter below hands its property name and value to LayerInheritance.SetDefault,
        // which saves the value on the layout.
        section.Add(new ColorEditor("Background", Project.Theme, () => [d.Background],
                v => Run(LayerInheritance.SetDefault(Project, layout, nameof(LayerDefaults.Background), v)))
            {
                AllowAlpha = true,
                Hint = "None = see-through (a dialog shows its default dim)",
            })
           .Add(new BoolEditor("Other layers", () => [d.HideOtherLayers], v => Run(LayerInheritance.SetDefault(Project, layout, nameof(LayerDefaults.HideOtherLayers), v)))
            {
                Text = "Hide other slide layers",
            })
           .Add(new BoolEditor("Base objects", () => [d.HideBaseObjects], v => Run(LayerInheritance.SetDefault(Project, layout, nameof(LayerDefaults.HideBaseObjects), v)))
            {
                Text = "Hide objects on the base layer",
            })
           .Add(new BoolEditor("Base clicks", () => [d.PreventBaseClicks], v => Run(LayerInheritance.SetDefault(Project, layout, nameof(LayerDefaults.PreventBaseClicks), v)))
            {
                Text = "Prevent clicking on the base layer",
            })
           .Add(new BoolEditor("Base timeline", () => [d.PauseBaseTimeline], v => Run(LayerInheritance.SetDefault(Project, layout, nameof(LayerDefaults.PauseBaseTimeline), v)))
            {
                Text = "Pause timeline of base layer",
            })
           .Add(new BoolEditor("At end", () => [d.HideAtEnd], v => Run(LayerInheritance.SetDefault(Project, layout, nameof(LayerDefaults.HideAtEnd), v)))
            {
                Text = "Hide slide layer when timeline finishes",
            })
           .Add(new BoolEditor("Dim", () => [d.DimBackground], v => Run(LayerInheritance.SetDefault(Project, layout, nameof(LayerDefaults.DimBackground), v)))
            {
                Text = "Dim the slide behind a dialog",
            });
    }

    /// <summary>How many feedback layers follow the layout's defaults, or that it has none yet.</summary>
    private string LayerDefaultsInfo(SlideLayout layout) => layout.LayerDefaults is null
        ? "Feedback layers keep their own options. Change one below to give it to every layer that follows this layout"
        : $"{Project.AllSlides().SelectMany(s => s.Layers).Count(l => l.LayoutId == layout.Id)} feedback layers follow these options unless changed on the layer";

    /// <summary>Shows a renamed layer's new name on the layer rows.</summary>
    private void RefreshLayerTabs()
    {
        // Rows read the layer's name when refreshed, so a rename in the panel appears on the layer
        // rows.
        foreach (var row in _doc.Layers.Rows) row.Refresh();
    }

    private void BuildSlide(Slide slide)
    {
        // Feedback defaults are shown only while a layout is open in a master session and its
        // master is of the Feedback kind.
        var master = _doc.MasterSession?.Layout;
        if (master is not null
            && Project.FindMasterOf(master) is { Kind: MasterKind.Feedback } fb)
            BuildFeedbackLayerDefaults(master);
        // A derived layer of this slide is the active one: show its settings too.
        if (_doc.ActiveLayer is { IsBase: false } active && slide.Layers.Contains(active))
            BuildLayer(active);
        // The base settings of the slide itself. Each later Section call opens a further group for
        // this slide.
        var section = Section("Slide", "slide")
           .Add(new TextEditor("Title", () => [slide.Name], v => Run(SetPropertyCommand.Create(slide, nameof(Slide.Name), v, "Rename Slide"))))
           .Add(new ColorEditor("Background", Project.Theme, () => [slide.Background], v => Run(SetPropertyCommand.Create(slide, nameof(Slide.Background), v, "Change Background")))
            {
                Hint = "None = theme background",
            })
           .Add(new ChoiceEditor("Advance", ChoiceEditor.EnumOptions<SlideAdvance>(a => a == SlideAdvance.ByUser ? "By user" : "Automatically",
                a => a == SlideAdvance.ByUser ? "Icon.Pause" : "Icon.Play"), () => [slide.Advance], v => Run(SetPropertyCommand.Create(slide, nameof(Slide.Advance), v, "Change Advance")))
            {
                Segmented = true,
                Hint = "By user waits for Next; Automatically moves on when the timeline ends",
            })
            .Add(new BoolEditor("Menu", () => [slide.ShowInMenu], v => Run(SetPropertyCommand.Create(slide, nameof(Slide.ShowInMenu), v, "Show in Menu")))
            {
                Text = "Show in player menu",
            })
            .Add(new TextEditor("Menu title", () => [slide.MenuTitle],
                    v => Run(SetPropertyCommand.Create(slide, nameof(Slide.MenuTitle),
                        string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Change Menu Title")))
            {
                // A blank menu title is stored as null rather than as spaces, so the placeholder
                // reminds that the slide title is used.
                Placeholder = "Same as the slide title",
                Hint = "Text shown in the player menu instead of the slide title",
            })
           .Add(new NumberEditor("Duration", () => [slide.BaseLayer.Duration], v => Run(SetPropertyCommand.Create(slide.BaseLayer, nameof(Layer.Duration), Math.Max(0.1, v), "Change Slide Duration")))
            {
                Unit = "s",
                Step = 0.5,
                Minimum = 0.1,
                Decimals = 2,
            });
        // The responsive section appears only for responsive projects. Its last two rows edit
        // project-wide ResponsiveSettings rather than the slide.
        if (IsResponsive)
        {
            Section("Responsive", "responsive").Add(new ChoiceEditor("Height", new[]
                {
                    new ChoiceOption("Grows", SlideHeightMode.Content),
                    new ChoiceOption("Fits viewport", SlideHeightMode.Viewport),
                }, () => [slide.HeightMode], v => Run(SetPropertyCommand.Create(slide, nameof(Slide.HeightMode), v, "Change Slide Height")))
            {
                Segmented = true,
                Hint = "Grows: the page scrolls. Fits viewport: at most the window height, content scrolls inside",
            })
            .Add(new BoolEditor("Landscape phone", () => [Project.Responsive.ShortLandscapeAsMobile],
                    v => Run(SetPropertyCommand.Create(Project.Responsive, nameof(ResponsiveSettings.ShortLandscapeAsMobile), v, "Short Landscape As Mobile")))
            {
                Text = "Treat short landscape screens as Mobile",
            })
            .Add(new NumberEditor("Min font size", () => [Project.Responsive.MinFontSize],
                    v => Run(SetPropertyCommand.Create(Project.Responsive, nameof(ResponsiveSettings.MinFontSize), Math.Max(6, v), "Minimum Font Size")))
            {
                // Values under 6 are raised to 6 before the command runs, so typing 4 stores 6.
                Unit = "px",
                Minimum = 6,
                Decimals = 0,
                Hint = "Fluid text never goes below this; smaller text is flagged in Issues",
            });
        }
        BuildSlideLayout(slide);
        // Transition is replaced as a whole through a with-expression, so each edit is a single
        // property command on Slide.Transition. Negative durations become 0.
        Section("Transition", "transition")
           .Add(new ChoiceEditor("Effect", ChoiceEditor.EnumOptions<TransitionKind>(), () => [slide.Transition.Kind],
                v => Run(SetPropertyCommand.Create(slide, nameof(Slide.Transition), slide.Transition with { Kind = (TransitionKind)v!}, "Change Transition"))))
           .Add(new NumberEditor("Duration", () => [slide.Transition.Duration],
                v => Run(SetPropertyCommand.Create(slide, nameof(Slide.Transition), slide.Transition with { Duration = Math.Max(0, v) }, "Change Transition")))
            {
                Unit = "s",
                Step = 0.1,
                Minimum = 0,
            });
        Section("Notes", "notes")
           .Add(new TextEditor("Notes", () => [slide.Notes], v => Run(SetPropertyCommand.Create(slide, nameof(Slide.Notes), v, "Edit Notes")))
            {
                MultiLine = true,
                Placeholder = "Author notes",
            });
        if (IsResponsive && slide.ResponsiveRoot is { } root)
        {
            // Page layout: the invisible root container that flows all of
            // this slide's top-level objects on a phone or tablet export.
            SlideObject[] r = [root];
            // The helpers take the array r as their object list, so the root container is edited
            // like a selected container. Gap offers spacing presets from the current course theme.
            Section("Page layout (root container)", "root")
               .Add(EnumChoice<LayoutDirection>(r, "Direction", nameof(ContainerObject.Direction), null,
                    d => d == LayoutDirection.Row ? "Icon.FlowRow" : "Icon.FlowColumn"))
               .Add(WithPresets(Num(r, "Gap", nameof(ContainerObject.Gap), "px", 1, 0), TokenChips.Spacing(CurrentCourseTheme)))
               .Add(InsetsProp(r, "Padding", nameof(ContainerObject.Padding)))
               .Add(EnumChoice<JustifyContent>(r, "Justify", nameof(ContainerObject.Justify)))
               .Add(EnumChoice<AlignItems>(r, "Align items", nameof(ContainerObject.AlignItems), null, null, true))
               .Add(ColorProp(r, "Fill", nameof(ContainerObject.Fill)));
        }
        // Width and height are each raised to at least 100, so entering 50 stores 100.
        Section("Project", "project")
           .Add(new TextEditor("Title", () => [Project.Title], v => Run(SetPropertyCommand.Create(Project, nameof(Project.Title), v, "Rename Project"))))
           .Add(new TextEditor("Author", () => [Project.Author], v => Run(SetPropertyCommand.Create(Project, nameof(Project.Author), v, "Change Author"))))
           .Add(new PairEditor("Slide size", "W", new NumberEditor("W", () => [Project.SlideWidth],
                   v => Run(SetPropertyCommand.Create(Project, nameof(Project.SlideWidth), Math.Max(100, v), "Slide Size")))
           {
               Decimals = 0,
           }, "H", new NumberEditor("H", () => [Project.SlideHeight],
                   v => Run(SetPropertyCommand.Create(Project, nameof(Project.SlideHeight), Math.Max(100, v), "Slide Size")))
           {
               Decimals = 0,
           }));
    }

    /// <summary>
    /// Theme that applies to the current Slide, used for spacing presets in the root container
    /// section.
    /// </summary>
    private CourseTheme CurrentCourseTheme => ProjectThemes.ThemeFor(Project, Slide);

    /// <summary>
    /// Theme-level edits go through ExecuteTheme instead of Run. The undo stack's merge is sealed
    /// after each one, so the next edit starts fresh.
    /// </summary>
    private void RunTheme(IModelCommand cmd)
    {
        _doc.ExecuteTheme(cmd);
        _doc.Undo.SealMerge();
    }

    /// <summary>
    /// Shows theme style links for the selected objects of a slide, along with actions that reset
    /// or unlink them.
    /// </summary>
    private void BuildStyle(Slide slide, IReadOnlyList<NortaRo.Core.Model.SlideObject> objs)
    {
        var theme = ProjectThemes.ThemeFor(Project, slide);
        var section = Section("Style", "style");

        // "None" carries a null value. The setter maps any non-string value to null, which unlinks
        // the style.
        var styles = new List<ChoiceOption>
        {
            new("None", null),
        };
        styles.AddRange(theme.Formats.ShapeStyles.Select(s => new ChoiceOption(s.Name, s.Id)));
        // Links one shape style to all selected objects (or none, to unlink).
        // Describing a link in Properties: the style it ties to and how deep
        // its current effect reaches — so you can see, and undo, what a link is.
        (string? style, int diverged) LinkInfo(string? id)
        {
            // Returns the style name, or null when the id is null or unknown, plus the number of
            // selected objects with any overridden property. Only the name is read below.
            if (id is null) return (null, 0);
            var s = theme.Formats.ShapeStyles.FirstOrDefault(t => t.Id == id);
            int n = objs.Count(o => o.OverriddenProps is { Count: > 0 });
            return (s?.Name, n);
        }

        // The getter yields one value per selected object, so a mixed selection reads as several
        // values.
        section.Add(new ChoiceEditor("Shape style", styles, () => [.. objs.Select(o => (object?)o.ShapeStyleId)],
            v => RunTheme(StyleCommands.SetShapeStyle(Project, slide, objs, v is string k ? k : null, "Shape Style")))
        {
            Hint = "A theme style (fill, line, radius). Changing the theme's colors or effects restyles every object using it; editing a property here keeps it local until reset",
            Searchable = true,
        });

        // The text style row is hidden as soon as any selected object is a group container.
        if (objs.All(o => o is not ContainerObject { IsGroup: true }))
        {
            var textStyles = new List<ChoiceOption>
            {
                new("None", null),
            };
            textStyles.AddRange(theme.TextStyles.Styles.Select(s => new ChoiceOption(s.Name, s.Id)));
            section.Add(new ChoiceEditor("Text style", textStyles, () => [.. objs.Select(o => (object?)o.TextStyleId)],
                v => RunTheme(StyleCommands.SetTextStyle(theme, objs, v is string k ? k : null, "Text Style")))
            {
                Hint = "Applies the theme text style (heading font, size, weight, color) to the text",
                Searchable = true,
            });
        }

        // Reset property overrides to the linked style —
        // or snap the linked attribute back for every object at once.
        var actions = new List<ActionButton>();
        // An object takes a shape format when the Fill overridable property applies to it, checked
        // by TakesShapeFormat at the end of this method.
        if (objs.Any(TakesShapeFormat))
        {
            actions.Add(new ActionButton("Reset to style", new RelayCommand(() => RunTheme(StyleCommands.ResetToShapeStyle(Project, slide, objs))), null));
            actions.Add(new ActionButton("Unlink style", new RelayCommand(() => RunTheme(StyleCommands.UnlinkShapeStyle(Project, slide, objs))), null));
        }
        if (objs.All(o => o is not ContainerObject { IsGroup: true }))
        {
            if (objs.Any(o => o.SupportsText))
            {
                // Finds the first text style id among objects that have one and applies it to
                // every object that has one. For example, A (h1), B (none) and C (body) leave A
                // and C on h1, with B untouched.
                actions.Add(new ActionButton("Reset text to style", new RelayCommand(() => RunTheme(StyleCommands.SetTextStyle(theme,
                    objs.Where(o => o.TextStyleId is not null).ToList(), objs.FirstOrDefault(o => o.TextStyleId is not null)?.TextStyleId, "Reset Text to Style"))), null));
                // Unlinking passes null for every selected object, including those with no text
                // style.
                actions.Add(new ActionButton("Unlink text style", new RelayCommand(() => RunTheme(StyleCommands.SetTextStyle(theme, objs, null, "Unlink Text Style"))), null));
            }
        }
        // Offered when at least one selected object is a layout placeholder.
        if (objs.Any(o => o.PlaceholderIdx is not null))
            actions.Add(new ActionButton(
                "Reset to layout",
                new RelayCommand(() => RunTheme(StyleCommands.ResetPlaceholders(Project, slide, objs))),
                null));
        if (actions.Count > 0)
        {
            var layoutName = Project.FindLayout(slide.LayoutId)?.Name;
            // The info line joins its parts with " · " in this order: the layout name or "no
            // layout", then the shape style for a single shape-format object, then each
            // placeholder's matches/changed state, then the text style for a single text object
            // with non-empty text. Null parts are dropped.
            section.Add(new ActionEditor("Links")
            {
                Buttons = actions,
                ReadInfo = () => string.Join(" · ", objs
           .Where(o => o.PlaceholderIdx is not null)
           .Select(o => $"{o.Name}: {(o.OverriddenProps is not { Count: > 0 } ? "matches" : "changed")}")
           .Prepend(objs.Count == 1 && TakesShapeFormat(objs[0]) ? $"Shape style {LinkInfo(objs[0].ShapeStyleId).style ?? "none"}" : null)
           .Prepend(layoutName is { } l ? $"{l} layout" : "no layout")
           .Append(objs is [{ Kind: "text", Text.PlainText.Length: not 0 }] && objs[0].SupportsText ? $"Text style {theme.TextStyles.Styles.FirstOrDefault(t => t.Id == objs[0].TextStyleId)?.Name ?? "none"}" : null)
           .Where(s => s is not null)),
            });
        }
        if (section.Editors.Count == 0) Sections.Remove(section);

        // An object takes a shape format when the styled fill applies to it.
        static bool TakesShapeFormat(NortaRo.Core.Model.SlideObject o) => OverridableProperties.Get(nameof(NortaRo.Core.Model.SlideObject.Fill)).AppliesTo(o);
    }
}
