using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>One authored language: its tag and a project whose strings are already translated.</summary>
internal sealed record LanguageVariant(string Code, Project Project);
