namespace NortaRo.Core.Interactions;

/// <summary>
/// The fallback when no measurement service is available: an
/// average-glyph model of greedy word wrap.
/// </summary>
public sealed class EstimatedSentenceFlow : ISentenceFlow
{
    public static readonly EstimatedSentenceFlow Instance = new EstimatedSentenceFlow();

    /// <summary>
    /// One baseline advance relative to the font size.
    /// </summary>
    public const double LineFactor = 1.33;

    /// <summary>
    /// Widths are fractions of the font size; at 20 pt an 'M' is 16 and a space is 5.6.
    /// </summary>
    private static double CharWidth(char c) => c switch
    {
        '\u2007' => 0.55, // FIGURE SPACE
        ' ' or '\u00A0' => 0.28,
        '.' or ',' or '!' or '\'' or ':' or ';' or 'I' or 'i' or 'j' or 'l' or 't' or 'f' or 'r' => 0.30,
        'M' or 'W' or 'm' or 'w' => 0.80,
        _ => char.IsUpper(c) ? 0.64 : 0.52,
    };

    public double TextWidth(string text, double fontSize)
        => (text ?? string.Empty).Sum(CharWidth) * fontSize;

    public double TextHeight(string text, double fontSize, double width)
        => Lay(text, fontSize, width).lines * fontSize * LineFactor;

    public IReadOnlyList<(double x, double y, double w, double h)> RunBoxes(
        string text, double fontSize, double width,
        IReadOnlyList<(int start, int length)> runs)
    {
        var (xs, _, _) = Lay(text, fontSize, width);
        double lh = fontSize * LineFactor;
        return runs.Select(r =>
        {
            // A run starting outside the text gets a zero-width box of one line height at the
            // origin, so the result always has one box per run.
            if (r.start < 0 || r.start >= xs.Length)
                return (0.0, 0.0, 0.0, lh);
            var (x, line) = xs[r.start];
            // The advance of the run's own chars, clamped to the text.
            double w = Enumerable.Range(r.start, Math.Min(r.length, xs.Length - r.start))
                .Sum(i => CharWidth(text[i])) * fontSize;
            return (x, line * lh, w, lh);
        }).ToList();
    }

    // (x, line) for every char, the line count, and the widest line.
    private static ((double x, int line)[] xs, int lines, double width) Lay(string text, double fs, double width)
    {
        string s = text ?? string.Empty;
        var xs = new (double, int)[s.Length];
        double x = 0, maxw = 0;
        int line = 0;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            // A newline keeps the position where it occurs and then starts the next line at x 0.
            if (c == '\n') { xs[i] = (x, line); line++; x = 0; continue; }
            // Only a plain space can be a break point; a no-break space or figure space counts as
            // part of the word.
            if (c == ' ') { xs[i] = (x, line); x += CharWidth(c) * fs; continue; }
            // One word: greedy, breaking only before it.
            int j = i;
            while (j < s.Length && s[j] != '\n' && s[j] != ' ') j++;
            double ww = 0;
            for (int k = i; k < j; k++) ww += CharWidth(s[k]) * fs;
            // A word wider than the width stays on a line that it starts, and the 0.5 slack keeps
            // rounding from pushing an exact fit onto a new line.
            if (x > 0 && x + ww > width + 0.5) { line++; x = 0; }
            for (int k = i; k < j; k++)
            {
                xs[k] = (x, line);
                x += CharWidth(s[k]) * fs;
            }
            maxw = Math.Max(maxw, x);
            // The loop's own increment moves i to j, the space or newline after the word.
            i = j - 1;
        }
        // Empty text still counts as one line.
        return (xs, line + 1, maxw);
    }
}
