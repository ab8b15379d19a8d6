using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Design;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Views;

/// <summary>
/// The Theme Set tab's gallery, filled by hand: each time the tab opens or the
/// saved list changes, the gallery's ItemsSource is set from scratch.
/// </summary>
internal sealed class ThemeGalleryBinder
{
    private readonly Fluent.InRibbonGallery _gallery;
    private readonly Func<MainViewModel?> _vm;
    private bool _syncing;
    private bool _stale;
    private bool _scheduled;
    // What the last fill was made from: an identical list is not filled again
    // unless forced.
    private (object? Document, object? Theme, int ThemeRevision, int Saved, int PersonalRevision)? _filledFor;
    /// <summary>How many times this gallery's list has been (re)filled.</summary>
    public int FillCount { get; private set; }

    private ThemeGalleryBinder(Fluent.InRibbonGallery gallery, Func<MainViewModel?> vm)
    {
        _gallery = gallery;
        _vm = vm;
        // A gallery that becomes visible with a pending change is filled now.
        gallery.IsVisibleChanged += (_, e) =>
        {
            // This handles only the hidden-to-visible transition. Becoming hidden with a pending
            // change keeps _stale set.
            if (e.NewValue is true && _stale) FillNow(false);
        };
    }

    /// <summary>Wires the gallery's item container for hover and right-click, and fills it.</summary>
    public static ThemeGalleryBinder Install(Fluent.InRibbonGallery gallery, Func<MainViewModel?> vm)
    {
        var binder = new ThemeGalleryBinder(gallery, vm);
        // The style is set on each GalleryItem container, so hover and right-click reach every
        // tile, including those from later fills.
        var style = new Style(typeof(Fluent.GalleryItem));
        style.Setters.Add(new EventSetter(UIElement.MouseEnterEvent, new MouseEventHandler(binder.OnEnter)));
        style.Setters.Add(new EventSetter(UIElement.MouseLeaveEvent, new MouseEventHandler(binder.OnLeave)));
        // Right-click opens the tile's menu (apply to all/selected, make master or default).
        style.Setters.Add(new EventSetter(UIElement.PreviewMouseRightButtonUpEvent,
            new MouseButtonEventHandler(binder.OnRightClick)));
        gallery.ItemContainerStyle = style;
        gallery.SelectionChanged += binder.OnSelected;
        // Opening the dropdown always refills the list, so an open gallery never
        // shows stale previews.
        gallery.DropDownOpened += (_, _) => binder.FillNow(force: true);
        // Closing the dropdown ends any hover preview, because MouseLeave may not reach the tile
        // once the popup closes.
        gallery.DropDownClosed += (_, _) => vm()?.Design.ClearPreview();
        return binder;
    }

