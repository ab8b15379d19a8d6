using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;

namespace NortaRo.App.Services;

public static class Model3DService
{
    public const string NoEffect = "none";
    /// <summary>Resolve an insert request — "file" (to be picked) or a built-in sample key — to a
    /// named parameterless read. A cancelled picker is null, not an error.</summary>
    public static ModelSource? Resolve(string? source, Func<string?> pickFile)
    {
        ArgumentNullException.ThrowIfNull(pickFile);
        // A null source is treated like "file", so the picker opens.
        if (source is null || source == "file")
        {
            var path = pickFile();
            return path is null
                ? null
                : new ModelSource(System.IO.Path.GetFileName(path), () => ModelImporter.Import(path));
        }
        // An unknown sample key gives null, the same result as a cancelled picker.
        var sample = SampleModels.All.FirstOrDefault(s => s.Key == source);
        return sample is null
            ? null
            : new ModelSource(sample.Name + ".glb", () => ModelImporter.FromGlb(SampleModels.Create(sample.Key)));
    }

    /// <summary>Run a read off the UI thread, mapping its failures to an error message.</summary>
    public static async Task<(LoadedModel? Model, string? Error)> LoadAsync(ModelSource source)
    {
        ArgumentNullException.ThrowIfNull(source);
        try
        {
            // The read runs on the thread pool; exceptions other than the two caught kinds
            // propagate to the caller.
            var result = await Task.Run(source.Read);
            return (new LoadedModel(result, source.Name), null);
        }
        catch (ModelImportException ex)
        {
            return (null, "Could not import the 3D model:\n" + ex.Message);
        }
        catch (Exception ex) when (ex is System.IO.IOException or System.UnauthorizedAccessException)
        {
            return (null, "Could not read the file:\n" + ex.Message);
        }
    }

    /// <summary>Build the slide object for an inserted model — named "3D Model N", alt text from the
    /// file name, and a square on a Mobile slide like video, so its tall aspect reads in narrow widths.</summary>
    public static Model3DObject CreateObject(Slide slide, Asset asset, string modelName)
    {
        // The name counts over every object on the slide, so it stays unique on that slide.
        var obj = ObjectKinds.Create<Model3DObject>(ObjectKinds.NextName("3D Model", slide.AllObjects()));
        obj.AssetId = asset.Id;
        obj.Accessibility.AltText = System.IO.Path.GetFileNameWithoutExtension(modelName);
        // Mobile models size relative to the width with a 1:1 aspect.
        if (slide.Mode == SlideLayoutMode.Responsive)
        {
            obj.WidthMode = SizeMode.Percent;
            obj.AspectRatio = 1.0;
        }
        return obj;
    }

    public static string Describe(ModelInfo? i)
    {
        if (i is null) return "No model file";
        // The scene count is left out entirely when there are no clips.
        var scenes = i.Clips.Count > 0 ? $", {i.Clips.Count} scene{(i.Clips.Count == 1 ? "" : "s")}" : "";
        return $"{i.Triangles:N0} triangles, {i.Materials} material{(i.Materials == 1 ? "" : "s")}{scenes}";
    }

    /// <summary>The Properties panel's read-only hot-spot caption.</summary>
    public static string HotspotCaption(SlideObject? primary) =>
        primary is Model3DObject { Hotspots: { } hotspots } ? hotspots.Count switch
        {
            1 => "1 hotspot",
            0 => "No hotspots",
            var n => $"{n} hotspots",
        } : "";

    /// <summary>Whether a model carries 3D effects the 2D composite can't represent.</summary>
    public static bool HasModelEffects(Model3DObject m) =>
        Model3DEffects.IsModelOnly(m.Timeline.Entrance.Effect) ||
        Model3DEffects.IsModelOnly(m.Timeline.Exit.Effect) ||
        m.Timeline.Emphasis.Any(e => Model3DEffects.IsModelOnly(e.Kind));

