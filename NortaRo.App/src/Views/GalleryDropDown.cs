using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Design;
using NortaRo.Core.Model;
using Fluent;
using ContextMenu = System.Windows.Controls.ContextMenu;
using GalleryItem = NortaRo.App.ViewModels.Design.GalleryItem;
using MenuItem = Fluent.MenuItem;
using Separator = System.Windows.Controls.Separator;

namespace NortaRo.App.Views;

/// <summary>
/// A <see cref="DropDownButton"/> that renders the <see cref="DesignViewModel"/> catalogue of the
/// given <see cref="Kind"/>. The dropdown is built the moment it opens; a tile previews while
/// hovered or focused, the preview is cleared when the dropdown closes, and a tile is applied on a
/// click. The Colors and Fonts sections get a custom-set context menu (create / edit / delete).
/// </summary>
public sealed class GalleryDropDown : DropDownButton
{
  public static readonly DependencyProperty KindProperty =
    DependencyProperty.Register(nameof(Kind), typeof(GalleryKind), typeof(GalleryDropDown),
      new PropertyMetadata(GalleryKind.Themes));

  private bool _syncing;

  public GalleryDropDown()
  {
    DropDownOpened += (_, _) => Fill();
    // Any hover or focus preview is dropped on close, whether or not a tile was applied.
    DropDownClosed += (_, _) => (DataContext as MainViewModel)?.Design.ClearPreview();
  }

  public GalleryKind Kind
  {
    get => (GalleryKind)GetValue(KindProperty);
    set => SetValue(KindProperty, value);
  }

  /// <summary>The Background dropdown's thumbnail grid, when that is what this button shows.</summary>
  public Gallery? Grid { get; private set; }

  private IReadOnlyList<GalleryItem> TilesFor(MainViewModel vm) => Kind switch
  {
    GalleryKind.Themes => vm.Design.ThemeItems(),
    GalleryKind.Colors => vm.Design.ColorItems(),
    GalleryKind.Fonts => vm.Design.FontItems(),
    GalleryKind.Effects => vm.Design.EffectItems(),
    GalleryKind.Variants => vm.Design.VariantItems(),
    _ => vm.Design.BackgroundItems()
  };

  private void Fill()
  {
    if (DataContext is not MainViewModel vm)
      return;
    var design = vm.Design;
    // The dropdown is rebuilt on every open, so tiles always reflect the current design; clearing
    // first keeps tiles from stacking up across openings.
    Items.Clear();
    // Grid is reset first so it holds a gallery only while the Backgrounds kind is showing one.
    Grid = null;

    // The Background dropdown is a Fluent thumbnail gallery rather than a list of tiles.
    if (Kind is GalleryKind.Backgrounds)
    {
      Items.Add(Grid = BackgroundGrid(vm));
      AddFooters(vm);
      return;
    }

    string? group = null;
    foreach (var item in TilesFor(vm))
    {
      // A separator is added only when the group changes, so items of one group must arrive
      // adjacent; an item with a null group joins the preceding section and does not reset it.
      if (item.Group is not null && item.Group != group)
      {
        group = item.Group;
        Items.Add(new GroupSeparatorMenuItem { Header = group });
      }

      var tile = new MenuItem
      {
        Header = item.Name,
        ToolTip = item.Tooltip ?? item.Name,
        IsChecked = item.IsCurrent
      };
      // The image is capped at 120 wide, so a 200-wide thumbnail shows at 120 and Uniform stretch
      // keeps its aspect ratio.
      if (item.Thumbnail is { } thumb)
        tile.Icon = new Image
        {
          Source = thumb,
          Width = Math.Min(thumb.Width, 120),
          Stretch = System.Windows.Media.Stretch.Uniform
        };

      // A catalogue theme offers its four apply options in the tile itself; any other tile
      // applies on a click and carries the Apply-to context menu.
      if (Kind is GalleryKind.Themes && item.Payload is NortaRo.Core.Theming.CourseTheme theme)
      {
        foreach (var (title, mode) in new[]
        {
          ("Apply to All Slides", ThemeApplyMode.All),
          ("Apply to Selected Slides", ThemeApplyMode.Selected),
          ("Set as Default for New Slides", ThemeApplyMode.DefaultForNew),
          ("Add as New Master", ThemeApplyMode.NewMaster)
        })
        {
          var entry = new MenuItem { Header = title };
          entry.Click += (_, _) => design.ApplyTheme(theme, mode);
          tile.Items.Add(entry);
        }
      }
      else
      {
        tile.Click += (_, _) => design.Apply(item);
        tile.ContextMenu = TileMenu(vm, item);
      }

      // Hover (or Tab) previews the tile.
      tile.MouseEnter += (_, _) => design.Preview(item);
      // Keyboard focus previews too, so arrowing through tiles previews like the pointer.
      tile.GotKeyboardFocus += (_, _) => design.Preview(item);
      Items.Add(tile);
    }

    AddFooters(vm);
  }

