/*
 * Turns trigger model objects into the text and icon keys for trigger rows and the action-settings
 * dialog. Of picks an action's verb label and glyph key from its type and settings. Detail calls
 * Of, asks TriggerDescriber for the full action sentence and removes the verb from its front,
 * leaving only the settings text. When, Condition, ElseIfs and Otherwise each give one part of a
 * row, and every one except When returns null when that part is empty, so a caller can leave the
 * line out. ElseIfs and Otherwise also return null for a trigger with no conditions, even if it
 * holds else-if branches or else actions.
 */
using NortaRo.App.Services;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>
/// Presentation helpers for the triggers screen — the trigger-action vocabulary (glyph +
/// summary + settings), the "When" description, and the condition lines. The actions tab
/// and the settings dialog both read this single vocabulary, so a trigger action reads the
/// same everywhere.
/// </summary>
public static class TriggerPresentation
{
    /// <summary>
    /// Arms are tried top to bottom, so each property pattern must stay above the plain arm for its
    /// type: ToggleTriggerAction with Enable comes before the catch-all "Disable trigger", and
    /// AdjustMediaAction with Playback or a mute operation comes before "Media volume". Remove and
    /// RemoveAt share one label, a variable operation not listed reads "Adjust variable", and a
    /// timer operation other than Pause, Reset or Restart reads "Start timer". An unlisted type
    /// shows its type name with every "Action" removed, so a FooAction would read "Foo" with the
    /// generic trigger glyph.
    /// </summary>
    public static (string Label, string Glyph) Of(TriggerAction action) => action switch
    {
        JumpToSlideAction => ("Jump to slide", "Icon.Slide"),
        JumpToSceneAction => ("Jump to scene", "Icon.SlideLayout"),
        NextSlideAction => ("Jump to next slide", "Icon.SkipNext"),
        PreviousSlideAction => ("Jump to previous slide", "Icon.SkipPrev"),
        ShowLayerAction => ("Show layer", "Icon.Layers"),
        HideLayerAction => ("Hide layer", "Icon.EyeOff"),
        ChangeStateAction => ("Change state", "Icon.States"),
        AdjustVariableAction a => a.Operation switch
        {
            VariableOperation.Toggle => ("Toggle variable", "Icon.Variables"),
            VariableOperation.RemoveAt or VariableOperation.Remove
                => ("Remove list item", "Icon.ListRemoveItem"),
            VariableOperation.SetAt => ("Set list item", "Icon.VariableList"),
            VariableOperation.Clear => ("Clear list", "Icon.ListClear"),
            VariableOperation.Shuffle => ("Shuffle list", "Icon.Shuffle"),
            _ => ("Adjust variable", "Icon.Variables"),
        },
        ResetVariablesAction => ("Reset variables", "Icon.Variables"),
        PlayMediaAction => ("Play media", "Icon.Play"),
        PauseMediaAction => ("Pause media", "Icon.Pause"),
        StopMediaAction => ("Stop media", "Icon.Stop"),
        SeekMediaAction => ("Seek media", "Icon.Timeline"),
        PlayAnimationAction => ("Play animation", "Icon.Animation"),
        RotateModelAction => ("Rotate 3D model", "Icon.Model3D"),
        SetPanoramaViewAction => ("Turn 360° view", "Icon.Panorama"),
        MoveAlongPathAction => ("Move along path", "Icon.PathCurve"),
        LightboxSlideAction => ("Lightbox slide", "Icon.Preview"),
        CloseLightboxAction => ("Close lightbox", "Icon.Close"),
        SubmitInteractionAction => ("Submit interaction", "Icon.Score"),
        JumpToUrlAction => ("Jump to URL", "Icon.Hyperlink"),
        ExecuteJavaScriptAction => ("Execute JavaScript", "Icon.Action"),
        PauseTimelineAction => ("Pause timeline", "Icon.Pause"),
        ResumeTimelineAction => ("Resume timeline", "Icon.Play"),
        SeekTimelineAction => ("Seek timeline", "Icon.Timeline"),
        SetFocusAction => ("Set focus", "Icon.Accessibility"),
        RetryQuizAction => ("Retry quiz", "Icon.Quiz"),
        ReviewQuizAction => ("Review quiz", "Icon.Quiz"),
        PrintResultsAction => ("Print quiz results", "Icon.Quiz"),
        SubmitResultsAction => ("Submit results", "Icon.Quiz"),
        PrintSlideAction => ("Print slide", "Icon.Print"),
        WaitAction => ("Wait", "Icon.TriggerWait"),
        SetLanguageAction => ("Set language", "Icon.SetLanguage"),
        BackgroundAudioAction => ("Background audio", "Icon.Audio"),
        PlayerButtonAction => ("Enable / disable player button", "Icon.Lock"),
        CopyToClipboardAction => ("Copy to clipboard", "Icon.Copy"),
        DownloadFileAction => ("Download file", "Icon.Download"),
        XapiStatementAction => ("Send xAPI statement", "Icon.XapiStatement"),
        GradeQuestionAction => ("Grade question", "Icon.GradeQuestion"),
        ResetQuestionAction => ("Reset question", "Icon.ResetQuestion"),
        PrintCertificateAction => ("Print certificate", "Icon.Certificate"),
        ScrollToObjectAction => ("Scroll to object", "Icon.ScrollToObject"),
        LmsSetValueAction => ("Set LMS value", "Icon.LmsSetValue"),
        ControlTimerAction t => (t.Operation switch
        {
            TimerOperation.Pause => "Pause timer",
            TimerOperation.Reset => "Reset timer",
            TimerOperation.Restart => "Restart timer",
            _ => "Start timer",
        }, "Icon.ControlTimer"),
        ToggleTriggerAction { Operation: TriggerToggle.Enable } => ("Enable trigger", "Icon.EnableTrigger"),
        ToggleTriggerAction => ("Disable trigger", "Icon.DisableTrigger"),
        PlayerPanelAction { Panel: PlayerPanel.FullScreen } => ("Full screen", "Icon.FullScreen"),
        PlayerPanelAction => ("Open / close player panel", "Icon.Panels"),
        
        // The media-adjust verbs
        AdjustMediaAction { Adjustment: MediaAdjustment.Playback } => ("Media speed", "Icon.Speedometer"),
        AdjustMediaAction { Adjustment: MediaAdjustment.Mute or MediaAdjustment.Unmute or MediaAdjustment.ToggleMute } => ("Mute media", "Icon.Mute"),
        AdjustMediaAction => ("Media volume", "Icon.Volume"),
        RestartCourseAction _ => ("Restart course", "Icon.ResetSlide"),
        ExitCourseAction _ => ("Exit course", "Icon.Exit"),
        CancelJumpAction _ => ("Cancel the jump", "Icon.CancelJump"),
        SendEmailAction _ => ("Send email", "Icon.Link"),
        ShowTooltipAction _ => ("Show tooltip", "Icon.Tooltip"),
        HighlightObjectAction _ => ("Highlight object", "Icon.Highlight"),
        CompleteCourseAction _ => ("Complete course", "Icon.Check"),
        _ => (action.GetType().Name.Replace("Action", string.Empty), "Icon.Trigger"),
    };

