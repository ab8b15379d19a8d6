/*
 * Compares two versions of a project and reports the differences as DiffEntry records. Compare
 * builds one list of project-level entries and one SlideDiff for each slide that was added,
 * removed, moved or changed. Slides, scenes, layers, objects and triggers are matched by id, not
 * by position. Within a matched item, Strip removes the keys that hold nested items, so
 * ChangedKeys names only the item's own properties while CompareNodes walks the nested items on
 * its own. When an object's text changes, DiffPlex adds a line diff.
 */
using System.Text.Json.Nodes;
using NortaRo.Core.IO;
using NortaRo.Core.Linking;
using NortaRo.Core.Model;
using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;

namespace NortaRo.Core.Versioning;

/// <summary>
/// Reports what changed between two versions of a project. It works on the
/// serialized form, not on the live objects.
/// </summary>
public static class ProjectComparer
{
    /// <summary>
    /// Longest excerpt of removed or added text before it is cut and "..." is appended.
    /// </summary>
    private const int ExcerptLength = 60;
    /// <summary>
    /// ChangedKeys names at most this many keys and summarizes the rest as "and N more".
    /// </summary>
    private const int MaxChangedPropertiesShown = 6;

    /// <summary>
    /// Strip drops these keys before comparing. Besides the nested containers this includes "id",
    /// since items are already matched by id.
    /// </summary>
    private static readonly string[] s_containerKeys =
        ["objects", "children", "triggers", "layers", "baseLayer", "id"];

    /// <summary>
    /// Settings and scenes come first in the project list. A slide with nothing
    /// recorded against it is left out.
    /// </summary>
    public static ProjectDiff Compare(Project older, Project newer)
    {
        ArgumentNullException.ThrowIfNull(older);
        ArgumentNullException.ThrowIfNull(newer);

        // The helpers fill this list in call order: settings, scenes, variables, assets, linked
        // objects, and last the slide order entry.
        var project = new List<DiffEntry>();
        CompareSettings(older, newer, project);
        CompareScenes(older, newer, project);
        CompareById(older.Variables, newer.Variables, v => v.Id, v => v.Name,
                    ChangeTarget.Variable, project);
        // With compareContent false, assets are only reported as added or removed, so an asset
        // edited under the same id yields no entry.
        CompareById(older.Assets, newer.Assets, a => a.Id, a => a.OriginalName,
                    ChangeTarget.Asset, project, compareContent: false);
        CompareLinkedObjects(older, newer, project);

        // Each older slide with the id of the scene that holds it; the first slide with an id wins.
        var oldSlides = older.Scenes.SelectMany(sc => sc.Slides.Select(s => (Slide: s, SceneId: sc.Id)))
                                    .DistinctBy(x => x.Slide.Id, StringComparer.Ordinal).ToDictionary(x => x.Slide.Id, StringComparer.Ordinal);
        // Ids of every slide in the newer project. They are used later to find removed slides and
        // to limit the order check.
        var newIds = new HashSet<string>(StringComparer.Ordinal);
        var slides = new List<SlideDiff>();
        foreach (var scene in newer.Scenes)
        {
            foreach (var slide in scene.Slides)
            {
                newIds.Add(slide.Id);
                // A slide id that no older slide had makes the slide Added, with no entries.
                if (!oldSlides.TryGetValue(slide.Id, out var before))
                    slides.Add(new SlideDiff(slide.Id, slide.Name, ChangeKind.Added, []));
                else
                {
                    var entries = CompareSlide(before.Slide, slide);
                    // A slide counts as moved when the id of the scene holding it differs, even if
                    // its content is equal.
                    bool moved = before.SceneId != scene.Id;
                    if (entries.Count > 0 || moved)
                    {
                        // The move entry goes first. If it is the only entry the slide's kind is
                        // Moved, otherwise Changed; for example, a moved slide with one renamed
                        // layer has two entries and kind Changed.
                        if (moved) entries.Insert(0, new DiffEntry(
                            ChangeKind.Moved, ChangeTarget.Slide, slide.Name, $"to scene \"{scene.Name}\""));
                        slides.Add(new SlideDiff(slide.Id, slide.Name,
                                   moved && entries.Count == 1 ? ChangeKind.Moved : ChangeKind.Changed, entries));
                    }
                }
            }
        }
        // An older slide whose id no newer scene holds is reported as Removed, with no entries.
        foreach (var removed in older.AllSlides().Where(s => !newIds.Contains(s.Id)))
            slides.Add(new SlideDiff(removed.Id, removed.Name, ChangeKind.Removed, []));

        // Only the order of slides that exist in both versions. A deleted slide
        // changes every position after it, which would otherwise come out as a
        // reorder nobody performed.
        var before2 = older.AllSlides().Select(s => s.Id).Where(newIds.Contains).ToList();
        // Example: older A,B,C and newer A,C,B,D give A,B,C against A,C,B, so an entry is added.
        // Older A,B,C and newer A,C give A,C against A,C, so no entry is added.
        var after2 = newer.AllSlides().Select(s => s.Id).Where(oldSlides.ContainsKey).ToList();
        if (!before2.SequenceEqual(after2))
            project.Add(new DiffEntry(ChangeKind.Changed, ChangeTarget.Slide, "Slide order",
                                      "slides were reordered"));

        return new ProjectDiff { Project = project, Slides = slides };
    }

