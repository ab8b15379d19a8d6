using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.Views;

/// <summary>
/// The Properties panel: the selection's title, a search box over its properties and the
/// sections of the current document's <see cref="PropertiesViewModel"/>. It follows the
/// main view model's current document through its DataContext.
/// </summary>
public sealed class PropertiesPanel : UserControl
{
    private readonly StackPanel _sections = new();
    private readonly ConditionalWeakTable<PropertySection, FrameworkElement> _built = new();
    private PropertiesViewModel? _vm;

    public PropertiesPanel()
    {
        // A name scope of its own, so FindName("SearchBox") finds the box.
        NameScope.SetNameScope(this, new NameScope());
        var title = new TextBlock { FontWeight = FontWeights.SemiBold, Margin = new Thickness(8, 6, 8, 0) };
        title.SetBinding(TextBlock.TextProperty, new Binding(nameof(PropertiesViewModel.Title)));
        var subtitle = new TextBlock { Margin = new Thickness(8, 0, 8, 4) };
        subtitle.SetBinding(TextBlock.TextProperty, new Binding(nameof(PropertiesViewModel.Subtitle)));
        subtitle.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        var search = new TextBox { Margin = new Thickness(8, 0, 8, 6) };
        search.SetBinding(TextBox.TextProperty, new Binding(nameof(PropertiesViewModel.SearchText)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        System.Windows.Automation.AutomationProperties.SetName(search, "Search properties");
        RegisterName("SearchBox", search);
        var empty = new TextBlock { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
        empty.SetBinding(TextBlock.TextProperty, new Binding(nameof(PropertiesViewModel.EmptyMessage)));

        var top = new StackPanel { Children = { title, subtitle, search, empty } };
        DockPanel.SetDock(top, Dock.Top);
        var root = new DockPanel { Children = { top, new ScrollViewer { Content = _sections, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } } };
        // The panel sits where the main view model is the DataContext; its content shows the
        // current document's properties.
        root.SetBinding(DataContextProperty, new Binding("Document.Properties"));
        root.DataContextChanged += (_, e) => Attach(e.NewValue as PropertiesViewModel);
        Content = root;
    }

    private void Attach(PropertiesViewModel? vm)
    {
        if (_vm is not null) _vm.PanelSections.CollectionChanged -= OnSectionsChanged;
        _vm = vm;
        if (_vm is not null) _vm.PanelSections.CollectionChanged += OnSectionsChanged;
        Rebuild();
    }

    private void OnSectionsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Rebuild();

    /// <summary>Lays out the sections in order; a section already built keeps its controls.</summary>
    private void Rebuild()
    {
        _sections.Children.Clear();
        if (_vm is null) return;
        foreach (var section in _vm.PanelSections)
        {
            var element = _built.GetValue(section, PropertySheetWindow.Fold);
            _sections.Children.Add(element);
        }
    }
}
