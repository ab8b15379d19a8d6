/*
 * Carries immutable layout-change event data: a kind, plus an optional panel id and slot id that
 * stay null when the change does not concern one.
 */
namespace NortaRo.App.Docking;

/// <summary>Describes a change of the workspace layout.</summary>
public sealed class LayoutChangedEventArgs : EventArgs
{
    public LayoutChangedEventArgs(LayoutChangeKind kind, string? panelId = null, string? slotId = null)
    {
        Kind = kind;
        PanelId = panelId;
        SlotId = slotId;
    }

    public LayoutChangeKind Kind { get; }
    public string? PanelId { get; }
    public string? SlotId { get; }
}
