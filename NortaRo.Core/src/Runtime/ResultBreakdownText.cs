using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>Readable text for a trigger action's quiz target: its bank, its tag and its results slide.</summary>
public static class ResultBreakdownText
{
    /// <summary>Whether a retry or review action narrows its questions: to a bank, to a tag, or to the incorrect ones.</summary>
    public static bool IsFiltered(TriggerAction a) => a switch
    {
        RetryQuizAction r => r.BankId is not null || r.Tag is not null || r.IncorrectOnly is not null,
        ReviewQuizAction r => r.BankId is not null || r.Tag is not null,
        _ => false,
    };

    /// <summary>What an action targets: what it retries or reviews, a bank's or a tag's question pool, and its slide.</summary>
    public static string Describe(TriggerAction a, Project project)
    {
        // IncorrectOnly is three-valued: null is a plain retry, true retries incorrect questions
        // only, and false retries all of them.
        var (label, bank, tag, slide) = a switch
        {
            RetryQuizAction r => (r.IncorrectOnly is null ? "Retry quiz" : r.IncorrectOnly == true ? "Retry incorrect questions" : "Retry all questions", r.BankId, r.Tag, r.ResultSlideId),
            ReviewQuizAction r => ("Review questions", r.BankId, r.Tag, r.ResultSlideId),
            _ => ("", null, null, null),
        };
        string s = label;
        // An id no longer found in the project shows "?" instead of failing, and the same holds
        // for slides.
        if (bank is not null) s += " of bank " + (project.Banks.FirstOrDefault(b => b.Id == bank)?.Name ?? "?");
        if (tag is not null) s += " tagged " + tag;
        if (slide is not null) s += " (results slide " + (project.FindSlide(slide)?.Name ?? "?") + ")";
        return s;
    }
}
