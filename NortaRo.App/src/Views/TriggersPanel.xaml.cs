/*
 * Connects the trigger list to a TriggersViewModel taken from DataContext, subscribing to its
 * WizardRequested event and publishing a static RequestAdd entry that runs the view model's
 * AddCommand. The entry is claimed on a DataContext change and on Loaded. It is released on
 * Unloaded or when DataContext stops being a TriggersViewModel, but only while it still holds this
 * panel's own delegate. Wizard requests open a modal dialog for the owning window's current slide,
 * and a confirmed dialog is applied back through the view model. Drag, menu and keyboard handlers
 * forward to the view model, refreshing paste state before menus open and before Ctrl+V.
 */
using NortaRo.App.Services;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Triggers;
using NortaRo.Core.Model;
using Trigger = NortaRo.Core.Model.Trigger;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NortaRo.App.Views;

/// <summary>
/// The Triggers panel list surface: the list plus its toolbar, with drag
/// reorder, a right-click context menu and keyboard edit, delete, copy and paste.
/// </summary>
public partial class TriggersPanel : UserControl
{
    private TriggersViewModel? _vm;
    private System.Action? _requestAdd;

    public TriggersPanel()
    {
        InitializeComponent();
        AutomationPeerCaches.RefreshItemPeersWhenItemsLeave(List);
        DataContextChanged += (_, _) =>
        {
            // Unsubscribing from the old view model first stops it from still opening wizards on
            // this panel after a swap.
            if (_vm is not null) _vm.WizardRequested -= OpenWizard;
            _vm = DataContext as TriggersViewModel;
            if (_vm is { } vm)
            {
                _vm.WizardRequested += OpenWizard;
                // Capturing the local vm ties the entry to this view model, not to whatever _vm
                // holds later.
                _requestAdd = () => vm.AddCommand.Execute(null);
                RequestAdd = _requestAdd;
            }
            else
            {
                // Cleared only when the static still holds this panel's delegate, so an entry set
                // by another panel survives.
                if (ReferenceEquals(RequestAdd, _requestAdd)) RequestAdd = null;
                _requestAdd = null;
            }
            AutomationPeerCaches.RefreshItemPeersWhenIdle(List);
        };
        // Shown again, the panel takes the hand-off entry back.
        Loaded += (_, _) => { if (_requestAdd is not null) RequestAdd = _requestAdd; };
        // Unhooked, the panel must stop owning the hand-off entry.
        Unloaded += (_, _) =>
        {
            if (ReferenceEquals(RequestAdd, _requestAdd)) RequestAdd = null;
        };
    }

    /// <summary>
    /// The installed panel's row-add hand-off, or null when no Triggers panel is
    /// showing.
    /// </summary>
    public static System.Action? RequestAdd { get; set; }

    private void OpenWizard(Layer layer, Trigger? existing, SlideObject? source)
    {
        if (_vm is null) return;
        var window = Window.GetWindow(this);
        // Without a main window whose document has a current slide, the request is silently
        // dropped.
        if (window?.DataContext is not MainViewModel { Document: { } document }
            || document.CurrentSlide is not { } slide) return;
        var wizard = new TriggerWizardViewModel(document.Project, slide,
            layer, existing, source);
        // Apply runs only when the dialog reports true, so a cancelled wizard changes nothing.
        if (TriggerWizardWindow.ShowDialog(window!, wizard))
            _vm.Apply(layer, existing, wizard);
    }

    private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e) =>
        _vm?.SetSelectedRows(List.SelectedItems.OfType<TriggerRow>());

    private void OnMoreClick(object sender, RoutedEventArgs e)
    {
        _vm?.RefreshPaste();
        PanelMenus.OpenBelow((Button)sender);
    }

    private void OnMenuOpened(object sender, RoutedEventArgs e) => _vm?.RefreshPaste();

    // ---- drag reorder ----

    private RowDrag<TriggerRow> Drag => _drag ??= new RowDrag<TriggerRow>(
        this, r => !r.IsInherited, TriggersViewModel.CanMoveRowTo, DropRow);

    /// <summary>
    /// Created lazily on first drag. Inherited rows cannot be picked up, targets are checked by
    /// CanMoveRowTo, and drops go to DropRow.
    /// </summary>
    private RowDrag<TriggerRow>? _drag;

    private void OnItemMouseDown(object sender, MouseButtonEventArgs e) => Drag.Down(sender, e);
    private void OnItemMouseMove(object sender, MouseEventArgs e) => Drag.Move(sender, e);
    private void OnItemDragOver(object sender, DragEventArgs e) => Drag.Over(sender, e);
    private void OnItemDrop(object sender, DragEventArgs e) => Drag.Drop(sender, e);

    /// <summary>
    /// Returns false when no view model is attached, so the drop is rejected.
    /// </summary>
    public bool DropRow(TriggerRow row, TriggerRow target) =>
        _vm?.MoveRowTo(row, target) ?? false;

    // Double-click / Enter edits, Delete removes, Ctrl+C / Ctrl+V copy and paste.
    private void OnDoubleClick(object sender, MouseButtonEventArgs e) =>
        _vm?.EditCommand.Execute(null);

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Delete and Enter match whatever modifiers are held. Ctrl+C and Ctrl+V need Control
        // alone, so Ctrl+Shift+V falls through unhandled.
        if (e.Key == Key.Delete) { _vm?.DeleteCommand.Execute(null); e.Handled = true; }
        else if (e.Key == Key.Enter) { _vm?.EditCommand.Execute(null); e.Handled = true; }
        else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C
                 && _vm is not null)
        { _vm.CopyCommand.Execute(null); e.Handled = true; }
        else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V
                 && _vm is { } vm)
        {
            // Refreshing first lets CanExecute see the current paste state. The key counts as
            // handled even when nothing can be pasted.
            vm.RefreshPaste();
            if (vm.PasteCommand.CanExecute(null)) vm.PasteCommand.Execute(null);
            e.Handled = true;
        }
    }
}
