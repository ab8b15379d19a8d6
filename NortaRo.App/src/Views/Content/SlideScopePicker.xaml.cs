/*
 * Loads the slide scope markup; it sets no DataContext, so its bindings use the inherited one.
 */
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views.Content;

public partial class SlideScopePicker : UserControl
{
    public SlideScopePicker()
    {
        InitializeComponent();
    }
}
