/*
 * Builds undoable model edits without applying them: each factory returns an IModelCommand whose
 * Execute and Undo do the work later. Model3DCommands turns view, frame, reset, asset and hotspot
 * changes on 3D models into PropertyBatchCommand lists of ShapeCommands.PlainWrite entries. When
 * one user action needs more than one command, it combines them in a CompositeCommand.
 * ModelCommands covers objects, states, slides, scenes, layers, triggers, variables and assets by
 * wrapping the owning collection in insert, remove, move or transfer commands, locating the owner
 * through ObjectLocation.Find or Project.FindSceneOf and throwing when it is absent. Every check
 * in this file throws while the command is being built, so a refused edit never produces a
 * command.
 */
using System.Collections.ObjectModel;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;

namespace NortaRo.Core.Commands;

/// <summary>Authoring operations over the model — each returns an undoable
/// command bound to its object graph.</summary>
public static class Model3DCommands
{
    /// <summary>
    /// Undo label given to the command Tumble produces.
    /// </summary>
    public const string RotateDescription = "Rotate 3D Model";
    public const string PanZoomDescription = "Pan & Zoom 3D Model";

    /// <summary>One undoable write of the view transform, on any number
    /// of models at once.</summary>
    public static IModelCommand SetView(IEnumerable<Model3DObject> models, Func<Model3DObject, ModelView> view, string description = "3D Model View")
    {
        // Seven writes per model, all in one batch, so a multi-selection undoes as one step; the
        // view callback is called once per model.
        var writes = new List<PropertyWrite>();
        foreach (var m in models)
        {
            var v = view(m);
            // Rotations go through WrapDegrees while the other fields are clamped to fixed ranges,
            // so out-of-range input is normalised rather than rejected.
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.RotationX), ModelViewMath.WrapDegrees(v.RotationX)));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.RotationY), ModelViewMath.WrapDegrees(v.RotationY)));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.RotationZ), ModelViewMath.WrapDegrees(v.RotationZ)));
            // For example a requested zoom of 7 is stored as 5.0 and 0.1 as 0.2; pan is held to
            // -1..1 and field of view to 5..90 on the following lines.
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.Zoom), Math.Clamp(v.Zoom, 0.2, 5.0)));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.PanX), Math.Clamp(v.PanX, -1.0, 1.0)));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.PanY), Math.Clamp(v.PanY, -1.0, 1.0)));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.FieldOfView), Math.Clamp(v.FieldOfView, 5.0, 90.0)));
        }
        // An empty model sequence still yields a batch, built from an empty write list.
        return new PropertyBatchCommand(description, writes);
    }

    /// <summary>One undoable write of a single model's whole transform.</summary>
    public static IModelCommand SetView(Model3DObject model, ModelView view, string description = "3D Model View")
        => SetView(new[] { model }, _ => view, description);

    /// <summary>Frame "Fit Frame" — the object's bounds and its viewpoint
    /// in one batch, so the model keeps filling its frame exactly.</summary>
    public static IModelCommand FitFrame(IEnumerable<Model3DObject> models,
        Func<Model3DObject, (double X, double Y, double Width, double Height, ModelView View)?> fit)
    {
        // Bounds and view share one batch, so undo cannot leave a frame sized for a different zoom
        // or pan.
        var writes = new List<PropertyWrite>();
        foreach (var m in models)
        {
            // A null result from fit skips that model entirely; rotation and field of view are not
            // written, and unlike SetView these values are stored without clamping.
            if (fit(m) is not (var x, var y, var w, var h, var v)) continue;
            writes.Add(ShapeCommands.PlainWrite(m, nameof(ShapeObject.X), x));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(ShapeObject.Y), y));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(ShapeObject.Width), w));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(ShapeObject.Height), h));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.Zoom), v.Zoom));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.PanX), v.PanX));
            writes.Add(ShapeCommands.PlainWrite(m, nameof(Model3DObject.PanY), v.PanY));
        }
        return new PropertyBatchCommand("Fit Frame to 3D Model", writes);
    }

    /// <summary>
    /// Keeps each model's current zoom, pan and field of view and replaces only the three rotations
    /// with the preset's; SetView then wraps them as usual and labels the step with the preset
    /// name.
    /// </summary>
    public static IModelCommand ApplyPreset(IEnumerable<Model3DObject> models, ModelViewPreset preset)
        => SetView(models, m =>
        {
            var v = m.GetView();
            v.RotationX = preset.X;
            v.RotationY = preset.Y;
            v.RotationZ = preset.Z;
            return v;
        }, $"3D Model View: {preset.Name}");

    /// <summary>A free tumble — the drag's per-step deltas summed onto the
    /// view the drag started from, recorded once at release.</summary>
    public static IModelCommand Tumble(Model3DObject model, ModelView start, double dxPixels, double dyPixels)
        => SetView(model, ModelViewMath.Tumble(start, dxPixels, dyPixels, 0.5), RotateDescription);

    /// <summary>Reset 3D Model (and Size): the viewpoint default, plus —
    /// with <paramref name="size"/> — the default size around the old
    /// centre, unrotated, in one undoable step.</summary>
    public static IModelCommand Reset(IEnumerable<Model3DObject> models, bool size, double defaultSize = 360)
    {
        // Materialised once so the view reset and the size pass walk the same models, even if the
        // input can only be enumerated once.
        var list = models.ToList();
        var parts = new List<IModelCommand>
        {
            SetView(list, _ => ModelView.Default, size ? "Reset 3D Model and Size" : "Reset 3D Model"),
        };
        // Without size the result is the SetView command alone, not wrapped in a composite.
        if (size)
        {
            var writes = new List<PropertyWrite>();
            foreach (var o in list)
            {
                // The centre is read from the current bounds while the command is built; e.g.
                // X=100, Width=200 gives cx=200, and with defaultSize 360 the new X is 200-180=20.
                double cx = o.X + o.Width / 2, cy = o.Y + o.Height / 2;
                // Only axes in Fixed mode get the default size, yet X and Y below are still
                // centred using defaultSize either way.
                if (o.WidthMode == SizeMode.Fixed) writes.Add(ShapeCommands.PlainWrite(o, nameof(ShapeObject.Width), defaultSize));
                if (o.HeightMode == SizeMode.Fixed) writes.Add(ShapeCommands.PlainWrite(o, nameof(ShapeObject.Height), defaultSize));
                writes.Add(ShapeCommands.PlainWrite(o, nameof(ShapeObject.X), Math.Round(cx - defaultSize / 2, 2)));
                writes.Add(ShapeCommands.PlainWrite(o, nameof(ShapeObject.Y), Math.Round(cy - defaultSize / 2, 2)));
                // This is the shape-level Rotation, separate from the RotationX/Y/Z view fields
                // reset by the first part.
                writes.Add(ShapeCommands.PlainWrite(o, nameof(ShapeObject.Rotation), 0.0));
            }
            parts.Add(new PropertyBatchCommand("Reset 3D Model and Size", writes));
        }
        // Parts run in list order, view first and size second; the composite's undo reverses that.
        return parts.Count == 1 ? parts[0] : new CompositeCommand(size ? "Reset 3D Model and Size" : "Reset 3D Model", parts);
    }

    /// <summary>Replace Model: the new asset plus the stale Animation Clip
    /// cleared when it isn't in the new model's clips — as one undo.</summary>
    public static IModelCommand ChangeModel(Project project, Model3DObject model, Asset asset, IReadOnlyList<ModelClip> clips)
    {
        var parts = new List<IModelCommand>();
        // The asset is imported only when the project has none with this Id, so picking an asset
        // already in the project adds no second copy.
        if (project.FindAsset(asset.Id) == null) parts.Add(ModelCommands.AddAsset(project, asset));
        var writes = new List<PropertyWrite> { ShapeCommands.PlainWrite(model, nameof(Model3DObject.AssetId), asset.Id) };
        // A clip name missing from the supplied clips is cleared; with an empty clips list any set
        // clip is cleared, and a null clip is left untouched.
        var clip = model.AnimationClip;
        if (clip != null && !clips.Any(c => c.Name == clip))
            writes.Add(ShapeCommands.PlainWrite(model, nameof(Model3DObject.AnimationClip), (string?)null));
        parts.Add(new PropertyBatchCommand("Change 3D Model", writes));
        // Without an import the batch is returned on its own.
        return parts.Count == 1 ? parts[0] : new CompositeCommand("Change 3D Model", parts);
    }

    /// <summary>Add Hotspot: an anchor where the surface was clicked,
    /// one undo step, capped at 40.</summary>
    public static IModelCommand? AddHotspot(Model3DObject model, Vec3 point, Vec3 normal, string? label = null)
    {
        // At 40 or more hotspots no command is built and null comes back, so callers must check
        // before executing.
        if (model.Hotspots.Count >= 40) return null;
        // The default label numbers from the count at build time: with 3 hotspots the new one is
        // "Hotspot 4", whatever the existing labels say.
        var h = new Model3DHotspot
        {
            X = point.X, Y = point.Y, Z = point.Z,
            NX = normal.X, NY = normal.Y, NZ = normal.Z,
            Label = label ?? $"Hotspot {model.Hotspots.Count + 1}",
        };
        return new InsertItemCommand<Model3DHotspot>(model.Hotspots, h, -1, "Add 3D Hotspot");
    }

    public static IModelCommand RemoveHotspot(Model3DObject model, Model3DHotspot hotspot)
        => new RemoveItemCommand<Model3DHotspot>(model.Hotspots, hotspot, "Remove 3D Hotspot");

    /// <summary>
    /// Position and normal are written together so an undo restores the anchor and its facing as a
    /// pair.
    /// </summary>
    public static IModelCommand MoveHotspot(Model3DHotspot h, Vec3 point, Vec3 normal)
        => new PropertyBatchCommand("Move 3D Hotspot", new[]
        {
            ShapeCommands.PlainWrite(h, nameof(Model3DHotspot.X), point.X),
            ShapeCommands.PlainWrite(h, nameof(Model3DHotspot.Y), point.Y),
            ShapeCommands.PlainWrite(h, nameof(Model3DHotspot.Z), point.Z),
            ShapeCommands.PlainWrite(h, nameof(Model3DHotspot.NX), normal.X),
            ShapeCommands.PlainWrite(h, nameof(Model3DHotspot.NY), normal.Y),
            ShapeCommands.PlainWrite(h, nameof(Model3DHotspot.NZ), normal.Z),
        });

    /// <summary>A multi-object 3D property edit — one undo step across
    /// the selection.</summary>
    public static IModelCommand Set(IEnumerable<Model3DObject> models, string property, object? value, string description)
        => new PropertyBatchCommand(description, models.Select(m => ShapeCommands.PlainWrite(m, property, value)));
}

