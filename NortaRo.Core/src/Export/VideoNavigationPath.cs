using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Export;

/// <summary>The slides a course video shows when it follows the course's own navigation: from a
/// start slide along each slide's first Next or jump (else the next slide in order), until a
/// slide would come round again or none follows.</summary>
public static class VideoNavigationPath
{
    /// <summary>The path from <paramref name="start"/> (null: the first slide); each step names
    /// the edge that led to it (null for the first).</summary>
    public static IReadOnlyList<(Slide Slide, StoryEdge? Via)> Follow(Project project, Slide? start)
    {
        var slides = project.AllSlides().ToList();
        var byId = slides.DistinctBy(s => s.Id).ToDictionary(s => s.Id);
        var edges = StoryGraph.Edges(project).Where(e => e.Kind != StoryEdgeKind.Previous).ToLookup(e => e.FromSlideId);
        var path = new List<(Slide, StoryEdge?)>();
        var seen = new HashSet<string>();
        Slide? current = start ?? slides.FirstOrDefault();
        StoryEdge? via = null;
        while (current is not null && seen.Add(current.Id))
        {
            path.Add((current, via));
            var from = edges[current.Id];
            // The author's own Next or jump wins over the plain slide order.
            via = from.FirstOrDefault(e => e.Kind != StoryEdgeKind.Flow) ?? from.FirstOrDefault();
            current = via is not null && byId.TryGetValue(via.ToSlideId, out var next) ? next : null;
        }
        return path;
    }
}
