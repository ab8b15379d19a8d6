using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>
/// A kind a step can be. A kind is the type discriminator the course file writes, so it is read
/// off the same JSON attributes.
/// </summary>
public sealed record TypeKind(Type Type, string Name)
{
    /// <summary>The kinds a base type carries, in the order they are written down.</summary>
    public static IReadOnlyList<TypeKind> For(Type baseType)
    {
        // Reads the same JsonDerivedType attributes the serializer uses, so a kind offered here is
        // always one the course file can write back.
        return baseType.GetCustomAttributes<JsonDerivedTypeAttribute>()
            .Select(a => new TypeKind(a.DerivedType, Display(a.DerivedType)))
            .ToList();
    }

    private static string Display(Type t)
    {
        // The sentence already names what the step is about, so the kind is only the kind.
        var s = t.Name;
        // The suffixes are stripped in this order and only from the end, so "ChangeStateAction"
        // becomes "ChangeState", and a name ending in two suffixes loses both, inner one last.
        foreach (var suffix in new[] { "Action", "Event", "Condition" })
        {
            // Ordinal comparison keeps the stripping independent of the current culture.
            if (s.EndsWith(suffix, StringComparison.Ordinal)) { s = s[..^suffix.Length]; }
        }
        // Names not listed fall back to Humanize, so a new derived type still shows up, only with
        // a plainer label.
        return s switch
        {
            "JumpToSlide" => "Jump to slide",
            "JumpToScene" => "Jump to scene",
            "NextSlide" => "Jump to next slide",
            "PreviousSlide" => "Jump to previous slide",
            "ShowLayer" => "Show layer",
            "HideLayer" => "Hide layer",
            "ChangeState" => "Change state of",
            "AdjustVariable" => "Adjust variable",
            "PlayMedia" => "Play media",
            "PauseMedia" => "Pause media",
            "StopMedia" => "Stop media",
            "PlayAnimation" => "Play animation",
            "RotateModel" => "Rotate 3D model to view",
            "SetPanoramaView" => "Turn 360° view",
            "MoveAlongPath" => "Move along path",
            "LightboxSlide" => "Lightbox slide",
            "CloseLightbox" => "Close lightbox",
            "SubmitInteraction" => "Submit interaction",
            "JumpToUrl" => "Jump to URL / file",
            "ExecuteJavaScript" => "Execute JavaScript",
            "TimelineStarts" => "Timeline starts",
            "TimelineEnds" => "Timeline ends",
            "TimeReached" => "Timeline reaches",
            "Click" => "User clicks",
            "DoubleClick" => "User double-clicks",
            "RightClick" => "User right-clicks",
            "ClickOutside" => "User clicks outside",
            "Hover" => "User hovers over",
            "StateChange" => "State changes",
            "VariableChange" => "Variable changes",
            "MediaCompletes" => "Media completes",
            "KeyPress" => "User presses a key",
            "SlideLeave" => "User leaves the slide",
            "CuePointReached" => "Timeline reaches cue point",
            "MediaCuePointReached" => "Media reaches cue point",
            "SeekMedia" => "Seek media",
            "SliderChanged" => "Slider or dial changes",
            "ChoiceSelection" => "Answer choice selected or deselected",
            "InteractionSubmitted" => "Interaction submitted",
            "Drop" => "Object dropped",
            "Intersect" => "Objects intersect",
            "ObjectOnSlide" => "Object enters or leaves the slide",
            "Variable" => "Variable",
            "ObjectState" => "Object state",
            "SlideVisited" => "Slide visited",
            "SceneVisited" => "Scene visited",
            "Attempts" => "Attempts used",
            "Breakpoint" => "Screen size (breakpoint)",
            "TimeOnSlide" => "Time on slide",
            "PlayerButton" => "Enable / disable player button",
            "PlayerPanel" => "Open / close player panel or full screen",
            "AdjustMedia" => "Set media volume, mute or speed",
            "ToggleTrigger" => "Enable / disable trigger",
            "MouseDown" => "User presses the mouse on",
            "MouseUp" => "User releases the mouse from",
            "FocusGained" => "Object gains focus",
            "FocusLost" => "Object loses focus",
            "Swipe" => "User swipes",
            "CopyToClipboard" => "Copy to clipboard",
            "DownloadFile" => "Download file",
            "XapiStatement" => "Send xAPI statement",
            "GradeQuestion" => "Grade question now",
            "ResetQuestion" => "Reset question",
            "PrintCertificate" => "Print certificate of completion",
            "ControlTimer" => "Start, pause or reset timer",
            "RepeatTimer" => "Every N seconds (repeating timer)",
            "TimerEnds" => "Timer ends",
            "ScrollToObject" => "Scroll to object",
            "LmsSetValue" => "Set LMS value (score, status, bookmark, data)",
            "MediaChanged" => "User seeks or changes media speed or volume",
            "BreakpointChanged" => "Screen size (breakpoint) changes",
            "OrientationChanged" => "Screen orientation changes",
            "LayerVisibility" => "Layer shown or hidden",
            "LightboxClosed" => "Lightbox closed",
            "PlayerButtonClick" => "User clicks a player button",
            "CancelJump" => "Cancel the jump (in User leaves the slide)",
            "SubmitResults" => "Submit results",
            "PrintSlide" => "Print slide",
            "Wait" => "Wait (hold the next actions)",
            "SetLanguage" => "Set language",
            "DragOver" => "Object dragged over / out of",
            "DragStart" => "Object drag started",
            _ => ChoiceEditor.Humanize(s),
        };
    }

