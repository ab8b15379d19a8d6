using NortaRo.Core.Models3D;

namespace NortaRo.Core.Model;

/// <summary>
/// Rotate a <see cref="Mockup3DObject"/> smoothly to a named angle or an
/// explicit set of angles.
/// </summary>
public sealed record RotateModelAction : TriggerAction
{
    /// <summary>
    /// Empty by default; it names the Mockup3DObject to rotate.
    /// </summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>Named view preset — Front / Side / Rear / Top / Custom.
    /// When it names a known preset, overrides RotationX/Y/Z.</summary>
    public string View { get; set; } = string.Empty;

    // Explicit angles used when View is Custom (or empty).
    public double RotationX { get; set; }
    /// <summary>
    /// These three values are ignored whenever View names a preset that ModelViewPresets.Find
    /// resolves, so editing them alone does not change the target.
    /// </summary>
    public double RotationY { get; set; }
    public double RotationZ { get; set; }

    /// <summary>Animation duration in seconds. Default 0.8 s.</summary>
    public double Duration { get; set; } = 0.8;

    /// <summary>The absolute rotation to target, resolving the named view
    /// preset to real X/Y/Z triples and falling back to the explicit
    /// RotationX/Y/Z fields when View is Custom or unrecognised. Preset data
    /// lives in [ModelViewPresets] so the renderer can reuse it.</summary>
    public (double X, double Y, double Z) Target()
    {
        // A null result, as for Custom, empty or an unknown name, selects the explicit
        // RotationX/Y/Z values; a found preset ignores them entirely.
        var preset = ModelViewPresets.Find(View);
        return preset is not null
            ? (preset.X, preset.Y, preset.Z)
            : (RotationX, RotationY, RotationZ);
    }
}

/// <summary>
/// Sets the viewing direction and optional zoom of a
/// <see cref="Panorama360Block"/>.
/// </summary>
public sealed record SetPanoramaViewAction : TriggerAction
{
    /// <summary>
    /// Empty by default; it names the Panorama360Block to aim.
    /// </summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>Yaw in degrees.</summary>
    public double Yaw { get; set; }

    /// <summary>Pitch in degrees — positive = up, negative = down.</summary>
    public double Pitch { get; set; }

    /// <summary>Optional zoom level. Null = don't change the current field of view.</summary>
    public double? Fov { get; set; }

    /// <summary>Rotation animation duration in seconds.</summary>
    public double Duration { get; set; } = 0.8;
}

/// <summary>
/// Animates a <see cref="Mockup3DObject"/> along a <see cref="MotionPath"/>
/// annotation on the same slide.
/// </summary>
public sealed record MoveAlongPathAction : TriggerAction
{
    /// <summary>
    /// Empty by default, so an action must be given both this object ID and AnimationId before it
    /// names a path.
    /// </summary>
    public string ObjectId { get; set; } = string.Empty;
    public string AnimationId { get; set; } = string.Empty;
}

/// <summary>
/// Advances a <see cref="Lightbox"/> carousel to the slide with the given ID,
/// or — when <see cref="SlideId"/> is empty — to the next/previous slide
/// depending on the event that fired.
/// </summary>
public sealed record LightboxSlideAction : TriggerAction
{
    /// <summary>
    /// Target LightboxSlide ID, or empty string to advance in the
    /// event-determined direction.
    /// </summary>
    public string SlideId { get; set; } = string.Empty;
}

/// <summary>Programmatically close the currently open lightbox.</summary>
public sealed record CloseLightboxAction : TriggerAction { }

/// <summary>
/// Programmatically submits the <see cref="Embed"/> with the given ID.
/// Use this to auto-submit an interaction as the learner finishes a task
/// rather than requiring a separate "Submit" button.
/// </summary>
public sealed record SubmitInteractionAction : TriggerAction
{
    /// <summary>
    /// Unlike the other ID fields, this has no initializer, so a newly constructed action holds
    /// null here until it is set.
    /// </summary>
    public string ObjectId { get; set; }
}

/// <summary>
/// Opens an external URL. Common use: "if learner chose X, send them to
/// resource Y".
/// </summary>
public sealed record JumpToUrlAction : TriggerAction
{
    /// <summary>
    /// The default is only a scheme prefix, so an untouched action holds an incomplete URL rather
    /// than an empty string.
    /// </summary>
    public string Url { get; set; } = "https://";

    /// <summary>Opens the URL in a new window or tab.</summary>
    public bool NewWindow { get; set; } = true;
}

/// <summary>
/// Runs a short JavaScript snippet at the exported course layer.
/// </summary>
public sealed record ExecuteJavaScriptAction : TriggerAction
{
    /// <summary>
    /// Small JavaScript snippet.
    /// </summary>
    public string Script { get; set; } = string.Empty;
}

/// <summary>
/// Freezes another object's timeline at its current position. Complementary
/// to <see cref="ResumeTimelineAction"/>.
/// </summary>
public sealed record PauseTimelineAction : TriggerAction
{
    /// <summary>
    /// No initializer, so this starts as null; it names the object whose timeline is frozen, not
    /// the object owning the trigger.
    /// </summary>
    public string TargetId { get; set; }
}

/// <summary>
/// Resumes another object's timeline. Complementary to
/// <see cref="PauseTimelineAction"/>.
/// </summary>
public sealed record ResumeTimelineAction : TriggerAction
{
    /// <summary>
    /// Starts as null like PauseTimelineAction.TargetId; pair the two by giving both the same ID.
    /// </summary>
    public string TargetId { get; set; }
}
