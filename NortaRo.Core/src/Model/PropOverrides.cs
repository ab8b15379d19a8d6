using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Model;

/// <summary>
/// A partial set of property overrides — null means "inherit". Used for both a slide's desktop
/// overrides (breakpoint = Desktop) and a breakpoint layer's overrides.
/// </summary>
/// <remarks>
/// Deliberately flat rather than a generic override wrapper: serialisation stays clean,
/// and the property panel binds directly.
/// </remarks>
public sealed class PropOverrides : ObservableObject
{
    /// <summary>
    /// Every field is nullable: null means inherit from the layer below, so a value of 0 is a real
    /// override, not "unset".
    /// </summary>
    private double? _x, _y, _width, _height;
    private SizeMode? _widthMode;
    private SizeMode? _heightMode;
    private double? _minWidth;
    private double? _maxWidth;
    private double? _minHeight;
    private double? _maxHeight;
    private double? _grow;
    private double? _aspectRatio;
    private Insets? _margin;
    private AlignSelf? _alignSelf;
    private double? _rotation, _opacity, _strokeWidth, _cornerRadius, _fontScale;
    private string? _fill, _stroke;
    private bool? _hidden;

    private ContainerMode? _mode;
    private LayoutDirection? _direction;
    private WrapMode? _wrapMode;
    private int? _order;

    /// <summary>
    /// Separate from Order, which only affects reading sequence.
    /// </summary>
    private int? _priority;   // which one wins when two claim the same space
    private double? _fontMin;
    private double? _fontMax;
    private MediaFit? _fit;
    /// <summary>
    /// Stored clamped through FocalPoint.Clamp; null behaves as 0.5.
    /// </summary>
    private double? _focusX;   // where the picture is anchored when Fill crops it — 0 left … 1 right
    private double? _focusY;
    private int? _answerColumns;
    private ParagraphAlign? _paragraphAlign;

    // Container presentation.
    private double? _gap;
    private Insets? _padding;
    private JustifyContent? _justify;
    private AlignItems? _alignItems;

    /// <summary>
    /// Every setter goes through Set rather than SetProperty so IsEmpty is re-announced.
    /// </summary>
    public double? X                           { get => _x;            set => Set(ref _x, value); }
    public double? Y                           { get => _y;            set => Set(ref _y, value); }
    public double? Width                       { get => _width;        set => Set(ref _width, value); }
    public double? Height                      { get => _height;       set => Set(ref _height, value); }

    /// <summary>How this object is sized along its row.</summary>
    public SizeMode? WidthMode                 { get => _widthMode;    set => Set(ref _widthMode, value); }

    /// <summary>How this object is sized down its column.</summary>
    public SizeMode? HeightMode                { get => _heightMode;   set => Set(ref _heightMode, value); }

    /// <summary>The floor below which a Fill or Hug object will not shrink. Null lets it go down to nothing.</summary>
    public double? MinWidth                    { get => _minWidth;     set => Set(ref _minWidth, value); }

    /// <summary>The most room a Fill or Hug object claims. Whatever is left over goes to its neighbours.</summary>
    public double? MaxWidth                    { get => _maxWidth;     set => Set(ref _maxWidth, value); }

    /// <summary>The floor for heightening, under the same rule as <see cref="MinWidth"/>.</summary>
    public double? MinHeight                   { get => _minHeight;    set => Set(ref _minHeight, value); }

    /// <summary>The ceiling for heightening, under the same rule as <see cref="MaxWidth"/>.</summary>
    public double? MaxHeight                   { get => _maxHeight;    set => Set(ref _maxHeight, value); }

    /// <summary>The object's share of the room left over once everything needing it has taken its
    /// own — in proportion to these values, not the container's width. Null or 0 claims none: it
    /// sits at rest, and whatever it left over goes to the objects that asked for it.</summary>
    public double? Grow                        { get => _grow;         set => Set(ref _grow, value); }

    /// <summary>A height following its width at a fixed ratio — width divided by height, so 1 is a
    /// square and 2 is twice as wide as it is tall. The height is the slot's, and this wins over
    /// it; the width is unaffected. Null fits the object as before.</summary>
    public double? AspectRatio                 { get => _aspectRatio;  set => Set(ref _aspectRatio, value); }

    /// <summary>Negative space around the object, outside its box.</summary>
    public Insets? Margin                      { get => _margin;       set => Set(ref _margin, value); }

    /// <summary>This object's own position across the slot, refining the container's
    /// <see cref="Model.AlignItems"/>. Null takes the container's.</summary>
    public AlignSelf? AlignSelf                { get => _alignSelf;    set => Set(ref _alignSelf, value); }