    private static void CompareSettings(Project a, Project b, List<DiffEntry> into)
    {
        // Equals(object, object) compares boxed numbers by value. The detail shows the old value,
        // then the new one, e.g. "800" to "1024".
        void Put(string name, object? x, object? y)
        {
            if (!Equals(x, y))
                into.Add(new DiffEntry(ChangeKind.Changed, ChangeTarget.Setting, name, $"\"{x}\" to \"{y}\""));
        }

        Put("Title", a.Title, b.Title);
        Put("Author", a.Author, b.Author);
        Put("Language", a.Language, b.Language);
        Put("Slide width", a.SlideWidth, b.SlideWidth);
        Put("Slide height", a.SlideHeight, b.SlideHeight);
    }

    private static void CompareScenes(Project a, Project b, List<DiffEntry> into)
    {
        // ToDictionary throws on a repeated key, so scene ids in the older project must be unique.
        var byId = a.Scenes.ToDictionary(s => s.Id, StringComparer.Ordinal);
        foreach (var scene in b.Scenes)
        {
            if (!byId.TryGetValue(scene.Id, out var before))
                into.Add(new DiffEntry(ChangeKind.Added, ChangeTarget.Scene, scene.Name));
            else if (before.Name != scene.Name)
                into.Add(new DiffEntry(ChangeKind.Changed, ChangeTarget.Scene, scene.Name,
                                       $"renamed from \"{before.Name}\""));
        }
        // Scenes whose ids are gone from the newer project are reported as Removed, after any
        // added or renamed ones.
        var current = b.Scenes.Select(s => s.Id).ToHashSet(StringComparer.Ordinal);
        foreach (var scene in a.Scenes.Where(s => !current.Contains(s.Id)))
            into.Add(new DiffEntry(ChangeKind.Removed, ChangeTarget.Scene, scene.Name));
    }

