/*
 * Keeps one process-wide set of copied triggers and turns it into a single undoable paste command.
 * Copy clones the triggers and records the source project, the names and kinds of the objects and
 * layers they refer to, and clones of the variables they use. Paste first asks IsSourceProject. If
 * the target is the source project, it copies through TriggerTransfer. If not, it remaps ids by
 * name in ForeignCopies and adds any missing variables first. Each successful Copy replaces the
 * earlier content, and both Copy and Clear raise Changed.
 */
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>An in-process trigger clipboard.</summary>
public sealed class TriggerClipboard
{
    public static TriggerClipboard Shared { get; } = new();

    List<Trigger> _items = new();
    string? _projectId;
    /// <summary>
    /// The weak reference does not keep the source project alive, and _projectId still identifies
    /// that project after it has been collected.
    /// </summary>
    WeakReference<Project>? _project;
    /// <summary>
    /// Maps each captured object or layer id to its name, its kind and whether it is a base layer.
    /// ForeignCopies uses this to find items with the same name in another project.
    /// </summary>
    Dictionary<string, (string Name, RefKind Kind, bool IsBase)> _names = new(StringComparer.Ordinal);
    List<Variable> _variables = new();

    public int Count => _items.Count;
    public bool HasContent => _items.Count > 0;
    public event EventHandler? Changed;

    public int Copy(Project project, IEnumerable<Trigger> triggers)
    {
        var items = triggers.Select(t => ModelCloner.Clone(t)).ToList();
        // An empty selection returns 0 and leaves the earlier content in place, without raising
        // Changed.
        if (items.Count == 0) return 0;
        _items = items;
        _project = new WeakReference<Project>(project);
        _projectId = project.Id;
        // Only actual object/layer/variable references are captured.
        var refs = items.SelectMany(t => TriggerReferences.Of(t).Select(x => x.Ref)).ToList();
        var ids = refs.Where(r => r.Kind is RefKind.Object or RefKind.Layer).Select(r => r.Id).ToHashSet(StringComparer.Ordinal);
        // The source object of each object-scoped trigger is captured too, so it can be remapped
        // even when no action refers to it.
        foreach (var t in items) { var src = t.Event.GetSourceObjectId(); if (src != null) ids.Add(src); }
        var names = new Dictionary<string, (string, RefKind, bool)>(StringComparer.Ordinal);
        foreach (var slide in project.AllSlides())
        {
            foreach (var l in slide.AllLayers())
            {
                if (ids.Contains(l.Id)) names[l.Id] = (l.Name, RefKind.Layer, l.IsBase);
            }
            foreach (var o in slide.AllObjects())
            {
                if (ids.Contains(o.Id)) names[o.Id] = (o.Name, RefKind.Object, false);
            }
        }
        _names = names;
        // Variable references are matched by name, because their Id is compared with
        // Variable.Name.
        var varNames = refs.Where(r => r.Kind == RefKind.Variable).Select(r => r.Id).ToHashSet(StringComparer.Ordinal);

        _variables = project.Variables.Where(v => varNames.Contains(v.Name))
            .Select(v => ModelCloner.Clone(v, true)).ToList();
        Changed?.Invoke(this, EventArgs.Empty);
        return items.Count;
    }

