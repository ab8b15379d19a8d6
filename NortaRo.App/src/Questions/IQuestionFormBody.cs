using System.Windows;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>
/// The form body of one question type (see <see cref="QuestionFormBodies"/>): its heading, what it
/// supports, and the controls it builds for the question in the form view.
/// </summary>
public interface IQuestionFormBody
{
    string Heading(QuizQuestionObject question);

    QuestionFormCapabilities Capabilities(QuizQuestionObject question);

    FrameworkElement Build(QuestionFormContext ctx);
}
