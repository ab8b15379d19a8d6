/*
 * Zoom dialog built entirely in code. It has a Fit radio button, one radio button per preset
 * percentage, and a percent box, and it keeps the presets and the box in step in both directions.
 * OK runs Read, which validates the choice. A valid choice is stored in Result and closes the
 * dialog with true, while an invalid one shows a message and keeps the dialog open. Choose lets
 * callers set the same state from code.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>Set an explicit Zoom percentage or return to Fit.</summary>
public sealed class ZoomWindow : Window
{
    /// <summary>
    /// Stays null unless OK accepted a valid choice.
    /// </summary>
    public ZoomChoice? Result { get; private set; }

    /// <summary>
    /// Percent values, one radio button each, listed in this order.
    /// </summary>
    public static readonly double[] Presets = [400, 200, 100, 66, 50, 33];

    /// <summary>
    /// All radio buttons share one parent and no GroupName, so they form one group. Checking a
    /// preset therefore unchecks Fit, which re-enables the percent box.
    /// </summary>
    private readonly RadioButton _fit = new() { Content = "_Fit", Margin = new Thickness(0, 3, 0, 3) };
    private readonly List<(RadioButton Button, double Value)> _presets = [];
    private readonly TextBox _percent = new()
    {
        Width = 64,
        VerticalContentAlignment = VerticalAlignment.Center,
        Margin = new Thickness(6, 0, 4, 0)
    };

    public ZoomWindow(double percent, bool fit)
    {
        Title = "Zoom";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        AutomationProperties.SetAutomationId(this, "ZoomDialog");

        var box = new StackPanel();
        box.Children.Add(new TextBlock
        {
            Text = "Zoom to",
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 4)
        });
        AutomationProperties.SetName(_fit, "Fit");
        box.Children.Add(_fit);
        foreach (var value in Presets)
        {
            var radio = new RadioButton { Content = $"{value:0}%", Margin = new Thickness(0, 3, 0, 3) };
            AutomationProperties.SetName(radio, $"{value:0}%");
            var captured = value;
            radio.Checked += (_, _) => _percent.Text = N(captured);
            _presets.Add((radio, value));
            box.Children.Add(radio);
        }

        _fit.Checked += (_, _) => _percent.IsEnabled = false;
        _fit.Unchecked += (_, _) => _percent.IsEnabled = true;
        // Only reacts while the user is typing in the box. Text written by a preset's Checked
        // handler or by Choose would otherwise feed back into the radio buttons. Typing "50"
        // checks the 50% button, and typing "55" leaves every preset unchecked.
        _percent.TextChanged += (_, _) =>
        {
            if (!_percent.IsKeyboardFocusWithin)
            {
                return;
            }
            foreach (var (radio, value) in _presets)
            {
                radio.IsChecked = Parse(_percent.Text) == value;
            }
        };
        AutomationProperties.SetName(_percent, "Percent");
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
        row.Children.Add(new TextBlock { Text = "Percent:", VerticalAlignment = VerticalAlignment.Center });
        row.Children.Add(_percent);
        row.Children.Add(new TextBlock { Text = "%", VerticalAlignment = VerticalAlignment.Center });

        // The text is written before any radio button is checked. In Fit mode the box therefore
        // still shows the current percent, only disabled.
        _percent.Text = N(percent);
        if (fit)
        {
            _fit.IsChecked = true;
        }
        else
        {
            // A preset within 0.5 of the current value is selected. Checking it rewrites the box,
            // so 66.4 shows as "66".
            var nearest = _presets.FirstOrDefault(item => Math.Abs(item.Value - percent) < 0.5);
            if (nearest.Button is not null)
            {
                nearest.Button.IsChecked = true;
            }
        }

        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80 };
        ok.Click += (_, _) =>
        {
            var choice = Read();
            if (choice is null)
            {
                // The dialog stays open so the value can be corrected.
                MessageBox.Show(this, "Enter a zoom from 10 to 400 percent.", Title);
                return;
            }
            Result = choice;
            DialogResult = true;
        };
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0)
        };
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);

        var root = new StackPanel { Margin = new Thickness(16), MinWidth = 200 };
        root.Children.Add(box);
        root.Children.Add(row);
        root.Children.Add(buttons);
        Content = root;

        // In percent mode the box gets focus with its text selected, so typing replaces the value.
        Loaded += (_, _) =>
        {
            if (fit)
            {
                _fit.Focus();
                return;
            }
            _percent.Focus();
            _percent.SelectAll();
        };
    }

    /// <summary>Converts the selected radio plus percentage box into validated intent.</summary>
    public ZoomChoice? Read() =>
        _fit.IsChecked == true
            ? new ZoomChoice(true, 100)
            : Parse(_percent.Text) is { } percent && percent is >= 10 and <= 400
                ? new ZoomChoice(false, percent)
                : null;

    /// <summary>
    /// Null selects Fit. Any other value unchecks Fit, checks only a preset that matches exactly,
    /// and writes the value into the box.
    /// </summary>
    public void Choose(double? percent)
    {
        if (percent is not { } value)
        {
            _fit.IsChecked = true;
            return;
        }
        _fit.IsChecked = false;
        foreach (var (radio, buttonValue) in _presets)
        {
            radio.IsChecked = buttonValue == value;
        }
        _percent.Text = N(value);
    }

    /// <summary>
    /// Surrounding spaces and trailing percent signs are removed. Invariant culture means "12.5"
    /// parses, while "12,5" fails because thousands separators are not allowed. NaN and infinity
    /// are rejected.
    /// </summary>
    private static double? Parse(string? text) =>
        double.TryParse((text ?? string.Empty).Trim().TrimEnd('%'),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) && double.IsFinite(parsed)
            ? parsed : null;

    /// <summary>
    /// Shows at most one decimal place, so 66.66 becomes "66.7" and 100 becomes "100".
    /// </summary>
    private static string N(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);
}
