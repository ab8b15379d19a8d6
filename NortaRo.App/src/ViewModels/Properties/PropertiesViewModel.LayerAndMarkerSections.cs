/*
 * These builders fill the properties panel's current section with editor fields, either for a
 * layer or for a selection of one object kind: progress meters, zoom regions, markers, drop-downs,
 * 3D models, Lottie animations, or the accepted answers of quiz questions. Each field pairs a
 * getter that returns one value per selected item, in selection order, with a setter that turns an
 * edit into a command through Run, RunAll, SetPlain, NumberField or _doc.Undo.Execute. BuildLayer
 * creates `_section` itself. The marker, zoom, drop-down, 3D, Lottie and answer builders add to
 * `_section` with the null-forgiving operator, so it must be set before they run. Number fields
 * that can be dragged pass _doc.Undo.SealMerge as their EndGesture, to be called when a gesture
 * ends.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;
using NortaRo.Core.Responsive;
using NortaRo.Core.Text;
using NortaRo.Wpf.Rendering;
using System.Windows;
using System.Windows.Media;

namespace NortaRo.App.ViewModels.Properties;

public sealed partial class PropertiesViewModel : ObservableObject
{
    /// <summary>Layer controls: name, visibility, lock, the "not
    /// shared" divergence and "match amend to" for instances, and the
    /// master break policy + mirror switches for masters.</summary>
    void BuildLayer()
    {
        // Every selected id is looked up with _doc.View.FindLayer and the null results are
        // dropped, so ids in the selection that are not layers are ignored here.
        IReadOnlyList<Layer> layers = _sel.Ids.Select(_doc.View.FindLayer)
            .Where(l => l != null).ToList();
        bool single = layers.Count == 1;
        // When no selected id is a layer, the view's current layer is used, then the project's
        // first layer; layers[0] otherwise drives the heading, the role checks and the instance or
        // master fields.
        var layer = layers.Count > 0 ? layers[0] :
            (_doc.View.Layer ?? _doc.Project.Layers.FirstOrDefault());
        // With no layer anywhere, the method returns before `_section` is replaced, and nothing is
        // added.
        if (layer == null)
        {
            return;
        }
        // The fallback layer becomes a one-element target list, so Edit and All treat it as a
        // single selection.
        if (layers.Count == 0)
        {
            layers = new[] { layer };
            single = true;
        }
        // The heading depends only on the first layer's role; both headings use the same icon.
        _section = layer.Role == SlideLayerRoles.Master
            ? new EditorSection("Master", "\uea84") : new EditorSection("Layer", "\uea84");
        // Edit writes one property through LayerInheritance.Set, either directly for a single
        // layer or, for several layers, as one CompositeCommand holding one Set per layer under
        // the same description; both paths go through Run.
        void Edit(string prop, object v, string d)
        {
            Run(single
                ? LayerInheritance.Set(Project, layer, prop, v, d)
                : new CompositeCommand(d, layers.Select(x =>
                    LayerInheritance.Set(Project, x, prop, v, d)).ToList()));
        }
        // All yields one value per target layer, in selection order, so an editor gets a value for
        // every selected layer.
        IReadOnlyList<T> All<T>(Func<Layer, T> f) => layers.Select(f).ToList();
        // A null name is written as "Layer", so clearing the box never stores a null name.
        _section.Fields.Add(new TextEditor("Name", () => All(x => x.Name), v => Edit("Name", v ?? "Layer", "Change Layer Name")));
        _section.Fields.Add(new BoolEditor("Visible", () => All(x => x.Visible), v => Edit("Visible", v, "Change Layer Visibility")));
        _section.Fields.Add(new BoolEditor("Locked", () => All(x => x.Locked), v => Edit("Locked", v, "Change Layer Lock")));
        _section.Fields.Add(new BoolEditor("Shared with other projects",
            () => All(x => x.SharedAcrossProjects),
            v => Edit("SharedAcrossProjects", v, "Change Layer Sharing")));
        // These controls appear only when exactly one layer is targeted, which includes the
        // fallback layer, and its role is Instance.
        if (single && layer.Role == SlideLayerRoles.Instance)
        {
            // A master-less instance ("copy to all slides") is already
            // its own base — there is no master to fork from.
            if (layer.MasterId != null)
            {
                // The description tuple is chosen from Divergent each time it is read; the first
                // action runs Diverge, the field is enabled only while the layer is not divergent,
                // and the second action runs Rebase.
                _section.Fields.Add(new CommandField("Not Shared with This Project",
                    () => layer.Divergent
                        ? ("This slide's copy of this layer no longer follows its master.", true)
                        : ("An independent diverge — Reset to follow the master again.", false),
                    () => Run(LayerInheritance.Diverge(Project, layer)),
                    () => !layer.Divergent,
                    () => Run(LayerInheritance.Rebase(Project, layer))));
            }
            // Always shown: a forked root/group master has no underlying
            // master of its own (it kept its id so the instances still
            // resolve) yet is still structurally "divergent" — it must
            // still be able to promote to its own independent layer.
            _section.Fields.Add(new CommandField("Match Amend to This Project",
                () => (layer.Divergent
                        ? "Saves the project's edits to this layer as the new base for every other project."
                        : "No changes to amend — this layer already matches its base.", layer.Divergent),
                () => Run(LayerInheritance.Amend(Project, layer)),
                () => layer.Divergent));
        }
        // A master layer is the single source of truth the root and
        // every group card mirror: it alone owns the editable values;
        // an instance's child shapes are clones of that master and refuse
        // edits ("defined by this master layer"). One editor works for a
        // multi-selection of masters; mixed values show as indeterminate.
        if (layer.Role == SlideLayerRoles.Master)
        {
            // Only the first layer is recorded as the section's master, even when several masters
            // are selected; the fields below still write to every target through Edit.
            _section.Master = layer;
            // The break-out switch on every master: each slide's copy
            // holds its own override (10296), defaulting to this value
            // until "Not Shared With This Project" is chosen there.
            _section.Fields.Add(new BoolEditor("Double-Clicking On Objects Escapes to the Layer Itself",
                () => All(x => x.DefaultAllowInteract),
                v => Edit(nameof(Layer.DefaultAllowInteract), v,
                    "Allow Interacting With This Layer Default")));
            // The model stores a fraction and the editor shows a percentage: a stored 0.25 shows
            // as 25, and typing 40 writes 0.4; whole numbers only, up to 100.
            _section.Fields.Add(new NumberEditor("Background Transparency",
                () => All(x => x.BackgroundTransparency * 100),
                v => Edit(nameof(Layer.BackgroundTransparency), v / 100.0,
                    "Change Layer Background Transparency"))
            { Unit = "%", Step = 1, Decimals = 0, Maximum = 100,
              EndGesture = () => _doc.Undo.SealMerge() });
            // Information only, with no action: an empty or null LinkId shows "Only this project",
            // otherwise the text names the layer's own Id, not its LinkId.
            _section.Fields.Add(new CommandField("Affects This Project",
                () => (string.IsNullOrEmpty(layer.LinkId)
                        ? "Only this project."
                        : $"Every project that uses this shared layer (id {layer.Id})."),
                null, null));
            // The label is picked once, from Divergent at build time, while the description is
            // re-read from Divergent each time; there is no first action, the field is enabled
            // only while divergent, and the second action runs Rebase.
            _section.Fields.Add(new CommandField(
                layer.Divergent ? "Not Shared With This Project" : "Match Other Projects",
                () => (layer.Divergent
                        ? "This project's master still follows its master, but its own copy of the layer diverges from it. Resetting throws that copy away and starts following the master again."
                        : "Throws away every child-layer version of this master, and starts every project's child layers following this master again.",
                    layer.Divergent),
                null,
                () => layer.Divergent,
                () => Run(LayerInheritance.Rebase(Project, layer))));
        }
    }

    /// <summary>
    /// Every object is cast to ProgressObject, so a selection holding any other kind throws
    /// InvalidCastException; `meters` is built once and shared by the loop's getters below.
    /// </summary>
    void BuildProgress(IReadOnlyList<SlideObject> objs)
    {
        List<ProgressObject> meters = objs.Cast<ProgressObject>().ToList();
        // Value is stored as a fraction and shown as a percentage: 0.75 shows as 75, and entering
        // 30 writes 0.3.
        NumberField("Value",
            () => objs.Select(o => ((ProgressObject)o).Value * 100),
            v => SetPlain(objs, o => o, nameof(ProgressObject.Value), (double)v! / 100.0,
                "Change Value"), Minimum: 0, Maximum: 100, Unit: "%", Step: 1, Decimals: 0);
        // Choosing no colour writes the fixed "@accent1" value instead of null.
        ColorPickerField("Value Color",
            () => objs.Select(o => ((ProgressObject)o).ValueColor),
            v => SetPlain(objs, o => o, nameof(ProgressObject.ValueColor), v ?? "@accent1",
                "Change Value Color"));
        /* The arc meter's sweep angle — no effect on a strip, so it rides
         * the shared section rather than being hidden. */
        foreach ((System.Func<ProgressObject, double> get, string prop, string label) in new[]
            {
                ((System.Func<ProgressObject, double>)(o => o.ArcDegrees), nameof(ProgressObject.ArcDegrees), "Arc Length"),
                (o => o.TrackThickness, nameof(ProgressObject.TrackThickness), "Full Thickness"),
                (o => o.MaskThickness, nameof(ProgressObject.MaskThickness), "Empty Thickness"),
            })
        {
            // Each tuple gives a getter, a property name and a label, producing one number field
            // per row; values are written as typed with no scaling, limited to 1 to 100, with undo
            // text such as "Change Full Thickness".
            NumberField(label,
                () => meters.Select(get).ToList(),
                v => SetPlain(objs, o => o, prop, (double)v!, $"Change {label}"),
                Minimum: 1, Maximum: 100, Unit: "%", Step: 1,
                Decimals: 0);
        }
    }

    /// <summary>The zoom list: one column per region (1-based, like the
    /// demo's items list). Lengths refer to the show's recording, not a
    /// slide's time limit.</summary>
    void BuildZooms(IReadOnlyList<SlideObject> objs)
    {
        // The cast throws when any selected object is not a ZoomRegionObject.
        List<ZoomRegionObject> zooms = objs.Cast<ZoomRegionObject>().ToList();
        // ZoomSeconds is written by its string name; the value cannot go below zero, and no upper
        // limit is set.
        _section!.Fields.Add(new NumberEditor("Zoom Time",
            () => zooms.Select(z => z.ZoomSeconds).ToList(),
            v => SetPlain(objs, o => o, "ZoomSeconds", v, "Change Zoom Time"))
        { Icon = $"{ModernIcons.Clock}\r", Unit = "s", Minimum = 0,
          Hint = "When this zoom starts, counting from the start of the show's recording — not the slide's time limit." });
    }

    /// <summary>Marker properties: the shared Marker section as
    /// selection-derived columns — title, label offset, icon, colours,
    /// and where it opens. The contract names map onto each content
    /// type's own property names.</summary>
    void BuildMarkers(IReadOnlyList<SlideObject> objs)
    {
        // The cast throws when any selected object is not a MarkerObject.
        List<MarkerObject> markers = objs.Cast<MarkerObject>().ToList();
        // Mk maps a contract property name to each marker's own model property through
        // MarkerDefaults.ModelProperty, so markers of different content types each write their own
        // property; all the commands run together through RunAll under one description.
        void Mk(string contractProp, object? value, string what) =>
            RunAll(markers.Select(m => SetPropertyCommand.Create(
                m, MarkerDefaults.ModelProperty(m, contractProp), value, what)), what);
        // MarkerNumber builds a whole-number editor that reads one value per marker and writes
        // through Mk, with the undo text "Marker " plus the label.
        NumberEditor MarkerNumber(string label, Func<MarkerObject, double> get,
            string prop, double min, double max, string unit, string icon, double step = 1) =>
            new(label, () => markers.Select(get).ToList(),
                v => Mk(prop, v, "Marker " + label))
            { Unit = unit, Minimum = min, Maximum = max, Step = step, Decimals = 0,
              EndGesture = _doc.Undo.SealMerge, Icon = icon };
        // MarkerColor builds a colour editor that offers the project's theme and writes through
        // Mk, so colour edits follow the same contract-to-model mapping.
        ColorEditor MarkerColor(string label, Func<MarkerObject, string> get,
            string prop, string icon, string hint) =>
            new(label, Project.Theme, () => markers.Select(get).ToList(),
                v => Mk(prop, v, "Marker " + label)) { Icon = icon, Hint = hint };
        // The icon's name is shown only when exactly one marker is selected; the action opens
        // ChooseMarkerIcon for every selected marker.
        _section!.Fields.Add(new CommandField("Icon",
            () => markers.Count == 1 ? MarkerIcons.Name(markers[0].Icon) : null,
            () => ChooseMarkerIcon(markers)));
        // The title is trimmed before it is written, so leading and trailing spaces are never
        // stored.
        _section!.Fields.Add(new TextEditor("Title",
            () => markers.Select(m => m.Title).ToList(),
            v => Mk(nameof(MarkerObject.Title), v.Trim(), "Marker Title")));
        // OpenOn values are boxed to object for the options editor, which lists the values and
        // labels of MarkerOpenOn.
        _section!.Fields.Add(new OptionsEditor("Open toolbox on",
            () => markers.Select(m => (object)m.OpenOn).ToList(),
            v => Mk(nameof(MarkerObject.OpenOn), (MarkerOpenOn)v!, "Marker Open"),
            EnumValues<MarkerOpenOn>, EnumLabel<MarkerOpenOn>));
        _section!.Fields.Add(new BoolEditor("Pulse while the toolbox is shut",
            () => markers.Select(m => m.Pulse).ToList(),
            v => Mk(nameof(MarkerObject.Pulse), v, "Marker Pulse")));
        /* The per-marker's own title serif (7107) — greyed when it
         * doesn't apply (move) or unset (Markers ▸ Fonts, b605). */
        _section!.Fields.Add(new TextEditor("Label Font",
            () => markers.Select(m => m.TitleFont).ToList(),
            v => Mk(nameof(MarkerObject.TitleFont),
                string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Marker Title Font"))
        { Help = HelpLinks.For(nameof(MarkerObject.TitleFont)) });
        // The label offsets accept whole pixels from -200 to 200 on each axis.
        _section!.Fields.Add(MarkerNumber("Horizontal Distance", o => o.TitleDx,
            nameof(MarkerObject.TitleDx), -200, 200, "px", $"{ModernIcons.Arrows3}\r"));
        _section!.Fields.Add(MarkerNumber("Vertical Distance", o => o.TitleDy,
            nameof(MarkerObject.TitleDy), -200, 200, "px", "\uea70\r"));
        // The colour fields share the MarkerColor factory and differ only in getter, contract
        // name, icon and hint.
        _section!.Fields.Add(MarkerColor("Inside Colour", o => o.FillColor,
            nameof(MarkerObject.FillColor), "\uea70\r", "The face of the round."));
        _section!.Fields.Add(MarkerColor("Icon Colour", o => o.IconColor,
            nameof(MarkerObject.IconColor), "\ue735\r",
            "Auto keeps white or dark text legible on the inside colour."));
        _section!.Fields.Add(MarkerColor("Border Colour", o => o.BorderColor,
            nameof(MarkerObject.BorderColor), "\uea6f\r", "The ring around the round."));
        _section!.Fields.Add(MarkerColor("Label Colour", o => o.TitleColor,
            nameof(MarkerObject.TitleColor), $"{ModernIcons.Typing}\r", "Where the label sits."));
        _section!.Fields.Add(MarkerColor("Label on Hover Colour", o => o.HoverColor,
            nameof(MarkerObject.HoverColor), $"{ModernIcons.Typing}\r", "Where the label sits."));
        _section!.Fields.Add(MarkerColor("Label When Visited Colour", o => o.VisitedColor,
            nameof(MarkerObject.VisitedColor), $"{ModernIcons.Typing}\r", "Where the label sits."));
        // This field has no description and no action.
        _section!.Fields.Add(new CommandField("Marker Label", null));
        // Automatic placement calls PlaceLabelsAutomatically, which takes no marker list.
        _section!.Fields.Add(new CommandField("Automatically", null, PlaceLabelsAutomatically));
        // Each placement button passes a fixed (dx, dy) pair to PlaceLabels: Above (0, -1), Right
        // (1, 0), Below (0, 1), Left (-1, 0).
        _section!.Fields.Add(new CommandField("Above", null, () => PlaceLabels(markers, 0, -1)));
        _section!.Fields.Add(new CommandField("Right", null, () => PlaceLabels(markers, 1, 0)));
        _section!.Fields.Add(new CommandField("Below", null, () => PlaceLabels(markers, 0, 1)));
        _section!.Fields.Add(new CommandField("Left", null, () => PlaceLabels(markers, -1, 0)));
    }

    /// <summary>A drop-down's list as multi-line items, an optional
    /// open-in-dialog for many, plus the prompt, start index, text size
    /// and what a pick does. A selection typing a different number of
    /// lists edits the shared rows and the count; a second drop-down's
    /// writes sit under "More Options".</summary>
    void BuildDropdown(IReadOnlyList<SlideObject> objs)
    {
        // The cast throws when any selected object is not a DropdownObject.
        List<DropdownObject> dds = objs.Cast<DropdownObject>().ToList();
        // `single` is set only for a one-item selection; the fields below that need one list use
        // it and do nothing for several.
        var single = dds.Count == 1 ? dds[0] : null;
        // The count reads "1 item" or, for example, "5 items", only when one drop-down is
        // selected; the button is enabled only when there is a single drop-down and an
        // OpenListItems handler is attached.
        _section!.Fields.Add(new CommandField(
            "Items", () => (single == null ? null :
                single.Items.Count == 1 ? "1 item" : $"{single.Items.Count} items") !, () =>
                {
                    // The action re-checks `single` because it is a separate lambda from the
                    // enabled test.
                    if (single != null)
                    {
                        OpenListItems?.Invoke(_doc, single);
                    }
                }, () => single != null && OpenListItems != null));
        // Items are shown one per line; on write, carriage returns are stripped and the text is
        // split on newlines, so "A\r\nB" becomes ["A", "B"], and null or empty text becomes one
        // empty item.
        _section!.Fields.Add(new MultilineEditor("Items",
            () => dds.Select(d => string.Join("\n", d.Items)).ToList(),
            v => SetPlain(objs, o => o, nameof(DropdownObject.Items),
                ((v ?? string.Empty).Replace("\r", string.Empty).Split('\n')).ToList(),
                "Change Drop-down Items")));
        // Whitespace-only placeholder text is stored as null rather than as blanks.
        _section!.Fields.Add(new TextEditor("Placeholder text",
            () => dds.Select(d => d.Placeholder).ToList(),
            v => SetPlain(objs, o => o, "Placeholder", string.IsNullOrWhiteSpace(v) ? null : v,
                "Change Drop-down Prompt")));
        // Each selected drop-down reports its own start index. An index past the end of the list
        // is shown as -1, meaning no item.
        _section!.Fields.Add(new OptionsEditor("Show which item at the start",
            () => dds.Select(d => (object)(d.SelectedIndex < d.Items.Count ? d.SelectedIndex : -1)).ToList(),
            v => SetPlain(objs, o => o, nameof(DropdownObject.SelectedIndex),
                v is int n ? n : -1, "Drop-down Start Item"),
            () => single == null ? new List<object>() :
                Enumerable.Range(0, single.Items.Count).Cast<object>().Prepend(-1).ToList(),
            v => (int)v == -1 ? "(No item is shown at the start)" : single?.Items[(int)v] ?? string.Empty));
        // The tracking choice is added only while the active tool is the drop-down tool.
        if (_tool == SlideTool.Dropdown)
        {
            _section!.Fields.Add(new OptionsEditor("Tracking",
                () => dds.Select(d => (object)d.Writes).ToList(),
                v => SetPlain(objs, o => o, nameof(DropdownObject.Writes), (DropdownWrites)v!,
                    "Change Drop-down Writes"),
                EnumValues<DropdownWrites>, EnumLabel<DropdownWrites>));
        }
        // The positional arguments limit text size to 8 to 96 pt.
        NumberField("Text size", () => dds.Select(d => d.FontSize).ToList(),
            v => SetPlain(objs, o => o, nameof(DropdownObject.FontSize), v, "Drop-down Text Size"),
            8, 96, "pt");
    }

    /// <summary>Model 3D's properties — file summary up front, then
    /// Position, Scale and Turn boxes, lighting and background.</summary>
    void BuildModel3D(IReadOnlyList<SlideObject> objs)
    {
        // The cast throws when any selected object is not a Model3DObject.
        List<Model3DObject> models = objs.Cast<Model3DObject>().ToList();
        // `single` is set only when exactly one model is selected.
        var single = models.Count == 1 ? models[0] : null;
        NumberEditor Box(string label, string prop, double min, double max,
            string unit, string icon, int decimals = 0, double step = 1) =>
            new(label,
                () => models.Select(m => Convert.ToDouble(
                    typeof(Model3DObject).GetProperty(prop)!.GetValue(m))).ToList(),
                v => Run(Model3DCommands.Set(models, prop, v, "3D Model " + label)))
            { Unit = unit, Step = step, Minimum = min, Maximum = max, Decimals = decimals,
              EndGesture = _doc.Undo.SealMerge, Icon = icon };
        // The summary describes a file only when exactly one model is selected.
        _section!.Fields.Add(new CommandField("File", () =>
        {
            // An asset is looked up only for a single model that has an AssetId.
            Asset? asset = single?.AssetId == null ? null
                : Project.FindAsset(single.AssetId!);
            string? path = asset == null ? null : _doc.AssetPath(asset);
            // PeekScene returns any scene info already loaded for the path, without waiting for a
            // load.
            ModelInfo? cached = Model3DVisuals.PeekScene(path)?.Info;
            // Loading is reported only when nothing is cached and LoadSceneAsync returns a task
            // that has not yet completed.
            bool loading = cached == null && Model3DVisuals.LoadSceneAsync(path) is { IsCompleted: false };
            // The checks run in order: no asset, then still loading, then no readable info, then
            // the summary; for example 12345 triangles with clips Walk and Run reads "name: 12,345
            // triangles, scenes: Walk, Run" under a culture that uses commas as group separators.
            return asset == null ? "No model file"
                : loading ? $"{asset.OriginalName} (loading…)"
                : cached == null ? $"{asset.OriginalName} (cannot be read)"
                    : $"{asset.OriginalName}: {cached.Triangles:N0} triangles"
                        + (cached.Clips.Count > 0 ? ", scenes: "
                            + string.Join(", ", cached.Clips.Select(c => c.Name)) : "");
        }));
        // Position accepts whole pixels from -1000 to 1000 on each axis.
        _section.Fields.Add(Box("Position: X", "X", -1000, 1000, "px", "↔"));
        _section.Fields.Add(Box("Position: Y", "Y", -1000, 1000, "px", "↕"));
        // Scale X and Y write the Size and SizeY properties, from 5 to 1000 percent.
        _section.Fields.Add(Box("Scale X", "Size", 5, 1000, "%", "\ue9a6"));
        _section.Fields.Add(Box("Scale Y", "SizeY", 5, 1000, "%", "\ue9a6"));
        // This field has only a label.
        _section.Fields.Add(new CommandField("Turn"));
        // Each turn accepts -180 to 180 degrees in steps of 0.1, shown with one decimal.
        _section.Fields.Add(Box("Turn: X", "RotationX", -180, 180, "°", "\ue998",
            decimals: 1, step: 0.1));
        _section.Fields.Add(Box("Turn: Y", "RotationY", -180, 180, "°", "\ue998",
            decimals: 1, step: 0.1));
        _section.Fields.Add(Box("Turn: Z", "RotationZ", -180, 180, "°", "\uf692",
            decimals: 1, step: 0.1));
        // Lighting values are boxed to object and unboxed to ModelLighting on write.
        _section.Fields.Add(new ChoiceListEditor("Lighting",
            () => models.Select(m => (object)m.Lighting).ToList(),
            v => Run(Model3DCommands.Set(models, nameof(Model3DObject.Lighting), (ModelLighting)v!,
                "3D Model Lighting"))));
        // The swatch brush is rendered from a fixed hex colour, and the palette comes from the
        // project's theme; the colour dialog and the transparency control are turned on.
        _section.Fields.Add(new ChoiceListEditor("Background",
            () => models.Select(m => m.Fill).ToList(),
            v => Run(Model3DCommands.Set(models, nameof(Model3DObject.Fill), v,
                "3D Model Background")),
            Fills: () => Icons.RenderBrush(new SolidColorBrush(
                ColorUtil.ToMediaColor(ColorUtil.Parse("#1B1C1E", "#1B1C1E")))),
            Colours: o => Project.Theme)
        { ColorDialog = true, ShowTransparency = true, Icon = ModernIcons.Circle });
        // Transparency has no property of its own: it is read out of each model's Fill with
        // BackgroundTransparency and written back into Fill with WithTransparency, one PlainWrite
        // per model, all in one PropertyBatchCommand.
        _section.Fields.Add(new ShapeField("Background Transparency",
            () => models.Select(m => BackgroundTransparency(m.Fill)).ToList(),
            v => Run(new PropertyBatchCommand("3D Model Background Transparency",
                models.Select(m => ShapeCommands.PlainWrite(m, nameof(Model3DObject.Fill),
                    WithTransparency(m.Fill, v)))))) { ColorDialog = false,
            Icon = ModernIcons.Transparency, Minimum = 0, Maximum = 100, Step = 1, Decimals = 0,
            EndGesture = _doc.Undo.SealMerge });
        _section.Fields.Add(new BoolEditor("Learner Can Rotate Model",
            () => models.Select(m => m.LearnerRotate).ToList(),
            v => Run(Model3DCommands.Set(models, nameof(Model3DObject.LearnerRotate), v,
                "3D Model Learner Rotation"))));
        _section.Fields.Add(new BoolEditor("Learner Can Zoom & Pan",
            () => models.Select(m => m.LearnerPanZoom).ToList(),
            v => Run(Model3DCommands.Set(models, nameof(Model3DObject.LearnerPanZoom), v,
                "3D Model Learner Pan & Zoom"))));
        // The scene and playback pickers show only the first model's value but write to every
        // selected model; a value that is not a string is written as a null clip.
        _section.Fields.Add(new ChoiceListEditor("Play Scene",
            () => new[] { (object?)models[0].AnimationClip },
            v => Run(Model3DCommands.Set(models, nameof(Model3DObject.AnimationClip), v as string,
                "3D Model Scene"))));
        // The playback value is unboxed to ModelClipPlayback on write.
        _section.Fields.Add(new ChoiceListEditor("Playback",
            () => new[] { (object)models[0].ClipPlayback },
            v => Run(Model3DCommands.Set(models, nameof(Model3DObject.ClipPlayback),
                (ModelClipPlayback)v!, "3D Model Scene Playback"))));
    }

    /// <summary>Lottie's properties, after the Object section's own
    /// ones — which slide it shows from, how it advances and how it
    /// sits on the page.</summary>
    void BuildLottie(IReadOnlyList<SlideObject> objs)
    {
        // The cast throws when any selected object is not a LottieObject.
        List<LottieObject> anims = objs.Cast<LottieObject>().ToList();
        // The three switches are shown as a No/Yes choice, and each value is unboxed to bool
        // before it is written.
        _section!.Fields.Add(new ChoiceListEditor("Auto play on entry",
            () => anims.Select(a => a.AutoPlay).ToList(),
            v => SetPlain(objs, o => o, nameof(LottieObject.AutoPlay), (bool)v!, "Animation Auto Play"),
            Height: 30, Strings: () => new[] { "No", "Yes" }));
        _section!.Fields.Add(new ChoiceListEditor("Loop",
            () => anims.Select(a => a.Loop).ToList(),
            v => SetPlain(objs, o => o, nameof(LottieObject.Loop), (bool)v!, "Animation Loop"),
            Height: 30, Strings: () => new[] { "No", "Yes" }));
        _section!.Fields.Add(new ChoiceListEditor("Play on hover",
            () => anims.Select(a => a.PlayOnHover).ToList(),
            v => SetPlain(objs, o => o, nameof(LottieObject.PlayOnHover), (bool)v!,
                "Animation Play on Hover"),
            Height: 30, Strings: () => new[] { "No", "Yes" }));
        // Speed is stored as a multiplier and shown as a percentage: 1.5 shows as 150; the 10 to
        // 1000 range in steps of 10 means 0.1x to 10x.
        _section!.Fields.Add(new ShapeField("Speed",
            () => anims.Select(a => a.Speed * 100).ToList(),
            v => SetPlain(objs, o => o, nameof(LottieObject.Speed), (double)v! / 100,
                "Animation Speed"))
        { Icon = ModernIcons.Animation, Minimum = 10, Maximum = 1000, Step = 10, Decimals = 0,
          ColorDialog = false, EndGesture = _doc.Undo.SealMerge });
        // The poster frame is stored as a fraction of the animation and shown as a percentage: 0.5
        // shows as 50.
        _section!.Fields.Add(new ShapeField("Still image",
            () => anims.Select(a => a.PosterFrame * 100).ToList(),
            v => SetPlain(objs, o => o, nameof(LottieObject.PosterFrame), (double)v! / 100,
                "Animation Poster Frame"))
        { Icon = ModernIcons.FrameSquare, Minimum = 0, Maximum = 100, Step = 1, Decimals = 0,
          ColorDialog = false,
          Hint = "Which frame shows when the animation isn't playing.",
          EndGesture = _doc.Undo.SealMerge });
    }

    /// <summary>Which words a text input accepts (9298): each a quoted
    /// string or /pattern/ (with i inside the slashes to ignore case),
    /// listed in More Properties where several fit. A multi-selection
    /// adds to each object's own list. Only offered on the focused
    /// objects that take an answer.</summary>
    void AcceptedAnswersEditorForQuestions(IReadOnlyList<SlideObject> objs)
    {
        // OfType skips other object kinds without throwing, and questions whose requirement is
        // Submit are left out.
        List<QuizQuestionObject> qs = objs.OfType<QuizQuestionObject>()
            .Where(q => q.Style.Requirement != QuestionStyle.RequirementKind.Submit)
            .ToList();
        // When no question takes an answer, no field is added.
        if (qs.Count == 0)
        {
            return;
        }
        // The getter hands out a copy of each question's list, so the editor never holds the live
        // collection.
        _section!.Fields.Add(new ChoiceListEditor("Adding",
            () => qs.Select(q => q.AcceptedAnswers.ToList()).ToList(),
            v =>
            {
                // Each question gets its own undo command through _doc.Undo.Execute, so editing
                // several questions adds several entries.
                foreach (QuizQuestionObject q in qs)
                {
                    // `old` is copied before the command runs, so undo restores the list as it was
                    // before this edit.
                    var next = (List<string>)v!;
                    var old = q.AcceptedAnswers.ToList();
                    // Put empties the question's own collection and refills it item by item, so
                    // questions share the items but never one list object.
                    void Put(List<string> items)
                    {
                        q.AcceptedAnswers.Clear();
                        foreach (string item in items)
                        {
                            q.AcceptedAnswers.Add(item);
                        }
                    }
                    // The plural undo text is chosen when more than one question is edited;
                    // Put(next) is the action and Put(old) the undo.
                    _doc.Undo.Execute(new LambdaCommand(
                        qs.Count == 1 ? "Change Accepted Word" : "Change Accepted Words",
                        () => Put(next), () => Put(old)));
                }
            })
        { Hint = "A quoted word, or /pattern/ with i inside the slashes to ignore case.",
          Height = 100 });
    }
}
