using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// The Player window's player settings panel.
/// </summary>
public partial class PlayerSettingsPanel : UserControl
{
    /// <summary>
    /// The panel has no behaviour beyond its markup.
    /// </summary>
    public PlayerSettingsPanel()
    {
        InitializeComponent();
    }
}
