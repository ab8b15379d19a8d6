using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The preview's device preset bar. It is enabled only for a responsive slide outside
/// story view. It offers the Desktop, Tablet and Mobile presets, a dropdown of every
/// catalog device, a size readout and a rotate toggle.
/// </summary>
public sealed partial class DevicePresetBarViewModel : ObservableObject
{
    /// <summary>
    /// These names are looked up in the device catalog; a name not found there leaves the preset's
    /// Apply disabled.
    /// </summary>
    public const string DesktopDevice = "Laptop";
    public const string TabletDevice = "iPad";
    public const string PhoneDevice = "iPhone 14";

    private readonly DocumentViewModel _doc;

    /// <param name="doc">The document whose preview the bar drives.</param>
    public DevicePresetBarViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        Presets = new[]
        {
            new DevicePresetViewModel(this, "Desktop", "Icon.Desktop", DesktopDevice, landscape: true, Breakpoint.Desktop),
            new DevicePresetViewModel(this, "Tablet", "Icon.Tablet", TabletDevice, landscape: false, Breakpoint.Tablet),
            new DevicePresetViewModel(this, "Mobile", "Icon.Mobile", PhoneDevice, landscape: false, Breakpoint.Mobile),
        };
        DeviceChoices = DeviceProfiles.All.Select(d => new DeviceChoiceViewModel(this, d)).ToList();
        // The bar subscribes to the document and never unsubscribes, so the document keeps the bar
        // alive.
        doc.PropertyChanged += OnDocumentChanged;
    }

    public IReadOnlyList<DevicePresetViewModel> Presets { get; }

    /// <summary>Every catalog device, fed to the device dropdown.</summary>
    public IReadOnlyList<DeviceChoiceViewModel> DeviceChoices { get; }

    /// <summary>True for a responsive slide's normal preview view only.</summary>
    public bool IsEnabled => _doc.IsResponsiveSlide && !_doc.IsStoryView;

    /// <summary>The live "WIDTH x HEIGHT" readout in the bar's right corner.</summary>
    public string SizeText => double.IsNaN(_doc.ResponsiveHeight)
        ? $"{_doc.PreviewWidth:0} px"
        : $"{_doc.PreviewWidth:0} x {_doc.ResponsiveHeight:0}";

    /// <summary>The rotate toggle's caption — names the orientation it switches to.</summary>
    public string RotateText => _doc.IsLandscape ? "Rotate to portrait" : "Rotate to landscape";

    /// <summary>
    /// Gives the entries in this file access to the shared document without exposing it publicly.
    /// </summary>
    internal DocumentViewModel Document => _doc;

    /// <summary>Flips the viewport between portrait and landscape.</summary>
    [RelayCommand(CanExecute = nameof(IsEnabled))]
    private void Rotate()
    {
        // Refresh is called directly as well, so the caption and states update even if the
        // document raises no notification for the flip.
        _doc.ToggleOrientation();
        Refresh();
    }

    private void OnDocumentChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these properties affect the bar; other document changes are ignored to avoid
        // needless rebinding.
        if (e.PropertyName is nameof(DocumentViewModel.PreviewWidth)
            or nameof(DocumentViewModel.DeviceCaption)
            or nameof(DocumentViewModel.SelectedSlide)
            or nameof(DocumentViewModel.Breakpoint)
            or nameof(DocumentViewModel.IsResponsiveSlide)
            or nameof(DocumentViewModel.IsStoryView)
            or nameof(DocumentViewModel.IsLandscape)
            or nameof(DocumentViewModel.Device))
            Refresh();
    }

    private void Refresh()
    {
        OnPropertyChanged(nameof(IsEnabled));
        OnPropertyChanged(nameof(SizeText));
        OnPropertyChanged(nameof(RotateText));
        // IsEnabled is a computed property, so the command states must be re-queried whenever it
        // may have changed.
        RotateCommand.NotifyCanExecuteChanged();
        foreach (var p in Presets)
        {
            p.RaiseActive();
            p.ApplyCommand.NotifyCanExecuteChanged();
        }
        // Device entries do not depend on IsEnabled, but their active mark follows the document's
        // device.
        foreach (var d in DeviceChoices) d.RaiseActive();
    }

}

/// <summary>
/// One device in the bar's device dropdown, showing its portrait viewport dimensions.
/// Choosing it switches the preview to that device. Orientation stays the rotate
/// button's job, so changing device keeps the current orientation.
/// </summary>
public sealed partial class DeviceChoiceViewModel : ObservableObject
{
    private readonly DevicePresetBarViewModel _bar;

    internal DeviceChoiceViewModel(DevicePresetBarViewModel bar, DeviceProfile profile)
    {
        _bar = bar;
        Profile = profile;
    }

    /// <summary>The catalog device this entry previews.</summary>
    public DeviceProfile Profile { get; }

    /// <summary>The entry's caption — name and portrait viewport size.</summary>
    public string Label => $"{Profile.Name}  ({Profile.PortraitWidth:0} x {Profile.PortraitHeight:0})";

    /// <summary>True when this is the device the preview is showing.</summary>
    public bool IsActive => _bar.Document.Device is { } d && d.Profile == Profile;

    internal void RaiseActive() => OnPropertyChanged(nameof(IsActive));

    [RelayCommand]
    private void Apply() =>
        _bar.Document.ApplyDevice(Profile,
            _bar.Document.Device is { } d ? d.Landscape : Profile.Class == DeviceClass.Desktop);
}

/// <summary>
/// One device preset — Desktop, Tablet or Mobile.
/// </summary>
public sealed partial class DevicePresetViewModel : ObservableObject
{
    private readonly DevicePresetBarViewModel _bar;
    private readonly string _device;

    internal DevicePresetViewModel(DevicePresetBarViewModel bar, string label, string icon,
        string device, bool landscape, Breakpoint breakpoint)
    {
        _bar = bar;
        Label = label;
        Icon = icon;
        _device = device;
        Landscape = landscape;
        Breakpoint = breakpoint;
    }

    /// <summary>The preset's caption under its icon.</summary>
    public string Label { get; }

    /// <summary>The preset's icon resource name (Icon.Desktop, Icon.Tablet, Icon.Mobile).</summary>
    public string Icon { get; }

    /// <summary>
    /// Landscape is the desktop default; tablet and phone are portrait.
    /// </summary>
    public bool Landscape { get; }

    /// <summary>The breakpoint this preset shows.</summary>
    public Breakpoint Breakpoint { get; }

    /// <summary>The catalog device this preset previews.</summary>
    public DeviceProfile? Profile => DeviceProfiles.Find(_device);

    /// <summary>True when the preview is currently showing this preset's breakpoint.</summary>
    public bool IsActive => _bar.IsEnabled && _bar.Document.Breakpoint == Breakpoint;

    internal void RaiseActive() => OnPropertyChanged(nameof(IsActive));

    private bool CanApply() => _bar.IsEnabled && Profile is not null;

    /// <summary>Shows this preset's breakpoint in the preview.</summary>
    [RelayCommand(CanExecute = nameof(CanApply))]
    private void Apply()
    {
        // Only the breakpoint is passed; the preset's device name and landscape flag are not used
        // here.
        _bar.Document.ShowBreakpoint(Breakpoint);
        RaiseActive();
    }
}
