/*
 * Code-behind for a user control that only loads its XAML-declared content.
 */
using System.Windows.Controls;

namespace NortaRo.App.Views;

public partial class QuestionSidePanel : UserControl
{
    public QuestionSidePanel()
    {
        InitializeComponent();
    }
}
