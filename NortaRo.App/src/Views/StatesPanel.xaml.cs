using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>
/// Panel listing the states of the selected item. Code-behind only carries the
/// transition-preview plumbing: the ViewModel raises
/// <c>TransitionPreviewRequested</c> when the selected transition should be
/// shown, and pointer hover/leave on the rows previews the hovered state.
/// </summary>
public partial class StatesPanel : UserControl
{
    public StatesPanel()
    {
        InitializeComponent();

        // Wire to whichever StatesViewModel the host hands us, and detach from
        // the previous one when the DataContext changes.
        DataContextChanged += (_, e) =>
        {
            // Unsubscribing from the old ViewModel stops it from raising previews into this panel
            // after the DataContext moves on.
            if (e.OldValue is StatesViewModel oldVm)
                oldVm.TransitionPreviewRequested -= OnPreviewTransition;
            if (e.NewValue is StatesViewModel newVm)
                newVm.TransitionPreviewRequested += OnPreviewTransition;
        };
    }

    private void OnPreviewTransition(StateRow row, Core.Model.StateTransition t)
    {
        // The snapshot of how the state looks now comes from the ViewModel's NormalThumbnail, so a
        // preview can only run while this panel is bound to a StatesViewModel.
        if (DataContext is not StatesViewModel vm) return;
        // A virtualized or not-yet-generated row has no container, so there is nothing to draw
        // over and the request is dropped.
        var item = StatesList.ItemContainerGenerator.ContainerFromItem(row) as ListBoxItem;
        if (item == null) return;
        // This forces the template to apply, so that FindName can resolve the named parts even on
        // a row that was just realized.
        item.ApplyTemplate();
        // The thumbnail image hosting the overlay lives inside the
        // ListBoxItem's DataTemplate; pull it out of the visual tree by name
        // (only this panel's list defines a child named "StateThumbnail",
        // and the lookup never leaves the row's content presenter, so stale
        // rows can't be picked up).
        var presenter = FindChild<ContentPresenter>(item);
        // The overlay is added as a sibling of the thumbnail, so the host must be the Grid
        // directly inside StateCard; any other template shape skips the preview.
        if (presenter?.ContentTemplate?.FindName("StateCard", presenter) is not Border card
            || card.Child is not Grid host)
            return;
        if (presenter.ContentTemplate.FindName("StateThumbnail", presenter) is not FrameworkElement target)
            return;
        StateTransitionPreview.Play(host, target, vm.NormalThumbnail, t);
    }

    /// <summary>
    /// Depth-first search that returns the first match in child order.
    /// </summary>
    private static T? FindChild<T>(DependencyObject parent) where T : DependencyObject
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T match) return match;
            if (FindChild<T>(child) is { } deep) return deep;
        }
        return null;
    }

    private void OnStateMouseEnter(object sender, MouseEventArgs e)
    {
        if (DataContext is StatesViewModel vm && (sender as FrameworkElement)?.DataContext is StateRow row)
            vm.PreviewState(row);
    }

    /// <summary>
    /// Passing null ends the hover preview whatever row was left.
    /// </summary>
    private void OnStateMouseLeave(object sender, MouseEventArgs e)
    {
        if (DataContext is StatesViewModel vm)
            vm.PreviewState(null);
    }
}
