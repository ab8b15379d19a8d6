using System.Windows.Controls;

namespace NortaRo.App.Questions;

/// <summary>
/// Code-behind for <see cref="ChoiceStatesView"/>.
/// </summary>
public partial class ChoiceStatesView : UserControl
{
    public ChoiceStatesView()
    {
        // Loads the XAML-defined layout.
        InitializeComponent();
    }
}
