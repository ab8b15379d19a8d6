using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NortaRo.Core.Media;
using NortaRo.Core.Model;

namespace NortaRo.Core.Integrity;

/// <summary>
/// Memoizes the content-derived reference facts of each slide, so that dangling
/// references can be found without rescanning unchanged slides.
/// </summary>
public sealed class ReferenceCache
{
    private readonly Dictionary<string, SlideEntry> _slides = new(StringComparer.Ordinal);

    /// <summary>Slides read (not taken from the cache) by the last <see cref="FindDangling"/> call.</summary>
    public int LastRead { get; private set; }

    /// <summary>Drop everything — a new project.</summary>
    public void Clear() => this._slides.Clear();

    /// <summary>Content changed: forget these slides, so the next read recomputes only them.</summary>
    /// <param name="slideIds">The changed slides, or <c>null</c> to forget every slide.</param>
    public void Touched(IReadOnlySet<string>? slideIds)
    {
        if (slideIds is null) { this._slides.Clear(); return; }

        foreach (var id in slideIds)
        {
            this._slides.Remove(id);
        }
    }

    /// <summary>
    /// Budget-bounded warm-up: reads the content facts of slides not yet in the cache
    /// until the elapsed time reaches <paramref name="budgetMs"/>. Returns the number
    /// of uncached slides that were skipped — 0 means every slide is cached.
    /// </summary>
    public int ReadSome(Project project, double budgetMs)
    {
        ArgumentNullException.ThrowIfNull(project);
        long start = Stopwatch.GetTimestamp();
        int skipped = 0;
        foreach (Slide s in project.AllSlides())
        {
            if (this._slides.ContainsKey(s.Id)) { continue; }
            // Elapsed milliseconds are timestamp ticks times 1000 over Frequency, so 3,000,000
            // ticks at 10 MHz is 300 ms. The budget is checked before each read, so one read can
            // run past it. A budget of zero or less skips every uncached slide.
            if ((Stopwatch.GetTimestamp() - start) * 1000.0 / System.Diagnostics.Stopwatch.Frequency >= budgetMs)
            {
                // Skipped slides are still counted so the caller knows whether another pass is
                // needed.
                skipped++;
                continue;
            }
            // If two slides share an id, the second finds the first's entry here and is not read.
            this._slides[s.Id] = Read(s);
        }
        return skipped;
    }

    /// <summary>True if any reference resolves nowhere.</summary>
    public bool HasDangling(Project project) => this.FindDangling(project).Count > 0;

    public IReadOnlyList<IdRef> FindDangling(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        int rescanned = 0;
        var es = new System.Collections.Generic.List<SlideEntry>();
        var slideIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (Slide s in project.AllSlides())
        {
            // The cache is keyed by id and keeps only the first slide with that id. Later ones
            // must be read each time or their facts would be lost.
            if (!slideIds.Add(s.Id))
            {
                // A second slide with an id already seen is read fresh, never cached.
                es.Add(Read(s));
                // Duplicate reads count toward LastRead, so it can stay above zero even when the
                // cache is fully warm.
                rescanned++;
                continue;
            }
            if (!this._slides.TryGetValue(s.Id, out SlideEntry? e))
            {
                this._slides[s.Id] = e = Read(s);
                rescanned++;
            }
            es.Add(e);
        }
        // After the loop the cache holds every current id, so a larger count can only mean stale
        // ids are left over.
        if (this._slides.Count > slideIds.Count)
        {
            // A slide was removed since its entry was stored.
            foreach (string k in this._slides.Keys.Where(k => !slideIds.Contains(k)).ToList())
            {
                this._slides.Remove(k);
            }
        }
        this.LastRead = rescanned;

        // Every target referenced anywhere, deduplicated.
        var set = new HashSet<IdRef>(ReferenceIndex.BuildProjectLevel(project).Targets);
        foreach (SlideEntry e in es)
        {
            set.UnionWith(e.Targets);
        }

        // Per-kind id sets, built lazily on first need.
        HashSet<string>? layers = null;
        HashSet<string>? objects = null;
        HashSet<string>? cues = null;
        HashSet<string>? choices = null;
        HashSet<string>? masterObjects = null;
        var dangling = new List<IdRef>();
        foreach (IdRef r in set)
        {
            bool ok = r.Kind switch
            {
                RefKind.Slide => slideIds.Contains(r.Id),
                RefKind.Scene => project.Scenes.Any(s => s.Id == r.Id),
                RefKind.Layer => slideIds.Contains(r.Id) || (layers ??= Union(es, e => e.LayerIds)).Contains(r.Id),
                RefKind.Object => (objects ??= Objects(project, es)).Contains(r.Id) || (masterObjects ??= ReferenceIndex.MasterObjectIds(project)).Contains(r.Id),
                RefKind.CuePoint => (cues ??= Union(es, e => e.CueIds)).Contains(r.Id),
                RefKind.Choice => (choices ??= Union(es, e => e.ChoiceIds)).Contains(r.Id),
                _ => ReferenceIndex.Exists(project, r),
            };
            if (!ok) { dangling.Add(r); }
        }
        return dangling;
    }

    private static SlideEntry Read(Slide slide)
    {
        // Objects are materialized once because they feed both the object ids and the quiz choice
        // ids.
        var layers = slide.AllLayers().ToList();
        var objs = slide.AllObjects().ToList();
        return new SlideEntry(
            ReferenceIndex.BuildSlide(slide).Targets.ToArray(),
            layers.Select(l => l.Id).ToArray(),
            objs.Select(o => o.Id).ToArray(),
            MediaCues.AllIn(slide).Select(c => c.Id).ToArray(),
            objs.OfType<QuizQuestionObject>().SelectMany(q => q.Choices).Select(c => c.Id).ToArray());
    }

    private static HashSet<string> Union(List<SlideEntry> entries, Func<SlideEntry, string[]> ids)
    {
        var set = new HashSet<string>(StringComparer.Ordinal);
        foreach (SlideEntry e in entries) { set.UnionWith(ids(e)); }
        return set;
    }

    private static HashSet<string> Objects(Project project, List<SlideEntry> entries)
    {
        var set = Union(entries, e => e.ObjectIds);
        foreach (Slide t in project.TransientSlides)
        {
            foreach (SlideObject o in t.AllObjects()) { set.Add(o.Id); }
        }
        return set;
    }

    /// <summary>
    /// A slide's content facts: its referenced targets and its own layer/object/cue/
    /// choice ids.
    /// </summary>
    private sealed record SlideEntry(IdRef[] Targets, string[] LayerIds, string[] ObjectIds, string[] CueIds, string[] ChoiceIds);
}
