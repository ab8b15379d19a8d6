// Stand-in for AvalonEdit: the line-number margin of the text editor.
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Editing;

/// <summary>Stand-in: a right-aligned column of line numbers, one per text line.</summary>
public class LineNumberMargin : TextBlock
{
    public LineNumberMargin()
    {
        TextAlignment = TextAlignment.Right;
        Foreground = Brushes.Gray;
        Margin = new Thickness(4, 0, 4, 0);
    }

    internal void Update(string text)
    {
        var lines = 1 + text.Count(c => c == '\n');
        var sb = new StringBuilder();
        for (var i = 1; i <= lines; i++) sb.Append(i).Append(i < lines ? "\n" : "");
        Text = sb.ToString();
    }
}