  /// <summary>The Background dropdown as a genuine Fluent thumbnail gallery.</summary>
  private Gallery BackgroundGrid(MainViewModel vm)
  {
    var items = vm.Design.BackgroundItems();

    var factory = new FrameworkElementFactory(typeof(Image));
    factory.SetBinding(Image.SourceProperty, new Binding(nameof(GalleryItem.Thumbnail)));
    factory.SetValue(WidthProperty, 64.0);
    factory.SetValue(HeightProperty, 38.0);
    factory.SetValue(Image.StretchProperty, System.Windows.Media.Stretch.Fill);
    factory.SetValue(MarginProperty, new Thickness(3));
    factory.SetBinding(ToolTipProperty, new Binding(nameof(GalleryItem.Tooltip)));
    factory.SetBinding(AutomationProperties.NameProperty, new Binding(nameof(GalleryItem.Name)));

    // The container is styled: hovering previews, leaving clears the preview, a right-click
    // offers the Apply-to menu at the tile, and keyboard focus previews like the pointer.
    var container = new Style(typeof(Fluent.GalleryItem));
    container.Setters.Add(new EventSetter(UIElement.MouseEnterEvent,
      new MouseEventHandler((s, _) =>
      {
        if (ItemOf(s) is { } item) vm.Design.Preview(item);
      })));
    // Leaving a tile clears the preview, so the grid previews nothing between tiles.
    container.Setters.Add(new EventSetter(UIElement.MouseLeaveEvent,
      new MouseEventHandler((_, _) => vm.Design.ClearPreview())));
    container.Setters.Add(new EventSetter(UIElement.GotKeyboardFocusEvent,
      new KeyboardFocusChangedEventHandler((s, _) =>
      {
        if (ItemOf(s) is { } item) vm.Design.Preview(item);
      })));
    container.Setters.Add(new EventSetter(UIElement.PreviewMouseRightButtonUpEvent,
      new MouseButtonEventHandler((s, e) =>
      {
        if (s is FrameworkElement target && ItemOf(s) is { } item)
        {
          var menu = TileMenu(vm, item);
          menu.PlacementTarget = target;
          menu.IsOpen = true;
          // Marked handled so the event goes no further once this tile's menu has opened.
          e.Handled = true;
        }
      })));

    // Four 72-wide tiles per row, each holding a 64x38 image with a 3 margin on every side, which
    // fills the 72x46 cell.
    var grid = new Gallery
    {
      GroupBy = nameof(GalleryItem.Group),
      IsGrouped = true,
      ItemsSource = items,
      ItemTemplate = new DataTemplate { VisualTree = factory },
      ItemContainerStyle = container,
      ItemWidth = 72,
      ItemHeight = 46,
      MinItemsInRow = 4,
      MaxItemsInRow = 4,
      Selectable = true
    };
    AutomationProperties.SetName(grid, "Background Styles");
    // The flag makes the SelectionChanged handler below ignore this initial selection, so marking
    // the current background neither closes the dropdown nor re-applies it.
    _syncing = true;
    try
    {
      grid.SelectedItem = items.FirstOrDefault(i => i.IsCurrent);
    }
    finally
    {
      _syncing = false;
    }

    grid.SelectionChanged += (_, _) =>
    {
      // Returns on a cleared selection (not a GalleryItem) and on the programmatic selection made
      // while building the grid.
      if (_syncing || grid.SelectedItem is not GalleryItem item)
        return;
      // The dropdown closes before the apply runs.
      IsDropDownOpen = false;
      vm.Design.Apply(item);
    };

    return grid;
  }

  /// <summary>
  /// Containers and template roots carry the GalleryItem as their DataContext; anything else yields
  /// null and the handlers do nothing.
  /// </summary>
  private static GalleryItem? ItemOf(object sender) =>
    (sender as FrameworkElement)?.DataContext as GalleryItem;

