/*
 * Converts a rich-text model into a JSON object of paragraphs and runs, groups a slide's triggers
 * into event dispatch buckets, and serializes a single trigger with its conditions and else
 * branches. Text output lists paragraphs and runs in model order, and most optional properties are
 * written only when they differ from a default, so a reader must treat a missing key as that
 * default. BuildEventBuckets relies on BucketKeys to map each trigger event to a bucket name and
 * key list, and BuildTrigger delegates the event, action and condition bodies to other builder
 * methods.
 */
using NortaRo.Core.Model;
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace NortaRo.Publish;

public sealed partial class StoryBuilder
{
    /// <summary>Super/subscript opts inject a &quot;baseline&quot; field.</summary>

    private JsonObject BuildText(RichText t)
    {
        var paras = new JsonArray();
        foreach (var p in t.Paragraphs)
        {
            var runs = new JsonArray();
            foreach (var r in p.Runs)
            {
                // Every run carries text and fontSize; boolean styles are added only when true, so
                // their absence means false.
                var run = new JsonObject { ["text"] = r.Text, ["fontSize"] = R(r.FontSize) };
                Set(run, "fontFamily", r.FontFamily);
                if (r.Bold) run["bold"] = true;
                if (r.Italic) run["italic"] = true;
                if (r.Underline) run["underline"] = true;
                Set(run, "color", r.Color);
                AddLink(run, r);
                if (r.Strikethrough) run["strike"] = true;
                // The baseline key is omitted for TextBaseline.Normal and written only for other
                // values.
                if (r.Baseline != TextBaseline.Normal) run["baseline"] = E(r.Baseline);
                Set(run, "highlight", r.Highlight);
                if (r.Shadow) run["shadow"] = true;
                Set(run, "outline", r.OutlineColor);
                // The test uses OutlineWidth but the emitted value is EffectiveOutlineWidth, so an
                // outline colour with a zero or negative width yields an outline with no
                // outlineWidth key.
                if (r.OutlineColor != null && r.OutlineWidth > 0) run["outlineWidth"] = R(r.EffectiveOutlineWidth);
                Set(run, "glow", r.GlowColor);
                // Any non-null glow colour also writes glowSize, whatever the size value is.
                if (r.GlowColor != null) run["glowSize"] = R(r.EffectiveGlowSize);
                if (r.CharacterSpacing != 0) run["spacing"] = R(r.CharacterSpacing);
                if (r.AllCaps) run["caps"] = true;
                // The language is normalized first, and a null result or the code "zxx" in any
                // letter case is left out. "zxx" is the ISO 639 code for no linguistic content.
                var lang = Core.Localization.LanguageCatalog.Normalize(r.Language);
                if (lang != null && !lang.Equals("zxx", StringComparison.OrdinalIgnoreCase))
                    run["lang"] = lang;
                runs.Add(run);
            }
            // Every paragraph carries align, lineHeight and runs; the remaining spacing keys are
            // written only when non-zero.
            var pn = new JsonObject { ["align"] = E(p.Align), ["lineHeight"] = R(p.LineHeight), ["runs"] = runs };
            // Exact line spacing is written only when it is set and positive, so null, zero or
            // negative values are dropped.
            if (p.LineSpacingExact is { } le && le > 0) pn["lineExact"] = R(le);
            if (p.SpaceBefore != 0) pn["spaceBefore"] = R(p.SpaceBefore);
            if (p.SpaceAfter != 0) pn["spaceAfter"] = R(p.SpaceAfter);
            if (p.IndentLeft != 0) pn["indent"] = R(p.IndentLeft);
            if (p.FirstLineIndent != 0) pn["firstIndent"] = R(p.FirstLineIndent);
            // List properties are emitted only for list paragraphs, so list settings left on a
            // ListStyle.None paragraph never reach the output.
            if (p.List != ListStyle.None)
            {
                pn["list"] = E(p.List);
                if (p.ListLevel > 0) pn["level"] = p.ListLevel;
                // listSize is written only when it is positive and not 100 within 1e-9. For
                // example, 100.0 is skipped, 80 is written, and 0 or -5 are skipped.
                if (Math.Abs(p.ListSize - 100.0) > 1e-9 && p.ListSize > 0) pn["listSize"] = R(p.ListSize);
                Set(pn, "listColor", p.ListColor);
                Set(pn, "listSymbol", p.ListSymbol);
                // only bullets get a picture — numbered formats ignore it.
                if (p.ListPicture is { } lp && !IsNumberedList(p.List) && AssetUrl(lp, "picture bullet") is { } lpUrl)
                    pn["listPicture"] = lpUrl;
                // Only a start of 1 is omitted; any other value, including 0 or negatives, is
                // written.
                if (p.ListStart != 1) pn["listStart"] = p.ListStart;
                if (p.ListNumberFormat is { } lf && lf != ListNumberFormat.Period) pn["numFormat"] = E(lf);
            }
            if (p.TabStops is { Count: > 0 } tabs)
            {
                var ta = new JsonArray();
                // Tab stops are sorted by ascending position. OrderBy is stable, so stops at equal
                // positions keep their model order, and duplicates are kept.
                foreach (var ts in tabs.OrderBy(s => s.Position)) ta.Add(new JsonObject { ["pos"] = R(ts.Position), ["align"] = E(ts.Align) });
                pn["tabs"] = ta;
            }
            paras.Add(pn);
        }
        // The padding array is always ordered left, top, right, bottom.
        var n = new JsonObject
        {
            ["valign"] = E(t.VerticalAlign),
            ["padding"] = new JsonArray(R(t.Padding.Left), R(t.Padding.Top), R(t.Padding.Right), R(t.Padding.Bottom)),
            ["paras"] = paras
        };
        if (t.Direction != TextDirection.Horizontal) n["direction"] = E(t.Direction);
        // Columns and the column gap are written together, and only when there is more than one
        // effective column.
        if (t.EffectiveColumns > 1) { n["columns"] = t.EffectiveColumns; n["columnGap"] = R(t.EffectiveColumnSpacing); }
        if (t.Hyphenate) n["hyphens"] = true;
        if (t.ShrinkOnOverflow) n["shrink"] = true;
        // author override: "rtl" force / "ltr" suppress; Auto (per-run).
        if (t.ReadingDirection != TextReadingDirection.Auto)
            n["dir"] = t.ReadingDirection == TextReadingDirection.RightToLeft ? "rtl" : "ltr";
        return n;
    }
    /// <summary>
    /// Produces { event: { key: [triggerIds] } } across every layer of the slide. Ids are appended
    /// in layer order, then trigger order. An unsupported event throws from BucketKeys and aborts
    /// the whole build.
    /// </summary>
    public static JsonObject BuildEventBuckets(Slide slide)
    {
        var b = new JsonObject();
        foreach (var layer in slide.AllLayers())
            foreach (var t in layer.Triggers)
            {
                var (ev, ks) = BucketKeys(t.Event, layer, slide);
                // The type test also handles a missing entry, so each event bucket is created on
                // first use.
                if (b[ev] is not JsonObject x) b[ev] = x = new JsonObject();
                // Distinct keeps one trigger id from being listed twice under the same key when an
                // event reports repeated ids. Different triggers still share a key's array.
                foreach (var k in ks.Distinct())
                {
                    if (x[k] is not JsonArray arr) x[k] = arr = new JsonArray();
                    arr.Add(t.Id);
                }
            }
        return b;
    }

