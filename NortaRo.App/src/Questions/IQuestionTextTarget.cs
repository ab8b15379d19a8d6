namespace NortaRo.App.Questions;

/// <summary>The text field of the question form that last had focus, which the question ribbon's
/// clipboard and formatting commands act on.</summary>
public interface IQuestionTextTarget
{
    /// <summary>True when the field takes character formatting (a rich text field).</summary>
    bool CanFormat { get; }

    void ToggleFormat(string format);

    void Cut();

    void Copy();

    void Paste();
}
