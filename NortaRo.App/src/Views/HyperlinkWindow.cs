/*
 * Edits one hyperlink through a HyperlinkEditorViewModel that is the window's DataContext: each
 * input two-way binds to a view-model property, so the view model holds the values, the validation
 * and the outcome. Show builds the window, shows it modally and returns true when OK or Remove
 * Hyperlink closes it; the caller then reads the view model. The "Link to" combo box writes
 * KindValue, and each of the four target editors, stacked in one grid cell, binds its visibility
 * to KindValue through KindVisibility so only the editor for the chosen kind appears. IsValid
 * enables OK, and Error is shown beneath the fields.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using NortaRo.App.ViewModels.Content;

namespace NortaRo.App.Views;

/// <summary>
/// The Insert/Edit Hyperlink dialog: a target that is a web address, another slide, an email
/// message or a course resource. The target shown follows the chosen kind; OK records the link,
/// Remove (edit mode) clears it, Cancel leaves the text as it was. Input validation lives in the
/// view model.
/// </summary>
public sealed class HyperlinkWindow : Window
{
    HyperlinkWindow(HyperlinkEditorViewModel vm)
    {
        DataContext = vm;
        // CanRemove decides both the title and whether the Remove Hyperlink button is added.
        Title = vm.CanRemove ? "Edit Hyperlink" : "Insert Hyperlink";
        SizeToContent = SizeToContent.Height;
        Width = 460;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        StackPanel panel = new() { Margin = new Thickness(14) };

        // The text to show: editable, or only named when it can't be edited.
        TextBox? messageBox = vm.CanEditText ? Text("Text", "LinkText") : null;
        if (messageBox is not null)
        {
            panel.Children.Add(Row("Text to show", messageBox));
        }
        else
        {
            // When the text can't be edited, long text is cut to 60 characters, the full text
            // staying in the tooltip.
            panel.Children.Add(Row("Linking", new TextBlock
            {
                Text = Shorten(vm.Text), TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = vm.Text,
            }));
        }

        // The items of Kinds are shown by their Label, while their Value is what is written to
        // KindValue.
        ComboBox kindBox = new() { ItemsSource = HyperlinkEditorViewModel.Kinds, DisplayMemberPath = "Label",
            SelectedValuePath = "Value" };
        kindBox.SetBinding(Selector.SelectedValueProperty, new Binding(nameof(HyperlinkEditorViewModel.KindValue))
        {
            Mode = BindingMode.TwoWay,
        });
        AutomationProperties.SetAutomationId(kindBox, "LinkKind");
        panel.Children.Add(Row("Link to", kindBox));

        TextBox address = Text(nameof(HyperlinkEditorViewModel.Address), "LinkAddress");
        TextBox email = Text(nameof(HyperlinkEditorViewModel.Email), "LinkEmail");
        AutomationProperties.SetName(address, "Web address");
        AutomationProperties.SetName(email, "Email address");
        AutomationProperties.SetName(kindBox, "Link to");
        ComboBox slideBox = Choice(vm.Slides, nameof(HyperlinkEditorViewModel.SlideId), "LinkSlide");
        ComboBox resourceBox = Choice(vm.Resources, nameof(HyperlinkEditorViewModel.ResourceId), "LinkResource");
        AutomationProperties.SetName(slideBox, "Slide");
        AutomationProperties.SetName(resourceBox, "Resource");

        // All four editors occupy the same grid cell; collapsed ones take no space, so the row
        // shows only the active one, and none when KindValue matches no kind.
        Grid target = new();
        (FrameworkElement element, string kind)[] tabs =
        {
            (address, "Web"), (email, "Email"),
            (slideBox, "Slide"), (resourceBox, "Resource"),
        };
        foreach ((FrameworkElement element, string kind) in tabs)
        {
            element.SetBinding(VisibilityProperty, new Binding(nameof(HyperlinkEditorViewModel.KindValue))
            {
                Converter = new KindVisibility(kind),
            });
            target.Children.Add(element);
        }
        panel.Children.Add(Row("Target", target));

        panel.Children.Add(Row("Tooltip", Text(nameof(HyperlinkEditorViewModel.Tooltip), "LinkTooltip",
            placeholder: "Shown on hover and read by screen readers")));

        CheckBox newWindow = new() { Content = "Open in a new window" };
        newWindow.SetBinding(ToggleButton.IsCheckedProperty,
            new Binding(nameof(HyperlinkEditorViewModel.NewWindow)) { Mode = BindingMode.TwoWay });
        // The new-window check box is greyed out whenever the view model says the window choice
        // doesn't apply.
        newWindow.SetBinding(IsEnabledProperty, new Binding(nameof(HyperlinkEditorViewModel.CanChooseWindow)));
        AutomationProperties.SetAutomationId(newWindow, "LinkNewWindow");
        panel.Children.Add(Row(string.Empty, newWindow));

        TextBlock error = new()
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brushes.Firebrick,
            Margin = new Thickness(0, 6, 0, 0),
        };
        error.SetBinding(TextBlock.TextProperty, new Binding(nameof(HyperlinkEditorViewModel.Error)));
        panel.Children.Add(error);

        Button ok = new() { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        // OK stays disabled until the view model is valid, so neither a click nor Enter can accept
        // an invalid link.
        ok.SetBinding(IsEnabledProperty, new Binding(nameof(HyperlinkEditorViewModel.IsValid)));
        ok.Click += (_, _) => DialogResult = true;
        Button cancel = new() { Content = "Cancel", IsCancel = true, MinWidth = 80 };

        StackPanel buttons = new()
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0),
        };
        if (vm.CanRemove)
        {
            Button remove = new()
            {
                Content = "Remove Hyperlink", Margin = new Thickness(0, 0, 16, 0),
                Padding = new Thickness(8, 0, 8, 0),
            };
            remove.Click += (_, _) =>
            {
                // The flag is set before DialogResult, because setting DialogResult closes the
                // dialog and Show returns true for Remove as well as OK; the caller tells them
                // apart by RemoveRequested.
                vm.RemoveRequested = true;
                DialogResult = true;
            };
            buttons.Children.Add(remove);
        }
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        panel.Children.Add(buttons);
        Content = panel;

        // Focus starts in the link text when it is editable, otherwise in the web address box.
        Loaded += (_, _) => (messageBox ?? address).Focus();
    }

    /// <summary>Shows the dialog modally (owned by the main window) and returns whether it was
    /// accepted; the view model then carries the result.</summary>
    public static bool Show(HyperlinkEditorViewModel vm)
    {
        HyperlinkWindow window = new(vm) { Owner = Application.Current?.MainWindow };
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// Text of 60 characters or fewer is kept whole; longer text keeps its first 57 characters plus
    /// "...", e.g. 100 characters become 60.
    /// </summary>
    static string Shorten(string text) =>
        text.Length <= 60 ? text : string.Concat(text.AsSpan(0, 57), "...");

    /// <summary>
    /// The caption sits in a fixed 96-pixel column and the control fills the rest, so captions line
    /// up from row to row.
    /// </summary>
    static FrameworkElement Row(string caption, FrameworkElement control)
    {
        Grid grid = new() { Margin = new Thickness(0, 3, 0, 3) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(96) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.Children.Add(new TextBlock { Text = caption, VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(control, 1);
        grid.Children.Add(control);
        return grid;
    }

    /// <summary>
    /// PropertyChanged pushes every keystroke to the view model, so IsValid and Error update while
    /// typing instead of on losing focus.
    /// </summary>
    static TextBox Text(string path, string id, string? placeholder = null)
    {
        TextBox box = new() { Padding = new Thickness(3), ToolTip = placeholder };
        box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        AutomationProperties.SetAutomationId(box, id);
        return box;
    }

    /// <summary>
    /// Shows each choice's Label and binds its Value to the given view-model property.
    /// </summary>
    static ComboBox Choice(IReadOnlyList<LinkChoice> items, string path, string id)
    {
        ComboBox box = new() { ItemsSource = items, DisplayMemberPath = "Label", SelectedValuePath = "Value" };
        box.SetBinding(Selector.SelectedValueProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        AutomationProperties.SetAutomationId(box, id);
        return box;
    }

    /// <summary>Collapses the element unless the chosen kind is its own.</summary>
    sealed class KindVisibility(string kind) : IValueConverter
    {
        /// <summary>
        /// Compares ordinally, so case must match exactly; a null or non-string value collapses the
        /// element.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            string.Equals(value as string, kind, StringComparison.Ordinal) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The visibility bindings only flow from the view model, so this is never needed and
        /// throws.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
