using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.Views;

/// <summary>
/// A dialog of property pages: the page list on the left, the selected page's editors on the
/// right. The editors write through to the document as they change, so Close is all it needs.
/// </summary>
public sealed class PropertySheetWindow : Window
{
    private PropertySheetWindow(string title, IReadOnlyList<PropertySection> pages, DocumentViewModel? document, int startAt)
    {
        Title = title;
        Width = 720; Height = 560; MinWidth = 480; MinHeight = 320;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        DataContext = document;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        var page = new ContentControl { Margin = new Thickness(12, 0, 0, 0) };
        var list = new ListBox { ItemsSource = pages, DisplayMemberPath = nameof(PropertySection.Header), MinWidth = 170 };
        list.SelectionChanged += (_, _) => page.Content = list.SelectedItem is PropertySection section
            ? new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = Editors(section) }
            : null;
        // A start page outside the list opens the first page.
        list.SelectedIndex = pages.Count == 0 ? -1 : startAt >= 0 && startAt < pages.Count ? startAt : 0;

        var close = new Button { Content = "Close", IsCancel = true, IsDefault = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
        var root = new DockPanel { Margin = new Thickness(12) };
        DockPanel.SetDock(close, Dock.Bottom);
        DockPanel.SetDock(list, Dock.Left);
        root.Children.Add(close);
        root.Children.Add(list);
        root.Children.Add(page);
        Content = root;
    }

    /// <summary>Shows the pages modally, opening at <paramref name="startAt"/>.</summary>
    public static void Show(Window owner, string title, IReadOnlyList<PropertySection> pages, DocumentViewModel? document, int startAt = 0)
        => new PropertySheetWindow(title, pages, document, startAt) { Owner = owner }.ShowDialog();

    /// <summary>The editors of one section, one under another, rebuilt when its editors change.</summary>
    internal static FrameworkElement Editors(PropertySection section)
    {
        var group = new Fluent.RibbonGroupBox();
        void Build()
        {
            group.Items.Clear();
            foreach (var editor in section.Editors) RibbonSectionHost.AddEditor(group, editor, section.Icon);
        }
        Build();
        section.Editors.CollectionChanged += (_, _) => Build();
        return group;
    }

    /// <summary>A section as a titled fold holding its editors; hidden while the section is.</summary>
    internal static FrameworkElement Fold(PropertySection section)
    {
        var fold = new Expander { Header = section.Header, Content = Editors(section), Margin = new Thickness(0, 0, 0, 4) };
        fold.SetBinding(Expander.IsExpandedProperty, new Binding(nameof(PropertySection.IsExpanded)) { Source = section, Mode = BindingMode.TwoWay });
        fold.SetBinding(VisibilityProperty, new Binding(nameof(PropertySection.IsVisible)) { Source = section, Converter = new BooleanToVisibilityConverter() });
        return fold;
    }
}