    /// <summary>
    /// Marks the gallery as stale and, if it is visible, schedules a refill
    /// at background priority on the dispatcher.
    /// </summary>
    public void Fill()
    {
        _stale = true;
        // Calls from a hidden gallery only leave it stale; IsVisibleChanged fills it when it
        // appears. _scheduled merges a burst of Fill calls into one dispatcher callback.
        if (!_gallery.IsVisible || _scheduled) return;
        _scheduled = true;
        _gallery.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
        {
            // This is reset before the check, so a Fill arriving after the callback starts can
            // schedule a fresh one.
            _scheduled = false;
            // The gallery may have been hidden, or filled by FillNow, between scheduling and
            // running. Either case skips the fill.
            if (_stale && _gallery.IsVisible) FillNow(false);
        }));
    }

    private void FillNow(bool force)
    {
        // The stale flag is cleared even when there is no view model. Nothing refills until the
        // next Fill or visibility change.
        _stale = false;
        var vm = _vm();
        if (vm is null) return;
        // A different document, theme, theme revision, saved-theme count or
        // personal revision means the list is filled again.
        var doc = vm.Document;
        (object? Document, object? Theme, int ThemeRevision, int Saved, int PersonalRevision) key = (doc, vm.Design.CurrentTheme, doc?.ThemeRevision ?? 0,
            doc?.Project.ThemeLibrary.Themes.Count ?? 0, vm.Design.PersonalRevision);
        // Document and Theme are compared by reference (object ==). An equal but distinct instance
        // still counts as a change.
        if (!force && _filledFor is { } last
            && last.Document == key.Item1 && last.Theme == key.Item2
            && last.ThemeRevision == key.Item3 && last.Saved == key.Item4
            && last.PersonalRevision == key.Item5) return;
        _filledFor = key;
        // This counts real fills only; a skipped identical key leaves it unchanged.
        FillCount++;
        // SelectionChanged can fire when ItemsSource is replaced or SelectedItem is cleared. This
        // flag makes OnSelected ignore those events, so a refill never applies a theme by itself.
        _syncing = true;
        try
        {
            _gallery.ItemsSource = vm.Design.ThemeTiles(vm.TemplateLibrary);
            // Clearing the selection lets a second click on the same tile raise SelectionChanged
            // again and re-apply that theme.
            _gallery.SelectedItem = null;
        }
        finally { _syncing = false; }
    }

    private void OnSelected(object sender, SelectionChangedEventArgs e)
    {
        if (_syncing) return;
        if (_vm() is not { } vm || _gallery.SelectedItem is not ThemeTileItem tile) return;
        vm.Design.ApplyThemeTile(tile);
        // The list is rebuilt after applying so the applied tile's state shows. Because _syncing
        // is set during the rebuild, this does not re-enter OnSelected.
        FillNow(force: true); // the checkmark moves
    }

    private void OnEnter(object sender, MouseEventArgs e)
    {
        if (_vm() is not { } vm) return;
        if (sender is FrameworkElement { DataContext: ThemeTileItem tile })
            vm.Design.Preview(new GalleryItem(tile.Name, tile.Theme, null, null, false, null));
    }

    private void OnLeave(object sender, MouseEventArgs e) { _vm()?.Design.ClearPreview(); }

    private void OnRightClick(object sender, MouseButtonEventArgs e)
    {
        if (_vm() is not { } vm || sender is not FrameworkElement fe
            || fe.DataContext is not ThemeTileItem tile) return;
        var menu = TileMenu(vm, tile);
        menu.PlacementTarget = fe;
        menu.IsOpen = true;
        // The right-click is marked handled in the preview phase, so only this tile menu opens.
        e.Handled = true;
    }

    /// <summary>
    /// The right-click menu on a Theme Set gallery tile: the four apply modes,
    /// and Delete for custom tiles.
    /// </summary>
    internal ContextMenu TileMenu(MainViewModel vm, ThemeTileItem tile)
    {
        var menu = new ContextMenu();
        void Item(string header, string icon, Action run)
        {
            var item = new Fluent.MenuItem { Header = header };
            item.SetResourceReference(MenuItem.IconProperty, icon);
            // Every menu action is followed by a forced refill. This picks up deletions and moved
            // checkmarks even when the key would look unchanged.
            item.Click += (_, _) => { run(); FillNow(force: true); };
            menu.Items.Add(item);
        }
        Item("Apply to All Slides", "Icon.ApplyToAll", () => vm.Design.ApplyTheme(tile.Theme, ThemeApplyMode.All));
        Item("Apply to Selected Slides", "Icon.Theme", () => vm.Design.ApplyTheme(tile.Theme, ThemeApplyMode.Selected));
        Item("Set as Default for New Slides", "Icon.SlideMaster", () => vm.Design.ApplyTheme(tile.Theme, ThemeApplyMode.DefaultForNew));
        Item("Add as New Master", "Icon.SlideMaster", () => vm.Design.ApplyTheme(tile.Theme, ThemeApplyMode.NewMaster));
        // Only tiles in the "Custom" group can be deleted. Other groups get the four apply items
        // alone.
        if (tile.Group == "Custom")
        {
            // A separator and Delete come last.
            menu.Items.Add(new Separator());
            Item("Delete", "Icon.Delete", () => vm.Design.DeleteSavedTheme(tile.Theme));
        }
        return menu;
    }

    /// <summary>Rebuilds the gallery content from the current saved galleries, now.</summary>
    public void Refresh() { FillNow(force: true); }
}

