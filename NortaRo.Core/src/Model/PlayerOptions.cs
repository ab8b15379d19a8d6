using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Integrity;

namespace NortaRo.Core.Model;

/// <summary>What one slide's preview layout changes relative to the project's player settings.</summary>
/// <remarks>
/// <b>Instances are immutable.</b> Each member either inherits the project's setting or
/// switches it on or off; <see cref="Default"/> inherits everything.
/// </remarks>
public sealed record SlidePlayerOptions
{
    public static SlidePlayerOptions Default { get; } = new();

    public OptionOverride PrevButton { get; init; }
    public OptionOverride NextButton { get; init; }
    public OptionOverride SubmitButton { get; init; }
    public OptionOverride Swipe { get; init; }
    public OptionOverride Menu { get; init; }
    public OptionOverride Seekbar { get; init; }
    public OptionOverride Title { get; init; }
    public OptionOverride Resources { get; init; }
    public OptionOverride AllowSeeking { get; init; }
    public OptionOverride BackgroundAudio { get; init; }

    public NextGate NextEnabled { get; init; }

    /// <summary>
    /// Derived from BackgroundAudio, so it is left out of JSON to avoid storing the same fact
    /// twice.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool PlaysBackgroundAudio => BackgroundAudio != OptionOverride.Off;

    /// <summary>True once no member asks for anything.</summary>
    public bool IsDefault => this == Default;

    /// <summary>Whether this slide changes <paramref name="feature"/> at all.</summary>
    public bool Overrides(Func<SlidePlayerOptions, OptionOverride> feature) => feature(this) != OptionOverride.Inherit;

    /// <summary>What this slide's preview shows, by resolving the overrides against the project settings.</summary>
    public EffectivePlayerFeatures Resolve(PlayerSettings project) => new(
        Pick(PrevButton, project.ShowPrevNext), Pick(NextButton, project.ShowPrevNext),
        Pick(SubmitButton, true), Pick(Swipe, project.SwipeNavigation),
        Pick(Menu, project.ShowSidebarMenu), Pick(Seekbar, project.ShowSeekbar),
        Pick(Title, project.ShowTitle), Pick(Resources, project.ShowResources),
        Pick(AllowSeeking, project.AllowSeeking));

    /// <summary>
    /// Inherit, and any value other than On or Off, falls back to the project's setting.
    /// </summary>
    private static bool Pick(OptionOverride o, bool inherited) => o switch
    {
        OptionOverride.On => true,
        OptionOverride.Off => false,
        _ => inherited,
    };
}

// =========================================================================
//  Per-state visual appearance
// =========================================================================

/// <summary>The single place that decides <i>whose</i> copy of an object's appearance is read and
/// edited.</summary>
/// <remarks>
/// Reading falls back to the owner: a named state with nothing of its own renders identically to
/// making no change at all. Editing creates the state's own copy instead of touching the base.
/// </remarks>
public static class StateLook
{
    /// <summary>The state's own record, or <c>null</c> when <paramref name="state"/> has none.</summary>
    public static ObjectState? Find(SlideObject o, string state)
        => state is not null && !string.Equals(state, "Normal", StringComparison.OrdinalIgnoreCase)
            ? o.FindState(state) : null;

    /// <summary>The effects a state should be <i>painted</i> with.</summary>
    public static ObjectEffects EffectsFor(SlideObject o, string state) => Find(o, state)?.Effects ?? o.Effects;

    /// <summary>The stroke dash a state should be <i>painted</i> with.</summary>
    public static StrokeDash StrokeDashFor(SlideObject o, string state) => Find(o, state)?.StrokeDash ?? o.StrokeDash;

