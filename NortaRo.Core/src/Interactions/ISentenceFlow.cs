namespace NortaRo.Core.Interactions;

/// <summary>
/// Measures how a sentence wraps at a font size and width, so word-bank answer objects can be
/// sized and placed over the gaps of the sentence.
/// </summary>
public interface ISentenceFlow
{
    /// <summary>The advance of <paramref name="text"/> on one line.</summary>
    double TextWidth(string text, double fontSize);

    /// <summary>The height of <paramref name="text"/> wrapped at <paramref name="width"/>.</summary>
    double TextHeight(string text, double fontSize, double width);

    /// <summary>One box (relative to the text's top left) per character run, as the text wraps at <paramref name="width"/>.</summary>
    IReadOnlyList<(double x, double y, double w, double h)> RunBoxes(
        string text, double fontSize, double width,
        IReadOnlyList<(int start, int length)> runs);
}
