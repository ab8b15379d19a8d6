/*
 * Builds rows of toggle buttons, each showing a FlexGlyph preview, that set four string dependency
 * properties for flow direction, wrap, justify and item alignment. The Parts string is split into
 * rows and groups, and every option-table entry of a group becomes a button that is checked when
 * it equals the current value. Any change to the five properties runs Build again, which replaces
 * the whole Content, so checked states and previews are recomputed from the property values. A
 * click goes through Choose, which sets the value without discarding a binding.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NortaRo.Wpf.Controls;

/// Visual flow picker: rows of glyph buttons, one toggle group per flex property, clicks set the named
/// DependencyProperties (Mode=TwoWay). The Parts string chooses which groups are shown and how they are grouped into rows.
public class FlexLayoutPicker : UserControl
{
    public static readonly DependencyProperty DirectionProperty = Reg(nameof(Direction), "Row");
    public static readonly DependencyProperty JustifyProperty = Reg(nameof(Justify), "Start");
    /// <summary>
    /// The "Align" group name used in Parts and in the option table maps to this property.
    /// </summary>
    public static readonly DependencyProperty AlignItemsProperty = Reg(nameof(AlignItems), "Stretch");
    public static readonly DependencyProperty WrapProperty = Reg(nameof(Wrap), "NoWrap");

    /// Pipe-separated rows, each a comma-separated list of groups: "Direction,Wrap|Justify|Align".
    public static readonly DependencyProperty PartsProperty = DependencyProperty.Register(
        nameof(Parts), typeof(string), typeof(FlexLayoutPicker),
        new PropertyMetadata("Direction,Wrap|Justify|Align", (d, _) => ((FlexLayoutPicker)d).Build()));

    public string Direction { get => (string)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
    public string Justify { get => (string)GetValue(JustifyProperty); set => SetValue(JustifyProperty, value); }
    public string AlignItems { get => (string)GetValue(AlignItemsProperty); set => SetValue(AlignItemsProperty, value); }
    public string Wrap { get => (string)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }
    public string Parts { get => (string)GetValue(PartsProperty); set => SetValue(PartsProperty, value); }

    /// <summary>
    /// Set while Build runs, so a property callback raised during a build returns at once instead
    /// of starting a nested rebuild.
    /// </summary>
    private bool _building;

    // (part, value, tooltip)
    private static readonly (string part, string value, string tip)[] s_options = new[]
    {
        ("Direction", "Row", "Row: items side by side"),
        ("Direction", "Column", "Column: items stacked"),
        ("Wrap", "NoWrap", "One line: items never wrap"),
        ("Wrap", "Wrap", "Wrap: items move to the next line when they do not fit"),
        ("Wrap", "Balanced", "Balanced: equal columns, as many per row as fit"),
        ("Justify", "Start", "Pack at the start"),
        ("Justify", "Center", "Pack in the center"),
        ("Justify", "End", "Pack at the end"),
        ("Justify", "SpaceBetween", "Space between: first and last at the edges"),
        ("Justify", "SpaceAround", "Space around each item"),
        ("Justify", "SpaceEvenly", "Equal space everywhere"),
        ("Align", "Start", "Align items to the start of the cross axis"),
        ("Align", "Center", "Center items on the cross axis"),
        ("Align", "End", "Align items to the end of the cross axis"),
        ("Align", "Stretch", "Stretch items to fill the cross axis"),
    };

    /// <summary>
    /// Each property binds two-way by default, so a plain binding writes clicks back to its source,
    /// and any change to the value rebuilds the buttons.
    /// </summary>
    private static DependencyProperty Reg(string name, string def) =>
        DependencyProperty.Register(name, typeof(string), typeof(FlexLayoutPicker),
            new FrameworkPropertyMetadata(def, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((FlexLayoutPicker)d).Build()));

    public FlexLayoutPicker()
    {
        Focusable = false;
        // Built here once with the default Parts, because a default value does not raise the Parts
        // change callback.
        Build();
    }

    /// <summary>
    /// Any unknown part name falls through to Wrap, here and in Choose alike.
    /// </summary>
    private string Current(string part) => part switch
    {
        "Direction" => Direction, "Justify" => Justify, "Align" => AlignItems, _ => Wrap
    };

    public void Choose(string part, string value)
    {
        DependencyProperty dp = part switch
        {
            "Direction" => DirectionProperty, "Justify" => JustifyProperty, "Align" => AlignItemsProperty, _ => WrapProperty
        };
        // SetCurrentValue changes the value without replacing a binding or style setter, so a
        // TwoWay binding still carries the choice back to its source.
        SetCurrentValue(dp, value);
    }

    private void Build()
    {
        if (_building) return;
        _building = true;
        var stack = new StackPanel();
        // Null or empty Parts yields an empty panel, and empty segments from doubled separators
        // are dropped.
        var groups = (Parts ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries);
        foreach (var g in groups)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 2) };
            bool first = true;
            var parts = g.Split(',', StringSplitOptions.RemoveEmptyEntries);
            for (int pi = 0; pi < parts.Length; pi++)
            {
                string part = parts[pi];
                if (!first)  // divider between the comma-joined parts of one group
                    row.Children.Add(new Border { Width = 1, Margin = new Thickness(4, 3, 4, 3),
                        Background = ControlLook.Get("InputBorderBrush") as System.Windows.Media.Brush });
                first = false;
                // Buttons follow the table order; a part name missing from the table adds no
                // buttons, only its divider when it is not first in its row.
                foreach (var opt in System.Linq.Enumerable.Where(s_options, x => x.part == part))
                {
                    bool on = Current(part) == opt.value;
                    // The preview shows the option's own value and fixes the rest: Direction and
                    // Wrap previews justify at the start, Justify previews center the items, Align
                    // previews keep the current Justify, previews other than Direction use the
                    // current Direction, and all but Wrap stay on one line.
                    var glyph = new FlexGlyph
                    {
                        Direction = part == "Direction" ? opt.value : Direction,
                        Justify = part == "Justify" ? opt.value : part == "Direction" || part == "Wrap" ? "Start" : Justify,
                        Align = part == "Align" ? opt.value : part == "Justify" ? "Center" : "Start",
                        Wrap = part == "Wrap" ? opt.value : "NoWrap",
                        Highlight = on,
                    };
                    var btn = new ToggleButton
                    {
                        Content = glyph,
                        IsChecked = on,
                        Width = 30,
                        Height = 22,
                        Margin = new Thickness(0, 0, 1, 0),
                        Padding = new Thickness(0),
                        ToolTip = Caption(part) + ": " + opt.tip,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Template = ButtonTemplate()
                    };
                    AutomationProperties.SetName(btn, Caption(part) + " " + opt.value);
                    var captured = opt;
                    btn.Click += (_, _) =>
                    {
                        Choose(captured.part, captured.value);
                        // Clicking the already selected button toggles it off while the value
                        // stays the same, so no rebuild happens and this line restores the check
                        // from the property; when the value did change, the callback has already
                        // replaced this button.
                        btn.IsChecked = Current(captured.part) == captured.value;
                    };
                    row.Children.Add(btn);
                }
            }
            stack.Children.Add(row);
        }
        Content = stack;
        _building = false;
    }

    /// <summary>
    /// Used for tooltips and automation names, so the "Align" group reads as "Align items".
    /// </summary>
    private static string Caption(string part) => part == "Align" ? "Align items" : part;

    /// <summary>
    /// Created on first use and then shared by the buttons of every picker.
    /// </summary>
    private static ControlTemplate? s_template;

    // Shared chrome-less toggle-button template: resource brushes, so it follows the theme;
    // Selected = tinted fill plus selected outline
    private static ControlTemplate ButtonTemplate()
    {
        if (s_template is not null) return s_template;
        var t = new ControlTemplate(typeof(ToggleButton));  // ToggleButton, so IsChecked/IsMouseOver/IsKeyboardFocused exist
        var border = new FrameworkElementFactory(typeof(Border), "Bd");
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
        border.SetValue(Border.BorderThicknessProperty, new Thickness(1));  // constant size: the glyph never shifts
        border.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
        border.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Transparent);
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
        border.AppendChild(content);
        t.VisualTree = border;
        var hover = new Trigger { Property = ButtonBase.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("HoverBackgroundBrush"), "Bd"));
        var on = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
        on.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SelectedBackgroundBrush"), "Bd"));
        on.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SelectedBorderBrush"), "Bd"));
        var focus = new Trigger { Property = UIElement.IsKeyboardFocusedProperty, Value = true };
        focus.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("AccentBrush"), "Bd"));
        var off = new Trigger { Property = ButtonBase.IsEnabledProperty, Value = false };
        // This setter has no target name, so it dims the whole button rather than the inner
        // border.
        off.Setters.Add(new Setter(UIElement.OpacityProperty, 0.45));
        // When triggers set the same property the later one wins: keyboard focus shows the accent
        // border over the selected border, and the checked background replaces the hover
        // background.
        t.Triggers.Add(hover);
        t.Triggers.Add(on);
        t.Triggers.Add(focus);
        t.Triggers.Add(off);
        s_template = t;
        return t;
    }
}