/// <summary>Shared parts for the theme set dialogs: window setup, headings, buttons, name row and framed samples.</summary>
internal static class ThemeSetDialogParts
{
    public static void Setup(Window w, string title, string automationName)
    {
        w.Title = title;
        w.SizeToContent = SizeToContent.WidthAndHeight;
        w.ResizeMode = ResizeMode.NoResize;
        w.ShowInTaskbar = false;
        w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        w.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        w.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
        AutomationProperties.SetName(w, automationName);
    }

    public static TextBlock Heading(string text) => new()
    {
        Text = text,
        FontWeight = FontWeights.SemiBold,
        Margin = new Thickness(0, 0, 0, 6),
    };

    public static Button Button(string text, string automation, bool isDefault = false, bool isCancel = false)
    {
        // Each button's left margin spaces it from the previous one in a horizontal row.
        var b = new Button { Content = text, MinWidth = 80, Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(10, 3, 10, 3), IsDefault = isDefault, IsCancel = isCancel };
        AutomationProperties.SetName(b, automation);
        return b;
    }

    /// <summary>A labelled textbox bound to the given path (shared by the theme set dialogs).</summary>
    public static (FrameworkElement Row, TextBox Box) NameRow(object source, string path)
    {
        var box = new TextBox { Width = 220, VerticalAlignment = VerticalAlignment.Center };
        // PropertyChanged pushes every keystroke to the source, so CanSave and the Save button
        // update while typing.
        box.SetBinding(TextBox.TextProperty, new Binding(path) { Source = source, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        AutomationProperties.SetName(box, "Name");
        return (new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center,
            Children = { new TextBlock { Text = "Name:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) }, box } }, box);
    }

    /// <summary>A sample framed in a thin grey border.</summary>
    public static Border Framed(UIElement content) => new()
    {
        BorderThickness = new Thickness(1),
        BorderBrush = new SolidColorBrush(Color.FromRgb(0xC8, 0xCC, 0xD2)),
        Child = content,
        Margin = new Thickness(0, 0, 0, 8),
    };
}

/// <summary>
/// The theme-color editor: a color picker for each color slot, light and dark
/// samples of the current draft, and a name field. Reset returns the colors to
/// what was started from. Result is the colors to save, or null if cancelled.
/// </summary>
public sealed class ThemeColorsWindow : Window
{
    public ThemeColorsDialogViewModel ViewModel { get; }
    public CustomColorSet? Result { get; private set; }
    private readonly Image _light = new() { Width = 240, Height = 135, Stretch = Stretch.Uniform };
    private readonly Image _dark = new() { Width = 240, Height = 135, Stretch = Stretch.Uniform };

    public ThemeColorsWindow(ThemeColorsDialogViewModel vm)
    {
        ViewModel = vm;
        ThemeSetDialogParts.Setup(this, vm.Title, vm.Title);
        // The right margin separates the colour grid from the sample column.
        var grid = new Grid { Margin = new Thickness(0, 0, 16, 0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var heading = ThemeSetDialogParts.Heading("Theme colors");
        Grid.SetColumnSpan(heading, 2);
        grid.Children.Add(heading);
        foreach (var slot in vm.Slots)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row 0 holds the heading, so each slot takes the row just added. For example, the
            // third slot lands in row 3.
            var row = grid.RowDefinitions.Count - 1;
            var label = new TextBlock { Text = slot.Label, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 2, 12, 2) };
            var picker = new ColorPicker { AllowNone = false, AllowAlpha = false, Width = 120,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(0, 2, 0, 2), ToolTip = slot.Label };
            // TwoWay lets each picker edit the slot directly. The view model is expected to
            // rebuild Draft, which triggers Redraw.
            picker.SetBinding(ColorPicker.SelectedColorProperty, new Binding("Value") { Source = slot, Mode = BindingMode.TwoWay });
            AutomationProperties.SetName(picker, slot.Label);
            Grid.SetRow(label, row); Grid.SetRow(picker, row); Grid.SetColumn(picker, 1);
            grid.Children.Add(label); grid.Children.Add(picker);
        }
        // The name field, moved into the grid as its last row.
        var (nameRow, nameBox) = ThemeSetDialogParts.NameRow(vm, nameof(ThemeColorsDialogViewModel.Name));
        // The children are copied to a list before Clear. An element can have only one visual
        // parent, and Clear detaches the label and box so the grid can adopt them.
        var nameChildren = ((Panel)nameRow).Children.Cast<UIElement>().ToList();
        ((Panel)nameRow).Children.Clear();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // This relies on NameRow putting the label first and the box second.
        var nameLabel = (TextBlock)nameChildren[0];
        nameLabel.Margin = new Thickness(0, 8, 12, 2);
        nameBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        nameBox.Margin = new Thickness(0, 8, 0, 2);
        Grid.SetRow(nameLabel, grid.RowDefinitions.Count - 1);
        Grid.SetRow(nameBox, grid.RowDefinitions.Count - 1);
        Grid.SetColumn(nameBox, 1);
        grid.Children.Add(nameLabel);
        grid.Children.Add(nameBox);
        var preview = new StackPanel();
        preview.Children.Add(ThemeSetDialogParts.Heading("Sample"));
        preview.Children.Add(ThemeSetDialogParts.Framed(_light));
        preview.Children.Add(ThemeSetDialogParts.Framed(_dark));
        preview.Children.Add(new TextBlock { Text = "Dark 1 / Light 1 are text and background;\naccents color shapes, charts and buttons.",
            FontSize = 11, Opacity = 0.75, TextWrapping = TextWrapping.Wrap, MaxWidth = 240 });
        var columns = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        columns.Children.Add(grid);
        columns.Children.Add(preview);

        var cancel = ThemeSetDialogParts.Button("Cancel", "Cancel", isCancel: true);
        var save = ThemeSetDialogParts.Button("Save", "Save", isDefault: true);
        var reset = ThemeSetDialogParts.Button("Reset", "Reset");
        reset.ToolTip = "Back to the colors you started from";
        // Save follows CanSave, so the view model decides when a draft may be saved.
        save.SetBinding(IsEnabledProperty, new Binding(nameof(ThemeColorsDialogViewModel.CanSave)) { Source = vm });
        reset.Click += (_, _) => vm.Reset();
        // A null Result leaves the dialog open. DialogResult is set only when there are colours to
        // return.
        save.Click += (_, _) => { Result = vm.Result; if (Result is not null) DialogResult = true; };
        var groupButtons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        groupButtons.Children.Add(reset);
        groupButtons.Children.Add(save);
        groupButtons.Children.Add(cancel);
        // With LastChildFill off, the right-docked button group stays at its natural width on the
        // right.
        var buttons = new DockPanel { Margin = new Thickness(0, 12, 0, 0), LastChildFill = false };
        DockPanel.SetDock(groupButtons, Dock.Right);
        buttons.Children.Add(groupButtons);

        Content = new StackPanel { Margin = new Thickness(14), Children = { columns, buttons } };
        // Only Draft changes redraw the samples; name edits leave them as they are.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(ThemeColorsDialogViewModel.Draft)) Redraw(); };
        // The first render and the focus move wait for Loaded. The name is fully selected so
        // typing replaces it.
        Loaded += (_, _) => { Redraw(); nameBox.Focus(); nameBox.SelectAll(); };
    }

    public void Redraw()
    {
        try
        {
            // The samples are rendered at twice the displayed size (480x270 shown at 240x135) so
            // they stay sharp on high-DPI screens. Both sizes are 16:9, so Uniform stretch fills
            // the frame without bars.
            _light.Source = ThemePreview.ThemeThumbnail(ViewModel.Draft, ThemeScheme.Light, 480, 270);
            // If the dark render throws, the light sample already holds the new draft, so the two
            // samples can differ.
            _dark.Source = ThemePreview.ThemeThumbnail(ViewModel.Draft, ThemeScheme.Dark, 480, 270);
        }
        // A color the renderer cannot convert leaves the sample as it was.
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
        { }
    }

    /// <summary>The light sample's rendered source.</summary>
    public ImageSource? LightSample => _light.Source;
}
