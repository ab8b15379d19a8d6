using System.Windows;
using System.Windows.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;

namespace NortaRo.Wpf.Rendering;

/// <summary>Draws a 3D model scene: a live surface for the canvas, and still pictures.</summary>
public interface IModel3DRenderer
{
    /// <summary>A live surface showing <paramref name="scene"/> through <paramref name="view"/>.</summary>
    FrameworkElement CreateLive(Model3DScene scene, ModelView view, ModelLighting lighting, double width, double height);

    /// <summary>A still of the scene at the given pixel size; null when none can be made.</summary>
    BitmapSource? Snapshot(Model3DScene scene, ModelView view, ModelLighting lighting, int pixelWidth, int pixelHeight);
}
