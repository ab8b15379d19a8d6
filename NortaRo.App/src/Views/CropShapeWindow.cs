using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Views;

/// <summary>Crops a picture to a shape: the closed shapes of the gallery, each previewed as
/// the picture cut to it, and Rectangle to remove the crop.</summary>
public static class CropShapeWindow
{
    private const double PreviewWidth = 360;

    /// <summary>The chosen shape; null when cancelled.</summary>
    public static CropShapeResult? Show(Window owner, ImageObject picture, BitmapSource? source)
    {
        var aspect = picture.Width > 0 && picture.Height > 0 ? picture.Height / picture.Width : 0.75;
        var previewHeight = PreviewWidth * aspect;
        var shapes = ShapePresets.All
            .Where(p => !ShapeLibrary.IsConnector(p.Kind) && ShapeLibrary.Get(p.Kind).IsClosed)
            .GroupBy(p => p.Kind).Select(g => g.First()).ToList();
        var list = new ListBox { ItemsSource = shapes, DisplayMemberPath = nameof(ShapePreset.Name), Width = 200 };
        var image = new Image { Source = source, Width = PreviewWidth, Height = previewHeight, Stretch = Stretch.Fill };
        list.SelectionChanged += (_, _) =>
        {
            // The preview clips the picture to the picked shape at the picture's proportions.
            image.Clip = list.SelectedItem is ShapePreset preset && preset.Kind != ShapeKind.Rectangle
                ? ShapeVisuals.ToGeometry(ShapeLibrary.Get(preset.Kind).Build(PreviewWidth, previewHeight, null))
                : null;
        };
        list.SelectedItem = shapes.FirstOrDefault(p => p.Kind == picture.MaskShape) ?? shapes.FirstOrDefault();
        var preview = new Border { Margin = new Thickness(12, 0, 0, 0), Child = image, VerticalAlignment = VerticalAlignment.Top };
        DockPanel.SetDock(list, Dock.Left);
        var body = new DockPanel { Children = { list, preview } };
        if (!DialogShell.Run(owner, "Crop to Shape", body, PreviewWidth + 280, Math.Max(360, previewHeight + 120), accept: () => list.SelectedItem is ShapePreset)) return null;
        var kind = ((ShapePreset)list.SelectedItem).Kind;
        // Rectangle is the uncropped picture: no shape and no outline.
        return kind == ShapeKind.Rectangle ? new CropShapeResult(null, null, null) : new CropShapeResult(kind, null, null);
    }
}
