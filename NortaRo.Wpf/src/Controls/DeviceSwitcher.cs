/*
 * Builds a bordered row of three toggle buttons in code, one per device name, and keeps their
 * checked state and override dots in step with two properties. Build creates the visuals and fills
 * _items, then Sync reads Device and the comma-separated OverriddenDevices to check one button and
 * show or hide each dot. Changing Device or OverriddenDevices only re-syncs, while changing any
 * icon rebuilds the whole content. A click goes through Choose, which writes Device, runs Command
 * when it can execute, and re-syncs.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// One-of-three device selector for the control bar. Each option is a ToggleButton
/// showing the device's icon (or its initial), with a small dot marking the devices
/// listed in <see cref="OverriddenDevices"/>. Choosing one sets <see cref="Device"/>
/// and runs <see cref="Command"/> with the device name.
/// </summary>
public class DeviceSwitcher : UserControl
{
    /// <summary>
    /// Defaults to "Desktop" and binds two-way by default, so a Choose call flows back to a bound
    /// source; the callback only re-syncs the check states and does not rebuild.
    /// </summary>
    public static readonly DependencyProperty DeviceProperty =
        DependencyProperty.Register(nameof(Device), typeof(string), typeof(DeviceSwitcher),
            new FrameworkPropertyMetadata("Desktop", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((DeviceSwitcher)d).Sync()));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(DeviceSwitcher));

    /// <summary>
    /// A comma-separated list of device names, matched without regard to case; each listed name
    /// shows its dot, e.g. "Tablet, mobile" marks the last two buttons.
    /// </summary>
    public static readonly DependencyProperty OverriddenDevicesProperty =
        DependencyProperty.Register(nameof(OverriddenDevices), typeof(string), typeof(DeviceSwitcher),
            new PropertyMetadata(string.Empty, (d, _) => ((DeviceSwitcher)d).Sync()));

    /// <summary>
    /// Each icon change rebuilds every button, since the icon is picked only while Build creates
    /// the content.
    /// </summary>
    public static readonly DependencyProperty DesktopIconProperty =
        DependencyProperty.Register(nameof(DesktopIcon), typeof(ImageSource), typeof(DeviceSwitcher), new PropertyMetadata(null, (d, _) => ((DeviceSwitcher)d).Build()));
    public static readonly DependencyProperty TabletIconProperty =
        DependencyProperty.Register(nameof(TabletIcon), typeof(ImageSource), typeof(DeviceSwitcher), new PropertyMetadata(null, (d, _) => ((DeviceSwitcher)d).Build()));
    public static readonly DependencyProperty MobileIconProperty =
        DependencyProperty.Register(nameof(MobileIcon), typeof(ImageSource), typeof(DeviceSwitcher), new PropertyMetadata(null, (d, _) => ((DeviceSwitcher)d).Build()));

    public string Device { get => (string)GetValue(DeviceProperty); set => SetValue(DeviceProperty, value); }
    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public string OverriddenDevices { get => (string)GetValue(OverriddenDevicesProperty); set => SetValue(OverriddenDevicesProperty, value); }
    public ImageSource? DesktopIcon { get => (ImageSource?)GetValue(DesktopIconProperty); set => SetValue(DesktopIconProperty, value); }
    public ImageSource? TabletIcon { get => (ImageSource?)GetValue(TabletIconProperty); set => SetValue(TabletIconProperty, value); }
    public ImageSource? MobileIcon { get => (ImageSource?)GetValue(MobileIconProperty); set => SetValue(MobileIconProperty, value); }

    private static readonly string[] s_devices = ["Desktop", "Tablet", "Mobile"];
    /// <summary>
    /// Maps each device name to its button and dot so Sync can update them without walking the
    /// visual tree; refilled on every Build.
    /// </summary>
    private readonly Dictionary<string, (ToggleButton Toggle, Ellipse Dot)> _items = new();
    private static ControlTemplate? s_template;

    public DeviceSwitcher()
    {
        Focusable = false;
        Build();
    }

    public void Choose(string device)
    {
        // SetCurrentValue changes the value without replacing a binding set by the host, so a
        // two-way binding on Device stays in place.
        SetCurrentValue(DeviceProperty, device);
        if (Command?.CanExecute(device) == true)
            Command.Execute(device);
        // Needed even when Device is unchanged: clicking the already-checked button toggles it
        // off, and with no property change the callback would not fire to check it again.
        Sync();
    }

    private void Build()
    {
        // Cleared first because icon changes call Build again, and the old buttons are discarded
        // with the replaced content.
        _items.Clear();
        var border = new Border
        {
            CornerRadius = new CornerRadius(5),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(1),
        };
        // Through ControlLook the border follows the theme resource when the application supplies
        // it, and otherwise gets a frozen fallback brush.
        ControlLook.Use(border, Border.BorderBrushProperty, "InputBorderBrush");
        ControlLook.Use(border, Border.BackgroundProperty, "InputBackgroundBrush");

        var stack = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var device in s_devices)
        {
            // Any name other than Desktop or Tablet falls to MobileIcon; only the three names in
            // s_devices reach here.
            ImageSource? icon = device switch
            {
                "Desktop" => DesktopIcon,
                "Tablet" => TabletIcon,
                _ => MobileIcon,
            };
            var grid = new Grid();
            if (icon is not null)
            {
                grid.Children.Add(new Image
                {
                    Source = icon,
                    Width = 16,
                    Height = 16,
                });
            }
            else
            {
                // Without an icon the button shows the device's first letter, e.g. "T" for Tablet.
                grid.Children.Add(new TextBlock
                {
                    Text = device[..1],
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                });
            }
            // Negative top and right margins push the dot slightly past the grid's top-right
            // corner so it sits over the icon's corner.
            var dot = new Ellipse
            {
                Width = 5,
                Height = 5,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, -2, -3, 0),
                Visibility = Visibility.Collapsed,
            };
            ControlLook.Use(dot, Shape.FillProperty, "OverrideBrush");
            grid.Children.Add(dot);

            var toggle = new ToggleButton
            {
                Content = grid,
                Width = 28,
                Height = 24,
                Padding = new Thickness(0),
                Cursor = Cursors.Hand,
                Template = ButtonTemplate(),
                ToolTip = device == "Desktop"
                    ? "Desktop: base values used everywhere unless overridden"
                    : $"{device}: values set here override Desktop on {device.ToLowerInvariant()} screens",
            };
            // Gives assistive technology the device name, since the visible content may be only an
            // image or a single letter.
            AutomationProperties.SetName(toggle, device);
            var captured = device;
            toggle.Click += (_, _) => Choose(captured);
            _items[device] = (toggle, dot);
            stack.Children.Add(toggle);
        }
        border.Child = stack;
        Content = border;
        Sync();
    }

    /// <summary>
    /// Caches a trigger-styled ToggleButton template — hover uses HoverBackgroundBrush,
    /// the checked state SelectedBackgroundBrush, and a disabled button is dimmed.
    /// </summary>
    private static ControlTemplate ButtonTemplate()
    {
        if (s_template is not null) return s_template;
        var template = new ControlTemplate(typeof(ToggleButton));
        var border = new FrameworkElementFactory(typeof(Border), "Bd");
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(content);
        template.VisualTree = border;

        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("HoverBackgroundBrush"), "Bd"));
        var selected = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
        selected.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SelectedBackgroundBrush"), "Bd"));
        var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        // No target name, so this sets Opacity on the button itself and dims its whole content.
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.4));

        template.Triggers.Add(hover);
        // Added after hover, so when both apply the later trigger wins and a checked button keeps
        // the selected background under the mouse.
        template.Triggers.Add(selected);
        template.Triggers.Add(disabled);
        s_template = template;
        return template;
    }

    private void Sync()
    {
        // A null list counts as empty; entries are trimmed and blanks dropped, so "Tablet,,Mobile
        // " yields two names.
        var overridden = (OverriddenDevices ?? string.Empty)
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        foreach (var (name, (btn, dot)) in _items)
        {
            // Only the button whose name matches Device, ignoring case, is checked; a Device
            // outside the three names leaves all of them unchecked.
            btn.IsChecked = string.Equals(name, Device, StringComparison.OrdinalIgnoreCase);
            dot.Visibility = overridden.Contains(name, StringComparer.OrdinalIgnoreCase)
                ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
