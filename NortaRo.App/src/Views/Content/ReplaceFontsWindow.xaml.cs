/*
 * Shows the font replacement view model and sets DialogResult to true as soon as it reports a
 * change to Applied.
 */
using System.Windows;
using NortaRo.App.ViewModels.Content;

namespace NortaRo.App.Views.Content;

public partial class ReplaceFontsWindow : Window
{
    public ReplaceFontsWindow(ReplaceFontsViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ReplaceFontsViewModel.Applied)) DialogResult = true;
        };
    }
}