    /// <summary>The 3D effect a model carries, as an effect-panel key — "none" if it has none.</summary>
    public static string CurrentEffect(Model3DObject m)
    {
        var tl = m.Timeline;
        // The checks run entrance, then emphasis, then exit, so a model with several 3D layers
        // reports the first one found in that order.
        if (tl.Entrance.Effect == AnimationEffect.Arrive) return "arrive";
        var e = tl.Emphasis.FirstOrDefault(e => Model3DEffects.IsModelOnly(e.Kind));
        if (e is not null)
        {
            return e.Kind switch
            {
                EmphasisKind.Turntable => "turntable",
                EmphasisKind.Swing => "swing",
                _ => "jumpAndTurn",
            };
        }
        return tl.Exit.Effect == AnimationEffect.Leave ? "leave" : NoEffect;
    }

    /// <summary>
    /// Counts every model-only layer, so SetEffect can tell a model carrying just the chosen preset
    /// from one carrying extras.
    /// </summary>
    private static int ModelEffectCount(Model3DObject m) =>
        (Model3DEffects.IsModelOnly(m.Timeline.Entrance.Effect) ? 1 : 0) +
        (Model3DEffects.IsModelOnly(m.Timeline.Exit.Effect) ? 1 : 0) +
        m.Timeline.Emphasis.Count(e => Model3DEffects.IsModelOnly(e.Kind));

