using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>Picks the slides of another project to insert, and whether they keep their own design.</summary>
public static class InsertFromProjectWindow
{
    /// <summary>The picked slides in project order; null when cancelled.</summary>
    public static SlidePick? Pick(Window owner, Project source)
    {
        var slides = source.AllSlides().ToList();
        var list = new ListBox { SelectionMode = SelectionMode.Multiple, DisplayMemberPath = nameof(Slide.Name), ItemsSource = slides };
        list.SelectAll();
        var keep = new CheckBox { Content = "Keep source design", Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(keep, Dock.Bottom);
        var body = new DockPanel { Children = { keep, list } };
        if (!DialogShell.Run(owner, "Insert Slides from Project", body, okText: "Insert")) return null;
        var picked = list.SelectedItems.OfType<Slide>().ToHashSet();
        return new SlidePick(slides.Where(picked.Contains).Select(s => s.Id).ToList(), keep.IsChecked == true);
    }
}
