using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>Everything that can live on a slide.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type", UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization)]
[JsonDerivedType(typeof(ShapeObject), "shape")]
[JsonDerivedType(typeof(TextBoxObject), "text")]
[JsonDerivedType(typeof(ImageObject), "image")]
[JsonDerivedType(typeof(VideoObject), "video")]
[JsonDerivedType(typeof(AudioObject), "audio")]
[JsonDerivedType(typeof(ButtonObject), "button")]
[JsonDerivedType(typeof(HotspotObject), "hotspot")]
[JsonDerivedType(typeof(MarkerObject), "marker")]
[JsonDerivedType(typeof(CheckboxObject), "checkbox")]
[JsonDerivedType(typeof(RadioButtonObject), "radio")]
[JsonDerivedType(typeof(TextEntryObject), "textEntry")]
[JsonDerivedType(typeof(SliderObject), "slider")]
[JsonDerivedType(typeof(DialObject), "dial")]
[JsonDerivedType(typeof(QuizQuestionObject), "quiz")]
[JsonDerivedType(typeof(ContainerObject), "container")]
[JsonDerivedType(typeof(TableObject), "table")]
[JsonDerivedType(typeof(EquationObject), "equation")]
[JsonDerivedType(typeof(DiagramObject), "diagram")]
[JsonDerivedType(typeof(ChartObject), "chart")]
[JsonDerivedType(typeof(TimerObject), "timer")]
[JsonDerivedType(typeof(ProgressObject), "progress")]
[JsonDerivedType(typeof(DropdownObject), "dropdown")]
[JsonDerivedType(typeof(WebObject), "web")]
[JsonDerivedType(typeof(PanoramaObject), "panorama")]
[JsonDerivedType(typeof(CharacterObject), "character")]
[JsonDerivedType(typeof(Model3DObject), "model3d")]
[JsonDerivedType(typeof(LottieObject), "lottie")]
[JsonDerivedType(typeof(ZoomRegionObject), "zoomRegion")]
public abstract class SlideObject : ModelObject
{
    string _name = string.Empty;
    double _width = 100, _height = 100, _opacity = 1, _fontScale = 1;
    string _initialState = "Normal";

    // The common state. These live on the base class rather than on each payload.
    double _x, _y, _rotation;
    string _fill, _stroke;
    double _strokeWidth;
    double _cornerRadius;
    RichText _text;
    bool _hidden, _locked, _editorHidden, _flipH, _flipV, _lockAspect;
    ObjectCursor? _cursor;
    string _buttonSet;
    StrokeDash _strokeDash;
    SizeMode _widthMode;
    SizeMode _heightMode;
    double _minWidth;
    double _maxWidth;
    double _minHeight;
    double _maxHeight;
    double _grow;
    double _aspectRatio;
    double _focusX = 50;
    double _focusY = 50;
    int _order;
    int _priority;
    int _answerColumns = 1;
    double _fontMin;
    double _fontMax;
    MediaFit _fit;
    ParagraphAlign _paragraphAlign;
    Insets _margin;
    AlignSelf _alignSelf;
    TooltipSpec _tooltip;
    StateMembership _stateOf;
    AnswerPart _answerOf;
    string _symbolId;
    SymbolOverride? _symbolOverrides;

    public ObjectEffects Effects { get; set; } = new();
    public ObservableCollection<ObjectState> States { get; set; } = [];
    public AccessibilityInfo Accessibility { get; set; } = new();
    public TimelineInfo Timeline { get; set; } = new();
    public BreakpointOverrides Overrides { get; set; } = new();
    protected SlideObject() { }
    protected abstract string KindCore { get; }
    /// <summary>The type tag as it is written in the file.</summary>
    [JsonIgnore]
    public string Kind => KindCore;

