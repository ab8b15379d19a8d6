using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// The course outline (story view): each scene of the open document with its slides as cards in a
/// <see cref="VirtualizingCardPanel"/>. Its data context is the <c>DocumentViewModel</c>.
/// </summary>
public partial class CourseOutlineView : UserControl
{
    public CourseOutlineView()
    {
        InitializeComponent();
    }
}
