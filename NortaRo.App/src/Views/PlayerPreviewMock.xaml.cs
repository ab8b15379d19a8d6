using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>
/// The Player window's drawn preview: the player frame with its menu placed on the side the menu
/// editor asks for.
/// </summary>
public partial class PlayerPreviewMock : UserControl
{
    public PlayerPreviewMock()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            // Moving to another view model unsubscribes the old one, so only the current one moves
            // the menu.
            if (e.OldValue is INotifyPropertyChanged oldVm) oldVm.PropertyChanged -= OnVmChanged;
            if (e.NewValue is INotifyPropertyChanged newVm) newVm.PropertyChanged += OnVmChanged;
            PlaceMenu();
        };
    }

    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null or empty property name means all properties changed, so the menu is placed again.
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(MenuEditorViewModel.MenuOnRight)) PlaceMenu();
    }

    private void PlaceMenu()
    {
        DockPanel.SetDock(Sidebar, DataContext is MenuEditorViewModel vm && vm.MenuOnRight ? Dock.Right : Dock.Left);
    }
}
