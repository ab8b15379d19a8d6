namespace NortaRo.Wpf.Controls;

/// <summary>What a click or drag on a table does with the table pen.</summary>
public enum TablePenMode
{
    /// <summary>No pen: clicks select as usual.</summary>
    None,
    /// <summary>Draws cell borders.</summary>
    Draw,
    /// <summary>Erases cell borders.</summary>
    Erase,
    /// <summary>The same as <see cref="None"/>, under the name the Table tab uses.</summary>
    Off = None,
}
