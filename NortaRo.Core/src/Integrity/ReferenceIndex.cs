using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Integrity;

/// <summary>
/// Index of every cross-reference in a project, keyed by the element that is referenced.
/// </summary>
public sealed class ReferenceIndex
{
    /// <summary>
    /// Keys compare by both kind and id, so the same id under two kinds gives two separate entries.
    /// </summary>
    private readonly Dictionary<IdRef, List<Referrer>> _byTarget = new();

    /// <summary>
    /// Instances come only from the Build methods, so each index is filled exactly once and never
    /// mutated afterwards.
    /// </summary>
    private ReferenceIndex() { }

    /// <summary>Every referrer recorded anywhere in the project.</summary>
    public IEnumerable<Referrer> All => _byTarget.Values.SelectMany(l => l);

    /// <summary>Every distinct target that something references.</summary>
    public IEnumerable<IdRef> Targets => _byTarget.Keys;

    /// <summary>Everything referring to <paramref name="target"/>, in the order the references were found.</summary>
    public IReadOnlyList<Referrer> GetReferrers(IdRef target) => _byTarget.TryGetValue(target, out var list) ? list : [];

    /// <summary>Convenience overload for callers that build the ref from a kind and an id.</summary>
    public IReadOnlyList<Referrer> GetReferrers(RefKind kind, string id) => GetReferrers(new IdRef(kind, id));

    /// <summary>Referrers to a target whose id matches <paramref name="id"/>, regardless of kind.</summary>
    public IReadOnlyList<Referrer> GetReferrers(string id) => _byTarget
        .Where(kv => kv.Key.Id == id)
        .SelectMany(kv => kv.Value)
        .ToList();

    /// <summary>True if anything references <paramref name="target"/>.</summary>
    public bool IsReferenced(IdRef target) => _byTarget.ContainsKey(target);

    // ----------------------------------------------------------------------------------------------------------------

    private void Add(IdRef t, ReferrerKind k, string prop, object holder,
                     Slide? s = null, Layer? l = null, TriggerPart? part = null, int index = 0)
    {
        // A null or empty id is never recorded, so a blank property never counts as a reference
        // and never shows up as dangling.
        if (string.IsNullOrEmpty(t.Id)) return;
        // A list exists only once a target has at least one referrer, which is what lets
        // IsReferenced rely on ContainsKey alone.
        if (!_byTarget.TryGetValue(t, out var list)) _byTarget[t] = list = [];
        list.Add(new Referrer { Target = t, Kind = k, Property = prop, Holder = holder, Slide = s, Layer = l, Part = part, Index = index });
    }

    // ----------------------------------------------------------------------------------------------------------------

    /// <summary>Build the full index for a project.</summary>
    public static ReferenceIndex Build(Project project)
    {
        // Settings go first and masters last, so referrer lists follow that order: project
        // settings, then each scene followed by its slides, then masters and layouts.
        var idx = new ReferenceIndex();
        idx.AddSettings(project);
        foreach (var scene in project.Scenes)
        {
            idx.AddScene(scene);
            foreach (var slide in scene.Slides)
                idx.AddSlide(slide);
        }
        idx.AddMasters(project);
        return idx;
    }

    /// <summary>Build the index for a single slide.</summary>
    public static ReferenceIndex BuildSlide(NortaRo.Core.Model.Slide slide)
    {
        var idx = new ReferenceIndex();
        idx.AddSlide(slide);
        return idx;
    }

    /// <summary>
    /// Build the index for the pieces of a project that are not part of any slide: project settings, scene properties
    /// and slide masters and layouts. Slides themselves are indexed with <see cref="BuildSlide"/>.
    /// </summary>
    public static ReferenceIndex BuildProjectLevel(NortaRo.Core.Model.Project project)
    {
        // Same steps as Build without the slides; merging this with BuildSlide for every slide
        // should cover what Build covers.
        var idx = new ReferenceIndex();
        idx.AddSettings(project);
        foreach (var scene in project.Scenes)
            idx.AddScene(scene);
        idx.AddMasters(project);
        return idx;
    }

    private void AddSettings(Project project)
    {
        // The quiz result slide is held by project.Quiz, so edits made through that referrer go to
        // the quiz settings and not to the project.
        if (project.StartSlideId is { } start) Add(new IdRef(RefKind.Slide, start), ReferrerKind.ProjectSetting, "StartSlideId", project);
        if (project.Quiz.ResultSlideId is { } res) Add(new IdRef(RefKind.Slide, res), ReferrerKind.ProjectSetting, "ResultSlideId", project.Quiz);
    }

