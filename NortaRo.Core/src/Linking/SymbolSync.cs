using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Linking;

// Keeps linked instances of a symbol in step with its master: an edited
// instance updates the master, and the master's shared state flows to every
// other instance, except for the groups an instance overrides.
public static partial class SymbolSync
{
    // Per-instance keys in JSON. The discriminator is structural: a round-trip
    // comparison must not see it. The rest are SlideObject's own per-use state.
    public static readonly IReadOnlySet<string> InstanceOnlyKeys = new HashSet<string>(StringComparer.Ordinal)
    {
        "$type", "id", "name", "symbolId", "symbolOverrides", "locked", "editorHidden",
        "timeline", "stateOf", "placeholderIdx", "overriddenProps",
    };

    // The override groups; every use of a group's keys reads from KeysOf.
    public static IReadOnlyList<SymbolOverride> Groups { get; } =
        new[] { SymbolOverride.Position, SymbolOverride.Size, SymbolOverride.Text, SymbolOverride.Visibility };

    public static IReadOnlyList<string> KeysOf(SymbolOverride group) => group switch
    {
        SymbolOverride.Position => new[] { "x", "y", "order", "alignSelf", "margin" },
        SymbolOverride.Size => new[]
        {
            "width", "height", "widthMode", "heightMode", "minWidth", "maxWidth",
            "minHeight", "maxHeight", "grow", "aspectRatio",
        },
        SymbolOverride.Text => new[] { "text" },
        SymbolOverride.Visibility => new[] { "hidden", "initialState" },
        _ => Array.Empty<string>(),
    };

    // Breakpoint nests are maps rather than groups, so their keys are dropped
    // per name: the keys of every overridden group.
    private static HashSet<string> BreakpointExcluded(SymbolOverride overrides)
    {
        var out_ = new HashSet<string>(StringComparer.Ordinal);
        foreach (var g in Groups)
            if (overrides.HasFlag(g))
                out_.UnionWith(KeysOf(g));
        return out_;
    }

    private const string BreakpointsKey = "overrides";
    private static readonly string[] BreakpointNames = { "tablet", "mobile" };

    private static HashSet<string> Excluded(SymbolOverride overrides)
    {
        var excluded = new HashSet<string>(InstanceOnlyKeys, StringComparer.Ordinal);
        foreach (var g in Groups)
            if (overrides.HasFlag(g))
                excluded.UnionWith(KeysOf(g));
        return excluded;
    }

    // --- discovery ---

    // Every linked instance, in document order. Nothing here is a stored list:
    // the book is walked each time.
    public static IEnumerable<(Slide Slide, SlideObject Instance)> Instances(Project project)
        => project.AllSlides()
            .SelectMany(s => s.AllObjects().Where(o => o.SymbolId is not null).Select(o => (s, o)));

    public static IEnumerable<(Slide Slide, SlideObject Instance)> InstancesOf(Project project, SymbolDefinition def)
        => Instances(project).Where(i => i.Instance.SymbolId == def.Id);

    public static SymbolDefinition? Find(Project project, SlideObject o)
    {
        var id = o.SymbolId;
        return id is null ? null : project.Symbols.FirstOrDefault(d => d.Id == id);
    }

    // The kind must match - a stale link must degrade silently, never throw
    // or block project load.
    public static bool Compatible(SymbolDefinition def, SlideObject o)
        => def.Content is not null && def.Content.GetType() == o.GetType();

    public static bool IsOutOfSync(Project project, SlideObject o)
    {
        var def = Find(project, o);
        return def is not null && Compatible(def, o)
            && !SharedEquals(o, def.Content!, o.SymbolOverrides ?? 0);
    }

    // --- JSON mechanics ---

    public static JsonObject ToJson(SlideObject o)
        => JsonNode.Parse(ProjectSerializer.SerializeFragmentUtf8(o))!.AsObject();

    // Forget the instance's own ids and name. Ids are renamed in document
    // order: the object's own id becomes "#self", inner ids "#0", "#1", ... -
    // making this deterministic is what makes two id trees comparable at all.
    public static JsonObject Canon(JsonObject json, SymbolOverride overrides)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        // The own id is mapped before inner ids are counted, so "#self" never consumes a number
        // and inner numbering starts at zero.
        if (json["id"] is JsonValue idValue && idValue.TryGetValue<string>(out var own))
            map[own] = "#self";

        var counter = 0;
        foreach (var (key, node) in json)
            if (key != "id")
                CollectIds(node, map, ref counter);

        var result = new JsonObject();
        var excluded = Excluded(overrides);
        foreach (var (key, node) in json)
            if (!excluded.Contains(key))
                result[key] = Remap(node?.DeepClone(), map);