public static class ModelCommands
{
    // ---- objects ---------------------------------------------------------
    public static IModelCommand AddObject(Layer layer, SlideObject obj, int index = -1)
        => new InsertItemCommand<SlideObject>(layer.Objects, obj, index, "Insert " + obj.Name);

    /// <summary>
    /// Same as the layer overload but inserts into a container's Children collection.
    /// </summary>
    public static IModelCommand AddObject(ContainerObject container, SlideObject obj, int index = -1)
        => new InsertItemCommand<SlideObject>(container.Children, obj, index, "Insert " + obj.Name);

    public static IModelCommand DeleteObject(Slide slide, SlideObject obj)
    {
        // An object not on the slide raises ArgumentException here; loc.Owner is whichever
        // collection actually holds the object, layer or container.
        var loc = ObjectLocation.Find(slide, obj)
            ?? throw new ArgumentException("Object is not on the slide.", nameof(obj));
        return new RemoveItemCommand<SlideObject>(loc.Owner, obj, "Delete " + obj.Name);
    }

    /// <summary>
    /// Each deletion locates its object while the composite is built, so every object must be on
    /// the slide beforehand; undo restores them in reverse order.
    /// </summary>
    public static IModelCommand DeleteObjects(Slide slide, IEnumerable<SlideObject> objects)
        => new CompositeCommand("Delete", objects.Select(o => DeleteObject(slide, o)).ToList());

