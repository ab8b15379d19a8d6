namespace NortaRo.App.Questions.Bodies;

/// <summary>
/// Fallback for a question type with no dedicated form: its answers are edited in Slide View.
/// </summary>
public sealed class FallbackBody : IQuestionFormBody
{
    public static FallbackBody Instance { get; } = new();

    public string Heading(NortaRo.Core.Model.QuizQuestionObject question) => "Answers";

    public QuestionFormCapabilities Capabilities(NortaRo.Core.Model.QuizQuestionObject question) =>
        QuestionFormCapabilities.Basic;

    /// <summary>
    /// The caption takes its name from QuestionTypes.Info, so each unsupported type names itself,
    /// e.g. "&lt;Name&gt; answers are edited in Slide View."
    /// </summary>
    public System.Windows.FrameworkElement Build(QuestionFormContext ctx) =>
        Views.FormControls.Caption(Core.Model.QuestionTypes.Info(ctx.Question.QuestionType).Name + " answers are edited in Slide View.");
}
