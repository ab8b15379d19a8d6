/*
 * A panorama view with fixed Id and Name, editable starting yaw, pitch and field of view, and an
 * observable hotspot collection.
 */
using System.Collections.ObjectModel;

namespace NortaRo.Core.Model;

public interface IPanoramaView
{
    string Id { get; }
    string Name { get; }
    double InitialYaw { get; set; }
    double InitialPitch { get; set; }
    double InitialFov { get; set; }
    ObservableCollection<PanoramaHotspot> Hotspots { get; }
    bool HasTimedHotspots { get; }
}
