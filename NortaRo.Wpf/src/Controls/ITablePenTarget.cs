namespace NortaRo.Wpf.Controls;

/// <summary>The canvas's table pen, which paints or erases cell borders.</summary>
public interface ITablePenTarget
{
    /// <summary>The pen in force.</summary>
    TablePenMode TablePen { get; set; }

    /// <summary>Raised when <see cref="TablePen"/> changes.</summary>
    event EventHandler? TablePenChanged;
}
