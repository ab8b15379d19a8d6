/*
 * Backs a Panels menu with one checkbox row per registered panel. Each row reads its checked state
 * live from the panel's layout mode and writes changes back through Show or Hide. On every layout
 * change the view model refreshes all rows, which raises a notification so the checkboxes re-read
 * IsVisible.
 */
namespace NortaRo.App.Docking;

using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// One panel's row in the Panels menu: its visibility checkbox. Checked means not
/// Hidden — wherever the panel currently sits.
/// </summary>
public sealed class PanelVisibilityItem : ObservableObject
{
    private readonly WorkspaceLayout _layout;
    /// <summary>
    /// True only while Refresh is raising its notification.
    /// </summary>
    private bool _syncing;

    internal PanelVisibilityItem(WorkspaceLayout layout, PanelDescriptor descriptor)
    {
        _layout = layout;
        Descriptor = descriptor;
        Refresh();
    }

    public PanelDescriptor Descriptor { get; }
    public string Title => Descriptor.Title;
    public string? IconKey => Descriptor.IconKey;

    public bool IsVisible
    {
        get => _layout.ModeOf(Descriptor.Id) != PanelMode.Hidden;
        set
        {
            // Sets that arrive during Refresh, or that match the current state, are dropped, so a
            // binding echoing the value back cannot trigger Show or Hide.
            if (_syncing || value == IsVisible) return;
            if (value) _layout.Show(Descriptor.Id);
            else _layout.Hide(Descriptor.Id);
        }
    }

    internal void Refresh()
    {
        _syncing = true;
        try { OnPropertyChanged(nameof(IsVisible)); }
        finally { _syncing = false; }
    }
}

public sealed class PanelsMenuViewModel
{
    public PanelsMenuViewModel(WorkspaceLayout layout)
    {
        Items = layout.Registry.Panels.Select(p => new PanelVisibilityItem(layout, p)).ToList();
        ResetLayoutCommand = new RelayCommand(layout.Reset);
        // Rows are built once. Panels registered later get no row.
        layout.Changed += (_, _) => { foreach (var item in Items) item.Refresh(); };
    }

    public IReadOnlyList<PanelVisibilityItem> Items { get; }
    public ICommand ResetLayoutCommand { get; }
}
