using System.Windows.Controls;
using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.Views;

/// <summary>
/// The Player window's player settings panel: the settings pages of the document it is given as
/// its data context, the selected page's editors beside the list.
/// </summary>
public partial class PlayerSettingsPanel : UserControl
{
    public PlayerSettingsPanel()
    {
        InitializeComponent();
    }

    private void OnPageChanged(object sender, SelectionChangedEventArgs e)
        => Page.Content = Pages.SelectedItem is PropertySection section ? PropertySheetWindow.Editors(section) : null;
}
