using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// The Animation Pane: the current slide's animations in play order, shown in the side pane while
/// <c>MainViewModel.IsAnimationPaneOpen</c>; a row selects, plays or removes its animation.
/// </summary>
public partial class AnimationPanePanel : UserControl
{
    public AnimationPanePanel() => InitializeComponent();
}
