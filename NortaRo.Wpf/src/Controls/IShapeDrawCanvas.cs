namespace NortaRo.Wpf.Controls;

/// <summary>The canvas's drag-to-draw of a shape outline.</summary>
public interface IShapeDrawCanvas
{
    /// <summary>The shape the next drag draws; null while none is armed.</summary>
    ShapeDrawTool? ShapeDrawTool { get; set; }

    /// <summary>Raised with the finished drawing for the host to commit.</summary>
    event EventHandler<ShapeDrawing>? ShapeDrawn;
}