    public string Name { get => _name; set => SetProperty(ref _name, value); }
    public double X { get => _x; set => SetProperty(ref _x, value); }
    public double Y { get => _y; set => SetProperty(ref _y, value); }
    // Negative sizes are stored as 0, so a drag past the opposite edge yields a zero-size box
    // rather than a flipped one; 0 is kept.
    public double Width { get => _width; set => SetProperty(ref _width, Math.Max(0, value)); }
    public double Height { get => _height; set => SetProperty(ref _height, Math.Max(0, value)); }
    public double Rotation { get => _rotation; set => SetProperty(ref _rotation, value); }
    // Out-of-range values are pinned rather than rejected: 1.5 is stored as 1 and -0.2 as 0.
    public double Opacity { get => _opacity; set => SetProperty(ref _opacity, Math.Clamp(value, 0, 1)); }
    public string Fill { get => _fill; set => SetProperty(ref _fill, value); }
    public string Stroke { get => _stroke; set => SetProperty(ref _stroke, value); }
    public double StrokeWidth { get => _strokeWidth; set => SetProperty(ref _strokeWidth, Math.Max(0, value)); }
    public double CornerRadius { get => _cornerRadius; set => SetProperty(ref _cornerRadius, Math.Max(0, value)); }
    public RichText Text { get => _text; set => SetProperty(ref _text, value); }
    // Zero or negative falls back to 1 instead of being clamped, so setting 0 or -2 gives an
    // unscaled 1, not a tiny font.
    public double FontScale { get => _fontScale; set => SetProperty(ref _fontScale, value <= 0 ? 1 : value); }
    public bool Hidden { get => _hidden; set => SetProperty(ref _hidden, value); }
    public StrokeDash StrokeDash { get => _strokeDash; set => SetProperty(ref _strokeDash, value); }
    public bool FlipH { get => _flipH; set => SetProperty(ref _flipH, value); }
    public bool FlipV { get => _flipV; set => SetProperty(ref _flipV, value); }
    public ObjectCursor? Cursor { get => _cursor; set => SetProperty(ref _cursor, value); }
    // Blank or whitespace input is stored as null, and anything else is trimmed, so "  Nav " and
    // "Nav" compare equal and "" means no set.
    public string ButtonSet { get => _buttonSet; set => SetProperty(ref _buttonSet, string.IsNullOrWhiteSpace(value) ? null : value.Trim()); }
    public bool LockAspectRatio { get => _lockAspect; set => SetProperty(ref _lockAspect, value); }
    public bool Locked { get => _locked; set => SetProperty(ref _locked, value); }
    public bool EditorHidden { get => _editorHidden; set => SetProperty(ref _editorHidden, value); }
    public string InitialState { get => _initialState; set => SetProperty(ref _initialState, value); }
    public StateMembership StateOf { get => _stateOf; set => SetProperty(ref _stateOf, value); }
    public AnswerPart AnswerOf { get => _answerOf; set => SetProperty(ref _answerOf, value); }
    public TooltipSpec Tooltip { get => _tooltip; set => SetProperty(ref _tooltip, value); }
    public SizeMode WidthMode { get => _widthMode; set => SetProperty(ref _widthMode, value); }
    public SizeMode HeightMode { get => _heightMode; set => SetProperty(ref _heightMode, value); }
    // All four bounds only drop negatives to 0; nothing here keeps a minimum at or below its
    // maximum.
    public double MinWidth { get => _minWidth; set => SetProperty(ref _minWidth, Math.Max(0, value)); }
    public double MaxWidth { get => _maxWidth; set => SetProperty(ref _maxWidth, Math.Max(0, value)); }
    public double MinHeight { get => _minHeight; set => SetProperty(ref _minHeight, Math.Max(0, value)); }
    public double MaxHeight { get => _maxHeight; set => SetProperty(ref _maxHeight, Math.Max(0, value)); }
    /// <summary>The stretch factor along the parent's main axis, rather than a fixed size.</summary>
    public double Grow { get => _grow; set => SetProperty(ref _grow, Math.Max(0, value)); }
    /// <summary>
    /// The focal point, across (<see cref="FocusX"/>) and down (<see cref="FocusY"/>) the object.
    /// 50 is the middle and the default.
    /// </summary>
    public double FocusX { get => _focusX; set => SetProperty(ref _focusX, NortaRo.Core.Responsive.FocalPoint.Clamp(value)); }
    public double FocusY { get => _focusY; set => SetProperty(ref _focusY, NortaRo.Core.Responsive.FocalPoint.Clamp(value)); }
    /// <summary>
    /// How many columns an answer group's children are arranged into. 1 is the default.
    /// Clamped when set.</summary>
    public int AnswerColumns { get => _answerColumns; set => SetProperty(ref _answerColumns, NortaRo.Core.Responsive.ViewText.ClampColumns(value)); }
    // Zero is allowed and is the default, since negatives are stored as 0.
    public double AspectRatio { get => _aspectRatio; set => SetProperty(ref _aspectRatio, Math.Max(0, value)); }
    public int Order { get => _order; set => SetProperty(ref _order, value); }
    // Negative priorities are stored as 0, so 0 is the lowest value a reader will see.
    public int Priority { get => _priority; set => SetProperty(ref _priority, Math.Max(0, value)); }
    // Like the size bounds, these only drop negatives; FontMin may still exceed FontMax.
    public double FontMin { get => _fontMin; set => SetProperty(ref _fontMin, Math.Max(0, value)); }
    public double FontMax { get => _fontMax; set => SetProperty(ref _fontMax, Math.Max(0, value)); }
    public MediaFit Fit { get => _fit; set => SetProperty(ref _fit, value); }
    public ParagraphAlign ParagraphAlign { get => _paragraphAlign; set => SetProperty(ref _paragraphAlign, value); }
    /// <summary>The object's space around its own box.</summary>
    public Insets Margin { get => _margin; set => SetProperty(ref _margin, value); }
    /// <summary>
    /// Overrides the parent container's alignment for this one child, rather than for every child.
    /// </summary>
    public AlignSelf AlignSelf { get => _alignSelf; set => SetProperty(ref _alignSelf, value); }
    /// <summary>
    /// The placeholder index this shape carried in its source presentation, or null.
    /// </summary>
    public int? PlaceholderIdx { get; set; }
    /// <summary>
    /// The id of the text style this object uses, or null.
    /// </summary>
    public string? TextStyleId { get; set; }
    /// <summary>
    /// The id of the shape style this object uses, or null.
    /// </summary>
    public string? ShapeStyleId { get; set; }

