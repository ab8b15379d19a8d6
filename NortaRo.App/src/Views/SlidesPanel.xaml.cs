using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>The left "slides" panel: the scenes with their slides, or the masters and layouts while
/// master view is open.</summary>
public partial class SlidesPanel : UserControl
{
    public SlidesPanel()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is MainViewModel old) old.PropertyChanged -= OnMainPropertyChanged;
            if (e.NewValue is MainViewModel vm) vm.PropertyChanged += OnMainPropertyChanged;
        };
    }

    /// <summary>Draws the master and layout thumbnails when master view opens, once its tree is built.</summary>
    private void OnMainPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(MainViewModel.IsMasterView) || sender is not MainViewModel { IsMasterView: true } vm) return;
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => vm.MasterView.RefreshThumbnails());
    }
}