    /// <summary>Returns the player dispatch bucket and its keys (&quot;*&quot; for any).</summary>
    private static (string ev, string[] keys) BucketKeys(TriggerEvent e, Layer owner, Slide slide)
    {
        // S wraps one key in a single-element array, so every case returns a key array.
        static string[] S(string key) => new[] { key };
        // Layer-relative events resolve their key through LayerKey, and timer-style events use the
        // owning layer's id. Events without a target use "*", as does InteractionSubmitted when
        // its ObjectId is null. StateChange may yield several keys.
        return e switch
        {
            TimelineStartsEvent v => ("timelineStarts", S(LayerKey(v.TargetId, owner, slide))),
            TimelineEndsEvent v => ("timelineEnds", S(LayerKey(v.TargetId, owner, slide))),
            TimeReachedEvent => ("timeReached", S(owner.Id)),
            ClickEvent v => ("click", S(v.ObjectId)),
            HoverEvent v => ("hover", S(v.ObjectId)),
            StateChangeEvent v => ("stateChange", v.AllObjectIds().ToArray()),
            VariableChangeEvent v => ("variableChange", S(v.VariableName)),
            MediaCompletesEvent v => ("mediaCompletes", S(v.ObjectId)),
            SliderChangedEvent v => ("sliderChanged", S(v.ObjectId)),
            ChoiceSelectionEvent v => ("choiceSelection", S(v.ObjectId)),
            InteractionSubmittedEvent v => ("interactionSubmitted", S(v.ObjectId ?? "*")),
            MediaCuePointReachedEvent v => ("mediaCuePointReached", S(v.CuePointId)),
            KeyPressEvent => ("keyPress", S("*")),
            DoubleClickEvent v => ("doubleClick", S(v.ObjectId)),
            RightClickEvent v => ("rightClick", S(v.ObjectId)),
            MouseDownEvent v => ("mouseDown", S(v.ObjectId)),
            MouseUpEvent v => ("mouseUp", S(v.ObjectId)),
            FocusGainedEvent v => ("focusGained", S(v.ObjectId)),
            FocusLostEvent v => ("focusLost", S(v.ObjectId)),
            SwipeEvent => ("swipe", S("*")), RepeatTimerEvent => ("repeatTimer", S(owner.Id)),
            TimerEndsEvent v => ("timerEnds", S(v.ObjectId)),
            MediaChangedEvent v => ("mediaChanged", S(v.ObjectId)),
            ClickOutsideEvent => ("clickOutside", S("*")),
            AnimationCompletedEvent v => ("animationCompleted", S(v.ObjectId)),
            CourseCompletionChangedEvent => ("courseCompletionChanged", S("*")),
            TextEnteredEvent v => ("textEntered", S(v.ObjectId)),
            PanoramaHotspotEvent v => ("panoramaHotspot", S(v.ObjectId)),
            SlideLeaveEvent => ("slideLeave", S(slide.Id)),
            LayerVisibilityEvent v => ("layerVisibility", S(LayerKey(v.LayerId, owner, slide))),
            LightboxClosedEvent => ("lightboxClosed", S("*")),
            PlayerButtonClickEvent v => ("playerButtonClick", S(E(v.Button))),
            BreakpointChangedEvent => ("breakpointChanged", S("*")),
            OrientationChangedEvent => ("orientationChanged", S("*")),
            CuePointReachedEvent v => ("cuePointReached", S(v.CuePointId)),
            DropEvent v => ("drop", S(v.ObjectId)),
            DragOverEvent v => ("dragOver", S(v.ObjectId)),
            DragStartEvent v => ("dragStart", S(v.ObjectId)),
            IntersectEvent v => ("intersect", S(v.ObjectId)),
            ObjectOnSlideEvent v => ("objectOnSlide", S(v.ObjectId)),
            _ => throw new NotSupportedException("Trigger event '" + e.GetType().Name + "' is not supported by the publisher.")
        };
    }

