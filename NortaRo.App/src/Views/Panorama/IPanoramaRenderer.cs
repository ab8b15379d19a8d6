using System.Windows;
using System.Windows.Media;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Views.Panorama;

/// <summary>
/// Shows a 360° picture that can be looked around in, with marker pins on it (see
/// <see cref="HelixPanoramaRenderer"/>).
/// </summary>
public interface IPanoramaRenderer
{
    /// <summary>The element that shows the panorama.</summary>
    FrameworkElement View { get; }

    /// <summary>Raised when the user turns or zooms the view.</summary>
    event EventHandler? LookChanged;

    /// <summary>Raised with the marker id when a pin is clicked.</summary>
    event EventHandler<string>? MarkerClicked;

    /// <summary>Raised with the direction (latitude, longitude) of a double click on the picture.</summary>
    event EventHandler<(double Lat, double Lon)>? DirectionActivated;

    /// <summary>Where the view looks and how wide.</summary>
    PanoramaView Look { get; set; }

    /// <summary>Shows the picture; null blanks it.</summary>
    void SetPicture(ImageSource? picture);

    /// <summary>Shows the pins, <paramref name="selectedId"/> marked as selected.</summary>
    void SetMarkers(IReadOnlyList<PanoramaMarker> markers, string? selectedId);

    /// <summary>The direction under a point of the view; null before the view has a size.</summary>
    (double Lat, double Lon)? DirectionAt(Point point);
}
