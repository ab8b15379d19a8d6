namespace NortaRo.App.ViewModels.Content;

/// <summary>A named LaTeX snippet offered by the snippet picker.</summary>
public sealed record EquationSnippet(string Name, string Latex);
