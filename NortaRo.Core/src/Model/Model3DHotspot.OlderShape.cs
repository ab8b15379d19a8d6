using NortaRo.Core.Interactions;

namespace NortaRo.Core.Model;

/// <summary>
/// Phase-21 data shape — a clickable invisible pin on a 3D model. Clicking a hotspot fires a
/// page-level TriggerScript.
/// </summary>
public sealed class Model3DHotspot
{
    /// <summary>Human-readable tooltip.</summary>
    public string Label { get; set; } = "";

    /// <summary>3D world position in glTF coordinates.</summary>
    public System.Numerics.Vector3 Position { get; set; } = System.Numerics.Vector3.Zero;

    /// <summary>Click target radius in glTF units. Default 0.08f.</summary>
    public float Radius { get; set; } = 0.08f;

    /// <summary>Ordered script to run on press. Migrated from TriggerKind/TargetPageId.</summary>
    public TriggerScript Script { get; set; } = new();

    /// <summary>Transient flag — drives the translucent editor sphere.</summary>
    public bool IsSelected { get; set; }

    /// <summary>
    /// Legacy field — kept temporarily so old .cfmodel3d files deserialize without
    /// throwing. The migration helper reads <c>TriggerKind</c> + <c>TargetPageId</c>,
    /// translates them into TriggerScript ops, and this property should never be
    /// written in new code.
    /// </summary>
    public TriggerKind TriggerKind { get; set; } = TriggerKind.Custom;

    /// <summary>
    /// Legacy field — migrated to a <see cref="TriggerSetVariable"/> op that writes
    /// <c>selectedHotspot</c> with this value.
    /// </summary>
    public string? TargetPageId { get; set; }

    /// <summary>Deep-clone a hotspot.</summary>
    public Model3DHotspot Clone() => new() {
        Label = Label,
        Position = Position,
        Radius = Radius,
        Script = Script.Clone(),
        // IsSelected intentionally not copied — runtime transient state.
    };
}