    /// <summary>
    /// Matches the two sequences by the id selector. New ids are Added, and ids only in the older
    /// sequence are Removed. When compareContent is true, matched items are serialized and compared
    /// as JSON. Older ids must be unique because of ToDictionary.
    /// </summary>
    private static void CompareById<T>(IEnumerable<T> a, IEnumerable<T> b, Func<T, string> id,
                                       Func<T, string> name, ChangeTarget target,
                                       List<DiffEntry> into, bool compareContent = true) where T : class
    {
        var previous = a.ToDictionary(id, StringComparer.Ordinal);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var item in b)
        {
            seen.Add(id(item));
            if (!previous.TryGetValue(id(item), out var before))
            {
                into.Add(new DiffEntry(ChangeKind.Added, target, name(item)));
                continue;
            }
            if (!compareContent) continue;
            var x = Json(before);
            var y = Json(item);
            // A side that serializes to JSON null parses to null, and the pair is skipped. For
            // JSON that is not an object, the as casts give null and the detail stays empty.
            if (x is not null && y is not null && !JsonNode.DeepEquals(x, y))
                into.Add(new DiffEntry(ChangeKind.Changed, target, name(item), ChangedKeys(x as JsonObject, y as JsonObject)));
        }
        foreach (var (_, removed) in previous.Where(kv => !seen.Contains(kv.Key)))
            into.Add(new DiffEntry(ChangeKind.Removed, target, name(removed)));
    }

    private static void CompareLinkedObjects(Project a, Project b, List<DiffEntry> into)
    {
        // Each matched definition is removed from this dictionary, so what is left at the end is
        // exactly the definitions missing from the newer project.
        var before = a.Symbols.ToDictionary(d => d.Id, StringComparer.Ordinal);

        // Counts instances in the newer project only. A count of 1 gives "1 copy", and any other
        // count gives e.g. "0 copies" or "3 copies".
        string Uses(SymbolDefinition d)
        {
            int copies = SymbolSync.InstancesOf(b, d).Count();
            return copies switch
            {
                1 => "1 copy",
                _ => $"{copies} copies"
            };
        }

        foreach (var after in b.Symbols)
        {
            if (!before.Remove(after.Id, out var was))
            {
                into.Add(new DiffEntry(ChangeKind.Added, ChangeTarget.LinkedObject, after.Name, Uses(after)));
                continue;
            }
            var changes = new List<string>();
            if (was.Name != after.Name)
                changes.Add($"renamed from \"{was.Name}\"");
            // Both sides go through the same SymbolSync conversion. DeepEquals treats two null
            // contents as equal. When ChangedKeys has no key to name, as when one side is null,
            // the detail falls back to "content".
            var x = was.Content is null ? null : SymbolSync.Canon(SymbolSync.ToJson(was.Content), SymbolOverride.None);
            var y = after.Content is null ? null : SymbolSync.Canon(SymbolSync.ToJson(after.Content), SymbolOverride.None);
            if (!JsonNode.DeepEquals(x, y))
                changes.Add(ChangedKeys(x, y) is { Length: > 0 } keys ? keys : "content");
            // Trigger signatures are compared in order, so a reorder alone counts as a change.
            // Counts are shown only when they differ, e.g. "shared triggers 2 to 3".
            if (!was.Triggers.Select(SymbolTriggers.Signature)
                    .SequenceEqual(after.Triggers.Select(SymbolTriggers.Signature)))
                changes.Add(after.Triggers.Count != was.Triggers.Count
                    ? $"shared triggers {was.Triggers.Count} to {after.Triggers.Count}"
                    : "shared triggers");
            // Example detail: renamed from "Logo", shared triggers (4 copies).
            if (changes.Count > 0)
                into.Add(new DiffEntry(ChangeKind.Changed, ChangeTarget.LinkedObject, after.Name,
                                       string.Join(", ", changes) + " (" + Uses(after) + ")"));
        }
        foreach (var removed in before.Values)
            into.Add(new DiffEntry(ChangeKind.Removed, ChangeTarget.LinkedObject, removed.Name));
    }

    /// <summary>
    /// Serializes a model object to UTF-8 JSON with the project serializer and parses the result
    /// into a node tree for comparison.
    /// </summary>
    private static JsonNode? Json<T>(T value) where T : class =>
        JsonNode.Parse(ProjectSerializer.SerializeFragmentUtf8(value));

    private static List<DiffEntry> CompareSlide(Slide before, Slide after)
    {
        var entries = new List<DiffEntry>();
        // The casts assume that a slide serializes to a JSON object.
        var x = (JsonObject)Json(before)!;
        var y = (JsonObject)Json(after)!;
        // Equal JSON yields no entries, which Compare treats as an unchanged slide unless it
        // moved.
        if (JsonNode.DeepEquals(x, y))
            return entries;

        // Layers and id are stripped first, so a layer edit is not also reported as a slide
        // property change.
        var propertyChange = ChangedKeys(Strip(x), Strip(y));
        if (propertyChange.Length > 0)
            entries.Add(new DiffEntry(ChangeKind.Changed, ChangeTarget.Slide, after.Name, propertyChange));

        var before2 = Layers(x);
        var after2 = Layers(y);
        // Layers are matched by id. For each matched layer, its objects are compared, recursively
        // through "children", and then its triggers; all of them add to the same list.
        CompareNodes(before2, after2, ChangeTarget.Layer, entries,
                     compareChildren: (lo, ln) =>
                     {
                         CompareNodes(Items(lo, "objects"), Items(ln, "objects"), ChangeTarget.Object, entries,
                                      recurse: "children");
                         CompareNodes(Items(lo, "triggers"), Items(ln, "triggers"), ChangeTarget.Trigger, entries);
                     });
        return entries;
    }

    /// <summary>The bottom layer is stored apart, it still gets its own entries.</summary>
    private static List<JsonObject> Layers(JsonObject slide)
    {
        // The base layer is listed first, followed by the other layers.
        var all = new List<JsonObject>();
        if (slide["baseLayer"] is JsonObject b) all.Add(b);
        all.AddRange(Items(slide, "layers"));
        return all;
    }

    /// <summary>
    /// A null owner, a missing key or a non-array value yields an empty list, and array elements
    /// that are not objects are dropped.
    /// </summary>
    private static List<JsonObject> Items(JsonObject? owner, string key) =>
        owner?[key] is JsonArray a ? a.OfType<JsonObject>().ToList() : [];

    /// <summary>
    /// The parts of an item that hold other items. Those are compared separately
    /// and item by item, so a change inside a group is not also reported as a
    /// change of the group.
    /// </summary>
    private static JsonObject Strip(JsonObject node)
    {
        // Values are deep-cloned because a JsonNode can have only one parent, and adding the
        // original node to a new object would throw.
        var copy = new JsonObject();
        foreach (var (key, value) in node)
            if (!s_containerKeys.Contains(key, StringComparer.Ordinal)) copy[key] = value?.DeepClone();
        return copy;
    }

    private static void CompareNodes(List<JsonObject> before, List<JsonObject> after,
                                     ChangeTarget target, List<DiffEntry> into,
                                     string? recurse = null,
                                     Action<JsonObject, JsonObject>? compareChildren = null)
    {
        // Items without an id are never matched, added or removed. If an id repeats in the older
        // list, the later item wins.
        var byId = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
        foreach (var n in before)
            if (IdOf(n) is { } id) byId[id] = n;

        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var node in after)
        {
            if (IdOf(node) is not { } id)
                continue;
            seen.Add(id);
            if (!byId.TryGetValue(id, out var old))
            {
                into.Add(new DiffEntry(ChangeKind.Added, target, NameOf(node, target)));
                continue;
            }
            var x = Strip(old);
            var y = Strip(node);
            if (!JsonNode.DeepEquals(x, y))
            {
                into.Add(new DiffEntry(ChangeKind.Changed, target, NameOf(node, target),
                                       ChangedKeys(x, y)));
                // When an object's text runs change, a separate Text entry carries a line diff.
                // The text is also part of the stripped JSON, so the property entry names "text"
                // as well.
                if (target == ChangeTarget.Object && TextOf(old) is { } oldText &&
                    TextOf(node) is { } newText && oldText != newText)
                    into.Add(new DiffEntry(ChangeKind.Changed, ChangeTarget.Text,
                                           NameOf(node, target), TextDetail(oldText, newText)));
            }
            // Children are compared even when the parent itself is unchanged. The recursion keeps
            // the same target and key but passes no compareChildren.
            if (recurse is not null)
                CompareNodes(Items(old, recurse), Items(node, recurse), target, into, recurse);
            compareChildren?.Invoke(old, node);
        }
        foreach (var (_, removed) in byId.Where(kv => !seen.Contains(kv.Key)))
            into.Add(new DiffEntry(ChangeKind.Removed, target, NameOf(removed, target)));
    }

    private static string? IdOf(JsonObject n) => n["id"]?.GetValue<string>();

    private static string NameOf(JsonObject n, ChangeTarget target)
    {
        // A name that is not blank is used as it stands.
        if (!string.IsNullOrWhiteSpace(n["name"]?.GetValue<string>()))
            return n["name"]!.GetValue<string>();
        string? label = n["$type"]?.GetValue<string>() ?? n["type"]?.GetValue<string>();
        // Triggers are named by their action type, then their event type, then "trigger". Other
        // items use "$type", then "type", then the target's name.
        if (target == ChangeTarget.Trigger)
        {
            return n["action"]?["$type"]?.GetValue<string>()
                      ?? n["event"]?["$type"]?.GetValue<string>() ?? "trigger";
        }
        return label ?? target.ToString();
    }

    private static string ChangedKeys(JsonObject? a, JsonObject? b)
    {
        if (a is null || b is null)
            return string.Empty;
        var changed = new List<string>();
        // Keys are listed in the newer object's order, followed by keys that exist only in the
        // older one. Example: eight changed keys list six and end with "and 2 more".
        foreach (var kv in b)
            if (!a.TryGetPropertyValue(kv.Key, out var before) || !JsonNode.DeepEquals(before, kv.Value))
                changed.Add(kv.Key);
        foreach (var kv in a)
            if (!b.ContainsKey(kv.Key) && !changed.Contains(kv.Key))
                changed.Add(kv.Key);
        if (changed.Count == 0)
            return string.Empty;
        var head = string.Join(", ", changed.Take(MaxChangedPropertiesShown));
        return changed.Count <= MaxChangedPropertiesShown
            ? head
            : $"{head} and {changed.Count - MaxChangedPropertiesShown} more";
    }

    /// <summary>
    /// The runs of each paragraph are concatenated, and paragraphs are joined with newlines; a
    /// paragraph without runs becomes an empty line. An object without a text object holding a
    /// paragraphs array gives null, and then no Text entry is made.
    /// </summary>
    private static string? TextOf(JsonObject obj) =>
        obj["text"] is JsonObject text && text["paragraphs"] is JsonArray paragraphs
            ? string.Join("\n", paragraphs.OfType<JsonObject>().Select(p =>
                  string.Concat((p["runs"] is JsonArray runs ? runs : new JsonArray())
                      .OfType<JsonObject>().Select(r => r["text"]?.GetValue<string>() ?? string.Empty))))
            : null;

    /// <summary>
    /// The changed lines of a text, with a short excerpt of each.
    /// </summary>
    private static string TextDetail(string before, string after)
    {
        // DiffPlex compares line by line, so an edited line appears once as Deleted and once as
        // Inserted.
        var model = new InlineDiffBuilder(new Differ()).BuildDiffModel(before, after);
        var removed = model.Lines.Where(l => l.Type is ChangeType.Deleted).Select(l => l.Text).ToList();
        var added = model.Lines.Where(l => l.Type is ChangeType.Inserted).Select(l => l.Text).ToList();

        static string Excerpt(IEnumerable<string> lines)
        {
            var joined = string.Join(" / ", lines);
            // Lines are joined with " / " and cut at ExcerptLength. Example: "Hi" to "Hello" gives
            // -1 +1 lines: "Hi" to "Hello".
            return joined.Length > ExcerptLength ? joined[..ExcerptLength] + "..." : joined;
        }

        return $"-{removed.Count} +{added.Count} lines: \"{Excerpt(removed)}\" to \"{Excerpt(added)}\"";
    }
}