    /// <summary>
    /// The picker shows the display name, not the record's type.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>
/// One clause of an "if": the kind it is and the fields that kind has. Changing the kind rebuilds
/// the fields, and whatever two kinds share — the object a clause watches, the state it is in, the
/// variable it reads — carries across, because nobody wants to pick an object twice.
/// </summary>
public sealed class RecordPart : ObservableObject
{
    private readonly TriggerWizardViewModel _owner;
    private TypeKind _kind;

    internal RecordPart(TriggerWizardViewModel owner, string caption,
                        IReadOnlyList<TypeKind> kinds, object value)
    {
        _owner = owner;
        Caption = caption;
        Kinds = kinds;
        Value = value;
        // If the record's own type is not among the kinds, the kind is null unless the next or
        // previous slide rule below applies.
        _kind = kinds.FirstOrDefault(k => k.Type == value.GetType())
             // A jump written by hand is a jump; it stops saying so the moment the reader sees it.
             ?? (value is NextSlideAction or PreviousSlideAction
                 ? kinds.FirstOrDefault(k => k.Type == typeof(JumpToSlideAction)) : null);
        Rebuild();
    }

    /// <summary>"If" or "Then".</summary>
    public string Caption { get; }

    public IReadOnlyList<TypeKind> Kinds { get; }

    /// <summary>The record the kind edits. Replaced, never mutated in place, when the kind changes.</summary>
    public object Value { get; private set; }

    public TypeKind Kind
    {
        get => _kind;
        set
        {
            // Re-selecting the current kind keeps the record, so values already entered are not
            // wiped.
            if (value is null || value == _kind) return;

            // The object a step watches, or acts on, is the one thing the reader does not want to
            // pick twice for two kinds that both take one.
            var objectId = Value.GetType().GetProperty(nameof(SlideObjectEvent.ObjectId))?.GetValue(Value) as string;
            var joined = Value as TriggerCondition;
            var logic = joined?.Logic;

            // "Jump to slide" starts as a next slide record, matching how the constructor maps
            // next and previous slide records onto that kind.
            Value = value.Type == typeof(JumpToSlideAction) ? new NextSlideAction() : Activator.CreateInstance(value.Type)!;
            // Brackets carry across only when both the old and the new record are conditions;
            // otherwise the fresh record keeps its defaults.
            if (joined is not null && Value is TriggerCondition fresh)
            {
                fresh.OpenGroups = joined.OpenGroups;
                fresh.CloseGroups = joined.CloseGroups;
            }
            if (objectId is not null)
            {
                var prop = value.Type.GetProperty(nameof(SlideObjectEvent.ObjectId));
                // Copied only where the new kind has a settable ObjectId; other kinds silently
                // drop it.
                if (prop?.CanWrite == true) prop.SetValue(Value, objectId);
            }
            // Logic is set through reflection on the new type, so a kind whose Logic cannot be
            // written would throw here.
            if (logic is { } l && Value is TriggerCondition) value.Type.GetProperty(nameof(TriggerCondition.Logic))!.SetValue(Value, l);

            // The kind is stored only after Value is replaced, so Rebuild and the sentence see the
            // new record, not the old one.
            SetProperty(ref _kind, value);
            Rebuild();
            // The owner's sentence is rebuilt last, once both Value and the fields match the new
            // kind.
            _owner.UpdateSentence();
        }
    }

    /// <summary>The fields the current kind has. Rebuilt from scratch, because a kind's fields do
    /// not change — only which kind it is does.</summary>
    public ObservableCollection<PropertyEditor> Fields { get; } = new();

    /// <summary>A field inside the record changed: the record is a different value now, and a
    /// record stored by value has to be put back before the sentence is read. There is no way to
    /// set the property from a child view model.</summary>
    internal void ReplaceValue(object value)
    {
        Value = value;
        OnPropertyChanged(nameof(Value));

        // The editors hold the record they were built from, so they are brought back in line,
        // and the pickers listing its objects are asked again.
        foreach (var e in Fields) e.Refresh();
    }

    /// <summary>
    /// Pass rebuild when a change alters which fields exist; otherwise the existing editors only
    /// reload their values.
    /// </summary>
    internal void Changed(bool rebuild)
    {
        if (rebuild) Rebuild();
        else foreach (var e in Fields) e.Refresh();
    }

