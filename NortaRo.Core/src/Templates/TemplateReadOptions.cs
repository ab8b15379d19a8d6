namespace NortaRo.Core.Templates;

/// <summary>Options controlling template deserialisation.</summary>
public sealed record TemplateReadOptions
{
    /// <summary>True to materialise <c>&lt;script&gt;</c> elements.</summary>
    public bool KeepScripts { get; init; }

    /// <summary>True to preserve element identifiers as authored.</summary>
    public bool KeepIds { get; init; }

    /// <summary>Generator of new identifiers.</summary>
    public Func<string>? NewId { get; init; }
}
