using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>Sizing/measurement constants shared by every layout pass.</summary>
public static class DiagramMetrics
{
    public const double CharWidth = 0.56;
    public const double LineHeight = 1.3;
    public const double DetailScale = 0.8;
    public const double Padding = 10;
    public const int ColorCount = 6;

    /// <summary>Wrapped line count, emulating HTML whitespace wrapping inside a
    /// <c>width</c>-px column at <c>fontSize</c> font.</summary>
    public static int Lines(string? text, double width, double fontSize)
    {
        if (string.IsNullOrEmpty(text)) return 0;
        // Characters per line are floored and never below 1. For example, width 180 at font 16
        // gives 180 / 8.96 = 20.
        var cpl = Math.Max(1, (int)Math.Floor(width / (fontSize * CharWidth)));
        var total = 0;
        foreach (var paragraph in text.Split('\n'))
        {
            // Each paragraph counts at least one line, even a blank one between two newlines. Only
            // null or empty text yields 0.
            var n = 1;
            var cur = 0;
            foreach (var w in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var len = w.Length;
                if (cur == 0) cur = len;
                else if (cur + 1 + len <= cpl) cur += 1 + len;
                else { n++; cur = len; }
                // A word longer than a line spills onto extra lines. With cpl 10, a 25-character
                // word adds two lines and leaves 5 characters on the last.
                while (cur > cpl) { n++; cur -= cpl; }
            }
            total += n;
        }
        return total;
    }

    public static double NodeHeight(DiagramItem item, double width, double fontSize)
    {
        // Takes 20 px off the width for horizontal inset, but never goes below Padding.
        var w = Math.Max(Padding, width - 20);
        var lh = Lines(item.Text, w, fontSize) * fontSize * LineHeight;
        var detail = fontSize * DetailScale;
        if (item.Children.Count > 0) lh += Lines(item.Detail, w, detail) * detail * LineHeight;
        return Math.Ceiling(lh + 20);
    }

    /// <summary>
    /// Keeps negative input in the 0..5 range. For example, -1 maps to 5 and 7 maps to 1.
    /// </summary>
    public static int Color(int n) => ((n % ColorCount) + ColorCount) % ColorCount;
}

/// <summary>One node of a mindmap tree — <paramref name="Detail"/> is derived from
/// the children, so it cannot drift out of sync.</summary>
public sealed record DiagramItem(string Text, IReadOnlyList<DiagramItem> Children)
{
    /// <summary>
    /// Rebuilt on every access, one child text per line.
    /// </summary>
    public string Detail => string.Join("\n", Children.Select(c => c.Text));
}

/// <summary>A fully-resolved drawable: position, size and final colour slot.</summary>
public sealed record DiagramShape(ShapeKind? Kind, double X, double Y, double Width, double Height, string Text, string Detail, int ColorIndex, double Opacity = 1, double[]? Adjust = null, bool TextOnBody = true, TextAlign Align = TextAlign.Center, bool Bold = false, int Level = 0);

public sealed record DiagramLine(double X1, double Y1, double X2, double Y2, int ColorIndex = 0, bool Arrow = false);

public sealed record DiagramLayoutResult(double Width, double Height, IReadOnlyList<DiagramShape> Shapes, IReadOnlyList<DiagramLine> Lines);
