namespace NortaRo.Core.Templates;

public sealed class TemplateReport
{
    public List<string> Errors { get; } = new();
    public List<string> Warnings { get; } = new();
    public List<string> ExternalUrls { get; } = new();
    public int ScriptActions { get; set; }
    /// <summary>
    /// Warnings do not make a report invalid; only errors do.
    /// </summary>
    public bool IsValid => Errors.Count == 0;
}

/// <summary>The package read from a template and its validation report.</summary>
public sealed record TemplateReadResult(TemplatePackage Package, TemplateReport Report);
