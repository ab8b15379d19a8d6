using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>What gets reported, and how. Pure rules, shared by the exported player and every preview.</summary>
public static class LmsRules
{
    /// <summary>
    /// The tracking that applies. An explicit choice wins; otherwise the author's own logic decides -
    /// a result slide that exists means score, a Complete Course trigger means the learner is told
    /// when THEY decide, and anything else watches the learner move through the slides. Most authors
    /// never have to choose anything.
    /// </summary>
    public static LmsTracking EffectiveTracking(Project project)
    {
        // An explicit choice is returned unchanged, even if the project has no result slide or
        // trigger to back it.
        if (project.Lms.Tracking != LmsTracking.Automatic)
        {
            return project.Lms.Tracking;
        }

        // Flags start at Automatic; if neither check below adds one, the result becomes
        // SlidesViewed, so a bare Automatic is never returned.
        var flags = LmsTracking.Automatic;
        // A result slide id that no longer resolves to a slide does not count, so a deleted result
        // slide falls back to the other criteria.
        if (project.Quiz.ResultSlideId is { } resultId && project.FindSlide(resultId) is not null)
        {
            flags |= LmsTracking.QuizResult;
        }
        // Any Complete Course action on any trigger of any slide turns this on, whether or not
        // that trigger can fire.
        if (project.AllSlides().SelectMany(slide => slide.AllTriggers()).Any(trigger =>
            trigger.AllActions().Any(action => action is CompleteCourseAction)))
        {
            flags |= LmsTracking.CompleteTrigger;
        }
        return flags == LmsTracking.Automatic ? LmsTracking.SlidesViewed : flags;
    }

    /// <summary>
    /// Slides that count toward "visited them all" - the chosen set (every slide, or the menu's),
    /// narrowed to the slides the learner can reach. Requiring slides nothing links to would mean the
    /// only way to pass is to click through slides the learner can never see. When reachability is
    /// unknown, or none of the set can be reached, the whole set counts.
    /// </summary>
    public static IReadOnlyList<Slide> CountedSlides(Project project)
    {
        // Materialized once, because the list is filtered below and may be returned as the
        // fallback.
        var all = (project.Lms.SlidesViewedTotal == SlideCountSource.MenuSlides ? MenuSlides(project) : project.AllSlides()).ToList();
        var reachable = StoryGraph.Reachable(project);
        // A null result means reachability is unknown, so nothing is filtered out.
        if (reachable is null)
        {
            return all;
        }
        var counted = all.Where(slide => reachable.Contains(slide.Id)).ToList();
        // An empty intersection would make the threshold zero and pass at once, so the whole set
        // counts instead.
        return counted.Count > 0 ? counted : all;
    }

    /// <summary>
    /// The slides the course MENUS show - the same set the runtime's menus and resume navigation use,
    /// so the threshold and the menu always agree. Falls back to the master list's page flags only when
    /// no seeded menu exists (hand-built projects in tests).
    /// </summary>
    private static IEnumerable<Slide> MenuSlides(Project project)
    {
        // With no custom menu, the per-slide ShowInMenu flag decides.
        if (project.Player.CustomMenu is null)
        {
            return project.AllSlides().Where(slide => slide.ShowInMenu);
        }
        var inMenu = CourseMenus.SlideIdsInMenu(project);
        return project.AllSlides().Where(slide => inMenu.Contains(slide.Id));
    }

    /// <summary>How many slides the threshold counts.</summary>
    public static int CountableSlides(Project project) => CountedSlides(project).Count;

    /// <summary>How many the learner must have viewed - percent or a count, once, whichever was chosen.</summary>
    public static int RequiredSlides(LmsSettings settings, int total)
    {
        // With nothing to count, zero are required, so Evaluate passes at once on any view count.
        if (total <= 0)
        {
            return 0;
        }
        var threshold = settings.SlidesViewedThreshold;
        // A threshold of zero or below means every counted slide is required.
        if (threshold <= 0)
        {
            return total;
        }
        // The small subtraction stops floating-point noise from rounding up. For example, 10
        // slides at 30 percent gives 3, not 4. Percent is capped at 100, and a count is rounded
        // up.
        var required = settings.SlidesViewedUnit == ThresholdUnit.Percent
            ? (int)Math.Ceiling(total * Math.Min(threshold, 100) / 100 - 1e-9)
            : (int)Math.Ceiling(threshold);
        // At least one slide is always required, and never more than exist; a count of 50 over 12
        // slides gives 12.
        return Math.Clamp(required, 1, total);
    }

    /// <summary>
    /// The status to report, or <see cref="LmsStatus.Incomplete"/> while nothing has been decided yet.
    /// The criteria are checked in order: a Complete Course trigger decides alone, then a quiz verdict,
    /// then the slides viewed.
    /// </summary>
    public static LmsStatus Evaluate(LmsSettings settings, LmsTracking effective, int viewedSlides, int requiredSlides,
        bool? quizPassed, CourseCompletionStatus? completedByTrigger)
    {
        // Once the trigger flag is set, it alone decides: quiz and slide progress are ignored, and
        // the result stays Incomplete until the trigger fires.
        if (effective.HasFlag(LmsTracking.CompleteTrigger))
        {
            // Any verdict other than Failed counts as success.
            return completedByTrigger is { } verdict ? Map(settings.Reporting, verdict != CourseCompletionStatus.Failed) : LmsStatus.Incomplete;
        }
        // Without a quiz verdict yet, this falls through to slide counting when that flag is also
        // set.
        if (effective.HasFlag(LmsTracking.QuizResult) && quizPassed is { } passed)
        {
            return Map(settings.Reporting, passed);
        }
        if (effective.HasFlag(LmsTracking.SlidesViewed) && viewedSlides >= requiredSlides)
        {
            return Map(settings.Reporting, true);
        }
        return LmsStatus.Incomplete;
    }

    /// <summary>A pass/fail verdict under whichever vocabulary the package speaks.</summary>
    public static LmsStatus Map(LmsReporting reporting, bool success) => reporting switch
    {
        LmsReporting.PassedFailed => success ? LmsStatus.Passed : LmsStatus.Failed,
        LmsReporting.CompletedIncomplete => success ? LmsStatus.Completed : LmsStatus.Incomplete,
        LmsReporting.CompletedFailed => success ? LmsStatus.Completed : LmsStatus.Failed,
        _ => success ? LmsStatus.Passed : LmsStatus.Incomplete,
    };
}
