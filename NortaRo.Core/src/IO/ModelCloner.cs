using System.Text.Json.Nodes;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>
/// Slide / object copy via an in-memory serialisation round-trip.
///
/// Round-tripping through <see cref="ProjectSerializer"/> copies EVERY
/// persisted property by construction, which is exactly the fidelity a
/// duplicate needs: a copy is what the file format would have made anyway.
///
/// Fresh ids are rewritten through every cross-reference inside the copied
/// fragment, so internal references point at the copies, not the originals.
/// </summary>
public static class ModelCloner
{
    public static T CloneObject<T>(T obj, bool newIds = true) where T : SlideObject =>
        (T)Clone<SlideObject>(obj, newIds);

    public static Slide CloneSlide(Slide slide, bool newIds = true) =>
        Clone(slide, newIds);

    public static List<SlideObject> CloneObjects(
        IEnumerable<SlideObject> objects, bool newIds = true) =>
        Clone(objects.ToList(), newIds);

    /// <summary>
    /// A detached copy of <paramref name="project"/>. The serialise runs
    /// synchronously on the caller's thread; the deserialise continues on the
    /// pool with the CAPTURED bytes — the lambda never touches `project`.
    /// </summary>
    public static Task<Project> SnapshotAsync(Project project,
        CancellationToken ct = default)
    {
        var json = ProjectSerializer.SerializeFragmentUtf8(project);
        // The lambda only sees the captured bytes. The token can stop the task before it starts
        // but does not interrupt a deserialise already running.
        return Task.Run(() => ProjectSerializer.DeserializeFragment<Project>(json), ct);
    }

    public static T Clone<T>(T value, bool newIds = true) =>
        Clone(value, newIds, null);

    /// <summary>
    /// <paramref name="newIds"/>=false with an extra map still runs the
    /// remap pass — a pure cross-reference rewrite over the fragment using
    /// only the entries of <paramref name="extra"/>.
    /// </summary>
    public static T Clone<T>(T value, bool newIds, IReadOnlyDictionary<string, string>? extra)
    {
        // Compact transit object (not the indented on-disk form): it is only
        // parsed back in memory.
        var bytes = ProjectSerializer.SerializeFragmentUtf8(value);
        // With no fresh ids and no extra entries there is nothing to rewrite, so a plain
        // round-trip is enough and no node tree is built.
        if (!newIds && (extra is not { Count: > 0 })) return ProjectSerializer.DeserializeFragment<T>(bytes);

        var node = JsonNode.Parse(bytes)!;
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        if (newIds) CollectIds(node, map);
        if (extra is not null)
            foreach (var (k, v) in extra) map[k] = v;
        // The "id" properties are rewritten here too: their values are keys in the map, so a
        // copied object and every reference to it get the same new value.
        Remap(node, map);

        return ProjectSerializer.DeserializeFragment<T>(node.ToJsonString());
    }
    /// <summary>
    /// Every distinct string property VALUE in the <paramref name="value"/>
    /// fragment — read from a transit copy of the object. Copy-paste uses this
    /// to find the named dependencies a pasted item still refers to.
    /// </summary>
    public static HashSet<string> StringValues<T>(T value)
    {
        // Ordinal comparison, so values differing only by case or culture are kept apart.
        var set = new HashSet<string>(StringComparer.Ordinal);
        var bytes = ProjectSerializer.SerializeFragmentUtf8(value);
        Walk(JsonNode.Parse(bytes)!);
        return set;

        void Walk(JsonNode? n)
        {
            switch (n)
            {
                case JsonObject o:
                    foreach (var (_, v) in o) Walk(v);
                    break;
                case JsonArray a:
                    foreach (var v in a) Walk(v);
                    break;
                case JsonValue v:
                    // Only string values are gathered; numbers, booleans and nulls are skipped.
                    if (v.TryGetValue<string>(out var s)) set.Add(s);
                    break;
            }
        }
    }


    /// <summary>
    /// Ids that are safe to keep verbatim: the empty id, and human-readable
    /// lowercase kebab-case ids (a leading letter, then letters, digits and
    /// single hyphens, no trailing hyphen). An all-hex id of 8 or more
    /// characters is a generated one and is never semantic.
    /// </summary>
    public static bool IsSemanticId(string id)
    {
        // The empty id maps to nothing, so it is kept as it is.
        if (id.Length == 0) return true;
        // The hex test only applies from 8 characters on. For example, "deadbeef" is treated as
        // generated, while "cafe" falls through to the kebab-case check and is kept.
        bool allHex = id.Length >= 8;
        foreach (var ch in id)
        {
            if (!(ch is (>= '0' and <= '9') or (>= 'a' and <= 'f')))
            {
                allHex = false;
                break;
            }
        }
        if (allHex) return false;
        // Ordinal comparisons and char-range probes, not .Contains, so the
        // gate states its own rule.
        if (id[0] is < 'a' or > 'z') return false;
        foreach (var ch in id)
            if (ch is not ((>= 'a' and <= 'z') or (>= '0' and <= '9') or '-')) return false;
        return !id.EndsWith('-') && !id.Contains("--", StringComparison.Ordinal);
    }

    // Pass 1 — every "id" appearing inside the value gets a fresh id EXCEPT
    // semantic ones, which are kept verbatim. The whole fragment is
    // traversed, nested objects and arrays included.
    private static void CollectIds(JsonNode node, Dictionary<string, string> map)
    {
        switch (node)
        {
            case JsonObject o:
                foreach (var (k, v) in o)
                {
                    if (k == "id" && v is JsonValue jv
                        && jv.TryGetValue<string>(out var id)
                        && !IsSemanticId(id) && !map.ContainsKey(id))
                    {
                        // Only the first occurrence of an id gets a fresh value. Every later
                        // object with the same id shares that value, so duplicates stay consistent
                        // with each other.
                        map[id] = Ids.New();
                        // An id value is a string, so there is nothing below it to recurse into.
                        continue;
                    }
                    CollectIds(v!, map);
                }
                break;
            case JsonArray a:
                foreach (var v in a) CollectIds(v!, map);
                break;
        }
    }

    // Pass 2 — every string value equal to a mapped id is a cross-
    // reference; rewrite it in place (resolved by value, not property name,
    // so every current and future IdReference<T> site is covered).
    private static void Remap(JsonNode node, Dictionary<string, string> map)
    {
        switch (node)
        {
            case JsonObject o:
                // The keys are snapshotted first because assigning o[k] while enumerating the
                // object would modify the collection being iterated.
                foreach (var k in o.Select(kv => kv.Key).ToList())
                {
                    // A discriminator whose text happens to equal an id must not be rewritten, or
                    // the fragment would deserialise as the wrong type.
                    if (k == "$type") continue; // discriminator, never an id
                    var v = o[k];
                    if (v is JsonValue jv && jv.TryGetValue<string>(out var s)
                        && map.TryGetValue(s, out var mapped))
                        o[k] = mapped;
                    else
                        Remap(v!, map);
                }
                break;
            case JsonArray a:
                // An index loop lets an element be replaced in place, which foreach would not
                // allow.
                for (int i = 0; i < a.Count; i++)
                    if (a[i] is JsonValue jv && jv.TryGetValue<string>(out var s)
                        && map.TryGetValue(s, out var mapped))
                        a[i] = mapped;
                    else
                        Remap(a[i]!, map);
                break;
        }
    }
}
