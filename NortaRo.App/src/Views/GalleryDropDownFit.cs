using System.Windows;
using System.Windows.Controls;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>Sizes an in-ribbon gallery to a whole number of its items, so its row never cuts an
/// item in half.</summary>
public static class GalleryDropDownFit
{
    /// <summary>The items a gallery shows when it asked for no other count.</summary>
    public const int DefaultColumns = 6;

    private static bool s_installed;

    /// <summary>Fits <paramref name="gallery"/> to <paramref name="columns"/> items once they are laid out.</summary>
    public static void Install(ListBox gallery, int columns)
    {
        gallery.Loaded += (_, _) => Fit(gallery, columns);
        gallery.LayoutUpdated += (_, _) => { if (double.IsInfinity(gallery.MaxWidth)) Fit(gallery, columns); };
    }

    /// <summary>Fits every in-ribbon gallery to <see cref="DefaultColumns"/> items.</summary>
    public static void InstallForAll()
    {
        if (s_installed) return;
        s_installed = true;
        EventManager.RegisterClassHandler(typeof(InRibbonGallery), FrameworkElement.LoadedEvent, new RoutedEventHandler((s, _) =>
        {
            if (s is InRibbonGallery gallery && double.IsInfinity(gallery.MaxWidth)) Fit(gallery, DefaultColumns);
        }));
    }

    private static void Fit(ListBox gallery, int columns)
    {
        if (gallery.ItemContainerGenerator.ContainerFromIndex(0) is FrameworkElement { ActualWidth: > 0 } first)
        {
            var margin = first.Margin.Left + first.Margin.Right;
            gallery.MaxWidth = (first.ActualWidth + margin) * columns + gallery.Padding.Left + gallery.Padding.Right
                + gallery.BorderThickness.Left + gallery.BorderThickness.Right;
        }
    }
}
