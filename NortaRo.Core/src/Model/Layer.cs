using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>Object logic file: named layer on a slide; Base is the slide itself</summary>
public sealed class Layer : ModelObject
{
    private string _name = "Layer";
    private bool _isBase;
    private bool _hideOtherLayers;
    private bool _hideBaseObjects;
    private bool _pauseBaseTimeline;
    private bool _preventBaseClicks;
    private bool _showWhileEditing;
    private bool _hideAtEnd;
    private LayerRevisit _revisit = LayerRevisit.ResetToInitialState;
    private bool _topMost;
    private bool _hideBaseDuringExtendedTime;
    private LayerPresentation _presentation;
    private double _duration = 5;
    private bool _editorVisible = true;
    private bool _dimBackground = true;
    private string? _labeledById;
    private string? _describedById;
    private string? _background;
    private LayerSeeking _allowSeeking;

    public string Name { get => _name; set => SetProperty(ref _name, value); }
    public bool IsBase
    {
        get => _isBase;
        set => SetProperty(ref _isBase, value);
    }
    public bool HideOtherLayers { get => _hideOtherLayers; set => SetProperty(ref _hideOtherLayers, value); }
    public bool HideBaseObjects { get => _hideBaseObjects; set => SetProperty(ref _hideBaseObjects, value); }
    public bool PauseBaseTimeline { get => _pauseBaseTimeline; set => SetProperty(ref _pauseBaseTimeline, value); }
    public bool PreventBaseClicks { get => _preventBaseClicks; set => SetProperty(ref _preventBaseClicks, value); }
    public LayerRevisit Revisit { get => _revisit; set => SetProperty(ref _revisit, value); }
    public bool HideAtEnd { get => _hideAtEnd; set => SetProperty(ref _hideAtEnd, value); }
    public LayerPresentation Presentation { get => _presentation; set => SetProperty(ref _presentation, value); }
    public bool DimBackground { get => _dimBackground; set => SetProperty(ref _dimBackground, value); }

    /// <summary>CSS background of the layer's box (any color; theme token refs resolve to their CSS variables).
    /// Null = transparent, so the slide shows through</summary>
    public string? Background { get => _background; set => SetProperty(ref _background, string.IsNullOrWhiteSpace(value) ? null : value); }

    /// <summary>May a viewer drag the progress bar into this layer's time range? Auto resolves from presentation</summary>
    public LayerSeeking AllowSeeking { get => _allowSeeking; set => SetProperty(ref _allowSeeking, value); }

    /// <summary>Does the reader's seekbar scrub into this layer's time range? Auto = on unless the layer is a dialog</summary>
    [JsonIgnore]
    public bool SeekbarScrubsLayer => AllowSeeking switch
    {
        LayerSeeking.Yes => true,
        LayerSeeking.No => false,
        _ => Presentation != LayerPresentation.Dialog
    };

    /// <summary>Overlay placement among a slide's own overlay layers: topmost when on</summary>
    public bool TopMost { get => _topMost; set => SetProperty(ref _topMost, value); }

    /// <summary>Keep base objects hidden during extended time</summary>
    public bool HideBaseDuringExtendedTime { get => _hideBaseDuringExtendedTime; set => SetProperty(ref _hideBaseDuringExtendedTime, value); }

    // Responsive layers: layout this layer is bound to — null means the default layout group
    public string? LayoutId { get; set; }

    /// <summary>Properties this layer overrides from what its layout provides</summary>
    public List<string>? OverriddenProps { get; set; }

    /// <summary>Object that supplies this popup's accessible name (aria-labelledby target)</summary>
    public string? LabeledById { get => _labeledById; set => SetProperty(ref _labeledById, value); }

    /// <summary>Object that supplies this popup's accessible description (aria-describedby target)</summary>
    public string? DescribedById { get => _describedById; set => SetProperty(ref _describedById, value); }

    /// <summary>Blocks interaction with the base slide: base clicks are prevented, or the layer is a dialog</summary>
    [JsonIgnore]
    public bool IsModal => PreventBaseClicks || Presentation == LayerPresentation.Dialog;

