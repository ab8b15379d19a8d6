using NortaRo.Core.Model;

namespace NortaRo.Core.Models3D;

/// <summary>The named lighting rigs, defined once. The viewport draws the directional lights; the GLB
/// export writes the same ambient, tint and rig, so the file matches what you saw.
/// Directions are screen-model space (+X right, +Y up, +Z toward the camera): a light at direction
/// <c>d</c> points inward along <c>−d</c>.</summary>
public static class ModelLightingPresets
{
    /// <summary>
    /// Order sets the list order; Get falls back to entry 0, so Neutral must stay first to remain
    /// the default. Intensities are linear scalars and need not sum to one.
    /// </summary>
    public static IReadOnlyList<ModelLightingPreset> All { get; } =
    [
        // Studio-ish "defined" 3-point rig; ambient kept low so the rig reads as form.
        new(ModelLighting.Neutral, "Neutral", "#FFFFFF", 0.45, [
            new ModelLight(0.5, 0.8, 1.0, "#FFFFFF", 0.75),   // key, upper right
            new ModelLight(-0.8, 0.2, 0.6, "#FFFFFF", 0.3),   // fill
            new ModelLight(0, 0.5, -1, "#FFFFFF", 0.25),      // back rim
        ]),
        // The all-round default: a key up-right for form and a fill for the shadow side.
        new(ModelLighting.Bright, "Bright", "#FFFFFF", 0.6, [
            new ModelLight(0.4, 0.8, 1.0, "#FFFFFF", 0.8),   // key, upper right
            new ModelLight(-0.8, 0.3, 0.7, "#FFFFFF", 0.45),  // fill
        ]),
        new(ModelLighting.Soft, "Soft", "#FFFFFF", 0.7, [
            new ModelLight(0.3, 1.0, 0.8, "#FFFFFF", 0.4),
            new ModelLight(-0.6, -0.2, 0.8, "#FFFFFF", 0.2),
        ]),
        new(ModelLighting.Studio, "Studio", "#FFFFFF", 0.3, [
            new ModelLight(0.7, 0.7, 0.8, "#FFFFFF", 0.9),   // key
            new ModelLight(-1, 0, 0.4, "#FFFFFF", 0.4),      // fill
            new ModelLight(0, 1, -1, "#FFFFFF", 0.6),        // rim from above-behind
        ]),
        new(ModelLighting.Warm, "Warm", "#FFE8CC", 0.4, [
            new ModelLight(0.6, 0.7, 0.9, "#FFD49E", 0.85),
            new ModelLight(-0.8, 0.1, 0.6, "#FFF1E0", 0.3),
        ]),
        new(ModelLighting.Cool, "Cool", "#DDE8FF", 0.4, [
            new ModelLight(0.6, 0.7, 0.9, "#CFE0FF", 0.85),
            new ModelLight(-0.8, 0.1, 0.6, "#EEF4FF", 0.3),
        ]),
        // Low ambient, and nearly all the power on one side: a dark shape with a tight bright face.
        new(ModelLighting.Dramatic, "Dramatic", "#FFFFFF", 0.12, [
            new ModelLight(1.0, 0.6, 0.4, "#FFFFFF", 1.1),   // hard key from the side
            new ModelLight(-0.6, 0.4, -1, "#FFFFFF", 0.6),   // weaker opposite rim
        ]),
        // No shading at all: the authored colour, nothing darker. For icons and UI previews.
        new(ModelLighting.Flat, "Flat", "#FFFFFF", 1.0, []),
        // Used together with an environment map; ambient stays moderate.
        new(ModelLighting.Environment, "Environment", "#FFFFFF", 0.4, [
            new ModelLight(0.5, 0.8, 1.0, "#FFFFFF", 0.8),
            new ModelLight(-0.9, 0.3, 0.5, "#FFFFFF", 0.35),
            new ModelLight(0, 1, -0.8, "#FFFFFF", 0.4),
        ]),
    ];

    /// <summary>True for the rig that is drawn with an environment map.</summary>
    public static bool UsesEnvironment(ModelLighting kind) => kind == ModelLighting.Environment;

    /// <summary>
    /// An unknown or missing kind never throws; it returns the first rig, so every enum value
    /// without an entry silently shows Neutral.
    /// </summary>
    public static ModelLightingPreset Get(ModelLighting kind) =>
        All.FirstOrDefault(p => p.Kind == kind) ?? All[0];
}
