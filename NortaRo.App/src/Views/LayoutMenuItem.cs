using Fluent;

namespace NortaRo.App.Views;

/// <summary>Home's Layout button: a gallery of every master's layouts. When
/// <see cref="NewSlide"/> is set, the gallery is used to choose a layout without
/// slide-mutating extras.</summary>
public sealed class LayoutMenuItem : MenuItem
{
    public LayoutMenuItem()
    {
        Header = "Layout";
        // A placeholder item lets the menu show its submenu arrow and raise SubmenuOpened; the
        // real entries are built only when it opens.
        Items.Add(new MenuItem { Header = "…" });
        SubmenuOpened += (_, e) =>
        {
            // Nested submenus bubble SubmenuOpened up here, so only this item's own opening
            // rebuilds the gallery.
            if (!ReferenceEquals(e.OriginalSource, this) || DataContext is not ViewModels.MainViewModel vm) return;
            LayoutMenus.Populate(this, vm, NewSlide);
        };
    }

    public bool NewSlide { get; set; }
}
