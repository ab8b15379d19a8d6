/*
 * Shows the transcript export dialog, bound directly to the view model it is given.
 */
using System.Windows;
using NortaRo.App.ViewModels.Content;

namespace NortaRo.App.Views.Content;

public partial class ExportTranscriptWindow : Window
{
    public ExportTranscriptWindow(ExportTranscriptViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
