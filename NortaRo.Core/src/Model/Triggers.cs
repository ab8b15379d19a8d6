using System;
using System.Collections.Generic;

namespace NortaRo.Core.Model;

/// <summary>
/// Sealed record, so instances compare by value across fields; TargetIds is compared by list
/// reference, so two separate lists holding the same ids make otherwise identical events unequal.
/// </summary>
public sealed record DragOverEvent : TriggerEvent
{
    /// <summary>
    /// Starts as an empty string rather than null, so GetSourceObjectId returns a non-null value
    /// unless the setter is given null.
    /// </summary>
    private string _objectId = string.Empty;

    public string ObjectId
    {
        get => _objectId;
        set => _objectId = value;
    }

    /// <summary>
    /// Defaults to an empty array; the setter stores the list it is handed as is, without copying
    /// it.
    /// </summary>
    private IReadOnlyList<string> _targetIds = Array.Empty<string>();

    public IReadOnlyList<string> TargetIds
    {
        get => _targetIds;
        set => _targetIds = value;
    }

    /// <summary>
    /// Left at the enum's zero value when never set.
    /// </summary>
    private DragOverKind _kind;

    public DragOverKind Kind
    {
        get => _kind;
        set => _kind = value;
    }

    public override string GetSourceObjectId() => ObjectId;
}

public sealed record DragStartEvent : TriggerEvent
{
    private string _objectId = string.Empty;

    public string ObjectId
    {
        get => _objectId;
        set => _objectId = value;
    }

    public override string GetSourceObjectId() => ObjectId;
}

public sealed record ObjectOnSlideEvent : TriggerEvent
{
    private string _objectId = string.Empty;

    public string ObjectId
    {
        get => _objectId;
        set => _objectId = value;
    }

    /// <summary>
    /// Explicitly defaults to Leaves, unlike the Kind fields of the other records here, which start
    /// at their enum's zero value.
    /// </summary>
    private OnSlideKind _kind = OnSlideKind.Leaves;

    public OnSlideKind Kind
    {
        get => _kind;
        set => _kind = value;
    }

    public override string GetSourceObjectId() => ObjectId;
}

public sealed record IntersectEvent : TriggerEvent
{
    private string _objectId = string.Empty;

    public string ObjectId
    {
        get => _objectId;
        set => _objectId = value;
    }

    private IReadOnlyList<string> _otherObjectIds = Array.Empty<string>();

    public IReadOnlyList<string> OtherObjectIds
    {
        get => _otherObjectIds;
        set => _otherObjectIds = value;
    }

    private IntersectKind _kind;

    public IntersectKind Kind
    {
        get => _kind;
        set => _kind = value;
    }

    public override string GetSourceObjectId() => ObjectId;
}

public sealed record AnimationCompletedEvent : TriggerEvent
{
    private string _objectId = string.Empty;

    public string ObjectId
    {
        get => _objectId;
        set => _objectId = value;
    }

    private string _animationId = string.Empty;

    public string AnimationId
    {
        get => _animationId;
        set => _animationId = value;
    }

    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>
/// Carries no object id and does not override GetSourceObjectId, so the TriggerEvent implementation
/// applies to it.
/// </summary>
public sealed record CourseCompletionChangedEvent : TriggerEvent
{
    private CompletionStatusFilter _status;

    public CompletionStatusFilter Status
    {
        get => _status;
        set => _status = value;
    }
}

public sealed record TextEnteredEvent : TriggerEvent
{
    private string _objectId = string.Empty;

    public string ObjectId
    {
        get => _objectId;
        set => _objectId = value;
    }

    private TextEntryTiming _timing;

    public TextEntryTiming Timing
    {
        get => _timing;
        set => _timing = value;
    }

    /// <summary>
    /// Defaults to 400; the setter accepts any int, including zero or negative values, and stores
    /// it unchanged.
    /// </summary>
    private int _debounceMs = 400;

    public int DebounceMs
    {
        get => _debounceMs;
        set => _debounceMs = value;
    }

    public override string GetSourceObjectId() => ObjectId;
}

public sealed record PanoramaHotspotEvent : TriggerEvent
{
    private string _objectId = string.Empty;

    public string ObjectId
    {
        get => _objectId;
        set => _objectId = value;
    }

    /// <summary>
    /// Has no initializer, so HotspotId is null until set, whereas ObjectId in the same record
    /// starts empty.
    /// </summary>
    private string _hotspotId;

    public string HotspotId
    {
        get => _hotspotId;
        set => _hotspotId = value;
    }

    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>
/// Like CourseCompletionChangedEvent, this record and LightboxClosedEvent keep the base
/// GetSourceObjectId, and LayerId starts null.
/// </summary>
public sealed record LayerVisibilityEvent : TriggerEvent
{
    private string _layerId;

    public string LayerId
    {
        get => _layerId;
        set => _layerId = value;
    }

    /// <summary>
    /// Defaults to true when the property is never assigned.
    /// </summary>
    private bool _shown = true;

    public bool Shown
    {
        get => _shown;
        set => _shown = value;
    }
}

public sealed record LightboxClosedEvent : TriggerEvent
{
    /// <summary>
    /// Null until assigned, since there is no initializer.
    /// </summary>
    private string _slideId;

    public string SlideId
    {
        get => _slideId;
        set => _slideId = value;
    }
}

public sealed record MouseDownEvent : TriggerEvent
{
    private string _objectId = string.Empty;

    public string ObjectId
    {
        get => _objectId;
        set => _objectId = value;
    }

    /// <summary>
    /// Returns the ObjectId property, so an id left empty is passed on as an empty string.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}