    public static IModelCommand DuplicateObject(Slide slide, SlideObject obj, double dx = 20, double dy = 20)
        => DuplicateObject(slide, obj, out _, dx, dy);

    public static IModelCommand DuplicateObject(Slide slide, SlideObject obj, out SlideObject copy, double dx = 20, double dy = 20)
    {
        var loc = ObjectLocation.Find(slide, obj)
            ?? throw new ArgumentException("Object is not on the slide.", nameof(obj));
        copy = NortaRo.Core.IO.ModelCloner.CloneObject(obj, true);
        // The trailing counter is stripped before NextName picks against every object on the
        // slide, so duplicating "Text 1" starts from the base "Text".
        copy.Name = ObjectKinds.NextName(StripNumber(obj.Name), slide.AllObjects());
        // The offset applies only to top-level objects or children of a Static container; children
        // of containers in other modes keep the clone's coordinates.
        if (loc.Parent == null || loc.Parent.Mode == ContainerMode.Static)
        {
            copy.X += dx;
            copy.Y += dy;
        }
        // The copy goes right after the original in the same owner collection.
        return new InsertItemCommand<SlideObject>(loc.Owner, copy, loc.Index + 1, "Duplicate " + obj.Name);
    }

    public static IModelCommand MoveObject(Slide slide, SlideObject obj, IList<SlideObject> destination, int index = -1)
    {
        var loc = ObjectLocation.Find(slide, obj)
            ?? throw new ArgumentException("Object is not on the slide.", nameof(obj));
        // Refuses to nest a container in itself or in any descendant container by comparing
        // Children references; the check runs only when destination is an
        // ObservableCollection<SlideObject>.
        if (obj is ContainerObject container && destination is ObservableCollection<SlideObject> dest
            && container.SelfAndDescendants().OfType<ContainerObject>().Any(x => ReferenceEquals(x.Children, dest)))
            throw new InvalidOperationException("A container cannot be moved into itself.");

        // Within the same owner this is a reorder, with a negative index meaning the last
        // position; across owners it is a transfer and index is passed on unchanged.
        return ReferenceEquals(loc.Owner, destination)
            ? new MoveItemCommand<SlideObject>(loc.Owner, obj, index < 0 ? loc.Owner.Count - 1 : index, "Move " + obj.Name)
            : new TransferItemCommand<SlideObject>(loc.Owner, destination, obj, index, "Move " + obj.Name);
    }

