/*
 * Describes how an interactive object looks in one named state, holding only overrides layered on
 * the object's own properties, and lists the built-in state names. Each nullable member starts
 * null and raises change notifications through SetProperty, so a null member leaves that aspect to
 * the object. StateNames supplies the names and case-insensitive checks against them.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>
/// One appearance of an interactive object. The object's own properties act as the
/// <c>Normal</c> state, so a state only needs to carry what differs.
/// </summary>
public sealed class ObjectState : ModelObject
{
    /// <summary>
    /// A new state is named Normal until renamed; nothing here checks the name against BuiltIn, so
    /// custom names are accepted.
    /// </summary>
    private string _name = StateNames.Normal;
    public string Name { get => _name; set => SetProperty(ref _name, value); }

    /// <summary>Only what this state changes; the object's own props are the rest.</summary>
    public PropOverrides Props { get; set; } = new();

    private RichText? _text;
    public RichText? Text { get => _text; set => SetProperty(ref _text, value); }

    private string? _imageAssetId;
    public string? ImageAssetId { get => _imageAssetId; set => SetProperty(ref _imageAssetId, value); }

    private CharacterLook? _character;
    public CharacterLook? Character { get => _character; set => SetProperty(ref _character, value); }

    private ObjectCursor? _cursor;
    public ObjectCursor? Cursor { get => _cursor; set => SetProperty(ref _cursor, value); }

    private ObjectEffects? _effects;
    public ObjectEffects? Effects { get => _effects; set => SetProperty(ref _effects, value); }

    private PictureLook? _picture;
    public PictureLook? Picture { get => _picture; set => SetProperty(ref _picture, value); }

    private PictureCrop? _crop;
    public PictureCrop? Crop { get => _crop; set => SetProperty(ref _crop, value); }

    /// <summary>Null or blank text is stored as null.</summary>
    private string? _altText;
    public string? AltText
    {
        get => _altText;
        // Setting null, "" or "   " all store null, so a blank alt text reads back exactly like
        // one never set.
        set => SetProperty(ref _altText, string.IsNullOrWhiteSpace(value) ? null : value);
    }

    private StateTransition? _transition;
    public StateTransition? Transition { get => _transition; set => SetProperty(ref _transition, value); }

    /// <summary>
    /// Id is not assigned, so the copy gets a fresh Id from ModelObject's initializer, and
    /// ExtensionData is not carried over. Props, Text, Effects and Picture go through their own
    /// Clone. Character, Cursor, Crop, Transition and StrokeDash are assigned as they are, so any
    /// reference-type value is shared with the source.
    /// </summary>
    public ObjectState Clone() => new()
    {
        Name = Name,
        Props = Props.Clone(),
        Text = Text?.Clone(),
        ImageAssetId = ImageAssetId,
        Character = Character,
        Cursor = Cursor,
        Effects = Effects?.Clone(),
        StrokeDash = StrokeDash,
        Picture = Picture?.Clone(),
        Crop = Crop,
        AltText = AltText,
        Transition = Transition
    };

    private StrokeDash? _strokeDash;

    /// <summary>Null keeps the object's own dash; set it to override only this state.</summary>
    public StrokeDash? StrokeDash { get => _strokeDash; set => SetProperty(ref _strokeDash, value); }
}

/// <summary>The states authors use most.</summary>
public static class StateNames
{
    public const string Normal = "Normal";
    public const string Hover = "Hover";
    public const string Down = "Down";
    public const string Selected = "Selected";
    public const string Visited = "Visited";
    public const string Disabled = "Disabled";
    public const string Hidden = "Hidden";
    public const string Review = "Review";
    public const string DragOver = "DragOver";
    public const string DropCorrect = "DropCorrect";
    public const string DropIncorrect = "DropIncorrect";

    public static IReadOnlyList<string> BuiltIn { get; } =
    [Normal, Hover, Down, Selected, Visited, Disabled, Hidden, Review, DragOver, DropCorrect, DropIncorrect];

    /// <summary>
    /// BuiltIn without Normal and Hidden, nine names in all, so IsInteractive("normal") is false
    /// while IsBuiltIn("normal") is true.
    /// </summary>
    public static IReadOnlyList<string> Interactive { get; } = [Hover, Down, Selected, Visited, Disabled, Review, DragOver, DropCorrect, DropIncorrect];

    /// <summary>Matching ignores case.</summary>
    public static bool IsInteractive(string name) => Interactive.Contains(name, StringComparer.OrdinalIgnoreCase);
    public static bool IsBuiltIn(string name) => BuiltIn.Contains(name, StringComparer.OrdinalIgnoreCase);
}