    /// <summary>The effects a state should be <i>edited</i> through. For <c>Normal</c> that is the
    /// owner itself; for a named state it is the state's own copy, created — seeded from the
    /// effects it was inheriting — on first use, with that creation reported through
    /// <paramref name="first"/>.</summary>
    public static ObjectEffects EffectsToEdit(SlideObject o, string state, out IModelCommand? first)
    {
        // Assigned first so every return path leaves first null unless a new copy is made.
        first = null;
        var own = Find(o, state);
        if (own is null)
            return o.Effects;

        if (own.Effects is { } existing)
            return existing;

        // The copy is seeded from the base effects the state was inheriting, so the first edit
        // changes only one property instead of resetting the rest.
        var copy = o.Effects.Clone();
        // The copy is handed back even before the command runs, so the caller's set command
        // targets the same instance the state will hold.
        first = SetPropertyCommand.Create(own, nameof(ObjectState.Effects), copy, "State Effects");
        return copy;
    }

    /// <summary>Sets an effect property on a set of objects, as undoable commands — a named state
    /// gets its own copy of the effects the first time it is touched.</summary>
    public static List<IModelCommand> SetEffect(IEnumerable<SlideObject> objects, Func<SlideObject, string> stateOf,
        string property, object? value, string? description = null)
    {
        var commands = new List<IModelCommand>();
        foreach (var o in objects)
        {
            // The seeding command, when present, is added ahead of the property change so the copy
            // exists in the model before it is edited.
            var effects = EffectsToEdit(o, stateOf(o), out var first);
            if (first is not null)
                commands.Add(first);
            commands.Add(SetPropertyCommand.Create(effects, property, value, description));
        }
        return commands;
    }

    public static IModelCommand SetStrokeDash(SlideObject o, string state, StrokeDash dash, string? description = null)
    {
        // Normal, or a state the object lacks, writes the base object's own dash.
        var own = Find(o, state);
        if (own is null)
            return SetPropertyCommand.Create(o, nameof(SlideObject.StrokeDash), dash, description);

        // A dash equal to the base's is stored as null, so the state inherits it.
        return SetPropertyCommand.Create(own, nameof(ObjectState.StrokeDash), dash == o.StrokeDash ? null : dash, description);
    }

    /// <summary>
    /// Any one of the four copies counts; a state with all four null renders exactly like the base.
    /// </summary>
    public static bool HasOwnLook(ObjectState s) => s.Effects is not null || s.StrokeDash is not null || s.Picture is not null || s.Crop is not null;

    // --- Pictures -----------------------------

    /// <summary>The picture composition a state should be <i>painted</i> with — its own, else the base's inherited one.</summary>
    public static PictureLook PictureFor(ImageObject image, string state)
        => Find(image, state)?.Picture ?? PictureLook.Of(image);

    /// <summary>The composition a state should be <i>edited</i> through. For <c>Normal</c> that is
    /// the image itself; for a named state it is the state's own copy, created — seeded from what
    /// showed — on first use, reported through <paramref name="first"/> exactly as
    /// <see cref="EffectsToEdit"/> does for effects.</summary>
    public static object PictureToEdit(ImageObject image, string state, out IModelCommand? first)
    {
        first = null;
        var own = Find(image, state);
        if (own is null)
            return image;

        if (own.Picture is { } existing)
            return existing;

        // Seeded from what the image showed, so a first edit keeps the rest of the inherited
        // composition.
        var copy = PictureLook.Of(image);
        first = SetPropertyCommand.Create(own, nameof(ObjectState.Picture), copy, "State Picture");
        return copy;
    }