    /// <summary>Replace each model's 3D effects with one preset (panel key; "none" clears them) — one
    /// undo step. Layers the model can't show are left untouched. Null when there's nothing to change.</summary>
    public static IModelCommand? SetEffect(IEnumerable<Model3DObject> models, string key)
    {
        // Keys match case-insensitively. A miss yields the default tuple, whose Key is null, so an
        // unknown key returns null and changes nothing.
        var choice = EffectChoices.FirstOrDefault(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
        if (choice.Key is null) return null;
        // Use the table's own spelling from here on, because the switch below and CurrentEffect
        // compare keys case-sensitively.
        key = choice.Key;
        var describe = key == NoEffect ? "Remove 3D Effect" : $"3D Effect {choice.Label}";
        var cmds = new List<IModelCommand>();
        foreach (var model in models)
        {
            // Skip a model that already carries exactly this preset and no other 3D layer, so
            // re-picking the same choice adds no undo step; for "none" that means no 3D layer at
            // all.
            if (CurrentEffect(model) == key && ModelEffectCount(model) == (key == NoEffect ? 0 : 1)) continue;
            var tl = model.Timeline;
            // Read the options from this model only, so its replacement preset keeps its own
            // direction, intensity and axis, or gets the defaults when it had no 3D layer.
            var (direction, intensity, axis) = FirstEffectOptions([model]);
            // The model's existing 3D layers are cleared; the chosen preset takes their place.
            var entrance = Model3DEffects.IsModelOnly(tl.Entrance.Effect) ? tl.Entrance with { Effect = AnimationEffect.None } : tl.Entrance;
            var exit = Model3DEffects.IsModelOnly(tl.Exit.Effect) ? tl.Exit with { Effect = AnimationEffect.None } : tl.Exit;
            var emphasis = tl.Emphasis.Where(e => !Model3DEffects.IsModelOnly(e.Kind)).ToList();
            switch (key)
            {
                case "arrive": entrance = entrance with { Effect = AnimationEffect.Arrive, Direction = direction, Intensity = intensity, Axis = axis }; break;
                case "leave": exit = exit with { Effect = AnimationEffect.Leave, Direction = direction, Intensity = intensity, Axis = axis }; break;
                case "turntable":
                case "swing":
                case "jumpAndTurn": // a turn — onto the model
                    var kind = key switch
                    {
                        "turntable" => EmphasisKind.Turntable,
                        "swing" => EmphasisKind.Swing,
                        _ => EmphasisKind.JumpAndTurn,
                    };
                    emphasis.Add(new EmphasisSpec
                    {
                        Kind = kind,
                        Start = Math.Round(tl.Start + 0.5, 2), // just after the object's own start
                        Direction = direction,
                        Intensity = intensity,
                        Axis = axis,
                    });
                    break;
            }
            // Only layers that actually differ become commands, so a model whose layers are
            // already equal to the preset contributes nothing.
            if (entrance != tl.Entrance) cmds.Add(SetPropertyCommand.Create(tl, nameof(TimelineInfo.Entrance), entrance, describe));
            if (exit != tl.Exit) cmds.Add(SetPropertyCommand.Create(tl, nameof(TimelineInfo.Exit), exit, describe));
            if (!emphasis.SequenceEqual(tl.Emphasis)) cmds.Add(SetPropertyCommand.Create(tl, nameof(TimelineInfo.Emphasis), emphasis, describe));
        }
        // One composite keeps the whole change across all models as a single undo step; an empty
        // list gives null rather than an empty command.
        return cmds.Count == 0 ? null : new CompositeCommand(describe, cmds);
    }

    /// <summary>The direction / substance / axis of the first 3D effect among the models (any layer),
    /// or the defaults when none has one — the seed for the effect panel's own options.</summary>
    public static (AnimationDirection Direction, double Intensity, ModelAxis Axis) FirstEffectOptions(IEnumerable<Model3DObject> models)
    {
        foreach (var model in models)
        {
            foreach (var spec in new[] { model.Timeline.Entrance, model.Timeline.Exit })
            {
                // Entrance is checked before exit, then emphasis, so the first model with any 3D
                // layer decides the options.
                if (Model3DEffects.IsModelOnly(spec.Effect)) return (spec.Direction, spec.Intensity, spec.Axis);
            }
            var e = model.Timeline.Emphasis.FirstOrDefault(e => Model3DEffects.IsModelOnly(e.Kind));
            if (e is not null) return (e.Direction, e.Intensity, e.Axis);
        }
        // Defaults when no model has a 3D layer, including an empty sequence.
        return (AnimationDirection.FromRight, 1, ModelAxis.Y);
    }

    /// <summary>Map each model-only 3D layer's entrance / exit / emphasis through an editor — one undo
    /// step. 2D layers and the timing are left to their own controls. Null when nothing changed.</summary>
    public static IModelCommand? EditEffects(IEnumerable<Model3DObject> models, Func<AnimationSpec, AnimationSpec> anim, Func<EmphasisSpec, EmphasisSpec> emph, string description)
    {
        var cmds = new List<IModelCommand>();
        foreach (var model in models)
        {
            var tl = model.Timeline;
            if (Model3DEffects.IsModelOnly(tl.Entrance.Effect))
                cmds.Add(SetPropertyCommand.Create(tl, nameof(TimelineInfo.Entrance), anim(tl.Entrance), description));
            if (Model3DEffects.IsModelOnly(tl.Exit.Effect))
                cmds.Add(SetPropertyCommand.Create(tl, nameof(TimelineInfo.Exit), anim(tl.Exit), description));
            // The whole emphasis list is rewritten, but only the model-only entries go through the
            // editor; the 2D entries keep their order and values.
            if (tl.Emphasis.Any(e => Model3DEffects.IsModelOnly(e.Kind)))
                cmds.Add(SetPropertyCommand.Create(tl, nameof(TimelineInfo.Emphasis),
                    tl.Emphasis.Select(e => Model3DEffects.IsModelOnly(e.Kind) ? emph(e) : e).ToList(), description));
        }
        return cmds.Count == 0 ? null : new CompositeCommand(description, cmds);
    }

    /// <summary>The 3D layer presets the effect panel offers (and that <see cref="SetEffect"/> applies)
    /// — Key, Label.</summary>
    public static IReadOnlyList<(string Key, string Label)> EffectChoices { get; } =
    [
        (NoEffect, "None"),
        ("arrive", "Arrive (entrance)"),
        ("turntable", "Turntable (emphasis)"),
        ("swing", "Swing (emphasis)"),
        ("jumpAndTurn", "Jump & Turn (emphasis)"),
        ("leave", "Leave (exit)"),
    ];

    /// <summary>A resolved model ready to insert — the import result and its name.</summary>
    public sealed record LoadedModel(ModelImportResult Result, string Name);

    /// <summary>A model read awaiting its bytes — named by its own file. Read is parameterless, so the
    /// caller runs it off the UI thread; a failure surfaces as <see cref="ModelImportException"/>.</summary>
    public sealed record ModelSource(string Name, Func<ModelImportResult> Read);
}
