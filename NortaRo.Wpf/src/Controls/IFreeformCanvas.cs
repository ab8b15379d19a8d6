namespace NortaRo.Wpf.Controls;

/// <summary>The canvas's freeform (Line tool) drawing, as the editor host sees it.</summary>
public interface IFreeformCanvas
{
    /// <summary>The click tool in force; <see cref="FreeformTool.None"/> while no freeform is drawn.</summary>
    FreeformTool FreeformTool { get; set; }

    /// <summary>Raised with a finished drawing for the host to commit.</summary>
    event EventHandler<FreeformDrawing>? FreeformDrawn;
}