    /// <summary>Sets a composition property on a set of images, as undoable commands — a named
    /// state gets its own copy the first time it is touched.</summary>
    public static List<IModelCommand> SetPicture(IEnumerable<ImageObject> images, Func<SlideObject, string> stateOf,
        string property, object? value, string? description = null)
    {
        var commands = new List<IModelCommand>();
        foreach (var o in images)
        {
            // In a named state a crop property goes through SetCrop, so the state's whole crop is
            // stored at once; in Normal it falls through to the per-property paths below.
            if (PictureCrop.Owns(property) && Find(o, stateOf(o)) is not null)
            {
                // A null value becomes 0 before conversion, so clearing a crop edge sets it to
                // zero instead of throwing.
                commands.Add(SetCrop(o, stateOf(o), CropFor(o, stateOf(o)).With(property, Convert.ToDouble(value ?? 0d)), description));
                continue;
            }

            // Checked before PictureToEdit, so a property outside the look never creates a state
            // copy that would then go unused.
            if (!PictureLook.Owns(property))
            {
                // A picture property the look does not carry writes the base object directly.
                commands.Add(SetPropertyCommand.Create(o, property, value, description));
                continue;
            }

            // The first-use command comes before the set, so undo runs them in reverse and removes
            // the copy only after the value change is undone.
            var target = PictureToEdit(o, stateOf(o), out var first);
            if (first is not null)
                commands.Add(first);
            commands.Add(SetPropertyCommand.Create(target, property, value, description));
        }
        return commands;
    }

    /// <summary>Reads one picture property from its real home: the crop for a crop property, the
    /// state's own composition when it has one, otherwise the image object itself.</summary>
    public static object? PictureValue(ImageObject image, string state, string property)
    {
        // Crop properties are read before the look so a state's own crop wins over the base image
        // values.
        if (PictureCrop.Owns(property))
            return CropFor(image, state).Get(property);

        if (PictureLook.Owns(property) && Find(image, state)?.Picture is { } mine)
            return mine.Get(property);

        // Properties not on ImageObject read as null instead of throwing.
        return typeof(ImageObject).GetProperty(property)?.GetValue(image);
    }

    // --- The crop -------------------------------------------------------------------------
    //
    // The crop belongs to the state that carries its own copy, or to the image itself in
    // <c>Normal</c>.

    /// <summary>The crop a player would render — the state's own copy, else the picture's.</summary>
    public static PictureCrop CropFor(ImageObject image, string state)
        => Find(image, state)?.Crop ?? PictureCrop.Of(image);

    /// <summary>Sets the whole crop at once, reported as one command. <c>Normal</c> replaces the
    /// image's own crop properties; a named state stores the crop as its own copy.</summary>
    public static IModelCommand SetCrop(ImageObject image, string state, PictureCrop crop, string? description = null)
    {
        // A named state gets the whole crop as one value; Normal spreads it over the image's
        // separate crop properties in one composite so undo restores all of them together.
        var own = Find(image, state);
        if (own is not null)
            return SetPropertyCommand.Create(own, nameof(ObjectState.Crop), crop, description ?? "Crop");

        return new CompositeCommand(description ?? "Crop", PictureCrop.Properties
            .Select(p => SetPropertyCommand.Create(image, p, crop.Get(p), description)).ToList());
    }

    // --- What may differ ------------------------------------------------------

    /// <summary>Whether a property's value may differ between states.</summary>
    public static bool IsPerState(string property) => PerStateProperties.Contains(property);

    /// <summary>The properties a state may give its own value.</summary>
    public static IReadOnlySet<string> PerStateProperties { get; }
        = new HashSet<string>(StringComparer.Ordinal)
        {
            "X", "Y", "Width", "Height", "Rotation", "Opacity", "Fill", "Stroke", "StrokeWidth", "CornerRadius", "FontScale",
        };
}

/// <summary>Which object, and which of its states, an object belongs to.</summary>
public sealed record StateMembership
{
    public string ObjectId { get; init; } = "";
    public string State { get; init; } = "Normal";
}

/// <summary>One answer part an object carries.</summary>
public sealed record AnswerPart
{
    public string QuestionId { get; init; } = "";
    public string Role { get; init; } = "";
    public string? ItemId { get; init; }
    public string? ScaleId { get; init; }
}

public static class StateObjects
{
    /// <summary>Whether this object is a state member at all.</summary>
    public static bool IsMember(SlideObject o) => o.StateOf?.ObjectId is { Length: > 0 };

