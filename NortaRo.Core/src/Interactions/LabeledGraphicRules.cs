using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Evaluation of the native question type "Identify regions on a
/// graphic": a question is complete once every marker of its
/// <see cref="QuestionSpec.Markers"/> has been opened. Pure
/// (no UI types).
/// </summary>
public static class LabeledGraphicRules
{
    /// <summary>
    /// Evaluates the native graphic question: started once any marker was
    /// opened, complete once all markers were opened, scored by the share of
    /// markers opened.
    /// </summary>
    /// <param name="spec">The graphic question's markers, or null.</param>
    /// <param name="opened">Marker ids the learner has opened at least once.</param>
    public static Evaluation Evaluate(QuestionSpec? spec, IReadOnlyList<string> opened)
    {
        int total = spec?.Markers.Count ?? 0;
        // A question with no markers is never started or complete and scores 0.
        if (spec is null || total == 0) return new(false, false, 0);
        // Ids compare ordinally, so they must match exactly, case included.
        var markers = spec.Markers.Select(m => m.Id).ToHashSet(StringComparer.Ordinal);
        // Opened ids are deduplicated and unknown ids ignored, so the score stays within 0..1; 2
        // of 4 markers opened gives 0.5.
        int opened_known = opened.Distinct(StringComparer.Ordinal).Count(markers.Contains);
        return new(opened_known > 0, opened_known == total,
            (double)opened_known / total);
    }
}
