using System.Windows;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.Views.Content;

namespace NortaRo.App.Views;

/// <summary>Connects the HTML code (embed) editor: the dialog the view model opens, and the
/// Properties panel's Edit HTML action.</summary>
public static class EmbedEditorHost
{
    public static void Register()
    {
        MainViewModel.ShowHtmlCodeDialog = HtmlCodeWindow.Show;
        PropertiesViewModel.OpenHtmlCode = web =>
        {
            if (Application.Current?.MainWindow?.DataContext is MainViewModel main && main.EditHtmlCodeCommand.CanExecute(web))
                main.EditHtmlCodeCommand.Execute(web);
        };
    }
}