    /// <summary>The object this one is a member of on the same slide — <c>null</c> for an ordinary
    /// object, and for a leftover reference to one that was deleted since.</summary>
    public static SlideObject? OwnerOf(SlideObject member, IEnumerable<SlideObject> all)
    {
        var membership = member.StateOf;
        if (membership?.ObjectId is not { Length: > 0 })
            return null;

        // The member itself is skipped, so an object whose membership names its own id never owns
        // itself.
        var owner = all.FirstOrDefault(o => !ReferenceEquals(o, member) && string.Equals(o.Id, membership.ObjectId, StringComparison.Ordinal));

        // A member of a state the owner no longer has is not a member.
        return owner is not null && owner.HasState(membership.State) ? owner : null;
    }

    /// <summary>The <paramref name="member"/>'s owner within the same slide, tree and all.</summary>
    public static SlideObject? OwnerOf(SlideObject member, Slide slide)
        => IsMember(member) ? OwnerOf(member, slide.AllObjects()) : null;

    /// <summary>Whether this object is a member of the named state specifically.</summary>
    public static bool BelongsTo(SlideObject member, string? stateName)
        => member.StateOf is { } m && string.Equals(m.State, stateName ?? "Normal", StringComparison.OrdinalIgnoreCase);

    /// <summary>Every member of <paramref name="owner"/> on the slide, optionally only those of one state.</summary>
    public static List<SlideObject> MembersOf(Slide slide, SlideObject owner, string? stateName = null)
        => MembersOf(slide.AllObjects(), owner, stateName);

    /// <summary>
    /// Without stateName every state's members are returned; state names compare case-insensitively
    /// while owner ids compare ordinally.
    /// </summary>
    public static List<SlideObject> MembersOf(IEnumerable<SlideObject> all, SlideObject owner, string? stateName = null)
        => all.Where(o => o.StateOf is { } m
            && string.Equals(m.ObjectId, owner.Id, StringComparison.Ordinal)
            && (stateName is null || string.Equals(m.State, stateName, StringComparison.OrdinalIgnoreCase))).ToList();

    /// <summary>A predicate for a walk over every object on a slide: given an object, whether it is
    /// shown in its owner's current state.
    ///
    /// Objects that are not state members, whose owner is missing, or whose owner no longer has the
    /// state are always shown. <paramref name="stateFor"/> is asked about each owner. The lookup is
    /// built once per walk.</summary>
    public static Func<SlideObject, bool> ShownFilter(Slide slide, Func<SlideObject, string?> stateFor)
        => ShownFilter(slide.AllObjects(), stateFor);

    /// <summary>
    /// Returns a per-walk predicate; the object list is copied once, so later changes to the slide
    /// are not seen by the returned filter.
    /// </summary>
    public static Func<SlideObject, bool> ShownFilter(IEnumerable<SlideObject> objects, Func<SlideObject, string?> stateFor)
    {
        var all = objects.ToList();

        // The common case — no state management on the slide at all — stays a constant.
        if (!all.Any(IsMember))
            return static _ => true;

        // The first object with a given id wins; a later object with a duplicate id is never
        // treated as an owner.
        var byId = new Dictionary<string, SlideObject>(StringComparer.Ordinal);
        foreach (var o in all)
            byId.TryAdd(o.Id, o);

        // Checks run in order: non-members, members whose owner id is missing, self-owned objects
        // and members of a vanished state all show; only then is the owner's current state asked
        // for, so stateFor is never called for those cases.
        return o => o.StateOf is not { ObjectId.Length: > 0 } m
            || !byId.TryGetValue(m.ObjectId, out var owner)
            || ReferenceEquals(owner, o)

            // A state the owner no longer has governs nothing.
            || !owner.HasState(m.State)
            || BelongsTo(o, stateFor(owner));
    }

    /// <summary>The filter in which each member shows in its owner's <i>initial</i> state.</summary>
    public static Func<SlideObject, bool> InitialShownFilter(IEnumerable<SlideObject> objects)
        => ShownFilter(objects, static o => o.InitialState);

