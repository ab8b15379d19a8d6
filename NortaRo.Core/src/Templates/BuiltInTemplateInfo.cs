/*
 * Immutable record holding a template's id, name, description, categories, tags and featured flag.
 */
namespace NortaRo.Core.Templates;

/// <summary>
/// Record equality compares Categories and Tags by reference, not by their contents.
/// </summary>
public sealed record BuiltInTemplateInfo(string Id, string Name, string Description, IReadOnlyList<string> Categories, IReadOnlyList<string> Tags, bool Featured);
