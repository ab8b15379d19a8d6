/*
 * Backs the inspector's size, layout, spacing, visibility, focal point and structure controls for
 * the current selection. Indexer bags map a property key such as "Width" or "MarginTop" to private
 * readers. Plain properties supply headers, icons and pickers. Reads go through Effective, which
 * prefers an override in the edited state and otherwise asks the cascade at the scoped breakpoint.
 * Writes go through Write or WriteInsets, which send one batch command per edit and then seal the
 * undo merge unless a drag gesture runs. The view model follows the main view model's document,
 * and every change ends in Refresh.
 */
using System.Globalization;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels;

public sealed partial class SizeLayoutViewModel : ObservableObject
{
  /// <summary>
  /// Held to follow its Document property and to reach its align, stack-mode, column-ratio and
  /// structure commands.
  /// </summary>
  private readonly MainViewModel _main;
  /// <summary>
  /// The document whose events are currently subscribed. It is kept apart from Doc, which always
  /// reads the live value, so that Attach can unhook the old document after the main view model has
  /// already switched.
  /// </summary>
  private DocumentViewModel? _doc;
  /// <summary>
  /// Link toggles for margin and padding. While a toggle is on, editing any one side writes the
  /// same value to all four sides (see SetNum).
  /// </summary>
  private bool _marginLinked;
  private bool _paddingLinked;
  /// <summary>
  /// True between BeginGesture and EndGesture. While it is set, Seal leaves the undo merge open so
  /// a drag's writes can fold into one step.
  /// </summary>
  private bool _gesture;

  public SizeLayoutViewModel(MainViewModel main)
  {
    _main = main;
    // Each bag is created once here with the function it calls for a key. Only Num also gets a
    // setter, so a bound edit to Num["Width"] ends in SetNum.
    Num = new Bag<double>(GetNum, SetNum);
    Mixed = new Bag<bool>(IsMixed);
    On = new Bag<bool>(IsEnabled);
    Tip = new Bag<string>(TipFor);
    Fmt = new Bag<string>(FormatFor);
    Is = new Bag<bool>(IsChoice);
    Label = new Bag<string>(LabelFor);
    Unit = new Bag<string>(UnitFor);
    // A new document brings new selection and model events, so Attach moves the subscriptions over
    // and refreshes.
    main.PropertyChanged += (_, e) =>
    {
      if (e.PropertyName == nameof(MainViewModel.Document))
        Attach();
    };
    // Picks up whatever document is open when the view model is built.
    Attach();
  }

  /// <summary>Numeric value of a property (inspector indexer).</summary>
  public Bag<double> Num { get; }
  public Bag<bool> Mixed { get; }
  public Bag<bool> On { get; }
  public Bag<string> Tip { get; }
  public Bag<string> Fmt { get; }
  public Bag<bool> Is { get; }
  public Bag<string> Label { get; }
  /// <summary>Which unit a numeric property shows ("px", "%"), for the edit field's suffix.</summary>
  public Bag<string> Unit { get; }
  private DocumentViewModel? Doc => _main.Document;
  /// <summary>
  /// An empty list when no document is open, so every selection check below reads as nothing
  /// selected instead of failing.
  /// </summary>
  private IReadOnlyList<SlideObject> Objs => Doc?.Selection.Items ?? [];
  /// <summary>
  /// Desktop is the scope when no document is open. Desktop is also the base the other breakpoints
  /// override (see EditingText).
  /// </summary>
  private Breakpoint Bp => Doc?.EditBreakpoint ?? Breakpoint.Desktop;

  private void Attach()
  {
    // Unhooks the previous document first. Without this the old document would keep calling
    // Refresh, and reattaching the same document would add its handlers a second time.
    if (_doc is not null)
    {
      _doc.Selection.Changed -= OnChanged;
      _doc.ModelChanged -= OnChanged;
      _doc.PropertyChanged -= OnDocProp;
    }
    _doc = Doc;
    if (_doc is not null)
    {
      _doc.Selection.Changed += OnChanged;
      _doc.ModelChanged += OnChanged;
      _doc.PropertyChanged += OnDocProp;
    }
    // Runs even when the new document is null, so bound values change and the inspector empties
    // out.
    Refresh();
  }

  private void OnChanged(object? s, EventArgs e) => Refresh();

  private void OnDocProp(object? s, System.ComponentModel.PropertyChangedEventArgs e)
  {
    // Only properties that move the edit scope matter. The breakpoint, the slide, and the state
    // being edited all change what Effective returns.
    if (e.PropertyName is nameof(DocumentViewModel.Breakpoint) or nameof(DocumentViewModel.CurrentSlide)
        or nameof(DocumentViewModel.EditingStateName) or nameof(DocumentViewModel.EditingStateObject))
      Refresh();
  }

  /// <summary>Fires every bound value after any document change.</summary>
  public void Refresh()
  {
    // "Item[]" is the name WPF listens to for indexer changes. The bag names cover bindings made
    // through the bag properties themselves.
    foreach (var p in new[]
    {
      "Item[]", "Num", "Mixed", "On", "Tip", "Fmt", "Is", "Label", "Unit",
      "BreakpointName", "EditingText", "IsResponsive", "HasSelection", "ShowTab",
      nameof(MarginLinked), nameof(PaddingLinked), nameof(InitiallyHidden), nameof(HideHere), nameof(ShowOnDesktop),
      nameof(ShowOnTablet), nameof(ShowOnMobile), nameof(ShowOnText), nameof(FocusName),
    })
      OnPropertyChanged(p);
    // An empty name tells WPF bindings that every property changed. This covers the many computed
    // headers, icons and flags that are not in the list above.
    OnPropertyChanged(string.Empty);
  }

  // ---- Selection and breakpoint scope ----

  /// <summary>True when one or more objects are selected.</summary>
  public bool HasSelection => Objs.Count > 0;

  /// <summary>The tab bar is hidden while a table is being edited.</summary>
  public bool ShowTab => Objs.Count > 0 && !Objs.All(o => o is TableObject);

  /// <summary>True when the edit context is a responsive slide.</summary>
  public bool IsResponsive => Doc?.IsResponsiveSlide ?? false;

  public string BreakpointName => Bp.ToString();

  /// <summary>
  /// Chooses the banner text in this order: a state other than Normal wins, then fixed slides, then
  /// Desktop as the base, else the breakpoint being overridden. For example, a responsive slide at
  /// Tablet with no state reads "Editing overrides for: Tablet".
  /// </summary>
  public string EditingText => Doc is not { } d ? string.Empty
    : d.EditingStateName is { } state and not "Normal"
      ? $"Editing the {state} state"
    : !IsResponsive ? "Fixed slide: values apply everywhere"
    : Bp == Breakpoint.Desktop ? "Editing Desktop (base values)"
    : $"Editing overrides for: {Bp}";

  // Edit actions write to the state being edited (Normal edits the base).
  private string? State(SlideObject o) => Doc?.StateFor(o);

  // ---- Reading ----

  /// <summary>The property's value in the edited state, else its effective value at the scoped breakpoint.</summary>
  private object? Effective(SlideObject o, string prop)
  {
    // A non-null state means writes go into that state, so reads must look there first.
    var state = State(o);
    if (state is not null)
    {
      // Looks up the property's accessor by name and reads its override from the state's property
      // set. The state named by StateFor is assumed to exist on the object.
      var v = OverridableProperties.Get(prop).GetOverride(o.FindState(state)!.Props);
      if (v is not null) return v;
    }
    // If there is no state, or the state leaves the property unset, falls back to the value the
    // cascade yields at the scoped breakpoint.
    return PropertyCascade.GetEffectiveValue(o, Bp, prop);
  }

  /// <summary>False for the per-side Margin and Padding keys.</summary>
  private static bool Overridable(string p)
    => p is not ("MarginTop" or "MarginLeft" or "MarginRight" or "MarginBottom"
      or "PaddingTop" or "PaddingLeft" or "PaddingRight" or "PaddingBottom");

  /// <summary>Splits a per-side key ("MarginTop") into (property, side).</summary>
  private static (string prop, string? side) Split(string key)
  {
    // A key must be longer than the box name to count as a side. So "Margin" itself maps to
    // ("Margin", null), while "PaddingLeft" maps to ("Padding", "Left").
    foreach (var box in new[] { "Margin", "Padding" })
      if (key.StartsWith(box, StringComparison.Ordinal) && key.Length > box.Length)
        return (box, key[box.Length..]);
    return (key, null);
  }

  /// <summary>
  /// Any side other than Left, Top or Right reads Bottom.
  /// </summary>
  private static double Side(Insets i, string? side) => side switch
  {
    "Left" => i.Left,
    "Top" => i.Top,
    "Right" => i.Right,
    _ => i.Bottom,
  };

  private double Read(SlideObject o, string key)
  {
    var (prop, side) = Split(key);
    // Keys that name no overridable property read as 0 before Get is ever called.
    if (!OverridableProperties.All.Any(p => p.Name == prop))
      return 0;
    // A property that does not apply to this object also reads 0.
    if (!OverridableProperties.Get(prop).AppliesTo(o)) return 0;
    var v = Effective(o, prop);
    // Whole values convert with the invariant culture, and null counts as 0. A side key picks one
    // side of an Insets: "PaddingTop" on Insets(4, 8, 4, 8) gives 8. Anything that is not an
    // Insets gives 0.
    return side is null
      ? Convert.ToDouble(v ?? 0d, CultureInfo.InvariantCulture)
      : v is Insets i ? Side(i, side) : 0;
  }

