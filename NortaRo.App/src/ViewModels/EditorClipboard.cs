using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Core.Tools;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The editor's own clipboard for slide objects: a self-contained copy of the objects with the
/// triggers they start, pasted back under fresh ids.
/// </summary>
public sealed class EditorClipboard
{
    /// <summary>How far each further paste onto a slide moves the copies.</summary>
    private const double PasteStep = 20;

    private string? _json;
    private IReadOnlyList<string> _sourceIds = [];
    private IReadOnlyList<SymbolDefinition> _definitions = [];
    private Dictionary<string, string> _sourceFormatting = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _pastes = new(StringComparer.Ordinal);

    public bool HasContent => _json != null;

    /// <summary>The layout mode of the slide the objects were copied from.</summary>
    public SlideLayoutMode SourceMode { get; private set; }

    public string? SourceSlideId { get; private set; }

    /// <summary>Copies the objects, the triggers they start and the symbols they link to.</summary>
    public void Copy(Slide slide, IReadOnlyList<SlideObject> objects, ThemeResolver source, Project project)
    {
        var fragment = Fragment(slide, objects);
        _json = ProjectSerializer.SerializeFragment(fragment);
        _sourceFormatting = PasteSpecial.KeepSourceMap(fragment, source);
        _sourceIds = objects.Select(o => o.Id).ToList();
        var symbolIds = objects.SelectMany(o => o.SelfAndDescendants()).Select(o => o.SymbolId)
            .Where(id => id != null).ToHashSet(StringComparer.Ordinal);
        _definitions = project.Symbols.Where(d => symbolIds.Contains(d.Id))
            .Select(d => ModelCloner.Clone(d, newIds: false)).ToList();
        SourceSlideId = slide.Id;
        SourceMode = slide.Mode;
        _pastes.Clear();
    }

    /// <summary>Fresh copies of what was copied, under new ids; with <paramref name="shift"/> the
    /// theme references are replaced by what the source theme showed. Null when empty.</summary>
    public (List<SlideObject>, List<Trigger>)? Materialize(bool shift = false)
    {
        if (_json == null) return null;
        var copy = ModelCloner.Clone(ProjectSerializer.DeserializeFragment<Layer>(_json), true,
            shift ? _sourceFormatting : null);
        return (copy.Objects.ToList(), copy.Triggers.ToList());
    }

    /// <summary>The offset of the next paste onto a slide: pasting back onto the source slide
    /// moves the copies at once, on another slide the first paste keeps their place.</summary>
    public double NextPasteOffset(string slideId)
    {
        var count = _pastes[slideId] = _pastes.GetValueOrDefault(slideId) + 1;
        return (slideId == SourceSlideId ? count : count - 1) * PasteStep;
    }

    /// <summary>The ids of the copied objects, in the order the pasted copies come in.</summary>
    public IReadOnlyList<string> SourceObjectIds() => _sourceIds;

    /// <summary>The symbols the copied objects are linked to.</summary>
    public IReadOnlyList<SymbolDefinition> LinkedDefinitions() => _definitions;

    /// <summary>Copies of the objects and of the slide's triggers they start, under fresh ids
    /// that the copied triggers point at.</summary>
    public static (List<SlideObject>, List<Trigger>) CloneWithTriggers(Slide slide, IReadOnlyList<SlideObject> objects)
    {
        var copy = ModelCloner.Clone(Fragment(slide, objects), newIds: true);
        return (copy.Objects.ToList(), copy.Triggers.ToList());
    }

    /// <summary>A detached layer holding the objects and the triggers that start from them.</summary>
    private static Layer Fragment(Slide slide, IReadOnlyList<SlideObject> objects)
    {
        var ids = objects.SelectMany(o => o.SelfAndDescendants()).Select(o => o.Id).ToHashSet(StringComparer.Ordinal);
        var fragment = new Layer();
        foreach (var o in objects) fragment.Objects.Add(o);
        foreach (var t in slide.AllLayers().SelectMany(l => l.Triggers))
            if (t.Event.GetSourceObjectId() is { } source && ids.Contains(source)) fragment.Triggers.Add(t);
        return fragment;
    }
}