    /// <summary>Tags a newly placed object as this state's own.</summary>
    public static void Attach(SlideObject newObject, SlideObject owner, string stateName)
        => newObject.StateOf = new StateMembership { ObjectId = owner.Id, State = stateName ?? "Normal" };

    /// <summary>Removes a state and deletes its own members.</summary>
    public static IModelCommand RemoveState(Project project, Slide? slide, SlideObject owner, ObjectState state)
    {
        // Member deletes are queued before the state removal, so undo restores the state before
        // re-inserting its members.
        var commands = new List<IModelCommand>();
        if (slide is not null)
        {
            // One delete per member of the state.
            foreach (var member in MembersOf(slide, owner, state.Name))
                commands.Add(IntegrityCommands.DeleteObject(project, slide, member));
        }
        commands.Add(ModelCommands.RemoveState(owner, state));
        return new CompositeCommand("Delete State " + state.Name, commands);
    }

    public static IModelCommand RenameState(Slide? slide, SlideObject owner, ObjectState state, string newName)
    {
        var commands = new List<IModelCommand>
        {
            SetPropertyCommand.Create(state, nameof(ObjectState.Name), newName, "Rename State"),
        };
        if (slide is not null)
        {
            // Members are collected under the old name before any command runs; the rename command
            // only takes effect when the composite executes.
            foreach (var member in MembersOf(slide, owner, state.Name))
                commands.Add(SetPropertyCommand.Create(member, nameof(SlideObject.StateOf),
                    member.StateOf! with { State = newName }, "Rename State"));
        }
        return new CompositeCommand("Rename State", commands);
    }

    /// <summary>Copies a state and its members under a new name. The members are duplicated over
    /// the whole tree, so a duplicated card keeps its buttons.</summary>
    public static IModelCommand DuplicateState(Slide? slide, SlideObject owner, ObjectState source, ObjectState copy)
    {
        // The state copy is added first, so its members never point at a state the owner lacks.
        var commands = new List<IModelCommand> { ModelCommands.AddState(owner, copy) };
        if (slide is not null)
        {
            foreach (var member in MembersOf(slide, owner, source.Name))
            {
                // A member whose position cannot be found in the tree is skipped rather than
                // failing the whole duplicate.
                var location = ObjectLocation.Find(slide, member);
                if (location is null)
                    continue;

                // Children are cloned too, and only the top clone is retagged to the new state;
                // each duplicate goes right after its source.
                var duplicate = ModelCloner.CloneObject(member, newIds: true);
                duplicate.StateOf = new StateMembership { ObjectId = owner.Id, State = copy.Name };
                commands.Add(new InsertItemCommand<SlideObject>(location.Owner, duplicate, location.Index + 1, "Duplicate " + member.Name));
            }
        }
        return new CompositeCommand("Duplicate State " + source.Name, commands);
    }

    /// <summary>
    /// A selection widened to whole state groups: every selected object, and each of its
    /// descendants, brings along the members of its states.
    /// </summary>
    public static List<SlideObject> WithMembers(Slide slide, IReadOnlyList<SlideObject> objects)
    {
        // With no members on the slide the selection is returned as a new list, unchanged.
        var all = slide.AllObjects().ToList();
        if (!all.Any(IsMember))
            return objects.ToList();

        // Objects already in the selection are tracked by reference; members are found by owner id.
        var result = new List<SlideObject>();
        // Seeded with the whole selection and its descendants, so a member already selected, or
        // inside a selected object, is never added twice.
        var seen = new HashSet<SlideObject>(ReferenceEqualityComparer.Instance);
        foreach (var o in objects)
            seen.UnionWith(o.SelfAndDescendants());

        foreach (var o in objects)
        {
            // Each member follows the object it came from, keeping selection order.
            result.Add(o);
            foreach (var d in o.SelfAndDescendants())
            foreach (var member in MembersOf(all, d))
                if (seen.Add(member))
                    result.Add(member);
        }
        return result;
    }
}