    private void Rebuild()
    {
        Fields.Clear();
        // Each editor is refreshed before it is added, so the view never shows one that still
        // holds its defaults.
        foreach (var e in _owner.FieldsFor(this))
        {
            e.Refresh();
            Fields.Add(e);
        }
    }
}

/// <summary>One clause of an "if", and the things that preface it.</summary>
public sealed partial class ConditionRow : ObservableObject
{
    private readonly TriggerWizardViewModel _owner;
    private readonly ObservableCollection<ConditionRow>? _list;

    internal ConditionRow(TriggerWizardViewModel owner, object condition,
                          ObservableCollection<ConditionRow>? list = null)
    {
        _owner = owner;
        _list = list;
        Part = new RecordPart(owner, "If", owner.ConditionKinds, condition);
    }

    public RecordPart Part { get; }

    /// <summary>True when this clause joins the one before it with "or" rather than "and". The
    /// first clause's is never read. The course model stores how a clause joins the one before it,
    /// so this is read from and written there.</summary>
    public bool IsOr
    {
        // Only And and Or are compared, so any other Logic value reads as "and".
        get => ((TriggerCondition)Part.Value).Logic == ConditionLogic.Or;
        set
        {
            // Written through reflection because the record is replaced, not mutated, elsewhere;
            // this sets the property on the instance Part currently holds.
            Part.Value.GetType().GetProperty(nameof(TriggerCondition.Logic))!
                .SetValue(Part.Value, value ? ConditionLogic.Or : ConditionLogic.And);
            OnPropertyChanged();
            _owner.UpdateSentence();
        }
    }

    /// <summary>The brackets that open before this clause. On the first clause these open before
    /// the whole test, round everything.</summary>
    public int OpenGroups
    {
        get => ((TriggerCondition)Part.Value).OpenGroups;
        set => SetGroups(nameof(TriggerCondition.OpenGroups), value);
    }

    /// <summary>The brackets that close after this clause.</summary>
    public int CloseGroups
    {
        get => ((TriggerCondition)Part.Value).CloseGroups;
        set => SetGroups(nameof(TriggerCondition.CloseGroups), value);
    }

    private void SetGroups(string property, int value)
    {
        // Values are clamped to 0..3, the same range GroupCounts offers, so a typed 5 is stored as
        // 3 and -1 as 0.
        Part.Value.GetType().GetProperty(property)!.SetValue(Part.Value, Math.Clamp(value, 0, 3));
        OnPropertyChanged(property);
        _owner.UpdateSentence();
    }

    /// <summary>How many brackets a clause can carry: none up to three.</summary>
    public static IReadOnlyList<int> GroupCounts { get; } = [0, 1, 2, 3];

    [RelayCommand]
    private void Remove()
    {
        // Rows with no list are the trigger's main conditions and go through the owner; rows in an
        // else-if list are removed from that list directly.
        if (_list is null) _owner.RemoveCondition(this);
        else { _list.Remove(this); _owner.UpdateSentence(); }
    }
}

/// <summary>Another set of conditions to test before giving up, and what to do if it passes.</summary>
public sealed partial class ElseIfRow : ObservableObject
{
    private readonly TriggerWizardViewModel _owner;
    private readonly IReadOnlyList<TriggerAction> _rest;

    internal ElseIfRow(TriggerWizardViewModel owner, ElseIfBranch branch)
    {
        _owner = owner;
        foreach (var c in branch.Conditions)
            Conditions.Add(new ConditionRow(owner, TriggerWizardViewModel.Copy(c), Conditions));

        Action = new RecordPart(owner, "Then", owner.ActionKinds,
                                TriggerWizardViewModel.Copy(branch.Actions.FirstOrDefault() ??
                                                            (object)new HideLayerAction()));
        // Actions after the first are kept as they were and appended unchanged by Build.
        _rest = branch.Actions.Skip(1).ToList();
        // Adding or removing a condition rebuilds the sentence; edits inside a condition reach it
        // through the RecordPart.
        Conditions.CollectionChanged += (_, _) => owner.UpdateSentence();
    }

    /// <summary>What happens. Only the first action is edited here; the ones after it are kept
    /// as they are.</summary>
    public RecordPart Action { get; }

    public ObservableCollection<ConditionRow> Conditions { get; } = [];

    /// <summary>The branch as it stands, for the trigger's list.</summary>
    public ElseIfBranch Build() => new()
    {
        Conditions = Conditions.Select(c => (TriggerCondition)TriggerWizardViewModel.Copy(c.Part.Value)).ToList(),
        Actions = [(TriggerAction)TriggerWizardViewModel.Copy(Action.Value), .._rest],
    };

    [RelayCommand]
    private void AddCondition() => Conditions.Add(_owner.NewConditionRow(Conditions));

    [RelayCommand]
    private void Remove() => _owner.RemoveElseIf(this);
}
