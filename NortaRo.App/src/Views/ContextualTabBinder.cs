using System.Windows;
using System.Windows.Data;
using Fluent;
using NortaRo.App.Tabs;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>Adds the contextual tabs — Picture Format, Media Options and 3D Model for the
/// selection, Question for a question slide — each shown while its condition holds.</summary>
public static class ContextualTabBinder
{
    public static void Install(Ribbon ribbon, MainViewModel vm)
    {
        var selection = ribbon.ContextualGroups.FirstOrDefault(g => Equals(g.Header, "Selection Tools"));
        var question = ribbon.ContextualGroups.FirstOrDefault(g => Equals(g.Header, "Question Tools"));
        Add(ribbon, vm, new PictureFormatTab(), selection, nameof(MainViewModel.IsPictureSelection));
        Add(ribbon, vm, new MediaOptionsTab(), selection, nameof(MainViewModel.IsMediaSelection));
        Add(ribbon, vm, new Model3DFormatTab(), selection, nameof(MainViewModel.IsModel3DSelection));
        Add(ribbon, vm, new QuestionTab(), question, nameof(MainViewModel.HasQuestion));
    }

    private static void Add(Ribbon ribbon, MainViewModel vm, RibbonTabItem tab, RibbonContextualTabGroup? group, string condition)
    {
        tab.Group = group;
        tab.SetBinding(UIElement.VisibilityProperty, new Binding(condition) { Source = vm, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
        ribbon.Tabs.Add(tab);
    }
}