    /// <summary>
    /// The settings portion of a trigger-action line — the text after its action verb, as
    /// humanised by <see cref="TriggerDescriber"/>. Null when the action has no settings
    /// beyond its verb. Kept here so the actions-tab row and the action-settings dialog
    /// can never drift apart when a setting is added.
    /// </summary>
    /// <param name="action">The trigger action to render.</param>
    /// <param name="project">The course, used to resolve object and variable names.</param>
    public static string? Detail(TriggerAction action, Project project)
    {
        // Detail depends on this label matching the start of the describer's sentence; if the two
        // differ, the whole sentence is kept as the detail.
        var label = Of(action).Label;
        var text = TriggerDescriber.DescribeAction(action, project);
        // The match ignores case. For example, "Show layer Intro" with the label "Show layer"
        // leaves " Intro", which the trim below turns into "Intro".
        if (text.StartsWith(label, StringComparison.OrdinalIgnoreCase))
            text = text[label.Length..];
        // The trim has to come first so the "of " test sees the first word and not the space left
        // after the removed label.
        text = text.Trim();
        // This drops a joining "of ", so a sentence such as "Media volume of Clip 1 to 50%" would
        // give "Clip 1 to 50%".
        if (text.StartsWith("of ", StringComparison.OrdinalIgnoreCase))
            text = text[3..];
        // An action whose sentence is only its verb ends up with empty text here and returns null,
        // so it shows no settings part.
        return text.Length == 0 ? null : text;
    }

    public static string When(Trigger t, Project project) => TriggerDescriber.DescribeEvent(t.Event, project);

    /// <summary>
    /// Null when there are no conditions, so an unconditional trigger gets no condition line.
    /// ElseIfs and Otherwise apply the same test.
    /// </summary>
    public static string? Condition(Trigger t, Project project) => t.Conditions.Count == 0
        ? null
        : TriggerDescriber.DescribeConditions(t.Conditions, project);

    /// <summary>The trigger's optional else-if chain, each branch a "when" row.</summary>
    public static string? ElseIfs(Trigger t, Project project) => t.Conditions.Count == 0 || t.ElseIfs.Count == 0
        ? null
        : string.Join("; else if ", t.ElseIfs.Select(b =>
        {
            // Branches are joined with "; else if ", so a leading "if " from the describer is
            // removed to avoid text like "else if if …".
            var line = TriggerDescriber.DescribeElseIf(b, project);
            // This check matches case exactly, unlike the checks in Detail, so a capitalised "If "
            // stays in place.
            return line.StartsWith("if ", StringComparison.Ordinal) ? line[3..] : line;
        }));

    /// <summary>The fallback actions, joined for a row's "else …" line, or <c>null</c>.</summary>
    public static string? Otherwise(Trigger t, Project project) => t.Conditions.Count == 0 || t.ElseActions.Count == 0
        ? null
        : string.Join(", then ", t.ElseActions.Select(a => TriggerDescriber.DescribeAction(a, project)));
}