  /// <summary>Selected objects the property applies to, in document order.</summary>
  private IEnumerable<SlideObject> Applicable(string key)
    => Objs.Where(o => OverridableProperties.All.Any(p => p.Name == Split(key).prop)
        && OverridableProperties.Get(Split(key).prop).AppliesTo(o));

  /// <summary>
  /// The field shows the first applicable object's value, rounded to 4 decimals. With nothing
  /// applicable, FirstOrDefault yields 0. Mixed selections are flagged separately by IsMixed.
  /// </summary>
  private double GetNum(string key)
    => Applicable(key).Take(1).Select(o => Math.Round(Read(o, key), 4)).FirstOrDefault();

  /// <summary>
  /// Rounding before Distinct keeps float noise from flagging a false mix. For example, 10.00001
  /// and 10.00002 both become 10, so the value is not mixed.
  /// </summary>
  private bool IsMixed(string key) => Applicable(key).Select(o => Math.Round(Read(o, key), 4)).Distinct().Count() > 1;

  private void SetNum(string key, double value)
  {
    if (Doc is null) return;
    var (prop, side) = Split(key);
    // A side key edits an Insets value instead of a plain number.
    if (side is not null)
    {
      // When linked, all four sides take the typed value. When unlinked, only the named side
      // changes on each object's current Insets, with Zero when unset. So typing 12 into
      // MarginLeft on (4, 8, 4, 8) gives (12, 8, 4, 8).
      WriteInsets(prop, o => Linked(prop)
        ? Insets.Uniform(value)
        : With((Insets)(Effective(o, prop) ?? Insets.Zero), side, value));
      return;
    }
    // Negative sizes mean nothing; min below zero is allowed (still "no constraint").
    if (prop is "Width" or "Height" or "MinWidth" or "MaxWidth" or "MinHeight" or "MaxHeight")
      value = Math.Max(0, value);
    // A percent is a share of the layer: over 100 makes no sense. For min/max on a
    // percent-sized object the obvious reading is "% of the container", so it keeps the range.
    if (prop is "Width" or "Height" && Objs.Count > 0 && Mode(prop + "Mode") == SizeMode.Percent)
      value = Math.Clamp(value, 0, 100);
    // Integer-typed properties store a rounded int. Math.Round rounds halves to even, so Order 2.5
    // becomes 2 and 3.5 becomes 4. Other values keep 3 decimals.
    var v = OverridableProperties.All.FirstOrDefault(p => p.Name == prop)?.ValueType == typeof(int)
      ? (object)(int)Math.Round(value) : Math.Round(value, 3);
    Write(prop, v, $"Change {Humanize(prop)}");
  }

  /// <summary>
  /// Returns a copy of the Insets with one side replaced. Any side name other than Left, Top or
  /// Right replaces Bottom.
  /// </summary>
  private static Insets With(Insets i, string side, double v) => side switch
  {
    "Left" => i with { Left = v },
    "Top" => i with { Top = v },
    "Right" => i with { Right = v },
    _ => i with { Bottom = v },
  };

  /// <summary>Scoped write of one property on every selected object, as one undoable batch.</summary>
  private void Write(string prop, object? value, string label)
  {
    if (Doc is null) return;
    // Builds one write per applicable object, each aimed at the scoped breakpoint and at that
    // object's edit state. Objects the property does not apply to are skipped.
    var targets = Applicable(prop).Select(o => EditorCommands.Write(o, prop, value, Bp, State(o))).ToList();
    // With no targets, nothing is executed, so no empty command lands on the undo stack.
    if (targets.Count == 0) return;
    // The state is named in the description only when exactly one object is selected, since
    // several objects may be in different states.
    Doc.Execute(new PropertyBatchCommand(
      EditorCommands.DescribeChange(label, Bp, Objs.Count == 1 ? State(Objs[0]) : null), targets));
    Seal();
  }

  /// <summary>Scoped write of an Insets rectangle built per object.</summary>
  private void WriteInsets(string prop, Func<SlideObject, Insets> make)
  {
    if (Doc is null) return;
    // Same shape as Write, but the Insets is built per object. This lets an unlinked side edit
    // keep each object's own other sides.
    var targets = Applicable(prop).Select(o => EditorCommands.Write(o, prop, make(o), Bp, State(o))).ToList();
    if (targets.Count == 0) return;
    Doc.Execute(new PropertyBatchCommand(
      EditorCommands.DescribeChange($"Change {prop}", Bp, Objs.Count == 1 ? State(Objs[0]) : null), targets));
    Seal();
  }

  private static string Humanize(string s) => ChoiceEditor.Humanize(s);

  // ---- Applicability by location ----

  private enum Where { Absolute, Static, Flow, Root }

  /// <summary>
  /// Classifies where an object sits, which decides which position and size controls apply (see
  /// DisabledReason).
  /// </summary>
  private Where PlaceOf(SlideObject o)
  {
    var slide = Doc?.CurrentSlide;
    var loc = slide is null ? null : ObjectLocation.Find(slide, o);
    // An object not found on the current slide is treated as freely placed.
    if (loc is null) return Where.Absolute;
    // A top-level object is the layer root on a responsive slide and counts as absolute on a fixed
    // one.
    if (loc.Parent is null)
      return slide!.Mode == SlideLayoutMode.Responsive ? Where.Root : Where.Absolute;
    // The parent's mode comes from the cascade at the scoped breakpoint, so a container can be
    // Static at one breakpoint and Flow at another. An unset mode counts as Flow.
    var mode = (ContainerMode?)PropertyCascade.GetEffectiveValue(loc.Parent, Bp, "Mode")
        ?? ContainerMode.Flow;
    return mode != ContainerMode.Static ? Where.Flow : Where.Static;
  }

  /// <summary>
  /// True when the object is the responsive root of one of the current slide's layers and
  /// LayerHeight reports that the layer's height rule applies.
  /// </summary>
  private bool IsSlideLayerRoot(SlideObject o)
  {
    var slide = Doc?.CurrentSlide;
    var layer = slide?.Layers.FirstOrDefault(l => ReferenceEquals(l.ResponsiveRoot, o));
    return layer is not null && LayerHeight.Applies(slide!, layer);
  }

  /// <summary>
  /// Unlike Enumerable.All, an empty selection gives false, so no location-based control is enabled
  /// with nothing selected.
  /// </summary>
  private bool All(Func<SlideObject, bool> f) => Objs.Count > 0 && Objs.All(f);

  /// <summary>
  /// Returns the text shown for a disabled control, or null when the property applies to the whole
  /// selection. Side keys such as "MarginTop" are judged by their box property.
  /// </summary>
  private string? DisabledReason(string key)
  {
    if (Objs.Count == 0) return "Select an object first.";
    var prop = Split(key).prop;
    switch (prop)
    {
      // X and Y need every object freely placed or in a static container. One object inside a flow
      // container disables them for the whole selection.
      case "X": case "Y":
        return All(o => PlaceOf(o) is Where.Absolute or Where.Static)
          ? null : "Position applies on fixed slides and in static containers. Inside a flow container use Order and Align self.";
      // These flow-child properties need every object's parent to be a flow container.
      case "Grow": case "AlignSelf": case "Order": case "Priority":
        return All(o => PlaceOf(o) == Where.Flow)
          ? null : $"{Humanize(prop)} only applies inside a flow container.";
      // These need every object in a container or as a responsive root. Any freely placed object
      // disables them.
      case "WidthMode": case "HeightMode": case "AspectRatio": case "Margin":
        return All(o => PlaceOf(o) != Where.Absolute) ? null
          : "Size modes, aspect ratio and margins apply on responsive slides and inside containers. Fixed slides use pixel sizes.";
      // Must come before the plain Width/Height case, because a switch takes the first label whose
      // guard holds. This label gives Hug-height layer roots a more specific message.
      case "Height" when Mode("HeightMode") == SizeMode.Hug && All(IsSlideLayerRoot):
        return "Height is automatic: this slide layer matches the base layer's height. "
          + "Switch to Fixed or Percent to give the layer its own height "
          + "(Layer Properties > Match base layer undoes it).";
      // The size mode is read from the first applicable object. Fill and Hug derive the number, so
      // the field is disabled only when no selected object is freely placed.
      case "Width": case "Height":
        var wm = Mode(prop + "Mode");
        return wm is SizeMode.Fill or SizeMode.Hug && All(o => PlaceOf(o) != Where.Absolute)
          ? $"{prop} is automatic in {Mode(prop + "Mode")} mode. Switch to Fixed or Percent to set it."
          : null;
      case "MinHeight" or "MaxHeight" or "MinWidth" or "MaxWidth":
        return All(o => PlaceOf(o) != Where.Absolute)
          ? null : "Size limits apply on responsive slides and inside containers.";
      // Only containers whose effective mode is Flow qualify.
      case "Direction": case "WrapMode": case "AlignItems": case "Justify": case "Gap":
        return IsFlowContainerOnly()
          ? null : "Direction, wrap, justify, align and gap apply to flow containers.";
      case "Mode":
        return All(o => o is ContainerObject) ? null : "Layout mode applies to containers.";
      case "Padding":
        return All(o => o is ContainerObject) ? null : "Padding applies to containers.";
      case "Fit":
        return All(o => o is ImageObject or VideoObject) ? null : "Fit applies to pictures and videos.";
      case "FocusX" or "FocusY":
        return All(o => o is ImageObject or VideoObject) ? null : "The focal point applies to pictures and videos.";
      case "AnswerColumns" or "ParagraphAlign":
        return PerViewReason(prop);
      // Per-breakpoint hiding needs breakpoints, and only responsive slides have them.
      case "Hidden":
        return IsResponsive ? null : "Fixed slides have no breakpoints. Use Initially hidden instead.";
      // Rotation follows the same placement rule as X and Y.
      case "Rotation":
        return All(o => PlaceOf(o) is Where.Absolute or Where.Static)
          ? null : "Rotation applies on fixed slides and in static containers.";
      default:
        return null;
    }
  }