        // overrides is a map, so its keys are dropped per name rather than
        // wholesale. An emptied nest is what a breakpoint with nothing
        // overridden looks like, so it must compare equal with the key absent.
        if (result[BreakpointsKey] is JsonObject bp)
        {
            var excludedBreakpoint = BreakpointExcluded(overrides);
            foreach (var name in BreakpointNames)
                if (bp[name] is JsonObject nest)
                {
                    foreach (var k in excludedBreakpoint) nest.Remove(k);
                    if (nest.Count == 0) bp.Remove(name);
                }
            if (bp.Count == 0) result.Remove(BreakpointsKey);
        }

        return result;
    }

    private static void CollectIds(JsonNode? node, Dictionary<string, string> map, ref int counter)
    {
        if (node is JsonObject obj)
        {
            foreach (var (key, child) in obj)
                if (key == "id")
                {
                    if (child is JsonValue v && v.TryGetValue<string>(out var raw))
                    {
                        // The first sighting wins, so a repeated id keeps one number and later
                        // references map to the same placeholder.
                        if (!map.ContainsKey(raw)) map[raw] = "#" + counter++;
                    }
                    else CollectIds(child, map, ref counter);
                }
                else CollectIds(child, map, ref counter);
        }
        else if (node is JsonArray arr)
            foreach (var child in arr) CollectIds(child, map, ref counter);
    }

    private static JsonNode? Remap(JsonNode? node, IReadOnlyDictionary<string, string> map)
    {
        switch (node)
        {
            // Any string value equal to a collected id is renamed, not only values under an "id"
            // key, so references to inner objects compare by position too.
            case JsonValue v when v.TryGetValue<string>(out var s) && map.TryGetValue(s, out var mapped):
                return JsonValue.Create(mapped);
            case JsonObject obj:
                foreach (var key in obj.Select(kv => kv.Key).ToList())
                {
                    var remapped = Remap(obj[key], map);
                    // Only replaced nodes are written back; a child returned unchanged is already
                    // attached to this parent.
                    if (!ReferenceEquals(remapped, obj[key])) obj[key] = remapped;
                }
                return obj;
            case JsonArray arr:
                for (var i = 0; i < arr.Count; i++)
                {
                    var remapped = Remap(arr[i], map);
                    if (!ReferenceEquals(remapped, arr[i])) arr[i] = remapped;
                }
                return arr;
            default:
                return node;
        }
    }

    public static bool SharedEquals(SlideObject a, SlideObject b, SymbolOverride overrides)
        => JsonNode.DeepEquals(Canon(ToJson(a), overrides), Canon(ToJson(b), overrides));

    // --- merge / apply ---

    // The actual merge: everything shared comes from the source, overridden
    // properties stay from the target.
    public static JsonObject Merge(JsonObject target, JsonObject source, SymbolOverride keep)
    {
        // Ids are matched by JSON path rather than by value: ids from the
        // source keep the target's id at the same path, or gain fresh ones -
        // without a duplicate id in the composed project.
        var byPath = new Dictionary<string, string>(StringComparer.Ordinal);
        IdsByPath(target, "", byPath, root: true);
        var sourcePaths = new Dictionary<string, string>(StringComparer.Ordinal);
        IdsByPath(source, "", sourcePaths, root: true);

        var mapping = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (path, id) in sourcePaths)
            mapping[id] = byPath.TryGetValue(path, out var kept) ? kept : Ids.New();
        // The carrier's own id is skipped by IdsByPath, so it is mapped here separately:
        // references to the source object point at the target object instead.
        if (source["id"] is JsonValue srcId && srcId.TryGetValue<string>(out var oldId)
            && target["id"] is JsonValue tgtId && tgtId.TryGetValue<string>(out var newId))
            mapping[oldId] = newId;

        var excluded = Excluded(keep);
        var result = target.DeepClone().AsObject();
        foreach (var key in source.Select(kv => kv.Key).Concat(target.Select(kv => kv.Key)).Distinct().ToList())
        {
            if (excluded.Contains(key)) continue;
            // The overrides nest is merged per breakpoint name, so it bypasses the wholesale copy
            // below.
            if (key == BreakpointsKey) { MergeBreakpoints(result, target[key], source.TryGetPropertyValue(key, out var s) ? Remap(s?.DeepClone(), mapping) : null, keep); continue; }
            if (source.TryGetPropertyValue(key, out var node))
                result[key] = Remap(node?.DeepClone(), mapping);
            else
                result.Remove(key);
        }
        return result;
    }

    // Breakpoint nests take the source's values except for the overridden
    // groups' keys, which stay from the target.
    private static void MergeBreakpoints(JsonObject result, JsonNode? target, JsonNode? source, SymbolOverride keep)
    {
        var excluded = BreakpointExcluded(keep);
        // With no overridden group keys, or no target nest to keep from, the source's nest
        // replaces the target's whole.
        if (excluded.Count == 0 || target is not JsonObject tnest)
        {
            if (source is null) result.Remove(BreakpointsKey);
            else result[BreakpointsKey] = source;
            return;
        }
        var snest = source as JsonObject ?? new JsonObject();
        foreach (var name in BreakpointNames)
        {
            var s = snest[name] as JsonObject;
            var t = tnest[name] as JsonObject;
            if (s is null && t is null) continue;
            // A breakpoint only the target has still needs a nest, so the target's overridden keys
            // survive.
            if (s is null) snest[name] = s = new JsonObject();
            foreach (var k in excluded)
            {
                // Removed first so that a key absent on the target is also absent in the result
                // rather than left from the source.
                s.Remove(k);
                var v = t?[k];
                if (v is not null) s[k] = v.DeepClone();
            }
        }
        result[BreakpointsKey] = snest;
    }

    internal static Dictionary<string, string> PathIds(JsonObject json)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        IdsByPath(json, "", map, root: true);
        return map;
    }

    // `root` is the one exemption: the carrier's own id. Everywhere else an
    // `id` under an object participates.
    private static void IdsByPath(JsonNode? node, string path, Dictionary<string, string> into, bool root = false)
    {
        if (node is JsonObject obj)
        {
            foreach (var (key, child) in obj)
                if (key == "id")
                {
                    // TryAdd keeps the first id met at a path; the root's own id never enters, so
                    // two carriers compare by inner structure only.
                    if (!root && child is JsonValue v && v.TryGetValue<string>(out var raw)) into.TryAdd(path, raw);
                }
                else IdsByPath(child, path + "/" + key, into);
        }
        else if (node is JsonArray arr)
            for (var i = 0; i < arr.Count; i++)
                IdsByPath(arr[i], path + "/" + i, into);
    }

    // One reflect per type per process.
    private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>
        PropertyMaps = new();

    private static Dictionary<string, PropertyInfo> PropertiesOf(Type t) =>
        PropertyMaps.GetOrAdd(t, type =>
        {
            var map = new Dictionary<string, PropertyInfo>(StringComparer.Ordinal);
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetMethod is not null && p.SetMethod is { IsPublic: true } && p.GetIndexParameters().Length == 0)
                .Where(p => p.GetCustomAttribute<JsonIgnoreAttribute>()?.Condition != JsonIgnoreCondition.Always)
                .Where(p => p.GetCustomAttribute<JsonExtensionDataAttribute>() is null))
                map.TryAdd(p.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name
                           ?? JsonNamingPolicy.CamelCase.ConvertName(p.Name), p);
            return map;
        });

    // Replace `target`'s state with `desired` - the target keeps its own
    // object, so this is a merge.
    public static void ApplyJson(SlideObject target, JsonObject desired)
        => ApplyJson(target, desired, null);

    // `current` supplies "what the target holds now" from a cached
    // projection instead of re-serializing it here.
    public static void ApplyJson(SlideObject target, JsonObject desired, JsonObject? current)
    {
        current ??= ToJson(target);
        var changed = current.Select(kv => kv.Key)
            .Concat(desired.Select(kv => kv.Key)).Distinct()
            .Where(k => !InstanceOnlyKeys.Contains(k)
                        && !JsonNode.DeepEquals(current[k], desired[k]))
            .ToList();
        // Nothing but instance-only keys differs, so the decode below is skipped.
        if (changed.Count == 0) return;

        // One typed decode of the desired state, then a property copy of
        // only the keys that changed.
        var decoded = ProjectSerializer.DeserializeFragment<SlideObject>(desired.ToJsonString());
        // A desired state of another kind is ignored rather than written into a mismatched object.
        if (decoded.GetType() != target.GetType()) return;
        var writable = PropertiesOf(target.GetType());

        foreach (var key in changed)
            if (writable.TryGetValue(key, out var p))
                Assign(target, p, p.GetValue(decoded));
    }

    // Types whose resident instance is updated property by property rather
    // than replaced.
    private static bool UpdatedInPlace(Type t) =>
        t == typeof(BreakpointOverrides) || t == typeof(PropOverrides) ||
        t == typeof(ObjectEffects) || t == typeof(AccessibilityInfo);

    private static void Assign(object target, PropertyInfo p, object? value)
    {
        var old = p.GetValue(target);
        // For these types the resident object is kept and its properties overwritten, so
        // references held to it stay valid; any other value replaces the property.
        if (old is not null && value is not null && old.GetType() == value.GetType() && UpdatedInPlace(old.GetType()))
        {
            foreach (var inner in PropertiesOf(old.GetType()).Values)
                Assign(old, inner, inner.GetValue(value));
            return;
        }
        p.SetValue(target, value);
    }

    // --- propagation ---

    // The serialized fragment, slide and place of every linked instance, kept
    // per project (ConditionalWeakTable) so that Begin need not re-walk and
    // re-serialize the whole book on every edit.
    private sealed class CopyIndex
    {
        private readonly Dictionary<string, (string Slide, byte[] Bytes, string Place)> _copies
            = new(StringComparer.Ordinal);
        public readonly HashSet<string> Slides = new(StringComparer.Ordinal);
        public int Count => _copies.Count;

        public static CopyIndex Build(Project project)
        {
            var i = new CopyIndex();
            foreach (var (s, o) in Instances(project)) i.Add(s, o);
            return i;
        }

        private void Add(Slide slide, SlideObject o)
        {
            _copies[o.Id] = (slide.Id, ProjectSerializer.SerializeFragmentUtf8(o), PlaceOf(slide, o));
            Slides.Add(slide.Id);
        }

        public Dictionary<string, byte[]> BytesCopy() =>
            _copies.ToDictionary(kv => kv.Key, kv => kv.Value.Bytes, StringComparer.Ordinal);

        public Dictionary<string, string> PlacesCopy() =>
            _copies.ToDictionary(kv => kv.Key, kv => kv.Value.Place, StringComparer.Ordinal);

        // True when every linked instance on the given slides is byte-identical
        // to the snapshot and in the same place; the index is then updated in
        // place.
        public bool KeepIfUnchanged(Project project, IReadOnlySet<string> slideIds,
                                    Dictionary<string, byte[]>? before, Dictionary<string, string>? places)
        {
            var current = new List<(Slide Slide, SlideObject Inst, byte[] Bytes)>();
            foreach (var s in project.AllSlides())
            {
                if (!slideIds.Contains(s.Id)) continue;
                foreach (var checkObj in s.AllObjects())
                {
                    if (checkObj.SymbolId is null) continue;
                    // A missing snapshot, a new instance or a moved one means the index cannot be
                    // kept, so the caller falls back to a full sync.
                    if (before is null || !before.TryGetValue(checkObj.Id, out var was)
                        || places is null || places[checkObj.Id] != PlaceOf(s, checkObj))
                        return false;
                    var now = ProjectSerializer.SerializeFragmentUtf8(checkObj);
                    // Byte comparison is exact: any serialization difference, even in
                    // instance-only keys, counts as a change.
                    if (!was.AsSpan().SequenceEqual(now)) return false;
                    current.Add((s, checkObj, now));
                }
            }

            // A count mismatch means an instance on these slides was removed or moved to another
            // slide since the index was built.
            if (_copies.Count(kv => slideIds.Contains(kv.Value.Slide)) != current.Count
                || current.Any(s => !_copies.TryGetValue(s.Inst.Id, out var e) || e.Slide != s.Slide.Id))
                return false;

            // Only reached when every check passed, so the index is updated without a partial
            // write.
            foreach (var (s, o, bytes) in current)
                _copies[o.Id] = (s.Id, bytes, places![o.Id]);
            return true;
        }

        public void Refresh(Project project, IReadOnlySet<string> slideIds)
        {
            // The ids are materialized first because the dictionary cannot be changed while it is
            // enumerated.
            foreach (var id in _copies.Where(kv => slideIds.Contains(kv.Value.Slide))
                                      .Select(kv => kv.Key).ToList())
                _copies.Remove(id);
            Slides.ExceptWith(slideIds);
            foreach (var s in project.AllSlides())
            {
                if (!slideIds.Contains(s.Id)) continue;
                foreach (var o in s.AllObjects())
                    if (o.SymbolId is not null) Add(s, o);
            }
        }
    }

    // Counts full index builds per project.
    private static readonly ConditionalWeakTable<Project, StrongBox<int>> Walks = new();

    public static int IndexWalks(Project project)
        => Walks.TryGetValue(project, out var n) ? n.Value : 0;

    private static readonly ConditionalWeakTable<Project, CopyIndex> Indexes = new();

    public static Func<IModelCommand?> Begin(Project project, Action<IReadOnlySet<string>>? slidesChanged = null)
        => Begin(project, slidesChanged, null);

    public static Func<IModelCommand?> Begin(Project project,
        Action<IReadOnlySet<string>>? slidesChanged, Func<IReadOnlySet<string>>? changedSlides)
        => Begin(project, slidesChanged, changedSlides, null);

    public static Func<IModelCommand?> Begin(Project project,
        Action<IReadOnlySet<string>>? slidesChanged, Func<IReadOnlySet<string>>? changedSlides,
        Slide? openSlide)
    {
        // Without a way to learn the changed slides, the whole book is snapshotted now and
        // compared in full afterwards.
        if (changedSlides is null)
        {
            var (snapshot, snapshotPlaces) = Snapshot(project);
            return () => After(project, slidesChanged, snapshot, snapshotPlaces);
        }

        CopyIndex index;
        if (Indexes.TryGetValue(project, out var existing)) index = existing;
        else
        {
            index = CopyIndex.Build(project);
            Indexes.AddOrUpdate(project, index);
            // Counts only builds, not reuses of a cached index.
            Walks.GetOrCreateValue(project).Value++;
        }
        // The open slide is kept current copy-by-copy rather than refreshed:
        // only its copies can have moved since the last refresh.
        var before = index.Count == 0 && openSlide is null ? null : index.BytesCopy();
        var places = before is null ? null : index.PlacesCopy();
        // Only when the index already knows the open slide; otherwise its instances stay absent
        // from before and are treated as new.
        if (openSlide is not null && index.Slides.Contains(openSlide.Id))
            foreach (var o in openSlide.AllObjects())
                if (o.SymbolId is not null)
                {
                    before![o.Id] = ProjectSerializer.SerializeFragmentUtf8(o);
                    places![o.Id] = PlaceOf(openSlide, o);
                }
        // An empty snapshot is normalized to null so Sync treats every instance as new.
        if (before is { Count: 0 }) { before = null; places = null; }
        return () =>
        {
            var ids = changedSlides();
            // Returns early only if no changed slide held an instance at Begin and none holds one
            // now.
            if (ids is not null && !ids.Any(index.Slides.Contains)
                && !project.AllSlides().Any(s => ids.Contains(s.Id)
                    && s.AllObjects().Any(o => o.SymbolId is not null)))
                return null;  // no linked instance on a changed slide

            // A null set means the changed slides are unknown, so the cached index is dropped and
            // every instance is compared.
            if (ids is null) { Forget(project); return After(project, slidesChanged, before, places); }
            if (index.KeepIfUnchanged(project, ids, before, places)) return null;

            var cmd = Sync(project, before, places, ids);
            // A sync with no command left the project unchanged, so only the changed slides are
            // re-read into the index.
            if (cmd is null) { index.Refresh(project, ids); return null; }
            // Stored fragments or places would disagree with the post-state.
            Forget(project);

            return Notifying(project, slidesChanged, cmd);
        };
    }

    private static (Dictionary<string, byte[]>? Before, Dictionary<string, string>? Places) Snapshot(Project project)
    {
        Dictionary<string, byte[]>? before = null;
        Dictionary<string, string>? places = null;
        foreach (var (s, o) in Instances(project))
        {
            before ??= new(StringComparer.Ordinal);
            before[o.Id] = ProjectSerializer.SerializeFragmentUtf8(o);
            places ??= new(StringComparer.Ordinal);
            places[o.Id] = PlaceOf(s, o);
        }
        return (before, places);
    }

    private static IModelCommand? After(Project project, Action<IReadOnlySet<string>>? slidesChanged,
                                        Dictionary<string, byte[]>? before, Dictionary<string, string>? places)
    {
        var cmd = Sync(project, before, places);
        if (cmd is null) return null;
        // The project has moved since every stored fragment, id and place
        // was taken, so the cached index is dropped.
        Forget(project);

        return Notifying(project, slidesChanged, cmd);
    }

    private sealed class NotifyingCommand : IModelCommand
    {
        private readonly IModelCommand _inner;
        private readonly Action _notify;
        public NotifyingCommand(IModelCommand inner, Action notify) { _inner = inner; _notify = notify; }
        public string Description => _inner.Description;
        public void Execute() { _inner.Execute(); _notify(); }
        public void Undo() { _inner.Undo(); _notify(); }
    }

    private static IModelCommand? Notifying(Project project, Action<IReadOnlySet<string>>? slidesChanged, IModelCommand cmd)
    {
        // Only the slides holding instances the command writes are reported.
        if (slidesChanged is null) return cmd;
        var targets = new HashSet<object>(ReferenceEqualityComparer.Instance);
        Targets(cmd, targets);
        // Slides are collected now, before execution, so Execute and Undo report the same set.
        var slides = Instances(project).Where(i => targets.Contains(i.Instance)).Select(i => i.Slide.Id)
                                       .ToHashSet(StringComparer.Ordinal);
        return new NotifyingCommand(cmd, () => slidesChanged(slides));
    }

    // Drops the cached copy index; the next Begin rebuilds it.
    public static void Forget(Project project) => Indexes.Remove(project);

    private static void Targets(IModelCommand c, HashSet<object> into)
    {
        if (c is CompositeCommand comp) foreach (var i in comp.Commands) Targets(i, into);
        else if (c is IPropertyWriteCommand w) into.Add(w.Target);
    }

    // Composes two pending syncs: the first's command is executed while the
    // second is computed, then undone, and both come back as one command.
    public static Func<IModelCommand?>? Chain(Func<IModelCommand?>? first, Func<IModelCommand?>? second)
    {
        if (first is null) return second;
        if (second is null) return first;
        return () =>
        {
            // The probe is executed so that second() computes against the post-first state; the
            // finally undoes it even if second throws, leaving the project as it was found.
            var probe = first();
            if (probe is null) return second();
            probe.Execute();
            IModelCommand? next;
            try { next = second(); }
            finally { probe.Undo(); }
            // When the second sync has nothing to do, the probe alone is returned rather than a
            // composite of one.
            return next is null ? probe : new CompositeCommand(probe.Description, new[] { probe, next });
        };
    }

    // Propagate linked-object edits. `before` and `placesBefore` hold each
    // instance's serialized fragment and place from before the edit, keyed by
    // instance id. `onlySlides` limits the comparison to the named slides.
    public static IModelCommand? Sync(Project project, IReadOnlyDictionary<string, byte[]>? before,
                                      IReadOnlyDictionary<string, string>? placesBefore = null)
        => Sync(project, before, placesBefore, null);

    public static IModelCommand? Sync(Project project, IReadOnlyDictionary<string, byte[]>? before,
                                      IReadOnlyDictionary<string, string>? placesBefore,
                                      IReadOnlySet<string>? onlySlides)
    {
        var commands = new List<IModelCommand>();
        var instances = Instances(project).ToList();

        HashSet<string>? moved = null;
        if (placesBefore is not null)
            foreach (var (s, o) in instances)
                if (onlySlides is null || onlySlides.Contains(s.Id))
                    if (placesBefore.TryGetValue(o.Id, out var was) && was != PlaceOf(s, o))
                        (moved ??= new HashSet<string>(StringComparer.Ordinal)).Add(o.Id);

        HashSet<SlideObject>? unchanged = null;
        if (onlySlides is not null && before is not null)
            foreach (var (s, o) in instances)
                if (!onlySlides.Contains(s.Id) && before.ContainsKey(o.Id))
                    (unchanged ??= new HashSet<SlideObject>(ReferenceEqualityComparer.Instance)).Add(o);

        // Groups by symbol id; each group is reconciled against its own master independently.
        foreach (var group in instances.Select(i => i.Instance).GroupBy(o => o.SymbolId, StringComparer.Ordinal))
        {
            var def = project.Symbols.FirstOrDefault(d => d.Id == group.Key);
            if (def?.Content is null)
            {
                // No master: instances that appeared with this edit are unlinked.
                foreach (var o in group.Where(o => before is null || !before.ContainsKey(o.Id)))
                    commands.Add(SymbolCommands.UnlinkCore(o, "Unlink"));
                continue;
            }
            var master = def.Content;
            var masterJson = ToJson(master);
            // Instances of another kind are left untouched: they neither drive the master nor
            // receive its state.
            var compatible = group.Where(o => Compatible(def, o)).ToList();

            // No instance on a changed slide, nothing to compare.
            if (unchanged is not null && compatible.All(unchanged.Contains)) continue;

            // Paired: the instance is new since the snapshot or has moved.
            // Other instances count only when their bytes changed.
            var touched = compatible
                .Where(o => unchanged is null || !unchanged.Contains(o))
                .Select(o => (Inst: o, Bytes: ProjectSerializer.SerializeFragmentUtf8(o)))
                .Select(t => (t.Inst, t.Bytes,
                    Paired: before is null || !before.ContainsKey(t.Inst.Id) || (moved?.Contains(t.Inst.Id) ?? false)))
                .Where(t => t.Paired || !t.Bytes.AsSpan().SequenceEqual(before![t.Inst.Id].AsSpan()))
                .ToList();
            if (touched.Count == 0) continue;

            var copies = compatible.Select(o =>
            {
                var hit = touched.FirstOrDefault(x => ReferenceEquals(x.Inst, o));
                // A default tuple has a null Inst, which marks an instance that was not touched.
                return hit.Inst is null
                    ? (Inst: o, Json: (JsonObject?)null, OverridesNow: o.SymbolOverrides ?? 0, Paired: false, Touched: false)
                    : (Inst: o, Json: (JsonObject?)JsonNode.Parse(hit.Bytes)!.AsObject(), OverridesNow: o.SymbolOverrides ?? 0, Paired: hit.Paired, Touched: true);
            }).ToList();

            // An existing instance edited in place that now differs from the
            // master drives the master.
            var driven = copies.FirstOrDefault(c => c.Touched && !c.Paired
                                                    && !JsonNode.DeepEquals(Canon(c.Json!, c.OverridesNow), Canon(masterJson, c.OverridesNow)));
            // Nothing differs from the master and no instance is new or moved, so there is nothing
            // to send.
            if (driven.Inst is null && !copies.Any(c => c.Paired)) continue;

            List<(string Key, PropertyInfo Property, object? Value)>? propagatable = null;
            List<(string Key, PropertyInfo Property, JsonNode Value)>? whole = null;
            if (driven.Inst is not null)
            {
                var authorJson = Merge(masterJson, driven.Json!, driven.OverridesNow);
                commands.Add(SymbolApplyCommand.Fresh(master, masterJson, authorJson, "Update Linked Object"));
                // Plain property edits go to the other instances as property
                // writes; everything else takes the JSON merge below.
                propagatable = ScalarDelta(master.GetType(), masterJson, authorJson);
                // The keyed delta is tried only when the scalar delta does not apply; a null from
                // both falls through to the JSON merge.
                if (propagatable is null)
                    whole = KeyedDelta(master.GetType(), masterJson, authorJson);
                // Later merges use the updated master, so other instances receive the edit just
                // made.
                masterJson = authorJson;
            }

            foreach (var t in copies)
                if (!ReferenceEquals(t.Inst, driven.Inst) && (driven.Inst is not null || t.Paired))
                {
                    var overrides = t.OverridesNow;
                    // Untouched instances take property writes, skipping keys of groups they
                    // override and values already equal.
                    if (propagatable is not null && !t.Touched)
                    {
                        var dropped = Excluded(overrides);
                        foreach (var (key, p, value) in propagatable)
                            if (!dropped.Contains(key) && !Equals(p.GetValue(t.Inst), value))
                                commands.Add(SetPropertyCommand.Create(t.Inst, p.Name, value, "Update Linked Object"));
                        continue;
                    }
                    if (whole is not null && !t.Touched)
                    {
                        var dropped = Excluded(overrides);
                        foreach (var (key, p, value) in whole)
                            if (!dropped.Contains(key))
                                commands.Add(SetPropertyCommand.Create(t.Inst, p.Name,
                                    JsonSerializer.Deserialize(value, p.PropertyType, ProjectSerializer.Options),
                                    "Update Linked Object"));
                        continue;
                    }
                    var json = t.Json ?? ToJson(t.Inst);
                    // Paired instances are merged from the master even if unchanged, since their
                    // place or presence is new.
                    if (t.Paired)
                    {
                        // A new or moved instance keeps its own position and
                        // size where they differ from the master.
                        if (!SameKeys(json, masterJson, SymbolOverride.Position))
                            overrides |= SymbolOverride.Position;
                        if (!SameKeys(json, masterJson, SymbolOverride.Size))
                            overrides |= SymbolOverride.Size;
                        // The override flags are written only when new groups were added, and
                        // before the merge that relies on them.
                        if (overrides != t.OverridesNow)
                            commands.Add(SetPropertyCommand.Create(t.Inst, nameof(SlideObject.SymbolOverrides),
                                overrides, "Linked Object Overrides"));
                    }
                    var updated = Merge(json, masterJson, overrides);
                    if (!JsonNode.DeepEquals(updated, json))
                        commands.Add(SymbolApplyCommand.Fresh(t.Inst, json, updated, "Update Linked Object"));
                }
        }

        // Linked objects on transient slides are always unlinked.
        foreach (var o in project.TransientSlides.SelectMany(s => s.AllObjects()).Where(o => o.SymbolId is not null))
            commands.Add(SymbolCommands.UnlinkCore(o, "Unlink"));

        return commands.Count == 0 ? null : new CompositeCommand("Update Linked Objects", commands);
    }

    // Property-level delta between two master states: every changed key must
    // be a plain, replaceable property whose values carry no live id, or the
    // result is null. Also null when nothing changed.
    internal static List<(string Key, PropertyInfo Property, JsonNode Value)>? KeyedDelta(Type type, JsonObject before, JsonObject after)
    {
        var writable = PropertiesOf(type);
        List<(string Key, PropertyInfo Property, JsonNode Value)>? changed = null;
        HashSet<string>? liveIds = null;
        foreach (var key in before.Select(kv => kv.Key).Concat(after.Select(kv => kv.Key)).Distinct().ToList())
        {
            if (InstanceOnlyKeys.Contains(key) || JsonNode.DeepEquals(before[key], after[key])) continue;
            // Breakpoint nests, unknown or in-place types, a key removed in the new state, and
            // custom-converted properties cannot be replayed as a single property write.
            if (key == BreakpointsKey
                || after[key] is not { } v
                || !writable.TryGetValue(key, out var p)
                || UpdatedInPlace(p.PropertyType)
                || !PlainJsonProperty(p))
                return null;
            if (liveIds is null)
            {
                // Built lazily on the first changed key; holds every inner id of both states plus
                // both own ids.
                liveIds = new HashSet<string>(PathIds(before).Values.Concat(PathIds(after).Values),
                                              StringComparer.Ordinal);
                foreach (var side in new[] { before, after })
                    if (side["id"] is JsonValue idValue && idValue.TryGetValue<string>(out var own))
                        liveIds.Add(own);
            }
            // A value that refers to a live id, or any object carrying an "id" key, would copy a
            // reference, so the whole delta is refused.
            if (HoldsId(before[key], liveIds) || HoldsId(v, liveIds)) return null;
            (changed ??= new()).Add((key, p, v));
        }
        return changed;
    }

    // Only properties whose JSON attributes are limited to naming, ignoring
    // and ordering round-trip as plain values.
    private static bool PlainJsonProperty(PropertyInfo p) => s_plain.GetOrAdd(p, prop => prop
        .GetCustomAttributes<JsonAttribute>(inherit: true)
        .All(a => a is JsonPropertyNameAttribute or JsonIgnoreAttribute or JsonPropertyOrderAttribute));
    private static readonly ConcurrentDictionary<PropertyInfo, bool> s_plain = new();

    private static bool HoldsId(JsonNode? node, HashSet<string> ids) => node switch
    {
        JsonValue v when v.TryGetValue<string>(out var s) => ids.Contains(s),
        JsonObject obj => obj.Any(kv => kv.Key == "id" || HoldsId(kv.Value, ids)),
        JsonArray arr => arr.Any(child => HoldsId(child, ids)),
        _ => false,
    };

    // Where an object lives, as a comparable string: its parent's id, or its
    // layer's id; empty when it cannot be found.
    public static string PlaceOf(Slide slide, SlideObject o)
    {
        var loc = ObjectLocation.Find(slide, o);
        // An empty place never equals a found place, so an object that stops being found counts as
        // moved.
        return loc is null ? string.Empty : loc.Parent?.Id ?? loc.Layer.Id;
    }

    private static bool SameKeys(JsonObject a, JsonObject b, SymbolOverride group)
        => KeysOf(group).All(k => JsonNode.DeepEquals(a[k], b[k]) && BreakpointNames.All(bp =>
            JsonNode.DeepEquals(a[BreakpointsKey]?[bp]?[k], b[BreakpointsKey]?[bp]?[k])));

    // A copy of `project` with every linked instance composed from its master
    // and given the master's triggers. When nothing is out of sync and no
    // master has triggers, the project itself is returned.
    public static Project Expanded(Project project)
    {
        // The check runs over the original project so the clone is made only when some instance
        // will change.
        if (!Instances(project).ToList().Any(i => IsOutOfSync(project, i.Instance)
            || Find(project, i.Instance)?.Triggers is { Count: > 0 }))
            return project;
        // The clone is mutated in place; the caller's project is never written.
        var copy = ModelCloner.Clone(project, false);
        foreach (var (slide, instance) in Instances(copy).ToList())
        {
            var def = Find(copy, instance);
            if (def is null || !Compatible(def, instance)) continue;

            ApplyJson(instance, Merge(ToJson(instance), ToJson(def.Content!),
                                      instance.SymbolOverrides ?? 0));
            // The master's triggers are added to the copy's layer, so each expanded instance
            // carries its own.
            if (def.Triggers.Count > 0)
            {
                var where = ObjectLocation.Find(slide, instance);
                if (where is not null)
                    foreach (var t in SymbolTriggers.ForCopy(def, instance, true))
                        where.Layer.Triggers.Add(t);
            }
        }
        return copy;
    }
}
