/*
 * Shows the image export dialog, bound directly to the view model it is given.
 */
using System.Windows;
using NortaRo.App.ViewModels.Content;

namespace NortaRo.App.Views.Content;

public partial class ExportImagesWindow : Window
{
    public ExportImagesWindow(ExportImagesViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
