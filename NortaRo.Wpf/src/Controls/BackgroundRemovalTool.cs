namespace NortaRo.Wpf.Controls;

/// <summary>What a drag on a picture does while its background is being removed.</summary>
public enum BackgroundRemovalTool
{
    /// <summary>Drags the box around the subject; everything outside it goes.</summary>
    Area,
    /// <summary>Paints marks over parts that should stay.</summary>
    Keep,
    /// <summary>Paints marks over parts that should go.</summary>
    Remove,
    /// <summary>The box-drawing tool a session starts on when nothing is cut yet (the same as <see cref="Area"/>).</summary>
    Boundary = Area,
}
