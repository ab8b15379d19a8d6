using System.Text.Json;
using System.Text.Json.Serialization;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>
/// Keeps the saved form of slides in memory, so that saving the same project again turns
/// only the slides that changed back into the long written form. The rest are written
/// from the copy kept here.
/// </summary>
/// <remarks>
/// <para>
/// The cache is attached to one save, never to the serializer: a serializer holds no
/// state between saves, so one settings object is used by any number of projects without
/// them mixing. The cache is kept by the caller that holds the project.
/// </para>
/// <para>
/// After a completed save, the forms of slides that save did not visit are taken away,
/// which stops the cache from holding slides long after they have been replaced.
/// </para>
/// </remarks>
public sealed class SlideJsonCache
{
    // The written form of a slide that has not changed since it was last saved, kept as
    // the bytes the serializer writes.
    private readonly Dictionary<Slide, byte[]> _entries =
        new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// Entries are keyed by slide instance, not by Id: a replaced slide with the same Id is written
    /// from scratch.
    /// </summary>
    public int Count => _entries.Count;

    /// <summary>How much the cached pieces hold, in bytes.</summary>
    public long Bytes => _entries.Values.Sum(b => (long)b.Length);

    /// <summary>How many slides were written from the cache, the last time it was used.</summary>
    public int LastReused { get; private set; }

    /// <summary>How many slides were written from scratch, the last time it was used.</summary>
    public int LastSerialized { get; private set; }

    public void Clear() => _entries.Clear();

    /// <summary>
    /// Takes away the saved form of some slides, leaving the rest. They are written from
    /// scratch the next time they are saved. With no set given, everything is taken away.
    /// </summary>
    /// <remarks>
    /// A completed save takes away the form of every slide it did not visit, so this is
    /// only needed when a slide that is still in the project is known to have changed.
    /// </remarks>
    public void Invalidate(IReadOnlySet<string>? slideIds)
    {
        if (slideIds is null)
        {
            Clear();
            return;
        }
        if (slideIds.Count == 0 || _entries.Count == 0)
        {
            return;
        }
        List<Slide>? dropped = null;
        foreach (Slide cached in _entries.Keys)
        {
            // A slide id can appear on more than one cached instance; all of them are dropped.
            if (slideIds.Contains(cached.Id))
            {
                (dropped ??= new List<Slide>()).Add(cached);
            }
        }
        if (dropped is not null)
        {
            // Removal waits until after the loop, because a dictionary cannot change while its
            // keys are being enumerated.
            foreach (Slide cached in dropped)
            {
                _entries.Remove(cached);
            }
        }
    }

    internal void Begin()
    {
        LastReused = 0;
        LastSerialized = 0;
        // A new set for each save, so slides visited by an earlier save do not keep their entries.
        _visited = new HashSet<Slide>(ReferenceEqualityComparer.Instance);
    }

    // The slides the save visited. At the end, every form that was not visited is taken
    // away: the cache then holds exactly the slides of the project that was just saved,
    // no matter how its slides were built.
    private HashSet<Slide>? _visited;

    internal void End(bool completed)
    {
        // When every entry was visited the counts match and the sweep is skipped.
        if (completed && _visited is not null && _visited.Count < _entries.Count)
        {
            foreach (Slide cached in _entries.Keys.Where(k => !_visited.Contains(k)).ToList())
            {
                _entries.Remove(cached);
            }
        }
        if (!completed)
        {
            // A save that stopped part-way through is not a basis for the next one: forget it.
            _entries.Clear();
        }
        // With no visit set, TryGet stops recording, so calls outside Begin and End do not grow a
        // set.
        _visited = null;
    }

    internal bool TryGet(Slide slide, out byte[] json)
    {
        // A slide counts as visited even on a miss, so a slide written fresh in this save keeps
        // the entry Store adds for it.
        _visited?.Add(slide);
        if (_entries.TryGetValue(slide, out json!))
        {
            LastReused++;
            return true;
        }
        return false;
    }

    internal void Store(Slide slide, byte[] json)
    {
        _entries[slide] = json;
        LastSerialized++;
    }
}

/// <summary>
/// Writes each slide once, and writes it again from that copy, while a save is using a
/// <see cref="SlideJsonCache"/>.
/// </summary>
/// <remarks>
/// While no cache is in use, slides are written in full, and the written form is what it
/// would have been without this converter.
/// </remarks>
internal sealed class CachedSlideConverter : JsonConverter<Slide>
{
    // One slot per thread: a project is serialized on one thread at a time, and the cache
    // belongs to the save it was handed to.
    [ThreadStatic]
    internal static SlideJsonCache? Current;

    public override Slide? Read(
        ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        JsonSerializer.Deserialize<Slide>(ref reader, ProjectSerializer.CompactSlideInfo);

    public override void Write(Utf8JsonWriter writer, Slide value, JsonSerializerOptions options)
    {
        // The slot is per thread, so a save on another thread with no cache writes plainly.
        SlideJsonCache? cache = Current;
        if (cache is null)
        {
            JsonSerializer.Serialize(writer, value, ProjectSerializer.CompactSlideInfo);
            return;
        }
        if (!cache.TryGet(value, out byte[] json))
        {
            // The slide is written into its own buffer rather than to the writer, so the same
            // bytes can be stored and reused.
            json = JsonSerializer.SerializeToUtf8Bytes(value, ProjectSerializer.CompactSlideInfo);
            cache.Store(value, json);
        }
        // A copy is written in place, not read and written again.
        writer.WriteRawValue(json, skipInputValidation: true);
    }
}
