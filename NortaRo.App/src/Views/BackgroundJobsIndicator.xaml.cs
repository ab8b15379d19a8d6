/*
 * Shows background media jobs through a view model that exists only while the control is loaded:
 * it is created on Loaded and disposed on Unloaded. Services come from the Services property, else
 * the window's main view model, else MediaServices.Current.
 */
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Media;

namespace NortaRo.App.Views;

public partial class BackgroundJobsIndicator : UserControl
{
    private BackgroundJobsViewModel? _vm;

    public BackgroundJobsIndicator()
    {
        InitializeComponent();
        DataContext = null;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public MediaServices? Services { get; set; }

    public MediaServices? ResolveServices() =>
        Services
        ?? (Window.GetWindow(this)?.DataContext as ViewModels.MainViewModel)?.Media
        ?? MediaServices.Current;

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // ??= keeps an existing view model if Loaded fires again without an Unloaded in between.
        _vm ??= new(ResolveServices()!.Jobs);
        DataContext = _vm;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _vm?.Dispose();
        _vm = null;
        DataContext = null;
    }
}