    public enum ZOrder { BringToFront, BringForward, SendBackward, SendToBack }

    public static IModelCommand Arrange(Slide slide, SlideObject obj, ZOrder order)
    {
        var loc = ObjectLocation.Find(slide, obj)
            ?? throw new ArgumentException("Object is not on the slide.", nameof(obj));
        // Targets stay inside the owner's bounds; e.g. with 5 items and the object at index 4,
        // BringForward gives min(4, 5) = 4 and it stays put. SendToBack falls to the default case,
        // 0.
        int target = order switch
        {
            ZOrder.BringToFront => loc.Owner.Count - 1,
            ZOrder.BringForward => Math.Min(loc.Owner.Count - 1, loc.Index + 1),
            ZOrder.SendBackward => Math.Max(0, loc.Index - 1),
            _ => 0,
        };
        // The undo label is the enum name, such as "BringToFront".
        return new MoveItemCommand<SlideObject>(loc.Owner, obj, target, order.ToString());
    }

    public static IModelCommand SetBounds(SlideObject obj, double x, double y, double width, double height)
    {
        // The four values form one tuple property named "Bounds", so a single undo restores
        // position and size together.
        return new SetPropertyCommand<(double X, double Y, double W, double H)>(obj, "Bounds",
            () => (obj.X, obj.Y, obj.Width, obj.Height),
            v => { obj.X = v.X; obj.Y = v.Y; obj.Width = v.W; obj.Height = v.H; },
            (x, y, width, height), "Move " + obj.Name);
    }

    /// <summary>Sets an object's Text — one coalesced step while editing it.</summary>
    public static IModelCommand SetText(SlideObject obj, RichText text)
    {
        return new SetPropertyCommand<RichText>(obj, "Text",
            () => obj.Text,
            v => obj.Text = v,
            text, "Edit Text");
    }

    /// <summary>Adds a new object state; a name already in use is refused.</summary>
    public static IModelCommand AddState(SlideObject obj, ObjectState state)
    {
        // Checked when the command is built, so a duplicate name never reaches the collection.
        if (obj.HasState(state.Name)) throw new InvalidOperationException("State '" + state.Name + "' already exists.");
        return new InsertItemCommand<ObjectState>(obj.States, state, -1, "Add State " + state.Name);
    }

    /// <summary>Deletes an object state.</summary>
    public static IModelCommand RemoveState(SlideObject obj, ObjectState state)
        => new RemoveItemCommand<ObjectState>(obj.States, state, "Delete State " + state.Name);

    // ---- scenes / slides / layers ---------------------------------------
    public static IModelCommand AddSlide(Scene scene, Slide slide, int index = -1)
        => new InsertItemCommand<Slide>(scene.Slides, slide, index, "New Slide " + slide.Name);

    public static IModelCommand DeleteSlide(Project project, Slide slide)
    {
        var scene = project.FindSceneOf(slide)
            ?? throw new ArgumentException("Slide is not in the project.", nameof(slide));
        return new RemoveItemCommand<Slide>(scene.Slides, slide, "Delete Slide " + slide.Name);
    }

    public static IModelCommand DuplicateSlide(Project project, Slide slide, out Slide copy)
    {
        var scene = project.FindSceneOf(slide)
            ?? throw new ArgumentException("Slide is not in the project.", nameof(slide));
        copy = NortaRo.Core.IO.ModelCloner.CloneSlide(slide, true);
        // "Intro" becomes "Intro (copy)"; unlike objects no counter is applied, so duplicating the
        // same slide twice gives two slides with that name.
        copy.Name = slide.Name + " (copy)";
        // The copy is inserted immediately after the original in its scene.
        return new InsertItemCommand<Slide>(scene.Slides, copy, scene.Slides.IndexOf(slide) + 1, "Duplicate Slide " + slide.Name);
    }

