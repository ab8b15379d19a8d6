using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Which question slides a result slide grades, resolved from its calculation settings. No calculation basis resolves
/// to null (the slide grades the whole quiz); a chain of result slides that leads back to itself resolves empty;
/// SelectedQuestions means each chosen question slide that still exists; Banks and Tags mean each slide that shows a
/// question the scope reaches; otherwise the slides of the named result slides, transitively.
/// </summary>
public static class ResultSets
{
    /// <summary>The question slides a result slide grades; null means all of them (no calculation settings yet).</summary>
    public static IReadOnlySet<string>? QuestionSlidesOf(Project project, Slide resultSlide)
        => Resolve(project, resultSlide, new HashSet<string>(StringComparer.Ordinal));

    /// <summary>Every question slide a result slide reaches; null stops the walk at a result slide still unsettled.</summary>
    private static HashSet<string>? Resolve(Project project, Slide slide, HashSet<string> seen)
    {
        // A result slide met again in the same walk contributes nothing, so a cycle of result
        // slides ends with an empty set instead of recursing forever.
        if (!seen.Add(slide.Id))
            return [];
        ResultSlideScope? scope = slide.ResultScope;
        // Null propagates up through every referring slide, meaning the whole quiz is graded.
        if (scope is null || scope.Calculates == ResultCalculation.AllQuestions)
            return null;
        if (scope.Calculates == ResultCalculation.SelectedQuestions)
            return scope.QuestionSlideIds.Where(id => project.FindSlide(id) is not null).ToHashSet(StringComparer.Ordinal);
        if (scope.Calculates is ResultCalculation.Banks or ResultCalculation.Tags)
            return project.AllSlides().Where(s => ResultBreakdowns.QuestionsOf(project, s)
                .Any(q => ResultBreakdowns.InScope(scope, q.BankId, q.Tags))).Select(s => s.Id).ToHashSet(StringComparer.Ordinal);
        var union = new HashSet<string>(StringComparer.Ordinal);
        foreach (string rid in scope.ResultSlideIds)
        {
            // Referenced result slides that no longer exist are skipped silently.
            if (project.FindSlide(rid) is not { } result)
                continue;
            HashSet<string>? sub = Resolve(project, result, seen);
            // One unsettled referenced slide makes the whole union null, so the referring slide
            // grades everything.
            if (sub is null)
                return null;
            union.UnionWith(sub);
        }
        return union;
    }

    /// <summary>The prefix of a result slide's variables: Results.&lt;Key&gt;. with its cleaned key, or Quiz. for a slide without a scope.</summary>
    public static string VariablePrefix(Slide resultSlide)
    {
        ResultSlideScope? scope = resultSlide.ResultScope;
        // A slide without a scope uses the project-wide Quiz. variables.
        if (scope is null)
            return "Quiz.";
        return "Results." + ResultSlideScope.CleanKey(scope.Key) + ".";
    }
}
