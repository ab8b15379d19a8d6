/*
 * Declares a plain chip record holding a label, value, tooltip, icon and preview, plus an ordered
 * collection type for chips.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

public class Chip
{
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    public string Label { get; set; } = string.Empty;
    public object? Value { get; set; }
    public string? ToolTip { get; set; }
    public ImageSource? Icon { get; set; }
    public object? Preview { get; set; }
}

public class ChipCollection : System.Collections.ObjectModel.Collection<Chip>
{
}
