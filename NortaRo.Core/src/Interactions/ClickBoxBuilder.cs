using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>A click-and-reveal box: retries counted in a variable, with its own hidden success/failure layers.</summary>
public static class ClickBoxBuilder
{
    public const double DefaultWidth = 160, DefaultHeight = 100;

    /// <summary>The built-in layers' caption names, used to find the caption texts again.</summary>
    public const string SuccessCaptionName = "Success Caption";
    public const string FailureCaptionName = "Failure Caption";
    // Fill and text colours of the captions.
    private const string SuccessFill = "#DCFCE7", SuccessColor = "#14532D";
    private const string FailureFill = "#FEE2E2", FailureColor = "#7F1D1D";

    // Size of a caption on a slide that is not responsive, placed near the slide's bottom.
    private const double CaptionWidth = 360, CaptionHeight = 64;

    /// <summary>How long a caption layer lasts, in seconds.</summary>
    private const double LayerSeconds = 2;

    /// <summary>
    /// Builds a clickable box for <paramref name="slide"/> with its triggers on <paramref name="layer"/>: a hotspot, a numeric
    /// variable counting misses (reset when the timeline starts), and two hidden caption layers carrying
    /// <paramref name="options"/>' texts — the success caption shown on a click, the failure caption on each miss, plus the
    /// at-the-limit triggers. Returned commands only — nothing applied to the project; the box is on the returned result.
    /// </summary>
    public static ClickBox Create(Project project, Slide slide, Layer layer, ClickBoxOptions? options = null)
    {
        options ??= new ClickBoxOptions();
        string name = ObjectKinds.NextName("Click Box", slide.AllObjects());
        var box = ObjectKinds.Create<HotspotObject>(name);
        box.Width = DefaultWidth; box.Height = DefaultHeight;
        box.Accessibility.AltText = name;

        // The counter name comes from the box name with non-alphanumerics dropped, e.g. "Click Box
        // 2" gives "ClickBox2Tries".
        string varName = TriesName(project, name);
        var variable = Variable.Create(varName, VariableType.Number, VarValue.FromNumber(0));
        variable.Description = $"Missed clicks of {name}";

        var success = CaptionLayer(project, slide, name + " Success", SuccessCaptionName, options.SuccessText, SuccessFill, SuccessColor);
        var failure = CaptionLayer(project, slide, name + " Failure", FailureCaptionName, options.FailureText, FailureFill, FailureColor);
        if (options.SuccessGoesNext)
            success.Triggers.Add(Trigger.Create(new NextSlideAction(), new TimelineEndsEvent()));
        // Misses are counted and the failure caption shown only while the box is not Disabled, so
        // misses after a success or at the limit change nothing.
        var notDone = new ObjectStateCondition { ObjectId = box.Id, StateName = "Disabled", Negate = true };
        var clicked = new ClickEvent { ObjectId = box.Id };
        var missed = new ClickOutsideEvent { ObjectIds = [box.Id] };
        var triggers = new List<Trigger>
        {
            Trigger.Create(new AdjustVariableAction { VariableName = varName, Value = ValueOperand.Literal(VarValue.FromNumber(0)) }, new TimelineStartsEvent()),
            Trigger.Create(new HideLayerAction { LayerId = failure.Id }, clicked),
            Trigger.Create(new ShowLayerAction { LayerId = success.Id }, clicked),
            Trigger.Create(new ChangeStateAction { ObjectId = box.Id, StateName = "Disabled" }, clicked),
            Trigger.Create(new AdjustVariableAction { VariableName = varName, Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) }, missed, notDone),
            Trigger.Create(new ShowLayerAction { LayerId = failure.Id }, missed, notDone),
        };
        triggers.AddRange(LimitTriggers(box.Id, varName, options));
        // The shared folder name groups the triggers, and Update reuses it when it rebuilds the
        // limit block.
        foreach (Trigger t in triggers) t.Folder = name;

