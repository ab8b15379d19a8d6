using System.IO.Compression;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Services.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Core.Templates;
using NortaRo.Wpf.Rendering;
using System.Windows.Media;

namespace NortaRo.App.ViewModels;

/// <summary>Application shell view model.</summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    private IReadOnlyList<ShapeGalleryGroup> BuildShapeGallery()
    {
        var groups = ShapePresets.Categories.Select(c => new ShapeGalleryGroup(CategoryTitle(c), c is ShapeCategory.Lines
            ? [.. ShapePresets.In(c).Select(GlyphFor), .. FreeformToolGlyphs()]
            : [.. ShapePresets.In(c).Select(GlyphFor)])).ToList();

        // The most recently used, above everything else.
        var recent = RecentShapeKeys.Select(ShapePresets.Find).OfType<ShapePreset>().Select(GlyphFor).ToList();
        if (recent.Count > 0) groups.Insert(0, new ShapeGalleryGroup(RecentShapesTitle, recent));
        return groups;
    }

    /// <summary>The two freehand drawing tools — in the Lines category because what you draw IS a line; they
    /// draw with a pencil, not by picking a shape.</summary>
    private static IEnumerable<ShapeGalleryItem> FreeformToolGlyphs()
    {
        var freeform = Geometry.Parse("M 2 18 L 8 3 L 15 13 C 18 17 21 5 26 4");
        freeform.Freeze();
        var scribble = Geometry.Parse("M 2 14 C 4 2 9 2 10 10 C 11 18 16 18 17 9 C 18 2 24 3 26 12");
        scribble.Freeze();
        yield return new ShapeGalleryItem(FreeformToolKey, "Freeform: Shape", freeform, false);
        yield return new ShapeGalleryItem(ScribbleToolKey, "Freeform: Scribble", scribble, false);
    }

    private static string CategoryTitle(ShapeCategory c) => c switch
    {
        ShapeCategory.Basic => "Basic Shapes",
        ShapeCategory.Lines => "Lines and Connectors",
        ShapeCategory.BlockArrows => "Block Arrows",
        ShapeCategory.Flowchart => "Flowchart",
        ShapeCategory.StarsBanners => "Stars and Banners",
        ShapeCategory.Equation => "Equation Shapes",
        _ => "Callouts",
    };

    private static ShapeGalleryItem GlyphFor(ShapePreset preset)
    {
        var geometry = ShapeLibrary.Get(preset.Kind);
        // Two adjustments show their default in the gallery, so it reads like what gets drawn: a callout pushes
        // its tail out, an arc rises instead of dipping.
        double[]? adjustments = preset.Kind is ShapeKind.CalloutRect or ShapeKind.CalloutOval
            or ShapeKind.CalloutCloud
            ? [0.25, 1.2]
            : null;
        var path = geometry.Build(GlyphWidth, GlyphHeight, adjustments);

        // The connectors carry their default endings, so the gallery shows a *curved* arrow as one rather than a
        // bare line bending in space. The marker comes from the path's own ends.
        var group = new GeometryGroup { FillRule = FillRule.Nonzero };
        group.Children.Add(ShapeVisuals.ToGeometry(path));
        if (ShapeLibrary.IsConnector(preset.Kind))
        {
            foreach (var (kind, isStart) in new[] { (preset.ArrowStart, true), (preset.ArrowEnd, false) })
            {
                var tip = isStart ? path.Commands.First(c => c.Op == 'M').Points[0] : path.EndPoints.Last();
                var (dx, dy) = Arrowheads.Tangent(path, isStart);
                var marker = Arrowheads.Build(kind, tip, dx, dy, 0.5);
                if (marker is not null) group.Children.Add(ShapeVisuals.ToGeometry(marker));
            }
        }
        group.Freeze();
        return new ShapeGalleryItem(preset.Key, preset.Name, group, geometry.IsClosed);
    }

    /// <summary>Asks the hosting window for a simulation's screenshots and layout — same composition as a recording.</summary>
    public Func<Recording.SimulationRequest?>? PickSimulation { get; set; }

    /// <summary>Runs a Software Simulation's own dialog, then builds its slides.</summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task InsertSimulation()
    {
        var request = PickSimulation?.Invoke();
        if (request is null) return;
        try
        {
            await CreateSimulationAsync(request);
        }
        finally
        {
            // After play-through the frames are the editable copies on the slides; the taken screenshots are gone.
            foreach (var package in request.Steps.Select(s => Path.GetDirectoryName(s.CaptionPath)).OfType<string>().Distinct())
                try { Directory.Delete(package, true); }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
    }

    /// <summary>Turns a Software Simulation's steps and chosen layout into slides — the same checkpoint
    /// construction the Simulation template uses, so the two can't drift apart.</summary>
    public async Task<int> CreateSimulationAsync(Recording.SimulationRequest request)
    {
        // Nothing is built in the master view, or with no steps or no mode chosen; zero slides
        // added is the answer then.
        if (Document is not { IsMasterView: false } doc || request.Steps.Count == 0 || request.Modes.Count == 0) return 0;
        var scene = doc.SelectedSlide?.Scene ?? doc.Project.Scenes.First();
        var steps = new List<SimulationStep>();

        // Import the screenshots off the UI thread — decoding is real work, and a long simulation used to lock the
        // whole window for it. Working copies, so the captured files can be deleted right after.
        var imaging = Imaging;
        for (var i = 0; i < request.Steps.Count; i++)
        {
            var (path, x, y, caption) = request.Steps[i];

            // The keyboard answer typed while this picture was being captured, when there is one to relive.
            string? typed = request.TypedTexts is { } texts && i < texts.Count ? texts[i] : null;
            try
            {
                // Only the decode runs in Task.Run; the step is added back on the caller's
                // context, so steps keep the request's order.
                var picture = await Task.Run(() =>
                    PictureImporter.Import(doc.Document, path, Core.Media.Imaging.ImageImportPurpose.WorkingCopy, _ => null, imaging));

                steps.Add(new SimulationStep(picture.Asset, x, y, caption, typed));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException
                or NotSupportedException or ArgumentException)
            {
                _dialogs.ShowError($"A step screenshot could not be imported: {ex.Message}", "Software Simulation");
                // One failed screenshot abandons the whole simulation before anything reaches the
                // undo history, so no half-built simulation is left; earlier imported working
                // copies are not added to the project.
                return 0;
            }
        }

        // The click sound belongs to the play-through: both the animated pointer AND Play mode are needed for a
        // click to sound. Shared across every slide, and between the two play-throughs when both are chosen.
        Asset? clickSound = null;
        // All three must hold: the option, the animated pointer, and TryMe among the modes. Any
        // other combination leaves clickSound null and the slides silent.
        if (request.Options.ClickSound && request.Options.AnimatedPointer && request.Modes.Contains(SimulationMode.TryMe))
        {
            using var wav = new MemoryStream(Core.Media.Recording.ClickSounds.TickWav());
            clickSound = doc.Document.Assets.Import(wav, "click.wav");
            clickSound.DurationSeconds = 0.1;     // Known rather than probed
        }

        // Ordinal, so names differing only in case count as distinct when the builder avoids
        // clashes with existing variables.
        var names = new HashSet<string>(doc.Project.Variables.Select(v => v.Name), StringComparer.Ordinal);

        // Both play-throughs share a group, so removing the simulation removes both together.
        var group = SimulationBuilder.NewGroup();
        // Slides come mode by mode in the request's order, all steps of one mode before the next,
        // so built[0] is the first slide of the first mode.
        var built = request.Modes.SelectMany(m => SimulationBuilder.BuildSlides(steps, m, request.Options,
            doc.Project.SlideWidth, doc.Project.SlideHeight, names, clickSound, group)).ToList();
        var entryVariables = SimulationBuilder.EntryVariables(built, doc.Project);
        // -1 when nothing is selected; AddSlideCommand is given that, and the counter is never
        // advanced for it. Otherwise insertion starts just after the selected slide, e.g. selected
        // at index 2 gives 3, then 4, 5 for the rest.
        var atIndex = doc.SelectedSlide is null ? -1 : scene.Slides.IndexOf(doc.SelectedSlide.Slide) + 1;
        var blankFixed = BlankFixedLayout();
        // Assets and variables go in before the slides that point at them, all in one transaction,
        // so a single undo removes the whole simulation.
        using (doc.Undo.BeginTransaction("Software Simulation"))
        {
            foreach (var step in steps) doc.Execute(ModelCommands.AddAsset(doc.Project, step.Screenshot));
            if (clickSound is not null) doc.Execute(ModelCommands.AddAsset(doc.Project, clickSound));
            foreach (var variable in entryVariables) doc.Execute(ModelCommands.AddVariable(doc.Project, variable));
            foreach (var slide in built)
            {
                doc.Execute(AddSlideCommand(scene, slide, atIndex, blankFixed));
                if (atIndex >= 0) atIndex++;
            }
        }
        // built is not empty here: steps and modes were both checked non-empty above.
        doc.Select(built[0]);
        StatusText = $"Software Simulation: added {built.Count} slide(s) for {steps.Count} step(s) ({string.Join(", ", request.Modes.Select(SimulationBuilder.ModeName))})";
        return built.Count;
    }

    // ----- Steps: review captured steps and their grading when a simulation is selected --------------------

    [RelayCommand]
    private void EditSteps() => EditSimulationSteps();

    /// <summary>Whether the current slide belongs to a simulation whose steps can be edited.</summary>
    public bool CanEditSteps => Document is { IsMasterView: false, CurrentSlide.Simulation: not null };

    /// <summary>Reviews the selected simulation's steps and grading, and applies delete/move/recaption and the
    /// scoring change together as one undoable step.</summary>
    public SimulationEditResult? EditSimulationSteps()
    {
        if (Document is not { IsMasterView: false } doc || doc.CurrentSlide is not { Simulation: { } mark } slide) return null;
        // The resolver gives null for an asset id the project no longer has, leaving that draft
        // without a picture path.
        var drafts = SimulationSteps.Drafts(doc.Project, slide, id => doc.Project.FindAsset(id) is { } a
            ? doc.Document.Assets.GetFilePath(a) : null);
        if (drafts.Count == 0) return null;
        var scoring = SimulationGrading.State(doc.Project, mark.Group);

        // A cancelled dialog, or one leaving no steps, changes nothing and returns null.
        if (_dialogs.EditSimulationSteps(drafts, scoring) is not { } outcome
            || outcome.Steps is not { Count: > 0 } sketch) return null;

        SimulationEditResult result;
        using (doc.Undo.BeginTransaction("Edit Steps"))
        {
            result = SimulationSteps.Apply(doc.Project, mark.Group, drafts, sketch, doc.Execute);
            var rescored = 0;
            // A mode is rescored only when its graded flag actually changed, and the new setting
            // keeps the previous point value.
            if (outcome.Scoring.TryMeGraded != scoring.TryMeGraded)
                rescored += SimulationGrading.SetTryMeGraded(doc.Project, mark.Group, outcome.Scoring.TryMeGraded, scoring.Points, doc.Execute);
            if (outcome.Scoring.TestMeGraded != scoring.TestMeGraded)
                rescored += SimulationGrading.SetTestMeGraded(doc.Project, mark.Group, outcome.Scoring.TestMeGraded, scoring.Points, doc.Execute);
            // Rescored is the slide count summed over both modes.
            result = result with { Rescored = rescored };
        }

        // Keep the caption's slide itself current when it survived; a removed one selects what did.
        var focus = doc.Project.FindSceneOf(slide) is not null ? slide
            : SimulationSteps.ModeSlides(doc.Project, mark.Group, mark.Mode).FirstOrDefault()
              ?? doc.Project.AllSlides().FirstOrDefault(s => s.Simulation?.Group == mark.Group);
        if (focus is not null) doc.Select(focus);
        StatusText = result.IsEmpty ? "Edit Steps: nothing changed"
            : $"Edit Steps: {result.Deleted} slide(s) deleted, {result.Moved} moved, {result.Recaptioned} caption(s) changed"
              + (result.Rescored > 0 ? $", scoring changed on {result.Rescored} slide(s)" : string.Empty);
        return result;
    }

    /// <summary>Turns a recording's clicks into editable steps: pictures taken at the exact moment of each click, the user reviews and reorders them, and Insert turns them into a simulation.</summary>
    public async Task<int> InsertRecordingStepsAsync(string video,
        IReadOnlyList<Core.Media.Recording.RecordedClick> clicks, IReadOnlyList<SimulationMode> modes,
        Core.Media.Ffmpeg.IFfmpegRunner runner,
        IReadOnlyList<Core.Media.Recording.RecordedKey>? keys = null, SimulationOptions? options = null)
    {
        // Steps are built before the document check, so an empty click list returns 0 even with a
        // document open.
        var steps = Core.Media.Recording.RecordingSteps.Build(clicks, 0, keys);
        if (Document is null || steps.Count == 0 || modes.Count == 0) return 0;

        // The step pictures go to a temporary folder of their own, removed once the slides are built.
        var folder = Path.Combine(Path.GetTempPath(), "NortaRo", "steps-" + Guid.NewGuid().ToString("N"));
        try
        {
            StatusText = $"Making {steps.Count} step(s) from the recording...";
            IReadOnlyList<(string Path, Core.Media.Recording.RecordedStep Step)> pictures;
            try
            {
                pictures = await Core.Media.Recording.RecordingSteps.ExtractAsync(runner, video, steps, folder);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                or Core.Media.Ffmpeg.FfmpegNotAvailableException)
            {
                _dialogs.ShowError($"The step pictures could not be taken from the recording: {ex.Message}", "Record Screen");
                return 0;
            }
            // The extractor may return fewer pictures than steps; none at all ends quietly with no
            // slides.
            if (pictures.Count == 0) return 0;

            // Each picture becomes a draft the review can recaption, reorder or drop.
            var drafts = pictures.Select(p => new Core.Media.Recording.StepDraft(p.Path, p.Step.X, p.Step.Y,
                p.Step.Caption, p.Step.TypedText)).ToList();
            StatusText = $"Review the {drafts.Count} step(s), then insert the slides";
            var reviewed = _dialogs.ReviewRecordingSteps(drafts);
            if (reviewed is not { Count: > 0 })
            {
                StatusText = "Step-by-step slides were not inserted";
                return 0;
            }

            var request = new Recording.SimulationRequest(
                reviewed.Select(s => (s.Picture, s.X, s.Y, s.Caption)).ToList(), modes,
                options ?? new SimulationOptions())
            { TypedTexts = reviewed.Select(s => s.TypedText).ToList() };
            // CreateSimulationAsync also deletes the directory of every picture, which is this
            // folder; the finally below must therefore tolerate the folder already being gone.
            return await CreateSimulationAsync(request);
        }
        finally
        {
            try { Directory.Delete(folder, true); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
    }

    // ----- Size and Layout targets --------------------------------------------------------------------

    /// <summary>Size and Layout's per-side views, created on first use.</summary>
    public SizeLayoutViewModel SizeLayout => _sizeLayout ??= new SizeLayoutViewModel(this);

    /// <summary>The slides the ribbon's bulk actions apply to: every slide marked in the panel, or just the
    /// shown one when nothing is marked.</summary>
    public IReadOnlyList<Slide> TargetSlides => Document?.MarkedSlides ?? [];

    /// <summary>
    /// One slide is named in quotes; any other count, zero included, reads as "N slides".
    /// </summary>
    private static string SlidesText(IReadOnlyList<Slide> slides)
        => slides.Count == 1 ? $"'{slides[0].Name}'" : $"{slides.Count} slides";

    /// <summary>Runs one command per target slide — composed into a single undoable step when there are
    /// several. A command returning null is skipped (the slide needs no change).</summary>
    private bool WriteSlides(string description, Func<Slide, IModelCommand?> write)
    {
        if (Document is null) return false;
        var commands = TargetSlides.Select(write).OfType<IModelCommand>().ToList();
        if (commands.Count == 0) return false;
        // Sealed on both sides so the bulk change merges with neither the edit before nor the one
        // after.
        Document.Undo.SealMerge();
        Document.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand(description, commands));
        Document.Undo.SealMerge();
        return true;
    }

    // ----- Delete Slide --------------------------------------------------------------------------------

    /// <summary>Deletes every target slide, at least one always left standing.</summary>
    private void DeleteSlides()
    {
        if (Document is not { } doc || TargetSlides is not { Count: > 0 } targets) return;
        var all = doc.Project.AllSlides().ToList();
        // Refused whenever the targets would cover every slide, so at least one slide always
        // remains.
        if (targets.Count >= all.Count)
        {
            StatusText = "A project needs at least one slide";
            return;
        }
        if (targets.Count == 1)
        {
            doc.Execute(IntegrityCommands.DeleteSlide(doc.Project, targets[0]));
            return;
        }

        // Whatever this leaves selected, as long as it still exists: the next slide down in its scene, else
        // the nearest survivor above it — so deleting a run behaves like deleting one slide by one.
        var gone = targets.ToHashSet();
        // Found by position across all scenes, so the survivor search starts just past the lowest
        // marked slide, whatever order the targets were marked in.
        var last = all.FindLastIndex(gone.Contains);
        // First unmarked slide after that one, else the nearest unmarked one before it; with fewer
        // targets than slides one always exists.
        var afterwards = all.Skip(last + 1).FirstOrDefault(s => !gone.Contains(s))
            ?? all.Take(last).LastOrDefault(s => !gone.Contains(s));

        // Each deletion is created only when it runs, after the ones before it; a slide already
        // removed yields null and is skipped.
        doc.ExecuteSequence($"Delete {targets.Count} Slides", targets.Select(s => (Func<IModelCommand?>)(() =>
            doc.Project.FindSceneOf(s) is null ? null : IntegrityCommands.DeleteSlide(doc.Project, s))));
        if (afterwards is not null) doc.Select(afterwards);
        StatusText = $"Deleted {targets.Count} slides";
    }

}
