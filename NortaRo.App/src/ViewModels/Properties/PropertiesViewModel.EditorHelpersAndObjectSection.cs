/*
 * Builds the Properties panel's editors for one or more selected slide objects. Small factory
 * helpers create number, choice, bool, color and insets editors that read each object's effective
 * value and write through WriteOverridable, and each is wired to Probe and Resetter for override
 * display and reset. BuildObjects adds sidebar sections in call order, chooses geometry editors
 * from the selection's Placement (computed by PlacementOf at the current breakpoint Bp), then
 * hands off to the other Build methods. State shared by these members: Bp, Slide, Project,
 * Sections and the document's undo stack.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Properties;
/// <summary>
/// The Properties panel's content: <see cref="Sections"/> built for the current
/// selection, each editor reading and writing live model values. With several
/// objects selected, an edit writes to all of them.
/// </summary>
public sealed partial class PropertiesViewModel : ObservableObject
{
    /// <summary>Whether a property is overridden somewhere in the selection (a state's own
    /// value, a breakpoint override or a local change to a styled value), with the text
    /// that explains it.</summary>
    private System.Func<(bool, string)> Probe(IReadOnlyList<SlideObject> objs, string prop) => () =>
    {
        // The returned closure runs each time the editor asks, so it always reports the model as
        // it is at that moment.
        var property = OverridableProperties.Get(prop);
        // Objects are checked in selection order and the first override found wins. For each
        // object the order is state value, then breakpoint override, then local style change, so
        // the message describes only the first overridden object.
        foreach (var o in objs)
        {
            var state = StateFor(o);
            if (state != null && property.GetOverride(o.FindState(state).Props) != null)
                return (true, "Set in the " + state + " state. Reset to use the normal value.");
            // Desktop is the base breakpoint and is never reported here. At Mobile the text names
            // the value source that GetValueSource gives for Tablet; at Tablet it names Desktop.
            if (Bp != Breakpoint.Desktop && property.AppliesTo(o) && PropertyCascade.IsOverridden(o, Bp, prop))
                return (true, $"Overridden for {Bp}. Reset to inherit from {(Bp == Breakpoint.Mobile ? PropertyCascade.GetValueSource(o, Breakpoint.Tablet, prop) : Breakpoint.Desktop)}.");
            // A non-null PlaceholderIdx means the object follows a layout placeholder, so the text
            // says "slide" and "layout" rather than "object" and "shape style".
            if (IsLocalOverride(o, prop))
                return (true, $"Set on this {(o.PlaceholderIdx == null ? "object" : "slide")} instead of following the {(o.PlaceholderIdx == null ? "shape style" : "layout")}. Reset to follow it again.");
        }
        return (false, null);
    };

    /// <summary>Clears whichever override <see cref="Probe"/> reports, for every object
    /// in the selection, as one undo step.</summary>
    private System.Action Resetter(IReadOnlyList<SlideObject> objs, string prop) => () =>
    {
        // Each object adds at most one command because of the else-if chain. It checks in the same
        // order as Probe, so for each object it clears the override Probe would report first.
        var commands = new List<IModelCommand>();
        var property = OverridableProperties.Get(prop);
        foreach (var o in objs)
        {
            var state = StateFor(o);
            // A state override is cleared by writing null into that state through
            // EditorCommands.Write.
            if (state != null && property.GetOverride(o.FindState(state).Props) != null)
                commands.Add(new PropertyBatchCommand("Reset " + prop, new[] { EditorCommands.Write(o, prop, null, Bp, state) }));
            else if (Bp != Breakpoint.Desktop && property.AppliesTo(o) && PropertyCascade.IsOverridden(o, Bp, prop))
                commands.Add(CascadeCommands.ResetToInherited(o, Bp, prop));
            else if (IsLocalOverride(o, prop) && Slide is { } slide)
                commands.Add(ThemeCommands.ResetProperty(Project, slide, o, prop));
        }
        // Nothing is pushed when there is nothing to reset. Otherwise every object's reset runs as
        // a single CompositeCommand, which is one undo step.
        if (commands.Count > 0) Run(new CompositeCommand("Reset " + prop, commands));
    };

    /// <summary>
    /// The getter multiplies the effective value by scale and the setter divides by it. With scale
    /// 100, a stored 0.35 shows as 35, and typing 35 writes 0.35. A null effective value reads as
    /// 0.
    /// </summary>
    private NumberEditor Num(IReadOnlyList<SlideObject> objs, string label, string prop, string unit = "px", double step = 1,
        double min = double.NaN, double max = double.NaN, int decimals = 2, double scale = 1, bool slider = false, string hint = null)
        => new NumberEditor(label,
            () => objs.Select(o => System.Convert.ToDouble(Effective(o, prop) ?? 0d) * scale).ToList(),
            v => WriteOverridable(objs, prop, v / scale, label))
        {
            // Only number editors get EndGesture here; ending a gesture calls SealMerge on the
            // document's undo stack. An explicit hint replaces the state hint.
            Unit = unit,
            Step = step,
            Minimum = min,
            Maximum = max,
            Decimals = decimals,
            Slider = slider,
            EndGesture = _doc.Undo.SealMerge,
            OverrideProbe = Probe(objs, prop),
            ResetAction = Resetter(objs, prop),
            InheritedProbe = InheritedHere,
            Hint = hint ?? StateHint(objs, prop),
        };

    /// <summary>
    /// Values are passed to the editor as raw effective values with no cast. The icon overload of
    /// EnumOptions is used only when icons are given.
    /// </summary>
    private ChoiceEditor EnumChoice<TEnum>(IReadOnlyList<SlideObject> objs, string label, string prop,
        System.Func<TEnum, string> names = null, System.Func<TEnum, string> icons = null, bool segmented = false, string hint = null)
        where TEnum : struct, System.Enum
        => new ChoiceEditor(label,
            icons == null ? ChoiceEditor.EnumOptions<TEnum>(names) : ChoiceEditor.EnumOptions<TEnum>(names, icons),
            () => objs.Select(o => Effective(o, prop)).ToList(),
            v => WriteOverridable(objs, prop, v, label))
        {
            // Supplying icons forces the segmented look even when segmented is false.
            Segmented = segmented || icons != null,
            OverrideProbe = Probe(objs, prop),
            ResetAction = Resetter(objs, prop),
            InheritedProbe = InheritedHere,
            Hint = hint ?? StateHint(objs, prop),
        };

    /// <summary>
    /// A null effective value reads as false, and the check-box text falls back to the label. There
    /// is no hint parameter, so the hint is always StateHint.
    /// </summary>
    private BoolEditor BoolProp(IReadOnlyList<SlideObject> objs, string label, string prop, string text = null)
        => new BoolEditor(label,
            () => objs.Select(o => (bool)(Effective(o, prop) ?? false)).ToList(),
            v => WriteOverridable(objs, prop, v, label))
        {
            Text = text ?? label,
            OverrideProbe = Probe(objs, prop),
            ResetAction = Resetter(objs, prop),
            InheritedProbe = InheritedHere,
            Hint = StateHint(objs, prop),
        };

    /// <summary>
    /// The project theme is passed so the editor can work with theme colors; values are read as
    /// strings.
    /// </summary>
    private ColorEditor ColorProp(IReadOnlyList<SlideObject> objs, string label, string prop)
        => new ColorEditor(label, Project.Theme,
            () => objs.Select(o => (string)Effective(o, prop)).ToList(),
            v => WriteOverridable(objs, prop, v, label))
        {
            OverrideProbe = Probe(objs, prop),
            ResetAction = Resetter(objs, prop),
            InheritedProbe = InheritedHere,
            Hint = StateHint(objs, prop),
        };

    /// <summary>
    /// A null effective value reads as Insets.Zero.
    /// </summary>
    private InsetsEditor InsetsProp(IReadOnlyList<SlideObject> objs, string label, string prop)
        => new InsetsEditor(label,
            () => objs.Select(o => (Insets)(Effective(o, prop) ?? Insets.Zero)).ToList(),
            v => WriteOverridable(objs, prop, v, label))
        {
            OverrideProbe = Probe(objs, prop),
            ResetAction = Resetter(objs, prop),
            InheritedProbe = InheritedHere,
            Hint = StateHint(objs, prop),
        };

    /// <summary>For a single object being edited in a state: whether this property is the
    /// state's own or shared by all states. Null otherwise.</summary>
    private string StateHint(IReadOnlyList<SlideObject> objs, string prop)
    {
        // Only a single object being edited in a state gets a hint; multi-selections get null. For
        // a per-state property in state "Hover" the text is "Hover state's own value".
        if (objs.Count != 1 || StateFor(objs[0]) is not { } state) return null;
        return StateLook.IsPerState(prop) ? state + " state's own value" : "Shared by all states";
    }

    private PropertySection Section(string header, string key)
    {
        // The section is appended to Sections right away, so sidebar order equals call order. A
        // section that ends up empty has to be removed by the caller.
        var section = new PropertySection(header, key);
        Sections.Add(section);
        return section;
    }

    /// <summary>
    /// Where the object sits: top-level objects are Absolute, or the layout root on a
    /// layout slide; children of a Static container are Static, children of any other
    /// container are flowed by it.
    /// </summary>
    private Placement PlacementOf(Slide slide, SlideObject o)
    {
        // An object that cannot be located on the slide counts as Mixed. A top-level object is
        // Root only when the slide is Responsive.
        var location = ObjectLocation.Find(slide, o);
        if (location == null) return Placement.Mixed;
        if (location.Parent == null)
            return slide.Mode != SlideLayoutMode.Responsive ? Placement.Absolute : Placement.Root;
        // The parent's Mode is read at the current breakpoint, so a container that is Static only
        // at Mobile makes its children Static only while Bp is Mobile.
        var mode = (ContainerMode)(PropertyCascade.GetEffectiveValue(location.Parent, Bp, "Mode") ?? default(ContainerMode));
        return mode != ContainerMode.Static ? Placement.Flow : Placement.Static;
    }

    // Each Section(...) call is one sidebar section.

    private void BuildObjects(Slide slide, IReadOnlyList<SlideObject> objs)
    {
        // If the selection spans more than one placement, for example an Absolute top-level object
        // plus a flowed child, the whole selection is treated as Mixed.
        var placement = objs.Select(o => PlacementOf(slide, o)).Distinct().ToList();
        var whole = placement.Count == 1 ? placement[0] : Placement.Mixed;
        // single is null for a multi-selection, so the Name editor is left out.
        var single = objs.Count == 1 ? objs[0] : null;

        var general = Section("General", "general");
        if (single != null)
        {
            // The new name is trimmed before the rename runs; a blank name is rejected by
            // Validate.
            var name = new TextEditor("Name", () => new[] { single.Name }, v =>
                Run(FreeformParts.Rename(Project, Slide, single, v.Trim())))
            {
                Hint = "Shown in the Layers panel, the timeline and trigger pickers",
                // Renaming to blank is treated as a typo: the previous name is kept.
                Validate = v => string.IsNullOrWhiteSpace(v) ? "A name is required. The previous name was kept." : null,
            };
            general.Add(name);
        }
        // "Normal" and "Hidden" are always offered; any other custom states follow.
        var states = new[] { "Normal", "Hidden" }.Concat(objs.SelectMany(o => o.States.Select(s => s.Name)))
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .Select(n => new ChoiceOption(n == "Hidden" ? "Hidden (initially invisible)" : n, n)).ToList();
        // These general settings use SetPlain on the object itself and get no override probe,
        // reset or state hint.
        general.Add(new ChoiceEditor("Initial state", states,
            () => objs.Select(o => (object)o.InitialState).ToList(),
            v => SetPlain(objs, o => o, nameof(SlideObject.InitialState), (string)v, "Change Initial State")));
        general.Add(new BoolEditor("Lock ratio",
            () => objs.Select(o => o.LockAspectRatio).ToList(),
            v => SetPlain(objs, o => o, nameof(SlideObject.LockAspectRatio), v, "Lock Aspect Ratio"))
        { Text = "Keep proportions" });
        general.Add(new BoolEditor("Lock",
            () => objs.Select(o => o.Locked).ToList(),
            v => SetPlain(objs, o => o, nameof(SlideObject.Locked), v, v ? "Lock" : "Unlock"))
        { Text = "Locked on canvas" });

        // "Position" is dropped from the header only when every object is flowed, because flowed
        // children get no position editor.
        var geometry = Section(placement.Count == 1 && placement[0] == Placement.Flow ? "Size & layout" : "Position, size & layout", "geometry");
        // Absolute objects get pixel position and size with a minimum size of 1. Static children
        // get percent X/Y in 0.5 steps, and their size comes from BuildLayout.
        if (whole == Placement.Absolute)
        {
            geometry.Add(new PairEditor("Position", "X", Num(objs, "X", nameof(SlideObject.X), decimals: 1),
                                                    "Y", Num(objs, "Y", nameof(SlideObject.Y), decimals: 1)));
            geometry.Add(new PairEditor("Size", "W", Num(objs, "Width", nameof(SlideObject.Width), min: 1, decimals: 1),
                                                "H", Num(objs, "Height", nameof(SlideObject.Height), min: 1, decimals: 1)));
        }
        else if (whole == Placement.Static)
        {
            geometry.Add(new PairEditor("Position", "X", Num(objs, "X", nameof(SlideObject.X), "%", step: 0.5, decimals: 2),
                                                    "Y", Num(objs, "Y", nameof(SlideObject.Y), "%", step: 0.5, decimals: 2)));
        }
        // Rotation is offered for Absolute, Root and Mixed selections.
        if (whole is Placement.Absolute or Placement.Root or Placement.Mixed)
            geometry.Add(Num(objs, "Rotation", nameof(SlideObject.Rotation), "°", step: 5, decimals: 1));
        // Flow, Static and Root always get layout editors; Absolute and Mixed get them only on a
        // responsive slide.
        if (whole is Placement.Flow or Placement.Static or Placement.Root)
            BuildLayout(geometry, objs, whole);
        else if (IsResponsive)
            BuildLayout(geometry, objs, whole);
        // Section has already appended geometry, so it is removed again when no editor was added.
        if (geometry.Editors.Count == 0) Sections.Remove(geometry);

        // A single image or audio object in the selection hides this section for the whole
        // selection.
        if (objs.All(o => o is not AudioObject and not ImageObject))
        {
            // Images and audio get no fill or outline.
            var fill = Section("Fill & outline", "fill").Add(ColorProp(objs, "Fill", nameof(SlideObject.Fill)))
                .Add(ColorProp(objs, "Outline", nameof(SlideObject.Stroke)))
                .Add(Num(objs, "Outline width", nameof(SlideObject.StrokeWidth), "px", step: 1, min: 0, decimals: 1));
            // Corner radius is hidden if any selected shape is an ellipse, triangle or line; its
            // presets come from the course theme's radius tokens.
            if (objs.All(o => o is not ShapeObject { Shape: ShapeKind.Ellipse or ShapeKind.Triangle or ShapeKind.Line }))
                fill.Add(WithPresets(Num(objs, "Corner radius", nameof(SlideObject.CornerRadius), "px", step: 1, min: 0, decimals: 1), TokenChips.Radius(CurrentCourseTheme)));
        }
        // Positional arguments: unit %, step 5, range 0 to 100, 0 decimals, scale 100. A stored
        // opacity of 0.35 therefore shows as 35%.
        Section("Effects", "effects").Add(WithPresets(Num(objs, "Opacity", nameof(SlideObject.Opacity), "%", 5, 0, 100, 0, 100, slider: true), PresetSets.Opacity));

        BuildStyle(slide, objs);
        // Text, container and kind-specific sections appear only when every object qualifies. For
        // the kind-specific section the runtime types must match exactly, so a subclass counts as
        // a different kind.
        if (objs.All(o => o.SupportsText)) BuildText(objs);
        if (objs.All(o => o is ContainerObject))
        {
            BuildContainer(objs);
            BuildScrollPanel(objs);
        }
        if (objs.Select(o => o.GetType()).Distinct().Count() == 1) BuildKindSpecific(objs);

        BuildAccessibility(objs);
        BuildTooltip(objs);
        BuildButtonSet(slide, objs);

        // This section appears only at a non-Desktop breakpoint on a responsive slide.
        if (IsResponsive && Bp != Breakpoint.Desktop)
        {
            var overrides = Section($"{Bp} overrides", "overrides");
            overrides.Add(new ActionEditor("Overrides")
            {
                ReadInfo = () => $"{objs.Sum(o => OverridableProperties.All.Count(p => p.AppliesTo(o)
                    && PropertyCascade.IsOverridden(o, Bp, p.Name)))} property override(s) at {Bp}",
                Buttons = new[]
                {
                    new ActionButton($"Reset all {Bp} overrides", new RelayCommand(() => Run(new CompositeCommand(
                        $"Reset {Bp} overrides", objs.Select(o => CascadeCommands.ResetAll(o, Bp)).ToList())))),
                },
            });
        }
    }

    private void BuildLayout(PropertySection s, IReadOnlyList<SlideObject> objs, Placement placement)
    {
        // Any value other than Fill, Hug or Percent is shown as "Fixed".
        static string SizeModeName(SizeMode m) => m switch
        {
            SizeMode.Fill => "Fill",
            SizeMode.Hug => "Hug",
            SizeMode.Percent => "Percent",
            _ => "Fixed",
        };

        s.Add(EnumChoice<SizeMode>(objs, "Width mode", nameof(SlideObject.WidthMode), names: SizeModeName, segmented: true));
        // The unit is chosen once, when the editor is built: "%" only when every object's
        // effective WidthMode is Percent, otherwise "px".
        s.Add(Num(objs, "Width", nameof(SlideObject.Width), objs.All(o => (SizeMode)Effective(o, nameof(SlideObject.WidthMode)) == SizeMode.Percent) ? "%" : "px", step: 1, min: 0, decimals: 1));
        s.Add(EnumChoice<SizeMode>(objs, "Height mode", nameof(SlideObject.HeightMode), names: SizeModeName, segmented: true));
        s.Add(Num(objs, "Height", nameof(SlideObject.Height), objs.All(o => (SizeMode)Effective(o, nameof(SlideObject.HeightMode)) == SizeMode.Percent) ? "%" : "px", step: 1, min: 0, decimals: 1));
        // Min and max sizes are whole pixels, and 0 means no limit.
        s.Add(new PairEditor("Min size", "W", Num(objs, "Min width", nameof(SlideObject.MinWidth), "px", step: 1, min: 0, decimals: 0),
                                         "H", Num(objs, "Min height", nameof(SlideObject.MinHeight), "px", step: 1, min: 0, decimals: 0)) { Hint = "0 = no limit" });
        s.Add(new PairEditor("Max size", "W", Num(objs, "Max width", nameof(SlideObject.MaxWidth), "px", step: 1, min: 0, decimals: 0),
                                         "H", Num(objs, "Max height", nameof(SlideObject.MaxHeight), "px", step: 1, min: 0, decimals: 0)) { Hint = "0 = no limit" });
        // These editors apply only to children flowed by a container. A null unit shows no unit.
        if (placement == Placement.Flow)
        {
            s.Add(Num(objs, "Grow", nameof(SlideObject.Grow), null, step: 1, min: 0, decimals: 2));
            s.Add(EnumChoice<AlignSelf>(objs, "Align self", "AlignSelf", segmented: true));
            s.Add(Num(objs, "Order", nameof(SlideObject.Order), null, step: 1, decimals: 0));
            // The "Optional" label edits Priority; 0 means always shown.
            s.Add(Num(objs, "Optional", nameof(SlideObject.Priority), null, step: 1, min: 0, decimals: 0));
            s.Add(new ActionEditor("Reading order")
            {
                ReadInfo = () => objs.Count == 1 && ParentOf(objs[0]) is { } parent
                    ? string.Join(" > ", ReadingOrder.Sorted(parent, Bp).Select(c => c.Name))
                    : null,
                Buttons = new[]
                {
                    new ActionButton("Earlier", new RelayCommand(() => MoveInOrder(objs, -1))),
                    new ActionButton("Later", new RelayCommand(() => MoveInOrder(objs, 1))),
                },
                Hint = "Order at this breakpoint (lower first). Screen readers follow the Mobile order. Optional: 0 = always shown; 1, 2... are dropped on overflow, highest first.",
            });
        }

        // The ratio is width over height, so 16:9 is entered as about 1.778.
        s.Add(Num(objs, "Aspect ratio", nameof(SlideObject.AspectRatio), "w/h", step: 0.1, min: 0, decimals: 3));
        s.Add(InsetsProp(objs, "Margin", nameof(SlideObject.Margin)));
        if (IsResponsive)
        {
            // The check-box text depends on the breakpoint: at Desktop it says the value applies
            // to all breakpoints unless overridden.
            s.Add(BoolProp(objs, "Visibility", nameof(SlideObject.Hidden),
                Bp == Breakpoint.Desktop ? "Hidden (all breakpoints unless overridden)" : $"Hidden on {Bp}"));
        }
    }

    /// <summary>
    /// The search covers every object on the current slide. It returns null for top-level objects
    /// or when no slide is set.
    /// </summary>
    private ContainerObject ParentOf(SlideObject o)
        => Slide?.AllObjects().OfType<ContainerObject>().FirstOrDefault(c => c.Children.Contains(o));
}
