using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>
/// Scrolls an object into view on the stage.
/// </summary>
public sealed record ScrollToObjectAction : TriggerAction {
    /// <summary>Id of the target object.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>
    /// Alignment applied when the object scrolls into view; the enum default is used when none is
    /// set.
    /// </summary>
    public ScrollAlign Align { get; set; }

    /// <summary>True → smooth scroll; false → instant jump.</summary>
    public bool Smooth { get; set; } = true;
}

/// <summary>
/// Writes a <see cref="Value"/> to an SCORM Runtime API element.
/// </summary>
public sealed record LmsSetValueAction : TriggerAction {
    /// <summary>
    /// Selects which tracking element is written; Element carries the raw name alongside it.
    /// </summary>
    public LmsField Field { get; set; }

    /// <summary>
    /// Raw element name.
    /// </summary>
    public string Element { get; set; } = string.Empty;

    /// <summary>
    /// Always written as a string; an empty string is the default when no value is set.
    /// </summary>
    public string Value { get; set; } = string.Empty;
}