    /// <summary>Where to read next — unrelated to <see cref="Priority"/>, which is about space.</summary>
    public int? Order                          { get => _order;        set => Set(ref _order, value); }
    public double? FontMin                     { get => _fontMin;      set => Set(ref _fontMin, value); }
    public double? FontMax                     { get => _fontMax;      set => Set(ref _fontMax, value); }
    public MediaFit? Fit                       { get => _fit;          set => Set(ref _fit, value); }

    /// <summary>A picture's focal point, where it is filled into its box: 0 is the left or top
    /// edge, 1 the right or bottom, 0.5 the middle. Only what is clipped moves, and only on one
    /// axis. Null is 0.5.</summary>
    public double? FocusX                      { get => _focusX;       set => Set(ref _focusX, value is { } x ? FocalPoint.Clamp(x) : null); }
    public double? FocusY                      { get => _focusY;       set => Set(ref _focusY, value is { } y ? FocalPoint.Clamp(y) : null); }

    /// <summary>How a question's answer list is arranged across what its column allows.
    /// Null takes the default.</summary>
    public int? AnswerColumns                  { get => _answerColumns;       set => Set(ref _answerColumns, value is { } n ? ViewText.ClampColumns(n) : null); }
    public ParagraphAlign? ParagraphAlign      { get => _paragraphAlign;      set => Set(ref _paragraphAlign, value); }

    public int? Priority                       { get => _priority;     set => Set(ref _priority, value); }
    public ContainerMode? Mode                 { get => _mode;         set => Set(ref _mode, value); }
    public LayoutDirection? Direction          { get => _direction;    set => Set(ref _direction, value); }
    public WrapMode? WrapMode                  { get => _wrapMode;     set => Set(ref _wrapMode, value); }
    /// <summary>
    /// Derived view of WrapMode, not serialised, so the value is stored once. Any mode other than
    /// NoWrap reads as true; setting true writes Wrap, false NoWrap, null clears.
    /// </summary>
    [JsonIgnore]
    public bool? Wrap                          { get => _wrapMode is { } m ? m != Model.WrapMode.NoWrap : null; set => WrapMode = value is { } w ? (w ? Model.WrapMode.Wrap : Model.WrapMode.NoWrap) : null; }
    public double? Gap                         { get => _gap;          set => Set(ref _gap, value); }
    public Insets? Padding                     { get => _padding;      set => Set(ref _padding, value); }
    public JustifyContent? Justify             { get => _justify;      set => Set(ref _justify, value); }
    public AlignItems? AlignItems              { get => _alignItems;   set => Set(ref _alignItems, value); }
    public double? Rotation                    { get => _rotation;     set => Set(ref _rotation, value); }
    public double? Opacity                     { get => _opacity;      set => Set(ref _opacity, value); }
    public string? Fill                        { get => _fill;         set => Set(ref _fill, value); }
    public string? Stroke                      { get => _stroke;       set => Set(ref _stroke, value); }
    public double? StrokeWidth                  { get => _strokeWidth;  set => Set(ref _strokeWidth, value); }
    public double? CornerRadius                 { get => _cornerRadius; set => Set(ref _cornerRadius, value); }
    public double? FontScale                    { get => _fontScale;    set => Set(ref _fontScale, value); }
    public bool? Hidden                        { get => _hidden;       set => Set(ref _hidden, value); }

    /// <summary>True when nothing is overridden — the layer/breakpoint contributes nothing.</summary>
    [JsonIgnore]
    public bool IsEmpty => OverridableProperties.All.All(p => p.GetOverride(this) is null);

    /// <summary>Clears every override back to inherit.</summary>
    public void Clear()
    {
        // Each clear runs through the setter, so change notifications fire per property.
        foreach (var prop in OverridableProperties.All) prop.SetOverride(this, null);
    }

    /// <summary>
    /// Copies through the same property list as IsEmpty and Clear, keeping the three in step.
    /// </summary>
    public PropOverrides Clone()
    {
        PropOverrides copy = new();
        foreach (var prop in OverridableProperties.All)
        {
            // Insets values are passed as they are, not deep-copied here.
            prop.SetOverride(copy, prop.GetOverride(this));
        }
        return copy;
    }

    /// <summary>
    /// Like <see cref="ObservableObject"/>'s own — but also announcing that <see cref="IsEmpty"/>
    /// may have flipped, so a revert button disables the moment the last field is cleared.
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        // IsEmpty is raised only when a value actually changed, not on a repeat assignment.
        if (SetProperty(ref field, value, name)) OnPropertyChanged(nameof(IsEmpty));
    }
}
