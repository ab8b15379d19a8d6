// Stand-in for AvalonEdit: the view settings of the text area.
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Rendering;

/// <summary>Stand-in: how the caret's line is marked.</summary>
public sealed class TextView
{
    public Brush? CurrentLineBackground { get; set; }
    public Pen? CurrentLineBorder { get; set; }
}
