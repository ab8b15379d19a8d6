/*
 * ResultScopeValidator produces warnings about results slides as lazy sequences. Check visits
 * every slide that has a ResultScope, reporting variable keys shared by two slides and problems
 * with the slides each one scores, then appends the issues from CheckTargets and CheckScoreRows.
 * Because these are iterators, nothing runs until the result is enumerated, and each enumeration
 * walks the project again. IsResultSlide and BreakdownPrefix are helpers that the two private
 * checks use.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Validation;

/// <summary>
/// Checks results slides: variable keys two of them share, the slides they
/// score, triggers that name a slide that is not a results slide, and score
/// rows.
/// </summary>
public static partial class ResultScopeValidator
{
    public static IEnumerable<ValidationIssue> Check(Project project)
    {
        var resultSlides = project.AllSlides().Where(s => s.ResultScope != null).ToList();
        // The dictionary maps each cleaned key, compared ordinally, to the first slide that used
        // it. Later slides with the same key warn and name that first slide, without replacing it.
        var keys = new Dictionary<string, Slide>(StringComparer.Ordinal);
        foreach (var slide in resultSlides)
        {
            var scope = slide.ResultScope!;
            var key = ResultSlideScope.CleanKey(scope.Key);
            if (keys.TryGetValue(key, out var other))
                yield return new ValidationIssue(IssueSeverity.Warning,
                    $"Results slides '{other.Name}' and '{slide.Name}' share the variable key '{key}': one score overwrites the other.",
                    slide.Id);
            else
                keys[key] = slide;

            // Only these two calculations name explicit slides; any other calculation gives null
            // and skips the rest of the loop body.
            IReadOnlyList<string>? ids = scope.Calculates switch
            {
                ResultCalculation.SelectedQuestions => scope.QuestionSlideIds,
                ResultCalculation.ResultSlides => scope.ResultSlideIds,
                _ => null,
            };
            if (ids == null) continue;
            // An empty list warns here, and the loop below then does nothing.
            if (ids.Count == 0)
                yield return new ValidationIssue(IssueSeverity.Warning,
                    $"Results slide '{slide.Name}' scores no questions: choose question slides or results slides.",
                    slide.Id);
            foreach (var id in ids)
            {
                var s = project.FindSlide(id);
                if (s == null)
                {
                    yield return new ValidationIssue(IssueSeverity.Warning,
                        $"Results slide '{slide.Name}' names a slide that was deleted.", slide.Id);
                    continue;
                }
                // A scored slide counts as a question slide if any object on it is a quiz question
                // or if it draws from a bank.
                if (scope.Calculates == ResultCalculation.SelectedQuestions
                    && !s.AllObjects().Any(o => o is QuizQuestionObject)
                    && s.Draw == null)
                    yield return new ValidationIssue(IssueSeverity.Warning,
                        $"Results slide '{slide.Name}': '{s.Name}' has no question.", slide.Id);
                // Including itself is checked only for ResultSlides, the mode in which results
                // slides score other results slides.
                if (scope.Calculates == ResultCalculation.ResultSlides && s == slide)
                    yield return new ValidationIssue(IssueSeverity.Warning,
                        $"Results slide '{slide.Name}' includes itself.", slide.Id);
            }
        }

        foreach (var issue in CheckTargets(project))
            yield return issue;
        foreach (var issue in CheckScoreRows(project))
            yield return issue;
    }

    /// <summary>
    /// The name must begin with "Score Row", since Substring cuts off that many characters;
    /// CheckScoreRows passes only objects whose names begin with RowPrefix and a space.
    /// </summary>
    internal static string BreakdownPrefix(SlideObject o)
    {
        // "Score Row <label> <N>": the label is the breakdown.
        var name = o.Name;
        var t = name.Substring("Score Row".Length).Trim();
        // The last word is dropped as the row number, so "Score Row Bank A 2" becomes "Bank A 2"
        // and then "Bank A". With no space, as in "Score Row Alpha", last is -1 and "Alpha" is
        // returned whole.
        int last = t.LastIndexOf(' ');
        return last > 0 ? t[..last] : t;
    }

    /// <summary>A slide is a results slide when it has a result scope, when
    /// the quiz names it as its results slide, or when it has both a Passed
    /// and a Failed layer.</summary>
    public static bool IsResultSlide(Project project, Slide s)
        => s.ResultScope != null
           || s.Id == project.Quiz.ResultSlideId
           || (s.Layers.Any(l => l.Name == "Passed") && s.Layers.Any(l => l.Name == "Failed"));

    /// <summary>Score rows left on a results slide whose bank or tag is no longer in its breakdown
    /// (renamed or removed), so they show nothing.</summary>
    static IEnumerable<ValidationIssue> CheckScoreRows(Project project)
    {
        foreach (var slide in project.AllSlides())
        {
            // Slides with no scope, or whose Breakdown is None, have no score rows to compare and
            // are skipped.
            if (slide.ResultScope is not { Breakdown: not ResultBreakdown.None }) continue;
            var labels = Runtime.ResultBreakdowns.Rows(project, slide).Select(r => r.Label).ToHashSet(StringComparer.Ordinal);
            // Objects named as score rows are reduced to their labels. Labels missing from the
            // current breakdown rows are kept, and Distinct gives one warning per label even when
            // several rows share it.
            var stale = slide.AllObjects()
                .Where(o => o.Name.StartsWith(Commands.ResultBreakdownCommands.RowPrefix + " ", StringComparison.Ordinal))
                .Select(BreakdownPrefix)
                .Where(label => !labels.Contains(label))
                .Distinct(StringComparer.Ordinal);
            foreach (var label in stale)
                yield return new ValidationIssue(IssueSeverity.Warning,
                    $"Results slide '{slide.Name}' has a score row for '{label}', which none of its questions use any more.",
                    slide.Id);
        }
    }

    static IEnumerable<ValidationIssue> CheckTargets(Project project)
    {
        foreach (var slide in project.AllSlides())
        foreach (var layer in slide.AllLayers())
        foreach (var trigger in layer.Triggers)
        foreach (var act in trigger.AllActions())
        {
            // Only these three action types carry a result slide id; every other action gives null
            // and is ignored.
            string? result = act switch
            {
                RetryQuizAction r => r.ResultSlideId,
                ReviewQuizAction r => r.ResultSlideId,
                SubmitResultsAction r => r.ResultSlideId,
                _ => null,
            };
            // A result id naming a slide that no longer exists is not reported here; only an
            // existing slide that fails IsResultSlide warns.
            if (result is { } id && project.FindSlide(id) is { } target && !IsResultSlide(project, target))
                yield return new ValidationIssue(IssueSeverity.Warning,
                    $"Slide '{slide.Name}': a {act switch { RetryQuizAction => "retry quiz", ReviewQuizAction => "review quiz", _ => "submit results" }} trigger names '{target.Name}', which is not a results slide.",
                    slide.Id);
        }
    }
}
