/*
 * Holds one object's effect settings as change-notifying properties, with several setters clamping
 * or defaulting input so that readers get in-range values. Shadow and Reflection are on/off flags,
 * a null GlowColor turns glow off, and a SoftEdges of zero turns soft edges off; Any combines
 * these four tests, and Clone copies every setting into a new instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>
/// Per-object visual effects: drop shadow, glow, soft edges, reflection. Plain data on the model.
/// Colours reuse the model's #rrggbb convention.
/// </summary>
public sealed class ObjectEffects : ObservableObject
{
    private bool _shadow;
    public bool Shadow { get => _shadow; set => SetProperty(ref _shadow, value); }

    private string _shadowColor = "#000000";
    public string ShadowColor { get => _shadowColor; set => SetProperty(ref _shadowColor, value ?? "#000000"); }

    private double _shadowBlur = 8;
    public double ShadowBlur { get => _shadowBlur; set => SetProperty(ref _shadowBlur, Math.Max(0, value)); }

    private double _shadowDistance = 4;
    public double ShadowDistance { get => _shadowDistance; set => SetProperty(ref _shadowDistance, Math.Max(0, value)); }

    /// <summary>
    /// The angle is neither clamped nor wrapped, so a value such as 405 or -90 is stored exactly as
    /// given.
    /// </summary>
    private double _shadowAngle = 45;
    public double ShadowAngle { get => _shadowAngle; set => SetProperty(ref _shadowAngle, value); }

    private double _shadowOpacity = 0.35;
    /// <summary>
    /// Values outside 0..1 are pinned to the nearest end, so 1.5 is stored as 1 and -0.2 as 0.
    /// </summary>
    public double ShadowOpacity { get => _shadowOpacity; set => SetProperty(ref _shadowOpacity, Math.Clamp(value, 0, 1)); }

    /// <summary>Glow colour; null = no glow (the disable sentinel).</summary>
    private string? _glowColor;
    public string? GlowColor { get => _glowColor; set => SetProperty(ref _glowColor, value); }

    private double _glowSize = 8;
    public double GlowSize { get => _glowSize; set => SetProperty(ref _glowSize, Math.Max(0, value)); }

    private double _softEdges;
    public double SoftEdges { get => _softEdges; set => SetProperty(ref _softEdges, Math.Max(0, value)); }

    private bool _reflection;
    public bool Reflection { get => _reflection; set => SetProperty(ref _reflection, value); }

    /// <summary>True when any effect renders.</summary>
    public bool Any() => Shadow || GlowColor is not null || SoftEdges > 0 || Reflection;
    /// <summary>
    /// Clone assigns through the setters, so each value passes the clamps again; since the source
    /// values are already in range, they come through unchanged.
    /// </summary>
    public ObjectEffects Clone() => new()
    {
        Shadow = Shadow, ShadowColor = ShadowColor, ShadowBlur = ShadowBlur,
        ShadowDistance = ShadowDistance, ShadowAngle = ShadowAngle, ShadowOpacity = ShadowOpacity,
        GlowColor = GlowColor, GlowSize = GlowSize, SoftEdges = SoftEdges, Reflection = Reflection,
    };
}
