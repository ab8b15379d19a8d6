namespace NortaRo.Core.Model;

/// <summary>
/// One sidebar menu group: a heading plus its slides (names + scene ids).
/// </summary>
public sealed record MenuGroup(string Heading, string SceneId, List<ResolvedMenuEntry> Slides);
