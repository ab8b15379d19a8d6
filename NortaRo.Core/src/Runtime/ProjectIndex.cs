/*
 * Indexes a project's scenes, slides, layers and objects by ordinal id in one pass of the
 * constructor, then answers lookups from those maps, returning null for an unknown id. Nothing
 * refreshes the maps afterwards, so a slide or object added to the project later is not found
 * until a new index is built.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>O(1) lookups for project IDs.</summary>
public sealed class ProjectIndex
{
    private readonly Dictionary<string, Slide> _slides = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Scene> _scenes = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Layer> _layers = new(StringComparer.Ordinal);
    private readonly Dictionary<string, SlideObject> _objects = new(StringComparer.Ordinal);

    public ProjectIndex(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        Project = project;

        foreach (var scene in project.Scenes)
        {
            // TryAdd keeps the first item seen under an id, so a later duplicate in scene order is
            // ignored instead of throwing.
            _scenes.TryAdd(scene.Id, scene);
            foreach (var slide in scene.Slides)
            {
                _slides.TryAdd(slide.Id, slide);
                foreach (var layer in slide.AllLayers())
                {
                    _layers.TryAdd(layer.Id, layer);
                    foreach (var obj in layer.AllObjects())
                    {
                        _objects.TryAdd(obj.Id, obj);
                    }
                }
            }
        }
        // Transient slides add only their objects here; the slides themselves and their layers
        // stay out of the slide and layer maps.
        foreach (var slide in project.TransientSlides)
        {
            foreach (var obj in slide.AllObjects())
            {
                _objects.TryAdd(obj.Id, obj);
            }
        }
    }

    public Project Project { get; }

    public Slide? FindSlide(string id) => _slides.GetValueOrDefault(id);
    public Scene? FindScene(string id) => _scenes.GetValueOrDefault(id);
    public Layer? FindLayer(string id) => _layers.GetValueOrDefault(id);
    public SlideObject? FindObject(string id) => _objects.GetValueOrDefault(id);
}