    /// <summary>
    /// The names of the properties this object's own source set explicitly, or null.
    /// </summary>
    public List<string>? OverriddenProps { get; set; }

    /// <summary>
    /// The reusable visual this object inherits from, by its id, or null for one that stands on
    /// its own.
    /// </summary>
    public string? SymbolId { get => _symbolId; set => SetProperty(ref _symbolId, string.IsNullOrEmpty(value) ? null : value); }

    /// <summary>
    /// Which of the symbol's properties this object overrides, or null for none.
    /// </summary>
    public SymbolOverride? SymbolOverrides { get => _symbolOverrides; set => SetProperty(ref _symbolOverrides, value is { } o && o == 0 ? null : value); }

    /// <summary>Everything nested under this object.</summary>
    public virtual IEnumerable<SlideObject> GetChildren() => [];

    /// <summary>This object, then everything beneath it, depth first.</summary>
    public IEnumerable<SlideObject> SelfAndDescendants()
    {
        yield return this;

        // Each level nests another iterator, so cost grows with depth; a child that appears under
        // itself would never end the walk.
        foreach (var child in GetChildren())
        {
            foreach (var node in child.SelfAndDescendants())
                yield return node;
        }
    }

    /// <summary>
    /// The named state, or null if there isn't one. The object's <c>Normal</c> look is not a
    /// state in the collection; check <see cref="HasState"/> when either will do.
    /// </summary>
    public ObjectState FindState(string name) =>
        States.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary><c>Normal</c> is always available; everything else has to be defined.</summary>
    public bool HasState(string name) =>
        string.Equals(name, "Normal", StringComparison.OrdinalIgnoreCase) || FindState(name) != null;

    /// <summary>Whether this kind has editable text.</summary>
    [JsonIgnore]
    public bool SupportsText => SupportsTextCore;
    protected virtual bool SupportsTextCore => false;

    // Kind comes from the subclass, so this is safe to call only after the derived part is built;
    // a blank Name shows as ''.
    public override string ToString() => $"{Kind} '{Name}' ({Id})";
}
