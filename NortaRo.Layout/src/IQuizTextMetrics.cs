namespace NortaRo.Layout;

/// <summary>
/// Text measurement for <see cref="QuizMetrics"/>: the widths and wrapped heights of answer labels,
/// prompts and chips, as the host's text engine lays them out.
/// </summary>
public interface IQuizTextMetrics
{
    /// <summary>The width of <paramref name="text"/> on one line.</summary>
    double MeasureWidth(string text, double fontSize, bool bold);

    /// <summary>The height of <paramref name="text"/> wrapped to <paramref name="width"/>.</summary>
    double MeasureHeight(string text, double fontSize, double lineHeight, bool bold, double width);
}
