/*
 * Builds a numeric entry control entirely in code: a grip showing a label or an icon, a text box,
 * a unit button that becomes a menu when several units are offered, and an override dot or reset
 * glyph. Dependency-property callbacks funnel into SyncPrefix, SyncUnit, SyncText and SyncLook,
 * which rebuild the visuals from current property values. Typed text is parsed in CommitText,
 * arrow keys and the wheel go through StepBy, and a drag on the grip runs GripDown, GripMove,
 * BeginScrub and ScrubBy, then FinishScrub and EndScrub. The _syncing flag marks text writes made
 * by the control itself, and the scrub fields live for one mouse capture. A keyword unit replaces
 * the number with the keyword's title-cased name and disables stepping and scrubbing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The numeric field: a sliding number with a draggable label, an optional leading
/// icon, and a unit that is either a fixed suffix or a select. Values are in the
/// unit's own scale. Drag changes route through BeginGestureCommand and
/// EndGestureCommand.
/// </summary>
public class ScrubField : UserControl
{
    /// <summary>
    /// Two-way by default, so typed, stepped and scrubbed results reach the binding through
    /// SetCurrentValue; each change calls SyncText, which leaves a focused box alone so typing is
    /// not overwritten, and the field's own edits then call ForceText to show the new number.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double?), typeof(ScrubField),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((ScrubField)d).SyncText()));

    /// <summary>
    /// Label and Icon both feed SyncPrefix; when both are empty the grip collapses, which also
    /// removes the drag handle.
    /// </summary>
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), typeof(string), typeof(ScrubField),
        new PropertyMetadata(null, (d, _) => ((ScrubField)d).SyncPrefix()));

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(ImageSource), typeof(ScrubField),
        new PropertyMetadata(null, (d, _) => ((ScrubField)d).SyncPrefix()));

    /// <summary>
    /// The amount one arrow press, one wheel notch or two pixels of drag adds, before the Shift
    /// (x10) or Ctrl (/10) scale.
    /// </summary>
    public static readonly DependencyProperty StepProperty = DependencyProperty.Register(
        nameof(Step), typeof(double), typeof(ScrubField), new PropertyMetadata(1d));

    /// <summary>
    /// NaN means no lower bound; Clamp skips a NaN limit.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum), typeof(double), typeof(ScrubField), new PropertyMetadata(double.NaN));

    /// <summary>
    /// NaN means no upper bound, as with Minimum.
    /// </summary>
    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum), typeof(double), typeof(ScrubField), new PropertyMetadata(double.NaN));

    /// <summary>
    /// Rounds the shown text; stored values keep two more places, and a negative count acts as
    /// zero.
    /// </summary>
    public static readonly DependencyProperty DecimalsProperty = DependencyProperty.Register(
        nameof(Decimals), typeof(int), typeof(ScrubField), new PropertyMetadata(2, (d, _) => ((ScrubField)d).SyncText()));

    /// <summary>
    /// Shows "Mixed" only while Value is also null; with a value present the number is shown.
    /// </summary>
    public static readonly DependencyProperty IsMixedProperty = DependencyProperty.Register(
        nameof(IsMixed), typeof(bool), typeof(ScrubField),
        new PropertyMetadata(false, (d, _) => ((ScrubField)d).SyncText()));

    /// <summary>
    /// Two-way, so picking from the menu or typing "50%" writes back; when it holds a keyword the
    /// box shows that keyword instead of a number.
    /// </summary>
    public static readonly DependencyProperty UnitProperty = DependencyProperty.Register(
        nameof(Unit), typeof(string), typeof(ScrubField),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((ScrubField)d).SyncUnit()));

    /// <summary>
    /// Items are turned into strings by UnitList; more than one usable entry turns the suffix into
    /// a menu.
    /// </summary>
    public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register(
        nameof(Units), typeof(IEnumerable), typeof(ScrubField),
        new PropertyMetadata(null, (d, _) => ((ScrubField)d).SyncUnit()));

    /// <summary>
    /// Dims the typed text while the box is unfocused.
    /// </summary>
    public static readonly DependencyProperty IsInheritedProperty = DependencyProperty.Register(
        nameof(IsInherited), typeof(bool), typeof(ScrubField),
        new PropertyMetadata(false, (d, _) => ((ScrubField)d).SyncLook()));

    /// <summary>
    /// Drives the dot, or the reset glyph on hover when a ResetCommand is set.
    /// </summary>
    public static readonly DependencyProperty IsOverriddenProperty = DependencyProperty.Register(
        nameof(IsOverridden), typeof(bool), typeof(ScrubField),
        new PropertyMetadata(false, (d, _) => ((ScrubField)d).SyncLook()));

    public static readonly DependencyProperty ResetCommandProperty = DependencyProperty.Register(
        nameof(ResetCommand), typeof(ICommand), typeof(ScrubField));

    public static readonly DependencyProperty ResetCommandParameterProperty = DependencyProperty.Register(
        nameof(ResetCommandParameter), typeof(object), typeof(ScrubField));

    /// <summary>
    /// Begin and End are executed with a null parameter, only when CanExecute(null) is true, and
    /// bracket only a drag that moved at least two pixels, never a plain click.
    /// </summary>
    public static readonly DependencyProperty BeginGestureCommandProperty = DependencyProperty.Register(
        nameof(BeginGestureCommand), typeof(ICommand), typeof(ScrubField));

    public static readonly DependencyProperty EndGestureCommandProperty = DependencyProperty.Register(
        nameof(EndGestureCommand), typeof(ICommand), typeof(ScrubField));

    /// <summary>
    /// Outer rounded border; SyncLook swaps its border brush for hover and focus.
    /// </summary>
    readonly Border _frame = new()
    {
        CornerRadius = new System.Windows.CornerRadius(4),
        BorderThickness = new System.Windows.Thickness(1),
        MinHeight = 24,
        SnapsToDevicePixels = true
    };

    // Both buttons share one sealed flat template.
    static readonly ControlTemplate s_flatTemplate = FlatTemplate();

    /// <summary>
    /// The transparent background makes the whole padded area hit-testable for pressing and
    /// capture, not just the glyph pixels.
    /// </summary>
    readonly Border _grip = new()
    {
        Background = Brushes.Transparent,
        Padding = new System.Windows.Thickness(6, 0, 3, 0),
        Cursor = Cursors.SizeWE
    };

    /// <summary>
    /// Shares one cell with _prefixIcon; SyncPrefix shows exactly one of the two.
    /// </summary>
    readonly TextBlock _prefixText = new() { FontWeight = FontWeights.SemiBold, FontSize = 11, VerticalAlignment = VerticalAlignment.Center, MinWidth = 8 };
    readonly Image _prefixIcon = new() { Width = 14, Height = 14, VerticalAlignment = VerticalAlignment.Center };

    /// <summary>
    /// The typing surface; CommitText and StepBy read its raw text, and SyncText and ForceText
    /// write it with _syncing set.
    /// </summary>
    readonly TextBox _box = new()
    {
        BorderThickness = new System.Windows.Thickness(0),
        Background = Brushes.Transparent,
        Padding = new System.Windows.Thickness(1, 0, 1, 0),
        VerticalContentAlignment = VerticalAlignment.Center,
        MinWidth = 24
    };

    /// <summary>
    /// Not focusable, so a click on it does not move keyboard focus onto the button.
    /// </summary>
    readonly Button _unit = new()
    {
        Padding = new System.Windows.Thickness(3, 0, 4, 0),
        Focusable = false,
        BorderThickness = new System.Windows.Thickness(0),
        Background = Brushes.Transparent,
        FontSize = 11,
        Cursor = Cursors.Hand
    };

    readonly TextBlock _unitText = new() { VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// A small downward V, six units wide and three high, shown only when several units exist.
    /// </summary>
    readonly Path _unitChevron = new()
    {
        Data = Geometry.Parse("M0,0 L3,3 L6,0"),
        StrokeThickness = 1.2,
        Margin = new System.Windows.Thickness(2, 1, 0, 0),
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>
    /// Shares the overlay cell with _reset; SyncLook shows at most one of them.
    /// </summary>
    readonly Ellipse _dot = new()
    {
        Width = 6,
        Height = 6,
        Margin = new System.Windows.Thickness(2, 0, 5, 0),
        VerticalAlignment = VerticalAlignment.Center,
        Visibility = Visibility.Collapsed
    };

    readonly Button _reset = new()
    {
        Content = "↺",
        Padding = new System.Windows.Thickness(3, 0, 3, 0),
        Focusable = false,
        BorderThickness = new System.Windows.Thickness(0),
        Background = Brushes.Transparent,
        FontSize = 12,
        Visibility = Visibility.Collapsed,
        Cursor = Cursors.Hand,
        ToolTip = "Reset to the inherited value"
    };

    /// <summary>
    /// True while the control writes _box.Text itself; CommitText returns false during it.
    /// </summary>
    bool _syncing;
    /// <summary>
    /// True from GripDown until FinishScrub.
    /// </summary>
    bool _scrubbing;
    /// <summary>
    /// Becomes true once the pointer has travelled two pixels, meaning the undo gesture is open.
    /// </summary>
    bool _moved;
    /// <summary>
    /// Press point in this control's coordinates, which every later move is measured against.
    /// </summary>
    Point _origin;
    /// <summary>
    /// The value each drag offset is added to.
    /// </summary>
    double _start;

    /// <summary>Raised when a scrub drag's first move gives it an undo gesture.</summary>
    public event EventHandler? ScrubStarted;

    /// <summary>Raised when that gesture is released.</summary>
    public event EventHandler? ScrubCompleted;

    public ScrubField()
    {
        // Four columns: grip and unit auto-sized, box taking the remaining width, overlay
        // auto-sized.
        var grid = new Grid();
        foreach (var w in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto })
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = w });

        // The text and icon overlap in one cell; visibility decides which shows.
        var prefix = new Grid();
        prefix.Children.Add(_prefixText);
        prefix.Children.Add(_prefixIcon);
        _grip.Child = prefix;
        grid.Children.Add(_grip);

        Grid.SetColumn(_box, 1);
        grid.Children.Add(_box);

        var unitContent = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        unitContent.Children.Add(_unitText);
        unitContent.Children.Add(_unitChevron);
        _unit.Content = unitContent;
        _unit.Template = s_flatTemplate;
        _reset.Template = s_flatTemplate;
        Grid.SetColumn(_unit, 2);
        grid.Children.Add(_unit);

        var overlay = new Grid();
        overlay.Children.Add(_dot);
        overlay.Children.Add(_reset);
        Grid.SetColumn(overlay, 3);
        grid.Children.Add(overlay);

        _frame.Child = grid;
        Content = _frame;

        // Live theme brushes - the field is built in code, so it binds by key.
        ControlLook.Use(_frame, Border.BackgroundProperty, "InputBackgroundBrush");
        ControlLook.Use(_frame, Border.BorderBrushProperty, "InputBorderBrush");
        ControlLook.Use(_prefixText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        ControlLook.Use(_unitText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        ControlLook.Use(_unitChevron, Shape.StrokeProperty, "TextSecondaryBrush");
        ControlLook.Use(_dot, Shape.FillProperty, "OverrideBrush");
        ControlLook.Use(_reset, Control.ForegroundProperty, "OverrideBrush");
        ControlLook.Use(_box, Control.ForegroundProperty, "TextPrimaryBrush");
        ControlLook.Use(_box, TextBoxBase.CaretBrushProperty, "TextPrimaryBrush");

        // Mouse-up only releases capture; LostMouseCapture then runs FinishScrub, so release and
        // any other loss of capture end the drag the same way, and FinishScrub's _scrubbing check
        // stops a second finish.
        _grip.MouseLeftButtonDown += GripDown;
        _grip.MouseMove += GripMove;
        _grip.MouseLeftButtonUp += (_, _) => _grip.ReleaseMouseCapture();
        _grip.LostMouseCapture += (_, _) => FinishScrub();

        // Preview so Enter, Escape and the arrows are handled before the TextBox acts on them.
        _box.PreviewKeyDown += BoxKeyDown;
        // Leaving the box commits; text that does not parse is put back by ForceText.
        _box.LostKeyboardFocus += (_, _) => { CommitText(_box.Text); SyncLook(); };
        _box.GotKeyboardFocus += (_, _) =>
        {
            // Clears the "Mixed" placeholder so the user types into an empty box.
            if (IsMixed && Value is null) _box.Text = string.Empty;
            SyncLook();
            // Deferred so the selection is applied after the current focus input has been
            // processed.
            Dispatcher.BeginInvoke(_box.SelectAll);
        };
        _box.PreviewMouseWheel += (_, e) =>
        {
            // Unfocused, the event is left unhandled, so the wheel still scrolls a parent past the
            // field.
            if (!_box.IsKeyboardFocused) return;
            // One step per event whatever the magnitude; a Delta of 240 still steps by one.
            StepBy(e.Delta > 0 ? 1 : -1, Keyboard.Modifiers);
            e.Handled = true;
        };

        _unit.Click += (_, _) => OpenUnitMenu();
        _reset.Click += (_, _) =>
        {
            // The reset runs only when CanExecute with the same parameter returns true.
            if (ResetCommand?.CanExecute(ResetCommandParameter) == true) ResetCommand.Execute(ResetCommandParameter);
        };
        // Hover changes the dot, the reset glyph and the border, so the look is recomputed on
        // entry and exit.
        MouseEnter += (_, _) => SyncLook();
        MouseLeave += (_, _) => SyncLook();

        // Property callbacks do not fire for default values, so the initial state is built here.
        SyncPrefix();
        SyncUnit();
        SyncText();
        SyncLook();
    }

    /// <summary>
    /// A flat Button template - a transparent border, padded by the Button's own
    /// Padding, around the vertically centred content.
    /// </summary>
    static ControlTemplate FlatTemplate()
    {
        // No triggers are defined, so the buttons show no hover or pressed chrome; the Border's
        // padding follows the Button's own Padding.
        var tpl = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(presenter);
        tpl.VisualTree = border;
        // Sealing makes the one static instance shareable by both buttons of every field.
        tpl.Seal();
        return tpl;
    }

    /// <summary>The bound number; null when the selection is mixed.</summary>
    public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

    /// <summary>The dynamic label - X, Y, W, H, Rot.</summary>
    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

    /// <summary>A leading image, shown in place of the label.</summary>
    public ImageSource? Icon { get => (ImageSource?)GetValue(IconProperty); set => SetValue(IconProperty, value); }

    public double Step { get => (double)GetValue(StepProperty); set => SetValue(StepProperty, value); }

    public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

    public int Decimals { get => (int)GetValue(DecimalsProperty); set => SetValue(DecimalsProperty, value); }

    public bool IsMixed { get => (bool)GetValue(IsMixedProperty); set => SetValue(IsMixedProperty, value); }

    /// <summary>The current unit; the value is stored in this unit's scale.</summary>
    public string Unit { get => (string)GetValue(UnitProperty); set => SetValue(UnitProperty, value); }

    /// <summary>
    /// Selectable units, each a short unit ("px", "rem", "%") or a whole keyword
    /// ("fill", "hug"). A single unit shows as a plain suffix, several as a select.
    /// </summary>
    public IEnumerable? Units { get => (IEnumerable?)GetValue(UnitsProperty); set => SetValue(UnitsProperty, value); }

    /// <summary>Resolved from a parent rather than set here.</summary>
    public bool IsInherited { get => (bool)GetValue(IsInheritedProperty); set => SetValue(IsInheritedProperty, value); }

    /// <summary>Set here rather than inherited.</summary>
    public bool IsOverridden { get => (bool)GetValue(IsOverriddenProperty); set => SetValue(IsOverriddenProperty, value); }

    /// <summary>Clears the field's override on its node.</summary>
    public ICommand? ResetCommand { get => (ICommand?)GetValue(ResetCommandProperty); set => SetValue(ResetCommandProperty, value); }

    public object? ResetCommandParameter { get => GetValue(ResetCommandParameterProperty); set => SetValue(ResetCommandParameterProperty, value); }

    /// <summary>Opens the undo gesture for a drag - paired with EndGestureCommand.</summary>
    public ICommand? BeginGestureCommand { get => (ICommand?)GetValue(BeginGestureCommandProperty); set => SetValue(BeginGestureCommandProperty, value); }

    /// <summary>Releases a drag's undo gesture.</summary>
    public ICommand? EndGestureCommand { get => (ICommand?)GetValue(EndGestureCommandProperty); set => SetValue(EndGestureCommandProperty, value); }

    /// <summary>What the typing box shows right now.</summary>
    public string DisplayText => _box.Text;

    /// <summary>
    /// Null Units gives an empty list; null or empty items are dropped, order and duplicates kept,
    /// so ["px", null, "%"] becomes ["px", "%"].
    /// </summary>
    List<string> UnitList => Units?.Cast<object>().Select(u => u?.ToString() ?? string.Empty).Where(u => u.Length > 0).ToList() ?? [];

    /// <summary>
    /// Case-insensitive, so "Fill" counts as a keyword.
    /// </summary>
    bool UnitIsKeyword => Unit is not null && NumberExpression.Keywords.Contains(Unit, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// An icon wins over the label when both are set.
    /// </summary>
    void SyncPrefix()
    {
        _prefixIcon.Source = Icon;
        _prefixIcon.Visibility = Icon is null ? Visibility.Collapsed : Visibility.Visible;
        _prefixText.Text = Label ?? string.Empty;
        _prefixText.Visibility = Icon is null ? Visibility.Visible : Visibility.Collapsed;
        _grip.Visibility = Icon is null && string.IsNullOrEmpty(Label) ? Visibility.Collapsed : Visibility.Visible;
        // With no label the text starts " - drag…", and TrimStart strips those leading spaces and
        // dashes; with Label "W" it reads "W - drag left or right…".
        _grip.ToolTip = (Label + " - drag left or right to change (Shift = x10, Ctrl = fine)").TrimStart(' ', '-');
        // Screen readers read the text box; prefer the Label, else the field's own
        // AutomationProperties.Name, else its text tooltip.
        AutomationProperties.SetName(_box, string.IsNullOrEmpty(Label)
            ? AutomationProperties.GetName(this) is { Length: > 0 } n ? n : ToolTip as string ?? string.Empty
            : Label);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        // Base first so the property value is in place before SyncPrefix reads it.
        base.OnPropertyChanged(e);
        // Sites set AutomationProperties.Name/ToolTip after construction; track them
        // so the text box's accessible name stays in sync.
        if (e.Property == AutomationProperties.NameProperty || e.Property == ToolTipProperty) SyncPrefix();
    }

    /// <summary>
    /// With Units ["px"] and Unit "px" this gives a plain, unclickable "px" suffix; with Units
    /// ["px","fill"] and Unit "fill" the text is empty but the chevron and button show and the grip
    /// cursor becomes an arrow.
    /// </summary>
    void SyncUnit()
    {
        var list = UnitList;
        _unitText.Text = UnitIsKeyword ? string.Empty : Unit ?? string.Empty;
        _unitChevron.Visibility = list.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        _unit.Visibility = list.Count > 1 || (!string.IsNullOrEmpty(Unit) && !UnitIsKeyword) ? Visibility.Visible : Visibility.Collapsed;
        _unit.IsHitTestVisible = list.Count > 1;
        _unit.ToolTip = list.Count > 1 ? "Change the unit" : null;
        // A menu reads "Unit: px", a plain suffix "Unit px", and an empty unit trims to "Unit".
        AutomationProperties.SetName(_unit, list.Count > 1 ? "Unit: " + _unitText.Text : ("Unit " + _unitText.Text).Trim());
        _grip.Cursor = UnitIsKeyword ? Cursors.Arrow : Cursors.SizeWE;
        // A switch to or from a keyword changes what the box shows, so the text is rebuilt.
        SyncText();
    }

    void SyncLook()
    {
        var over = IsMouseOver;
        // The dot shows unless hovered with a reset command, and the reset glyph shows exactly
        // then, so the two never appear together.
        _dot.Visibility = IsOverridden && (!over || ResetCommand is null) ? Visibility.Visible : Visibility.Collapsed;
        _reset.Visibility = IsOverridden && over && ResetCommand is not null ? Visibility.Visible : Visibility.Collapsed;
        // Inherited values dim only while unfocused, so text being typed uses the primary brush.
        ControlLook.Use(_box, Control.ForegroundProperty,
            IsInherited && !_box.IsKeyboardFocused ? "TextSecondaryBrush" : "TextPrimaryBrush");
        // Reads as (IsMixed and Value null) or keyword: the placeholder and keyword texts are
        // italic.
        _box.FontStyle = IsMixed && Value is null || UnitIsKeyword ? FontStyles.Italic : FontStyles.Normal;
        // Hovering the field turns its frame to the hover border; focus wins over it.
        ControlLook.Use(_frame, Border.BorderBrushProperty,
            _box.IsKeyboardFocused ? "AccentBrush"
            : over ? "InputHoverBorderBrush"
            : "InputBorderBrush");
    }

    /// <summary>
    /// Rounds to Decimals, then the pattern drops trailing zeros in the current culture: with
    /// Decimals 2, 3.14159 shows "3.14" and 2.50 shows "2.5"; with Decimals 0, 2.5 shows "2"
    /// because Math.Round rounds halves to even.
    /// </summary>
    string Format(double v) => Math.Round(v, Math.Max(0, Decimals)).ToString("0.##########", CultureInfo.CurrentCulture);

    void SyncText()
    {
        // A focused box keeps what the user is typing unless the control itself is writing.
        if (_box.IsKeyboardFocused && !_syncing) return;
        _syncing = true;
        // Precedence is keyword, then "Mixed", then the formatted value, then empty.
        _box.Text = UnitIsKeyword ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Unit!) : IsMixed && Value is null ? "Mixed" : Value is { } v ? Format(v) : string.Empty;
        _syncing = false;
        SyncLook();
    }

    /// <summary>
    /// The same text as SyncText without the focus guard or SyncLook; used after the control's own
    /// edits and on Escape.
    /// </summary>
    void ForceText()
    {
        _syncing = true;
        _box.Text = UnitIsKeyword ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Unit!) : IsMixed && Value is null ? "Mixed" : Value is { } v ? Format(v) : string.Empty;
        _syncing = false;
    }

    double Clamp(double v)
    {
        if (!double.IsNaN(Minimum)) v = Math.Max(Minimum, v);
        if (!double.IsNaN(Maximum)) v = Math.Min(Maximum, v);
        return v;
    }

    /// <summary>
    /// Applies what the user typed. A unit in the text ("14px", "50%") selects that
    /// unit first when the field offers it; a keyword selects that keyword unit.
    /// Text that will not parse reverts. Returns true when committed or unchanged.
    /// </summary>
    public bool CommitText(string? text)
    {
        // Returns false while the control is writing text itself.
        if (_syncing) return false;
        var current = UnitIsKeyword ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Unit!) : IsMixed && Value is null ? "Mixed" : Value is { } v ? Format(v) : string.Empty;
        // Text equal to what is already shown returns true without parsing, so focusing and
        // leaving a box writes nothing.
        if (string.Equals(text?.Trim(), current, StringComparison.Ordinal)) return true;

        var parsed = NumberExpression.Evaluate(text);
        var units = UnitList;
        // Unparseable text restores the shown value and reports failure.
        if (parsed is not { } result) { ForceText(); return false; }

        if (result.IsKeyword)
        {
            // A keyword parses on its own; committing it needs the field to offer it.
            if (!units.Contains(result.Unit!, StringComparer.OrdinalIgnoreCase)) { ForceText(); return false; }
            SetCurrentValue(UnitProperty, result.Unit);
            ForceText();
            return true;
        }

        // An explicit unit picks its field's unit first; the number is then in that
        // scale, so it is placed directly rather than converted.
        if (result.Unit is { } u && units.Contains(u, StringComparer.OrdinalIgnoreCase)
            && !string.Equals(u, Unit, StringComparison.OrdinalIgnoreCase))
            SetCurrentValue(UnitProperty, u);
        else if (UnitIsKeyword)
        {
            var first = units.FirstOrDefault(x => !NumberExpression.Keywords.Contains(x, StringComparer.OrdinalIgnoreCase));
            if (first is not null) SetCurrentValue(UnitProperty, first);
        }

        // Stores two places beyond Decimals: with Decimals 2, 1.23456 is stored as 1.2346 and
        // shown as "1.23".
        var n = Math.Round(Clamp(result.Value), Math.Max(Decimals, 0) + 2);
        // IsMixed forces the write even when the number equals Value, so the typed value replaces
        // a mixed selection.
        if (Value != n || IsMixed) SetCurrentValue(ValueProperty, n);
        ForceText();
        return true;
    }

    /// <summary>Arrow keys and the mouse wheel: one Step, x10 with Shift, /10 with Ctrl.</summary>
    public void StepBy(int direction, ModifierKeys modifiers = ModifierKeys.None)
    {
        // Keyword units have no number to step.
        if (UnitIsKeyword) return;
        // Shift wins when Shift and Ctrl are both held.
        var scale = modifiers.HasFlag(ModifierKeys.Shift) ? 10 : modifiers.HasFlag(ModifierKeys.Control) ? 0.1 : 1;
        // While focused, stepping starts from the typed text even if it is uncommitted: typed "12"
        // and Up with Step 1 gives 13; otherwise from Value, else 0.
        var current = _box.IsKeyboardFocused ? NumberExpression.TryNumber(_box.Text) ?? Value ?? 0 : Value ?? 0;
        // With Step 1, Ctrl and value 0.95, Up stores 1.05.
        SetCurrentValue(ValueProperty, Math.Round(Clamp(current + direction * Step * scale), Math.Max(Decimals, 0) + 2));
        ForceText();
        if (_box.IsKeyboardFocused) _box.SelectAll();
    }

    void BoxKeyDown(object sender, KeyEventArgs e)
    {
        // Enter commits and reselects; Escape discards typing by reshowing the value; other keys
        // reach the TextBox.
        switch (e.Key)
        {
            case Key.Enter:
                CommitText(_box.Text);
                _box.SelectAll();
                e.Handled = true;
                break;
            case Key.Escape:
                ForceText();
                _box.SelectAll();
                e.Handled = true;
                break;
            case Key.Up:
                StepBy(1, Keyboard.Modifiers);
                e.Handled = true;
                break;
            case Key.Down:
                StepBy(-1, Keyboard.Modifiers);
                e.Handled = true;
                break;
        }
    }

    void OpenUnitMenu()
    {
        var list = UnitList;
        // Without at least two units there is no choice to offer.
        if (list.Count < 2) return;
        // A fresh menu per click, placed under the unit button.
        var menu = new ContextMenu { PlacementTarget = _unit, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
        foreach (var u in list)
        {
            // The current unit is ticked case-insensitively.
            var item = new MenuItem { Header = UnitCaption(u), IsCheckable = true, IsChecked = string.Equals(u, Unit, StringComparison.OrdinalIgnoreCase) };
            // Each handler keeps its own unit string.
            var captured = u;
            item.Click += (_, _) => SelectUnit(captured);
            menu.Items.Add(item);
        }
        menu.IsOpen = true;
    }

    /// <summary>Switches the unit and reshows the number as it stands.</summary>
    public void SelectUnit(string unit)
    {
        // The number is not converted, so 100 in "px" becomes 100 in "%".
        SetCurrentValue(UnitProperty, unit);
        ForceText();
    }

    /// <summary>The menu's long captions for the short unit codes and keywords.</summary>
    public static string UnitCaption(string unit) => unit.ToLowerInvariant() switch
    {
        "px" => "px  - fixed pixels",
        "%" => "%  - percent of the container",
        "fill" => "Fill - take the free space",
        "hug" => "Hug - fit the content",
        "auto" => "Auto - automatic",
        "s" => "s  - seconds",
        "°" => "°  - degrees",
        _ => unit
    };

    void GripDown(object sender, MouseButtonEventArgs e)
    {
        // No drag for keyword units or a disabled field; the press then reaches other handlers.
        if (UnitIsKeyword || !IsEnabled) return;
        _origin = e.GetPosition(this);
        // Provisional; BeginScrub reads Value again when the gesture opens.
        _start = Value ?? 0;
        _moved = false;
        _scrubbing = true;
        // Capture keeps moves and the release coming to the grip after the pointer leaves it.
        _grip.CaptureMouse();
        // Handled so the press goes no further.
        e.Handled = true;
    }

    void GripMove(object sender, MouseEventArgs e)
    {
        if (!_scrubbing) return;
        var dx = e.GetPosition(this).X - _origin.X;
        // A two-pixel dead zone: a press that moves 1.5 pixels stays a click and focuses the box
        // on release.
        if (!_moved && Math.Abs(dx) < 2) return;
        if (!_moved) BeginScrub();
        // dx is measured from the press point, not the last move, so ScrubBy sets an absolute
        // offset rather than accumulating.
        ScrubBy(dx, Keyboard.Modifiers);
    }

    void FinishScrub()
    {
        if (!_scrubbing) return;
        _scrubbing = false;
        // A press without movement opens no gesture, so it only focuses the text box.
        if (_moved) EndScrub();
        else _box.Focus();
    }

    /// <summary>Opens the field's undo gesture and remembers the value to scrub from.</summary>
    public void BeginScrub()
    {
        // _moved is set first, marking the gesture open so FinishScrub will close it.
        _moved = true;
        _start = Value ?? 0;
        // Runs before ScrubStarted, so listeners see the gesture already open.
        if (BeginGestureCommand?.CanExecute(null) == true) BeginGestureCommand.Execute(null);
        ScrubStarted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Scrubs by the travelled distance: one Step per two pixels, x10 with Shift, /10 with Ctrl.</summary>
    public void ScrubBy(double dx, ModifierKeys modifiers = ModifierKeys.None)
    {
        var scale = modifiers.HasFlag(ModifierKeys.Shift) ? 10 : modifiers.HasFlag(ModifierKeys.Control) ? 0.1 : 1;
        // Truncation rounds toward zero: with Step 1, dx 7 gives +3 and dx -7 gives -3; with
        // Shift, +30.
        var value = Math.Round(Clamp(_start + Math.Truncate(dx / 2) * Step * scale), Math.Max(Decimals, 0) + 2);
        // Skips the write when the step count has not changed, so small moves within one two-pixel
        // band push nothing.
        if (Value != value) SetCurrentValue(ValueProperty, value);
        ForceText();
    }

    /// <summary>Closes the gesture. FinishScrub reaches it once the drag has moved.</summary>
    public void EndScrub()
    {
        // Cleared so the next press starts with the dead zone again.
        _moved = false;
        // End runs before ScrubCompleted, mirroring the order in BeginScrub.
        if (EndGestureCommand?.CanExecute(null) == true) EndGestureCommand.Execute(null);
        ScrubCompleted?.Invoke(this, EventArgs.Empty);
    }
}
