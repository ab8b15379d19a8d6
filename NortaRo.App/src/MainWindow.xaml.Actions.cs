using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fluent;
using NortaRo.App.ViewModels;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App;

/// <summary>
/// Canvas menus built from the selection: button sets, linked objects and
/// the content a new structure cell can take.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Rebuilds the Button Set submenu: None, each set on the slide and a new
    /// set, with the selection's shared set checked.
    /// </summary>
    private void UpdateButtonSetMenu()
    {
        var doc = _vm.Document;
        // With no document this is an empty list, so joinable is false and the submenu is hidden.
        var objs = doc is null ? new List<SlideObject>() : doc.Selection.Items.ToList();
        var slide = doc?.CurrentSlide;
        ButtonSetMenuItem.Items.Clear();
        // The submenu shows only when there is a slide and every selected object can join a button
        // set.
        bool joinable = slide is not null && objs.Count > 0 && objs.All(NortaRo.Core.Interactions.ButtonSets.CanJoin);
        ButtonSetMenuItem.Visibility = joinable ? Visibility.Visible : Visibility.Collapsed;
        if (!joinable)
        {
            return;
        }

        var active = objs.Select(o => o.ButtonSet).Distinct(StringComparer.Ordinal).ToList();
        // The value "\0mixed" matches no real set name and is not null. With a mixed selection, no
        // entry, None included, is checked.
        var just = active.Count == 1 ? active[0] : "\0mixed";
        void Item(string header, string icon, bool isChecked, Func<string?> name)
        {
            var item = new Fluent.MenuItem { Header = header, IsCheckable = true, IsChecked = isChecked };
            if (TryFindResource(icon) is ImageSource src)
            {
                item.Icon = new Image { Source = src, Width = 16, Height = 16 };
            }
            item.Click += (_, _) =>
            {
                var d = _vm.Document;
                if (d is null)
                {
                    return;
                }
                // The name is read at click time. For New Button Set, that gives a name that is
                // fresh when the click happens, not when the menu was built.
                d.Execute(NortaRo.Core.Interactions.ButtonSets.Assign(objs, name()!));
                // Seal the undo step so the next edit does not merge into it.
                d.Undo.SealMerge();
            };
            ButtonSetMenuItem.Items.Add(item);
        }

        // None is checked only when every selected object has a null ButtonSet.
        Item("None", "Icon.Cancel", just is null, () => null);
        foreach (var name in NortaRo.Core.Interactions.ButtonSets.Names(slide))
        {
            Item(name, "Icon.ButtonSet", just == name, () => name);
        }
        ButtonSetMenuItem.Items.Add(new System.Windows.Controls.Separator());
        Item("New Button Set", "Icon.Add", false, () => NortaRo.Core.Interactions.ButtonSets.NewName(slide));
    }

    /// <summary>
    /// Rebuilds <c>LinkedObjectMenuItem</c> from the current selection: the
    /// conversion for a convertible object, and the per-slide override
    /// toggles for selected copies.
    /// </summary>
    private void UpdateLinkedObjectMenu()
    {
        LinkedObjectMenuItem.Items.Clear();
        var copies = _vm.SelectedLinkedCopies;
        bool convertible = _vm.CanConvertToLinked;
        // The whole submenu hides when there is neither a copy to adjust nor an object to convert.
        bool any = copies.Count > 0 || convertible;
        LinkedObjectMenuItem.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
        if (!any)
        {
            return;
        }
        if (convertible)
        {
            Item("Convert to Linked Object", "Icon.LinkedObject", _vm.ConvertToLinked,
                "Share this object across slides: copies you paste or place from View > Linked Objects follow every edit");
        }
        if (copies.Count > 0)
        {
            if (convertible)
            {
                LinkedObjectMenuItem.Items.Add(new System.Windows.Controls.Separator());
            }
            if (_vm.SelectedLinkedDefinition is { } definition)
            {
                LinkedObjectMenuItem.Items.Add(new Fluent.MenuItem
                {
                    Header = $"Linked to “{definition.Name}”",
                    IsEnabled = false
                });
            }
            Item("Keep Position on This Slide", "Icon.PositionX", () => _vm.ToggleLinkedOverride("Position"),
                "Moving this copy does not move the others (and moving them does not move it)",
                _vm.SelectionOverrides(SymbolOverride.Position));
            Item("Keep Size on This Slide", "Icon.SizePosition", () => _vm.ToggleLinkedOverride("Size"),
                "Resizing this copy does not resize the others",
                _vm.SelectionOverrides(SymbolOverride.Size));
            Item("Keep Text on This Slide", "Icon.Text", () => _vm.ToggleLinkedOverride("Text"),
                "This copy keeps its own text; formatting and everything else still follow the linked object",
                _vm.SelectionOverrides(SymbolOverride.Text));
            Item("Keep Visibility on This Slide", "Icon.Eye", () => _vm.ToggleLinkedOverride("Visibility"),
                "This copy keeps its own Hidden setting and initial state",
                _vm.SelectionOverrides(SymbolOverride.Visibility));
            // This separator splits the per-property override toggles from the trigger and unlink
            // actions that follow.
            LinkedObjectMenuItem.Items.Add(new System.Windows.Controls.Separator());
            // Triggers are not overridable per copy — they run or they do not —
            // so they move between the copy and the definition instead.
            int own = _vm.SelectedCopyOwnTriggerCount;
            if (own > 0)
            {
                Item(own == 1 ? "Share Trigger with All Copies" : $"Share {own} Triggers with All Copies",
                    "Icon.LinkedTriggers", _vm.ShareLinkedTriggers,
                    "Move this copy's triggers into the linked object: every copy runs them, and editing them once changes all");
            }
            if (_vm.SelectedLinkedDefinition is { Triggers.Count: > 0 } shared)
            {
                Item(shared.Triggers.Count == 1 ? "Make Shared Trigger Local" : $"Make {shared.Triggers.Count} Shared Triggers Local",
                    "Icon.LinkedTriggersLocal", _vm.MakeLinkedTriggersLocal,
                    "Give every copy its own version of the shared triggers on its slide, to change them per slide");
            }
            Item("Reset to Linked Object", "Icon.LinkedReset", _vm.ResetLinkedOverrides,
                "Drop this copy's own position, size, text and visibility");
            Item("Unlink", "Icon.Unlink", _vm.UnlinkSelected,
                "Make this copy an ordinary object that no longer follows the others");
        }
        // The library entry is always last and always shown whenever the submenu is visible.
        LinkedObjectMenuItem.Items.Add(new System.Windows.Controls.Separator());
        Item("Linked Objects...", "Icon.LinkedObjects", () => _vm.ShowLinkedObjects(),
            "The library of linked objects and where they are used");
    }

    /// <summary>
    /// Adds one entry to the Linked Object submenu; a value for
    /// <paramref name="isChecked"/> makes it a check item.
    /// </summary>
    private Fluent.MenuItem Item(string header, string icon, Action click, string tip, bool? isChecked = null)
    {
        // This overload is distinct from the local Item functions in the other builders. It always
        // adds to LinkedObjectMenuItem.
        var item = new Fluent.MenuItem { Header = header, ToolTip = tip };
        if (isChecked is { } on)
        {
            item.IsCheckable = true;
            item.IsChecked = on;
        }
        if (TryFindResource(icon) is ImageSource src)
        {
            item.Icon = new Image { Source = src, Width = 16, Height = 16 };
        }
        item.Click += (_, _) => click();
        LinkedObjectMenuItem.Items.Add(item);
        return item;
    }

    // -- structures (rows and columns) ---------------------------------------

    /// <summary>
    /// Gives the canvas the theme's structure defaults and lets a new cell ask
    /// for its content.
    /// </summary>
    private void InstallStructure()
    {
        Canvas.StructureOptionsProvider = () => _vm.StructureOptionsFromTheme;
        Canvas.AddContentRequested += OnAddContentRequested;
    }

    /// <summary>
    /// Offers, at the pointer, the content a new cell's plus sign can insert:
    /// text, picture, button, shape, video, or another grid.
    /// </summary>
    private void OnAddContentRequested(object? sender, NortaRo.Wpf.Controls.AddContentEventArgs e)
    {
        // A new menu is built for every request and opens at the mouse point. StaysOpen = false
        // lets a click elsewhere dismiss it.
        var menu = new System.Windows.Controls.ContextMenu
        {
            PlacementTarget = Canvas,
            Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint,
            StaysOpen = false
        };
        void Add(string header, string iconKey, Action run)
        {
            var item = new Fluent.MenuItem { Header = header };
            if (TryFindResource(iconKey) is ImageSource src)
            {
                item.Icon = new Image { Source = src, Width = 16, Height = 16 };
            }
            item.Click += (_, _) => run();
            menu.Items.Add(item);
        }
        void Item(string header, string icon, string kind) =>
            Add(header, icon, () => _vm.InsertObjectCommand.Execute(kind));
        Item("Text Box", "Icon.TextBox", "text");
        Item("Picture", "Icon.Picture", "image");
        Item("Button", "Icon.Button", "button");
        Item("Shape", "Icon.Shape", "shape");
        Item("Video", "Icon.Video", "video");
        menu.Items.Add(new System.Windows.Controls.Separator());
        Add("Nested rows and columns (2 columns)", "Icon.StructTwoEqual",
            () => _vm.InsertStructureCommand.Execute("s-2"));
        menu.IsOpen = true;
    }

    /// <summary>Keeps the right-click verbs true of the grid under the cursor.</summary>
    private void OnStructureContextMenuOpening() => _vm.RefreshStructureState();
}