  /// <summary>
  /// Feeds the On bag. A control is enabled exactly when DisabledReason has nothing to say.
  /// </summary>
  private bool IsEnabled(string key) => DisabledReason(key) is null;

  /// <summary>
  /// Builds a multi-line tooltip: the humanized name, then either the disabled reason alone or a
  /// line on where the shown value comes from.
  /// </summary>
  private string TipFor(string key)
  {
    var (prop, _) = Split(key);
    var name = Humanize(prop);
    var why = DisabledReason(key);
    if (why is not null) return $"{name}: {why}";
    var tip = new List<string> { name };
    // Overridable excludes side keys, so per-side fields never get the mixed line or the source
    // line.
    if (IsMixed(key) && Overridable(key))
      tip.Add("Mixed: the selected objects have different values. Typing sets all of them.");
    else if (Overridable(key) && OverridableProperties.All.Any(p => p.Name == prop) && Objs.Count > 0)
    {
      // The source line describes only the first selected object.
      var o = Objs[0];
      var state = State(o);
      if (state is not null && OverridableProperties.Get(prop).GetOverride(o.FindState(state)!.Props) is not null)
        tip.Add($"Set in the {state} state.");
      else if (Bp != Breakpoint.Desktop && OverridableProperties.Get(prop).AppliesTo(o))
        tip.Add(PropertyCascade.IsOverridden(o, Bp, prop)
          ? $"Overridden for {Bp}."
          : $"Inherited: {InheritedText(o, key)} (from {PropertyCascade.GetValueSource(o, Bp, prop)}). Editing creates a {Bp} override.");
    }
    return string.Join("\n", tip);
  }

  /// <summary>
  /// Gives the unit suffix shown beside a number. It depends on the size mode and the placement,
  /// not on the stored value.
  /// </summary>
  private string UnitFor(string key)
  {
    var prop = Split(key).prop;
    return prop switch
    {
      "Width" or "Height" => Mode(prop + "Mode") == SizeMode.Percent ? "%" : "px",
      "X" or "Y" => Objs.Count > 0 && Objs.All(o => PlaceOf(o) == Where.Static) ? "%" : "px",
      "Rotation" => "°",
      "Order" or "Priority" or "Grow" or "AspectRatio" or "AnswerColumns" => string.Empty,
      _ => "px",
    };
  }

  /// <summary>
  /// Builds a .NET custom numeric format string, with the unit added as a quoted literal.
  /// </summary>
  private string FormatFor(string key)
  {
    var prop = Split(key).prop;
    var unit = UnitFor(key);
    var suffix = unit.Length == 0 ? string.Empty : " \"" + unit + "\"";
    return prop switch
    {
      "MinWidth" or "MaxWidth" or "MinHeight" or "MaxHeight" => "0.##" + suffix + ";-0;\"None\"",
      "Priority" => "0;-0;\"Required\"",
      "AspectRatio" => "0.###;-0;\"Free\"",
      "Grow" => "0.##",
      "Order" => "0",
      _ => "0.##" + suffix,
    };
  }

  /// <summary>
  /// Returns the mode of the first applicable object. It is Fixed when that object has no mode or
  /// when nothing applies.
  /// </summary>
  private SizeMode Mode(string prop)
  {
    var values = Applicable(prop)
        .Select(o => (SizeMode?)Effective(o, prop) ?? SizeMode.Fixed)
        .ToList();
    return values.Count > 0 ? values[0] : SizeMode.Fixed;
  }

  private object? ChoiceValue(SlideObject o, string prop) => Effective(o, prop);

  /// <summary>
  /// Feeds the Is bag for choice buttons keyed "Property:Value", such as "WidthMode:Fill". True
  /// only when every applicable object's value matches, compared case-insensitively as text.
  /// </summary>
  private bool IsChoice(string key)
  {
    var parts = key.Split(':');
    if (parts.Length != 2 || Objs.Count == 0) return false;
    var objs = Applicable(parts[0]).ToList();
    return objs.Count > 0 && objs.All(o =>
        string.Equals(ChoiceValue(o, parts[0])?.ToString(), parts[1], StringComparison.OrdinalIgnoreCase));
  }

  /// <summary>
  /// Gives the header text for a choice: None when nothing applies, Mixed when the objects differ,
  /// else a friendly name for the shared value.
  /// </summary>
  private string LabelFor(string prop)
  {
    var objs = Applicable(prop).ToList();
    if (objs.Count == 0) return "None";
    // Null values compare as empty text, so an unset value and an empty one do not count as a mix.
    var values = objs.Select(o => ChoiceValue(o, prop)?.ToString() ?? string.Empty).Distinct().ToList();
    if (values.Count > 1) return "Mixed";
    // Most cases pass the value through. Fit is renamed: Contain reads Fit, Cover reads Fill
    // (crop), Fill reads Stretch, and any other value reads Original. AspectRatio goes through
    // AspectLabel, so 1.7778 reads 16:9.
    string name = prop switch
    {
      "WidthMode" or "HeightMode" => values[0] switch
      {
        "Fixed" => "Fixed",
        "Fill" => "Fill",
        "Hug" => "Hug",
        "Percent" => "Percent",
        { } other => other,
      },
      "Fit" => values[0] switch
      {
        "Contain" => "Fit",
        "Cover" => "Fill (crop)",
        "Fill" => "Stretch",
        _ => "Original",
      },
      "AlignSelf" => values[0] == "Auto" ? "Auto" : values[0],
      "ParagraphAlign" => Enum.TryParse<ParagraphAlign>(values[0], out var a)
          ? ViewText.Describe(a) : values[0],
      "AspectRatio" => AspectLabel(Convert.ToDouble(ChoiceValue(objs[0], prop) ?? 0d, CultureInfo.InvariantCulture)),
      _ => values[0],
    };
    // A choice the first object has neither overridden here nor set in a state reads as inherited.
    var o = objs[0];
    // For example, at Mobile, a WidthMode set only on Desktop with no state being edited reads
    // "Inherited: Fill".
    if (Bp != Breakpoint.Desktop && !PropertyCascade.IsOverridden(o, Bp, prop) && State(o) is null)
      return "Inherited: " + name;
    return name;
  }

  /// <summary>
  /// Gallery ratios as width over height. Free is 0, the value that shows as "Free" elsewhere.
  /// </summary>
  private static readonly (string Name, double Ratio)[] s_ratios =
  [
    ("Free", 0), ("1:1", 1), ("4:3", 4d / 3), ("16:9", 16d / 9), ("3:2", 1.5), ("9:16", 9d / 16),
  ];

  /// <summary>A ratio as its gallery name, else as a number ("1.78").</summary>
  private static string AspectLabel(double r)
    => s_ratios.FirstOrDefault(x => Math.Abs(x.Ratio - r) < 0.002).Name ?? r.ToString("0.###");

  // ---- Commands ----

  /// <summary>A choice button ("Property=Value"): one undoable write of an enum property.</summary>
  [RelayCommand] private void SetChoice(string? spec)
  {
    var parts = spec?.Split('=');
    // Expects exactly "Property=Value", such as "WidthMode=Fill"; anything else is ignored.
    if (parts is not { Length: 2 } || Doc is null) return;
    // The property is found by reflection on SlideObject and must be an enum. The value is parsed
    // into that enum ignoring case.
    var prop = typeof(SlideObject).GetProperty(parts[0]);
    if (prop is null || !prop.PropertyType.IsEnum || !Enum.TryParse(prop.PropertyType, parts[1], true, out var value))
      return;
    Write(parts[0], value, $"Change {Humanize(parts[0])}");
    // Switching to Percent with a value outside 0-100 starts the value at 100.
    if (parts[0] is "WidthMode" or "HeightMode" && value is SizeMode sm && sm == SizeMode.Percent)
    {
      // Drops the trailing "Mode", so "WidthMode" becomes "Width".
      var other = parts[0][..^4];
      // A 640 px width switched to Percent would read 640%, so it is set to 100; a width of 0 or
      // below also starts at 100. This write bypasses SetNum's clamping and goes in as its own
      // batch.
      if (Num[other] is > 100 or <= 0) Write(other, 100d, $"Change {other}");
    }
    Refresh();
  }

  /// <summary>Applies a named aspect ratio; "Original" matches the first image's pixel shape.</summary>
  [RelayCommand] private void SetAspect(string? name)
  {
    if (name is null) return;
    double ratio;
    if (name == "Original")
    {
      // Takes the first selected image whose asset is found and has a positive pixel width.
      var asset = Objs.OfType<ImageObject>()
        .Select(i => Doc!.Project.FindAsset(i.AssetId ?? string.Empty))
        .FirstOrDefault(x => x is not null && x.PixelWidth > 0);
      // Without a usable image, nothing is written.
      if (asset is null) return;
      // For example, 1920 × 1080 gives 1.7778 after the rounding below, which AspectLabel reads as
      // 16:9.
      ratio = (double)asset.PixelWidth / asset.PixelHeight;
    }
    else
      ratio = s_ratios.FirstOrDefault(x => x.Name == name).Ratio;
    // A name not in s_ratios finds the default entry, whose ratio 0 writes Free.
    Write("AspectRatio", Math.Round(ratio, 4), "Change Aspect Ratio");
    Refresh();
  }

