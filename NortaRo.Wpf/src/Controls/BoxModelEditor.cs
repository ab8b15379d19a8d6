using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Edits four sides (a margin or padding) drawn as a box: one number field per side around it and
/// a chain toggle in the middle that links the sides, so typing one sets all four.
/// </summary>
public sealed class BoxModelEditor : UserControl
{
    public static readonly DependencyProperty OuterProperty =
        DependencyProperty.Register(nameof(Outer), typeof(Thickness), typeof(BoxModelEditor),
            new FrameworkPropertyMetadata(default(Thickness), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((BoxModelEditor)d).SyncFields()));

    public static readonly DependencyProperty OuterMixedProperty =
        DependencyProperty.Register(nameof(OuterMixed), typeof(bool), typeof(BoxModelEditor),
            new PropertyMetadata(false, (d, _) => ((BoxModelEditor)d).SyncFields()));

    /// <summary>
    /// Two-way by default, so when the toggle changes the link state it is written back to the
    /// bound source.
    /// </summary>
    public static readonly DependencyProperty IsLinkedProperty =
        DependencyProperty.Register(nameof(IsLinked), typeof(bool), typeof(BoxModelEditor),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((BoxModelEditor)d).SyncLink()));

    private readonly NumberBox _top = Field("Top");
    private readonly NumberBox _right = Field("Right");
    private readonly NumberBox _bottom = Field("Bottom");
    private readonly NumberBox _left = Field("Left");
    private readonly ToggleButton _link;
    private readonly Image _linkImage = new() { Width = 12, Height = 12 };
    private readonly TextBlock _label = new() { FontSize = 9, Opacity = 0.7, Margin = new Thickness(4, 1, 0, 0) };
    private readonly Rectangle _inner = new()
    {
        Stroke = Brushes.Gray,
        StrokeDashArray = [2, 2],
        Margin = new Thickness(18, 22, 18, 22),
        IsHitTestVisible = false,
    };
    /// <summary>
    /// Set while SyncFields writes the fields, so their value-changed handlers do not write Outer
    /// back.
    /// </summary>
    private bool _syncing;

    public BoxModelEditor()
    {
        _link = new ToggleButton
        {
            Content = _linkImage,
            Width = 20,
            Height = 20,
            Padding = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "Link the four sides",
        };
        AutomationProperties.SetName(_link, "Link sides");
        // SyncLink then sets IsChecked to the value it already has, which raises no further
        // Checked or Unchecked, so this does not loop.
        _link.Checked += (_, _) => IsLinked = true;
        _link.Unchecked += (_, _) => IsLinked = false;

        // The grid is three by three. Auto-sized edge rows and columns hold the fields and a star
        // middle cell holds the toggle. The frame and inner outline span all nine cells.
        var grid = new Grid { MinHeight = 70 };
        for (int i = 0; i < 3; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = i == 1 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = i == 1 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
        }
        var frame = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(2) };
        Grid.SetRowSpan(frame, 3);
        Grid.SetColumnSpan(frame, 3);
        grid.Children.Add(frame);
        Grid.SetRowSpan(_inner, 3);
        Grid.SetColumnSpan(_inner, 3);
        grid.Children.Add(_inner);
        grid.Children.Add(_label);
        Place(grid, _top, 0, 1);
        Place(grid, _left, 1, 0);
        Place(grid, _link, 1, 1);
        Place(grid, _right, 1, 2);
        Place(grid, _bottom, 2, 1);
        // Each field's Value change reaches OnFieldChanged with that field, which is how it knows
        // which side was typed.
        foreach (var box in new[] { _top, _right, _bottom, _left })
        {
            var side = box;
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(NumberBox.ValueProperty, typeof(NumberBox))
                .AddValueChanged(side, (_, _) => OnFieldChanged(side));
        }
        Content = grid;
        ShowInner = true;
        // These calls show the starting Outer and IsLinked. Callbacks made before the toggle
        // exists return early.
        SyncFields();
        SyncLink();
    }

    /// <summary>The four sides.</summary>
    public Thickness Outer { get => (Thickness)GetValue(OuterProperty); set => SetValue(OuterProperty, value); }

    /// <summary>True when the edited objects disagree; the fields then show blank.</summary>
    public bool OuterMixed { get => (bool)GetValue(OuterMixedProperty); set => SetValue(OuterMixedProperty, value); }

    /// <summary>True while one field sets all four sides.</summary>
    public bool IsLinked { get => (bool)GetValue(IsLinkedProperty); set => SetValue(IsLinkedProperty, value); }

    /// <summary>Shows the inner box outline inside the fields.</summary>
    public bool ShowInner
    {
        get => _inner.Visibility == Visibility.Visible;
        set => _inner.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The caption in the box's corner.</summary>
    public string? OuterLabel { get => _label.Text; set => _label.Text = value ?? string.Empty; }

    /// <summary>The chain toggle's icon while the sides are linked.</summary>
    public ImageSource? LinkIcon { get; set { field = value; SyncLink(); } }

    /// <summary>The chain toggle's icon while the sides are separate.</summary>
    public ImageSource? UnlinkIcon { get; set { field = value; SyncLink(); } }

    private static NumberBox Field(string side)
    {
        // Sides are at least 0 and shown to one decimal.
        var box = new NumberBox { Width = 36, Margin = new Thickness(2), Minimum = 0, Decimals = 1, HorizontalContentAlignment = HorizontalAlignment.Center };
        AutomationProperties.SetName(box, side);
        return box;
    }

    private static void Place(Grid grid, UIElement element, int row, int column)
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
        grid.Children.Add(element);
    }

    private void SyncFields()
    {
        // Returns if called before the fields exist; the constructor calls this once they do.
        if (_top is null) return;
        // Without this flag, writing a field would reach OnFieldChanged. With IsLinked on, loading
        // Outer (1,2,3,4) would write Top first and set all four sides to 2.
        _syncing = true;
        var o = Outer;
        var mixed = OuterMixed;
        foreach (var (box, value) in new[] { (_top, o.Top), (_right, o.Right), (_bottom, o.Bottom), (_left, o.Left) })
        {
            box.IsMixed = mixed;
            // When the objects disagree, every field shows blank rather than any one object's
            // value.
            box.Value = mixed ? null : value;
        }
        _syncing = false;
    }

    private void SyncLink()
    {
        // _link is assigned in the constructor body. A callback made before that returns here, and
        // the constructor calls this again.
        if (_link is null) return;
        _link.IsChecked = IsLinked;
        // ?: binds looser than ??, so the unlinked state shows UnlinkIcon, or LinkIcon when no
        // unlink icon is set.
        _linkImage.Source = IsLinked ? LinkIcon : UnlinkIcon ?? LinkIcon;
    }

    private void OnFieldChanged(NumberBox side)
    {
        // A blank field (null) changes nothing, so clearing a side or a mixed field leaves Outer
        // as it was.
        if (_syncing || side.Value is not double v) return;
        if (IsLinked)
        {
            // When linked, typing 4 in any field sets all four sides to 4.
            Outer = new Thickness(v);
            return;
        }
        var o = Outer;
        // Thickness takes left, top, right, bottom, and only the typed side takes v. For example,
        // 4 typed in Top on (1,2,3,4) gives (1,4,3,4).
        Outer = new Thickness(
            side == _left ? v : o.Left,
            side == _top ? v : o.Top,
            side == _right ? v : o.Right,
            side == _bottom ? v : o.Bottom);
    }
}
