using System.Reflection;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Layer settings a layer takes from its layout (<see cref="SlideLayout.LayerDefaults"/>, e.g. a
/// feedback layout's "dim the slide, show as dialog"): a layer follows every default it has not
/// overridden (<see cref="Layer.OverriddenProps"/>), and an edit to one of them overrides it.
/// </summary>
public static class LayerInheritance
{
    /// <summary>The layer settings a layout can give its layers.</summary>
    public static IReadOnlyList<string> Properties { get; } =
    [
        nameof(LayerDefaults.HideOtherLayers), nameof(LayerDefaults.HideBaseObjects), nameof(LayerDefaults.PauseBaseTimeline),
        nameof(LayerDefaults.PreventBaseClicks), nameof(LayerDefaults.Revisit), nameof(LayerDefaults.HideAtEnd),
        nameof(LayerDefaults.Presentation), nameof(LayerDefaults.DimBackground), nameof(LayerDefaults.Background),
        nameof(LayerDefaults.AllowSeeking),
    ];

    private static PropertyInfo LayerProp(string name) => typeof(Layer).GetProperty(name)!;
    private static PropertyInfo DefaultsProp(string name) => typeof(LayerDefaults).GetProperty(name)!;

    /// <summary>The layout the layer is bound to, if it resolves.</summary>
    public static SlideLayout? LayoutOf(Project project, Layer layer) => project.FindLayout(layer.LayoutId);

    /// <summary>The defaults the layer inherits; null when its layout gives none.</summary>
    public static LayerDefaults? DefaultsFor(Project project, Layer layer) => LayoutOf(project, layer)?.LayerDefaults;

    public static bool IsOverridden(Layer layer, string property) => layer.OverriddenProps?.Contains(property) == true;

    /// <summary>Writes the inherited values into the layer (not undoable; for new layers and syncs).</summary>
    public static void Apply(Project project, Layer layer)
    {
        if (DefaultsFor(project, layer) is not { } defaults) return;
        foreach (var name in Properties)
        {
            if (IsOverridden(layer, name)) continue;
            var value = DefaultsProp(name).GetValue(defaults);
            if (!Equals(LayerProp(name).GetValue(layer), value)) LayerProp(name).SetValue(layer, value);
        }
    }

    /// <summary>Applies the defaults to every layer bound to a layout, on the slides in
    /// <paramref name="only"/> (every slide when null).</summary>
    public static void Sync(Project project, IReadOnlySet<string>? only = null)
    {
        foreach (var slide in project.AllSlides())
        {
            if (only != null && !only.Contains(slide.Id)) continue;
            foreach (var layer in slide.AllLayers().Where(l => l.LayoutId != null))
                Apply(project, layer);
        }
    }

    /// <summary>Overridden-property list swap, undoable.</summary>
    private static IModelCommand Overrides(Layer layer, List<string>? next, string description)
    {
        var before = layer.OverriddenProps?.ToList();
        return new DelegateCommand(description, () => layer.OverriddenProps = next?.ToList(), () => layer.OverriddenProps = before?.ToList());
    }

    /// <summary>Sets a layer property; an inherited one becomes overridden.</summary>
    public static IModelCommand Set(Project project, Layer layer, string property, object? value, string description)
    {
        var set = SetPropertyCommand.Create(layer, property, value, description);
        if (!Properties.Contains(property) || DefaultsFor(project, layer) is null || IsOverridden(layer, property)) return set;
        var next = (layer.OverriddenProps ?? []).Append(property).ToList();
        return new CompositeCommand(description, [Overrides(layer, next, description), set]);
    }

    /// <summary>Makes an overridden property follow the layout again; null when it already does.</summary>
    public static IModelCommand? Reset(Project project, Layer layer, string property)
    {
        if (!IsOverridden(layer, property) || DefaultsFor(project, layer) is not { } defaults) return null;
        var next = layer.OverriddenProps!.Where(p => p != property).ToList();
        return new CompositeCommand("Reset " + property,
        [
            Overrides(layer, next.Count == 0 ? null : next, "Reset " + property),
            SetPropertyCommand.Create(layer, property, DefaultsProp(property).GetValue(defaults), "Reset " + property),
        ]);
    }

    /// <summary>The layer stops following its layout: every inherited setting is overridden.</summary>
    public static IModelCommand Diverge(Project project, Layer layer) =>
        Overrides(layer, Properties.ToList(), "Stop Following Layout");

    /// <summary>The layer follows its layout again: overrides cleared, defaults written.</summary>
    public static IModelCommand Rebase(Project project, Layer layer)
    {
        var cmds = new List<IModelCommand> { Overrides(layer, null, "Follow Layout") };
        if (DefaultsFor(project, layer) is { } defaults)
            foreach (var name in Properties)
                cmds.Add(SetPropertyCommand.Create(layer, name, DefaultsProp(name).GetValue(defaults), "Follow Layout"));
        return new CompositeCommand("Follow Layout", cmds);
    }

    /// <summary>The layer's settings become its layout's defaults, for every layer that follows it.</summary>
    public static IModelCommand Amend(Project project, Layer layer)
    {
        var layout = LayoutOf(project, layer) ?? throw new InvalidOperationException("The layer is not bound to a layout.");
        var before = layout.LayerDefaults;
        var after = LayerDefaults.From(layer);
        var clear = Overrides(layer, null, "Update Layout Defaults");
        return new DelegateCommand("Update Layout Defaults",
            () => { clear.Execute(); layout.LayerDefaults = after; Sync(project); },
            () => { layout.LayerDefaults = before; clear.Undo(); Sync(project); });
    }

    /// <summary>Sets one default of a layout and passes it to the layers that follow it.</summary>
    public static IModelCommand SetDefault(Project project, SlideLayout layout, string property, object? value)
    {
        var before = layout.LayerDefaults;
        var previous = before is null ? null : DefaultsProp(property).GetValue(before);
        // Layers that follow the layout take the new value; undo gives them back their own.
        var followers = project.AllSlides().SelectMany(s => s.AllLayers())
            .Where(l => l.LayoutId == layout.Id && !IsOverridden(l, property))
            .Select(l => (Layer: l, Value: LayerProp(property).GetValue(l))).ToList();
        return new DelegateCommand("Change Layout Layer Default",
            () =>
            {
                layout.LayerDefaults ??= new LayerDefaults();
                DefaultsProp(property).SetValue(layout.LayerDefaults, value);
                foreach (var (l, _) in followers) LayerProp(property).SetValue(l, value);
            },
            () =>
            {
                if (before is null) layout.LayerDefaults = null;
                else DefaultsProp(property).SetValue(before, previous);
                foreach (var (l, v) in followers) LayerProp(property).SetValue(l, v);
            });
    }
}
