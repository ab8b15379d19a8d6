using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Templates;

/// <summary>
/// Builds a <see cref="RemapPlan"/>. The plan is pure data and can be recomputed after each
/// manual change.
/// </summary>
public static class TemplateRemapper
{
    /// <summary>Role to default type key. Roles without a default return null.</summary>
    public static string? DefaultKeyFor(LayoutRole role) => role switch
    {
        LayoutRole.Content => "titleContent",
        LayoutRole.Title => "title",
        LayoutRole.Section => "section",
        LayoutRole.Quiz => "quiz",
        LayoutRole.Blank => "blank",
        LayoutRole.Results => "results",
        _ => null
    };

    /// <summary>
    /// Null and whitespace-only names both normalise to the empty string, and so compare equal to
    /// one another.
    /// </summary>
    public static string NormName(string? n)
    {
        var norm = (n ?? "").Trim();
        // Strip repeated "Copy of " prefixes before comparing, or copies will never match.
        while (norm.StartsWith("Copy of ", StringComparison.OrdinalIgnoreCase)) norm = norm[8..].Trim();
        return norm.ToLowerInvariant();
    }

    /// <summary>
    /// Chooses one new layout for one old layout. Order: same typeKey, then name (ignoring "Copy of "
    /// prefixes), then role fit, then the role's plain default. Pure so the whole ladder is testable.
    /// </summary>
    public static (SlideLayout? Match, MapMethod Method) FindTarget(SlideLayout old, IReadOnlyList<SlideLayout> candidates)
    {
        // "cust" is treated like no type key and sends the layout down the name-derived path.
        var key = !string.IsNullOrEmpty(old.TypeKey) && old.TypeKey != "cust"
            ? old.TypeKey
            // Without a usable type key, derive one from the layout's name.
            : LayoutTypeKeys.FromName(old.MatchingName ?? old.Name);
        if (key is not null)
        {
            var byKey = candidates.FirstOrDefault(c => string.Equals(c.TypeKey, key, StringComparison.OrdinalIgnoreCase));
            if (byKey is not null) return (byKey, MapMethod.TypeKey);
        }

        // MatchingName is tried before Name, so an explicit matching name wins over the display
        // name.
        foreach (var n in new[] { old.MatchingName, old.Name })
        {
            if (string.IsNullOrWhiteSpace(n)) continue;
            // Both sides go through NormName, so "Copy of Copy of Intro" matches "intro" on either
            // Name or MatchingName.
            var byName = candidates.FirstOrDefault(c => NormName(c.Name) == NormName(n) || NormName(c.MatchingName) == NormName(n));
            if (byName is not null) return (byName, MapMethod.Name);
        }

        // Same role, and the best PlaceholderKind overlap. Keeps a two-content slide a two-content slide.
        var sameRole = candidates.Where(c => c.Role == old.Role).ToList();
        if (sameRole.Count > 0)
        {
            // Ties keep the first candidate in list order, since OrderByDescending is stable.
            var ranked = sameRole.Select(c => (c, score: Fit(old, c))).OrderByDescending(x => x.score).First();
            // A best score of zero or less means the old slots mostly have no home, so fall
            // through to the role default.
            if (ranked.score > 0) return (ranked.c, MapMethod.RoleFit);
        }

        // Where no layout of the role fits, use that role's plain default.
        var dk = DefaultKeyFor(old.Role);
        if (dk is not null)
        {
            var byDefault = candidates.FirstOrDefault(c => c.TypeKey == dk);
            if (byDefault is not null) return (byDefault, MapMethod.RoleDefault);
        }

        return (null, MapMethod.Unmapped);
    }

