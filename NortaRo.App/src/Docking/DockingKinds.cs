namespace NortaRo.App.Docking;

/// <summary>How a panel is shown: docked in its slot, floating in its own window, or hidden.</summary>
public enum PanelMode
{
    Docked,
    Floating,
    Hidden,
}

/// <summary>What a <see cref="LayoutChangedEventArgs"/> reports as changed in the workspace layout.</summary>
public enum LayoutChangeKind
{
    Mode,
    Focus,
    Collapse,
    SlotSize,
    FloatBounds,
    Reset,
}

/// <summary>The side of the workspace a panel stack docks to.</summary>
public enum DockSide
{
    Left,
    Right,
}
