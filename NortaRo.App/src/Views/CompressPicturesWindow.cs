using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using NortaRo.Publish;

namespace NortaRo.App.Views;

/// <summary>Compress Pictures: which pictures, and how small they are made.</summary>
public sealed class CompressPicturesWindow : Window
{
    // The densities offered: (label, pixels per shown pixel).
    private static readonly (string Label, double Density)[] s_densities =
    [
        ("1x (standard screens)", 1), ("1.5x", 1.5), ("2x (high-resolution screens)", 2), ("3x", 3),
    ];

    // The largest screens the course is sized for: (label, width, height).
    private static readonly (string Label, double W, double H)[] s_screens =
    [
        ("1280 x 720", 1280, 720), ("1920 x 1080", 1920, 1080), ("2560 x 1440", 2560, 1440), ("3840 x 2160", 3840, 2160),
    ];

    /// <summary>
    /// Stays null unless OK is pressed with a valid quality; Cancel leaves it null.
    /// </summary>
    public PictureCompressRequest? Result { get; private set; }

    private readonly RadioButton _all = new() { Content = "All pictures in the course", Margin = new Thickness(0, 2, 0, 2) };
    private readonly RadioButton _selected = new() { Content = "Selected pictures only", Margin = new Thickness(0, 2, 0, 2) };
    private readonly ComboBox _density = new() { Width = 220 };
    private readonly ComboBox _screen = new() { Width = 220 };
    private readonly TextBox _quality = new() { Width = 64, VerticalContentAlignment = VerticalAlignment.Center };
    private readonly CheckBox _crop = new() { Content = "Delete cropped areas of pictures", Margin = new Thickness(0, 8, 0, 0) };

    public CompressPicturesWindow(bool hasSelection)
    {
        Title = "Compress Pictures";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        // The defaults are those of PictureCompressOptions; "selected" is offered only with a selection.
        var defaults = new PictureCompressOptions();
        _all.GroupName = _selected.GroupName = "apply";
        _selected.IsEnabled = hasSelection;
        (hasSelection ? _selected : _all).IsChecked = true;
        foreach (var d in s_densities) _density.Items.Add(d.Label);
        _density.SelectedIndex = Math.Max(0, Array.FindIndex(s_densities, d => d.Density == defaults.Density));
        foreach (var s in s_screens) _screen.Items.Add(s.Label);
        _screen.SelectedIndex = Math.Max(0, Array.FindIndex(s_screens, s => s.W == defaults.MaxViewportWidth && s.H == defaults.MaxViewportHeight));
        _quality.Text = defaults.Quality.ToString(CultureInfo.InvariantCulture);
        _crop.IsChecked = defaults.DeleteCroppedAreas;
        AutomationProperties.SetName(_density, "Resolution");
        AutomationProperties.SetName(_screen, "Largest screen");
        AutomationProperties.SetName(_quality, "Quality");

        var grid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        for (int i = 0; i < 3; i++)
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Place(grid, "Resolution", _density, 0);
        Place(grid, "Largest screen", _screen, 1);
        Place(grid, "Quality (1-100)", _quality, 2);

        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80 };
        ok.Click += (_, _) =>
        {
            // Invalid input keeps the dialog open, and the entered text is kept for correction.
            if (Read() is { } request) { Result = request; DialogResult = true; }
            else MessageBox.Show(this, "Enter a quality from 1 to 100.", Title);
        };
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0)
        };
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);

        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock { Text = "Apply to", FontWeight = FontWeights.SemiBold });
        panel.Children.Add(_all);
        panel.Children.Add(_selected);
        panel.Children.Add(grid);
        panel.Children.Add(_crop);
        panel.Children.Add(buttons);
        Content = panel;
    }

    /// <summary>The request entered, or null when the quality is not a whole number from 1 to 100.</summary>
    public PictureCompressRequest? Read()
    {
        if (!int.TryParse(_quality.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var quality)
            || quality < 1 || quality > 100)
            return null;
        var screen = s_screens[Math.Max(0, _screen.SelectedIndex)];
        return new PictureCompressRequest(_selected.IsChecked == true, new PictureCompressOptions
        {
            Density = s_densities[Math.Max(0, _density.SelectedIndex)].Density,
            MaxViewportWidth = screen.W,
            MaxViewportHeight = screen.H,
            Quality = quality,
            DeleteCroppedAreas = _crop.IsChecked == true,
        });
    }

    private static void Place(Grid grid, string label, Control box, int row)
    {
        var text = new TextBlock { Text = label, Margin = new Thickness(0, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetRow(text, row);
        box.Margin = new Thickness(0, 4, 0, 4);
        box.HorizontalAlignment = HorizontalAlignment.Left;
        Grid.SetRow(box, row);
        Grid.SetColumn(box, 1);
        grid.Children.Add(text);
        grid.Children.Add(box);
    }
}
