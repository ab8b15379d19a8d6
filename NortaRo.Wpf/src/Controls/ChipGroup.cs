using System.Linq;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// A segmented chip group: a row of toggle chips, one of which carries the value.
/// Each chip writes the same two-way <see cref="ValueProperty"/>; the binding source
/// does the storing, so one control serves every caller.
///
/// <para>A chip's value may be of any type; <see cref="ControlLook.SameValue"/> decides
/// which chip matches the current value.</para>
///
/// <para>The chips are built in code with their own template; <see cref="Wrap"/> and
/// <see cref="ChipMinWidth"/> tune the layout.</para>
/// </summary>
[System.Windows.Markup.ContentPropertyAttribute("Chips")]
public class ChipGroup : System.Windows.Controls.UserControl
{
    /// <summary>
    /// The value the group is showing: one of its chips is kept checked by matching on
    /// this, and a typed value that matches no chip leaves every chip unchecked under the
    /// "Custom" slot. <c>FrameworkPropertyMetadataOptions.BindsTwoWayByDefault</c>, so
    /// XAML can say <c>{Binding X}</c> rather than <c>{Binding X, Mode=TwoWay}</c>.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ValueProperty =
        System.Windows.DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(ChipGroup),
            new System.Windows.FrameworkPropertyMetadata(
                null,
                System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((ChipGroup)d).SyncChecks()));

    /// <summary>What choosing a chip runs, with the parameter built from <see cref="ParameterPrefix"/>.</summary>
    public static readonly System.Windows.DependencyProperty CommandProperty =
        System.Windows.DependencyProperty.Register(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(ChipGroup));

    /// <summary>Prefixed to the committed value so one shared command can tell its chip groups apart.</summary>
    public static readonly System.Windows.DependencyProperty ParameterPrefixProperty =
        System.Windows.DependencyProperty.Register(nameof(ParameterPrefix), typeof(string), typeof(ChipGroup));

    /// <summary>
    /// Adds a "Custom" read-only slot that lights up when <see cref="Value"/> matches no
    /// chip, so a value typed elsewhere still has somewhere to sit.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ShowCustomProperty =
        System.Windows.DependencyProperty.Register(
            nameof(ShowCustom), typeof(bool), typeof(ChipGroup), new System.Windows.PropertyMetadata(false, (d, _) => ((ChipGroup)d).SyncChecks()));

    /// <summary>
    /// The mixed state, for an aggregate over a multi-selection whose chips disagree.
    /// Unchecks every chip and shows "Mixed" in the custom slot; choosing any chip still
    /// applies, which is how a disagreement is resolved.
    /// </summary>
    public static readonly System.Windows.DependencyProperty IsMixedProperty =
        System.Windows.DependencyProperty.Register(
            nameof(IsMixed), typeof(bool), typeof(ChipGroup), new System.Windows.PropertyMetadata(false, (d, _) => ((ChipGroup)d).SyncChecks()));

    /// <summary>
    /// Lay the chips out on a <c>WrapPanel</c> instead of a horizontal <c>StackPanel</c>.
    /// Off by default.
    /// </summary>
    public static readonly System.Windows.DependencyProperty WrapProperty =
        System.Windows.DependencyProperty.Register(
            nameof(Wrap), typeof(bool), typeof(ChipGroup),
            new System.Windows.PropertyMetadata(false, (d, _) => ((ChipGroup)d).Build()));

    /// <summary>Minimum width of each chip.</summary>
    public static readonly System.Windows.DependencyProperty ChipMinWidthProperty =
        System.Windows.DependencyProperty.Register(
            nameof(ChipMinWidth), typeof(double), typeof(ChipGroup),
            new System.Windows.PropertyMetadata(26d, (d, _) => ((ChipGroup)d).Build()));

    /// <summary>
    /// Presets supplied by binding. When set, they take the place of <see cref="Chips"/>
    /// in <see cref="AllChips"/>, which <see cref="IsCustom"/>, <see cref="SelectedChip"/>
    /// and the chip layout read. Setting it rebuilds the chips.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ItemsSourceProperty =
        System.Windows.DependencyProperty.Register(
            nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(ChipGroup),
            new System.Windows.PropertyMetadata(null, (d, _) => ((ChipGroup)d).Build()));

    /// <summary>
    /// Each entry pairs a chip with the button built for it, in row order; SyncChecks matches by
    /// chip reference, so entries must come from the same enumeration that Build walked.
    /// </summary>
    private readonly System.Collections.Generic.List<(Chip Chip, System.Windows.Controls.Primitives.ToggleButton Button)> _buttons = new();
    /// <summary>
    /// Null until the first Build, which is why SyncChecks stops early before then.
    /// </summary>
    private System.Windows.Controls.Primitives.ToggleButton _custom;

    // ============================================================ control-local look

    // The chip template is built once in code and shared by every chip.
    private static System.Windows.Controls.ControlTemplate s_template;

    /// <summary>
    /// The chip as a rounded pill in the input colour family. Hover strengthens the
    /// border, checked takes the selected colours, keyboard focus shows the accent border.
    /// </summary>
    private static System.Windows.Controls.ControlTemplate ChipTemplate()
    {
        // Every chip shares one template instance, so it is built on the first call only and must
        // not be altered per chip.
        if (s_template is not null) return s_template;
        var t = new System.Windows.Controls.ControlTemplate(typeof(System.Windows.Controls.Primitives.ToggleButton));
        var bd = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.Border), "Bd");
        bd.SetValue(System.Windows.Controls.Border.CornerRadiusProperty, new System.Windows.CornerRadius(11));
        bd.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new System.Windows.Thickness(1));
        bd.SetValue(System.Windows.Controls.Border.PaddingProperty, new System.Windows.TemplateBindingExtension(System.Windows.Controls.Control.PaddingProperty));
        bd.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "InputBackgroundBrush");
        bd.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "InputBorderBrush");
        var presenter = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter));
        presenter.SetValue(System.Windows.FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
        presenter.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
        bd.AppendChild(presenter);
        t.VisualTree = bd;

        // Triggers later in the collection win on a shared property, so focus overrides the
        // checked and hover border brushes, and checked overrides hover.
        var over = new System.Windows.Trigger { Property = System.Windows.UIElement.IsMouseOverProperty, Value = true };
        over.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Border.BackgroundProperty, new System.Windows.DynamicResourceExtension("HoverBackgroundBrush"), "Bd"));
        over.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Border.BorderBrushProperty, new System.Windows.DynamicResourceExtension("InputHoverBorderBrush"), "Bd"));
        var on = new System.Windows.Trigger { Property = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, Value = true };
        on.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Border.BackgroundProperty, new System.Windows.DynamicResourceExtension("SelectedBackgroundBrush"), "Bd"));
        on.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Border.BorderBrushProperty, new System.Windows.DynamicResourceExtension("SelectedBorderBrush"), "Bd"));
        var focus = new System.Windows.Trigger { Property = System.Windows.UIElement.IsKeyboardFocusedProperty, Value = true };
        focus.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Border.BorderBrushProperty, new System.Windows.DynamicResourceExtension("AccentBrush"), "Bd"));
        var off = new System.Windows.Trigger { Property = System.Windows.UIElement.IsEnabledProperty, Value = false };
        // This setter names no target, so it fades the whole toggle button rather than only the
        // border.
        off.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Border.OpacityProperty, 0.45d));

        t.Triggers.Add(over);
        t.Triggers.Add(on);
        t.Triggers.Add(focus);
        t.Triggers.Add(off);
        s_template = t;
        return t;
    }

    /// <summary>A group with its own observable source, for callers that do not pass one.</summary>
    public ChipGroup()
    {
        // The owned collection exists even when ItemsSource is bound; AllChips then ignores it,
        // but mutating it still triggers a rebuild.
        Chips = new System.Collections.ObjectModel.ObservableCollection<Chip>();
        // Rebuild when a caller mutates the owned collection in place.
        Chips.CollectionChanged += (_, _) => Build();
        // The group itself takes no focus, so Tab moves straight to the chips, each of which is
        // focusable.
        Focusable = false;
    }

    /// <summary>Presets for an authored control, where the set is fixed and design-time declarable.</summary>
    public System.Collections.ObjectModel.ObservableCollection<Chip> Chips { get; }

    /// <summary>
    /// The value the group is showing. Two-way: the binding source stores it.
    /// </summary>
    public object Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>A command that runs when a chip is chosen; the optional <see cref="ParameterPrefix"/> encodes which group it came from.</summary>
    public System.Windows.Input.ICommand Command
    {
        get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    /// <summary>Prefixed to the committed value, so a property name can ride with it.</summary>
    public string ParameterPrefix
    {
        get => (string)GetValue(ParameterPrefixProperty);
        set => SetValue(ParameterPrefixProperty, value);
    }

    /// <summary>See <see cref="ShowCustomProperty"/>.</summary>
    public bool ShowCustom
    {
        get => (bool)GetValue(ShowCustomProperty);
        set => SetValue(ShowCustomProperty, value);
    }

    /// <summary>See <see cref="IsMixedProperty"/>.</summary>
    public bool IsMixed
    {
        get => (bool)GetValue(IsMixedProperty);
        set => SetValue(IsMixedProperty, value);
    }

    /// <summary>See <see cref="WrapProperty"/>; off by default.</summary>
    public bool Wrap
    {
        get => (bool)GetValue(WrapProperty);
        set => SetValue(WrapProperty, value);
    }

    /// <summary>See <see cref="ChipMinWidthProperty"/>.</summary>
    public double ChipMinWidth
    {
        get => (double)GetValue(ChipMinWidthProperty);
        set => SetValue(ChipMinWidthProperty, value);
    }

    /// <summary>See <see cref="ItemsSourceProperty"/>.</summary>
    public System.Collections.IEnumerable ItemsSource
    {
        get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// The presets actually in effect: <see cref="ChipGroup.ItemsSource"/> when bound,
    /// otherwise the owned <see cref="Chips"/> collection.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Chip> AllChips
        => ItemsSource?.OfType<Chip>() ?? (System.Collections.Generic.IEnumerable<Chip>)Chips;

    /// <summary>
    /// Also called from property-changed callbacks before OnInitialized, so during XAML parsing it
    /// may run several times; each run replaces the whole panel.
    /// </summary>
    private void Build()
    {
        // The chips are rebuilt from the source every time, so no button is left
        // showing a chip that has since changed.
        _buttons.Clear();
        System.Windows.Controls.Panel panel = Wrap
            ? new System.Windows.Controls.WrapPanel()
            : new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        // An ItemsSource holding non-Chip items yields no buttons for them, because AllChips
        // filters with OfType.
        foreach (var chip in AllChips)
        {
            var button = MakeButton(chip);
            // The click handler closes over this local, so each button applies its own chip.
            var captured = chip;
            button.Click += (_, _) => Apply(captured);
            _buttons.Add((chip, button));
            panel.Children.Add(button);
        }

        // The Custom slot reuses the chip look so it reads as another slot in the row,
        // but it cannot be clicked. SyncChecks decides whether it shows and whether it
        // reads "Mixed" or "Custom".
        _custom = MakeButton(new Chip { Label = "Custom", ToolTip = "A typed value that matches no preset" });
        // Hidden from the mouse so it can never be checked by a click; SyncChecks leaves its
        // IsChecked alone, so it keeps the unchecked look.
        _custom.IsHitTestVisible = false;
        _custom.Opacity = 0.75;

        // The slot is always added last, after every preset chip, and is only ever collapsed,
        // never removed.
        panel.Children.Add(_custom);
        Content = panel;
        SyncChecks();
    }

    private System.Windows.Controls.Primitives.ToggleButton MakeButton(Chip chip)
    {
        var panel = new System.Windows.Controls.StackPanel
        {
            Orientation = chip.Preview is null ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        };
        // When Preview is set but is not a UIElement, the panel is still vertical but holds no
        // sample.
        if (chip.Preview is System.Windows.UIElement preview)
        {
            // A small live sample above the label.
            panel.Children.Add(new System.Windows.Controls.ContentPresenter
            {
                Content = preview,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new System.Windows.Thickness(0, 2, 0, 1),
            });
        }
        if (chip.Icon is not null)
        {
            panel.Children.Add(new System.Windows.Controls.Image
            {
                Source = chip.Icon,
                Width = 14, Height = 14,
                Margin = new System.Windows.Thickness(0, 0, chip.Label.Length > 0 ? 3 : 0, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            });
        }
        // An empty label adds no TextBlock, which keeps an icon-only chip square at the minimum
        // width.
        if (chip.Label.Length > 0)
            panel.Children.Add(new System.Windows.Controls.TextBlock { Text = chip.Label, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center });

        var button = new System.Windows.Controls.Primitives.ToggleButton
        {
            Content = panel,
            MinWidth = ChipMinWidth,
            MinHeight = 22,
            Margin = new System.Windows.Thickness(0, 0, 2, 2),
            Padding = new System.Windows.Thickness(5, 1, 5, 1),
        };
        button.ToolTip = chip.ToolTip ?? chip.Label;
        button.Focusable = true;
        button.Cursor = System.Windows.Input.Cursors.Hand;
        button.Template = ChipTemplate();
        // The screen-reader name follows the same rule as the tooltip: ToolTip when set, else
        // Label.
        System.Windows.Automation.AutomationProperties.SetName(button, chip.ToolTip ?? chip.Label);
        Controls.ControlLook.Use(button, System.Windows.Controls.Control.ForegroundProperty, "TextPrimaryBrush");
        return button;
    }

    /// <summary>Chooses a chip: the value is the chip's, the command is told about it.</summary>
    public void Apply(Chip chip)
    {
        // SetCurrentValue, not SetValue, keeps a two-way binding on Value in place while still
        // pushing the value to its source.
        SetCurrentValue(ValueProperty, chip.Value);
        var command = Command;
        if (command is not null)
        {
            // With a prefix, the parameter becomes a string; for example prefix "Align:" and value
            // 2 give "Align:2". Without a prefix, the raw value is passed, whatever its type.
            var parameter = ParameterPrefix is { } prefix
                ? prefix + System.Convert.ToString(chip.Value, System.Globalization.CultureInfo.InvariantCulture)
                : chip.Value;
            // The value is already set when CanExecute refuses, so the chip still shows as chosen.
            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }
        // Value-changed already ran SyncChecks when the value differed; this call also covers a
        // click on an already-chosen chip, which WPF would otherwise toggle off.
        SyncChecks();
    }

    private void SyncChecks()
    {
        var selected = SelectedChip;
        // Only one chip can be checked: the first one whose value matches, even if several chips
        // carry equal values.
        foreach (var (chip, tb) in _buttons)
            tb.IsChecked = ReferenceEquals(chip, selected);

        if (_custom is null) return;
        _custom.Visibility = ShowCustom && (IsCustom || IsMixed)
            ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        // The label is found as the last child of the button panel, which MakeButton guarantees
        // for a chip with a non-empty label.
        if (_custom.Content is System.Windows.Controls.StackPanel sp && sp.Children is { Count: > 0 } children
            && children[^1] is System.Windows.Controls.TextBlock tb2)
            tb2.Text = IsMixed ? "Mixed" : "Custom";
    }

    /// <summary>The chip whose value is the group's current one, or none when the value is custom.</summary>
    public Chip SelectedChip
        => !IsMixed ? AllChips.FirstOrDefault(c => Controls.ControlLook.SameValue(c.Value, Value)) : null;

    /// <summary>True while <see cref="Value"/> is set but matches no chip: a value typed elsewhere.</summary>
    public bool IsCustom
        => !IsMixed && Value is not null && SelectedChip is null;

    /// <summary>
    /// The first real build waits until initialization, when XAML has filled Chips and set the
    /// layout properties.
    /// </summary>
    protected override void OnInitialized(System.EventArgs e)
    {
        base.OnInitialized(e);
        Build();
    }
}
