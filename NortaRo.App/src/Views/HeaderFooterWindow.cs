/*
 * Shows a slide's header and footer settings in a modal form and returns the edited settings
 * together with whether they apply to one slide or to all of them. Pick builds the window from the
 * initial settings, shows it modally and hands back Result only when the dialog closes accepted.
 * Set copies settings into the controls, Read builds new settings from them, and Finish pairs
 * Read's output with the toAll flag. Refresh runs after every check-box or radio change, enabling
 * the date choices, the fixed-date box and the footer box only when their group is on.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NortaRo.App.ViewModels;
using NortaRo.Core.Templates;

namespace NortaRo.App.Views;

/// <summary>The Header and Footer dialog: what a slide shows at its date, number and footer.</summary>
public sealed class HeaderFooterWindow : Window
{
    /// <summary>The chosen settings; after the dialog closes.</summary>
    public HeaderFooterChoice? Result { get; private set; }

    readonly CheckBox _date = new()
    { Content = "Date and time", Margin = new Thickness(0, 4, 0, 2) };
    readonly RadioButton _auto = new()
    { Content = "Update automatically (the learner's date)", GroupName = "date", Margin = new Thickness(20, 2, 0, 2) };
    readonly RadioButton _fixed = new()
    {
        Content = "Fixed", GroupName = "date", VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(20, 2, 8, 2),
    };
    readonly TextBox _fixedText = new() { Width = 220 };
    readonly CheckBox _number = new()
    { Content = "Slide number", Margin = new Thickness(0, 8, 0, 2) };
    readonly CheckBox _footer = new()
    { Content = "Footer", Margin = new Thickness(0, 8, 0, 2) };
    readonly TextBox _footerText = new()
    { Width = 320, Margin = new Thickness(20, 2, 0, 2) };
    readonly CheckBox _notOnTitle = new()
    { Content = "Don't show on title slide", Margin = new Thickness(0, 12, 0, 2) };

    /// <summary>Shows the dialog, starting from the current slide's <paramref name="initial"/>
    /// settings; null when cancelled.</summary>
    public static HeaderFooterChoice? Pick(Window owner, HeaderFooterSettings initial)
    {
        // Returns null on Cancel, Escape or closing the window; either Apply button sets Result
        // before accepting.
        HeaderFooterWindow window = new(initial) { Owner = owner };
        return window.ShowDialog() == true ? window.Result : null;
    }

    public HeaderFooterWindow(HeaderFooterSettings initial)
    {
        Title = "Header and Footer";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        AutomationProperties.SetName(_fixedText, "Fixed date");
        AutomationProperties.SetName(_footerText, "Footer text");

        // The two groups disable their inner controls by state.
        foreach (CheckBox group in new[] { _date, _footer })
        {
            // Both Checked and Unchecked are handled so turning a group off disables its inner
            // controls, not only turning it on.
            group.Checked += (_, _) => Refresh();
            group.Unchecked += (_, _) => Refresh();
        }
        // The radios share the "date" group, so picking one unchecks the other; handling Checked
        // alone is enough to catch every switch.
        _fixed.Checked += (_, _) => Refresh();
        _auto.Checked += (_, _) => Refresh();
        // Runs after the handlers are attached, and Set calls Refresh itself, so the enabled
        // states match the initial settings from the start.
        Set(initial);

        Button applyButton = new()
        {
            Content = "Apply", MinWidth = 90, Margin = new Thickness(0, 0, 8, 0),
            ToolTip = "Change the current slide",
        };
        // As the default button, Enter applies the settings to every slide of the course, not just
        // the current one.
        Button allButton = new()
        {
            Content = "Apply to All", IsDefault = true, MinWidth = 90, Margin = new Thickness(0, 0, 8, 0),
            ToolTip = "Change every slide of the course",
        };
        // Cancel (or Escape) closes without calling Finish, so Result stays null.
        Button cancel = new() { Content = "Cancel", IsCancel = true, MinWidth = 80 };
        applyButton.Click += (_, _) => Finish(toAll: false);
        allButton.Click += (_, _) => Finish(toAll: true);
        StackPanel buttons = Row(applyButton, allButton, cancel);
        buttons.HorizontalAlignment = HorizontalAlignment.Right;
        buttons.Margin = new Thickness(0, 16, 0, 0);

        TextBlock help = new()
        {
            Text = "Slides whose layout has a footer zone show its date, footer and number; other "
                + "slides get small text boxes at the bottom. The date and slide number are "
                + "variable references the course fills in when the slide shows.",
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 420,
            Margin = new Thickness(0, 12, 0, 0),
            Opacity = 0.75,
        };

        StackPanel panel = new() { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock { Text = "Include on slide", FontWeight = FontWeights.SemiBold });
        // The order here is the visual order; the Fixed radio and its text box share one
        // horizontal row.
        foreach (UIElement element in new UIElement[] { _date, _auto, Row(_fixed, _fixedText),
                     _number, _footer, _footerText, _notOnTitle, help, buttons })
        {
            panel.Children.Add(element);
        }
        Content = panel;
    }

    /// <summary>Shows <paramref name="s"/> in the controls, the fixed date defaulting to today.</summary>
    public void Set(HeaderFooterSettings s)
    {
        // Exactly one radio is checked, Fixed when DateFixed is set and Auto otherwise.
        _date.IsChecked = s.Date;
        (s.DateFixed ? _fixed : _auto).IsChecked = true;
        // The saved date is used only when the date is fixed and non-empty; otherwise today's
        // short date in the current culture fills the box, so switching to Fixed starts with a
        // value.
        _fixedText.Text = s.DateFixed && s.FixedDate.Length > 0
            ? s.FixedDate
            : DateTime.Today.ToString("d", System.Globalization.CultureInfo.CurrentCulture);
        _number.IsChecked = s.SlideNumber;
        _footer.IsChecked = s.Footer;
        _footerText.Text = s.FooterText;
        _notOnTitle.IsChecked = s.HideOnTitleSlide;
        Refresh();
    }

    /// <summary>The controls' current settings.</summary>
    public HeaderFooterSettings Read() => new(
        Date: _date.IsChecked == true,
        DateFixed: _fixed.IsChecked == true,
        FixedDate: _fixedText.Text.Trim(),
        SlideNumber: _number.IsChecked == true,
        Footer: _footer.IsChecked == true,
        FooterText: _footerText.Text,
        HideOnTitleSlide: _notOnTitle.IsChecked == true);

    /// <summary>Records the result; to all slides when <paramref name="toAll"/>.</summary>
    public void Finish(bool toAll)
    {
        // FixedDate is trimmed by Read, while the footer text is kept as typed.
        Result = new HeaderFooterChoice(Read(), toAll);
        // Setting DialogResult is only valid on a window shown as a dialog, so Finish can also be
        // called on a hidden window just to fill Result.
        if (IsVisible)
        {
            DialogResult = true;
        }
    }

    void Refresh()
    {
        bool dateOn = _date.IsChecked == true;
        // Both date radios follow the Date check box.
        _auto.IsEnabled = _fixed.IsEnabled = dateOn;
        // The fixed-date box needs both the Date group on and Fixed chosen.
        _fixedText.IsEnabled = dateOn && _fixed.IsChecked == true;
        _footerText.IsEnabled = _footer.IsChecked == true;
    }

    /// <summary>
    /// Lays the given elements side by side in their given order.
    /// </summary>
    static StackPanel Row(params UIElement[] items)
    {
        StackPanel row = new() { Orientation = Orientation.Horizontal };
        foreach (UIElement item in items)
        {
            row.Children.Add(item);
        }
        return row;
    }
}
