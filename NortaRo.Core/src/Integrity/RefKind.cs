namespace NortaRo.Core.Integrity;

/// <summary>What an id refers to (<see cref="IdRef"/>).</summary>
public enum RefKind
{
    Slide,
    Scene,
    Layer,
    Object,
    Variable,
    CuePoint,
    Asset,
    Choice,
    /// <summary>An object inside a placed linked-object instance.</summary>
    Instance,
    /// <summary>The quiz as a whole.</summary>
    Quiz,
}

/// <summary>What holds a reference (<see cref="Referrer.Kind"/>).</summary>
public enum ReferrerKind
{
    Trigger,
    ProjectSetting,
    SceneProperty,
    SlideProperty,
    LayerProperty,
    ObjectProperty,
    ObjectList,
    Text,
    Feedback,
    Navigation,
    Voice,
}

/// <summary>Where in a trigger a reference sits (<see cref="TriggerReferences.Of(NortaRo.Core.Model.Trigger)"/>).</summary>
public enum TriggerPart
{
    Event,
    Action,
    ElseAction,
    Condition,
    ElseIf,
}
