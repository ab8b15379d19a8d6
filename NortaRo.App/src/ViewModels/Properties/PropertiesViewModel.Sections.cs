/*
 * Builds the object-kind-specific sections of the Properties panel: panorama hotspots, equation,
 * dial, tooltip and pointer, button set, variable binding, answer part, shape, hotspot outline and
 * picture. Each builder opens a section with Section and adds editors. Each editor pairs a read
 * lambda, which pulls the current values from the selection, with a write lambda, which sends the
 * change through Run as a model command. The field _hotspotId carries the chosen panorama hotspot
 * from one build to the next. Edits that change which editors should appear call QueueRebuild, so
 * the panel is rebuilt around the new state.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Imaging;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>The object-kind-specific sections, in the panel's order.</summary>
public sealed partial class PropertiesViewModel
{
    /// <summary>The hotspots of a panorama: add or remove them and edit the selected one.</summary>
    private void BuildPanoramaHotspots(IPanoramaView single)
    {
        var section = Section("Hotspots", "panohotspots");
        // Keeps the hotspot chosen in the last build while its id still exists, and otherwise
        // falls back to the first hotspot. After a removal, for example, _hotspotId is null, so
        // the first remaining hotspot is selected; with no hotspots the result is null.
        var selected = single.Hotspots.FirstOrDefault(h => h.Id == _hotspotId) ?? single.Hotspots.FirstOrDefault();
        // Writes the resolved choice back, so the next rebuild shows the same hotspot; it becomes
        // null when the list is empty.
        _hotspotId = selected?.Id;
        // The add/remove row is built before the empty check, so a panorama without hotspots can
        // still get its first one. Remove is enabled only while selected is non-null, which is
        // what makes the selected! in its action hold.
        section.Add(new ActionEditor("Hotspots")
        {
            ReadInfo = () => $"{single.Hotspots.Count} hotspots",
            Icon = "Icon.AddHotspot",
            Buttons = [
                new ActionButton("Add hotspot",
                    new RelayCommand(() => AddHotspot(single), () => true),
                    "Icon.AddHotspot", Primary: false),
                new ActionButton("Remove hotspot",
                    new RelayCommand(() => RemoveHotspot(single, selected!), () => selected is not null),
                    "Icon.Delete", Primary: false)]
        });
        // With nothing to edit, the section ends after the add/remove row.
        if (single.Hotspots.Count == 0 || selected is null)
        {
            return;
        }
        // A non-null local for the lambdas below; each of them stays bound to this hotspot until
        // the next rebuild.
        var hotspot = selected;
        // The show-from and show-until fields appear only for panoramas with timed hotspots.
        if (single.HasTimedHotspots)
        {
            section.Add(TimeEditor("Show from", "ShowFrom", () => hotspot.ShowFrom,
                "Media time (seconds) the hotspot appears at; 0 = from the start."));
            section.Add(TimeEditor("Show until", "ShowUntil", () => hotspot.ShowUntil,
                "Media time (seconds) the hotspot disappears at; 0 = until the end."));
        }
        // Lists every hotspot by label, showing blank labels as "(no title)", with the Id as the
        // value. Choosing one only stores the id and queues a rebuild, because all the editors in
        // this build are bound to the captured hotspot.
        section.Add(new ChoiceEditor("Hotspot",
                single.Hotspots.Select(x => new ChoiceOption(string.IsNullOrWhiteSpace(x.Label) ? "(no title)" : x.Label, x.Id, null)).ToList(),
                () => new object[] { hotspot.Id },
                v =>
                {
                    _hotspotId = v as string;
                    QueueRebuild();
                })
            {
                Icon = "Icon.Marker"
            });
        // A null label reads as an empty string; the command records the current label as the old
        // value.
        section.Add(new TextEditor("Title",
                () => new[] { hotspot.Label ?? "" },
                v => Run(new ChangePropertyCommand(hotspot, "Label", hotspot.Label, v)))
            {
                Icon = "Icon.TextBox",
                Hint = "Bold first line of the label, read by screen readers. Translatable. Write the description in the 3D preview."
            });
        section.Add(new ChoiceEditor("Open", OpenOnOptions,
                () => new object[] { hotspot.OpenOn },
                v => Run(new ChangePropertyCommand(hotspot, "OpenOn", hotspot.OpenOn, v)))
            {
                Icon = "Icon.Action",
                Hint = "When the label opens (only hotspots with a description have one)."
            });
        // Direction is a whole number of degrees from -180 to 180, and the end of a gesture is
        // handed to _doc.Undo.SealMerge, as in the other number editors of this file.
        section.Add(new NumberEditor("Direction",
                () => new[] { hotspot.Yaw },
                v => Run(new ChangePropertyCommand(hotspot, "Yaw", hotspot.Yaw, v)))
            {
                Unit = "°",
                Minimum = -180,
                Maximum = 180,
                Decimals = 0,
                EndGesture = _doc.Undo.SealMerge,
                Icon = "Icon.Compass"
            });
        // Elevation is limited to -90 to 90 whole degrees.
        section.Add(new NumberEditor("Elevation",
                () => new[] { hotspot.Pitch },
                v => Run(new ChangePropertyCommand(hotspot, "Pitch", hotspot.Pitch, v)))
            {
                Unit = "°",
                Minimum = -90,
                Maximum = 90,
                Decimals = 0,
                EndGesture = _doc.Undo.SealMerge,
                Icon = "Icon.Elevation"
            });
        section.Add(new ColorEditor("Icon color", Project.Theme,
                () => new[] { hotspot.IconColor },
                v => Run(new ChangePropertyCommand(hotspot, "IconColor", hotspot.IconColor, v)))
            {
                Icon = "Icon.Colors"
            });
        // Shows "Default" when the glyph is null or empty.
        section.Add(new ActionEditor("Icon")
        {
            ReadInfo = () => string.IsNullOrEmpty(hotspot.Glyph) ? "Default" : hotspot.Glyph,
            Buttons = [new ActionButton("Choose icon…",
                new RelayCommand(() =>
                {
                    // The picker gets the current glyph and colour, with null passed as an empty
                    // string. A null result, or a missing picker, leaves the glyph unchanged; the
                    // button is disabled whenever PickMarkerIcon is null.
                    var picked = PickMarkerIcon?.Invoke(hotspot.Glyph ?? "", hotspot.IconColor ?? "");
                    if (picked is not null)
                    {
                        Run(new ChangePropertyCommand(hotspot, "Glyph", hotspot.Glyph, picked));
                    }
                }, () => PickMarkerIcon is not null),
                "Icon.Marker", Primary: false)]
        });

        // Reads a null time as 0 and writes any value of 0 or below back as null, so 0 means "from
        // the start" or "until the end". Entering 0 in Show from stores null, while 2.5 stores
        // 2.5. The old value is read again at write time.
        NumberEditor TimeEditor(string label, string property, Func<double?> read, string hint) =>
            new(label, () => new[] { read() ?? 0 },
                v => Run(new ChangePropertyCommand(hotspot, property, read(), v > 0 ? v : (double?)null)))
            {
                Unit = "s",
                Minimum = 0,
                Decimals = 1,
                EndGesture = _doc.Undo.SealMerge,
                Hint = hint
            };
    }

    private void AddHotspot(IPanoramaView pano)
    {
        // The new hotspot faces the panorama's initial view direction and is named after the
        // current count plus one: with three hotspots it becomes "Hotspot 4".
        var spot = new PanoramaHotspot
        {
            Yaw = pano.InitialYaw,
            Pitch = pano.InitialPitch,
            Label = $"Hotspot {pano.Hotspots.Count + 1}"
        };
        // The id is stored before the insert, so the queued rebuild selects the new hotspot.
        _hotspotId = spot.Id;
        Run(new InsertItemCommand<PanoramaHotspot>(pano.Hotspots, spot, -1, "Add Hotspot"));
        QueueRebuild();
    }

    private void RemoveHotspot(IPanoramaView pano, PanoramaHotspot spot)
    {
        // A null spot does nothing.
        if (spot is null)
        {
            return;
        }
        // Clearing the id lets the rebuild fall back to the first remaining hotspot.
        _hotspotId = null;
        Run(new RemoveItemCommand<PanoramaHotspot>(pano.Hotspots, spot, "Remove Hotspot"));
        QueueRebuild();
    }

    /// <summary>An equation is edited in the Equation Editor.</summary>
    private void BuildEquation(IReadOnlyList<SlideObject> objs)
    {
        // Only a single selected equation gets this section.
        if (objs.Count != 1
            || objs[0] is not EquationObject equation)
        {
            return;
        }
        var summary = Section("Equation", EquationSection);
        // The summary is at most 60 characters: LaTeX longer than 60 shows its first 57 characters
        // plus "...", so 80 characters become 57 + 3. OpenEquationEditor is static and so shared
        // by every panel, and the button is disabled while it is null.
        summary.Add(new ActionEditor("Equation Editor")
        {
            ReadInfo = () => equation.Latex.Length > 60 ? equation.Latex[..57] + "..." : equation.Latex,
            Icon = "Icon.EquationEditor",
            Buttons = [new ActionButton("Equation Editor",
                new RelayCommand(() => OpenEquationEditor?.Invoke(equation),
                    () => OpenEquationEditor is not null),
                "Icon.EquationEditor", Primary: true)],
            Hint = "Opens the equation writer with this equation: change the LaTeX, size, style and colour. Also: double-click the equation or use the button beside it."
        });
    }

    /// <summary>The equation writer, opened by the Properties panel's Equation Editor button.</summary>
    public static Action<EquationObject>? OpenEquationEditor { get; set; }

    private void BuildDial(IReadOnlyList<SlideObject> objs)
    {
        // Every selected object is cast to DialObject, so the selection must consist of dials
        // only. Min, Max and Start pass NaN for both limits. The others pass numbers: Step has a
        // lower limit of 0.0001, Start angle spans -360 to 360, and Sweep spans 30 to 360.
        var section = Section("Dial", "dial")
            .Add(new PairEditor("Range",
                "Min", DialNumber("Min", "Minimum", double.NaN, double.NaN, null, 2),
                "Max", DialNumber("Max", "Maximum", double.NaN, double.NaN, null, 2)))
            .Add(new PairEditor("Value",
                "Start", DialNumber("Start", "Value", double.NaN, double.NaN, null, 2),
                "Step", DialNumber("Step", "Step", 0.0001, double.NaN, null, 2))
            {
                Hint = "A bound variable keeps its own value: the dial starts where the variable is."
            })
            .Add(new PairEditor("Arc",
                "Start", DialNumber("Start angle", "StartAngle", -360, 360, "°", 0),
                "Sweep", DialNumber("Sweep", "SweepAngle", 30, 360, "°", 0))
            {
                Hint = "Angles run clockwise from twelve o'clock. The default arc starts at -135° and sweeps 270°."
            })
            .Add(VariablePicker(objs, VariableType.Number, "Bind Variable"));
        // Both colours set AllowNone to false. The identity selector o => o writes each property
        // on the object itself.
        section
            .Add(new ColorEditor("Track", Project.Theme, () => objs.Select(o => ((DialObject)o).TrackColor).ToList(),
                v => SetPlain(objs, o => o, nameof(DialObject.TrackColor), v, "Dial Track"))
            {
                AllowNone = false
            })
            .Add(new ColorEditor("Value color", Project.Theme, () => objs.Select(o => ((DialObject)o).ValueColor).ToList(),
                v => SetPlain(objs, o => o, nameof(DialObject.ValueColor), v, "Dial Color"))
            {
                AllowNone = false
            })
            .Add(new BoolEditor("Show value",
                () => objs.Select(o => ((DialObject)o).ShowValue).ToList(),
                v => SetPlain(objs, o => o, nameof(DialObject.ShowValue), v, "Show Dial Value"))
            {
                Text = "Print the value on the knob"
            });

        // Shares the label, property, limits, unit and decimals of each dial field; it always
        // passes 1 in the fifth argument of Num.
        NumberEditor DialNumber(string label, string property, double minimum, double maximum, string? unit, int decimals) =>
            Num(objs, label, property, unit, 1, minimum, maximum, decimals);
    }

    /// <summary>
    /// Several changes are one undo step, so Undo reverts them as a whole
    /// rather than one at a time.
    /// </summary>
    private void RunAll(IEnumerable<IModelCommand> commands, string description)
    {
        // Materialises the commands once, so the count and the composite see the same list and a
        // lazy sequence is not enumerated twice. A single change runs as itself; two or more, or
        // none, are wrapped in one CompositeCommand.
        var changes = commands.ToList();
        Run(changes.Count == 1 ? changes[0] : new CompositeCommand(description, changes));
    }

    /// <summary>The tooltip: its text, placement and delay, and the mouse pointer.</summary>
    private void BuildTooltip(IReadOnlyList<SlideObject> objs)
    {
        var text = Section("Tooltip", "tooltip");
        // Objects without a tooltip read null text, so a mixed selection shows its differences.
        text.Add(new TextEditor("Text",
                () => objs.Select(o => o.Tooltip?.Text).ToList(),
                v => EditTooltips(objs, t => t with { Text = v }, "Tooltip"))
            {
                MultiLine = true,
                Placeholder = "Shown when the pointer rests on the object or it has keyboard focus",
                Hint = "Screen readers read it as the object's description. %Variables% are replaced."
            })
            .Add(new ChoiceEditor("Placement", ChoiceEditor.EnumOptions<TooltipPlacement>(),
                () => objs.Select(o => (object)(o.Tooltip?.Placement ?? default(TooltipPlacement))).ToList(),
                v => EditTooltips(objs, t => t with { Placement = (TooltipPlacement)v }, "Tooltip Placement")));
        // A missing tooltip reads the default delay. Writes are rounded to whole milliseconds, so
        // 1234.6 becomes 1235.
        text.Add(new NumberEditor("Delay", () => objs.Select(o => (double)(o.Tooltip?.DelayMs ?? TooltipSpec.DefaultDelayMs)).ToList(),
                v => EditTooltips(objs, t => t with { DelayMs = (int)Math.Round(v) }, "Tooltip Delay"))
            {
                Unit = "ms",
                Step = 50,
                Minimum = 0,
                Maximum = 5000,
                Decimals = 0,
                EndGesture = _doc.Undo.SealMerge,
                Hint = "Hover delay. Keyboard focus shows the tooltip at once."
            });
        // The pointer editor closes the tooltip section.
        text.Add(CursorEditor(objs));
    }

    /// <summary>Applies an edit to each object's tooltip; a tooltip left at its defaults is removed.</summary>
    private void EditTooltips(IReadOnlyList<SlideObject> objs, Func<TooltipSpec, TooltipSpec> edit, string description) =>
        RunAll(objs.Select(o =>
        {
            // The edit is applied to the object's tooltip, or to a fresh TooltipSpec when it has
            // none; with produces a changed copy.
            var spec = edit(o.Tooltip ?? new TooltipSpec());
            // The spec is stored only when it has text, a non-default placement or a non-default
            // delay; otherwise Tooltip is set to null. Clearing the text of a tooltip whose
            // placement and delay are at their defaults therefore removes the tooltip.
            return SetPropertyCommand.Create(o, nameof(SlideObject.Tooltip),
                spec.HasText || spec.Placement != default || spec.DelayMs != TooltipSpec.DefaultDelayMs ? spec : null, description);
        }), description);

    /// <summary>
    /// The pointer for the object, or for its state while one of its states is edited.
    /// </summary>
    private ChoiceEditor CursorEditor(IReadOnlyList<SlideObject> objs)
    {
        // A per-state pointer applies only when exactly one object is selected and its edited state
        // is found on it. Every other selection edits the objects' own Cursor.
        var state = objs.Count == 1 && StateFor(objs[0]) is { } name ? objs[0].FindState(name) : null;
        // In the state form, the change targets the ObjectState itself; each object reads the
        // state's cursor, or AutoCursor when it has none.
        return state is not null
            ? new ChoiceEditor($"Mouse pointer ({state.Name})", CursorOptions(),
                () => objs.Select(_ => (object)(state.Cursor?.ToString() ?? AutoCursor)).ToList(),
                v => Run(new ChangePropertyCommand(state, nameof(ObjectState.Cursor), state.Cursor, ParseCursor(v))))
            {
                Hint = $"The pointer while the object shows its {state.Name} state. Automatic keeps the object's own pointer."
            }
            : new ChoiceEditor("Mouse pointer", CursorOptions(), () => objs.Select(o => (object)(o.Cursor?.ToString() ?? AutoCursor)).ToList(),
                v => SetPlain(objs, o => o, "Cursor", ParseCursor(v), "Cursor"))
            {
                Hint = "The pointer learners see over the object in the course. Automatic shows a hand on clickable objects. Edit a state to give it its own pointer."
            };
    }

    /// <summary>Puts objects into a button set, in which only one is selected at a time.</summary>
    private void BuildButtonSet(Slide slide, IReadOnlyList<SlideObject> objs)
    {
        // If any selected object cannot join a button set, no section is shown.
        if (!objs.All(ButtonSets.CanJoin))
        {
            return;
        }
        // "None" uses an empty string as its value, matching the read lambda, which shows a null
        // ButtonSet as "".
        var items = new List<ChoiceOption> { new("None", "", null) };
        items.AddRange(ButtonSets.Names(slide).Select(n => new ChoiceOption(n, n, null)));
        items.Add(new ChoiceOption("New button set", NewButtonSet, null));
        Section("Button set", "buttonset").Add(new ChoiceEditor("Button set", items,
                () => objs.Select(o => (object)(o.ButtonSet ?? "")).ToList(),
                v =>
                {
                    var name = v as string;
                    // The sentinel for a new set is replaced by a fresh name from the slide. An
                    // empty name is then passed as null, which takes the objects out of their set.
                    if (name == NewButtonSet)
                    {
                        name = ButtonSets.NewName(slide);
                    }
                    Run(ButtonSets.Assign(objs, string.IsNullOrEmpty(name) ? null : name));
                })
            {
                Hint = "A click on an object with a Selected state selects it and a second click clears it. In a button set only one object is selected at a time, like radio buttons. Joining a set adds a Selected state when the object has none."
            });
    }

    /// <summary>The mouse pointers offered, Automatic first.</summary>
    private static IReadOnlyList<ChoiceOption> CursorOptions()
    {
        // Automatic comes first, with AutoCursor as its value. It is followed by every
        // ObjectCursor value, labelled in humanised form but valued by its enum name.
        var items = new List<ChoiceOption> { new(AutoCursor, AutoCursor, null) };
        items.AddRange(Enum.GetValues<ObjectCursor>()
            .Select(c => new ChoiceOption(ChoiceEditor.Humanize(c.ToString()), c.ToString(), null)));
        return items;
    }

    /// <summary>The variables of the kind the field takes, after a "(none)" option.</summary>
    private List<ChoiceOption> VariableOptions(VariableType? type)
    {
        // "(none)" carries a null value; a null type lists every project variable.
        var items = new List<ChoiceOption> { new("(none)", null, null) };
        items.AddRange(Project.Variables
            .Where(v => type is null || v.Type == type)
            .Select(v => new ChoiceOption(v.Name, v.Name, null)));
        return items;
    }

    /// <summary>Binds the chosen object to a variable, or clears the binding.</summary>
    private ChoiceEditor VariablePicker(IReadOnlyList<SlideObject> objs, VariableType? type, string description = "Bind Variable")
    {
        // The entry for a new variable is appended after the variable list.
        var items = VariableOptions(type);
        items.Add(new ChoiceOption(NewVariableLabel, NewVariableChoice, null));
        return new ChoiceEditor("Variable", items,
            () => objs.Select(o => (object?)(o as IVariableBound)?.VariableName).ToList(),
            v =>
            {
                // For a new variable, the command from NewVariableFor may be null, in which case
                // nothing runs. Any other choice writes VariableName directly, and null clears the
                // binding. Objects that are not IVariableBound read as null.
                if (v == NewVariableChoice)
                {
                    var create = VariableCommands.NewVariableFor(Project, objs);
                    if (create is not null)
                    {
                        Run(create);
                    }
                }
                else
                {
                    SetPlain(objs, o => o, "VariableName", (string?)v, description);
                }
            });
    }

    private void BuildKindSpecific(IReadOnlyList<SlideObject> objs)
    {
        // The answer-part heading is always tried first. A selection made only of radio buttons
        // and dropdowns stops here when it is an answer part, so no kind provider is built for it.
        // Other answer parts fall through to their provider.
        if (BuildAnswerPart(objs)
            && objs.All(o => o is RadioButtonObject or DropdownObject))
        {
            // Only an all-radio selection gets the rating section; a radio/dropdown mix shows just
            // the heading.
            if (objs.All(o => o is RadioButtonObject))
            {
                var states = Section("Rating button", "radio");
                states.Add(ChoiceStatesAction(objs));
            }
            return;
        }
        // The provider is chosen by the first object's runtime type, and a SingleOnly provider is
        // skipped for multi-selections.
        var provider = KindSectionFor(objs[0].GetType());
        if (provider is not null && (!provider.SingleOnly || objs.Count == 1))
        {
            provider.Build(this, objs);
        }
    }

    /// <summary>A question's part opens with what the whole question is: its text and the lists are edited on the slide or in Form View.</summary>
    private bool BuildAnswerPart(IReadOnlyList<SlideObject> objs)
    {
        var slide = Slide;
        // Without a slide or a selection there is no heading.
        if (slide is null || objs.Count == 0)
        {
            return false;
        }
        // Every object must have an owning question; a single object without one removes the
        // heading for the whole selection.
        var owners = objs.Select(o => AnswerObjects.OwnerOf(slide, o)).ToList();
        if (owners.Any(o => o is null))
        {
            return false;
        }
        var owner = owners[0]!;
        // The heading quotes the first object's question. Roles are de-duplicated, so two parts
        // with the same role still show one role name.
        var roles = objs.Select(o => AnswerRoles.Describe(o.AnswerOf!.Role)).Distinct().ToList();
        // Prompts longer than 60 characters are cut to 60 and followed by an ellipsis.
        Section("Answer part", "answer").Add(new HeadingEditor(
            roles.Count == 1 ? roles[0] : $"{objs.Count} answer parts",
            $"Part of the question \"{(owner.Prompt.Length > 60 ? owner.Prompt[..60] + "…" : owner.Prompt)}\". Move, size and format it here or on the slide; its text and the lists are the question's content (Form View)."));
        return true;
    }

    /// <summary>
    /// Offers every ShapeKind value; all selected objects are cast to ShapeObject.
    /// </summary>
    private void BuildShape(IReadOnlyList<SlideObject> objs) =>
        Section("Shape", "shape").Add(new ChoiceEditor("Shape", ChoiceEditor.EnumOptions<ShapeKind>(),
            () => objs.Select(o => (object)((ShapeObject)o).Shape).ToList(),
            v => SetPlain(objs, o => o, "Shape", (ShapeKind)v, "Change Shape")));

    /// <summary>
    /// A hotspot's shape, and its freeform outline when it has one.
    /// </summary>
    private void BuildHotspot(IReadOnlyList<SlideObject> objs)
    {
        var hotspots = objs.Cast<HotspotObject>().ToList();
        // A hotspot offers only Rectangle and Ellipse.
        var section = Section("Hotspot", "hotspot").Add(new ChoiceEditor("Shape",
                new[] { new ChoiceOption("Rectangle", ShapeKind.Rectangle, null), new ChoiceOption("Ellipse", ShapeKind.Ellipse, null) },
                () => objs.Select(o => (object)((HotspotObject)o).Shape).ToList(),
                v => SetPlain(objs, o => o, "Shape", (ShapeKind)v, "Change Shape")));
        // The freeform row appears when any selected hotspot has a polygon. Its info counts points
        // only for a single hotspot, and the button sets Polygon to null on every selected object.
        if (hotspots.Any(h => h.Polygon is not null))
        {
            section.Add(new ActionEditor("Freeform")
            {
                ReadInfo = () => hotspots.Count == 1 && hotspots[0].Polygon is { } p
                    ? $"Outline with {p.Count} points"
                    : "Freeform outlines",
                Buttons = [new ActionButton("Make rectangular",
                    new RelayCommand(() => SetPlain<IReadOnlyList<HotspotPoint>>(objs, o => o, "Polygon", null, "Remove Freeform Outline")),
                    "Icon.Hotspot", Primary: false)],
                Hint = "The clickable area follows the outline drawn on the slide; Shape applies once it is removed. Insert > Hotspot > Freeform Hotspot draws a new one."
            });
        }
    }

    private void BuildPicture(IReadOnlyList<SlideObject> objs)
    {
        // The source shown is the first object's asset, and choosing one writes AssetId. The
        // numbers after each property give its limits and increment: Color tone spans 4700 to
        // 11200 by 100, and Blur spans 0 to 20 by 0.5.
        var section = Section("Picture", "picture")
            .Add(new AssetEditor("Source",
                () => AssetInfo(((ImageObject)objs[0]).AssetId),
                () => AssetThumbnail(((ImageObject)objs[0]).AssetId),
                new AsyncRelayCommand(() => ChooseAssetAsync(objs, PictureImporter.DialogFilter(true, false), "AssetId", true)),
                null))
            .Add(PlainSlider(objs, "Brightness", "Brightness", -100, 100, 1, "Brightness"))
            .Add(PlainSlider(objs, "Contrast", "Contrast", -100, 100, 1, "Contrast"))
            .Add(PlainSlider(objs, "Saturation %", "Saturation", 0, 400, 1, "Color Saturation"))
            .Add(PlainSlider(objs, "Color tone (K)", "ColorTemperature", 4700, 11200, 100, "Color Tone"))
            .Add(PlainSlider(objs, "Blur", "Blur", 0, 20, 0.5, "Blur"))
            .Add(PlainSlider(objs, "Sharpen", "Sharpen", 0, 100, 1, "Sharpen"))
            .Add(PlainSlider(objs, "Transparency tolerance", "TransparentTolerance", 0, 100, 1, "Transparency Tolerance"))
            .Add(PlainSlider(objs, "Transparency soft edge", "TransparentFeather", 0, 100, 1, "Transparency Soft Edge"))
            .Add(new BoolEditor("Connected area",
                () => objs.Select(o => ((ImageObject)o).TransparentContiguous).ToList(),
                v => SetPlain(objs, o => o, "TransparentContiguous", v,
                    v ? "Connected Area Only" : "Every Matching Pixel"))
            {
                Text = "Connected area only"
            })
            .Add(EnumChoice<MediaFit>(objs, "Scaling", "Fit", m => m switch
            {
                MediaFit.Cover => "Fill (crop)",
                MediaFit.Contain => "Fit",
                MediaFit.Fill => "Stretch",
                _ => "Original size"
            }));
        // The focal point comes last; each of its axes is a whole percentage from 0 to 100.
        section.Add(FocalPair(objs));
    }

    /// <summary>
    /// Where the media stays when it is cropped or letterboxed (X across, Y down), as
    /// offsets from 0 to 100 %.
    /// </summary>
    private PairEditor FocalPair(IReadOnlyList<SlideObject> objs) => new("Focal point %",
        "X", Num(objs, "Focal point X", "FocusX", "%", 1, 0, 100, 0), "Y", Num(objs, "Focal point Y", "FocusY", "%", 1, 0, 100, 0));
}
