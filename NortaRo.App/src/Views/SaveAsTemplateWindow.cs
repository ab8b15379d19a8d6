/*
 * Builds the Save as Template dialog in code around a SaveAsTemplateViewModel: text fields for the
 * template's metadata, checklists of masters and sample slides, and options for stripping triggers
 * and including media. Save calls vm.Save and, only when it returns non-null, refreshes the main
 * template gallery and puts the result into the status text. The view model's Result message is
 * shown just above the buttons.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Templates;

namespace NortaRo.App.Views;

internal sealed class SaveAsTemplateWindow : Window
{
    public SaveAsTemplateWindow(MainViewModel main)
    {
        var vm = new SaveAsTemplateViewModel(() => main.Document, main.TemplateLibrary);
        this.Title = "Save as Template"; this.Width = 640; this.Height = 720;
        this.MinWidth = 520; this.MinHeight = 480;
        this.WindowStartupLocation = WindowStartupLocation.CenterOwner; this.ShowInTaskbar = false;
        this.SetResourceReference(Window.BackgroundProperty, "PaneBackgroundBrush");
        this.SetResourceReference(Window.ForegroundProperty, "TextPrimaryBrush");
        this.DataContext = vm;
        AutomationProperties.SetName(this, "Save as Template");

        var root = new DockPanel { Margin = new Thickness(16) };
        var result = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        result.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Result"));
        DockPanel.SetDock(result, Dock.Bottom);
        // The callback returns false when vm.Save yields null and true after a save; the status
        // text falls back to a fixed message if Result is null.
        var buttons = TemplateDialogs.Buttons(this, "Save", () =>
        {
            var saved = vm.Save();
            if (saved is null) return false;
            main.TemplateGallery.Refresh();
            main.StatusText = vm.Result ?? "Template saved";
            return true;
        });
        DockPanel.SetDock(buttons, Dock.Bottom);
        // The buttons are added before result so the result text docks just above them; the scroll
        // viewer added last fills the rest.
        root.Children.Add(buttons);
        root.Children.Add(result);

        var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var p = new StackPanel();
        // Adds a label and a TextBox to p, bound TwoWay with PropertyChanged as trigger so the
        // view model sees every keystroke rather than only on focus loss; multi enables Enter for
        // new lines, wrapping and a 54 px minimum height.
        TextBox Text(string label, string prop, bool multi = false)
        {
            p.Children.Add(TemplateDialogs.Label(label, 8));
            var box = new TextBox { AcceptsReturn = multi, TextWrapping = multi ? TextWrapping.Wrap : TextWrapping.NoWrap, MinHeight = multi ? 54 : 0, Padding = new Thickness(5, 3, 5, 3) };
            box.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(prop) { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            AutomationProperties.SetName(box, label);
            p.Children.Add(box);
            return box;
        }
        Text("Name", "Name");
        Text("Description", "Description", multi: true);
        // The window does no comma splitting; the whole text is bound as one string.
        Text("Categories (comma separated, for example Education, Business)", "Categories");
        Text("Tags (comma separated)", "Tags");
        Text("Author", "Author");
        Text("License", "License");
        p.Children.Add(TemplateDialogs.Label("Masters to include", 8));
        p.Children.Add(Checks(vm.Masters));
        p.Children.Add(TemplateDialogs.Label("Slides to include as samples (responsive slides only)", 8));
        // The slide list gets its own scroll viewer capped at 150 px so a long deck does not
        // stretch the outer page and push the options far down.
        p.Children.Add(new ScrollViewer { MaxHeight = 150, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = Checks(vm.Slides) });

        var strip = new CheckBox { Content = "Remove triggers and JavaScript from the samples", Margin = new Thickness(0, 10, 0, 0) };
        var media = new CheckBox { Content = "Include audio and video (can make the template large)", Margin = new Thickness(0, 3, 0, 0) };
        strip.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("StripTriggers") { Mode = System.Windows.Data.BindingMode.TwoWay });
        media.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("IncludeMedia") { Mode = System.Windows.Data.BindingMode.TwoWay });
        p.Children.Add(strip);
        p.Children.Add(media);
        p.Children.Add(new TextBlock { Text = "Fixed (non responsive) layouts and slides are skipped: templates are responsive only.", Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap, Opacity = 0.75 });
        scroll.Content = p;
        root.Children.Add(scroll);
        this.Content = root;
    }

    /// <summary>
    /// Builds a checklist whose rows bind IsSelected TwoWay plus Name and Detail from each
    /// SaveItemViewModel; the same template serves both masters and slides.
    /// </summary>
    private static ItemsControl Checks(ObservableCollection<SaveItemViewModel> items) =>
        new() { ItemsSource = items, ItemTemplate = (System.Windows.DataTemplate)System.Windows.Markup.XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<CheckBox IsChecked='{Binding IsSelected, Mode=TwoWay}' Margin='0,2'><StackPanel Orientation='Horizontal'>" +
            "<TextBlock Text='{Binding Name}'/><TextBlock Text='{Binding Detail}' Margin='8,0,0,0' Opacity='0.65'/></StackPanel></CheckBox></DataTemplate>") };
}
