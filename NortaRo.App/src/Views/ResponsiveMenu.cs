/*
 * Fills the Responsive ribbon menu from scratch with groups for breakpoint presets, slide height,
 * phone orientation and smallest text size, plus a final item bound to the slide-size command.
 * Each item's checkmark is read from the design view model once, at build time, and clicking runs
 * the matching design action. Checkmarks do not update after a click, so the menu has to be
 * repopulated to show the new state.
 */
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Design;

namespace NortaRo.App.Views;

/// <summary>The Responsive ribbon menu, built in code: breakpoint presets from Design's
/// breakpoint list, slide height, orientation and smallest text settings.</summary>
internal static class ResponsiveMenu
{
    public static void Populate(ItemsControl target, MainViewModel vm)
    {
        var items = target.Items;
        // Clearing first keeps repeated calls from stacking duplicate items.
        items.Clear();
        var design = vm.Design;

        Header("Breakpoints");
        foreach (var preset in DesignViewModel.BreakpointPresets)
        {
            item(preset.Name, () => design.ApplyBreakpointPreset(preset), checkedState: design.IsPresetCurrent(preset), tip: "Where Tablet and Mobile layouts start");
        }
        items.Add(new Separator());

        Header("Slide height");
        // Read once, so both per-slide items compare against the same value.
        var mode = design.CurrentHeightMode;
        item("Content: as tall as the content (this slide)", () => design.SetHeightMode(NortaRo.Core.Model.SlideHeightMode.Content, allSlides: false), checkedState: mode == NortaRo.Core.Model.SlideHeightMode.Content, tip: "The slide grows with its content and scrolls");
        item("Viewport: fits the window (this slide)", () => design.SetHeightMode(NortaRo.Core.Model.SlideHeightMode.Viewport, allSlides: false), checkedState: mode == NortaRo.Core.Model.SlideHeightMode.Viewport, tip: "The slide is at most one screen tall");
        // The all-slides items carry no checked state.
        item("Content, all responsive slides", () => design.SetHeightMode(NortaRo.Core.Model.SlideHeightMode.Content, allSlides: true));
        item("Viewport, all responsive slides", () => design.SetHeightMode(NortaRo.Core.Model.SlideHeightMode.Viewport, allSlides: true));
        items.Add(new Separator());

        Header("Orientation");
        // The lambda flips the flag; this item's checkmark stays as built until the menu is filled
        // again.
        item("Phones in landscape use the Mobile layout", () => design.ShortLandscapeAsMobile = !design.ShortLandscapeAsMobile, checkedState: design.ShortLandscapeAsMobile, tip: "A wide but short viewport (a phone turned sideways) counts as Mobile");
        items.Add(new Separator());

        Header("Smallest text");
        foreach (var size in new[] { 12d, 14d, 16d })
        {
            // With no document the comparison is against null and is false, so no size is checked;
            // only an exact match of 12, 14 or 16 checks one.
            item($"{size:0} px", () => design.SetMinFontSize(size), checkedState: vm.Document?.Project.Responsive.MinFontSize == size, tip: "Fluid text never goes below this size");
        }
        items.Add(new Separator());

        // The fixed-size input applies to every fixed (non-responsive) slide.
        items.Add(new Fluent.MenuItem
        {
            Header = "Fixed slide size...", Icon = Application.Current.TryFindResource("Icon.SlideSize"),
            Command = vm.SlideSizeCommand, ToolTip = "Size of fixed (not responsive) slides",
        });

        // Disabled items serve as bold group headings that cannot be clicked.
        void Header(string text) => items.Add(new Fluent.MenuItem { Header = text, IsEnabled = false, FontWeight = FontWeights.SemiBold });
        void item(string header, Action run, bool checkedState = false, string? tip = null)
        {
            var menu = new Fluent.MenuItem { Header = header, IsChecked = checkedState, ToolTip = tip };
            // Each item runs its own action.
            menu.Click += (_, _) => run();
            items.Add(menu);
        }
    }
}
