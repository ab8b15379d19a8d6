using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>An editable decision about one slide layout mapping.</summary>
public sealed class LayoutMapping
{
    public required SlideLayout Old { get; init; }
    /// <summary>The layout it will become; <c>null</c> only within the dialog,
    /// before the import runs.</summary>
    public SlideLayout? New { get; set; }
    public MapMethod Method { get; set; }
    /// <summary>How many slides in the changed course use this design.</summary>
    public int SlideCount { get; init; }
    public bool IsFeedback { get; init; }
}