    /// <summary>
    /// Negative durations are stored as 0.
    /// </summary>
    public double Duration { get => _duration; set => SetProperty(ref _duration, Math.Max(0, value)); }
    public bool EditorVisible
    {
        get => _editorVisible;
        set => SetProperty(ref _editorVisible, value);
    }
    public bool ShowWhileEditing
    {
        get => _showWhileEditing;
        set => SetProperty(ref _showWhileEditing, value);
    }

    // Responsive layers: the single non-group container that makes up the whole layer, if any
    [JsonIgnore]
    public ContainerObject? ResponsiveRoot => Objects.Count == 1 && Objects[0] is ContainerObject { IsGroup: false } c ? c : null;

    public ObservableCollection<SlideObject> Objects { get; set; } = new();
    public ObservableCollection<CuePoint> CuePoints { get; set; } = new();
    public ObservableCollection<Trigger> Triggers { get; set; } = new();

    public IEnumerable<SlideObject> AllObjects() => Objects.SelectMany(o => o.SelfAndDescendants());
}

/// <summary>In-memory clipboard for slide layers, shared across open projects. Copies a self-contained JSON fragment;
/// pastes only into the project it was copied from, under fresh ids and unique names, as one undo step</summary>
public sealed class LayerClipboard
{
    public static LayerClipboard Shared { get; } = new();

    /// <summary>Raised when the clipboard is filled or cleared</summary>
    public event EventHandler? Changed;

    private string? _json;
    private string? _projectId;
    private WeakReference<Project>? _project;

    public bool HasContent => _json != null;
    public int Count { get; private set; }
    public SlideLayoutMode SourceMode { get; private set; }

    /// <summary>Copy one slide's own (non-Base) layers, in stacking order; silent no-op when there are none</summary>
    public int Copy(Project project, Slide slide, IEnumerable<Layer> layers)
    {
        // Base layers are dropped first, so copying only the Base layer is a no-op returning 0.
        var picked = layers.Where(l => !l.IsBase).ToHashSet();
        // Order comes from the slide, not from the caller's sequence, and layers not on this slide
        // are ignored.
        var ordered = slide.Layers.Where(picked.Contains).ToList();
        if (ordered.Count == 0) return 0;
        var fragment = new Slide { Mode = slide.Mode };
        foreach (var l in ordered) fragment.Layers.Add(l);
        // The layers are serialized immediately, so later edits to the originals do not change
        // what gets pasted.
        _json = IO.ProjectSerializer.SerializeFragment(fragment);
        // A weak reference keeps the clipboard from holding a closed project alive; the stored id
        // still matches after that project is collected.
        _project = new WeakReference<Project>(project);
        _projectId = project.Id;
        SourceMode = slide.Mode;
        Count = ordered.Count;
        // Raised after all state is set, so handlers see the new Count and SourceMode.
        Changed?.Invoke(this, EventArgs.Empty);
        return Count;
    }

