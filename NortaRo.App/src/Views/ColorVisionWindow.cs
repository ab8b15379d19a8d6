using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.App.ViewModels;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Model;
using NortaRo.Wpf.Export;

namespace NortaRo.App.Views;

/// <summary>The current slide as people with each kind of colour-vision deficiency see it.</summary>
public static class ColorVisionWindow
{
    private const int PreviewWidth = 360;

    public static void ShowFor(Window owner, DocumentViewModel doc)
    {
        if (doc.CurrentSlide is not { } slide) return;
        var picture = SlideImageExporter.Render(slide, doc.Project, a => doc.Document.Assets.GetFilePath(a), Breakpoint.Desktop, 1, PreviewWidth, opaque: true);
        var tiles = new WrapPanel();
        foreach (var kind in new[] { ColorVisionKind.Normal }.Concat(ColorVision.Deficiencies))
        {
            tiles.Children.Add(new StackPanel
            {
                Margin = new Thickness(8), Width = PreviewWidth,
                Children =
                {
                    new Image { Source = Simulate(picture, kind), Width = PreviewWidth },
                    new TextBlock { Text = ColorVision.Describe(kind), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) },
                },
            });
        }
        var window = new Window
        {
            Title = $"Colour Vision · {slide.Name}", Owner = owner, Width = 820, Height = 720,
            ShowInTaskbar = false, WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new ScrollViewer { Content = tiles, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
        };
        window.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        window.ShowDialog();
    }

    /// <summary>The picture's pixels under <paramref name="kind"/>.</summary>
    private static BitmapSource Simulate(BitmapSource picture, ColorVisionKind kind)
    {
        var source = picture.Format == PixelFormats.Pbgra32 ? picture : new FormatConvertedBitmap(picture, PixelFormats.Pbgra32, null, 0);
        var stride = source.PixelWidth * 4;
        var pixels = new byte[stride * source.PixelHeight];
        source.CopyPixels(pixels, stride, 0);
        ColorVision.SimulateBgra(kind, pixels, premultiplied: true);
        var result = BitmapSource.Create(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Pbgra32, null, pixels, stride);
        result.Freeze();
        return result;
    }
}
