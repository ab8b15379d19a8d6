/*
 * Builds the Properties panel's editors for the selected objects: state mouse pointers, panorama
 * hotspots, dials, tooltips, timers, per-state image values and progress meters. Each editor pairs
 * a getter, which yields a current value (or one value per selected object), with a setter that
 * turns the edited value into SetPropertyCommand instances. Those commands are executed through
 * Run, RunAll or SetPlain rather than by assigning properties directly. Tooltip edits go through
 * EditTooltips, which can drop a tooltip entirely. Image values on an object with an active state
 * are routed through StateLook instead of the object's own property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// Adapter between the canvas selection and the Properties panel.
/// </summary>
public sealed partial class PropertiesViewModel : ObservableObject
{
    // ---- State switching -----------------------------------------

    private ObjectState? StateTarget(SlideObject o) =>
        StateFor(o) is { } s ? o.FindState(s) : null;

    /// <summary>The selected state's mouse-pointer override.</summary>
    private IEditor StateCursorEditor(ObjectState state) => new EnumEditor(
        "Mouse Pointer", () => [state.Cursor?.ToString() ?? AutoCursor],
        v => Run(SetPropertyCommand.Create(state, "Cursor", ParseCursor(v), "State Mouse Pointer")),
        choices: StateCursorChoices);

    /// <summary>
    /// Multi-object overload: unlike the state overload above it reads and writes each object's own
    /// Cursor, with null shown as AutoCursor. RunAll receives one command per object along with a
    /// single description.
    /// </summary>
    private IEditor StateCursorEditor(IReadOnlyList<SlideObject> objs) => new EnumEditor(
        "Mouse Pointer", () => objs.Select(o => (object)(o.Cursor?.ToString() ?? AutoCursor)).ToList(),
        v => RunAll(objs.Select(o => SetPropertyCommand.Create(o, "Cursor", ParseCursor(v), "Mouse Pointer")), "Mouse Pointer"),
        choices: StateCursorChoices);

    // ---- Panorama hotspots ---------------------------------------

    private IEditor HotspotOpenOnEditor(PanoramaHotspot h) => new EnumEditor(
        "Open On", () => [h.OpenOn],
        v => Run(SetPropertyCommand.Create(h, "OpenOn", (MarkerOpenOn)v, "Hotspot Open")));

    /// <summary>
    /// Yaw is shown as "Direction" and written unchanged as a raw number; no range is applied here.
    /// </summary>
    private IEditor HotspotYawEditor(PanoramaHotspot h) => new NumberEditor(
        "Direction", () => [h.Yaw],
        v => Run(SetPropertyCommand.Create(h, "Yaw", v, "Hotspot Direction")));

    /// <summary>
    /// Pitch is shown as "Elevation" and, like yaw, is passed straight into the command.
    /// </summary>
    private IEditor HotspotPitchEditor(PanoramaHotspot h) => new NumberEditor(
        "Elevation", () => [h.Pitch],
        v => Run(SetPropertyCommand.Create(h, "Pitch", v, "Hotspot Elevation")));

    /// <summary>
    /// The picked value, null included, is stored as IconColor as is; unlike the dial and meter
    /// colors, null is not replaced with a fallback.
    /// </summary>
    private IEditor HotspotColorEditor(PanoramaHotspot h) => new ColorEditor(
        "Color", () => [h.IconColor],
        v => Run(SetPropertyCommand.Create(h, "IconColor", v, "Hotspot Color")));

    /// <summary>
    /// A button rather than a value editor: its caption is the display name of the current icon
    /// key, and clicking it opens a picker.
    /// </summary>
    private IEditor HotspotIconEditor(PanoramaHotspot h) => new ButtonEditor(
        "Icon", () => MarkerIcons.Name(((IMarkerContent)h).IconKey),
        () =>
        {
            // The picker receives the current key and the hotspot color, or "#2B7DE9" when no
            // color is set. PickMarkerIcon may be unset, in which case the null-conditional yields
            // null.
            var glyph = PickMarkerIcon?.Invoke(((IMarkerContent)h).IconKey, h.IconColor ?? "#2B7DE9");
            // A null glyph (no picker, or nothing chosen) leaves the hotspot untouched and records
            // no command.
            if (glyph is not null)
                Run(SetPropertyCommand.Create(h, "Glyph", glyph, "Hotspot Icon"));
        });

    /// <summary>An optional hotspot number; zero or less clears it.</summary>
    private IEditor HotspotNumberEditor(PanoramaHotspot h, string label, string prop, Func<double?> get) => new NumberEditor(
        label, () => [get().GetValueOrDefault()],
        v => Run(SetPropertyCommand.Create(h, prop, v <= 0 ? null : (double?)v, "Hotspot " + label)));

    // ---- Dials ---------------------------------------------------

    private NumberEditor DialNumberEditor(IReadOnlyList<SlideObject> objs, string label, string prop,
        double min = double.NaN, double max = double.NaN, string? unit = null, int decimals = 2) =>
        new NumberEditor(label, () => objs.Select(o => (double)typeof(DialObject).GetProperty(prop)!.GetValue(o)!).ToList(),
            v => SetPlain(objs, o => o, prop, v, "Change " + label))
        { Unit = unit, Minimum = min, Maximum = max, Decimals = decimals, EndGesture = _doc.Undo.SealMerge };

    /// <summary>
    /// A cleared color (null) is written as "#D0D5DD" rather than null; timers share this fallback,
    /// while meters use "#E4E7EC".
    /// </summary>
    private IEditor DialTrackColorEditor(IReadOnlyList<SlideObject> objs) => new ColorEditor(
        "Track", () => objs.Select(o => ((DialObject)o).TrackColor).ToList(),
        v => SetPlain(objs, o => o, "TrackColor", v ?? "#D0D5DD", "Change Track Color"));

    private IEditor DialValueColorEditor(IReadOnlyList<SlideObject> objs) => new ColorEditor(
        "Value", () => objs.Select(o => ((DialObject)o).ValueColor).ToList(),
        v => SetPlain(objs, o => o, "ValueColor", v ?? "@accent1", "Change Value Color"));

    /// <summary>
    /// The per-object bools are returned as a list so a mixed selection can be shown as mixed.
    /// </summary>
    private IEditor DialShowValueEditor(IReadOnlyList<SlideObject> objs) => new BoolEditor(
        "Show Value", () => objs.Select(o => ((DialObject)o).ShowValue).ToList(),
        v => SetPlain(objs, o => o, "ShowValue", v, "Show Value"));

    // ---- Tooltips ------------------------------------------------

    /// <summary>Applies an edit to each object's tooltip; a tooltip left at
    /// its defaults is removed.</summary>
    private void EditTooltips(IReadOnlyList<SlideObject> objs, Func<TooltipSpec, TooltipSpec> edit, string description)
    {
        // Builds one command per object first, so a multi-object edit can be run as a single step.
        var commands = objs.Select(o =>
        {
            // An object without a tooltip is edited from a fresh TooltipSpec, so the `with` edits
            // in the callers always have a record to copy.
            var spec = edit(o.Tooltip ?? new TooltipSpec());
            // The tooltip is stored only if it differs from the defaults (has text, a non-default
            // placement, or a delay other than 400). Otherwise null is stored, which removes it.
            // For example, clearing the text of a tooltip with default placement and a 400 ms
            // delay deletes the tooltip.
            return SetPropertyCommand.Create(o, "Tooltip",
                spec.HasText || spec.Placement != default || spec.DelayMs != 400 ? spec : null, description);
        }).ToList();
        // A single object gets its command run directly. Several objects are wrapped in a
        // CompositeCommand sharing the description; an empty selection yields an empty composite.
        Run(commands.Count == 1 ? commands[0] : new CompositeCommand(description, commands));
    }

    /// <summary>
    /// Missing tooltips read as null text, so objects without a tooltip appear blank.
    /// </summary>
    private IEditor TooltipTextEditor(IReadOnlyList<SlideObject> objs) => new TextEditor(
        "Tooltip", () => objs.Select(o => o.Tooltip?.Text).ToList(),
        v => EditTooltips(objs, t => t with { Text = v }, "Edit Tooltip"));

    /// <summary>
    /// A missing tooltip reads as the enum default, which matches the value EditTooltips treats as
    /// default.
    /// </summary>
    private IEditor TooltipPlacementEditor(IReadOnlyList<SlideObject> objs) => new EnumEditor(
        "Placement", () => objs.Select(o => (object)(o.Tooltip?.Placement ?? default(TooltipPlacement))).ToList(),
        v => EditTooltips(objs, t => t with { Placement = (TooltipPlacement)v }, "Tooltip Placement"));

    /// <summary>
    /// A missing tooltip reads as 400, the default EditTooltips uses. Input is rounded, then
    /// clamped to 0–5000: for example, 7200.6 becomes 5000, and 399.6 becomes 400, which with no
    /// text and default placement removes the tooltip.
    /// </summary>
    private IEditor TooltipDelayEditor(IReadOnlyList<SlideObject> objs) => new NumberEditor(
        "Delay", () => objs.Select(o => (double)(o.Tooltip?.DelayMs ?? 400)).ToList(),
        v => EditTooltips(objs, t => t with { DelayMs = (int)Math.Clamp(Math.Round(v), 0d, 5000d) }, "Tooltip Delay"));

    // ---- Timer ---------------------------------------------------

    private IEditor TimerModeEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new EnumEditor(
        "Mode", () => timers.Select(t => (object)t.Mode).ToList(),
        v => SetPlain(objs, o => o, "Mode", (TimerMode)v, "Change Timer Mode"));

    /// <summary>
    /// Duration is read from the timers list but written through objs; the two lists are expected
    /// to name the same objects. No range is enforced here.
    /// </summary>
    private IEditor TimerDurationEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new NumberEditor(
        "Duration", () => timers.Select(t => t.Duration).ToList(),
        v => SetPlain(objs, o => o, "Duration", v, "Change Timer Duration"));

    /// <summary>
    /// Display is read from the typed timers and written to the untyped selection, as with the
    /// other timer editors.
    /// </summary>
    private IEditor TimerDisplayEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new EnumEditor(
        "Display", () => timers.Select(t => (object)t.Display).ToList(),
        v => SetPlain(objs, o => o, "Display", (TimerDisplay)v, "Change Timer Display"));

    /// <summary>
    /// Format follows the same read-from-timers, write-through-objs split.
    /// </summary>
    private IEditor TimerFormatEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new EnumEditor(
        "Format", () => timers.Select(t => (object)t.Format).ToList(),
        v => SetPlain(objs, o => o, "Format", (TimerFormat)v, "Change Timer Format"));

    /// <summary>
    /// Each timer's flag is listed separately so a mixed selection can show as mixed.
    /// </summary>
    private IEditor TimerAutoStartEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new BoolEditor(
        "Auto Start", () => timers.Select(t => t.AutoStart).ToList(),
        v => SetPlain(objs, o => o, "AutoStart", v, "Timer Auto Start"));

    /// <summary>
    /// Null variable names pass through as null and are written back as a string? cast, so clearing
    /// the field stores null.
    /// </summary>
    private IEditor TimerVariableEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new TextEditor(
        "Variable", () => timers.Select(t => (object?)t.VariableName).ToList(),
        v => SetPlain(objs, o => o, "VariableName", (string?)v, "Bind Timer Variable"));

    /// <summary>
    /// Same binding pattern as the timer variable above, for the is-running variable.
    /// </summary>
    private IEditor TimerRunVariableEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new TextEditor(
        "Is-running Variable", () => timers.Select(t => (object?)t.RunVariableName).ToList(),
        v => SetPlain(objs, o => o, "RunVariableName", (string?)v, "Timer Run Variable"));

    /// <summary>
    /// A cleared track color falls back to "#D0D5DD", matching the dial track default.
    /// </summary>
    private IEditor TimerTrackColorEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new ColorEditor(
        "Track", () => timers.Select(t => t.TrackColor).ToList(),
        v => SetPlain(objs, o => o, "TrackColor", v ?? "#D0D5DD", "Change Track Color"));

    private IEditor TimerValueColorEditor(List<TimerObject> timers, IReadOnlyList<SlideObject> objs) => new ColorEditor(
        "Value", () => timers.Select(t => t.ValueColor).ToList(),
        v => SetPlain(objs, o => o, "ValueColor", v ?? "@accent1", "Change Value Color"));

    /// <summary>A numeric property shown multiplied by <paramref name="scale"/>.
    /// On images with an active state the value is read and written per state.</summary>
    private IEditor ImageStateLook(IReadOnlyList<SlideObject> objs, string prop, string description, double scale = 1)
    {
        // The PropertyInfo comes from the first object's runtime type and is reused for every
        // object on the plain path.
        var info = objs[0].GetType().GetProperty(prop)!;
        // The per-state path is taken only when every selected object is an image and the first
        // one has an active state.
        if (objs.All(o => o is ImageObject) && StateFor(objs[0]) is not null)
        {
            // The cast is safe because the check above confirmed that all objects are ImageObject.
            var imgs = objs.Cast<ImageObject>().ToList();
            // Each image is read with its own StateFor result and multiplied by scale, and written
            // back divided by scale. For example, with a scale of 100, a stored 0.5 shows as 50,
            // and typing 75 writes 0.75. StateLook's commands are grouped under one
            // CompositeCommand.
            return new NumberEditor(description,
                () => imgs.Select(i => Convert.ToDouble(StateLook.PictureValue(i, StateFor(i), prop)) * scale).ToList(),
                v => Run(new CompositeCommand("Change " + description,
                    StateLook.SetPicture(imgs, StateFor, prop, v / scale, "Change " + description))));
        }
        // Without an active state, the property is read by reflection on each object and written
        // back through SetPlain, applying the same scale.
        return new NumberEditor(description,
            () => objs.Select(o => Convert.ToDouble(info.GetValue(o)) * scale).ToList(),
            v => SetPlain(objs, o => o, prop, v / scale, "Change " + description));
    }

    /// <summary>A progress meter: shape, ring width, the two colors, label
    /// and live variable.</summary>
    private NumberEditor MeterNumberEditor(List<ProgressObject> meters, IReadOnlyList<SlideObject> objs, string label, Func<ProgressObject, double> @get, string prop) =>
        new NumberEditor(label, () => meters.Select(get).ToList(), v =>
            SetPlain(objs, o => o, prop, v, "Change " + label)) { Decimals = 2, EndGesture = _doc.Undo.SealMerge };

    /// <summary>
    /// The enum is boxed per meter so the editor can compare values across a mixed selection.
    /// </summary>
    private IEditor MeterShapeEditor(List<ProgressObject> meters, IReadOnlyList<SlideObject> objs) => new EnumEditor(
        "Shape", () => meters.Select(m => (object)m.Shape).ToList(),
        v => SetPlain(objs, o => o, "Shape", (ProgressShape)v, "Change Meter Shape"));

    /// <summary>
    /// Clearing the field writes null to VariableName.
    /// </summary>
    private IEditor MeterVariableEditor(List<ProgressObject> meters, IReadOnlyList<SlideObject> objs) => new TextEditor(
        "Variable", () => meters.Select(m => (object?)m.VariableName).ToList(),
        v => SetPlain(objs, o => o, "VariableName", (string?)v, "Bind Meter Variable"));

    /// <summary>
    /// Label choices come from the ProgressLabel enum value passed in by the editor.
    /// </summary>
    private IEditor MeterLabelEditor(List<ProgressObject> meters, IReadOnlyList<SlideObject> objs) => new EnumEditor(
        "Label", () => meters.Select(m => (object)m.Label).ToList(),
        v => SetPlain(objs, o => o, "Label", (ProgressLabel)v, "Change Meter Label"));

    /// <summary>
    /// Unlike MeterNumberEditor, this editor sets no Decimals and no EndGesture.
    /// </summary>
    private IEditor MeterThicknessEditor(List<ProgressObject> meters, IReadOnlyList<SlideObject> objs) => new NumberEditor(
        "Ring Width", () => meters.Select(m => m.Thickness).ToList(),
        v => SetPlain(objs, o => o, "Thickness", v, "Change Ring Width"));

    /// <summary>
    /// A cleared track color falls back to "#E4E7EC", which differs from the dial and timer track
    /// fallback.
    /// </summary>
    private IEditor MeterTrackColorEditor(List<ProgressObject> meters, IReadOnlyList<SlideObject> objs) => new ColorEditor(
        "Track", () => meters.Select(m => m.TrackColor).ToList(),
        v => SetPlain(objs, o => o, "TrackColor", v ?? "#E4E7EC", "Change Track Color"));

    private IEditor MeterValueColorEditor(List<ProgressObject> meters, IReadOnlyList<SlideObject> objs) => new ColorEditor(
        "Value", () => meters.Select(m => m.ValueColor).ToList(),
        v => SetPlain(objs, o => o, "ValueColor", v ?? "@accent1", "Change Value Color"));
}