    public static int Fit(SlideLayout old, SlideLayout candidate)
    {
        var pool = candidate.Placeholders.Select(p => p.Kind).ToList();
        int common = 0;
        foreach (var k in old.Placeholders.Select(p => p.Kind))
        {
            // Each candidate placeholder can be claimed once, so two old Body slots need two Body
            // slots in the candidate.
            var i = pool.IndexOf(k);
            if (i < 0) continue;
            common++;
            pool.RemoveAt(i);
        }
        // Matched kinds score +2 and unmatched old kinds score -1; extra candidate kinds cost
        // nothing. Example: old {Title, Body, Body}, candidate {Title, Body} gives common 2, so
        // 2*2 - 1 = 3.
        return common * 2 - (old.Placeholders.Count - common);
    }

    public static RemapPlan Plan(Project project, SlideMaster newContent, SlideMaster? newFeedback,
        RemapOptions? options = null)
    {
        var plan = new RemapPlan { NewContent = newContent, NewFeedback = newFeedback, Options = options ?? new() };
        var contentLayouts = newContent.Layouts.ToList();

        // 1. One row per layout that at least one slide actually uses.
        var oldContentLayouts = project.Masters.Where(m => m.Kind == MasterKind.Content && m != newContent)
            .SelectMany(m => m.Layouts).ToList();

        foreach (var l in oldContentLayouts)
        {
            var count = project.AllSlides().Count(s => s.LayoutId == l.Id);
            if (count == 0) continue;
            var (match, method) = FindTarget(l, contentLayouts);
            plan.Rows.Add(new LayoutMapping { Old = l, New = match, Method = method, SlideCount = count });
        }

        // Feedback layouts are remapped within their own pool so "Result Title" still lands on "Result Title".
        if (newFeedback is not null)
        {
            // Feedback layouts are referenced from layers, not slides, so usage is collected
            // across every layer.
            var used = project.AllSlides().SelectMany(s => s.AllLayers())
                .Where(l => l.LayoutId != null).Select(l => l.LayoutId!).ToHashSet();
            var oldFb = project.Masters.Where(m => m.Kind == MasterKind.Feedback && m != newFeedback)
                .SelectMany(m => m.Layouts).Where(l => used.Contains(l.Id));
            foreach (var l in oldFb)
            {
                // Feedback rows match on role only; the first layout of that role in the new
                // feedback master wins.
                var match = newFeedback.Layouts.FirstOrDefault(n => n.Role == l.Role);
                plan.Rows.Add(new LayoutMapping
                {
                    Old = l, New = match,
                    Method = match is null ? MapMethod.Unmapped : MapMethod.RoleFit,
                    IsFeedback = true,
                    SlideCount = project.AllSlides().SelectMany(s => s.AllLayers()).Count(ly => ly.LayoutId == l.Id)
                });
            }
        }

        Refresh(project, plan);
        return plan;
    }

