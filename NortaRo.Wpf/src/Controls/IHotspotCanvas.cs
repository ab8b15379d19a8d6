using System.Windows;

namespace NortaRo.Wpf.Controls;

/// <summary>The canvas's drawing of a freeform hotspot's clickable area.</summary>
public interface IHotspotCanvas
{
    /// <summary>On while the next clicks plot a hotspot outline.</summary>
    bool HotspotDrawMode { get; set; }

    /// <summary>Raised with the finished outline's points, in slide space.</summary>
    event EventHandler<IReadOnlyList<Point>>? FreeformHotspotDrawn;
}