    public void Clear()
    {
        _json = null;
        _project = null;
        _projectId = null;
        Count = 0;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Matches either the same live instance or an equal non-empty project id.
    /// </summary>
    private bool IsSourceProject(Project project) =>
        _project != null && _project.TryGetTarget(out var source) && ReferenceEquals(source, project) ||
        !string.IsNullOrEmpty(_projectId) && project.Id == _projectId;

    /// <summary>Why these layers can't be pasted onto a slide (null when they can): nothing copied, another project,
    /// or a slide of a different layout mode</summary>
    public string? CannotPasteReason(Project project, Slide target)
    {
        if (_json == null) return "Copy a slide layer first";
        if (!IsSourceProject(project)) return "Slide layers paste only into the project they were copied from";
        // Mode is checked after project identity, so a foreign project reports that reason first.
        return target.Mode != SourceMode
            ? (SourceMode == SlideLayoutMode.Responsive ? "Layers copied from a responsive slide paste only onto responsive slides" : "Layers copied from a fixed slide paste only onto fixed slides")
            : null;
    }

    /// <summary>Stacking-order paste of the copied layers at <paramref name="index"/> (or on top when out of range), under
    /// fresh ids and names uniqued against the target slide's layers; null when <see cref="CannotPasteReason"/> is set</summary>
    public NortaRo.Core.Commands.IModelCommand? Paste(Project project, Slide target, int index, out IReadOnlyList<Layer> pasted)
    {
        pasted = Array.Empty<Layer>();
        if (CannotPasteReason(project, target) != null) return null;
        // Each paste deserializes the stored JSON anew, so repeated pastes produce independent
        // layers; the working-copy clone gives them fresh ids.
        var fragment = IO.ModelCloner.Clone(IO.ProjectSerializer.DeserializeFragment<Slide>(_json!), newIds: true);
        var layers = fragment.Layers.ToList();
        // Names are checked against all of the target's layers, including Base.
        var taken = target.AllLayers().Select(l => l.Name).ToList();
        // Negative or too-large indexes paste on top; index equal to the count also appends.
        var at = index < 0 || index > target.Layers.Count ? target.Layers.Count : index;
        var commands = new List<Commands.IModelCommand>();
        foreach (var layer in layers)
        {
            layer.Name = UniqueName(layer.Name, taken);
            // Each chosen name joins the taken set, so two pasted "Intro" layers become "Intro 2"
            // and "Intro 3" when "Intro" exists.
            taken.Add(layer.Name);
            // Pasted layers are always made visible in the editor, whatever they were when copied.
            layer.EditorVisible = true;
            // at++ keeps the copied stacking order contiguous starting at the insertion point.
            commands.Add(Commands.ModelCommands.AddLayer(target, layer, at++));
        }
        pasted = layers;
        // All adds form one composite command, so a single undo removes the whole paste.
        return new Commands.CompositeCommand(layers.Count == 1 ? "Paste Layer " + layers[0].Name : $"Paste {layers.Count} Layers", commands);
    }

    /// <summary>name, name 2, … until clear of an existing name (case-insensitive)</summary>
    public static string UniqueName(string name, IEnumerable<string> existing)
    {
        // Comparison ignores case, so "layer" collides with "Layer".
        var taken = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!taken.Contains(name)) return name;
        // Unbounded loop ends because the taken set is finite.
        for (var i = 2; ; i++)
            if (!taken.Contains($"{name} {i}")) return $"{name} {i}";
    }
}

/// <summary>Project-level defaults for newly created layers</summary>
public sealed class LayerDefaults : ModelObject
{
    private bool _hideOtherLayers;
    private bool _hideBaseObjects;
    private bool _pauseBaseTimeline;
    private bool _preventBaseClicks;
    private LayerRevisit _revisit = LayerRevisit.ResetToInitialState;
    private bool _hideAtEnd;
    private LayerPresentation _presentation;
    private bool _dimBackground = true;
    private string? _background;
    private LayerSeeking _allowSeeking;

    public bool HideOtherLayers { get => _hideOtherLayers; set => SetProperty(ref _hideOtherLayers, value); }
    public bool HideBaseObjects { get => _hideBaseObjects; set => SetProperty(ref _hideBaseObjects, value); }
    public bool PauseBaseTimeline { get => _pauseBaseTimeline; set => SetProperty(ref _pauseBaseTimeline, value); }
    public bool PreventBaseClicks { get => _preventBaseClicks; set => SetProperty(ref _preventBaseClicks, value); }
    public LayerRevisit Revisit { get => _revisit; set => SetProperty(ref _revisit, value); }
    public bool HideAtEnd { get => _hideAtEnd; set => SetProperty(ref _hideAtEnd, value); }
    public LayerPresentation Presentation { get => _presentation; set => SetProperty(ref _presentation, value); }
    public bool DimBackground { get => _dimBackground; set => SetProperty(ref _dimBackground, value); }
    public string? Background { get => _background; set => SetProperty(ref _background, string.IsNullOrWhiteSpace(value) ? null : value); }
    public LayerSeeking AllowSeeking { get => _allowSeeking; set => SetProperty(ref _allowSeeking, value); }

    /// <summary>Snapshot a layer's settings as new defaults</summary>
    public static LayerDefaults From(Layer layer) => new()
    {
        HideOtherLayers = layer.HideOtherLayers,
        HideBaseObjects = layer.HideBaseObjects,
        PauseBaseTimeline = layer.PauseBaseTimeline,
        PreventBaseClicks = layer.PreventBaseClicks,
        Revisit = layer.Revisit,
        HideAtEnd = layer.HideAtEnd,
        Presentation = layer.Presentation,
        DimBackground = layer.DimBackground,
        Background = layer.Background,
        AllowSeeking = layer.AllowSeeking
    };
}
