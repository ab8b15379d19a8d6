using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>The view direction of a panorama: yaw and pitch in degrees, and the field of view.</summary>
public sealed record PanoramaView(double Yaw, double Pitch, double Fov);

/// <summary>A spatial hotspot on a panorama.</summary>
public sealed record PanoramaMarker(string Id, string Label, double Yaw, double Pitch, string? IconKey = null, string? Color = null);