  // ---- Spacing: linked sides ----

  public bool MarginLinked
  {
    get => _marginLinked;
    set
    {
      // Only switching the link on equalizes the sides; switching it off leaves them as they are.
      // SetProperty returns false for an unchanged value, so setting true again rewrites nothing.
      if (SetProperty(ref _marginLinked, value) && value) EqualizeFromFirst("Margin");
    }
  }

  public bool PaddingLinked
  {
    get => _paddingLinked;
    set
    {
      if (SetProperty(ref _paddingLinked, value) && value) EqualizeFromFirst("Padding");
    }
  }

  /// <summary>
  /// Any prop other than "Margin" reads the padding link.
  /// </summary>
  private bool Linked(string prop) => prop == "Margin" ? _marginLinked : _paddingLinked;

  /// <summary>Linking takes the first object's top value onto all four sides (one undo step).</summary>
  private void EqualizeFromFirst(string prop)
  {
    if (Objs.Count == 0) return;
    // Falls back to the first selected object. Read then gives 0 for it if the box does not apply.
    var first = Applicable(prop).FirstOrDefault() ?? Objs[0];
    // The top side is the one copied. A first object with margin (4, 10, 6, 2) links every side to
    // 10.
    double v = Read(first, prop + "Top");
    // Writes one uniform Insets to every applicable object as a single batch.
    WriteInsets(prop, _ => Insets.Uniform(v));
    Refresh();
  }

  // ---- Spacing: a number value ready to apply ----