    /// <summary>
    /// Recompute what each slide would look like against the current matches. Cheap and non-destructive,
    /// so it can be called after every change.
    /// </summary>
    public static void Refresh(Project project, RemapPlan plan)
    {
        // Every collection is rebuilt from scratch, so repeated calls after manual edits never
        // accumulate stale entries.
        plan.Assignments.Clear(); plan.Orphans.Clear(); plan.UnmappedContent.Clear();
        plan.Untouched.Clear();
        plan.Warnings.Clear();

        // Feedback rows are keyed out here because slides resolve only through content rows;
        // ToDictionary throws if two content rows share an old Id.
        var byOldId = plan.Rows.Where(r => !r.IsFeedback).ToDictionary(r => r.Old.Id);
        int literal = 0;

        // Assignments and orphans are rebuilt from the rows, so a manual change to a row's New
        // shows up on the next Refresh.
        foreach (var slide in project.AllSlides())
        {
            // Literal colours are counted on every slide, before the layout orphan pass.
            literal += CountLiteralColors(slide);

            // A legacy slide has no master. Only fold it in when the user asked for that.
            SlideLayout? from = null, to = null;
            if (slide.LayoutId is null)
            {
                if (!plan.Options.IncludeLegacy) { plan.Untouched.Add(slide); continue; }
                // Only responsive legacy slides are folded in; fixed ones are left untouched with a warning.
                if (slide.Mode != SlideLayoutMode.Responsive)
                {
                    plan.Untouched.Add(slide);
                    plan.Warnings.Add($"Slide '{slide.Name}' is a fixed legacy slide and was left as it is.");
                    continue;
                }
                // Responsive legacy slides always target the new "titleContent" layout; with no
                // such layout they fall to the no-match warning below.
                to = plan.NewContent.Layouts.FirstOrDefault(l => l.TypeKey == "titleContent");
            }
            else if (byOldId.TryGetValue(slide.LayoutId, out var m)) { from = m.Old; to = m.New; }
            else { plan.Untouched.Add(slide); continue; }

            if (to is null)
            {
                plan.Untouched.Add(slide);
                plan.Warnings.Add($"Slide '{slide.Name}' has no matching layout and keeps its current one.");
                continue;
            }

            plan.Assignments.Add((slide, to));
            var orphans = SimulateOrphans(slide, from, to);
            if (orphans.Count > 0)
            {
                plan.Orphans[slide] = orphans;
                foreach (var o in orphans)
                {
                    var plain = o.Text?.PlainText ?? "";
                    plan.UnmappedContent.Add(new UnmappedContent(
                        slide.Name, slide.Id, o.Name, from?.FindPlaceholder(o.PlaceholderIdx!.Value)?.Kind,
                        plain.Length > 60 ? plain[..60] : plain));
                }
            }
        }

        plan.LiteralColors = literal;

        // A row with no match would otherwise go unnoticed: the slides keep their current layout.
        // Say it once per row rather than once per slide using it.
        foreach (var r in plan.Rows.Where(r => r.New is null && !r.IsFeedback))
            plan.Warnings.Add($"Layout '{r.Old.Name}' ({r.SlideCount} slide(s)) has no match; choose one or the slides keep it.");
        foreach (var r in plan.Rows.Where(r => r.New is null && r.IsFeedback))
            plan.Warnings.Add($"Feedback layout '{r.Old.Name}' has no match in the new feedback master.");
    }

    /// <summary>
    /// Matches the slide's placeholder objects against the target layout via
    /// <see cref="LayoutApplier.MatchPlaceholder"/> without touching the slide. Returns the objects left unmatched.
    /// </summary>
    public static List<SlideObject> SimulateOrphans(Slide slide, SlideLayout? old, SlideLayout target)
    {
        var orphans = new List<SlideObject>();
        var used = new HashSet<int>();
        foreach (var o in slide.AllObjects().Where(o => o.PlaceholderIdx != null))
        {
            // Without an old layout the kind is unknown, so every placeholder object counts as
            // orphaned.
            var kind = old?.FindPlaceholder(o.PlaceholderIdx!.Value)?.Kind;
            var match = kind is { } k ? LayoutApplier.MatchPlaceholder(k, o.PlaceholderIdx!.Value, target, used) : null;
            // Claimed target indices are tracked so two objects never land in the same target
            // placeholder.
            if (match is null) orphans.Add(o); else used.Add(match.Idx);
        }
        return orphans;
    }

    /// <summary>Explicit #RRGGBB runs and fills. Token references are fine, they re-resolve on the new theme.</summary>
    public static int CountLiteralColors(Slide slide)
    {
        int n = 0;
        // Only values starting with '#' count; null, empty and whitespace values are ignored.
        bool lit(string? c) => !string.IsNullOrWhiteSpace(c) && c![0] == '#';
        if (lit(slide.Background)) n++;
        foreach (var o in slide.AllObjects())
        {
            if (lit(o.Fill)) n++;
            if (lit(o.Stroke)) n++;
            if (o.Text is { } t) n += t.Paragraphs.SelectMany(p => p.Runs).Count(r => lit(r.Color));
        }
        return n;
    }
}
