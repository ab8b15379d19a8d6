using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Switches a question between its native answers and answer objects.
/// It handles choice questions and the other answer types. The
/// conversion and the revert are each one undoable step.
/// </summary>
public static class AnswerMode
{
    public static bool IsNative(QuizQuestionObject q)
        => ChoiceObjects.IsNative(q) || AnswerObjects.IsNative(q);

    /// <summary>
    /// Convertible: not already native, not free-form, and either a
    /// usable choice question with choices or a non-choice question
    /// the answer objects can take.
    /// </summary>
    public static bool CanUseObjects(Slide slide, QuizQuestionObject q)
        => !IsNative(q) && !FreeformQuestion.IsFreeform(q)
           && (ChoiceObjects.CanUse(slide, q) && q.Choices.Count > 0
               || (!ChoiceObjects.Supports(q.QuestionType)
                   && AnswerObjects.CanUse(slide, q)));

    /// <summary>
    /// The conversion as one undoable step: the prompt's text box is
    /// linked first when that is needed, and then the answer objects
    /// are made.
    /// </summary>
    public static IModelCommand? UseObjects(Slide slide, QuizQuestionObject q, Project project)
    {
        // Returns null without building a step, so callers can treat null as "nothing to convert".
        if (!CanUseObjects(slide, q))
            return null;
        var steps = new System.Collections.Generic.List<IModelCommand>();
        // Linking the prompt box may be unnecessary; a null claim adds no step, and the composite
        // then holds only the conversion.
        var claim = Commands.QuestionSlideGenerator.LinkPromptBox(slide, q);
        if (claim is not null) steps.Add(claim);
        // Late: the claim (if any) must run first.
        steps.Add(new Late("Use answer objects", () =>
            ChoiceObjects.Supports(q.QuestionType)
                ? ChoiceObjects.Convert(slide, q)
                : AnswerObjects.Convert(slide, q, project)));
        // The composite runs the claim before the late conversion, so undo reverses the conversion
        // first.
        return new Commands.CompositeCommand("Use answer objects", steps);
    }

    /// <summary>
    /// The revert of a converted slide back to drawn answers, as one
    /// undoable step; null when the question is not native.
    /// </summary>
    public static IModelCommand? UseDrawn(Slide slide, QuizQuestionObject q)
        => ChoiceObjects.IsNative(q) ? ChoiceObjects.ToDrawn(slide, q)
           : AnswerObjects.IsNative(q) ? AnswerObjects.ToDrawn(slide, q)
           : null;

    /// <summary>Runs its factory only when the step executes — after
    /// any earlier step has made the state the factory depends on.</summary>
    private sealed class Late : IModelCommand
    {
        private readonly string _description;
        private readonly System.Func<IModelCommand?> _make;
        private IModelCommand? _cmd;
        /// <summary>
        /// The factory runs only on the first Execute; a redo reuses the same command rather than
        /// building a new one from state that undo has changed.
        /// </summary>
        private bool _made;
        public Late(string description, System.Func<IModelCommand?> make)
        {
            _description = description;
            _make = make;
        }
        public string Description => _description;
        public void Execute()
        {
            if (!_made) { _cmd = _make(); _made = true; }
            // A factory that returns null makes both Execute and Undo do nothing.
            _cmd?.Execute();
        }
        public void Undo() => _cmd?.Undo();
    }
}
