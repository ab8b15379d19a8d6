/*
 * Builds a modal dialog, entirely in code, that lists the view model's Rows in a read-only grid
 * with four text columns. A wrapped note sits at the top, and a bottom bar holds Close, two
 * command buttons and a live summary line. The grid's selection is bound both ways to SelectedRow,
 * so the view model always knows which row is current. Double-clicking the grid runs the same
 * choose-file command as the button. The static Show method builds the window, attaches an owner
 * when it can and blocks until the dialog closes.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>Every picture with text in it, narration track and video in the
/// project, with the file it uses (source or a translated variant) and what
/// it gets for the chosen language.</summary>
public sealed class LanguageMediaWindow : Window
{
    public LanguageMediaWindow(LanguageMediaViewModel vm)
    {
        // The DataContext is set first because the Summary and SelectedRow bindings below name no
        // source and resolve against it.
        DataContext = vm;
        Title = vm.Title;
        Width = 760;
        Height = 460;
        MinWidth = 480;
        MinHeight = 300;
        // CenterOwner relies on Owner, which Show sets only when the main window is visible.
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        ResizeMode = ResizeMode.CanResizeWithGrip;
        // A resource reference, not a one-time lookup, lets the background follow later changes to
        // the brush resource.
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        var dock = new DockPanel { Margin = new Thickness(12) };
        var note = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8),
            Text = "Pictures with text in them, narration and videos can have their own version in "
                 + "this language. The course shows that file whenever it runs in the language "
                 + "(preview, language view and every published package). Captions come from the "
                 + "media's caption tracks."
        };
        // Children are docked top and bottom before the grid is added, so the grid, as the last
        // child, fills the space left over.
        DockPanel.SetDock(note, Dock.Top);
        dock.Children.Add(note);

        var bottom = new DockPanel { Margin = new Thickness(0, 10, 0, 0) };
        var close = new Button
        {
            Content = "Close",
            IsCancel = true,
            MinWidth = 80,
            Padding = new Thickness(10, 3, 10, 3)
        };
        close.Click += (_, _) => Close();
        // Docking Close to the right lets the action buttons and summary take the rest of the bar
        // from the left.
        DockPanel.SetDock(close, Dock.Right);
        bottom.Children.Add(close);
        var actions = new StackPanel { Orientation = Orientation.Horizontal };
        actions.Children.Add(
            Btn("Choose File...", "Icon.LanguageMedia", vm.ChooseFileCommand, "Pick the file this language uses instead of the selected media"));
        actions.Children.Add(
            Btn("Use Original", "Icon.Undo", vm.UseOriginalCommand, "Use the source-language file again in this language"));
        var summary = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
        summary.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(vm.Summary)));
        summary.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        actions.Children.Add(summary);
        bottom.Children.Add(actions);
        DockPanel.SetDock(bottom, Dock.Bottom);
        dock.Children.Add(bottom);

        var grid = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            IsReadOnly = true,
            RowHeaderWidth = 0,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            SelectionMode = DataGridSelectionMode.Single,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            ItemsSource = vm.Rows
        };
        AutomationProperties.SetName(grid, "Language media");
        // Two-way binding writes the user's pick back to SelectedRow and also moves the grid
        // selection when the view model changes it.
        grid.SetBinding(Selector.SelectedItemProperty,
            new System.Windows.Data.Binding(nameof(vm.SelectedRow)) { Mode = System.Windows.Data.BindingMode.TwoWay });

        // Double-click: open the file picker.
        grid.MouseDoubleClick += (_, _) =>
        {
            // MouseDoubleClick fires for any double-click inside the grid, headers and blank space
            // included. The CanExecute check keeps it from running the command while the command
            // is disabled.
            if (vm.ChooseFileCommand.CanExecute(null)) vm.ChooseFileCommand.Execute(null);
        };
        // A single TextBlock style is shared by all four columns, so long text wraps inside its
        // cell instead of being clipped.
        var cellStyle = new Style(typeof(TextBlock));
        cellStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
        cellStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(4, 2, 4, 2)));
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Media",
            Width = 170,
            Binding = new System.Windows.Data.Binding(nameof(LanguageMediaRow.Name)),
            ElementStyle = cellStyle
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Kind",
            Width = 70,
            Binding = new System.Windows.Data.Binding(nameof(LanguageMediaRow.KindText)),
            ElementStyle = cellStyle
        });
        // The star width takes whatever is left after the fixed columns (170 + 70 + 180 = 420
        // pixels).
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Used in",
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            Binding = new System.Windows.Data.Binding(nameof(LanguageMediaRow.Where)),
            ElementStyle = cellStyle
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "In this language",
            Width = 180,
            Binding = new System.Windows.Data.Binding(nameof(LanguageMediaRow.VariantText)),
            ElementStyle = cellStyle
        });
        dock.Children.Add(grid);

        Content = dock;
    }

    /// <summary>Ribbon-style button: small icon before the text, a
    /// tooltip and an automation name.</summary>
    private static Button Btn(string text, string icon, System.Windows.Input.ICommand cmd, string tip)
    {
        // The icon is looked up by resource key at runtime, so a missing key just leaves the image
        // empty.
        var img = new Image
        {
            Width = 16,
            Height = 16,
            Margin = new Thickness(0, 0, 5, 0)
        };
        img.SetResourceReference(Image.SourceProperty, icon);
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(img);
        panel.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        var button = new Button
        {
            Content = panel,
            Command = cmd,
            Margin = new Thickness(0, 0, 6, 0),
            Padding = new Thickness(8, 2, 10, 2),
            ToolTip = tip
        };
        // The button's content is a panel rather than a string, so screen readers get the plain
        // text from this name.
        AutomationProperties.SetName(button, text);
        return button;
    }

    /// <summary>Shows the window modally, owned by the main window while it is visible.</summary>
    public static void Show(LanguageMediaViewModel vm)
    {
        var window = new LanguageMediaWindow(vm);
        // Application.Current can be null, and then owner is null as well.
        var owner = Application.Current?.MainWindow;
        // An owner is attached only while the main window is visible; WPF rejects an owner window
        // that has never been shown.
        window.Owner = owner is { IsVisible: true } ? owner : null;
        window.ShowDialog();
    }
}
