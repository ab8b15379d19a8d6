using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

public partial class StartScreen : System.Windows.Controls.UserControl
{
    public StartScreen()
    {
        InitializeComponent();
        // Fires with true each time the control is shown, so focus returns to the first card on
        // every return to the home screen, not only the first time.
        IsVisibleChanged += (_, e) =>
        {
            if (e.NewValue is true)
                FocusFirstCard();
        };
        DataContextChanged += (_, e) =>
        {
            // Unhook the old view model so a replaced one no longer drives this layout and is not
            // kept alive by this handler.
            if (e.OldValue is StartScreenViewModel oldVm)
                oldVm.PropertyChanged -= OnVmChanged;
            if (e.NewValue is StartScreenViewModel newVm)
                newVm.PropertyChanged += OnVmChanged;

            // A reused StartScreen may hold the other order; without a view model it
            // falls back to the plain layout.
            ArrangeHome();
        };
    }

    /// <summary>
    /// True while the recently-used list sits above "Start a new course".
    /// </summary>
    public bool RecentFirst =>
        HomeStack.Children.IndexOf(HomeRecent) < HomeStack.Children.IndexOf(NewBlock);

    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(StartScreenViewModel.HasRecentFiles))
            ArrangeHome();
    }

    /// <summary>
    /// Puts the recently-used list first when there is any. A new user sees the new-course
    /// choices first; with history the list is hoisted above "Start a new course".
    /// </summary>
    private void ArrangeHome()
    {
        // A missing view model counts as having no recent files, which gives the plain layout.
        var first = Vm?.HasRecentFiles == true;
        // Already in the wanted order, so the children are not removed and reinserted for nothing.
        if (first == RecentFirst)
            return;

        // Remove first, because an element can have only one parent. The index of NewBlock is read
        // after the removal. For example, [NewBlock, HomeRecent] becomes [NewBlock], so NewBlock
        // is at 0 and inserting at 0 hoists the list.
        HomeStack.Children.Remove(HomeRecent);
        HomeStack.Children.Insert(
            HomeStack.Children.IndexOf(NewBlock) + (first ? 0 : 1), HomeRecent);
        HomeRecent.Margin = first ? new Thickness(0, 0, 0, 26) : new Thickness(0);

        // At 0 the hoisted list shrinks to the rows it holds.
        HomeRecent.MinHeight = first ? 0 : 220;
    }

    private StartScreenViewModel? Vm => DataContext as StartScreenViewModel;

    /// <summary>
    /// Hands keyboard focus to the first card when the home screen shows. The docked rail
    /// buttons are in the tab order before the cards, so without this a keyboard user has to
    /// tab past them to reach the cards.
    /// </summary>
    public void FocusFirstCard()
    {
        // Deferred to the Loaded pass so the layout that follows doesn't take focus back.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Action(() =>
        {
            // Checked again when the callback runs, because visibility, section or cards may have
            // changed since it was posted.
            if (!IsVisible || Vm?.IsHome != true || Cards.Items.Count == 0)
                return;

            Cards.SelectedIndex = 0;
            // Forces layout so the container for index 0 exists; before that, ContainerFromIndex
            // can return null.
            Cards.UpdateLayout();
            if (Cards.ItemContainerGenerator.ContainerFromIndex(0) is System.Windows.Controls.ListBoxItem item)
                item.Focus();
        }));
    }

    private void OnRailHome(object sender, RoutedEventArgs e)
    {
        // With no view model the rail click changes nothing.
        if (Vm is { } vm) vm.Section = NortaRo.App.ViewModels.StartSection.Home;
    }

    private void OnRailNew(object sender, RoutedEventArgs e)
    {
        if (Vm is { } vm) vm.Section = NortaRo.App.ViewModels.StartSection.New;
    }

    private void OnRailOpen(object sender, RoutedEventArgs e)
    {
        if (Vm is { } vm) vm.Section = NortaRo.App.ViewModels.StartSection.Open;
    }

    /// <summary>
    /// Activates the selected card on Enter or Space, routing the key straight to the
    /// activate command.
    /// </summary>
    private void OnCardKeyDown(object sender, KeyEventArgs e)
    {
        // Other keys fall through to the list box's own arrow and selection handling.
        if (e.Key is not (Key.Enter or Key.Space))
            return;
        if (Cards.SelectedItem is not StartCardViewModel card)
            return;
        Vm?.ActivateCardCommand.Execute(card);
        // Marked handled so the list box does not also act on Enter or Space.
        e.Handled = true;
    }
}