    /// <summary>Moves a slide within a scene or into another one.
    /// The slide keeps its object clones — only its position changes.</summary>
    public static IModelCommand MoveSlide(Project project, Slide slide, Scene destination, int index)
    {
        var scene = project.FindSceneOf(slide)
            ?? throw new ArgumentException("Slide is not in the project.", nameof(slide));
        // Same scene means a reorder to index; otherwise the slide is transferred into
        // destination.Slides at index.
        return ReferenceEquals(scene, destination)
            ? new MoveItemCommand<Slide>(scene.Slides, slide, index, "Move Slide")
            : new TransferItemCommand<Slide>(scene.Slides, destination.Slides, slide, index, "Move Slide");
    }

    public static IModelCommand AddScene(Project project, Scene scene, int index = -1)
        => new InsertItemCommand<Scene>(project.Scenes, scene, index, "New Scene " + scene.Name);

    public static IModelCommand DeleteScene(Project project, Scene scene)
        => new RemoveItemCommand<Scene>(project.Scenes, scene, "Delete Scene " + scene.Name);

    public static IModelCommand AddLayer(Slide slide, Layer layer, int index = -1)
        => new InsertItemCommand<Layer>(slide.Layers, layer, index, "New Layer " + layer.Name);

    public static IModelCommand DeleteLayer(Slide slide, Layer layer)
    {
        // Refused before any command exists, so the base layer always stays on the slide.
        if (layer.IsBase) throw new InvalidOperationException("The base layer cannot be deleted.");
        return new RemoveItemCommand<Layer>(slide.Layers, layer, "Delete Layer " + layer.Name);
    }

    // ---- triggers --------------------------------------------------------
    public static IModelCommand AddTrigger(Layer layer, Trigger trigger, int index = -1)
        => new InsertItemCommand<Trigger>(layer.Triggers, trigger, index, "Add Trigger");

    public static IModelCommand RemoveTrigger(Layer layer, Trigger trigger)
        => new RemoveItemCommand<Trigger>(layer.Triggers, trigger, "Delete Trigger");

    /// <summary>Edits an existing trigger in place: one undoable step.</summary>
    public static IModelCommand EditTrigger(Trigger trigger, TriggerAction action, TriggerEvent @event,
        IReadOnlyList<TriggerCondition> conditions)
    {
        // Action, event and conditions travel as one tuple value so undo restores the whole
        // definition at once.
        return new SetPropertyCommand<(TriggerAction, TriggerEvent, IReadOnlyList<TriggerCondition>)>(trigger, "Definition",
            () => (trigger.Action, trigger.Event, trigger.Conditions),
            v => { trigger.Action = v.Item1; trigger.Event = v.Item2; trigger.Conditions = v.Item3; },
            (action, @event, conditions), "Edit Trigger");
    }

    // ---- variables & assets ---------------------------------------------
    public static IModelCommand AddVariable(Project project, Variable variable)
    {
        // The name must be valid and must not clash with a project variable or a built-in one;
        // each failure throws before any change.
        if (!Variable.IsValidName(variable.Name)) throw new ArgumentException($"'{variable.Name}' is not a valid variable name.");
        if (project.FindVariable(variable.Name) != null || BuiltInVariables.IsBuiltIn(variable.Name))
            throw new InvalidOperationException($"A variable named '{variable.Name}' already exists.");
        return new InsertItemCommand<Variable>(project.Variables, variable, -1, "Add Variable " + variable.Name);
    }

    public static IModelCommand RemoveVariable(Project project, Variable variable)
        => new RemoveItemCommand<Variable>(project.Variables, variable, "Delete Variable " + variable.Name);

    /// <summary>
    /// The undo label uses the asset's OriginalName.
    /// </summary>
    public static IModelCommand AddAsset(Project project, Asset asset)
        => new InsertItemCommand<Asset>(project.Assets, asset, -1, "Import " + asset.OriginalName);

    /// <summary>Strips a trailing " N" counter so duplicates read "Text 1"
    /// rather than "Text 1 2".</summary>
    private static string StripNumber(string name)
    {
        int space = name.LastIndexOf(' ');
        // "Text 1" gives "Text", while "Text" and "Rect A" are unchanged; space > 0 leaves a name
        // whose only space is at the start whole, and int.TryParse also accepts "Text -2".
        return space > 0 && int.TryParse(name[(space + 1)..], out _) ? name[..space] : name;
    }
}
