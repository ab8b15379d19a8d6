using System.Globalization;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Core.Theming;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;

namespace NortaRo.App.ViewModels;

/// <summary>The main window view model: document, selection, tool state and commands.</summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    public IReadOnlyList<ShapeCommandItem> ChangeShapeItems =>
        _changeShapeItems ??= (from g in ShapeGallery where g.Name != RecentShapesTitle from i in g.Items where i.Filled select new ShapeCommandItem(i.Key, i.Name, i.Glyph, i.Filled, g.Name, ChangeShapeCommand)).ToList();

    public bool CanChangeShape => Document is not null && Document.Selection.Items.Any(IsChangeable);

    public bool IsTextCapableSelection => Document?.Selection.Primary is { SupportsText: true };

    /// <summary>
    /// Freeforms and open shapes are left out, so Change Shape only swaps one closed outline for
    /// another.
    /// </summary>
    static bool IsChangeable(SlideObject o) => o is ShapeObject { Shape: not ShapeKind.Freeform } s && ShapeLibrary.Get(s.Shape).IsClosed;

    IReadOnlyList<ShapeStyleItem> SwatchItems(Func<NortaRo.Core.Theming.CourseTheme, IReadOnlyList<ShapeStyleSwatch>> gallery, Func<ShapeStyleSwatch, string> print, ref IReadOnlyList<ShapeStyleItem>? items, ref string? key)
    {
        // Without a document the cached list is kept, or an empty list is cached if there is none.
        if (Document is not { } doc) return items ??= [];
        var swatches = gallery(ProjectThemes.ThemeFor(doc.Project, doc.CurrentSlide));
        // The fingerprint joins the printed swatches with "|", so the cached items are rebuilt
        // only when the theme's swatches print differently, and the same item instances survive
        // between reads otherwise.
        var fingerprint = string.Join("|", swatches.Select(print));
        if (items is null || fingerprint != key)
        {
            key = fingerprint;
            items = swatches.Select(s => new ShapeStyleItem(s, ApplyShapeStyleSwatchCommand, PreviewShapeStyle)).ToList();
        }
        return items;
    }

    /// <summary>The group gallery: every named style, on every selection, whatever it is (text excepted).</summary>
    public IReadOnlyList<ShapeStyleItem> ShapeStyleItems => SwatchItems(ShapeStyleGallery.Build, s => $"{s.PreviewFill};{s.PreviewStroke};{s.PreviewText}", ref _shapeStyleItems, ref _shapeStyleKey);

    /// <summary>A picture's look: the picture frames (and nothing that would clobber a picture's own fill).</summary>
    public IReadOnlyList<ShapeStyleItem> PictureStyleItems => SwatchItems(ShapeStyleGallery.PictureFrames, s => s.PreviewStroke, ref _pictureStyleItems, ref _pictureStyleKey);

    void RaiseFormatTab()
    {
        foreach (var p in new[] { nameof(CanChangeShape), nameof(CanMergeShapes), nameof(CanEditPoints), nameof(IsEditingPoints),
            nameof(IsTextCapableSelection), nameof(ShapeStyleItems), nameof(PictureStyleItems), nameof(WordArtItems) })
            OnPropertyChanged(p);
    }
    [RelayCommand]
    void ApplyShapeStyleSwatch(object? parameter)
    {
        // Any live preview is reverted first, so the committed steps are computed from the real
        // properties and not from the previewed ones.
        EndStylePreview();
        if ((parameter is ShapeStyleItem i ? i.Swatch : parameter as ShapeStyleSwatch) is not { } s || Document is null || Document.Selection.IsEmpty) return;
        var steps = ShapeStyleSteps(s, Document.Selection.Items.ToList());
        using (Document.Undo.BeginTransaction("Shape Style " + s.Name))
            foreach (var step in steps) Document.Execute(step);
        // Sealing after the transaction stops the next edit from merging into this paint, so undo
        // removes the style as a step of its own.
        Document.Undo.SealMerge();                   // a fresh paint is a fresh undo step, never the last layout edit's merge
        StatusText = "Shape style: " + s.Name;
    }

    /// <summary>The steps that paint a swatch on the objects, written at the breakpoint being edited.</summary>
    List<IModelCommand> ShapeStyleSteps(ShapeStyleSwatch s, List<SlideObject> objs)
    {
        var doc = Document!; var bp = doc.EditBreakpoint;
        // Picture Styles swatches write only stroke and stroke width; every other group also
        // writes the fill.
        var writeFill = s.Group != "Picture Styles";   // a picture's own fill stays; its frame is stroke / shadow / reflection
        // Each write is made for the object's current state at the edit breakpoint, and the null
        // fill entries are dropped by OfType.
        var paint = objs.SelectMany(o => new[] { writeFill ? EditorCommands.Write(o, nameof(ShapeObject.Fill), s.Fill, bp, doc.StateFor(o)) : null,
            EditorCommands.Write(o, nameof(ShapeObject.Stroke), s.Stroke, bp, doc.StateFor(o)),
            EditorCommands.Write(o, nameof(ShapeObject.StrokeWidth), s.StrokeWidth, bp, doc.StateFor(o)) })
            .OfType<PropertyWrite>().ToList();
        var steps = new List<IModelCommand> { new PropertyBatchCommand("Shape Style", paint) };
        var looks = new List<IModelCommand>();   // line style + effects
        foreach (var o in objs)
        {
            // Line style
            var oldState = doc.StateFor(o);
            // The dash is written only when it differs, so an unchanged object adds no step for
            // it.
            if (StateLook.StrokeDashFor(o, oldState) != s.Dash)
                looks.Add(StateLook.SetStrokeDash(o, oldState, s.Dash));
            // Effects: the effects to edit for this object's state, plus the command that creates them when needed
            var stateFx = StateLook.EffectsToEdit(o, oldState, out var fresh);
            // When the object's state has no effects yet, the command that creates them is queued
            // before the writes that edit them.
            if (fresh is not null) looks.Add(fresh);
            looks.Add(Fx(stateFx, nameof(ObjectEffects.Shadow), s.HasShadow));
            // Without a shadow only the Shadow flag is written; blur, distance, angle and opacity
            // keep their old values.
            if (s.HasShadow)
            {
                looks.Add(Fx(stateFx, nameof(ObjectEffects.ShadowBlur), s.ShadowBlur));
                looks.Add(Fx(stateFx, nameof(ObjectEffects.ShadowDistance), s.ShadowDistance));
                // Angle = straight down
                looks.Add(Fx(stateFx, nameof(ObjectEffects.ShadowAngle), 90d));
                looks.Add(Fx(stateFx, nameof(ObjectEffects.ShadowOpacity), s.ShadowOpacity));
            }
        }
        // An empty looks list adds no composite, so the result is never shorter than the single
        // property batch.
        if (looks.Count > 0) steps.Add(new CompositeCommand("Shape Style", looks));
        // a preset's style recolours the TEXT too: every letter touched turns that colour
        if (s.TextColor is { } tc && RichTextEditing.Format(objs, doc.StateFor, t => RichTextEditing.MapRuns(t, r => r with { Color = tc }), "Shape Style") is { } textCmd) steps.Add(textCmd);
        return steps;
    }

    public ShapeStyleItem? PreviewedStyle => _stylePreview?.Item1;

    /// <summary>Wear the style's look on the selection without committing: the steps run directly, outside the undo history; ending the preview undoes them.</summary>
    public void PreviewShapeStyle(ShapeStyleItem? item)
    {
        // Hovering over the same item again keeps the running preview instead of undoing and
        // repainting it.
        if (ReferenceEquals(item, PreviewedStyle)) return;
        EndStylePreview();
        // A locked object anywhere in the selection cancels the whole preview rather than
        // previewing on only part of it.
        if (item is null || Document is not { } doc || doc.Selection is not { IsEmpty: false } || doc.Selection.Items.Any(o => o.Locked)) return;
        var composite = new CompositeCommand("Shape Style Preview", ShapeStyleSteps(item.Swatch, doc.Selection.Items.ToList()));
        // Running the composite outside Document.Execute keeps the preview out of the undo
        // history; EndStylePreview must undo exactly this instance, which is why it is kept in
        // _stylePreview.
        composite.Execute();                          // direct: undo and the modified flag never see it
        _stylePreview = (item, composite);
    }
    /// <summary>Revert a live preview. Safe when nothing is previewed.</summary>
    public void EndStylePreview()
    {
        if (_stylePreview is not { } preview) return;
        _stylePreview = null;
        // The field is cleared before Undo runs, so anything the undo raises that calls back into
        // the preview sees no preview and cannot revert it twice.
        preview.Item2.Undo();
    }
    [RelayCommand]
    void ChangeShape(string? key)
    {
        // The target kind must also be closed, so the result stays within what IsChangeable
        // accepts.
        if (Document is null || key is null || ShapePresets.Find(key) is not { } preset || !ShapeLibrary.Get(preset.Kind).IsClosed) return;
        var targets = Document.Selection.Items.Where(IsChangeable).Cast<ShapeObject>().ToList();
        if (targets.Count == 0) return;
        // the new kind drops the old adjustments and any freeform geometry
        var steps = targets.SelectMany(s => new IModelCommand[] { SetPropertyCommand.Create(s, nameof(ShapeObject.Shape), preset.Kind), SetPropertyCommand.Create(s, nameof(ShapeObject.Adjust), null), SetPropertyCommand.Create(s, nameof(ShapeObject.Freeform), null) }).ToList();
        Document.Execute(new CompositeCommand("Change Shape", steps));
        Document.Undo.SealMerge();
        StatusText = "Changed to " + preset.Name;
        OnPropertyChanged(nameof(CanChangeShape));
    }

    [RelayCommand]
    void SetTransparency(string? percent)
    {
        if (!double.TryParse(percent, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return;
        // The value is clamped to 0-100 first, so "150" gives opacity 0 and "-5" gives opacity
        // 100.
        SelOpacity = 100 - Math.Clamp(value, 0, 100);   // "75% transparent" -> opacity 25; the same writes the image slider makes
    }
    [RelayCommand]
    void ConvertToFreeformQuestion(string? kind)
    {
        if (Document?.CurrentSlide is not { } slide) return;
        // A responsive slide keeps its columns: the question joins the root column.
        var root = slide.Mode == SlideLayoutMode.Responsive ? slide.ResponsiveRoot : null;
        if (slide.Mode == SlideLayoutMode.Responsive && root is null) { StatusText = "This responsive slide has no root column"; return; }
        // "slide:x" fills the WHOLE slide with the question, from the slide-wide gallery (else the selection makes the answer choices).
        bool forSlide = kind?.StartsWith("slide:", StringComparison.Ordinal) == true;
        // Removes the six characters of "slide:", so "slide:many" continues as "many".
        if (forSlide) kind = kind![6..];
        // On a responsive slide the root itself and containers are never choices, and only objects
        // under the root count.
        var picks = forSlide ? [] : FreeformQuestion.Choosable((root is null
            ? Document.Selection.Items.Where(o => slide.AllObjects().Contains(o))
            : Document.Selection.Items.Where(o => !ReferenceEquals(o, root) && o is not ContainerObject && root.SelfAndDescendants().Contains(o))).ToList());
        // With no usable selection, or in slide mode, the candidates come from the whole slide.
        if (picks.Count == 0) picks = FreeformQuestion.WholeSlide(slide);
        // A responsive slide is passed as null, so the builders never place anything on it
        // themselves.
        var rootSlide0 = root is null ? slide : null;   // only a free-layout slide is handed to the builders
        double w = Document.Project.SlideWidth, h = Document.Project.SlideHeight;
        QuizQuestionObject? q;
        TextBoxObject? hotspot = null;
        string statusText;
        switch (kind)
        {
            case "dragdrop":
                if (picks.Count < 2) { StatusText = "The slide needs two or more objects (drag items and drop targets) to make a drag and drop question"; return; }
                q = FreeformQuestion.CreateDragDrop(picks, w, h, rootSlide0);
                var spec = q?.Spec; statusText = spec is not null ? $"Freeform drag and drop: {spec.DragItems.Count} drag items onto {spec.DropTargets.Count} drop targets (change the pairs in the form)" : "";
                break;
            case "hotspot":
                if (picks.Count == 0) { StatusText = "Select the picture or objects the learner clicks on"; return; }
                if (root is not null) { q = FreeformQuestion.CreateObjectHotspot(picks); statusText = $"Freeform hotspot: the {picks.Count} selected object(s) are the areas ('{picks[0].Name}' is correct; change it in the form)"; break; }
                if (FreeformQuestion.CreateHotspot(picks, w, h, rootSlide0) is not { } made) return;
                q = made.Item1; hotspot = made.Item2; statusText = $"Freeform hotspot over {picks.Count} object(s): draw, move and size the areas on the slide";
                break;
            case "textentry":
                q = FreeformQuestion.CreateTextEntry(picks, w, h, rootSlide0);
                if (q is null) { StatusText = "Select a Text Entry field on the slide (Insert > Input > Text Entry)"; return; }
                statusText = "Freeform text entry: type the accepted answers in the form";
                break;
            default:
                if (picks.Count < 2) { StatusText = "Select two or more objects on the slide to make them the answer choices"; return; }
                q = FreeformQuestion.Create(picks, many: kind == "many", w, h, rootSlide0);
                statusText = $"Freeform question: {picks.Count} objects are the choices ('{picks[0].Name}' is correct; change it in the form)";
                break;
        }
        if (q is null) return;
        if (root is not null)
        {
            ResponsiveQuestionLayout.FillAndHug(q);
            // The question is inserted right after the last root child that is a pick or holds
            // one; with no such child it goes at the end.
            var insertAt = root.Children.Select((c, i) => (c, i)).Where(x => picks.Any(p => ReferenceEquals(p, x.c) || (x.c is ContainerObject z && z.SelfAndDescendants().Contains(p)))).Select(x => x.i).DefaultIfEmpty(root.Children.Count - 1).Max() + 1;
            using (Document.Undo.BeginTransaction("Convert to Freeform"))
            {
                Document.Execute(new InsertItemCommand<SlideObject>(root.Children, q, insertAt, "Convert to Freeform"));
                // Regeneration runs inside the same transaction, so one undo removes the question
                // and the regenerated slide.
                if (QuestionSlideGenerator.Regenerate(slide, q, Document.Project) is { } rs2) Document.Execute(rs2);
            }
            Document.Selection.Select(q);
            OnPropertyChanged(nameof(HasQuestion));
            StatusText = statusText;
            return;
        }
        // First throws when no layer holds picks[0]; the question goes onto the layer of the first
        // pick.
        Layer fl = slide.AllLayers().First(l => l.AllObjects().Contains(picks[0]));    // stack it above the picked objects
        using (Document.Undo.BeginTransaction("Convert to Freeform"))
        {
            Document.Execute(new InsertItemCommand<SlideObject>(fl.Objects, q, -1, "Convert to Freeform"));
            // The hotspot box goes in after the question, so it is stacked above it.
            if (hotspot is not null) Document.Execute(new InsertItemCommand<SlideObject>(fl.Objects, hotspot, -1, "Convert to Freeform"));   // its blue outline over it
            if (QuestionSlideGenerator.Regenerate(slide, q, Document.Project) is { } rs) Document.Execute(rs);
        }
        Document.Selection.Select(q);
        OnPropertyChanged(nameof(HasQuestion));
        StatusText = statusText;
    }

    /// <summary>Add the missing drag and drop states to the selected question's drag items and drop targets.</summary>
    [RelayCommand]
    void AddDragDropStates()
    {
        if (Document is not { CurrentSlide: { } slide } || Document.Selection.Primary is not QuizQuestionObject q) return;
        // The count is taken before AddDropStates runs, so the status reports how many states were
        // missing.
        int missing = FreeformParts.MissingDropStates(slide, q).Count;
        var add = FreeformParts.AddDropStates(slide, q);
        if (add is null) { StatusText = "Every drag item and drop target already has its drag and drop states"; return; }
        Document.Execute(add);
        StatusText = $"Added {missing} drag and drop state(s): change their look in the States panel";
    }

    /// <summary>
    /// The stage's canvas. Re-assigning moves the drawing handler from the old canvas to the new one.
    /// </summary>
    public IFreeformCanvas? FreeformCanvas
    {
        get => _freeformCanvas;
        set
        {
            // Assigning the same canvas again returns early, which keeps the handler attached
            // exactly once.
            if (ReferenceEquals(_freeformCanvas, value)) return;   // never detach + re-attach the same canvas
            if (_freeformCanvas is not null) _freeformCanvas.FreeformDrawn -= OnFreeformDrawn;
            _freeformCanvas = value;
            if (value is not null) value.FreeformDrawn += OnFreeformDrawn;
        }
    }

    /// <summary>Begin a freeform attempt; false if the key is not one of this workflow's tools.</summary>
    bool StartFreeformTool(string key)
    {
        var mode = string.Equals(key, FreeformToolKey, StringComparison.OrdinalIgnoreCase) ? FreeformTool.Freeform
            : string.Equals(key, ScribbleToolKey, StringComparison.OrdinalIgnoreCase) ? FreeformTool.Scribble : FreeformTool.None;
        // Returning false passes the key on to the generic tools.
        if (mode is FreeformTool.None) return false;                    // not a freeform key: the generic tools own the ribbon
        // With no slide or no canvas the key is still taken, so no other tool acts on it.
        if (Document?.CurrentSlide is null || _freeformCanvas is null) return true;   // nothing to draw on: the key is taken, nothing happens
        _freeformCanvas.FreeformTool = mode;
        StatusText = mode is FreeformTool.Freeform
            ? "Freeform: click for corners, drag for free lines; click the start point to close, double-click, Enter or Esc to finish"
            : "Scribble: drag to draw; end on the start point for a closed shape";
        return true;
    }

    /// <summary>The canvas finished a drawing: it joins the slide as a freeform shape.</summary>
    void OnFreeformDrawn(object? sender, FreeformDrawing d) => AddFreeformShape(d.Points.Select(p => new PointD(p.X, p.Y)).ToList(), d.Closed, d.Tool is FreeformTool.Scribble, d.Corners);
}