    private void AddScene(Scene scene)
    {
        if (scene.StartSlideId is { } start) Add(new IdRef(RefKind.Slide, start), ReferrerKind.SceneProperty, "StartSlideId", scene);
    }

    private void AddMasters(Project project)
    {
        // triggers on masters and layouts are recorded on a stand-in layer named after the master or layout; only
        // slide, scene, object and variable targets are indexed.
        var layers = project.Masters.SelectMany(m =>
            new[] { ((string, System.Collections.ObjectModel.ObservableCollection<Trigger>))(m.Name, m.Triggers) }
            .Concat(m.Layouts.Select(l => ((string, System.Collections.ObjectModel.ObservableCollection<Trigger>))(l.Name, l.Triggers))));
        foreach (var (name, triggers) in layers)
        {
            if (triggers.Count == 0) continue;
            var tmpl = new Layer { Name = name, Triggers = triggers };
            foreach (var t in triggers)
                foreach (var (part, index, target) in TriggerReferences.Of(t))
                    if (target.Kind is RefKind.Slide or RefKind.Scene or RefKind.Object or RefKind.Variable)
                        Add(target, ReferrerKind.Trigger, part.ToString(), t, null, tmpl, part, index);
        }
    }

    // ----------------------------------------------------------------------------------------------------------------

    private void AddSlide(Slide slide)
    {
        if (slide.BackgroundAssetId is { } bg) Add(new IdRef(RefKind.Asset, bg), ReferrerKind.SlideProperty, "BackgroundAssetId", slide, slide);

        foreach (var layer in slide.AllLayers())
        {
            if (layer.LabeledById is { } labeled) Add(new IdRef(RefKind.Object, labeled), ReferrerKind.LayerProperty, "LabeledById", layer, slide, layer);
            if (layer.DescribedById is { } described) Add(new IdRef(RefKind.Object, described), ReferrerKind.LayerProperty, "DescribedById", layer, slide, layer);

            // Trigger parts and their indexes are kept, so a rename can tell which part of a
            // trigger, and which item within it, holds the id.
            foreach (var t in layer.Triggers)
                foreach (var (part, index, target) in TriggerReferences.Of(t))
                    Add(target, ReferrerKind.Trigger, part.ToString(), t, slide, layer, part, index);

            foreach (var o in layer.AllObjects())
                AddObject(o, slide, layer);
        }
    }

    private void AddObject(SlideObject o, Slide slide, Layer layer)
    {
        // variable name bindings
        if (o is IVariableBound { VariableName: { } vb })
            Add(new IdRef(RefKind.Variable, vb), ReferrerKind.ObjectProperty, "VariableName", o, slide, layer);
        if (o is TimerObject { RunVariableName: { } rv })
            Add(new IdRef(RefKind.Variable, rv), ReferrerKind.ObjectProperty, "RunVariableName", o, slide, layer);

        // An image object records its asset only through this branch and never through the
        // MediaObject branch.
        if (o is ImageObject imageObject)
        {
            if (imageObject.AssetId is { } imgA)
                Add(new IdRef(RefKind.Asset, imgA), ReferrerKind.ObjectProperty, "AssetId", o, slide, layer);
        }
        else if (o is MediaObject { AssetId: { } mediaA })
            Add(new IdRef(RefKind.Asset, mediaA), ReferrerKind.ObjectProperty, "AssetId", o, slide, layer);
        // This check is separate from the asset branches, so a video can record both AssetId and
        // PosterAssetId.
        if (o is VideoObject { PosterAssetId: { } poster })
            Add(new IdRef(RefKind.Asset, poster), ReferrerKind.ObjectProperty, "PosterAssetId", o, slide, layer);

        // {variableName} placeholders in rendered text
        foreach (var v in VariableText.FindReferences(o.Text).Distinct())
            Add(new IdRef(RefKind.Variable, v), ReferrerKind.Text, "Text", o, slide, layer);
        foreach (var v in VariableText.FindReferences(o.Accessibility.AltText).Distinct())
            Add(new IdRef(RefKind.Variable, v), ReferrerKind.Text, "AltText", o, slide, layer);
        if (o is MarkerObject m)
            foreach (var v in VariableText.FindReferences(m.Content).Distinct())
                Add(new IdRef(RefKind.Variable, v), ReferrerKind.Text, "Content", o, slide, layer);

        // The holder here is the state itself, not the object, so callers editing a state's text
        // or image find the state directly.
        foreach (var state in o.States)
        {
            foreach (var v in VariableText.FindReferences(state.Text).Distinct())
                Add(new IdRef(RefKind.Variable, v), ReferrerKind.Text, "Text", state, slide, layer);
            if (state.ImageAssetId is { } sa)
                Add(new IdRef(RefKind.Asset, sa), ReferrerKind.ObjectProperty, "ImageAssetId", state, slide, layer);
        }
    }

