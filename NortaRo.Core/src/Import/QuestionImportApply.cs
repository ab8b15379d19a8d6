using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Import;

/// <summary>
/// Applies imported questions: into a question bank and/or as question slides on a scene.
/// Both paths go through the same conversion as the editor's New-question dialog, so imported
/// questions are identical to hand-built ones.
/// </summary>
public static class QuestionImportApply
{
    /// <summary>One undoable command adding every question to the bank.</summary>
    public static IModelCommand ToBank(QuestionBank bank, IEnumerable<QuizQuestionObject> questions) =>
        new CompositeCommand("Import questions into bank", questions
            .Select(q => QuestionBankCommands.AddQuestion(bank, q))
            .ToList());

    /// <summary>
    /// One undoable command adding a generated question slide per question at <paramref name="index"/>
    /// (negative = end). Returns the created slides too, for preview/selection.
    /// </summary>
    public static (IReadOnlyList<Slide> Slides, IModelCommand Command) ToSlides(Project project, Scene scene,
        IEnumerable<QuizQuestionObject> questions, int index = -1)
    {
        var slides = new List<Slide>();
        var cmds = new List<IModelCommand>();
        foreach (var q in questions)
        {
            // A blank or whitespace name falls back to the question type's display name, so no
            // slide gets an empty title.
            var title = string.IsNullOrWhiteSpace(q.Name) ? QuestionTypes.Info(q.QuestionType).Name : q.Name;

            Slide slide;
            // Responsive projects get a generated layout; fixed slides are laid out, then choice
            // and answer objects are converted onto them. The converters' commands run at once,
            // since the slide is not yet in the scene.
            if (QuizSettings.QuestionSlideModeFor(project) == SlideLayoutMode.Responsive)
            {
                slide = ResponsiveQuestionLayout.CreateSlide(title, q, project);
            }
            else
            {
                slide = Slide.CreateFixed(title);
                QuestionSlideGenerator.LayOutNewQuestion(slide, q, project);
                ChoiceObjects.Convert(slide, q)?.Execute();
                AnswerObjects.Convert(slide, q, project)?.Execute();
            }
            // Runs for both layout modes, after the objects exist, so the regenerated content
            // matches the question.
            QuestionSlideGenerator.Regenerate(slide, q, project)?.Execute();

            // A non-negative index advances after each insert so slides keep question order: index
            // 3 with three questions gives 3, 4, 5. Negative always appends.
            cmds.Add(new InsertItemCommand<Slide>(scene.Slides, slide, index >= 0 ? index++ : -1,
                "Insert question slide"));
            slides.Add(slide);
        }
        return (slides, new CompositeCommand("Import questions as slides", cmds));
    }
}