    public void Clear()
    {
        _items = new List<Trigger>();
        _names = new Dictionary<string, (string, RefKind, bool)>(StringComparer.Ordinal);
        _variables = new List<Variable>();
        _project = null;
        _projectId = null;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public bool IsSourceProject(Project project)
    {
        // The live reference is checked first; failing that, an equal non-empty project Id also
        // counts as the source project.
        return (_project != null && _project.TryGetTarget(out var p) && ReferenceEquals(p, project))
               || (!string.IsNullOrEmpty(_projectId) && project.Id == _projectId);
    }

    /// <summary>True when any copied trigger is object-scoped.</summary>
    public bool HasObjectTriggers => _items.Any(t => t.Event.GetSourceObjectId() != null);

    /// <summary>Variables the copies reference that are absent from the target.</summary>
    public IReadOnlyList<Variable> MissingVariables(Project project) => _variables
        .Where(v => project.FindVariable(v.Name) == null && !BuiltInVariables.IsBuiltIn(v.Name))
        .ToList();

    /// <summary>
    /// Build one undoable paste command. In-project copies keep references; a DIFFERENT project
    /// missing variables gets them created first.
    /// </summary>
    /// <param name="targets">Explicit «Select Objects…» selection.</param>
    public IModelCommand? Paste(Project project, Slide slide, Layer layer,
        IReadOnlyList<SlideObject>? targets, out IReadOnlyList<Trigger> pasted)
    {
        pasted = Array.Empty<Trigger>();
        if (_items.Count == 0) return null;
        var inProject = IsSourceProject(project);
        var copies = inProject ? TriggerTransfer.CopyTo(project, slide, _items) : ForeignCopies(slide);
        var steps = new List<IModelCommand>();
        if (!inProject)
        {
            foreach (var v in MissingVariables(project))
                steps.Add(ModelCommands.AddVariable(project, ModelCloner.Clone(v, true)));
        }
        var results = new List<Trigger>();
        // Only targets found on this slide are used, and the others are dropped silently.
        var obj = (targets ?? Array.Empty<SlideObject>()).Where(o => slide.AllObjects().Contains(o)).ToList();
        foreach (var t in copies)
        {
            var from = t.Event.GetSourceObjectId();
            // Triggers with no source object, or pastes with no valid target, go to the given
            // layer at index -1. An object trigger is cloned once per target, so two targets give
            // two triggers. Each clone is added to the layer that holds its object, or to the
            // given layer if no layer holds it.
            if (obj.Count == 0 || from == null)
            {
                steps.Add(ModelCommands.AddTrigger(layer, t, -1));
                results.Add(t);
            }
            else
            {
                foreach (var o in obj)
                {
                    var c = Retarget(t, from, o.Id);
                    var host = slide.AllLayers().FirstOrDefault(l => l.AllObjects().Contains(o)) ?? layer;
                    steps.Add(ModelCommands.AddTrigger(host, c, -1));
                    results.Add(c);
                }
            }
        }
        pasted = results;
        // A single step is returned as it is; two or more steps are wrapped in one composite, so
        // one undo reverses the whole paste.
        return steps.Count == 1 ? steps[0] : new CompositeCommand(results.Count == 1 ? "Paste Trigger" : "Paste Triggers", steps);
    }

    /// <summary>Trigger copy with its source object retargeted to <paramref name="to"/>.</summary>
    public static Trigger Retarget(Trigger t, string from, string to)
    {
        // The map swaps the source object id from for to, and the clone gets a fresh id so it
        // never shares an id with the trigger it came from.
        var c = ModelCloner.Clone(t, false, new Dictionary<string, string>(StringComparer.Ordinal) { [from] = to });
        c.Id = Ids.New();
        return c;
    }

    List<Trigger> ForeignCopies(Slide target)
    {
        // Remap by captured name + kind to the same-named object/layer in the target.
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        var toObjects = target.AllObjects().ToList();
        var toLayers = target.AllLayers().ToList();
        foreach (var (from, (name, kind, isBase)) in _names)
        {
            // A captured base layer maps to the target's base layer whatever its name. Objects and
            // non-base layers map to the first item with the same name. Ids with no match get no
            // map entry.
            var to = kind == RefKind.Object
                ? toObjects.FirstOrDefault(o => o.Name == name)?.Id
                : (isBase ? target.BaseLayer.Id : toLayers.FirstOrDefault(l => !l.IsBase && l.Name == name)?.Id);
            if (to != null) map[from] = to;
        }
        return _items.Select(t =>
        {
            var c = ModelCloner.Clone(t, false, map);
            c.Id = Ids.New();   // a new clip gets a NEW trigger id
            return c;
        }).ToList();
    }
}
