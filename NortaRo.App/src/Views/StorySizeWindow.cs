/*
 * A modal WPF dialog, built entirely in code, for choosing a new course width and height (from a
 * preset or typed), one of three resize modes and one of nine anchors, returned as a
 * StorySizeRequest. Edits to the size boxes, a newly checked mode or an anchor click all call
 * Refresh, which re-reads the controls through Read and redraws a scaled page with the old slide
 * area placed by StorySizeCommands.MappingFor. Read is the single validator: unparseable text or a
 * size outside 100 to 8000 yields null, which empties the preview and keeps OK from closing. The
 * preset list only writes into the boxes and is not reselected when the user types.
 */
using System.Windows;
using NortaRo.Core.Commands;
using System.Globalization;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Controls = System.Windows.Controls;

// Change the whole course's size, with a live anchor compass and a
// "slides sit here" preview. OK yields one request.
namespace NortaRo.App.Views;

public sealed class StorySizeWindow : Window
{
    // The standard course sizes: (label, width, height).
    private static readonly (string Label, double W, double H)[] s_presets =
    [
        ("16:9 (1280 x 720)", 1280, 720),
        ("16:10 (1280 x 800)", 1280, 800),
        ("4:3 (1024 x 768)", 1024, 768),
        ("1:1 (1080 x 1080)", 1080, 1080),
        ("9:16 (720 x 1280)", 720, 1280),
        ("Full HD (1920 x 1080)", 1920, 1080),
    ];

    /// <summary>
    /// The size before the change, fixed for the dialog's life, fed to MappingFor and used to size
    /// the slide rectangle in the preview.
    /// </summary>
    private readonly double _oldW, _oldH;
    private readonly TextBox _w;
    private readonly TextBox _h;
    private readonly ComboBox _preset;
    private readonly RadioButton _scale, _crop, _stretch;
    /// <summary>
    /// Index a holds the toggle for anchor value (StoryAnchor)a; Read and SelectAnchor both rely on
    /// that index-to-value match.
    /// </summary>
    private readonly ToggleButton[] _anchors;
    private readonly Canvas _preview;

    /// <summary>The chosen size and mode once dialog is OK'd.</summary>
    public StorySizeRequest? Result { get; private set; }

