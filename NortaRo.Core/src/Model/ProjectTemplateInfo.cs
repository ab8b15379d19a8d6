/*
 * Plain holder for a project template's id, name and optional variant.
 */
namespace NortaRo.Core.Model;

public sealed class ProjectTemplateInfo
{
    public string? Variant { get; set; }
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}
