namespace NortaRo.App.ViewModels;

using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;

/// <summary>
/// An entry in the Slides panel: either a <b>Scene</b> or a <b>Question Bank</b>.
/// Which one is decided at the source (the scene selector only contains these two
/// kinds), so the view reads off the same object and never branches on object type.
/// </summary>
public sealed class SceneChoiceViewModel : ObservableObject
{
    /// <summary>
    /// Built for a scene; Bank stays null, so IsBank is false and every member reads through Scene.
    /// </summary>
    internal SceneChoiceViewModel(SceneItemViewModel scene)
    {
        Scene = scene;
        Group = ScenesGroup;
    }

    /// <summary>
    /// Built for a bank; Scene stays null. The number is only the prefix in Title.
    /// </summary>
    internal SceneChoiceViewModel(QuestionBank bank, int number)
    {
        Bank = bank;
        Number = number;
        Group = BanksGroup;
    }

    /// <summary>The section items are filtered into in the selector.</summary>
    public const string ScenesGroup = "Scenes";

    public const string BanksGroup = "Question Banks";

    /// <summary>Non-null for a Scene; this choice then forwards everything to it.</summary>
    public SceneItemViewModel? Scene { get; }

    /// <summary>Non-null for a Question Bank.</summary>
    public QuestionBank? Bank { get; }

    /// <summary>
    /// Numbers come from Refresh in the panel, counting up from 1 per rebuild; a bank that survives
    /// a rebuild keeps the number it was first given.
    /// </summary>
    private int Number { get; }

    /// <summary>Which section this entry belongs to in the scene selector.</summary>
    public string Group { get; }

    /// <summary>
    /// Exactly one of Scene and Bank is set, so this also tells a scene apart from a bank.
    /// </summary>
    public bool IsBank => Bank is not null;

    /// <summary>
    /// The label shown when this entry is the one in the chip. Scenes use their header;
    /// banks read their number followed by the bank's name.
    /// </summary>
    public string Title => Scene?.Header ?? $"{Number} {Bank!.Name}";

    /// <summary>One line under an entry: what the things being listed actually are.</summary>
    public string Details
    {
        get
        {
            if (Bank is { } bank)
            {
                // Singular only at exactly one; zero reads "0 questions".
                return bank.AllQuestions().Count == 1 ? "1 question" : $"{bank.AllQuestions().Count} questions";
            }

            var slides = Scene!.Slides;
            // A scene with no slides gives "0 slides" and no responsive or trigger parts.
            var responsive = slides.Count(s => s.IsResponsive);
            var triggers = slides.Sum(s => s.TriggerCount);

            var text = slides.Count == 1 ? "1 slide" : $"{slides.Count} slides";
            if (responsive > 0)
            {
                text += $" · {responsive} responsive";
            }

            // The trigger part is added last, so "3 slides · 2 responsive · 5 trigger(s)" is the
            // longest form.
            return triggers > 0 ? text + $" · {triggers} trigger(s)" : text;
        }
    }

    /// <summary>
    /// The bank's questions (or, for a scene, the quiz questions on its slides) - what
    /// the Details page lists, since "1 question" and "3 questions" mean very little
    /// until you can see which three.
    /// </summary>
    public IReadOnlyList<string> QuestionTitles
    {
        get
        {
            if (Bank is { } bank)
            {
                // Questions are counted across every theme, so the list flattens
                // them too: grouping questions under "Story & Theme" headers reads
                // like two separate banks, which may be true of how they were
                // authored but is confusing for someone scanning for one anyway.
                return bank.AllQuestions()
                    .Select((q, i) => $"{i + 1}. {(string.IsNullOrWhiteSpace(q.Prompt) ? "Untitled question" : q.Prompt)}")
                    .ToList();
            }

            // A scene has no "question bank" affiliation of its own: the questions on
            // its slides are exactly the same kind of thing a bank holds, just reached
            // through the slides that show them rather than through the bank itself.
            var questions = Scene?.Slides
                .Select(s => QuestionBank.QuestionOf(s.Slide))
                .Where(q => q is not null)
                .Cast<QuizQuestionObject>();

            // Numbering counts only slides that carry a quiz question, so three slides with
            // questions on the second and third list "1." and "2.".
            return questions is null
                ? System.Array.Empty<string>()
                : questions
                    .Select((q, i) => $"{i + 1}. {(string.IsNullOrWhiteSpace(q.Prompt) ? "Untitled question" : q.Prompt)}")
                    .ToList();
        }
    }

    /// <summary>
    /// Title, Details and QuestionTitles are computed on read, so a rename or an edited slide
    /// reaches the view only through these notifications.
    /// </summary>
    internal void Refresh()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Details));
        OnPropertyChanged(nameof(QuestionTitles));
    }
}
