using System.Windows;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Tabs;

/// <summary>
/// The <b>Media Options</b> ribbon tab: how a selected picture, clip or
/// external video behaves on the slide.
/// </summary>
public partial class MediaOptionsTab : ILazyRibbonTab
{
    public const string LazyHeader = "Media Options";
    public const string LazyKeyTip = "JM";

    public MediaOptionsTab()
    {
        if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip))
        {
            // Without deferral the tab is built here, and ContentLoaded is never raised.
            InitializeComponent();
        }
    }

    public bool IsContentLoaded => _contentLoaded;
    public event EventHandler? ContentLoaded;

    public void LoadContent()
    {
        if (_contentLoaded)
        {
            return;
        }

        InitializeComponent();
        // Unlike the master tab, nothing is synced after the build; content here is driven by the
        // XAML alone.
        ContentLoaded?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        LazyRibbonTabs.OnPropertyChanged(this, e);
    }

    /// <summary>
    /// Commits a volume drag when the slider's mouse capture ends, whether the
    /// release happened over the slider or not.
    /// </summary>
    private void VolumeSlider_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        // LostMouseCapture also fires when capture is taken away, so a drag that ends without a
        // clean release is still committed.
        vm.EndMediaVolumeDragCommand.Execute(null);
    }
}
