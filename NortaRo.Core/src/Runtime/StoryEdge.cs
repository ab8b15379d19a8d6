namespace NortaRo.Core.Runtime;

/// <summary>One edge of the story map between slides of a course.</summary>
public sealed record StoryEdge(string FromSlideId, string ToSlideId, StoryEdgeKind Kind,
                               string Label, string? TriggerId);
