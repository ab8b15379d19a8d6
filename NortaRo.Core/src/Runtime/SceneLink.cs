namespace NortaRo.Core.Runtime;

/// <summary>A link from one scene to another, with a count and a label.</summary>
public sealed record SceneLink(string FromSceneId, string ToSceneId, int Count, string Label);