    /// <summary>
    /// id, enabled, event, action and conditions are always present; conditions becomes an empty
    /// array when the trigger has none.
    /// </summary>
    public static JsonObject BuildTrigger(Trigger t)
    {
        var o = new JsonObject
        {
            ["id"] = t.Id,
            ["enabled"] = t.Enabled,
            ["event"] = BuildEvent(t.Event),
            ["action"] = BuildAction(t.Action),
            ["conditions"] = new JsonArray(t.Conditions.Select(c => BuildCondition(c) as JsonNode).ToArray())
        };
        // Else actions and else-if branches are serialized only when the trigger has conditions,
        // so on an unconditional trigger they are dropped.
        if (t.ElseActions.Count > 0 && t.Conditions.Count > 0)
            o["elseActions"] = new JsonArray(t.ElseActions.Select(a => BuildAction(a) as JsonNode).ToArray());
        if (t.ElseIfs.Count > 0 && t.Conditions.Count > 0)
        {
            var arr = new JsonArray();
            // Each else-if branch is written in model order as its own conditions and actions
            // pair.
            foreach (var b in t.ElseIfs)
                arr.Add(new JsonObject
                {
                    ["conditions"] = new JsonArray(b.Conditions.Select(c => BuildCondition(c) as JsonNode).ToArray()),
                    ["actions"] = new JsonArray(b.Actions.Select(a => BuildAction(a) as JsonNode).ToArray())
                });
            o["elseIfs"] = arr;
        }
        return o;
    }
}
