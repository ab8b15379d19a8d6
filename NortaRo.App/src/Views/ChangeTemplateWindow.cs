/*
 * Builds the Change Template dialog in code around a ChangeTemplateViewModel, which holds all
 * state, while the window creates controls and binds them to view-model properties by name. A
 * mistyped or renamed property therefore fails silently instead of throwing. At the top the user
 * picks a template and variant. The middle shows one row per current layout, with a selectable new
 * layout. Below come the content that will become free objects, the notes, a summary and the
 * options. Apply runs vm.Apply through the shared TemplateDialogs button row and stays disabled
 * until the view model reports CanApply.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Templates;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

internal sealed class ChangeTemplateWindow : Window
{
    public ChangeTemplateWindow(MainViewModel main)
    {
        // Passes a getter instead of the document itself, so the view model reads main.Document
        // each time it calls it, not only once when the dialog is built.
        var vm = new ChangeTemplateViewModel(() => main.Document, main.TemplateLibrary);
        this.Title = "Change Template"; this.Width = 860; this.Height = 700;
        this.MinWidth = 640; this.MinHeight = 480;
        this.WindowStartupLocation = WindowStartupLocation.CenterOwner; this.ShowInTaskbar = false;
        this.SetResourceReference(Window.BackgroundProperty, "PaneBackgroundBrush");
        this.SetResourceReference(Window.ForegroundProperty, "TextPrimaryBrush");
        this.DataContext = vm;
        AutomationProperties.SetName(this, "Change Template");

        var root = new DockPanel { Margin = new Thickness(16) };
        // TemplateDialogs.Buttons returns the button row with its primary button in Tag; the cast
        // below relies on that and fails if Tag holds no Button.
        var buttons = TemplateDialogs.Buttons(this, "Apply", () => vm.Apply());
        var apply = (Button)buttons.Tag!;
        // Any property change, whatever its name, re-reads CanApply; with the next line this keeps
        // Apply off until the view model first raises PropertyChanged with CanApply true.
        vm.PropertyChanged += (_, _) => apply.IsEnabled = vm.CanApply;
        apply.IsEnabled = false;
        // Bottom-docked children stack upward in the order added, so the buttons sit lowest, then
        // the options, then the summary, and the body added last fills what remains.
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);

        var pick = new Grid();
        pick.ColumnDefinitions.Add(new ColumnDefinition());
        pick.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
        pick.ColumnDefinitions.Add(new ColumnDefinition());

        var left = new StackPanel();
        left.Children.Add(TemplateDialogs.Label("New template"));
        var template = new ComboBox { ItemsSource = vm.Templates, DisplayMemberPath = "Name" };
        template.SetBinding(Selector.SelectedItemProperty, new System.Windows.Data.Binding("Template") { Mode = System.Windows.Data.BindingMode.TwoWay });
        AutomationProperties.SetName(template, "New template");
        left.Children.Add(template);
        var right = new StackPanel();
        right.Children.Add(TemplateDialogs.Label("Variant"));
        var variant = new ComboBox { ItemsSource = vm.Variants, DisplayMemberPath = "Name" };
        variant.SetBinding(Selector.SelectedItemProperty, new System.Windows.Data.Binding("Variant") { Mode = System.Windows.Data.BindingMode.TwoWay });
        AutomationProperties.SetName(variant, "Variant");
        right.Children.Add(variant);
        Grid.SetColumn(right, 2);
        pick.Children.Add(left);
        pick.Children.Add(right);
        DockPanel.SetDock(pick, Dock.Top);
        root.Children.Add(pick);

        var options = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        var legacy = new CheckBox { Content = "Also give slides without a layout the new design (fixed slides stay as they are)" };
        legacy.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("IncludeLegacy") { Mode = System.Windows.Data.BindingMode.TwoWay });
        var remove = new CheckBox { Content = "Remove the old masters when nothing uses them", Margin = new Thickness(0, 3, 0, 0) };
        remove.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("RemoveOldMasters") { Mode = System.Windows.Data.BindingMode.TwoWay });
        options.Children.Add(legacy);
        options.Children.Add(remove);
        DockPanel.SetDock(options, Dock.Bottom);
        root.Children.Add(options);

        var summary = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0), FontWeight = FontWeights.SemiBold };
        summary.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Summary"));
        DockPanel.SetDock(summary, Dock.Bottom);
        root.Children.Add(summary);

        var body = new Grid { Margin = new Thickness(0, 8, 0, 0) };
        // The table and the details share the height 3:2, so with 400 px left the layout rows get
        // 240 px and the details 160 px.
        body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
        body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

        var header = new Grid { Margin = new Thickness(0, 0, 0, 2) };
        // These widths must match the row template below (220, 90, 260 and a star column) or
        // headers drift out of line with the cells; 0 marks the star column.
        var widths = new[] { 220d, 90d, 260d, 0 }; // 0 = Star for the last column
        foreach (var width in widths)
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = width == 0 ? new GridLength(1, GridUnitType.Star) : new GridLength(width) });
        var headers = new[] { "Current layout", "Used by", "New layout", "How it was chosen" };
        for (var i = 0; i < 4; i++)
        {
            // FindResource throws if no SecondaryText style is reachable from this window, so that
            // resource must exist before the dialog is constructed.
            var h = new TextBlock { Text = headers[i], FontWeight = FontWeights.SemiBold, Style = (System.Windows.Style)FindResource("SecondaryText") };
            Grid.SetColumn(h, i);
            header.Children.Add(h);
        }
        var rows = new ItemsControl { ItemsSource = vm.Rows };
        // The row template is parsed from XAML at runtime; each row binds OldName, Count, Targets,
        // SelectedTarget and Method, and the ComboBox writes the user's pick back TwoWay to that
        // row item.
        rows.ItemTemplate = (System.Windows.DataTemplate)System.Windows.Markup.XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<Grid Margin='0,2'><Grid.ColumnDefinitions><ColumnDefinition Width='220'/><ColumnDefinition Width='90'/><ColumnDefinition Width='260'/><ColumnDefinition Width='*'/></Grid.ColumnDefinitions>" +
            "<TextBlock Text='{Binding OldName}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/>" +
            "<TextBlock Grid.Column='1' Text='{Binding Count}' VerticalAlignment='Center'/>" +
            "<ComboBox Grid.Column='2' ItemsSource='{Binding Targets}' DisplayMemberPath='Name' SelectedItem='{Binding SelectedTarget, Mode=TwoWay}' Margin='0,0,8,0' IsEditable='False'/>" +
            "<TextBlock Grid.Column='3' Text='{Binding Method}' VerticalAlignment='Center' Opacity='0.8'/>" +
            "</Grid></DataTemplate>");
        var rowPanel = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        rowPanel.Children.Add(header);
        // The header sits outside the ScrollViewer so the column titles stay visible while the
        // rows scroll.
        rowPanel.Children.Add(new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        body.Children.Add(rowPanel);

        var details = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 8, 0, 0) };
        var extra = new StackPanel();
        extra.Children.Add(TemplateDialogs.Label("Content that will become a free object (nothing is deleted)"));
        // No item template is set, so each unmapped entry and each note is shown as its ToString
        // text.
        extra.Children.Add(new ItemsControl { ItemsSource = vm.Unmapped });
        extra.Children.Add(TemplateDialogs.Label("Notes", 8));
        extra.Children.Add(new ItemsControl { ItemsSource = vm.Notes });
        details.Content = extra;
        Grid.SetRow(details, 1);
        body.Children.Add(details);

        root.Children.Add(body);
        this.Content = root;
    }
}
