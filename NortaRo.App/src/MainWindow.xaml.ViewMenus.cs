using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fluent;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Wpf.Controls;

namespace NortaRo.App;

/// <summary>
/// The canvas context menu's open step: which entries show depends on the
/// selection and on the current slide.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Selects the object under the pointer if it is not already selected, then
    /// prepares the menu for the current mode and selection.
    /// </summary>
    private void OnCanvasContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        var doc = _vm.Document;
        if (doc is null)
        {
            return;
        }
        // No point is returned when the pointer is off the slide, and then the selection is left
        // as it is.
        if (Canvas.PointToSlide(Mouse.GetPosition(Canvas)) is { } point)
        {
            var hit = Canvas.HitTest(point);
            // During point editing the selection is not changed, so the shape being edited stays
            // selected.
            if (hit is not null && !doc.Selection.Contains(hit) && !_vm.IsEditingPoints)
            {
                doc.Selection.Select(hit);
            }
        }
        // Swapping the menu here makes the menu WPF is about to open fit the current mode.
        Canvas.ContextMenu = CanvasMenuForMode();
        UpdateCanvasMenuItems();
        OnStructureContextMenuOpening();
    }

    /// <summary>
    /// The object menu normally, and the point-editing menu while points are
    /// being edited.
    /// </summary>
    public System.Windows.Controls.ContextMenu? CanvasMenuForMode()
    {
        // The XAML-defined menu is captured on the first call, before any swap to the
        // point-editing menu replaces Canvas.ContextMenu.
        _objectMenu ??= Canvas.ContextMenu;
        if (!_vm.IsEditingPoints)
        {
            return _objectMenu;
        }
        return (System.Windows.Controls.ContextMenu)Canvas.Resources["EditPointsContextMenu"];
    }

    /// <summary>
    /// Shows the canvas menu's entries that apply to the current selection, or
    /// to the slide when nothing is selected; kind-specific verbs follow the
    /// single selected object.
    /// </summary>
    public void UpdateCanvasMenuItems()
    {
        static Visibility Show(bool on) => on ? Visibility.Visible : Visibility.Collapsed;
        var selection = _vm.Document?.Selection;
        bool any = selection is { IsEmpty: false };
        // Kind-specific verbs need exactly one selected object. With a multiple selection, primary
        // is null.
        var primary = any && selection!.Count == 1 ? selection.Primary : null;

        _objectMenu ??= Canvas.ContextMenu; // the captured instance, before a swap can change it

        // Cut and Copy only apply to a selection.
        foreach (var item in _objectMenu!.Items.OfType<Fluent.MenuItem>())
        {
            if (item.Header is "Cut" or "Copy")
            {
                item.Visibility = Show(any);
            }
        }

        foreach (FrameworkElement item in new FrameworkElement[]
        {
            ObjectEditSeparator, GroupMenuItem,
            BringToFrontMenuItem, SendToBackMenuItem,
            RotateMenuItem,
            ObjectLinkSeparator, LinkMenuItem, AddTriggerMenuItem, EditStatesMenuItem,
            ObjectDialogSeparator, SavePictureMenuItem, AltTextMenuItem,
            SizePositionMenuItem, FormatShapeMenuItem,
            NewCommentMenuItem, MoreMenuItem
        })
        {
            item.Visibility = Show(any);
        }
        foreach (FrameworkElement item in new FrameworkElement[]
        {
            BackgroundSeparator, FormatBackgroundMenuItem, GridGuidesMenuItem,
            BackgroundCommentMenuItem, PreviewSeparator, PreviewSlideMenuItem
        })
        {
            item.Visibility = Show(!any);
        }

        // Slide verbs show only on the empty-slide menu outside master view.
        var layoutItem = CanvasLayoutMenuItem;
        var resetItem = CanvasResetSlideMenuItem;
        var propertiesItem = CanvasSlidePropertiesMenuItem;
        // These entries need an empty selection, a current slide and normal (not master) view.
        resetItem.Visibility = propertiesItem.Visibility = layoutItem.Visibility =
            Show(!any && _vm.Document is { IsMasterView: false, CurrentSlide: not null });
        // Layer Properties joins them while a layer other than the base one is being edited.
        CanvasLayerPropertiesMenuItem.Visibility = Show(!any && _vm.Document is { IsMasterView: false, ActiveLayer.IsBase: false });

        EditTextMenuItem.Visibility = Show(primary?.SupportsText == true);
        RenameMenuItem.Visibility = Show(primary is not null);
        ShowAllHiddenMenuItem.Visibility = Show(!any && _vm.HasHiddenObjects);
        UnlockAllMenuItem.Visibility = Show(!any && _vm.HasLockedObjects);
        AlignMenuItem.Visibility = Show(selection is { Count: > 1 });
        ChangePictureMenuItem.Visibility = Show(primary is ImageObject);
        // Crop is offered only on absolute-layout slides.
        CropMenuItem.Visibility = Show(primary is ImageObject &&
            _vm.Document?.CurrentSlide?.Mode == SlideLayoutMode.Absolute);
        EditChartDataMenuItem.Visibility = Show(primary is ChartObject);
        ChartTypeMenuItem.Visibility = Show(primary is ChartObject);
        SwitchRowColumnMenuItem.Visibility = Show(primary is ChartObject);
        UpdateConvertToDiagramMenu();
        TableInsertMenuItem.Visibility = TableDeleteMenuItem.Visibility =
            Show(primary is TableObject);
        MergeCellsMenuItem.Visibility = Show(primary is TableObject && _vm.CanMergeCells);
        SplitCellsMenuItem.Visibility = Show(primary is TableObject && _vm.CanSplitCells);
        EditMediaMenuItem.Visibility = Show(primary is VideoObject or AudioObject);
        EditMediaMenuItem.Header = primary is AudioObject ? "Edit Audio..." : "Edit Video...";
        CaptionsMenuItem.Visibility = Show(primary is VideoObject or AudioObject);
        FormatShapeMenuItem.Header = primary is ImageObject ? "Format Picture..." : "Format Shape...";

        // ClickBoxOptions and the diagram entries follow the view model's selection state rather
        // than primary.
        ClickBoxOptionsMenuItem.Visibility = _vm.SelectedClickBox is null
            ? Visibility.Collapsed : Visibility.Visible;

        // The diagram entries only apply while a diagram is selected.
        var diagram = _vm.SelectedDiagram is null ? Visibility.Collapsed : Visibility.Visible;
        EditDiagramMenuItem.Visibility = diagram;
        ConvertDiagramMenuItem.Visibility = diagram;
        ConvertDiagramTextMenuItem.Visibility = diagram;
        SetAsDefaultMenuItem.Visibility = _vm.CanSetAsDefault ? Visibility.Visible : Visibility.Collapsed;
        SetAsDefaultMenuItem.Header = _vm.SetAsDefaultHeader;
        bool supportedShape = _vm.CanEditPoints;
        // Edit Points is not offered again while points are already being edited.
        EditPointsMenuItem.Visibility = !_vm.IsEditingPoints && supportedShape
            ? Visibility.Visible : Visibility.Collapsed;
        UpdateButtonSetMenu();
        UpdateLinkedObjectMenu();

    }

    /// <summary>
    /// Shows Convert to Diagram for convertible text, and fills its submenu
    /// from the diagram gallery the first time.
    /// </summary>
    private void UpdateConvertToDiagramMenu()
    {
        ConvertToDiagramMenuItem.Visibility = _vm.CanConvertToDiagram
            ? Visibility.Visible : Visibility.Collapsed;
        // The entries are built once.
        if (ConvertToDiagramMenuItem.Items.Count > 0)
        {
            return;
        }
        foreach (var entry in _vm.DiagramGallery)
        {
            string key = "ContentIcon.Diagram." + entry.Type;
            ConvertToDiagramMenuItem.Items.Add(new Fluent.MenuItem
            {
                Header = entry.Name,
                Icon = NortaRo.App.Views.Content.ContentIcons.Map.TryGetValue(key, out var data)
                    ? NortaRo.App.Views.Content.ContentIcons.Create(data)
                    : TryFindResource("Icon.InsertDiagram"),
                Command = _vm.ConvertTextToDiagramCommand,
                CommandParameter = entry.Type.ToString()
            });
        }
    }

    private void OnCanvasLayoutMenuOpened(object? sender, RoutedEventArgs e)
    {
        // SubmenuOpened bubbles up from nested submenus. Only the Layout item opening itself
        // repopulates it.
        if (!ReferenceEquals(e.OriginalSource, CanvasLayoutMenuItem))
        {
            return;
        }
        PopulateCanvasLayoutMenu();
    }

    public void PopulateCanvasLayoutMenu()
    {
        NortaRo.App.Views.LayoutMenus.Populate(CanvasLayoutMenuItem, _vm, allowReset: false);
    }
}
