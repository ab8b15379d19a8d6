/*
 * Builds a modal dialog in code for choosing a heading font and a body font, with a live preview
 * and a name field. Two editable combo boxes bind their text two-way to the view model's Heading
 * and Body. Every view-model change re-applies both font families to the sample text blocks, which
 * take their colors from the view model's Basis. Save closes the dialog only when the view model's
 * Result is non-null.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.App.ViewModels.Design;
using NortaRo.Core.Theming;

namespace NortaRo.App.Views;

/// <summary>Fonts-only folder dialog: pick a heading font and a body font from the system fonts.</summary>
public sealed class ThemeFontsWindow : Window
{
    public ThemeFontsDialogViewModel ViewModel { get; }
    public CustomFontSet? Result { get; private set; }

    public TextBlock SampleHeading { get; } = new()
    {
        Text = "Heading", FontSize = 26, TextTrimming = TextTrimming.CharacterEllipsis
    };

    public TextBlock SampleBody { get; } = new()
    {
        Text = "Body text goes here. This is how paragraphs, bullets and captions look in this theme.",
        FontSize = 13, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0)
    };

    public ThemeFontsWindow(ThemeFontsDialogViewModel vm)
    {
        ViewModel = vm;
        ThemeSetDialogParts.Setup(this, vm.Title, vm.Title);

        // Builds one font picker. It is editable so a family outside the installed list can still
        // be typed, and PropertyChanged pushes each keystroke to the view model instead of waiting
        // for focus loss.
        ComboBox FontCombo(string path, string name)
        {
            var combo = new ComboBox
            {
                IsEditable = true,
                IsTextSearchEnabled = true,
                Width = 220,
                ItemsSource = ThemeFontsDialogViewModel.InstalledFonts,
                Margin = new Thickness(0, 2, 0, 8),
            };
            combo.SetBinding(ComboBox.TextProperty,
                new System.Windows.Data.Binding(path) { Source = vm, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            AutomationProperties.SetName(combo, name);
            return combo;
        }

        var pickers = new StackPanel { Margin = new Thickness(0, 0, 16, 0) };
        pickers.Children.Add(ThemeSetDialogParts.Heading("Heading font:"));
        pickers.Children.Add(FontCombo(nameof(ThemeFontsDialogViewModel.Heading), "Heading font"));
        pickers.Children.Add(ThemeSetDialogParts.Heading("Body font:"));
        pickers.Children.Add(FontCombo(nameof(ThemeFontsDialogViewModel.Body), "Body font"));

        // Sample text on a swatch in the folder's own colors.
        var basis = new ThemeResolver(vm.Basis);
        // Maps a theme role to a brush: a color found for the role is copied channel by channel,
        // alpha included, and a missing role falls back to the given color.
        Brush RoleBrush(string role, Color fallback)
        {
            var c = basis.Role(role);
            return c is { } rgba ? new SolidColorBrush(Color.FromArgb(rgba.A, rgba.R, rgba.G, rgba.B)) : new SolidColorBrush(fallback);
        }

        SampleHeading.Foreground = RoleBrush("text", Colors.Black);
        SampleBody.Foreground = RoleBrush("text", Colors.Black);
        var swatch = new StackPanel { Margin = new Thickness(12), Width = 240 };
        swatch.Children.Add(SampleHeading);
        swatch.Children.Add(SampleBody);
        var sample = new StackPanel();
        sample.Children.Add(ThemeSetDialogParts.Heading("Sample"));
        sample.Children.Add(new Border
        {
            Child = swatch, Background = RoleBrush("background", Colors.White),
            BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Color.FromRgb(200, 204, 210)),
            MinHeight = 120
        });

        var content = new StackPanel { Orientation = Orientation.Horizontal };
        content.Children.Add(pickers);
        content.Children.Add(sample);

        var (nameRow, nameBox) = ThemeSetDialogParts.NameRow(vm, nameof(ThemeFontsDialogViewModel.Name));
        var save = ThemeSetDialogParts.Button("Save", "Save", isDefault: true);
        save.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(nameof(ThemeFontsDialogViewModel.CanSave)) { Source = vm });
        save.Click += (_, _) =>
        {
            // Result is stored even when null; a null result leaves the dialog open, while
            // DialogResult = true ends ShowDialog with a true return.
            Result = vm.Result;
            if (Result is not null)
                DialogResult = true;
        };
        var cancel = ThemeSetDialogParts.Button("Cancel", "Cancel", isCancel: true);
        var actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        actions.Children.Add(save);
        actions.Children.Add(cancel);
        // LastChildFill is off so the right-docked buttons keep their natural width instead of
        // stretching over the gap beside the name row.
        var bar = new DockPanel { Margin = new Thickness(0, 12, 0, 0), LastChildFill = false };
        DockPanel.SetDock(actions, Dock.Right);
        bar.Children.Add(nameRow);
        bar.Children.Add(actions);

        Content = new StackPanel
        {
            Margin = new Thickness(14),
            Children = { content, bar }
        };

        // Any property change, not just Heading or Body, refreshes both sample fonts; the direct
        // call makes the swatch match the starting values before any change.
        vm.PropertyChanged += (_, _) => UpdateSample();
        UpdateSample();
        // Selecting the name text on load lets the first keystroke replace it.
        Loaded += (_, _) => { nameBox.Focus(); nameBox.SelectAll(); };
    }

    private void UpdateSample()
    {
        SampleHeading.FontFamily = Family(ViewModel.Heading);
        SampleBody.FontFamily = Family(ViewModel.Body);
    }

    private static FontFamily Family(string name)
    {
        try
        {
            // A null or blank name previews in Segoe UI, so an empty Heading shows the heading
            // sample in Segoe UI while Body keeps its chosen family.
            return new FontFamily(string.IsNullOrWhiteSpace(name) ? "Segoe UI" : name);
        }
        catch (ArgumentException)
        {
            return new FontFamily("Segoe UI");
        }
    }
}
