/*
 * Builds the Insert Slides from Template dialog in code around an InsertFromTemplateViewModel. The
 * user picks a template, ticks sample slides grouped by kind, and chooses whether inserted slides
 * keep this project's design or bring the template's. Insert runs vm.Insert through the shared
 * TemplateDialogs button row. Whenever the sample list changes, the window renders a small
 * thumbnail for every sample from the package's default variant.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Templates;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.App.Views;

internal sealed class InsertFromTemplateWindow : Window
{
    public InsertFromTemplateWindow(MainViewModel main)
    {
        var vm = new InsertFromTemplateViewModel(() => main.Document, main.TemplateLibrary);
        this.Title = "Insert Slides from Template"; this.Width = 760; this.Height = 620;
        this.MinWidth = 560; this.MinHeight = 420;
        this.WindowStartupLocation = WindowStartupLocation.CenterOwner; this.ShowInTaskbar = false;
        this.SetResourceReference(Window.BackgroundProperty, "PaneBackgroundBrush");
        this.SetResourceReference(Window.ForegroundProperty, "TextPrimaryBrush");
        this.DataContext = vm;
        AutomationProperties.SetName(this, "Insert Slides from Template");

        var root = new DockPanel { Margin = new Thickness(16) };
        var buttons = TemplateDialogs.Buttons(this, "Insert", vm.Insert);
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);

        var design = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        var current = new RadioButton { Content = "Keep current design  (slides use the closest layout of this project)", GroupName = "Design" };
        var source = new RadioButton { Content = "Keep source design  (adds the template's theme and masters)", GroupName = "Design", Margin = new Thickness(0, 3, 0, 0) };
        // Only the first radio button is bound; the second takes its start state from the view
        // model once, and its Checked handler writes false back, while the shared GroupName
        // unchecks the other button whenever one is checked.
        current.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("KeepCurrentDesign") { Mode = System.Windows.Data.BindingMode.TwoWay });
        source.IsChecked = !vm.KeepCurrentDesign;
        source.Checked += (_, _) => vm.KeepCurrentDesign = false;
        current.Checked += (_, _) => vm.KeepCurrentDesign = true;
        design.Children.Add(current);
        design.Children.Add(source);
        DockPanel.SetDock(design, Dock.Bottom);
        root.Children.Add(design);

        var top = new StackPanel();
        top.Children.Add(TemplateDialogs.Label("Template"));
        var templateBox = new ComboBox { ItemsSource = vm.Templates, DisplayMemberPath = "Name" };
        templateBox.SetBinding(Selector.SelectedItemProperty, new System.Windows.Data.Binding("Template") { Mode = System.Windows.Data.BindingMode.TwoWay });
        AutomationProperties.SetName(templateBox, "Template");
        top.Children.Add(templateBox);
        top.Children.Add(TemplateDialogs.Label("Slides", 8));
        DockPanel.SetDock(top, Dock.Top);
        root.Children.Add(top);

        // Wrapping the samples in their default collection view allows grouping by Kind without
        // changing the view model's collection; the group header's Name is the group's Kind value.
        var list = new ListBox { ItemsSource = CollectionViewSource.GetDefaultView(vm.Samples), BorderThickness = new Thickness(0), Background = Brushes.Transparent };
        ((System.ComponentModel.ICollectionView)list.ItemsSource).GroupDescriptions.Add(new PropertyGroupDescription("Kind"));
        list.GroupStyle.Add(new GroupStyle { HeaderTemplate = (System.Windows.DataTemplate)System.Windows.Markup.XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><TextBlock Text='{Binding Name}' FontWeight='SemiBold' Margin='0,8,0,2'/></DataTemplate>") });
        list.ItemTemplate = (System.Windows.DataTemplate)System.Windows.Markup.XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<CheckBox IsChecked='{Binding IsSelected, Mode=TwoWay}' Margin='0,2'><StackPanel Orientation='Horizontal'>" +
            "<Image Source='{Binding Thumbnail}' Width='96' Height='54' Margin='0,0,8,0'/>" +
            "<TextBlock Text='{Binding Name}' VerticalAlignment='Center'/></StackPanel></CheckBox></DataTemplate>");
        list.ItemContainerStyle = null;
        AutomationProperties.SetName(list, "Sample slides");
        // Added last, the list fills the space between the template picker above and the design
        // choice and buttons below.
        root.Children.Add(list);
        this.Content = root;

        // Each CollectionChanged event starts a full pass over the samples; ToList takes a
        // snapshot so the collection can change during an await without breaking the loop, and a
        // null package ends the handler at once.
        vm.Samples.CollectionChanged += async (_, _) =>
        {
            var package = vm.Package;
            if (package is null) return;
            var variant = TemplateService.DefaultVariant(package);
            foreach (var sample in vm.Samples.ToList())
            {
                try
                {
                    // 96 by 54 matches the Image size in the item template; an
                    // InvalidOperationException skips only that sample, leaving its Thumbnail
                    // unchanged, and the loop goes on.
                    sample.Thumbnail = await main.TemplateThumbnails.SampleAsync(
                        package, variant, sample.Index, Breakpoint.Small, 96, 54);
                }
                catch (InvalidOperationException) { }
            }
        };
    }
}
