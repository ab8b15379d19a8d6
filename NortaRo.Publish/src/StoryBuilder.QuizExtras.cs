using System.Globalization;
using System.Text.Json.Nodes;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Publish;

/// <summary>
/// Translates the project model into the story JSON the player renders. Every optional field on a question type is
/// emitted only when set, so a minimal question reads as a minimal object rather than a wall of defaults. Media become
/// relative asset URLs.
/// </summary>
public sealed partial class StoryBuilder
{
    /// <summary>
    /// Add the optional behaviour fields a quiz question can carry — feedback and branching modes, time limits,
    /// per-choice extras, feedback layers, jump targets and the type-specific spec — each only when set, keeping a plain
    /// question's JSON minimal.
    /// </summary>
    private void AddQuizExtras(JsonObject j, QuizQuestionObject q)
    {
        if (q.IsEffectiveSurvey) j["isSurvey"] = true;
        AddQuestionTags(j, q);
        // Survey-type questions are excluded; other formats opt into authored survey feedback here, unless their correct
        // feedback still reads "That's right!".
        if (q.IsSurvey && !QuestionTypes.IsSurveyType(q.QuestionType) && q.CorrectFeedback != "That's right!") j["surveyFeedback"] = true;
        if (q.FeedbackMode != OutcomeMode.ByQuestion) j["feedbackMode"] = E(q.FeedbackMode);   // layer is the player's default
        if (q.BranchMode != OutcomeMode.None) j["branchMode"] = E(q.BranchMode);       // duration is the player's default
        if (InteractionScoring.ScoresByChoice(q)) j["scoreMode"] = "choice";
        if (q.MaySkip) j["maySkip"] = true;
        if (q.Required) j["required"] = true;
        // The timeout action and timeout feedback are written only when a limit exists, since a
        // question without a limit never times out.
        if (q.TimeLimitSeconds > 0)                                                         // a full per-question time limit
        {
            j["timeLimit"] = R(q.TimeLimitSeconds);
            if (q.TimeoutAction == QuestionTimeoutAction.SubmitAnswer) j["timeoutAction"] = "submit";   // submit the answer too
            if (q.TimeoutFeedback is { } tf) j["timeoutFeedback"] = tf;
        }
        // Branching outcomes: jump targets are published only in layer branch mode.
        if (q.BranchMode == OutcomeMode.ByQuestion)
        {
            JsonObject go = new();
            Set(go, "correct", q.CorrectGoTo); Set(go, "incorrect", q.IncorrectGoTo); Set(go, "tryAgain", q.TryAgainGoTo);
            // The goTo bag is added only when at least one target is set.
            if (go.Count > 0) j["goTo"] = go;
        }
        // Choice extras are folded into rows already written to "choices" by index, so the rows
        // must be in the same order as q.Choices; the loop stops at the shorter of the two lists.
        if (j["choices"] is JsonArray folded)
            for (int n = 0; n < folded.Count && n < q.Choices.Count; n++)
            {
                QuizChoice c = q.Choices[n];
                // Each entry of "choices" is assumed to be an object; a non-object entry would
                // throw here.
                JsonObject row = (JsonObject)folded[n]!;
                Set(row, "feedback", c.Feedback);                                           // a per-choice feedback layer
                Set(row, "goTo", c.GoTo);                                                   // jump target for this choice
                if (c.Points != 0) row["points"] = R(c.Points);                            // negative = penalty
                if (c.Anchored) row["anchored"] = true;                                    // exempt from answer shuffling
                if (c.ObjectId is { } oid) row["objectId"] = oid;                          // a choice tied to a canvas object
                if (ChoiceStatesJson(c) is { } chst) row["states"] = chst;                 // object-driven feedback reactions
            }
        if (q.TryAgainFeedback is { } tag) j["tryAgainFeedback"] = tag;
        // Feedback LAYERS: an override bag (outcome -> layer id) set only when at least one is overridden.
        if (q.CorrectLayerId != null || q.IncorrectLayerId != null || q.TryAgainLayerId != null || q.TimeoutLayerId != null)
        {
            JsonObject layers = new();
            Set(layers, "correct", q.CorrectLayerId); Set(layers, "incorrect", q.IncorrectLayerId);
            Set(layers, "tryAgain", q.TryAgainLayerId); Set(layers, "timeout", q.TimeoutLayerId);
            j["feedbackLayers"] = layers;
        }
        // This must run before the spec switch, because the returned map decides whether drag
        // blocks are added for the native question types.
        IReadOnlyDictionary<string, string>? native = AnswerObjectsJson(j, q);

        QuestionSpec? s = q.Spec;
        // A question with no spec ends here, after every other field has been written.
        if (s is null) return;
        JsonObject spec = new();
        switch (q.QuestionType)
        {
            case QuestionType.MatchingDragDrop: case QuestionType.MatchingDropDown:             // pairs + distractors
                spec["pairs"] = new JsonArray(s.Pairs.Select(p => (JsonNode)new JsonObject { ["id"] = p.Id, ["prompt"] = p.Prompt, ["answer"] = p.Answer }).ToArray());
                spec["distractors"] = TextItems(s.Distractors);
                spec["shuffleItems"] = s.ShuffleItems;
                // Series matching never gets a native drag block, even with answer objects.
                if (native != null && q.QuestionType == QuestionType.MatchingDragDrop) spec["drag"] = NativeDrag(native, s, matching: true);
                break;
            case QuestionType.SequenceDragDrop: case QuestionType.SequenceDropDown: case QuestionType.Ranking:   // an ordered item list
                spec["items"] = TextItems(s.Items);
                spec["shuffleItems"] = s.ShuffleItems;
                // Likert has no correct order, so it gets no native drag block.
                if (native != null && q.QuestionType != QuestionType.Likert) spec["drag"] = NativeDrag(native, s, matching: false);
                break;
            case QuestionType.Likert:                                                 // items + a scale
                spec["items"] = TextItems(s.Items);
                spec["scale"] = TextItems(s.Scale);
                break;
            case QuestionType.Numeric:                                                  // a scorable numeric entry: one target, max (and tolerance) optional
                spec["comparison"] = E(s.Comparison);
                spec["value"] = s.NumberValue;
                // Max and tolerance are always written, null included, unlike the optional fields
                // elsewhere.
                spec["max"] = s.NumberMax;
                spec["tolerance"] = s.NumberTolerance;
                // "match" is written only alongside extra conditions; with a single target there
                // is nothing to combine.
                if (s.ExtraConditions.Count > 0)                                        // extra targets + combine logic
                {
                    spec["match"] = E(s.NumericMatch);
                    spec["conditions"] = new JsonArray(s.ExtraConditions.Select(c => (JsonNode)new JsonObject
                        { ["comparison"] = E(c.Comparison), ["value"] = c.Value, ["max"] = c.Max, ["tolerance"] = c.Tolerance }).ToArray());
                }
                break;
            case QuestionType.Hotspot:                                                  // an authored image with tappable regions
                if (s.SubmitOnClick) spec["submitOnClick"] = true;     // tap grades instantly
                if (s.OverSlide) spec["overSlide"] = true;             // render over the slide's real background
                else if (AssetUrl(s.ImageAssetId, $"hotspot question '{q.Name}'") is { } hsUrl) spec["imageUrl"] = hsUrl;
                spec["regions"] = new JsonArray(s.Regions.Select(r =>
                {
                    JsonObject region = new()
                    {
                        ["id"] = r.Id, ["label"] = r.Label, ["shape"] = E(r.Shape),
                        ["x"] = r.X, ["y"] = r.Y, ["width"] = r.Width, ["height"] = r.Height, ["correct"] = r.IsCorrect,
                    };
                    if (r.ObjectId is { } rid) region["objectId"] = rid;
                    // A region bound to a canvas object under native answer objects is widened to
                    // the full unit box (0,0 to 1x1), so the object's own bounds define where it
                    // can be tapped rather than the authored rectangle.
                    if (native != null && r.ObjectId != null) { region["x"] = 0d; region["y"] = 0d; region["width"] = 1d; region["height"] = 1d; }
                    // Fewer than three points cannot enclose an area, so such a polygon is dropped
                    // and the rectangle stays the region's only shape.
                    if (r.Polygon is { Count: >= 3 } poly)
                        region["polygon"] = new JsonArray(poly.Select(pt => (JsonNode)new JsonArray((JsonNode)Math.Round(pt.X, 4), (JsonNode)Math.Round(pt.Y, 4))).ToArray());
                    return (JsonNode)region;
                }).ToArray());
                break;
            case QuestionType.WordBank:                                              // a template with blanks + a word bank
                spec["template"] = s.Template;
                spec["caseSensitive"] = s.CaseSensitive;
                spec["distractors"] = TextItems(s.Distractors);
                if (native != null) spec["drag"] = NativeWordBankDrag(native, s);
                break;
            case QuestionType.FreeformDragDrop:                                                 // an object-drag game screen
                JsonObject drag = new()
                {
                    ["snap"] = s.SnapToTarget, ["stack"] = s.StackItems,
                    ["returnIfIncorrect"] = s.ReturnIfIncorrect, ["returnIfOutside"] = s.ReturnIfOutside, ["markOnDrop"] = s.MarkOnDrop,
                    ["tiling"] = E(s.Tiling), ["revealOne"] = s.RevealOneAtATime,
                    ["width"] = R(s.AreaWidth), ["height"] = R(s.AreaHeight),
                    ["itemWidth"] = R(s.ItemWidth), ["itemHeight"] = R(s.ItemHeight),
                };
                // An image backdrop for the question stage.
                if (AssetUrl(s.ImageAssetId, $"drag-and-drop question '{q.Name}' background") is { } bgUrl) drag["backgroundUrl"] = bgUrl;
                drag["items"] = new JsonArray(s.DragItems.Select(d =>
                {
                    JsonObject di = new() { ["id"] = d.Id, ["text"] = d.Text, ["x"] = R(d.X), ["y"] = R(d.Y),
                        ["targets"] = Ids(d.TargetIds) };
                    if (AssetUrl(d.ImageAssetId, $"drag item '{d.Text}'") is { } diUrl) di["imageUrl"] = diUrl;   // its authored art
                    if (d.ObjectId is { } did) di["objectId"] = did;  // bind the draggable to its canvas object
                    return (JsonNode)di;
                }).ToArray());
                drag["targets"] = new JsonArray(s.DropTargets.Select(t =>
                {
                    JsonObject dt = new() { ["id"] = t.Id, ["label"] = t.Label,
                        ["x"] = R(t.X), ["y"] = R(t.Y), ["width"] = R(t.Width), ["height"] = R(t.Height) };
                    if (t.ObjectId is { } oid) dt["objectId"] = oid;                       // bind the drop target to its canvas object
                    // A capacity of zero or less is treated as single-receive and left out.
                    if (t.Capacity > 0) dt["capacity"] = t.Capacity;                       // multi-receive target — omitted when single
                    return (JsonNode)dt;
                }).ToArray());
                if (FreeformQuestion.IsObjectDragDrop(q)) drag["objects"] = true;          // designed-object game → free-canvas release
                spec["drag"] = drag;
                break;
            case QuestionType.ShortAnswer: case QuestionType.Essay:                     // a free-entry text answer: length limit
                // A maximum length of zero or less means no limit and is left out.
                if (s.MaxLength > 0) spec["maxLength"] = s.MaxLength;
                break;
            case QuestionType.LabeledGraphic:                                          // an image with labelled markers
                if (AssetUrl(s.ImageAssetId, $"labeled graphic '{q.Name}'") is { } glUrl) spec["imageUrl"] = glUrl;
                spec["markers"] = new JsonArray(s.Markers.Select(m => (JsonNode)new JsonObject
                    { ["id"] = m.Id, ["label"] = m.Label, ["info"] = m.Info, ["x"] = R(m.X), ["y"] = R(m.Y) }).ToArray());
                break;
        }
        // A spec that ends up empty is left out, so a type with nothing set adds no "spec" key.
        if (spec.Count > 0) j["spec"] = spec;
    }

