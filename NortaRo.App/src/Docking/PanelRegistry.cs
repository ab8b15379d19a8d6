namespace NortaRo.App.Docking;

/// <summary>A dockable panel: its id, caption, icon and the slot it docks into.</summary>
public sealed record PanelDescriptor(string Id, string Title, string IconKey, string SlotId, bool HiddenByDefault = false);

/// <summary>
/// A place in the workspace grid. A region has a pixel <see cref="DefaultSize"/> and sits on a
/// side of the window; a side slot (not a region) is a proportional weight inside its parent.
/// </summary>
public sealed record SlotDescriptor(string Id, bool IsRegion, double DefaultSize, double MinSize)
{
    /// <summary>The slot this one sits in; null for top-level regions.</summary>
    public string? ParentId { get; init; }

    /// <summary>The side of the window a region docks to; null for top and bottom regions.</summary>
    public DockSide? Side { get; init; }

    /// <summary>Whether a region may collapse to a strip (side slots always may).</summary>
    public bool CollapsesRegion { get; init; }

    /// <summary>Whether the slot is collapsed while the slides keep their fixed (non-responsive) layout.</summary>
    public bool CollapsedOnFixedSlides { get; init; }
}

/// <summary>The panels and slots a workspace knows.</summary>
public interface IPanelRegistry
{
    IReadOnlyList<PanelDescriptor> Panels { get; }
    IReadOnlyList<SlotDescriptor> Slots { get; }
    PanelDescriptor? FindPanel(string id);
    SlotDescriptor? FindSlot(string id);

    /// <summary>The panels registered for a slot, in registration order.</summary>
    IEnumerable<PanelDescriptor> PanelsInSlot(string slotId);
}

/// <summary>A fixed list of slots and panels.</summary>
public sealed class PanelRegistry(IReadOnlyList<SlotDescriptor> slots, IReadOnlyList<PanelDescriptor> panels) : IPanelRegistry
{
    public IReadOnlyList<PanelDescriptor> Panels { get; } = panels;
    public IReadOnlyList<SlotDescriptor> Slots { get; } = slots;
    public PanelDescriptor? FindPanel(string id) => Panels.FirstOrDefault(p => p.Id == id);
    public SlotDescriptor? FindSlot(string id) => Slots.FirstOrDefault(s => s.Id == id);
    public IEnumerable<PanelDescriptor> PanelsInSlot(string slotId) => Panels.Where(p => p.SlotId == slotId);
}

/// <summary>The panels and slots of the main window.</summary>
public static class StandardPanels
{
    public static IPanelRegistry CreateDefault() => new PanelRegistry(
        [
            new SlotDescriptor("left", IsRegion: true, DefaultSize: 220, MinSize: 140) { Side = DockSide.Left, CollapsesRegion = true },
            new SlotDescriptor("right", IsRegion: true, DefaultSize: 320, MinSize: 220) { Side = DockSide.Right, CollapsesRegion = true },
            new SlotDescriptor("notes", IsRegion: true, DefaultSize: 120, MinSize: 60) { CollapsesRegion = true },
            new SlotDescriptor("bottom", IsRegion: true, DefaultSize: 260, MinSize: 90) { CollapsesRegion = true },
        ],
        [
            new PanelDescriptor("slides", "Slides", "Icon.Slides", "left"),
            new PanelDescriptor("properties", "Properties", "Icon.Properties", "right"),
            new PanelDescriptor("notes", "Notes", "Icon.Notes", "notes"),
            new PanelDescriptor("timeline", "Timeline", "Icon.Timeline", "bottom"),
            new PanelDescriptor("states", "States", "Icon.States", "bottom"),
            new PanelDescriptor("triggers", "Triggers", "Icon.Trigger", "bottom"),
            new PanelDescriptor("layers", "Layers", "Icon.Layers", "bottom"),
            new PanelDescriptor("issues", "Issues", "Icon.Issues", "bottom"),
            new PanelDescriptor("comments", "Comments", "Icon.Comment", "bottom"),
            new PanelDescriptor("translation", "Translation", "Icon.Translation", "bottom"),
            new PanelDescriptor("accessibility", "Accessibility", "Icon.Accessibility", "bottom"),
        ]);
}