    // ---- shared lookup helpers ----

    /// <summary>Ids of every object living in a slide master or one of its layouts.</summary>
    public static HashSet<string> MasterObjectIds(Project project) =>
        project.Masters
               .SelectMany(m => m.Decorations.Concat(m.Placeholders.Select(p => p.Template).OfType<SlideObject>()).Concat(m.Layouts.SelectMany(l => l.Decorations.Concat(l.Placeholders.Select(p => p.Template).OfType<SlideObject>()))))
               .SelectMany(o => o.SelfAndDescendants())
               .Select(o => o.Id)
               .ToHashSet(StringComparer.Ordinal);

    /// <summary>True if some element of the project has this kind and id.</summary>
    public static bool Exists(Project project, IdRef r) => r.Kind switch
    {
        RefKind.Slide    => project.FindSlide(r.Id) is not null,
        RefKind.Scene    => project.FindScene(r.Id) is not null,
        RefKind.Layer    => project.FindLayer(r.Id) is not null || project.FindSlide(r.Id) is not null,
        RefKind.Object   => project.FindObject(r.Id) is not null || MasterObjectIds(project).Contains(r.Id),
        RefKind.Variable => project.FindVariable(r.Id) is not null || BuiltInVariables.IsBuiltIn(r.Id),
        RefKind.CuePoint => MediaCues.AllIn(project).Any(c => c.Id == r.Id),
        RefKind.Asset    => project.FindAsset(r.Id) is not null,
        RefKind.Choice   => project.Scenes.SelectMany(s => s.Slides).SelectMany(s => s.AllObjects()).OfType<QuizQuestionObject>().Any(q => q.Choices.Any(c => c.Id == r.Id)),
        _                => true
    };

    /// <summary>Every target in the index that no longer points at anything.</summary>
    public IEnumerable<IdRef> FindDangling(Project project)
    {
        var index = new ProjectIndex(project);
        // Each set stays null until the first target of its kind is met, so a project with no cue
        // or choice references never builds those sets.
        HashSet<string>? cues = null, choices = null, masterObjects = null;
        foreach (var target in Targets)
        {
            // Slide, scene, layer, object, cue-point and choice lookups go through one
            // ProjectIndex and lazily built id sets, so each set is built at most once per call;
            // every other kind falls back to Exists, which rescans the project per target.
            bool ok = target.Kind switch
            {
                RefKind.Slide    => index.FindSlide(target.Id) is not null,
                RefKind.Scene    => index.FindScene(target.Id) is not null,
                RefKind.Layer    => index.FindLayer(target.Id) is not null || index.FindSlide(target.Id) is not null,
                RefKind.Object   => index.FindObject(target.Id) is not null || (masterObjects ??= MasterObjectIds(project)).Contains(target.Id),
                RefKind.CuePoint => (cues ??= MediaCues.AllIn(project).Select(c => c.Id).ToHashSet(StringComparer.Ordinal)).Contains(target.Id),
                RefKind.Choice   => (choices ??= project.Scenes.SelectMany(s => s.Slides).SelectMany(s => s.AllObjects()).OfType<QuizQuestionObject>().SelectMany(q => q.Choices).Select(c => c.Id).ToHashSet(StringComparer.Ordinal)).Contains(target.Id),
                _                => Exists(project, target)
            };
            // Targets are checked one at a time as the caller enumerates, and only the failures
            // come out, each distinct target at most once.
            if (!ok) yield return target;
        }
    }
}

/// <summary>A reference to a specific element of a project.</summary>
public readonly record struct IdRef(RefKind Kind, string Id);
