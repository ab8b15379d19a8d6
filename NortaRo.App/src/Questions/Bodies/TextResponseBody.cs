/*
 * Builds the body for short answer and essay questions: a caption that depends on the type and a
 * number box for the maximum length, from 0 to MaxLimit, where 0 means no limit. The length lives
 * on the question's Spec, which may be null, so the first edit can create it.
 */
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>Short answer and long essay: a maximum length only.</summary>
public sealed class TextResponseBody : IQuestionFormBody
{
    public static TextResponseBody Instance { get; } = new();

    public string Heading(QuizQuestionObject question)
    {
        return "Response";
    }

    public QuestionFormCapabilities Capabilities(QuizQuestionObject question)
    {
        return QuestionFormCapabilities.Basic;
    }

    public System.Windows.FrameworkElement Build(QuestionFormContext ctx)
    {
        QuizQuestionObject q = ctx.Question;
        QuestionSpec? spec = q.Spec;
        return BodyParts.Stack(
            FormControls.Caption(q.QuestionType == QuestionType.Essay
                ? "Learners write a longer text. It is recorded, not scored."
                : "Learners type a short answer. It is recorded, not scored.", wrap: true),
            FormControls.Row(
                new System.Windows.Controls.TextBlock { Text = "Maximum length in characters (0 = no limit): ", VerticalAlignment = System.Windows.VerticalAlignment.Center },
                FormControls.Number(spec?.MaxLength ?? 0, v =>
                {
                    // With no Spec, a single command sets a new QuestionSpec holding only the
                    // length. Otherwise only MaxLength on the existing Spec changes, so its other
                    // values are kept. The value is cast to int, so 250.0 is stored as 250.
                    ctx.Execute(spec is null
                        ? SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Spec), new QuestionSpec { MaxLength = (int)v }, "Maximum length")
                        : SetPropertyCommand.Create(spec, nameof(QuestionSpec.MaxLength), (int)v, "Maximum length"));
                }, 0, MaxLimit, 80, name: "Maximum length")));
    }

    const int MaxLimit = 100000;
}