  /// <summary>A numeric property set in one undoable write (one field change).</summary>
  [RelayCommand] private void SetNumber(string? spec)
  {
    var parts = spec?.Split('=');
    // The spec is "Property=number" with an invariant-culture number, such as "Gap=16". A
    // malformed spec does nothing.
    if (parts is not { Length: 2 }
        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return;
    // SetNum applies the same clamping and rounding as a typed value.
    SetNum(parts[0], v);
    Refresh();
  }

  /// <summary>Uniform inset in one undoable write. spec = "Margin" / "Padding" +"=" + value.</summary>
  [RelayCommand] private void SetInsets(string? spec)
  {
    var parts = spec?.Split('=');
    if (parts is not { Length: 2 }
        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return;
    // The box name comes straight from the spec, so "Padding=8" writes (8, 8, 8, 8).
    WriteInsets(parts[0], _ => Insets.Uniform(v));
    Refresh();
  }

  /// <summary>Moves Order by the given step.</summary>
  [RelayCommand] private void MoveOrder(string? delta)
  {
    if (!int.TryParse(delta, out var d)) return;
    // Starts from the first object's Order. With Order 2, a step of -1 writes 1 to every
    // applicable object.
    SetNum("Order", GetNum("Order") + d);
    Refresh();
  }

  // ---- Visibility ----

  /// <summary>True when every object is hidden at the edited size.</summary>
  public bool HideHere
  {
    // Effective counts a Hidden set in the edited state as well as breakpoint overrides.
    get => Objs.Count > 0 && Objs.All(o => Effective(o, "Hidden") is true);
    set
    {
      Write("Hidden", value, value ? $"Hide on {Bp}" : $"Show on {Bp}");
      Refresh();
    }
  }

  /// <summary>Selected objects that are not a layer's root; empty off responsive slides.</summary>
  private List<SlideObject> VisibilityObjs()
  {
    // Only responsive slides have breakpoints to hide the object at.
    var slide = Doc?.CurrentSlide;
    if (slide is null || slide.Mode != SlideLayoutMode.Responsive) return [];
    // Layer roots are left out; each object is compared by reference against every layer's
    // responsive root.
    return Objs.Where(o => !slide.AllLayers().Any(l => ReferenceEquals(l.ResponsiveRoot, o))).ToList();
  }

  private bool ShownEverywhereIn(Breakpoint bp)
  {
    var objs = VisibilityObjs();
    // An empty list gives false, so the switches read off when nothing is eligible.
    return objs.Count > 0 && objs.All(o => DeviceVisibility.IsShown(o, bp));
  }

  private void SetShown(Breakpoint bp, bool shown)
  {
    if (Doc is null) return;
    // DeviceVisibility.Plan supplies the commands for each object and breakpoint, and all of them
    // run as one composite.
    var plan = VisibilityObjs().SelectMany(o => DeviceVisibility.Plan(o, bp, shown)).ToList();
    // When the plan is empty nothing runs, but Refresh still fires so the bound switches re-read
    // the real state.
    if (plan.Count > 0)
    {
      Doc.Execute(new CompositeCommand(shown ? $"Show on {bp}" : $"Hide on {bp}", plan));
      Seal();
    }
    Refresh();
  }

  public bool ShowOnDesktop { get => ShownEverywhereIn(Breakpoint.Desktop); set => SetShown(Breakpoint.Desktop, value); }
  public bool ShowOnTablet { get => ShownEverywhereIn(Breakpoint.Tablet); set => SetShown(Breakpoint.Tablet, value); }
  public bool ShowOnMobile { get => ShownEverywhereIn(Breakpoint.Mobile); set => SetShown(Breakpoint.Mobile, value); }

  /// <summary>The resulting visibility as one line, for the Visibility header.</summary>
  public string ShowOnText
  {
    get
    {
      // Each object's three-part visibility is turned into text and deduplicated, so objects with
      // the same result count once.
      var all = VisibilityObjs().Select(DeviceVisibility.Get)
        .Select(v => DeviceVisibility.Describe(v.Item1, v.Item2, v.Item3)).Distinct().ToList();
      return all.Count switch
      {
        0 => string.Empty,
        1 => "Shown on: " + all[0],
        _ => "Shown on: Mixed",
      };
    }
  }

  // ---- Focal point ----

  /// <summary>A focal point preset: writes both axes on pictures and videos as one undo step.</summary>
  [RelayCommand] private void SetFocus(string? spec)
  {
    // FocalPoint.Parse turns the preset spec into an (x, y) pair; an unparsable spec does nothing.
    if (Doc is null || FocalPoint.Parse(spec) is not { } focus) return;
    var (x, y) = focus;
    // The FocusX applicability test plus an explicit picture-or-video check pick the targets.
    var objs = Applicable("FocusX").Where(o => o is ImageObject or VideoObject).ToList();
    if (objs.Count == 0) return;
    // Each object yields two writes, X then Y, so the batch holds twice as many commands as there
    // are objects.
    var targets = objs.SelectMany(o =>
        new[] { EditorCommands.Write(o, "FocusX", x, Bp, State(o)),
                EditorCommands.Write(o, "FocusY", y, Bp, State(o)) }).ToList();
    // The label names the preset that matches the pair, or "Custom".
    Doc.Execute(new PropertyBatchCommand(
        EditorCommands.DescribeChange("Focal Point: " + (FocalPoint.NameOf(x, y) ?? "Custom"), Bp, null), targets));
    Seal();
    Refresh();
  }

  /// <summary>The preset the focal point sits on, "Mixed" when the selection differs, "Custom" between presets.</summary>
  public string FocusName
  {
    get
    {
      // Each picture or video maps to its preset name, or Custom when its point matches no preset.
      // Two images at the same preset give that name; two at different points give Mixed.
      var values = Objs.Where(o => o is ImageObject or VideoObject).Select(
            o => FocalPoint.NameOf(Convert.ToDouble(Effective(o, "FocusX"), CultureInfo.InvariantCulture),
              Convert.ToDouble(Effective(o, "FocusY"), CultureInfo.InvariantCulture)) ?? "Custom").Distinct()
        .ToList();
      return values.Count switch { 0 => string.Empty, 1 => values[0], _ => "Mixed" };
    }
  }

  /// <summary>True when every selected object loads hidden.</summary>
  public bool InitiallyHidden
  {
    // InitialState is a plain property outside the breakpoint cascade, so reading and writing it
    // ignore the scoped breakpoint and the edit state.
    get => Objs.Count > 0 && Objs.All(o => o.InitialState == "Hidden");
    set
    {
      if (Doc is null || Objs.Count == 0) return;
      // Builds one command per selected object, and all of them apply as one composite.
      var commands = Objs
        .Select(o => SetPropertyCommand.Create(o, "InitialState", value ? "Hidden" : "Normal",
          value ? "Initially Hidden" : "Initially Visible"))
        .ToList();
      Doc.Execute(new CompositeCommand(value ? "Initially Hidden" : "Initially Visible", commands));
      // Seals unconditionally, so this edit never merges with the next one, even during a gesture.
      Doc.Undo.SealMerge();
      Refresh();
    }
  }

  /// <summary>Sets both axes of the content anchor to one cell of a 3x3 grid ("row,column").</summary>
  [RelayCommand] private void Anchor(string? cell)
  {
    var p = cell?.Split(',');
    // The cell is "row,column", where 0 is the near end, 1 the middle and any other number the far
    // end. So "0,2" anchors Top and Right.
    if (p is not { Length: 2 }
        || !int.TryParse(p[0], out var row)
        || !int.TryParse(p[1], out var col)
        || Doc is null || Objs.Count == 0) return;
    // Both align commands run inside one undo transaction named Anchor, horizontal first.
    using (Doc.Undo.BeginTransaction("Anchor"))
    {
      _main.AlignCommand.Execute(col == 0 ? "Left" : col == 1 ? "Center" : "Right");
      _main.AlignCommand.Execute(row == 0 ? "Top" : row == 1 ? "Middle" : "Bottom");
    }
    Doc.Undo.SealMerge();
    Refresh();
  }

  // ---- Gestures (one undo step while dragging) ----

  public bool InGesture => _gesture;

  /// <summary>
  /// Seals first so the drag's first change cannot merge into whatever edit came before it.
  /// </summary>
  [RelayCommand] private void BeginGesture() { Doc?.Undo.SealMerge(); _gesture = true; }

  [RelayCommand] private void EndGesture()
  {
    _gesture = false;
    Doc?.Undo.SealMerge();
    Refresh();
  }

  /// <summary>
  /// Closes the current undo step after an edit. During a gesture it does nothing, and EndGesture
  /// seals once at the end.
  /// </summary>
  private void Seal() { if (!_gesture) Doc?.Undo.SealMerge(); }

  // ---- Size & Position: W/H mode + value per axis ----

  /// <summary>Unit choices for Width/Height: Fill and Hug are modes, px and % are modes with data.</summary>
  public IReadOnlyList<string> SizeUnits
    => IsEnabled("WidthMode") ? ["px", "%", "fill", "hug"] : ["px"];

  /// <summary>
  /// Maps a size mode to its unit text in the picker; Fixed shows as px.
  /// </summary>
  private static string UnitOf(SizeMode m) => m switch
  {
    SizeMode.Percent => "%",
    SizeMode.Fill => "fill",
    SizeMode.Hug => "hug",
    _ => "px",
  };

  /// <summary>
  /// Case-insensitive inverse of UnitOf. Unknown text yields null, and SetUnit then changes
  /// nothing.
  /// </summary>
  private static SizeMode? ModeOf(string? unit) => unit?.ToLowerInvariant() switch
  {
    "px" => SizeMode.Fixed,
    "%" => SizeMode.Percent,
    "fill" => SizeMode.Fill,
    "hug" => SizeMode.Hug,
    _ => null,
  };

  public string WidthUnit
  {
    // Shows px whenever size modes do not apply, as for freely placed objects.
    get => IsEnabled("WidthMode") ? UnitOf(Mode("WidthMode")) : "px";
    set => SetUnit("WidthMode", value);
  }

  public string HeightUnit
  {
    get => IsEnabled("HeightMode") ? UnitOf(Mode("HeightMode")) : "px";
    set => SetUnit("HeightMode", value);
  }

  private void SetUnit(string modeProp, string unit)
  {
    // Skips a pick that matches the shared current mode, so re-selecting px adds no undo step. A
    // mixed selection always writes.
    if (ModeOf(unit) is not { } m || !IsEnabled(modeProp)
        || (Mode(modeProp) == m && !IsMixed(modeProp))) return;
    // Goes through SetChoice, so switching to % also starts an out-of-range width at 100.
    SetChoice($"{modeProp}={m}");
  }

  /// <summary>The editable width number; null while the selection differs.</summary>
  public double? WidthValue { get => Mixed["Width"] ? null : Num["Width"]; set { if (value is { } v) Num["Width"] = v; } }

  public double? HeightValue { get => Mixed["Height"] ? null : Num["Height"]; set { if (value is { } v) Num["Height"] = v; } }

  /// <summary>
  /// Built lazily on first read so the lambda can use instance members. The same bag is returned
  /// after that.
  /// </summary>
  private Bag<bool>? _over;

  /// <summary>True when the scoped breakpoint carries its own value for the property.</summary>
  public Bag<bool> Over => _over ??= new Bag<bool>(k =>
  {
    // Nothing can be overridden at Desktop or on fixed slides.
    if (!IsResponsive || Bp == Breakpoint.Desktop) return false;
    return Applicable(k).Any(o =>
    {
      var proto = OverridableProperties.Get(Split(k).prop);
      // Checks only the breakpoint's own override set, not state overrides. One applicable object
      // with an override is enough.
      return proto.GetOverride(o.Overrides.For(Bp)) is not null;
    });
  });

  private Bag<bool>? _inherited;

  /// <summary>True when the property displays an inherited value at the scoped breakpoint.</summary>
  public Bag<bool> Inherited => _inherited ??= new Bag<bool>(k =>
    IsResponsive && Bp != Breakpoint.Desktop && Applicable(k).Any() && !Over[k]);

  [RelayCommand] private void ResetProp(string? key)
  {
    // At Desktop there is no override to drop; ResetHere handles that case.
    if (Doc is null || key is null || Bp == Breakpoint.Desktop) return;
    var prop = Split(key).prop;
    // Only objects that actually carry an override at this breakpoint get a reset command.
    var commands = Applicable(prop)
      .Where(o => OverridableProperties.Get(prop).GetOverride(o.Overrides.For(Bp)) is not null)
      .Select(o => CascadeCommands.ResetToInherited(o, Bp, prop)).ToList();
    if (commands.Count == 0) return;
    Doc.Execute(new CompositeCommand($"Reset {Humanize(prop)} ({Bp})", commands));
    Doc.Undo.SealMerge();
    Refresh();
  }

  /// <summary>Which device breakpoints carry overrides on the selection.</summary>
  public string OverriddenDevices => string.Join(",",
    new[] { Breakpoint.Tablet, Breakpoint.Mobile }
      .Where(b => Objs.Any(o => PropertyCascade.HasOverrides(o, b))).Select(b => b.ToString()));

  /// <summary>
  /// Each side is the first applicable object's value through GetNum, rounded to 4 decimals.
  /// </summary>
  private Thickness ReadBox(string prop)
    => new(GetNum(prop + "Left"), GetNum(prop + "Top"), GetNum(prop + "Right"), GetNum(prop + "Bottom"));

  /// <summary>
  /// The box is mixed if any single side differs across the selection.
  /// </summary>
  private bool BoxMixed(string prop) => new[] { "Left", "Top", "Right", "Bottom" }.Any(s => IsMixed(prop + s));

  /// <summary>Margin as Thickness: per-side read/write round trip.</summary>
  public Thickness MarginBox
  {
    get => ReadBox("Margin");
    set => WriteBox("Margin", value);
  }

  public Thickness PaddingBox
  {
    get => ReadBox("Padding");
    set => WriteBox("Padding", value);
  }

  public bool MarginMixed => BoxMixed("Margin");

  public bool PaddingMixed => BoxMixed("Padding");

  private void WriteBox(string prop, Thickness t)
  {
    // An unchanged, unmixed box writes nothing, so a binding that sets the same value adds no undo
    // step. A mixed selection always writes, giving every object the shown box.
    if (ReadBox(prop) == t && !BoxMixed(prop)) return;
    WriteInsets(prop, _ => new Insets(t.Left, t.Top, t.Right, t.Bottom));
    Refresh();
  }

  /// <summary>A displayed number when all four sides agree.</summary>
  public double? MarginUniform => Uniform("Margin");

  public double? PaddingUniform => Uniform("Padding");

  private double? Uniform(string prop)
  {
    if (BoxMixed(prop)) return null;
    var t = ReadBox(prop);
    // For example, (8, 8, 8, 8) gives 8, while (8, 8, 8, 0) gives null and the header reads
    // Custom.
    return t.Left != t.Top || t.Top != t.Right || t.Right != t.Bottom ? null : t.Left;
  }

  /// <summary>True when every selected object is a container.</summary>
  public bool IsContainer => All(o => o is ContainerObject);

  private bool IsFlowContainerOnly() => IsFlowContainer;

  /// <summary>
  /// A container with no Mode value counts as Flow.
  /// </summary>
  public bool IsFlowContainer => IsContainer
    && Objs.All(o => ((ContainerMode?)Effective(o, "Mode") ?? ContainerMode.Flow) == ContainerMode.Flow);

  /// <summary>
  /// The selection is in flow exactly when Grow is enabled, which needs every object's parent to be
  /// a flow container.
  /// </summary>
  public bool IsInFlow => IsEnabled("Grow");

  /// <summary>The common value of an enum property, or a fallback (Flow/Row when unset).</summary>
  private string EnumValue(string prop, string fallback)
  {
    var objs = Applicable(prop).ToList();
    if (objs.Count == 0) return fallback;
    // Only the first applicable object's value is returned; headers check IsMixed separately.
    var v = Effective(objs[0], prop)?.ToString();
    return v is null ? fallback : v;
  }

  /// <summary>
  /// Public so bound pickers and SetFlow can set any enum property by its text.
  /// </summary>
  public void SetEnum(string prop, string value)
  {
    if (Doc is null || value is null) return;
    var type = OverridableProperties.Get(prop).ValueType;
    // The value is parsed ignoring case into the property's registered enum type; properties of
    // other types are refused.
    if (!type.IsEnum || !Enum.TryParse(type, value, true, out var parsed)) return;
    // Skipped when every applicable object already has the value. With no applicable objects All
    // is true, so nothing is written then either.
    bool same = Applicable(prop).All(o => Equals(Effective(o, prop), parsed));
    if (same) return;
    Write(prop, parsed, $"Change {Humanize(prop)}");
    Refresh();
  }

  public string Direction { get => EnumValue("Direction", "Row"); set => SetEnum("Direction", value); }
  public string Justify { get => EnumValue("Justify", "Start"); set => SetEnum("Justify", value); }
  public string AlignItems { get => EnumValue("AlignItems", "Stretch"); set => SetEnum("AlignItems", value); }
  public string Wrap { get => EnumValue("WrapMode", "NoWrap"); set => SetEnum("WrapMode", value); }
  public string LayoutMode { get => EnumValue("Mode", "Flow"); set => SetEnum("Mode", value); }

  /// <summary>Opacity presets in percent.</summary>
  public static IReadOnlyList<double> OpacityPresets { get; } = [25, 50, 75, 100];

  /// <summary>Whole-percent view of opacity, clamped to 0-100%.</summary>
  public double OpacityPercent
  {
    // Opacity is stored as a 0–1 fraction, so 0.755 shows as 75.5.
    get => Math.Round(GetNum("Opacity") * 100d, 1);
    // Typing 120 clamps to 100 and stores 1; typing 37.5 stores 0.375.
    set => Write("Opacity", Math.Round(Math.Clamp(value, 0, 100) / 100d, 4), "Change Opacity");
  }

  /// <summary>The selected objects' corner radius, null when mixed.</summary>
  public double? CornerRadius
  {
    get => IsMixed("CornerRadius") ? null : GetNum("CornerRadius");
    set
    {
      if (value is { } v)
      {
        // The value is rounded to 2 decimals, then a negative radius is raised to 0.
        Write("CornerRadius", Math.Max(0, Math.Round(v, 2)), "Change Corner Radius");
        Refresh();
      }
    }
  }

  /// <summary>Corner radius presets (the gallery also offers Full).</summary>
  public static IReadOnlyList<(string Name, double Value)> RadiusPresets { get; } =
    [("0", 0), ("4", 4), ("8", 8), ("16", 16)];

  /// <summary>Sets the corner radius from the preset gallery (0, 4, 8, 16, Full).</summary>
  [RelayCommand] private void SetRadius(string? preset)
  {
    if (Doc is null || preset is null || Objs.Count == 0) return;
    // Full is computed per object, so differently sized shapes each get their own pill radius.
    if (preset.Equals("Full", StringComparison.OrdinalIgnoreCase))
    {
      // Half the shorter of the object's Width and Height, so 200 × 80 gives 40.
      var targets = Objs.Select(o => EditorCommands.Write(o, "CornerRadius",
        Math.Round(Math.Min(o.Width, o.Height) / 2, 2), Bp, State(o))).ToList();
      Doc.Execute(new PropertyBatchCommand(EditorCommands.DescribeChange("Change Corner Radius", Bp,
        Objs.Count == 1 ? State(Objs[0]) : null), targets));
      Seal();
      Refresh();
      return;
    }
    // Numeric presets parse with the invariant culture; an unknown word does nothing.
    if (!double.TryParse(preset, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return;
    var cmds = Objs.Select(o => EditorCommands.Write(o, "CornerRadius", v, Bp, State(o))).ToList();
    Doc.Execute(new PropertyBatchCommand(EditorCommands.DescribeChange("Change Corner Radius", Bp,
      Objs.Count == 1 ? State(Objs[0]) : null), cmds));
    Seal();
    Refresh();
  }

  /// <summary>All selected objects already render as a full pill.</summary>
  public bool RadiusIsFull => Objs.Count > 0
    && Objs.All(o => Math.Abs(Convert.ToDouble(Effective(o, "CornerRadius") ?? 0d, CultureInfo.InvariantCulture)
      - Math.Min(o.Width, o.Height) / 2) < 0.01);

  public bool ShowSpacing => IsEnabled("Margin") || IsContainer;

  /// <summary>Common aspect-ratio gallery name; Free when unconstrained, Mixed across values.</summary>
  public string AspectName
  {
    get
    {
      var objs = Applicable("AspectRatio").ToList();
      if (objs.Count == 0) return "Free";
      // Compare rounded ratios: ratio is a double and 0.5625 can read back as 0.56250000000000011.
      var values = objs.Select(o => Math.Round(Convert.ToDouble(Effective(o, "AspectRatio") ?? 0d, CultureInfo.InvariantCulture), 3)).Distinct()
        .ToList();
      // Two objects at 1.7778 both round to 1.778 and read 16:9. One at 1.333 and one at 1 read
      // Mixed.
      if (values.Count == 1) return AspectLabel(values[0]);
      return "Mixed";
    }
  }

  /// <summary>
  /// A null mode reaches SetEnum, which returns on null.
  /// </summary>
  [RelayCommand] private void SetContainerMode(string? mode) => SetEnum("Mode", mode!);

  /// <summary>
  /// Size modes show when WidthMode is enabled; otherwise the fixed size row shows instead.
  /// </summary>
  public bool ShowSizeModes => IsEnabled("WidthMode");

  public bool ShowFixedSize => !ShowSizeModes;

  /// <summary>
  /// Gives the header text for a size mode; a mixed selection takes precedence over the first
  /// object's mode.
  /// </summary>
  private string ModeName(string modeProp)
    => IsMixed(modeProp) ? "Mixed" : Mode(modeProp) switch
    {
      SizeMode.Fill => "Fill", SizeMode.Hug => "Hug", SizeMode.Percent => "%", _ => "Fixed",
    };

  private string ModeIcon(string modeProp)
    => IsMixed(modeProp) ? "Icon.SizePosition" : Mode(modeProp) switch
    {
      SizeMode.Fill => "Icon.SizeFill",
      SizeMode.Hug => "Icon.SizeHug",
      SizeMode.Percent => "Icon.SizePercent",
      _ => "Icon.SizeFixed",
    };

  public string WidthModeHeader => "W: " + ModeName("WidthMode");
  public string HeightModeHeader => "H: " + ModeName("HeightMode");
  public string WidthModeIcon => ModeIcon("WidthMode");
  public string HeightModeIcon => ModeIcon("HeightMode");

  /// <summary>Fill/Hug widths are derived; the value row disappears until Fixed or Percent.</summary>
  private bool ShowNumber(string modeProp)
    => !ShowSizeModes || IsMixed(modeProp) || Mode(modeProp) is SizeMode.Fixed or SizeMode.Percent;

  /// <summary>
  /// The number row stays for Fixed, Percent, a mixed mode, or when modes do not apply at all.
  /// </summary>
  public bool ShowWidthNumber => ShowNumber("WidthMode");
  public bool ShowHeightNumber => ShowNumber("HeightMode");

  /// <summary>Keeps the number's compact W/H prefix only while no mode picker shows.</summary>
  public string WidthFieldLabel => ShowSizeModes ? string.Empty : "W";
  public string HeightFieldLabel => ShowSizeModes ? string.Empty : "H";

  /// <summary>Unit choices for a numeric value: pixels, or a percent of the parent.</summary>
  public IReadOnlyList<string> NumberUnits => ["px", "%"];

  /// <summary>Named spacing sizes for margin, padding and gap.</summary>
  public static IReadOnlyList<(string Name, double Value)> SpacingPresets { get; } =
    [("None", 0), ("XS", 4), ("S", 8), ("M", 16), ("L", 24), ("XL", 32)];

  /// <summary>
  /// Checks in order: Mixed; no uniform value reads Custom; 0 reads "0"; a preset value reads its
  /// name, so 16 gives M. Anything else reads as a number in the current culture, so 12 gives "12
  /// px".
  /// </summary>
  private static string SpacingName(double? v, bool mixed)
    => mixed ? "Mixed" : v is not { } x ? "Custom" : x == 0 ? "0"
      : SpacingPresets.FirstOrDefault(p => p.Value == x && p.Value > 0).Name ?? x.ToString("0.#", CultureInfo.CurrentCulture) + " px";

  public string MarginHeader => "Margin: " + SpacingName(MarginUniform, MarginMixed);
  public string PaddingHeader => "Padding: " + SpacingName(PaddingUniform, PaddingMixed);
  public string GapHeader => "Gap: " + SpacingName(GetNum("Gap"), IsMixed("Gap"));

  private Bag<bool>? _spacingIs;

  /// <summary>Whether a spacing preset ("Margin:8") matches the selection's value.</summary>
  public Bag<bool> SpacingIs => _spacingIs ??= new Bag<bool>(k =>
  {
    // The key is "Box:number", such as "Margin:8", and the number parses with the invariant
    // culture.
    var p = k.Split(':');
    if (p.Length != 2 || !double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) || Objs.Count == 0) return false;
    // Margin matches only where margins apply, and Padding only on containers. Any other name is
    // treated as a plain numeric property through NumIs, as with "Gap:16".
    return p[0] switch
    {
      "Margin" when IsEnabled("Margin") => MarginUniform == v,
      "Padding" when IsContainer => PaddingUniform == v,
      "Margin" or "Padding" => false,
      _ => NumIs[k],
    };
  });

  private Bag<bool>? _numIs;

  /// <summary>Whether a property's common value equals a number (marks preset buttons current).</summary>
  public Bag<bool> NumIs => _numIs ??= new Bag<bool>(k =>
  {
    var p = k.Split(':');
    if (p.Length != 2 || !double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
        || !Applicable(p[0]).Any()) return false;
    // A preset counts as current only when the selection agrees. Because GetNum rounds to 4
    // decimals, 16.00001 still matches 16.
    return !IsMixed(p[0]) && GetNum(p[0]) == v;
  });

  /// <summary>True where margins apply: on responsive slides and inside containers.</summary>
  public bool ShowMargin => IsEnabled("Margin");

  /// <summary>True unless the selection flows as a column.</summary>
  private bool IsRow => Direction != "Column";

  /// <summary>
  /// Non-flow containers, and selections that are not all containers, read as free.
  /// </summary>
  public string FlowHeader => IsFlowContainer ? (IsRow ? "Flow: Across" : "Flow: Down") : "Flow: Free";
  public string FlowIcon => IsFlowContainer ? (IsRow ? "Icon.FlowRow" : "Icon.FlowColumn") : "Icon.StaticBox";
  public string FlowValue => IsFlowContainer ? (IsRow ? "Row" : "Column") : "Static";
  public bool IsFlowRow => FlowValue == "Row";
  public bool IsFlowColumn => FlowValue == "Column";
  /// <summary>
  /// IsContainer is checked because FlowValue is also Static for any selection that is not all
  /// containers.
  /// </summary>
  public bool IsFlowStatic => IsContainer && FlowValue == "Static";

  /// <summary>Picking a flow direction converts Static containers to Flow in one undo step.</summary>
  [RelayCommand] private void SetFlow(string? value)
  {
    if (Doc is null || value is null || !IsContainer) return;
    // Static only changes the mode; Direction keeps its value.
    if (value == "Static")
    {
      SetEnum("Mode", "Static");
      return;
    }
    // Mode and Direction change inside one transaction, so going from Static to Row is a single
    // undo step.
    using (Doc.Undo.BeginTransaction(value == "Row" ? "Flow Across" : "Flow Down"))
    {
      SetEnum("Mode", "Flow");
      SetEnum("Direction", value);
    }
    Doc.Undo.SealMerge();
    Refresh();
  }

  /// <summary>
  /// Off covers NoWrap and any value not listed.
  /// </summary>
  public string WrapHeader => "Wrap: " + Wrap switch
  {
    "Wrap" => "On",
    "Squeeze" => "Squeeze",
    "Balanced" => "Balanced",
    _ => "Off",
  };

  /// <summary>
  /// The spec is "Property=Value", such as "Justify=Center".
  /// </summary>
  [RelayCommand] private void SetEnumValue(string? spec)
  {
    var p = spec?.Split('=');
    if (p is not { Length: 2 }) return;
    SetEnum(p[0], p[1]);
  }

  /// <summary>
  /// Names a cross-axis position for the flow direction. In a row the cross axis is vertical, so
  /// Start reads Top; in a column it is horizontal, so Start reads Left.
  /// </summary>
  private static string CrossName(bool row, string v) => v switch
  {
    "Start" when !row => "Left",
    "Start" => "Top",
    "Center" when row => "Middle",
    "Center" => "Center",
    "End" when row => "Bottom",
    "End" => "Right",
    "Stretch" => "Stretch",
    "Auto" => "Auto",
    _ => v,
  };

  /// <summary>
  /// The main-axis counterpart of CrossName: in a row Start reads Left, in a column it reads Top.
  /// The spacing values have fixed names.
  /// </summary>
  private static string MainName(bool row, string v) => v switch
  {
    "Start" when !row => "Top",
    "Start" => "Left",
    "Center" when row => "Center",
    "Center" => "Middle",
    "End" when row => "Right",
    "End" => "Bottom",
    "SpaceBetween" => "Spread",
    "SpaceAround" => "Space around",
    "SpaceEvenly" => "Even",
    _ => v,
  };

  private static string CrossIcon(bool row, string v) => v switch
  {
    "Start" when !row => "Icon.AlignLeft",
    "Start" => "Icon.AlignTop",
    "Center" when row => "Icon.AlignMiddle",
    "Center" => "Icon.AlignCenter",
    "End" when row => "Icon.AlignBottom",
    "End" => "Icon.AlignRight",
    "Stretch" => "Icon.AlignSelfStretch",
    _ => "Icon.Align",
  };

  /// <summary>
  /// Any value without a positional icon, such as the spacing modes, gets a distribute icon for the
  /// axis.
  /// </summary>
  private static string MainIcon(bool row, string v) => v switch
  {
    "Start" when !row => "Icon.AlignTop",
    "Start" => "Icon.AlignLeft",
    "Center" when row => "Icon.AlignCenter",
    "Center" => "Icon.AlignMiddle",
    "End" when row => "Icon.AlignRight",
    "End" => "Icon.AlignBottom",
    _ => row ? "Icon.DistributeH" : "Icon.DistributeV",
  };

  public string AlignItemsHeader => "Align: " + (IsMixed("AlignItems") ? "Mixed" : CrossName(IsRow, AlignItems));
  public string AlignItemsIcon => CrossIcon(IsRow, AlignItems);
  public string JustifyHeader => "Justify: " + (IsMixed("Justify") ? "Mixed" : MainName(IsRow, Justify));
  public string JustifyIcon => MainIcon(IsRow, Justify);

  /// <summary>True when the selected objects' parent flows as a row, or there is no parent.</summary>
  private bool ParentIsRow
  {
    get
    {
      var slide = Doc?.CurrentSlide;
      // Uses only the first selected object's parent.
      var parent = slide is null || Objs.Count == 0 ? null : ObjectLocation.Find(slide, Objs[0])?.Parent;
      // No parent, or a parent with no Direction value, counts as a row.
      return parent is null
        || ((LayoutDirection?)PropertyCascade.GetEffectiveValue(parent, Bp, "Direction") ?? LayoutDirection.Row) == LayoutDirection.Row;
    }
  }

  private Bag<string>? _axis;
  private Bag<string>? _help;

  /// <summary>Direction-aware name or icon for an axis value ("Cross:Start", "MainIcon:End" ...).</summary>
  public Bag<string> Axis => _axis ??= new Bag<string>(k =>
  {
    // Keys are "Kind:Value"; a key without exactly one colon comes back unchanged.
    var p = k.Split(':');
    if (p.Length != 2) return k;
    // Self names and icons use the parent's direction, while the other kinds use the selected
    // container's own direction.
    return p[0] switch
    {
      "Cross" => CrossName(IsRow, p[1]),
      "Main" => MainName(IsRow, p[1]),
      "Self" => CrossName(ParentIsRow, p[1]),
      "CrossIcon" => CrossIcon(IsRow, p[1]),
      "MainIcon" => MainIcon(IsRow, p[1]),
      "SelfIcon" => p[1] == "Auto" ? "Icon.Align" : CrossIcon(ParentIsRow, p[1]),
      _ => k,
    };
  });

  public string GrowHeader
  {
    get
    {
      if (IsMixed("Grow")) return "Grow: Mixed";
      double g = GetNum("Grow");
      // For example, 0 reads Off and 1.5 reads 1.5x.
      return g == 0 ? "Grow: Off" : "Grow: " + g.ToString("0.##", CultureInfo.CurrentCulture) + "x";
    }
  }

  private string AlignSelfValue => EnumValue("AlignSelf", "Auto");

  public string AlignSelfHeader => "Align: " + (IsMixed("AlignSelf") ? "Mixed" : CrossName(ParentIsRow, AlignSelfValue));

  public string AlignSelfIcon => AlignSelfValue switch
  {
    "Start" => "Icon.AlignSelfStart",
    "Center" => "Icon.AlignSelfCenter",
    "End" => "Icon.AlignSelfEnd",
    "Stretch" => "Icon.AlignSelfStretch",
    _ => "Icon.AlignSelected",
  };

  public string PriorityHeader
  {
    get
    {
      if (IsMixed("Priority")) return "Small screens: Mixed";
      double p = GetNum("Priority");
      // A value of 0 or below means always shown; 3 reads "Optional 3".
      return p <= 0 ? "Small screens: Always" : $"Small screens: Optional {p:0}";
    }
  }

  /// <summary>
  /// Uses the first object's Priority, even when the selection is mixed.
  /// </summary>
  public string PriorityIcon => GetNum("Priority") <= 0 ? "Icon.Eye" : "Icon.EyeOff";

  /// <summary>Short help for the layout controls, by property.</summary>
  private static readonly Dictionary<string, string> s_help = new()
  {
    ["WidthMode"] = "Width: Fill stretches to the container, Hug fits the content, Fixed uses pixels, % a share of the container.",
    ["HeightMode"] = "Height: Hug fits the content, Fill stretches to the container, Fixed uses pixels, % a share of the container.",
    ["Margin"] = "Margin: space outside the object. Pick a size, or Edit sides for different sides.",
    ["Padding"] = "Padding: space inside the container around its children. Pick a size, or Edit sides for different sides.",
    ["Gap"] = "Gap: space between the children.",
    ["Mode"] = "Flow: children line up Across (a row) or Down (a column); Free keeps % positions inside the box.",
    ["WrapMode"] = "Wrap: what happens when the children do not fit on one line.",
    ["AlignItems"] = "Align: where the children sit across the flow (all children; one child can override it).",
    ["Justify"] = "Justify: how the children share the free space along the flow.",
    ["Grow"] = "Grow: take a share of the free space in the container (Off keeps its own size).",
    ["AlignSelf"] = "Align: this object's own alignment across the flow (Auto follows the container).",
    ["Priority"] = "Small screens: optional objects are dropped first when there is no room (1 last, 5 first).",
    ["AspectRatio"] = "Ratio and limits: keep a shape (16:9, 1:1 ...) and set a minimum or maximum size.",
  };

  /// <summary>
  /// The text is the table entry or the humanized name. It is followed by either why the control is
  /// disabled or how the cascade governs the value.
  /// </summary>
  public Bag<string> Help => _help ??= new Bag<string>(k =>
  {
    string? label = s_help.TryGetValue(k, out var h) ? h : Humanize(k);
    var reason = DisabledReason(k) ?? CascadeNote(k);
    return reason is null ? label : label + Environment.NewLine + reason;
  });

  /// <summary>How the current state, or the inherited cascade value, governs this property.</summary>
  private string? CascadeNote(string prop)
  {
    // Side keys and unknown names find no property and get no note.
    var p = OverridableProperties.All.FirstOrDefault(x => x.Name == prop);
    if (p is null) return null;
    // The note describes only the first selected object the property applies to.
    var o = Objs.FirstOrDefault(p.AppliesTo);
    if (o is null) return null;
    var state = State(o);
    if (state is not null && p.GetOverride(o.FindState(state)!.Props) is not null)
      return $"Set in the {state} state.";
    if (!IsResponsive || Bp == Breakpoint.Desktop) return null;
    return PropertyCascade.IsOverridden(o, Bp, prop)
      ? $"Overridden for {Bp}."
      : $"Inherited from {PropertyCascade.GetValueSource(o, Bp, prop)}. Editing creates a {Bp} override.";
  }

  // ---- Structure & Stacking: stack modes + column ratio ----

  /// <summary>The selection's container structure at the edited slide, when there is one.</summary>
  private StructureEditing.Context StructureContext
    => Doc?.CurrentSlide is not { Mode: SlideLayoutMode.Responsive } slide || Objs.Count != 1
      ? default : StructureEditing.Find(slide, Objs[0]);

  /// <summary>
  /// The structure context is the default, and so has nothing, unless exactly one object is
  /// selected on a responsive slide.
  /// </summary>
  public bool IsStructure => StructureContext.Any;

  /// <summary>The header line: what the selection's structure is ("Column 1 of 3" / "Row (3 columns)").</summary>
  public string StructureTitle
  {
    get
    {
      var c = StructureContext;
      // A column inside a row reports its 1-based position, so the second of three reads "Column 2
      // of 3". A row alone reads "Row (3 columns)", and a grid counts its rows.
      if (c.Column is { } col && c.Row is { } row)
        return $"Column {row.Children.IndexOf(col) + 1} of {row.Children.Count}";
      if (c.Row is { } r)
        return $"Row ({r.Children.Count} column{(r.Children.Count == 1 ? "" : "s")})";
      if (c.Grid is { } g)
        return $"Grid ({g.Children.Count} row{(g.Children.Count == 1 ? "" : "s")})";
      return string.Empty;
    }
  }

  /// <summary>The rows a stacking command applies to: the container, or a grid's rows.</summary>
  private IReadOnlyList<ContainerObject> StructureRows
  {
    get
    {
      var c = StructureContext;
      // A row is its own single target; a grid contributes every row StackModes finds in it.
      return c.Row is { } r ? [r] : c.Grid is { } g ? StackModes.RowsOf(g).ToList() : [];
    }
  }

  /// <summary>The shared stack mode; null while several rows differ.</summary>
  public string? StackModeValue
  {
    get
    {
      // Null when the rows disagree, and also when there are no rows, since the distinct list is
      // then empty.
      var modes = StructureRows.Select(StackModes.Detect).Distinct().ToList();
      return modes.Count == 1 ? modes[0].ToString() : null;
    }
  }

  public bool HasStackModes => StructureRows.Count > 0;

  /// <summary>The ratio presets for the selected row's column count; empty unless a row is selected.</summary>
  public IReadOnlyList<Chip> RatioChips
  {
    get
    {
      if (StructureContext.Row is not { } row) return [];
      // ColumnRatios supplies the preset ids for this column count. Each chip carries its id as
      // the value and the spelled-out split as the tooltip.
      return ColumnRatios.ForCount(row.Children.Count)
        .Select(id => new Chip { Label = ColumnRatios.Label(id), Value = id,
          ToolTip = RatioTip(id, row.Children.Count) })
        .ToList();
    }
  }

  /// <summary>The preset currently applied, "custom" for other ratios; null without a row.</summary>
  public string? RatioValue
  {
    get
    {
      if (StructureContext.Row is not { } row) return null;
      // Weights are read at the scoped breakpoint, so a ratio overridden for Mobile shows there.
      var weights = StructureQueries.Weights(row, Bp);
      // A zero or negative weight cannot match a preset, so it reads custom.
      return weights.Any(v => v <= 0) ? "custom" : ColumnRatios.Detect(weights);
    }
  }

  /// <summary>
  /// Needs at least two columns. A missing row or child list gives null, which compares as false.
  /// </summary>
  public bool HasRatio => StructureContext.Row?.Children?.Count >= 2;

  /// <summary>The column percentages spelled out ("50% / 50%").</summary>
  public string RatioText
  {
    get
    {
      if (StructureContext.Row is not { } row) return string.Empty;
      var weights = StructureQueries.Weights(row, Bp);
      return weights is null || weights.Length == 0 || weights.Any(v => v <= 0)
        ? string.Empty : StructureMath.Describe(weights);
    }
  }

  private static string RatioTip(string id, int columns)
  {
    // The preset's integer weights become doubles for Describe; an id with no weights shows the id
    // itself.
    var weights = ColumnRatios.Weights(id, columns);
    return weights is null ? id : StructureMath.Describe(weights.Select(v => (double)v).ToList());
  }

  /// <summary>
  /// Delegates to the main view model without a Refresh, unlike StackOn and ColumnRatio.
  /// </summary>
  [RelayCommand] private void StructureGesture(string? name)
    => _main.RunStructureActionCommand.Execute(name);

  [RelayCommand] private void StackOn(string? mode)
  {
    _main.SetStackModeCommand.Execute(mode);
    Refresh();
  }

  [RelayCommand] private void ColumnRatio(string? id)
  {
    _main.SetColumnRatioCommand.Execute(id);
    Refresh();
  }

  // ---- Per-view settings ----

  /// <summary>Per-view rows show for answer choices and paragraph content.</summary>
  public bool ShowPerView => Objs.Count > 0 && (IsEnabled("AnswerColumns") || IsEnabled("ParagraphAlign"));

  public bool ShowAnswerColumns => Objs.Count > 0 && IsEnabled("AnswerColumns");

  public bool ShowViewAlign => Objs.Count > 0 && IsEnabled("ParagraphAlign");

  public string AnswerColumnsHeader => "Columns: " + LabelFor("AnswerColumns");

  public string ViewAlignHeader => "Align: " + LabelFor("ParagraphAlign");

  /// <summary>"Fit: " plus the effective choice.</summary>
  public string FitHeader => "Fit: " + LabelFor("Fit");

  // ---- Device tooltips: which device each switch hides ----

  public string ShowOnDesktopTip => "Show on Desktop (wide screens). " + ShowOnText;

  public string ShowOnTabletTip => "Show on Tablet. " + ShowOnText;

  public string ShowOnMobileTip => "Show on Mobile (phones). Untick to hide on phones. " + ShowOnText;

  /// <summary>The effective value at this breakpoint as text for the tooltip.</summary>
  private string InheritedText(SlideObject o, string key)
  {
    // Side keys show one side of the box as a number.
    if (Split(key).side is not null)
      return Read(o, key).ToString("0.##", CultureInfo.CurrentCulture);
    // Enums other than ParagraphAlign show their names, bools show Yes or No, and everything else
    // shows the numeric read, so 12.5 shows as "12.5".
    return Effective(o, key) switch
    {
      ParagraphAlign a => ViewText.Describe(a),
      Enum e => e.ToString(),
      bool b => b ? "Yes" : "No",
      _ => Read(o, key).ToString("0.##", CultureInfo.CurrentCulture),
    };
  }

  /// <summary>Spells out why a per-view choice is inert on the selection, or null when it applies.</summary>
  private string? PerViewReason(string prop) => prop switch
  {
    "AnswerColumns"
      when !All(o => o is QuizQuestionObject q && ViewText.UsesAnswerColumns(q))
      => "Answer columns apply to multiple choice, multiple response, true / false and survey questions.",
    "ParagraphAlign"
      when !All(o => ViewText.CanAlignText(o) && o.Text is not null)
      => "Alignment in view applies to objects with text.",
    _ => null,
  };

  /// <summary>Drops the scoped override; at Desktop the base value returns to its default.</summary>
  [RelayCommand] private void ResetHere(string? prop)
  {
    // The property must be known to OverridableProperties; otherwise TryGet gives null and nothing
    // happens.
    if (Doc is null || prop is null || OverridableProperties.TryGet(prop) is not { } proto) return;
    var commands = new List<IModelCommand>();
    foreach (var o in Applicable(prop))
    {
      // Below Desktop the override goes; at Desktop the base value is reset to its default.
      if (Bp != Breakpoint.Desktop)
      {
        // Only objects that override the property here are reset; the rest already inherit.
        if (PropertyCascade.IsOverridden(o, Bp, prop)) commands.Add(CascadeCommands.ResetToInherited(o, Bp, prop));
      }
      else
      {
        // At Desktop the default is 1 for AnswerColumns and ParagraphAlign.AsTyped for any other
        // property. It is written to the base with no state.
        object baseValue = prop == "AnswerColumns" ? (object)1 : ParagraphAlign.AsTyped;
        // Objects already at that default are skipped, so resetting twice adds no undo step.
        if (!Equals(proto.GetBase(o), baseValue))
          commands.Add(new PropertyBatchCommand($"Reset {Humanize(prop)}",
            [EditorCommands.Write(o, prop, baseValue, Bp, null)]));
      }
    }
    if (commands.Count > 0)
    {
      // The per-object commands are wrapped in one composite, making one undo step for the whole
      // selection.
      Doc.Execute(new CompositeCommand(EditorCommands.DescribeChange($"Reset {Humanize(prop)}", Bp, null), commands));
      Seal();
    }
    // Runs even when nothing changed, so the inspector re-reads its values.
    Refresh();
  }
}