  /// <summary>
  /// The tile's context menu: the Background section's "Apply to This Layer" / "Apply to All
  /// Slides" / "Apply to Selected Slides" entries, plus Edit / Delete for the custom Colors and
  /// Fonts entries.
  /// </summary>
  internal ContextMenu TileMenu(MainViewModel vm, GalleryItem item)
  {
    var menu = new ContextMenu();

    // A background tile can also be applied to the layer being edited; the entry names the layer.
    if (item.Payload is BackgroundPayload)
    {
      // The layer entry appears only while a layer is being edited; otherwise a background tile
      // gets just the slide scopes.
      if (vm.Design.EditingLayer is { } editing)
        menu.Items.Add(MenuEntry($"Apply to This Layer ({editing.Name})", "Icon.Background", () =>
        {
          IsDropDownOpen = false;
          vm.Design.Apply(item, DesignApplyScope.Layer);
        }));
    }

    menu.Items.Add(MenuEntry("Apply to All Slides", "Icon.ApplyToAll", () =>
    {
      IsDropDownOpen = false;
      vm.Design.Apply(item, DesignApplyScope.All);
    }));
    menu.Items.Add(MenuEntry("Apply to Selected Slides", "Icon.Theme", () =>
    {
      IsDropDownOpen = false;
      vm.Design.Apply(item, DesignApplyScope.Selected);
    }));
    Action? edit = null;
    Action? delete = null;
    switch (item.Payload)
    {
      case CustomColorPayload colors:
        edit = () => vm.Design.CreateThemeColors(colors.Set);
        delete = () => vm.Design.DeleteCustomColors(colors.Set);
        break;
      case CustomFontPayload fonts:
        edit = () => vm.Design.CreateThemeFonts(fonts.Set);
        delete = () => vm.Design.DeleteCustomFonts(fonts.Set);
        break;
    }

    // Edit and Delete appear only for custom colour and font sets; both cases set both actions
    // together.
    if (edit is not null && delete is not null)
    {
      menu.Items.Add(new Separator());
      menu.Items.Add(MenuEntry("Edit...", "Icon.Edit", () =>
      {
        IsDropDownOpen = false;
        edit();
      }));
      menu.Items.Add(MenuEntry("Delete", "Icon.Delete", () =>
      {
        IsDropDownOpen = false;
        delete();
      }));
    }

    return menu;
  }

  /// <summary>One context-menu entry — a real Fluent menu glyph and the action it runs.</summary>
  private MenuItem MenuEntry(string header, string icon, Action run)
  {
    var entry = new MenuItem { Header = header };
    // The theme glyph set, so the entries match the ribbon's own commands and restyle together
    entry.SetResourceReference(MenuItem.IconProperty, icon);
    entry.Click += (_, _) => run();
    return entry;
  }

  private void AddFooters(MainViewModel vm)
  {
    // Every kind gets a separator before its footers; kinds without footers remove it again.
    Items.Add(new Separator());
    switch (Kind)
    {
      case GalleryKind.Colors:
        AddFooter("Create New Theme Colors...", "Icon.ThemeColorsNew", () =>
        {
          IsDropDownOpen = false;
          vm.Design.CreateThemeColors();
        });
        break;

      case GalleryKind.Fonts:
        AddFooter("Create New Theme Fonts...", "Icon.ThemeFontsNew", () =>
        {
          IsDropDownOpen = false;
          vm.Design.CreateThemeFonts();
        });
        break;

      // The Effects footer opens the theme editor; the Variants footer saves the current
      // colours as a variant.
      case GalleryKind.Effects:
        // The Effects and Variants footers run their command without closing the dropdown.
        AddFooter("Advanced Theme Editor...", "Icon.ThemeEditor", () => vm.OpenThemeEditorCommand.Execute(null));
        break;

      case GalleryKind.Variants:
        AddFooter("Save current colors as a variant...", "Icon.ThemeVariants",
          () => vm.SaveVariantCommand.Execute(null));
        break;

      case GalleryKind.Backgrounds:
        AddFooter("Format Background...", "Icon.Background", () =>
        {
          IsDropDownOpen = false;
          // The toggle runs only when the panel is closed, so a second click never closes it.
          if (!vm.IsFormatBackgroundOpen)
            vm.ToggleFormatBackgroundCommand.Execute(null);
        });

        // Resets whatever the Format Background dialog is editing — the slide, or the selected
        // layer's own fill — so the label and the action agree
        AddFooter(vm.Design.EditingLayer is null ? "Reset Slide Background" : "Reset Layer Background",
          "Icon.ResetSlide",
          () =>
          {
            IsDropDownOpen = false;
            // Refresh comes before the target check so the check and the reset see the current
            // state.
            vm.FormatBackground.Refresh();
            // A Layer target is kept; any other target is forced to Slide before resetting.
            if (vm.FormatBackground.Target != BackgroundTarget.Layer)
              vm.FormatBackground.Target = BackgroundTarget.Slide;
            vm.FormatBackground.ResetCommand.Execute(null);
          });
        break;
      default:
        // No footer here: drop the separator again
        Items.RemoveAt(Items.Count - 1);
        break;
    }

    void AddFooter(string header, string icon, Action run)
      => Items.Add(MenuEntry(header, icon, run));
  }
}