    public StorySizeWindow(double oldW, double oldH)
    {
        _w = new TextBox { Width = 70 };
        _h = new TextBox { Width = 70 };
        _preset = new ComboBox { Width = 200 };
        _scale = new RadioButton { Content = "Scale to fit (keep proportions; margins as letterbox)", IsChecked = true, Margin = new Thickness(0, 2, 0, 2) };
        _crop = new RadioButton { Content = "Crop or letterbox (keep sizes)", Margin = new Thickness(0, 2, 0, 2) };
        _stretch = new RadioButton { Content = "Stretch to fill (proportions change)", Margin = new Thickness(0, 2, 0, 2) };
        _anchors = new ToggleButton[9];
        _preview = new Canvas { Width = 180, Height = 120, ClipToBounds = true };
        _oldW = oldW;
        _oldH = oldH;
        Title = "Change Story Size";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        _w.Text = oldW.ToString("0", CultureInfo.InvariantCulture);
        _h.Text = oldH.ToString("0", CultureInfo.InvariantCulture);
        foreach (var p in s_presets) _preset.Items.Add(p.Label);
        _preset.Items.Add("Custom");
        // Selects the preset whose size equals the old size, else the trailing "Custom" item at
        // index s_presets.Length; 1024 x 768 selects index 2, while 1000 x 700 selects "Custom".
        _preset.SelectedIndex = Array.FindIndex(s_presets, p => p.W == oldW && p.H == oldH) is int i and >= 0 ? i : s_presets.Length;
        _preset.SelectionChanged += (_, _) =>
        {
            // "Custom" (index 6) and no selection (-1) both fall outside the preset range, so the
            // typed values are left alone.
            var k = _preset.SelectedIndex;
            if (k >= 0 && k < s_presets.Length)
            {
                _w.Text = s_presets[k].W.ToString("0", CultureInfo.InvariantCulture);
                _h.Text = s_presets[k].H.ToString("0", CultureInfo.InvariantCulture);
            }
        };
        _w.TextChanged += (_, _) => Refresh();
        _h.TextChanged += (_, _) => Refresh();
        foreach (var r in new[] { _scale, _crop, _stretch })
        {
            r.GroupName = "mode";
            // Only Checked is handled; switching modes unchecks the old radio silently and checks
            // the new one, so each switch refreshes once.
            r.Checked += (_, _) => Refresh();
        }
        AutomationName(_w, "Width");
        AutomationName(_h, "Height");
        AutomationName(_preset, "Size preset");

        // The compass: 3 x 3 anchor toggles around a "page" preview.
        var grid = new Controls.Primitives.UniformGrid { Rows = 3, Columns = 3, Width = 84, Height = 84, Margin = new Thickness(0, 4, 16, 0), VerticalAlignment = VerticalAlignment.Top };
        for (var a = 0; a < 9; a++)
        {
            // UniformGrid fills row by row, so the toggle for value a sits at row a / 3, column a
            // % 3.
            var anchor = (StoryAnchor)a;
            // Center starts checked, so a fresh dialog has exactly one anchor selected.
            var btn = new ToggleButton { Margin = new Thickness(2), IsChecked = anchor == StoryAnchor.Center, ToolTip = Spaced(anchor.ToString()) };
            AutomationName(btn, "Anchor " + Spaced(anchor.ToString()));
            // A ToggleButton flips itself on click; SelectAnchor then rewrites every toggle, so
            // clicking the already checked one leaves it checked rather than none.
            btn.Click += (_, _) => SelectAnchor(anchor);
            _anchors[a] = btn;
            grid.Children.Add(btn);
        }

        var sizeRow = Row(new TextBlock { Text = "Size", Width = 60, VerticalAlignment = VerticalAlignment.Center }, _preset, Spacer(12),
            new TextBlock { Text = "W", Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center }, _w, Spacer(8),
            new TextBlock { Text = "H", Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center }, _h);
        var modes = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        modes.Children.Add(new TextBlock { Text = "Fixed slides", FontWeight = FontWeights.SemiBold });
        modes.Children.Add(_scale);
        modes.Children.Add(_crop);
        modes.Children.Add(_stretch);
        var left = new StackPanel();
        left.Children.Add(new TextBlock { Text = "Anchor", FontWeight = FontWeights.SemiBold });
        left.Children.Add(grid);
        var right = new StackPanel();
        right.Children.Add(new TextBlock { Text = "Preview", FontWeight = FontWeights.SemiBold });
        right.Children.Add(new Controls.Border { Margin = new Thickness(0, 4, 0, 0), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = _preview });
        var compass = Row(left, right);
        compass.Margin = new Thickness(0, 12, 0, 0);
        var note = new TextBlock
        {
            Text = "Responsive slides adapt to any size and are not changed. The change is one undo step.",
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 440,
            Margin = new Thickness(0, 12, 0, 0),
            Opacity = 0.75
        };
        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80 };
        ok.Click += (_, _) =>
        {
            var req = Read();
            // On invalid input the dialog stays open and Result keeps its previous value.
            if (req == null) { MessageBox.Show(this, "Enter a width and height between 100 and 8000.", Title); return; }
            Result = req;
            DialogResult = true;
        };
        var buttons = Row(ok, cancel);
        buttons.HorizontalAlignment = HorizontalAlignment.Right;
        buttons.Margin = new Thickness(0, 16, 0, 0);
        var panel = new StackPanel { Margin = new Thickness(16) };
        foreach (var el in new UIElement[] { sizeRow, modes, compass, note, buttons })
            panel.Children.Add(el);
        Content = panel;
        // The box texts were set before their TextChanged handlers were attached, so no preview
        // exists until this first Refresh.
        Loaded += (_, _) =>
        {
            Refresh();
            _preset.Focus();
        };
    }

    /// <summary>The dialog's request: anchor, mode and size.</summary>
    public StorySizeRequest? Read()
    {
        // Invariant parsing with NumberStyles.Float rejects a decimal comma or thousands
        // separator, so "1,280" fails and Read returns null.
        if (!double.TryParse(_w.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var w) ||
            !double.TryParse(_h.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var h)) return null;
        // Both bounds are inclusive: 100 and 8000 pass, 99.5 fails.
        if (w < 100 || h < 100 || w > 8000 || h > 8000) return null;
        var mode = _stretch.IsChecked == true ? StoryResizeMode.Stretch : _crop.IsChecked == true ? StoryResizeMode.Crop : StoryResizeMode.Scale;
        // If no toggle is checked FindIndex gives -1, and Math.Max turns that into anchor value 0.
        var anchor = (StoryAnchor)Math.Max(0, Array.FindIndex(_anchors, t => t.IsChecked == true));
        return new StorySizeRequest(w, h, mode, anchor);
    }

    /// <summary>Presets the current values.</summary>
    public void Set(double w, double h, StoryResizeMode mode, StoryAnchor anchor)
    {
        _w.Text = w.ToString("0", CultureInfo.InvariantCulture);
        _h.Text = h.ToString("0", CultureInfo.InvariantCulture);
        (mode == StoryResizeMode.Stretch ? _stretch : mode == StoryResizeMode.Crop ? _crop : _scale).IsChecked = true;
        // Setting the texts above already refreshed; SelectAnchor refreshes again once the anchor
        // matches.
        SelectAnchor(anchor);
    }

    private void SelectAnchor(StoryAnchor anchor)
    {
        for (var a = 0; a < 9; a++) _anchors[a].IsChecked = a == (int)anchor;
        Refresh();
    }

    private void Refresh()
    {
        // Cleared before validating, so invalid input leaves an empty preview; the anchor toggles
        // then keep their last enabled state.
        _preview.Children.Clear();
        var req = Read();
        if (req == null) return;
        var stretch = req.Mode == StoryResizeMode.Stretch;
        // The anchor toggles are disabled while Stretch is chosen and enabled again on the next
        // valid refresh in another mode.
        foreach (var b in _anchors) b.IsEnabled = !stretch;
        var m = StorySizeCommands.MappingFor(_oldW, _oldH, req.Width, req.Height, req.Mode, req.Anchor);
        // Scale that fits the new page inside the 180 x 120 canvas with 4 px on each side; for
        // 1280 x 720 this is min(172 / 1280, 112 / 720) = 0.134.
        var fit = Math.Min((_preview.Width - 8) / req.Width, (_preview.Height - 8) / req.Height);
        // Centres the page: at 0.134 the page is 172 x 96.75, so ox = 4 and oy is about 11.6.
        var ox = (_preview.Width - req.Width * fit) / 2;
        var oy = (_preview.Height - req.Height * fit) / 2;
        var page = new Rectangle { Width = req.Width * fit, Height = req.Height * fit, Stroke = Brushes.DimGray, StrokeThickness = 1, Fill = Brushes.White };
        Canvas.SetLeft(page, ox);
        Canvas.SetTop(page, oy);
        // The old size times the mapping's per-axis scale gives the slide area in new-page units;
        // multiplying by fit brings it to preview pixels.
        var slide = new Rectangle { Width = _oldW * m.ScaleX * fit, Height = _oldH * m.ScaleY * fit, Fill = new SolidColorBrush(Color.FromArgb(110, 37, 99, 235)), Stroke = new SolidColorBrush(Color.FromRgb(37, 99, 235)), StrokeThickness = 1 };
        // The mapping offset is in new-page units, so it is scaled by fit and added to the page
        // origin.
        Canvas.SetLeft(slide, ox + m.OffsetX * fit);
        Canvas.SetTop(slide, oy + m.OffsetY * fit);
        // The page goes in first so the translucent slide rectangle draws over it.
        _preview.Children.Add(page);
        _preview.Children.Add(slide);
    }

    private static StackPanel Row(params UIElement[] items)
    {
        var p = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var i in items) p.Children.Add(i);
        return p;
    }

    /// <summary>
    /// An empty Border with only a width serves as a fixed horizontal gap inside a Row.
    /// </summary>
    private static FrameworkElement Spacer(double w) => new Controls.Border { Width = w };

    private static void AutomationName(DependencyObject d, string name) => AutomationProperties.SetName(d, name);

    /// <summary>
    /// Puts a space before each capital after the first and lowercases it, so a name like "TopLeft"
    /// becomes "Top left".
    /// </summary>
    private static string Spaced(string s) => string.Concat(s.Select((c, i) => i > 0 && char.IsUpper(c) ? " " + char.ToLowerInvariant(c) : c.ToString()));
}
