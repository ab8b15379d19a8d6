/*
 * Turns one trigger action from the course model into the JSON object that represents it in
 * story.json, using a string "type" field plus that action's own fields. The static BuildAction
 * picks the case by the action's runtime type in a single switch. Most cases fill a fresh object,
 * while model rotation is handed to RotateModel, which builds its own result. Enum values go
 * through Enum and numbers through Round, which forward to the class's E and R. Out-of-range
 * numbers are clamped before they are written, and no state is shared, so calls can come in any
 * order.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using NortaRo.Layout;

namespace NortaRo.Publish;

/// <summary>
/// Compiles a course document into the canonical story data model (<c>story.json</c>).
/// </summary>
public sealed partial class StoryBuilder {
    /// <summary>
    /// Reads nothing but its argument, so the same action always yields the same object. Any action
    /// type without a case here lands in the default branch and throws.
    /// </summary>
    public static JsonObject BuildAction(TriggerAction a) {
        // Every case except RotateModelAction writes into this object, and it is returned after
        // the switch.
        var d = new JsonObject();
        switch (a) {
            case JumpToSlideAction s:
                d["type"] = "jumpToSlide"; d["slideId"] = s.SlideId; break;
            case JumpToSceneAction s:
                d["type"] = "jumpToScene"; d["sceneId"] = s.SceneId; break;
            case NextSlideAction: d["type"] = "nextSlide"; break;
            case PreviousSlideAction: d["type"] = "previousSlide"; break;
            case ShowLayerAction s:
                d["type"] = "showLayer"; d["layerId"] = s.LayerId; break;
            case HideLayerAction s:
                d["type"] = "hideLayer"; Set(d, "layerId", s.LayerId); break;
            case ChangeStateAction s:
                // A state that belongs to a choice is sent by its camelCased name, together with the
                // choice it belongs to; any other state name ships unchanged.
                // The model's "no choice" is an empty id, so an empty id ships as no choice.
                d["type"] = "changeState"; d["objectId"] = s.ObjectId; Set(d, "choiceId", string.IsNullOrEmpty(s.ChoiceId) ? null : s.ChoiceId);
                // When a choice id is present, CamelCase lowers the leading capital, so "Selected"
                // ships as "selected". With no choice the name ships exactly as typed.
                d["stateName"] = string.IsNullOrEmpty(s.ChoiceId) ? s.StateName : JsonNamingPolicy.CamelCase.ConvertName(s.StateName);
                break;
            case AdjustVariableAction s:
                d["type"] = "adjustVariable"; d["variableName"] = s.VariableName;
                // The operand goes through Operand rather than being written raw.
                d["operation"] = Enum(s.Operation); d["value"] = Operand(s.Value);
                // The index is optional, so the key appears only when the model holds a value.
                if (s.Index is { } ix) d["index"] = Operand(ix);
                break;
            case ResetVariablesAction s:
                d["type"] = "resetVariables"; Set(d, "variableName", s.VariableName); break;
            case PlayMediaAction s:
                d["type"] = "playMedia"; d["objectId"] = s.ObjectId; break;
            case PauseMediaAction s:
                d["type"] = "pauseMedia"; d["objectId"] = s.ObjectId; break;
            case StopMediaAction s:
                d["type"] = "stopMedia"; d["objectId"] = s.ObjectId; break;
            case SeekMediaAction s:
                d["type"] = "seekMedia"; d["objectId"] = s.ObjectId;
                // The time passes through Round; the mode and the follow-up "then" both ship as
                // enum names.
                d["mode"] = Enum(s.Mode); d["time"] = Round(s.Time);
                Set(d, "cuePointId", s.CuePointId);
                d["then"] = Enum(s.Then);
                break;
            case PlayAnimationAction s:
                d["type"] = "playAnimation"; d["objectId"] = s.ObjectId;
                Set(d, "animationId", string.IsNullOrEmpty(s.AnimationId) ? null : s.AnimationId);
                break;
            case RotateModelAction s:
                // Returns directly, so nothing written to d reaches the output for this action.
                return RotateModel(s);
            case SetPanoramaViewAction s:
                d["type"] = "setPanoramaView"; d["objectId"] = s.ObjectId;
                d["yaw"] = Round(s.Yaw); d["pitch"] = Round(s.Pitch);
                // The field of view is optional and is left out entirely when the model has none.
                if (s.Fov is { } fov) d["fov"] = Round(fov);
                // Negative durations are floored at zero, so -2 ships as 0 and 1.23456 ships after
                // rounding.
                d["duration"] = Round(Math.Max(0, s.Duration));
                break;
            case MoveAlongPathAction s:
                d["type"] = "moveAlongPath"; d["objectId"] = s.ObjectId;
                Set(d, "animationId", string.IsNullOrEmpty(s.AnimationId) ? null : s.AnimationId);
                break;
            case LightboxSlideAction s:
                d["type"] = "lightboxSlide"; d["slideId"] = s.SlideId; break;
            case CloseLightboxAction: d["type"] = "closeLightbox"; break;
            case SubmitInteractionAction s:
                d["type"] = "submitInteraction"; Set(d, "objectId", s.ObjectId); break;
            case JumpToUrlAction s:
                d["type"] = "jumpToUrl"; d["url"] = s.Url; d["newWindow"] = s.NewWindow; break;
            case ExecuteJavaScriptAction s:
                d["type"] = "executeJavaScript"; d["script"] = s.Script; break;
            case PauseTimelineAction s:
                d["type"] = "pauseTimeline"; Set(d, "targetId", s.TargetId); break;
            case ResumeTimelineAction s:
                d["type"] = "resumeTimeline"; Set(d, "targetId", s.TargetId); break;
            case SeekTimelineAction s:
                d["type"] = "seekTimeline"; Set(d, "targetId", s.TargetId);
                d["mode"] = Enum(s.Mode); d["time"] = Round(s.Time);
                // Unlike the media seek, a timeline seek can also carry a variable name alongside
                // the cue point.
                Set(d, "variableName", s.VariableName);
                Set(d, "cuePointId", s.CuePointId);
                d["then"] = Enum(s.Then);
                break;
            case SetFocusAction s:
                d["type"] = "setFocus"; d["objectId"] = s.ObjectId; break;
            case RetryQuizAction s:
                d["type"] = "retryQuiz";
                Set(d, "resultSlideId", s.ResultSlideId);
                Set(d, "bankId", s.BankId);
                Set(d, "tag", s.Tag);
                // A nullable flag: an explicit false still ships as false, and only a missing
                // value omits the key.
                if (s.IncorrectOnly is { } inc) d["incorrectOnly"] = inc;
                break;
            case ReviewQuizAction s:
                d["type"] = "reviewQuiz";
                Set(d, "resultSlideId", s.ResultSlideId);
                Set(d, "bankId", s.BankId);
                Set(d, "tag", s.Tag);
                break;
            case RestartCourseAction: d["type"] = "restartCourse"; break;
            case ExitCourseAction: d["type"] = "exitCourse"; break;
            case CancelJumpAction: d["type"] = "cancelJump"; break;
            case SubmitResultsAction s:
                // Only the result slide id is passed; Set decides what is written for it.
                d["type"] = "submitResults"; Set(d, "resultSlideId", s.ResultSlideId); break;
            case PrintSlideAction: d["type"] = "printSlide"; break;
            case WaitAction s:
                // Resolved here (null -> the executor's default), so the value ships explicitly in story.json.
                d["type"] = "wait"; d["seconds"] = Round(TriggerExecutor.WaitSeconds(s.Seconds));
                break;
            case SetLanguageAction s:
                // Trimmed so stray whitespace never ships as part of the language code.
                d["type"] = "setLanguage"; d["language"] = s.Language.Trim(); break;
            case CompleteCourseAction s:
                d["type"] = "completeCourse"; d["status"] = Enum(s.Status); break;
            case SendEmailAction s:
                d["type"] = "sendEmail"; d["to"] = s.To; d["subject"] = s.Subject; d["body"] = s.Body; break;
            case ShowTooltipAction s:
                d["type"] = "showTooltip"; d["objectId"] = s.ObjectId;
                // This duration stays in milliseconds and is not rounded. Only negatives are
                // changed, to 0.
                d["duration"] = Math.Max(0, s.DurationMs);
                break;
            case HighlightObjectAction s:
                d["type"] = "highlightObject"; d["objectId"] = s.ObjectId;
                d["color"] = s.Color;
                // The colour is copied as given, with no check of its format.
                d["duration"] = Math.Max(0, s.DurationMs);
                break;
            case CopyToClipboardAction s:
                d["type"] = "copyToClipboard"; d["text"] = s.Text; break;
            case DownloadFileAction s:
                d["type"] = "downloadFile"; d["resourceId"] = s.ResourceId; break;
            case XapiStatementAction s:
                // The verb is always sent; the optional parts ship only when set.
                d["type"] = "xapiStatement"; d["verb"] = s.Verb.Trim();
                Set(d, "verbDisplay", Blank(s.VerbDisplay));
                Set(d, "activityId", Blank(s.ActivityId));
                Set(d, "activityName", Blank(s.ActivityName));
                Set(d, "score", Blank(s.Score));
                Set(d, "response", Blank(s.Response));
                Set(d, "extensions", Blank(s.Extensions));
                // Success is three-valued, so it ships only when set.
                if (s.Success != XapiSuccess.Unset) d["success"] = s.Success == XapiSuccess.Succeeded;
                // This flag is written only when true, so a false completion leaves no key rather
                // than an explicit false. The same pattern holds for feedback and onlyPassed
                // below.
                if (s.Completion) d["completion"] = true;
                break;
            case GradeQuestionAction s:
                d["type"] = "gradeQuestion"; Set(d, "objectId", s.ObjectId);
                if (s.ShowFeedback) d["feedback"] = true;
                break;
            case ResetQuestionAction s:
                d["type"] = "resetQuestion"; Set(d, "objectId", s.ObjectId); break;
            case PrintCertificateAction s:
                d["type"] = "printCertificate"; Set(d, "title", Blank(s.Title));
                Set(d, "learner", Blank(s.LearnerName));
                Set(d, "message", Blank(s.Message));
                // Unlike onlyPassed, the score flag is written in both states.
                d["score"] = s.IncludeScore;
                if (s.OnlyWhenPassed) d["onlyPassed"] = true;
                break;
            case ControlTimerAction s:
                d["type"] = "controlTimer"; d["objectId"] = s.ObjectId; d["op"] = Enum(s.Operation); break;
            case ScrollToObjectAction s:
                d["type"] = "scrollToObject"; d["objectId"] = s.ObjectId;
                d["align"] = Enum(s.Align); d["smooth"] = s.Smooth; break;
            case LmsSetValueAction s:
                // The LMS field ships as an enum name, and the free-form element text passes
                // through Blank first. The value itself is copied unchanged.
                d["type"] = "lmsSetValue"; d["field"] = Enum(s.Field); Set(d, "element", Blank(s.Element));
                d["value"] = s.Value;
                break;
            case ToggleTriggerAction s:
                d["type"] = "toggleTrigger"; d["triggerId"] = s.TriggerId; d["op"] = Enum(s.Operation); break;
            case PlayerPanelAction s:
                d["type"] = "playerPanel"; d["panel"] = Enum(s.Panel); d["op"] = Enum(s.Operation); break;
            case AdjustMediaAction s:
                d["type"] = "adjustMedia"; d["objectId"] = s.ObjectId; d["adjust"] = Enum(s.Adjustment);
                // Volume is clamped to 0..100 and then divided by 100, so 150 is capped at 100 and
                // ships as 1. This key appears only for SetVolume.
                if (s.Adjustment == MediaAdjustment.SetVolume) d["volume"] = Round(Math.Clamp(s.Volume, 0, 100) / 100);
                // Speed is clamped to 0.25..4.0, so 10 ships as 4 and 0.1 as 0.25. This key is
                // written only for SetSpeed, so other adjustments carry neither volume nor speed.
                if (s.Adjustment == MediaAdjustment.SetSpeed) d["speed"] = Round(Math.Clamp(s.Speed, 0.25, 4.0));
                break;
            case PlayerButtonAction s:
                d["type"] = "playerButton"; d["control"] = Enum(s.Control); d["enabled"] = s.Enabled;
                break;
            case BackgroundAudioAction s:
                d["type"] = "backgroundAudio"; d["op"] = Enum(s.Operation);
                // Track numbers start at 1, so 0 or a negative track becomes 1.
                d["track"] = Math.Max(1, s.Track);
                // This uses the same 0..100 clamp and division by 100 as media volume, but here
                // the volume is written for every operation.
                d["volume"] = Round(Math.Clamp(s.Volume, 0, 100) / 100);
                break;
            case PrintResultsAction s:
                d["type"] = "printResults";
                // A title that is empty or only whitespace is passed to Set as null instead of as
                // the text.
                Set(d, "title", string.IsNullOrWhiteSpace(s.Title) ? null : s.Title);
                d["questions"] = s.IncludeQuestions; d["correctAnswers"] = s.ShowCorrectAnswers;
                break;
            default:
                // The message names the runtime type, so an unmapped action is identified instead
                // of shipping an object with no "type".
                throw new NotSupportedException("Trigger action '" + a.GetType().Name + "' is not supported by the publisher.");
        }
        return d;
    }

    /// <summary>The same as <see cref="E{T}"/>: an enum value's camel-cased name.</summary>
    private static string Enum<T>(T value) where T : struct, System.Enum => E(value);

    /// <summary>The same as <see cref="R"/>: a number rounded to three decimals.</summary>
    private static double Round(double v) => R(v);
}