    private IReadOnlyDictionary<string, string>? AnswerObjectsJson(JsonObject j, QuizQuestionObject q)
    {
        // Null means the question has no native answer objects; every "drag" spec below is added
        // only when this map exists, so a null result keeps the authored spec without a drag
        // block.
        if (!AnswerObjects.IsNative(q) || ChoiceObjects.SlideOf(_project, q) is not { } slide) return null;
        IReadOnlyDictionary<string, string> parts = AnswerObjects.PublishMap(slide, q);
        JsonObject map = new();
        // Roles are written in ordinal key order so the same project always publishes
        // byte-identical JSON, whatever order the publish map enumerates in.
        foreach ((string role, string id) in parts.OrderBy(kv => kv.Key, StringComparer.Ordinal)) map[role] = id;
        j["answerObjects"] = map;
        // The input object id is written only for text-entry types.
        if (AnswerObjects.IsText(q.QuestionType) && q.InputObjectId is { } input) j["inputObjectId"] = input;
        return parts;
    }

    private static JsonObject NativeDrag(IReadOnlyDictionary<string, string> parts, QuestionSpec s, bool matching)
    {
        JsonArray items = [], targets = [];
        if (matching)
        {
            foreach (var (id, text) in AnswerObjects.MatchOptions(s))
            {
                // An option may be the answer to several pairs, so its targets list every pair
                // whose answer text equals it; for example two prompts that share the answer "4"
                // both accept the one "4" item.
                JsonNode[] pairTargets = s.Pairs.Where(p => p.Answer == text).Select(p => (JsonNode)p.Id).ToArray();
                JsonObject item = new() { ["id"] = id, ["text"] = text, ["targets"] = new JsonArray(pairTargets) };
                if (parts.TryGetValue("matchItem:" + id, out string? obj)) item["objectId"] = obj;
                items.Add(item);
            }
            for (int i = 0; i < s.Pairs.Count; i++)
            {
                JsonObject target = new() { ["id"] = s.Pairs[i].Id, ["label"] = s.Pairs[i].Prompt };
                if (parts.TryGetValue("matchTarget:" + s.Pairs[i].Id, out string? obj)) target["objectId"] = obj;
                targets.Add(target);
            }
        }
        else
            for (int i = 0; i < s.Items.Count; i++)
            {
                QuizChoice c = s.Items[i];
                // In sequencing each item's only correct slot has the item's own id, so the slot
                // id doubles as the correct position marker.
                JsonObject item = new() { ["id"] = c.Id, ["text"] = c.Text, ["targets"] = new JsonArray((JsonNode)c.Id) };
                if (parts.TryGetValue("seqItem:" + c.Id, out string? io)) item["objectId"] = io;
                items.Add(item);
                // Slot labels are 1-based positions in authored order: the third item gets slot
                // "3". The invariant culture keeps the digits the same on every machine.
                JsonObject target = new() { ["id"] = c.Id, ["label"] = (i + 1).ToString(CultureInfo.InvariantCulture) };
                if (parts.TryGetValue("seqSlot:" + c.Id, out string? to)) target["objectId"] = to;
                targets.Add(target);
            }
        // The native game uses fixed behaviour rather than the question's own drag settings, and
        // always marks itself "objects" so the player releases onto designed canvas objects.
        return new() { ["snap"] = true, ["stack"] = false, ["returnIfIncorrect"] = false, ["returnIfOutside"] = true,
                       ["markOnDrop"] = false, ["tiling"] = "stack", ["revealOne"] = false, ["items"] = items, ["targets"] = targets, ["objects"] = true };
    }
}
