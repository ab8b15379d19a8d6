using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Validation;
using NortaRo.Layout;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Services;

/// <summary>Layout-lint results cached per slide, refilled a budgeted slice at a time.</summary>
public sealed class LayoutLintCache
{
    private readonly Dictionary<string, (int Fingerprint, IReadOnlyList<ValidationIssue> Issues)> _entries = new(StringComparer.Ordinal);

    // Slides whose fingerprint has been confirmed still matching since the last full invalidation.
    private readonly HashSet<string> _verified = new(StringComparer.Ordinal);
    private int? _context;   // across-slides fingerprint the cached entries were computed against

    public int LastFingerprinted { get; private set; }

    public int Count => _entries.Count;

    public void Clear() { _entries.Clear(); Touched(null); }

    /// <summary>Forget what was confirmed about particular slides - null means all of them - so the next sweep looks twice.</summary>
    public void Touched(IReadOnlySet<string>? slideIds)
    {
        // Clearing the context too makes the next sweep recompute it, which is how project-level
        // changes reach every fingerprint.
        if (slideIds is null) { _verified.Clear(); _context = null; return; }
        _verified.ExceptWith(slideIds);
    }

    // Theme, responsive settings and slide size are project-level state the per-slide fingerprint does not contain.
    private static int ContextFingerprint(Project p) => HashCode.Combine(ProjectSerializer.FragmentHash(p.Theme), ProjectSerializer.FragmentHash(p.Responsive), p.SlideWidth, p.SlideHeight);

    /// <summary>
    /// The context is folded into every slide fingerprint, so a changed theme or slide size
    /// mismatches all entries at once.
    /// </summary>
    private static int Fingerprint(Slide s, int context) => HashCode.Combine(ProjectSerializer.FragmentHash(s), context);

    /// <summary>The slides whose lint answer is not known to be current, in document order.</summary>
    public List<Slide> Stale(Project project) => Stale(project, record: true);

    private List<Slide> Stale(Project project, bool record)
    {
        var ctx = _context ??= ContextFingerprint(project);
        var alive = new HashSet<string>(StringComparer.Ordinal);
        var stale = new List<Slide>();
        var fingerprinted = 0;
        foreach (var slide in project.AllSlides().Where(s => s.Mode == SlideLayoutMode.Responsive))
        {
            alive.Add(slide.Id);
            var known = _entries.TryGetValue(slide.Id, out var e);
            // Only a slide that is both cached and verified skips the fingerprint; a verified
            // slide without an entry still goes through and ends up stale.
            if (known && _verified.Contains(slide.Id)) continue;
            fingerprinted++;
            // An unverified slide still pays the fingerprint, because the fingerprint is what says whether the entry that is there is still the answer.
            if (known && e.Fingerprint == Fingerprint(slide, ctx)) _verified.Add(slide.Id);
            else stale.Add(slide);
        }
        // Entries for slides that were deleted or are no longer Authored are dropped here, so
        // Count and Check never report slides that are gone.
        foreach (var id in _entries.Keys.Where(k => !alive.Contains(k)).ToList()) { _entries.Remove(id); _verified.Remove(id); }
        // Check passes record false, so LastFingerprinted reflects only the sweeps made through
        // the public Stale.
        if (record) LastFingerprinted = fingerprinted;
        return stale;
    }

    /// <summary>Lint some stale slides, stopping after the first that puts the elapsed time over the budget - so one slow lint costs one slide oversubscribed rather than cascading, and a course bigger than the budget still refreshes over a few passes instead of not at all. Returns what is left stale.</summary>
    public List<Slide> LintSome(Project project, List<Slide> stale, double budgetMs)
    {
        // The context is computed once and reused until a full Touched(null); a theme or
        // slide-size change that is not followed by that call leaves entries matched against the
        // old context.
        var ctx = _context ??= ContextFingerprint(project);
        var measurer = new WpfContentMeasurer(project.Theme);
        var sw = Stopwatch.StartNew();
        var done = 0;
        // The done == 0 test always lints at least one slide, so a zero or negative budget still
        // makes progress and the loop never returns the whole list unchanged.
        while (done < stale.Count && (done == 0 || sw.Elapsed.TotalMilliseconds < budgetMs))
        {
            IReadOnlyList<ValidationIssue> issues;
            try { issues = LayoutLint.Check(project, stale[done], measurer); }
            // A slide whose lint fails gets an empty answer rather than losing the rest of the refresh.
            catch (Exception ex) when (ex is InvalidOperationException or ArgumentException) { issues = Array.Empty<ValidationIssue>(); }
            _entries[stale[done].Id] = (Fingerprint(stale[done], ctx), issues);
            _verified.Add(stale[done].Id);
            done++;
        }
        return stale.GetRange(done, stale.Count - done);
    }

    /// <summary>Everything cached, for a caller that wants the whole answer now.</summary>
    public IReadOnlyList<ValidationIssue> Check(Project project)
    {
        // An unlimited budget lets each LintSome pass empty the queue, so the loop ends after one
        // pass; it only repeats if a pass returns slides.
        for (var queue = Stale(project, record: false); queue.Count > 0; queue = LintSome(project, queue, double.MaxValue)) { }
        // Issues come back in document order and only for slides with an entry, so slides that are
        // not Authored contribute nothing.
        return project.AllSlides().Where(s => _entries.ContainsKey(s.Id)).SelectMany(s => _entries[s.Id].Issues).ToList();
    }
}
