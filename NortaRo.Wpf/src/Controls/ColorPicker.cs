/*
 * Shows the current colour as a swatch button and builds the drop-down surface only when it is
 * first needed. A change to SelectedColor, Theme or IsMixed runs Sync, which repaints the swatch
 * and label. The button's IsChecked is two-way bound to the popup's IsOpen, so toggling the button
 * opens the popup. On each open the surface receives Theme, AllowNone, AllowAlpha and
 * SelectedColor. A commit from the surface writes SelectedColor back and may close the popup, and
 * EnsurePopup is the only place that creates the surface and wires its events.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Compact color control: a swatch button that toggles a drop-down
/// ColorPickerSurface. SelectedColor is a hex string or a theme reference
/// (null = none). IsMixed shows an indeterminate swatch (multi-selection).
///
/// The drop-down chrome (ToggleButton template, Popup, shadowed border) and the
/// surface are built on first open, so a panel that merely holds a colour value
/// does not instantiate a WPF popup until the user actually asks for the picker.
/// </summary>
public class ColorPicker : ContentControl
{
    /// <summary>
    /// Two-way by default, so a binding on SelectedColor gets values committed from the drop-down
    /// without asking for Mode=TwoWay; any change repaints through Sync.
    /// </summary>
    public static readonly DependencyProperty SelectedColorProperty =
        DependencyProperty.Register(nameof(SelectedColor), typeof(string), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((ColorPicker)d).Sync()));

    /// <summary>
    /// Passed to the surface on each open and to the brush conversion in Sync, so a theme change
    /// repaints the swatch at once.
    /// </summary>
    public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.Register(nameof(Theme), typeof(Theme), typeof(ColorPicker),
            new PropertyMetadata(null, (d, _) => ((ColorPicker)d).Sync()));

    /// <summary>
    /// Read only when the popup opens, so a change made while it is open takes effect on the next
    /// open.
    /// </summary>
    public static readonly DependencyProperty AllowNoneProperty =
        DependencyProperty.Register(nameof(AllowNone), typeof(bool), typeof(ColorPicker), new PropertyMetadata(true));

    /// <summary>
    /// Also read only on open; it does not affect the closed swatch.
    /// </summary>
    public static readonly DependencyProperty AllowAlphaProperty =
        DependencyProperty.Register(nameof(AllowAlpha), typeof(bool), typeof(ColorPicker), new PropertyMetadata(false));

    /// <summary>
    /// Shown only while SelectedColor is null; a non-null value wins over IsMixed in Sync.
    /// </summary>
    public static readonly DependencyProperty IsMixedProperty =
        DependencyProperty.Register(nameof(IsMixed), typeof(bool), typeof(ColorPicker),
            new PropertyMetadata(false, (d, _) => ((ColorPicker)d).Sync()));

    /// <summary>
    /// Shared across every ColorPicker instance — the button chrome is built
    /// once for the application rather than once per control.
    /// </summary>
    private static readonly ControlTemplate s_buttonTemplate = ButtonTemplate();

    private readonly ToggleButton _button;
    private readonly Popup _popup;
    private readonly Border _swatch = new()
    {
        Width = 18, Height = 14, CornerRadius = new CornerRadius(2), BorderThickness = new Thickness(1),
        BorderBrush = System.Windows.Media.Brushes.Gray
    };
    private readonly TextBlock _label = new()
    {
        VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis
    };
    /// <summary>
    /// Null until EnsurePopup runs; IsPopupBuilt reports whether it has.
    /// </summary>
    private ColorPickerSurface? _surface;

    public ColorPicker()
    {
        // LastChildFill gives the label, added last, the width left once the chevron docks right
        // and the swatch docks left, so the order of the Add calls below matters.
        var panel = new DockPanel { LastChildFill = true };
        var chevron = new Path
        {
            Data = System.Windows.Media.Geometry.Parse("M0,0 L4,4 L8,0"), StrokeThickness = 1.3, Margin = new Thickness(6, 0, 2, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Resource references rather than fixed brushes let the chevron and label follow a
        // replaced brush resource.
        chevron.SetResourceReference(Shape.StrokeProperty, "TextSecondaryBrush");
        DockPanel.SetDock(chevron, Dock.Right);
        DockPanel.SetDock(_swatch, Dock.Left);
        panel.Children.Add(chevron);
        panel.Children.Add(_swatch);
        panel.Children.Add(_label);
        _label.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");

        _button = new ToggleButton
        {
            Content = panel, HorizontalContentAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(5, 2, 5, 2), MinHeight = 24,
            Focusable = true
        };
        _button.Template = s_buttonTemplate;
        // The focusable element is the inner button, so the accessible name and tooltip set on the
        // ColorPicker are forwarded to it by binding.
        _button.SetBinding(AutomationProperties.NameProperty, new System.Windows.Data.Binding
        {
            Path = new PropertyPath(AutomationProperties.NameProperty), Source = this
        });
        _button.SetBinding(ToolTipProperty, new System.Windows.Data.Binding("ToolTip") { Source = this });

        // StaysOpen=false closes the popup on a click outside it; AllowsTransparency lets the
        // border's margin and shadow render see-through.
        _popup = new Popup
        {
            PlacementTarget = _button, Placement = PlacementMode.Bottom, StaysOpen = false, AllowsTransparency = true,
            PopupAnimation = PopupAnimation.Fade
        };
        // Preview handlers run before the ToggleButton handles the press or key and flips
        // IsChecked, so the popup child exists by the time IsOpen becomes true.
        _button.PreviewMouseLeftButtonDown += (_, _) => EnsurePopup();
        _button.PreviewKeyDown += (_, _) => EnsurePopup();
        // Two-way: checking the button opens the popup, and the popup closing on its own unchecks
        // the button.
        _button.SetBinding(ToggleButton.IsCheckedProperty,
            new System.Windows.Data.Binding("IsOpen") { Source = _popup, Mode = System.Windows.Data.BindingMode.TwoWay });
        _popup.Opened += (_, _) =>
        {
            // Repeated here to cover opening by another route, such as setting IsChecked in code;
            // the settings and the value are reloaded on every open, so edits made while closed
            // are picked up.
            EnsurePopup();
            _surface!.Theme = Theme;
            _surface.NoneText = AllowNone ? "No color" : null;
            _surface.AllowAlpha = AllowAlpha;
            _surface.Load(SelectedColor);
            // While open, the button ignores hit tests, so a click on it only causes the
            // outside-click close instead of also toggling the popup open again; Closed restores
            // it.
            _button.IsHitTestVisible = false;
        };
        _popup.Closed += (_, _) => _button.IsHitTestVisible = true;

        var host = new Grid();
        host.Children.Add(_button);
        host.Children.Add(_popup);
        Content = host;
        // Paints the initial None or Mixed state before any property has been set.
        Sync();
    }

    /// <summary>Hex color, theme reference, or null for none.</summary>
    public string? SelectedColor
    {
        get { return (string?)GetValue(SelectedColorProperty); }
        set { SetValue(SelectedColorProperty, value); }
    }

    public Theme? Theme
    {
        get { return (Theme?)GetValue(ThemeProperty); }
        set { SetValue(ThemeProperty, value); }
    }

    public bool AllowNone
    {
        get { return (bool)GetValue(AllowNoneProperty); }
        set { SetValue(AllowNoneProperty, value); }
    }

    public bool AllowAlpha
    {
        get { return (bool)GetValue(AllowAlphaProperty); }
        set { SetValue(AllowAlphaProperty, value); }
    }

    public bool IsMixed
    {
        get { return (bool)GetValue(IsMixedProperty); }
        set { SetValue(IsMixedProperty, value); }
    }

    /// <summary>The drop-down surface, built on first access.</summary>
    public ColorPickerSurface Surface => EnsurePopup();

    /// <summary>True once the drop-down has been built — useful to a test that
    /// a resting picker stays a swatch and does not pay for a popup.</summary>
    public bool IsPopupBuilt => _surface is not null;

    /// <summary>
    /// Builds the surface and popup chrome once; later calls return the same instance, so
    /// BuildPopup and its event wiring run only once per control.
    /// </summary>
    private ColorPickerSurface EnsurePopup()
    {
        if (_surface is null)
        {
            _surface = new ColorPickerSurface();
            _popup.Child = BuildPopup(_surface);
        }
        return _surface;
    }

    /// <summary>
    /// Flat button chrome (sized to its content) drawn with the input brushes
    /// instead of the default beveled push button.
    /// </summary>
    private static ControlTemplate ButtonTemplate()
    {
        // Border named Bd whose padding is bound to the button's Padding; the template has no
        // triggers, so hover, pressed and checked states look the same.
        var root = new FrameworkElementFactory(typeof(Border), "Bd");
        root.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
        root.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        root.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        root.SetResourceReference(Border.BackgroundProperty, "InputBackgroundBrush");
        root.SetResourceReference(Border.BorderBrushProperty, "InputBorderBrush");
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        root.AppendChild(content);
        var template = new ControlTemplate(typeof(ToggleButton)) { VisualTree = root };
        // Sealing makes the template read-only, which lets the one static instance be shared by
        // every picker.
        template.Seal();
        return template;
    }

    private UIElement BuildPopup(ColorPickerSurface surface)
    {
        surface.Committed += (value, close) =>
        {
            // An empty committed string means none and is stored as null; SetCurrentValue keeps
            // any binding on SelectedColor in place and still pushes the value back through it.
            SetCurrentValue(SelectedColorProperty, value.Length == 0 ? null : value);
            if (close) _popup.IsOpen = false;
            // Called directly because the property callback does not fire when the committed value
            // equals the current one.
            Sync();
        };
        surface.Dismissed += () => _popup.IsOpen = false;
        // While the surface reports picking, clicks outside no longer close the popup.
        surface.PickingChanged += picking => _popup.StaysOpen = picking;
        // The right and bottom margin leaves room inside the transparent popup for the shadow,
        // which falls down and to the right.
        var border = new Border
        {
            Child = surface, CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 2, 6, 6),
            Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 8, ShadowDepth = 2, Opacity = 0.25 }
        };
        border.SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");
        border.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");
        return border;
    }

    private void Sync()
    {
        // Three cases in order: Mixed only when the value is null, None when null, otherwise a
        // brush made from the value.
        var value = SelectedColor;
        if (IsMixed && value == null)
        {
            _swatch.Background = System.Windows.Media.Brushes.Transparent;
            _label.Text = "Mixed";
            return;
        }
        if (value == null)
        {
            // The initializer's stops replace the two colours given to the constructor; with angle
            // 0 the result is white with a thin vertical red band from 45% to 55% of the width.
            _swatch.Background = new System.Windows.Media.LinearGradientBrush(
                System.Windows.Media.Colors.White, System.Windows.Media.Colors.White, 0)
            { GradientStops = new System.Windows.Media.GradientStopCollection
            {
                new System.Windows.Media.GradientStop(System.Windows.Media.Colors.White, 0.45),
                new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Red, 0.5),
                new System.Windows.Media.GradientStop(System.Windows.Media.Colors.White, 0.55)
            } };
            _label.Text = "None";
            return;
        }
        // A value the conversion cannot turn into a brush gives a transparent swatch, while the
        // label still shows the raw text.
        _swatch.Background = WpfColors.ToBrush(value, Theme) ?? System.Windows.Media.Brushes.Transparent;
        // A theme reference is labelled as "Theme " followed by the reference without its first
        // character; any other value is shown as stored.
        _label.Text = ColorValue.IsThemeRef(value) ? "Theme " + value[1..] : value;
    }
}