        // One composite command, so the variable, both layers and every trigger are inserted, and
        // undone, as a unit.
        IModelCommand cmd = new CompositeCommand($"Insert {name}",
        [
            ModelCommands.AddVariable(project, variable),
            ModelCommands.AddLayer(slide, success),
            ModelCommands.AddLayer(slide, failure),
            .. triggers.Select(t => ModelCommands.AddTrigger(layer, t)),
        ]);
        return new ClickBox(box, success, failure, variable, triggers, cmd);
    }

    /// <summary>
    /// The at-the-limit triggers: once the miss count reaches the limit, a miss does the chosen thing (next slide or jump)
    /// and disables the box. None when the limit is 0 or less.
    /// </summary>
    private static List<Trigger> LimitTriggers(string boxId, string varName, ClickBoxOptions options)
    {
        TriggerCondition AtLimit() => new VariableCondition
        {
            VariableName = varName, Operator = CompareOperator.GreaterOrEqual,
            Value = ValueOperand.Literal(VarValue.FromNumber(options.Attempts)),
        };
        TriggerCondition NotDone() => new ObjectStateCondition { ObjectId = boxId, StateName = "Disabled", Negate = true };
        TriggerEvent Outside() => new ClickOutsideEvent { ObjectIds = [boxId] };

        var triggers = new List<Trigger>();
        // A limit of 0 or less means unlimited tries, so no limit triggers are made, not even the
        // disable.
        if (options.Attempts <= 0) return triggers;
        // A jump with no slide id falls back to staying put, yet the disable trigger is still
        // added.
        TriggerAction? after = options.AfterLastTry switch
        {
            ClickBoxAfterLastTry.NextSlide => new NextSlideAction(),
            ClickBoxAfterLastTry.JumpToSlide when !string.IsNullOrEmpty(options.LastTrySlideId) => new JumpToSlideAction { SlideId = options.LastTrySlideId! },
            _ => null, // stay on the slide
        };
        if (after is not null)
            triggers.Add(Trigger.Create(after, Outside(), [AtLimit(), NotDone()]));
        // The disable trigger comes after the destination trigger. Both carry NotDone, and the
        // disable is what stops later misses from firing again.
        triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = boxId, StateName = "Disabled" }, Outside(), [AtLimit(), NotDone()]));
        return triggers;
    }

    /// <summary>The parts of an existing click box: its layer, its caption layers, its counter's variable, and its own triggers.</summary>
    private sealed record Parts(Layer Host, Layer Success, Layer Failure, string VarName, List<Trigger> Limit, Trigger? SuccessNext);

    /// <summary>Reads <paramref name="box"/>'s parts out of <paramref name="slide"/>'s triggers.</summary>
    private static Parts? Find(Slide slide, HotspotObject box)
    {
        var layers = slide.AllLayers().ToList();
        foreach (Layer layer in layers)
        {
            Layer? success = null, failure = null;
            string? varName = null;
            var limit = new List<Trigger>();
            foreach (Trigger t in layer.Triggers)
            {
                // Only a miss event watching exactly this box counts, so triggers shared with
                // other objects are never taken as this box's parts.
                bool missed = t.Event is ClickOutsideEvent o && o.ObjectIds.Count == 1 && o.ObjectIds[0] == box.Id;
                if (t.Event is ClickEvent c && c.ObjectId == box.Id && t.Action is ShowLayerAction sl)
                    success ??= layers.FirstOrDefault(l => l.Id == sl.LayerId);
                else if (missed && t.Action is ShowLayerAction fl)
                    failure ??= layers.FirstOrDefault(l => l.Id == fl.LayerId);
                else if (missed && t.Action is AdjustVariableAction { Operation: VariableOperation.Add } add)
                    varName ??= add.VariableName;
                // A limit trigger is recognised only by shape: a single-box miss event, some
                // variable condition, and a next, jump or disable action. Any such trigger counts,
                // whichever variable it tests.
                if (missed && t.Conditions.OfType<VariableCondition>().Any()
                    && t.Action is NextSlideAction or JumpToSlideAction or ChangeStateAction { StateName: "Disabled" })
                    limit.Add(t);
            }
            // A layer qualifies only when it holds all three: the success show, the failure show
            // and the counter add. Otherwise the search moves on to the next layer.
            if (success is null || failure is null || varName is null) continue;
            // The success caption's own forward trigger, when end-on-success is on.
            Trigger? successNext = success.Triggers.FirstOrDefault(t => t.Action is NextSlideAction && t.Event is TimelineEndsEvent);
            return new Parts(layer, success, failure, varName, limit, successNext);
        }
        return null;
    }

    /// <summary>Whether <paramref name="obj"/> is the hotspot of a click box built (or read back) here.</summary>
    public static bool IsClickBox(Slide slide, SlideObject obj)
        => obj is HotspotObject box && Find(slide, box) is not null;

    /// <summary>
    /// The settings <paramref name="box"/>'s parts currently mean (its limit off the comparison to its counter, its
    /// after-the-limit destination off those triggers), or null when the box has no parts. Without such a comparison the
    /// limit reads back as 0: stay put.
    /// </summary>
    public static ClickBoxOptions? ReadOptions(Slide slide, HotspotObject box)
    {
        Parts? parts = Find(slide, box);
        if (parts is null) return null;
        var options = new ClickBoxOptions
        {
            SuccessText = Caption(parts.Success, SuccessCaptionName)?.Text?.PlainText ?? "",
            FailureText = Caption(parts.Failure, FailureCaptionName)?.Text?.PlainText ?? "",
            SuccessGoesNext = parts.SuccessNext is not null,
            Attempts = 0,
            AfterLastTry = ClickBoxAfterLastTry.StayOnSlide,
        };
        foreach (Trigger t in parts.Limit)
        {
            // With several limit triggers the highest literal wins, rounded to a whole count; a
            // test on another variable or a non-number literal leaves Attempts unchanged.
            if (t.Conditions.OfType<VariableCondition>().FirstOrDefault(c => c.VariableName == parts.VarName)?.Value?.LiteralValue is { Type: VariableType.Number } operand)
                options.Attempts = Math.Max(options.Attempts, (int)Math.Round(operand.NumberValue));
            // The last next or jump trigger in the host's order sets the destination; the disable
            // trigger leaves it as it stands.
            if (t.Action is NextSlideAction) options.AfterLastTry = ClickBoxAfterLastTry.NextSlide;
            else if (t.Action is JumpToSlideAction jump) { options.AfterLastTry = ClickBoxAfterLastTry.JumpToSlide; options.LastTrySlideId = jump.SlideId; }
        }
        return options;
    }

    /// <summary>
    /// An undoable command applying <paramref name="options"/> to <paramref name="box"/>'s parts in <paramref name="slide"/> — the
    /// caption texts, the success layer's forward trigger, the limit and its destination (when this differs from what the
    /// triggers mean: remove and give the new set) — or null when there are no parts or nothing differs.
    /// </summary>
    public static IModelCommand? Update(Slide slide, HotspotObject box, ClickBoxOptions options)
    {
        // Both reads are needed: Find gives the parts to edit, ReadOptions gives the settings they
        // mean now, so only fields that differ produce commands.
        if (Find(slide, box) is not { } parts || ReadOptions(slide, box) is not { } current) return null;
        var commands = new List<IModelCommand>();

        foreach ((Layer layer, string name, string text, string existing) in new[]
        {
            (parts.Success, SuccessCaptionName, options.SuccessText, current.SuccessText),
            (parts.Failure, FailureCaptionName, options.FailureText, current.FailureText),
        })
        {
            if (text == existing) continue;
            if (Caption(layer, name) is { } caption)
                commands.Add(ModelCommands.SetText(caption, caption.Text?.WithPlainText(text)
                    ?? RichText.FromPlain(text, 22, true, null, TextAlign.Left, null, VerticalTextAlign.Top)));
        }

        if (options.SuccessGoesNext && parts.SuccessNext is null)
            commands.Add(ModelCommands.AddTrigger(parts.Success, Trigger.Create(new NextSlideAction(), new TimelineEndsEvent())));
        else if (!options.SuccessGoesNext && parts.SuccessNext is { } existing)
            commands.Add(ModelCommands.RemoveTrigger(parts.Success, existing));

        // Negative limits are treated as 0, matching how LimitTriggers treats them.
        int attempts = Math.Max(0, options.Attempts);
        // The limit block is rebuilt when the limit changes, or, with a limit above 0, when the
        // destination or jump target changes; with a limit of 0 the destination is ignored, since
        // no limit triggers exist to carry it.
        if (attempts != current.Attempts || attempts > 0 && (options.AfterLastTry != current.AfterLastTry || options.AfterLastTry == ClickBoxAfterLastTry.JumpToSlide && options.LastTrySlideId != current.LastTrySlideId))
        {
            // The limit block takes the old triggers' place and folder in the host (else the folder of the box's miss triggers).
            int at = parts.Limit.Count > 0 ? parts.Host.Triggers.IndexOf(parts.Limit[0]) : -1;
            string? folder = parts.Limit.FirstOrDefault()?.Folder
                ?? parts.Host.Triggers.FirstOrDefault(t => t.Event is ClickOutsideEvent o && o.ObjectIds.Contains(box.Id))?.Folder;
            foreach (Trigger t in parts.Limit)
                commands.Add(ModelCommands.RemoveTrigger(parts.Host, t));
            List<Trigger> replacements = LimitTriggers(box.Id, parts.VarName, options);
            for (int i = 0; i < replacements.Count; i++)
            {
                replacements[i].Folder = folder;
                commands.Add(ModelCommands.AddTrigger(parts.Host, replacements[i], at < 0 ? -1 : at + i));
            }
        }

        return commands.Count == 0 ? null : new CompositeCommand($"Click Box Options ({box.Name})", commands);
    }

    /// <summary>The caption inside <paramref name="layer"/>: named, else the first text in it.</summary>
    private static TextBoxObject? Caption(Layer layer, string name)
        => layer.AllObjects().OfType<TextBoxObject>().FirstOrDefault(t => t.Name == name)
            ?? layer.AllObjects().OfType<TextBoxObject>().FirstOrDefault();

    /// <summary>"Tries" off the box's name, else when that name's in use or invalid: "ClickBox1Tries", "ClickBox2Tries", ….</summary>
    private static string TriesName(Project project, string boxName)
    {
        // Case-insensitive, so "clickbox1tries" already in use blocks "ClickBox1Tries".
        var names = project.Variables.Select(v => v.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        string derived = new(boxName.Where(char.IsLetterOrDigit).ToArray());
        string candidate = derived + "Tries";
        if (!names.Contains(candidate) && Variable.IsValidName(candidate)) return candidate;
        // No upper bound; this ends at the first free number.
        for (int n = 1; ; n++)
            if (!names.Contains($"ClickBox{n}Tries")) return $"ClickBox{n}Tries";
    }

    /// <summary>A hidden caption layer over <paramref name="slide"/>: a text box near the bottom, lasting <see cref="LayerSeconds"/>.</summary>
    private static Layer CaptionLayer(Project project, Slide slide, string layerName, string captionName, string text, string fill, string color)
    {
        var layer = slide.CreateLayer(layerName);
        // The slide's own objects stay visible under the caption, including the box itself.
        layer.HideBaseObjects = false;
        layer.Duration = LayerSeconds;
        // On a responsive slide the caption is a feedback text in the layer's responsive root, shown as a dialog.
        if (slide.Mode == SlideLayoutMode.Responsive && layer.ResponsiveRoot is { } root)
        {
            layer.Presentation = LayerPresentation.Dialog;
            var caption = ResponsiveQuestionLayout.FeedbackText(text, fill, color);
            caption.Name = captionName;
            root.Children.Add(caption);
            // The responsive path returns early, so the fixed size and position below apply only
            // to slides that are not responsive.
            return layer;
        }
        layer.Objects.Add(new TextBoxObject
        {
            Name = captionName, Width = CaptionWidth, Height = CaptionHeight, CornerRadius = 8,
            Fill = fill,
            X = Math.Round((project.SlideWidth - CaptionWidth) / 2), Y = Math.Max(0, project.SlideHeight - CaptionHeight - 48),
            Text = RichText.FromPlain(text, 22, true, color, TextAlign.Left, null, VerticalTextAlign.Top),
        });
        return layer;
    }
}
