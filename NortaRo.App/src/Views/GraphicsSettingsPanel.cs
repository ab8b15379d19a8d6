using NortaRo.App.Services;
using NortaRo.App.Services.Graphics;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// The "Graphics" page of the settings dialog: the hardware-acceleration opt-out, the GPU
/// detector's report and an on-demand check of the hardware video encoders.
/// </summary>
public partial class GraphicsSettingsPanel : System.Windows.Controls.UserControl
{
  public GraphicsSettingsPanel()
  {
    InitializeComponent();
    // DataContext is cleared so OnLoaded builds this page's own view model rather than inheriting
    // the window's.
    DataContext = null;
    Loaded += OnLoaded;
  }

  /// <summary>The settings service, when the host supplies one.</summary>
  public SettingsService? Settings { get; set; }

  /// <summary>The shared media stack — the source of the encoder probe.</summary>
  public MediaServices? Media { get; set; }

  private async void OnCheckEncoder(object sender, RoutedEventArgs e)
  {
    if (DataContext is not GraphicsSettingsViewModel model)
      return;
    // The interim text shows while the probe runs; the awaited result replaces it.
    StatusText.Text = "Checking the hardware video encoders…";
    // async void, so an exception other than cancellation thrown in the probe is not caught here.
    StatusText.Text = await model.CheckEncoderAsync();
  }

  /// <summary>Copies the report, for a bug report that has to name the machine.</summary>
  private void OnCopy(object sender, RoutedEventArgs e)
  {
    if (DataContext is not GraphicsSettingsViewModel model)
      return;
    try
    {
      System.Windows.Clipboard.SetText(model.Report.ToString());
      StatusText.Text = "Copied.";
    }
    catch (System.Runtime.InteropServices.COMException)
    {
      StatusText.Text = "The clipboard is busy; try again.";
    }
  }

  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    var app = Window.GetWindow(this)?.DataContext as MainViewModel;
    // The first load creates the view model; later loads, each time the page is shown again,
    // refresh the existing one.
    if (DataContext is not GraphicsSettingsViewModel)
      DataContext = new GraphicsSettingsViewModel(
        Settings ?? app?.Settings,
        Media ?? app?.Media ?? MediaServices.Current);
    else
      ((GraphicsSettingsViewModel)DataContext).Refresh(); // a fresh report on every open
  }
}
