using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Scoring;

namespace NortaRo.Core.Model;

/// <summary>The question pool — pooled questions, plus the slides that carry a question in their
/// layer.</summary>
public sealed class QuestionBank : ModelObject
{
    public ObservableCollection<QuizQuestionObject> Questions { get; set; } = new();
    public ObservableCollection<Slide> Slides { get; set; } = new();
    public string Name { get => _name; set => SetProperty(ref _name, value); }
    private string _name = "Question bank";

    /// <summary>The question a slide carries in its layer, if any. Every path that finds a slide's
    /// question goes through here.</summary>
    public static QuizQuestionObject? QuestionOf(Slide slide)
    {
        // Only the base layer is searched, and only the first question found counts; a slide with
        // two yields the first.
        return slide.BaseLayer.AllObjects().OfType<QuizQuestionObject>().FirstOrDefault();
    }

    /// <summary>The slide-layer questions, in slide order — what fills the list beside <see cref="Questions"/>.</summary>
    public IEnumerable<QuizQuestionObject> SlideQuestions()
        => Slides.Select(QuestionOf).OfType<QuizQuestionObject>();

    /// <summary>Every question, wherever it lives — what a piece drawing from the bank goes by.</summary>
    public IReadOnlyList<QuizQuestionObject> AllQuestions()
    {
        // Pooled questions come first, then slide questions in slide order.
        return [.. Questions, .. SlideQuestions()];
    }

    /// <summary>The slide that carries a question, null for a question in the pool.</summary>
    public Slide? SlideOf(QuizQuestionObject q)
        => Slides.FirstOrDefault(s => ReferenceEquals(QuestionOf(s), q));

    /// <summary>The question with the given id, slide-layer or not.</summary>
    public QuizQuestionObject? Find(string questionId)
        => AllQuestions().FirstOrDefault(q => q.Id == questionId);

    /// <summary>Every question a draw allows: not excluded, and either locked in or matching.</summary>
    public IReadOnlyList<QuizQuestionObject> Eligible(DrawSettings d)
        => AllQuestions().Where(q => !d.ExcludedQuestionIds.Contains(q.Id)
            && (d.LockedQuestionIds.Contains(q.Id) || d.Matches(q))).ToList();

    /// <summary>The tags in use, for a picker — so an author chooses a tag rather than remembering it.</summary>
    public IReadOnlyList<string> AllTags()
        => AllQuestions().SelectMany(q => QuestionTags.Parse(q.Tags)).Distinct(System.StringComparer.OrdinalIgnoreCase)
            .Order(System.StringComparer.CurrentCultureIgnoreCase).ToList();
}

/// <summary>A question's tags, which are free text already stored as one comma- or semicolon-separated
/// string. The bank sorts and filters by them, so the parsing has to be one thing.</summary>
public static class QuestionTags
{
    /// <summary>The tags in the stored string, trimmed, with blanks and duplicates dropped. Matched
    /// ignoring case, because "Graph theory" and "graph theory" are the same tag.</summary>
    public static IReadOnlyList<string> Parse(string? tags)
        => (tags ?? string.Empty).Split(new[] { ',', ';' })
            .Select(t => t.Trim()).Where(t => t.Length > 0)
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>The tags rejoined the way a question stores them.</summary>
    public static string Normalize(string? tags) => string.Join(", ", Parse(tags));

    /// <summary>
    /// True when the two strings share at least one tag, ignoring case; an empty side never
    /// overlaps.
    /// </summary>
    public static bool Overlap(string? a, string? b) => Parse(a).Intersect(Parse(b), StringComparer.OrdinalIgnoreCase).Any();
}
