/*
 * Converts model slides into the JSON the published player reads. BuildSlide writes slide-level
 * fields and then walks each layer through BuildLayer, which builds every object through
 * BuildObject; containers recurse through BuildChildren. Most optional fields are written only
 * when they differ from a default, so a missing key means the default. BuildSlide must run before
 * its objects are built, because it sets _slideObjects and _slide, which BuildObject reads for
 * state owners and heading levels. BuildLayer likewise sets _layerDuration first, and
 * BuildChildren swaps _fixedLayout so nested containers can reuse their parent's layout.
 */
using System;
using System.Collections.Generic;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Interactions;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Runtime;
using NortaRo.Core.Theming;
using NortaRo.Layout;
using System.Text.Json.Nodes;
using System.Linq;

namespace NortaRo.Publish;
public sealed partial class StoryBuilder
{
    private JsonObject BuildSlide(NortaRo.Core.Model.Slide slide, NortaRo.Core.Model.Scene scene)
    {
        // Cached for this slide so that BuildObject can resolve state owners and heading levels
        // against all of the slide's objects, not only the current layer's.
        _slideObjects = slide.AllObjects().ToList();
        _slide = slide;
        var j = new JsonObject
        {
            ["id"] = slide.Id,
            ["sceneId"] = scene.Id,
            ["name"] = slide.Name,
            ["mode"] = E(slide.Mode),
            ["advance"] = E(slide.Advance),
            ["showInMenu"] = slide.ShowInMenu && !slide.Hidden,
        };
        if (slide.Hidden) j["hidden"] = true;
        // Collects the player nav buttons that this slide does not use built-in. The key is
        // omitted when the list is empty.
        var no = PlayerTriggers.NavButtons.Where(b => !PlayerTriggers.UsesBuiltIn(slide, b))
            .Select(b => JsonValue.Create(E(b)) as JsonNode).ToArray();
        if (no.Length > 0) j["noDefaultNav"] = new JsonArray(no);
        Set(j, "background", slide.Background);
        Set(j, "transcript", slide.Transcript);
        AddSlideExtras(j, slide);
        // themeId is written only when the slide's layout exists and the project uses more than
        // one theme. Otherwise the key is omitted.
        if (_project.FindLayout(slide.LayoutId) is not null && ThemeCssGenerator.UsedThemes(_project).Count > 1)
        {
            j["themeId"] = ProjectThemes.ThemeFor(_project, slide).Id;
        }
        var bgUrl = AssetUrl(slide.BackgroundAssetId, $"slide '{slide.Name}' background");
        if (bgUrl is not null) j["backgroundUrl"] = bgUrl;
        // A Fade transition writes no transition object at all. Direction is added only when it is
        // not None and sits at or before FromBottomRight in enum order, so later enum values are
        // dropped.
        if (slide.Transition.Kind != TransitionKind.Fade)
        {
            j["transition"] = new JsonObject
            {
                ["kind"] = E(slide.Transition.Kind),
                ["duration"] = R(slide.Transition.Duration)
            };
            if (slide.Transition.Direction != NortaRo.Core.Model.AnimationDirection.None &&
                slide.Transition.Direction <= NortaRo.Core.Model.AnimationDirection.FromBottomRight)
            {
                j["transition"]!["direction"] = E(slide.Transition.Direction);
            }
        }
        // The responsive flag is passed down to every layer and object, where it suppresses fixed
        // x/y/width/height output.
        bool responsive = slide.Mode == SlideLayoutMode.Responsive;
        if (responsive) j["heightMode"] = E(slide.HeightMode);
        var ui = BuildSlideUi(slide);
        if (ui is not null) j["ui"] = ui;
        var po = slide.PlayerOptions;
        // nextGate is omitted when PlayerOptions is null or set to Always. AfterTimelineAndLayers
        // maps to "layers", and any other value maps to "timeline".
        if (po is { NextEnabled: not NextGate.Always })
            j["nextGate"] = po.NextEnabled == NextGate.AfterTimelineAndLayers ? "layers" : "timeline";
        var layers = new JsonArray();
        foreach (var layer in slide.AllLayers())
            layers.Add(BuildLayer(layer, responsive));
        j["layers"] = layers;
        if (slide.Draw is { } draw) j["draw"] = BuildDraw(draw);
        j["events"] = BuildEventBuckets(slide);
        return j;
    }
    private JsonObject BuildLayer(NortaRo.Core.Model.Layer layer, bool responsive)
    {
        var j = new JsonObject
        {
            ["id"] = layer.Id,
            ["name"] = layer.Name,
            ["isBase"] = layer.IsBase,
            ["duration"] = R(layer.Duration),
            ["revisit"] = layer.Revisit switch
            {
                LayerRevisit.ResumeSavedState => "resume",
                LayerRevisit.Automatic => "auto",
                _ => "reset",
            },
        };
        if (layer.HideOtherLayers) j["hideOtherLayers"] = true;
        if (layer.HideBaseObjects) j["hideBaseObjects"] = true;
        if (LayerSemantics.PausesBase(layer)) j["pauseBaseTimeline"] = true;
        if (layer.IsModal) j["preventBaseClicks"] = true;
        if (layer.Presentation == LayerPresentation.Dialog) j["presentation"] = "dialog";
        if (!layer.DimBackground) j["dim"] = false;
        // Base layers never get a background or a seek flag. seek=false is written only for a
        // non-base layer whose seekbar does not scrub it.
        if (!layer.IsBase) Set(j, "background", FillJson(layer.Background, $"layer '{layer.Name}' background"));
        if (!layer.IsBase && !layer.SeekbarScrubsLayer) j["seek"] = false;
        if (layer.HideAtEnd) j["hideAtEnd"] = true;
        if (layer.TopMost) j["topMost"] = true;
        if (layer.HideBaseDuringExtendedTime) j["hideBaseDuringExtendedTime"] = true;
        if (!string.IsNullOrEmpty(layer.LabeledById)) j["labeledById"] = layer.LabeledById;
        if (!string.IsNullOrEmpty(layer.DescribedById)) j["describedById"] = layer.DescribedById;
        // Cue points are sorted by their rounded time. OrderBy is stable, so cue points with equal
        // times keep their authored order.
        if (layer.CuePoints.Count > 0)
            j["cuePoints"] = new JsonArray(layer.CuePoints
                .Select(c => (JsonNode)new JsonObject { ["id"] = c.Id, ["name"] = c.Name, ["time"] = R(c.Time) })
                .OrderBy(n => n["time"]!.GetValue<double>()).ToArray());
        // Set before this layer's objects are built and not restored afterwards, so it holds the
        // last layer's duration once the slide is done.
        _layerDuration = layer.Duration;
        var objects = new JsonArray();
        foreach (var o in layer.Objects) objects.Add(BuildObject(o, responsive));
        j["objects"] = objects;
        var triggers = new JsonArray();
        // In preview builds, each built trigger is passed through WithTraceText along with the
        // source trigger and project.
        foreach (var t in layer.Triggers)
            triggers.Add(_options.IsPreview ? WithTraceText(BuildTrigger(t), t, _project) : BuildTrigger(t));
        j["triggers"] = triggers;
        return j;
    }
    private JsonObject BuildObject(NortaRo.Core.Model.SlideObject o, bool responsive)
    {
        var j = new JsonObject
        {
            ["id"] = o.Id,
            ["kind"] = o.Kind,
            ["name"] = o.Name,
        };
        // In responsive mode, position, size, hidden and fitText are left out here. For fixed-mode
        // containers, BuildChildren overwrites x/y/width/height with laid-out values.
        if (!responsive)
        {
            j["x"] = R(o.X);
            j["y"] = R(o.Y);
            j["width"] = R(o.Width);
            j["height"] = R(o.Height);
            if (o.Hidden) j["hidden"] = true;
            if (o.Text is not null && TextAutoFit.ResizesToFit(o)) j["fitText"] = true;
        }
        if (o.Rotation != 0) j["rotation"] = R(o.Rotation);
        // Opacity is written only below 1, and strokeWidth and cornerRadius only above 0, so 1 and
        // 0 are the implied defaults.
        if (o.Opacity < 1) j["opacity"] = R(o.Opacity);
        Set(j, "fill", FillJson(o.Fill, $"{o.Kind} '{o.Name}' fill"));
        Set(j, "stroke", o.Stroke);
        if (o.StrokeWidth > 0) j["strokeWidth"] = R(o.StrokeWidth);
        if (o.CornerRadius > 0) j["cornerRadius"] = R(o.CornerRadius);
        if (o.FontScale != 1.0) j["fontScale"] = R(o.FontScale);
        if (o.StrokeDash != StrokeDash.Solid) j["strokeDash"] = E(o.StrokeDash);
        if (o.FlipH) j["flipH"] = true;
        if (o.FlipV) j["flipV"] = true;
        if (o.Cursor is { } cur) j["cursor"] = ObjectCursors.Css(cur);
        if (o.ButtonSet is { } set) j["buttonSet"] = set;
        if (o.Effects is { } fx && fx.Any()) j["effects"] = BuildEffects(fx);
        if (o.Text is not null && o.SupportsText)
        {
            var tj = BuildText(o.Text);
            // Text alignment is added only in fixed mode and only when the object allows it and a
            // CSS value exists.
            if (!responsive && ViewText.CanAlignText(o) && ViewText.Css(o.ParagraphAlign) is { } ta)
            {
                tj["talign"] = ta;
            }
            j["text"] = tj;
        }
        // initialState is omitted for "Normal" in any letter case.
        if (!string.Equals(o.InitialState, "Normal", StringComparison.OrdinalIgnoreCase))
            j["initialState"] = o.InitialState;
        if (o.States.Count > 0)
            j["states"] = new JsonArray(o.States.Select(BuildState).ToArray());
        // The heading level is merged into the accessibility object, and a11y is written only if
        // it ends up with any entries.
        var a11y = BuildAccessibility(o.Accessibility);
        var heading = Headings.LevelOf(_project, _slide, o);
        if (heading > 0)
            a11y["heading"] = heading;
        if (a11y.Count > 0) j["a11y"] = a11y;
        // When this object belongs to another object's state, stateOf names the owner and the
        // state name, which falls back to "Normal" if FindState finds nothing. The timeline then
        // comes from the owner rather than from the object.
        var owner = StateObjects.OwnerOf(o, _slideObjects);
        if (owner is not null)
            j["stateOf"] = new JsonObject
            {
                ["id"] = owner.Id,
                ["state"] = owner.FindState(o.StateOf.State)?.Name ?? "Normal",
            };
        var timeline = BuildTimeline((owner ?? o).Timeline, responsive);
        if (timeline.Count > 0) j["timeline"] = timeline;
        // InteractionJson and then ContentJson get the first chance to write kind-specific fields;
        // if either returns true, the kind writers are skipped. Otherwise the writer is looked up
        // by exact runtime type, and an unregistered type throws NotSupportedException.
        if (InteractionJson.Contribute(j, o)) return j;
        if (ContentJson.Contribute(j, o)) return j;
        if (!s_kindWriters.TryGetValue(o.GetType(), out var write))
            throw new NotSupportedException($"Object kind '{o.Kind}' is not supported by the publisher.");
        write(this, j, o, responsive);
        return j;
    }
    /// <summary>
    /// This is an iterator, so the _fixedLayout swap and restore happen only while the caller
    /// enumerates it. The finally block runs when enumeration ends or the enumerator is disposed.
    /// </summary>
    private IEnumerable<JsonNode> BuildChildren(NortaRo.Core.Model.ContainerObject ct, bool responsive)
    {
        if (responsive)
        {
            // Responsive children are emitted in DOM reading order with no coordinates.
            foreach (var ch in ReadingOrder.DomOrder(ct))
                yield return BuildObject(ch, responsive);
        }
        else
        {
            double ox = 0, oy = 0;
            LayoutResult res;
            // If an enclosing container's layout already contains this container, that layout is
            // reused and child positions are offset by the container's rectangle. For example, a
            // container at (100,50) with a child at (130,70) gives the child x=30, y=20.
            if (_fixedLayout is { } rebase && rebase.Get(ct.Id) is { } cr)
            {
                res = rebase;
                ox = cr.X;
                oy = cr.Y;
            }
            else
            {
                // Otherwise the container is laid out on its own, at its own width with the
                // desktop breakpoint and its height as viewport height. Results are already
                // relative to it, so the offsets stay at 0.
                res = LayoutEngine.ComputeLayout(ct, ct.Width, new LayoutOptions
                {
                    Breakpoint = NortaRo.Core.Model.Breakpoint.Desktop,
                    Settings = _project.Responsive,
                    ViewportHeight = ct.Height,
                });
            }
            // The current layout is published for nested BuildChildren calls and restored
            // afterwards, so sibling containers do not see each other's layouts.
            var previous = _fixedLayout;
            _fixedLayout = res;
            try
            {
                foreach (var ch in ct.Children)
                {
                    var cj = BuildObject(ch, responsive);
                    // A child missing from the layout keeps the coordinates that BuildObject wrote
                    // from the model.
                    if (res.Get(ch.Id) is { } r)
                    {
                        cj["x"] = R(r.X - ox);
                        cj["y"] = R(r.Y - oy);
                        cj["width"] = R(r.Width);
                        cj["height"] = R(r.Height);
                        if (ct.Mode == ContainerMode.Flow && res.Get(ct.Id) is { } box)
                            StatesToPixels(cj, ch, r, box, ct);
                    }
                    yield return cj;
                }
            }
            finally
            {
                _fixedLayout = previous;
            }
        }
    }
    /// <summary>
    /// An authored state's x/y/width/height overrides are percentages of the
    /// container's box; they are retargeted into pixels relative to the child's
    /// laid-out rectangle.
    /// </summary>
    private static void StatesToPixels(JsonObject cj, NortaRo.Core.Model.SlideObject ch,
        LayoutRect r, LayoutRect box, NortaRo.Core.Model.ContainerObject ct)
    {
        if (cj["states"] is not JsonArray states) return;
        // The stroke width counts only when a stroke is set and is not "transparent". The box
        // shrinks by the stroke on each side, clamped at 0.
        var stroke = ct.Stroke is not null && !string.Equals(ct.Stroke, "transparent", StringComparison.OrdinalIgnoreCase) ? ct.StrokeWidth : 0;
        var w = System.Math.Max(0, box.Width - 2 * stroke);
        var h = System.Math.Max(0, box.Height - 2 * stroke);
        // JSON states and model states are paired by index, stopping at the shorter list, and
        // states without a props object are skipped.
        for (int i = 0; i < states.Count && i < ch.States.Count; i++)
        {
            if (states[i]?["props"] is not JsonObject p) continue;
            var o = ch.States[i].Props;
            // For example, with box.X=0, r.X=40, w=200, a state x of 60 and ch.X of 50, the result
            // is 40+200*10/100=60. Width and height convert only for fixed-size children, so pw=50
            // gives 100.
            if (o.X is { } px) p["x"] = R(r.X - box.X + w * (px - ch.X) / 100);
            if (o.Y is { } py) p["y"] = R(r.Y - box.Y + h * (py - ch.Y) / 100);
            if (o.Width is { } pw && ch.WidthMode == SizeMode.Fixed) p["width"] = R(w * pw / 100);
            if (o.Height is { } ph && ch.HeightMode == SizeMode.Fixed) p["height"] = R(h * ph / 100);
        }
    }
    private void AddMedia(JsonObject j, NortaRo.Core.Model.MediaObject m)
    {
        // The asset URL is resolved first. A web video adds its own block but leaves any asset URL
        // in place for mediaUrl.
        string? media = AssetUrl(m.AssetId, $"{m.Kind} '{m.Name}'");
        if (WebVideo.Of(m) is { } wv)
        {
            j["webVideo"] = new JsonObject
            {
                ["provider"] = wv.Provider == WebVideoProvider.YouTube ? "youtube" : "vimeo",
                ["id"] = wv.Id,
                ["src"] = WebVideo.EmbedUrl(wv, m),
            };
        }
        else if (media is null && !string.IsNullOrWhiteSpace(m.Url))
        {
            // Only http(s) references are published - javascript:/data:/relative forms
            // are dropped with a warning so the page itself stays safe.
            if (Uri.TryCreate(m.Url, UriKind.Absolute, out var u) &&
                (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps))
                media = m.Url;
            else
                _warnings.Add($"{m.Kind} '{m.Name}': only http(s) media URLs are published (got '{m.Url}').");
        }
        Set(j, "mediaUrl", media);
        j["autoPlay"] = m.AutoPlay;
        j["loop"] = m.Loop;
        j["showControls"] = m.ShowControls;
        j["muted"] = m.Muted;
        // Volume is written only below 1. MediaJson then adds its fields after these defaults.
        if (m.Volume < 1) j["volume"] = R(m.Volume);
        MediaJson.Write(j, m);
    }
    private static JsonObject BuildEffects(NortaRo.Core.Model.ObjectEffects fx)
    {
        var j = new JsonObject();
        if (fx.Shadow)
            j["shadow"] = new JsonObject
            {
                ["color"] = fx.ShadowColor,
                ["blur"] = R(fx.ShadowBlur),
                ["distance"] = R(fx.ShadowDistance),
                ["angle"] = R(fx.ShadowAngle),
                ["opacity"] = R(fx.ShadowOpacity),
            };
        // The glow is written only when a color is set. softEdges needs a positive value.
        if (fx.GlowColor is { } gc)
            j["glow"] = new JsonObject { ["color"] = gc, ["size"] = R(fx.GlowSize) };
        if (fx.SoftEdges > 0) j["softEdges"] = R(fx.SoftEdges);
        if (fx.Reflection) j["reflection"] = true;
        return j;
    }
    private static void AddQuiz(JsonObject j, NortaRo.Core.Model.QuizQuestionObject q)
    {
        j["questionType"] = E(q.QuestionType);
        j["prompt"] = q.Prompt;
        if (q.PromptBoxId is not null) j["promptOnSlide"] = true;
        if (ChoiceObjects.IsNative(q)) j["choiceObjects"] = true;
        if (q.ReviewFeedback is { } hint) j["reviewFeedback"] = hint;
        if (q.IncorrectPoints != 0) j["incorrectPoints"] = R(q.IncorrectPoints);
        // reportId is written only when CleanReportingId returns a non-null id.
        if (LrsRules.CleanReportingId(q.ReportingId) is { } targetId) j["reportId"] = targetId;
        if (q.SubmitWithPlayer) j["submitWithPlayer"] = true;
        if (!string.IsNullOrWhiteSpace(q.HintText))
        {
            j["hint"] = q.HintText;
            // A hint penalty needs hint text, a positive value and a question that is not
            // effectively a survey.
            if (q.HintPenalty > 0 && !q.IsEffectiveSurvey) j["hintPenalty"] = R(q.HintPenalty);
        }
        j["choices"] = new JsonArray(q.Choices.Select(c => (JsonNode)new JsonObject
        {
            ["id"] = c.Id,
            ["text"] = c.Text,
            ["correct"] = c.IsCorrect,
        }).ToArray());
        // Accepted answers and case sensitivity apply only to the typed-answer question types, and
        // inputObjectId applies only to fill-in questions.
        if (q.QuestionType == QuestionType.FillIn || q.QuestionType == QuestionType.ShortAnswer || q.QuestionType == QuestionType.ShortcutKeys)
        {
            j["acceptedAnswers"] = new JsonArray(q.AcceptedAnswers.Select(a => (JsonNode)a).ToArray());
            j["caseSensitive"] = q.CaseSensitive;
            if (q.QuestionType == QuestionType.FillIn && q.InputObjectId is { } inputId)
                j["inputObjectId"] = inputId;
        }
        if (q.ShuffleChoices) j["shuffle"] = true;
        // Points come from InteractionScoring.MaxPoints rather than from a stored field.
        j["points"] = R(InteractionScoring.MaxPoints(q));
        if (q.PartialCredit) j["partialCredit"] = true;
        j["attempts"] = q.Attempts;
        j["correctFeedback"] = q.CorrectFeedback;
        j["incorrectFeedback"] = q.IncorrectFeedback;
    }
}
