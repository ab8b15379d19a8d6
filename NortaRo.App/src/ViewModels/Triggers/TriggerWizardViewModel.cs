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
            var objectId = Value.GetType().GetProperty(nameof(ClickEvent.ObjectId))?.GetValue(Value) as string;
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
                var prop = value.Type.GetProperty(nameof(ClickEvent.ObjectId));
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

/// <summary>
/// The trigger wizard: what happens, when, on which conditions and in which else-if branches,
/// read back as one sentence. Works on copies; <see cref="Build"/> hands back the edited parts.
/// </summary>
public sealed partial class TriggerWizardViewModel : ObservableObject
{
    private readonly Project _project;
    private readonly Slide _slide;
    private readonly IReadOnlyList<TriggerAction> _elseActions;
    private string _sentence = string.Empty;

    public TriggerWizardViewModel(Project project, Slide slide, Layer layer, Trigger? existing, SlideObject? source)
    {
        _project = project;
        _slide = slide;
        Layer = layer;
        ActionKinds = TypeKind.For(typeof(TriggerAction));
        EventKinds = TypeKind.For(typeof(TriggerEvent));
        ConditionKinds = TypeKind.For(typeof(TriggerCondition));
        // A new trigger on a selected object starts as a click on it; otherwise as the slide's
        // timeline ending.
        Action = new RecordPart(this, "Then", ActionKinds, Copy(existing?.Action ?? new NextSlideAction()));
        Event = new RecordPart(this, "When", EventKinds, Copy(existing?.Event
            ?? (source is not null ? new ClickEvent { ObjectId = source.Id } : new TimelineEndsEvent())));
        foreach (var c in existing?.Conditions ?? []) Conditions.Add(new ConditionRow(this, Copy(c)));
        foreach (var b in existing?.ElseIfs ?? []) ElseIfs.Add(new ElseIfRow(this, b));
        _elseActions = existing?.ElseActions ?? [];
        Enabled = existing?.Enabled ?? true;
        IsNew = existing is null;
        Conditions.CollectionChanged += (_, _) => UpdateSentence();
        ElseIfs.CollectionChanged += (_, _) => UpdateSentence();
        UpdateSentence();
    }

    public Layer Layer { get; }
    public bool IsNew { get; }
    public bool Enabled { get; set; }

    public IReadOnlyList<TypeKind> ActionKinds { get; }
    public IReadOnlyList<TypeKind> EventKinds { get; }
    public IReadOnlyList<TypeKind> ConditionKinds { get; }

    public RecordPart Action { get; }
    public RecordPart Event { get; }
    public ObservableCollection<ConditionRow> Conditions { get; } = [];
    public ObservableCollection<ElseIfRow> ElseIfs { get; } = [];

    /// <summary>The trigger as it reads now.</summary>
    public string Sentence { get => _sentence; private set => SetProperty(ref _sentence, value); }

    /// <summary>A shallow copy of a step record, so the wizard never edits the trigger it was given.</summary>
    public static object Copy(object value) => MemberwiseCopy.Invoke(value, null)!;

    private static readonly MethodInfo MemberwiseCopy =
        typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>The action, event, conditions and else actions as they stand.</summary>
    public (TriggerAction, TriggerEvent, IReadOnlyList<TriggerCondition>, IReadOnlyList<TriggerAction>) Build() =>
        ((TriggerAction)Copy(Action.Value), (TriggerEvent)Copy(Event.Value),
         Conditions.Select(c => (TriggerCondition)Copy(c.Part.Value)).ToList(), _elseActions);

    public IReadOnlyList<ElseIfBranch> BuildElseIfs() => ElseIfs.Select(b => b.Build()).ToList();

    internal void UpdateSentence()
    {
        // Called while the parts are still being made; the constructor reads it once at the end.
        if (Action is null || Event is null) return;
        var (a, e, c, el) = Build();
        Sentence = TriggerDescriber.Describe(new Trigger
        {
            Action = a, Event = e, Conditions = c, ElseActions = el, ElseIfs = BuildElseIfs(),
        }, _project);
    }

    internal ConditionRow NewConditionRow(ObservableCollection<ConditionRow>? list) =>
        new(this, Activator.CreateInstance(ConditionKinds[0].Type)!, list);

    internal void RemoveCondition(ConditionRow row) => Conditions.Remove(row);

    internal void RemoveElseIf(ElseIfRow row) => ElseIfs.Remove(row);

    [RelayCommand]
    private void AddCondition() => Conditions.Add(NewConditionRow(null));

    [RelayCommand]
    private void AddElseIf() => ElseIfs.Add(new ElseIfRow(this, new ElseIfBranch
    {
        Conditions = [(TriggerCondition)Activator.CreateInstance(ConditionKinds[0].Type)!],
    }));

    /// <summary>One editor per settable field of the part's record. Objects, layers, slides,
    /// states and variables are picked from what the course has.</summary>
    internal IEnumerable<PropertyEditor> FieldsFor(RecordPart part)
    {
        var value = part.Value;
        if (value is JumpToSlideAction or NextSlideAction or PreviousSlideAction)
        {
            // Next and previous slide are jumps too; picking one swaps the record's kind.
            var options = new List<ChoiceOption> { new("Next slide", "next"), new("Previous slide", "previous") };
            options.AddRange(_project.AllSlides().Select(s => new ChoiceOption(s.Name, s.Id)));
            yield return new ChoiceEditor("Slide", options,
                () => [part.Value switch { NextSlideAction => "next", PreviousSlideAction => "previous", JumpToSlideAction j => j.SlideId, _ => null }],
                v => Write(part, v switch
                {
                    "next" => new NextSlideAction(),
                    "previous" => new PreviousSlideAction(),
                    _ => new JumpToSlideAction { SlideId = (string)v },
                }, rebuild: false));
            yield break;
        }
        foreach (var p in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // The joining word and brackets of a condition have their own controls on the row.
            if (!p.CanWrite || p.GetIndexParameters().Length > 0
                || p.Name is nameof(TriggerCondition.Logic) or nameof(TriggerCondition.OpenGroups) or nameof(TriggerCondition.CloseGroups))
                continue;
            if (EditorFor(part, p) is { } editor) yield return editor;
        }
    }

    private PropertyEditor? EditorFor(RecordPart part, PropertyInfo p)
    {
        var label = ChoiceEditor.Humanize(p.Name);
        object? Read() => p.GetValue(part.Value);
        // The record is copied, changed and put back; a new object changes which states it has.
        void Set(object? v) => Write(part, With(part.Value, p, v), rebuild: p.Name.EndsWith("ObjectId", StringComparison.Ordinal));
        var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;

        if (type == typeof(string) && Picks(part, p.Name) is { } options)
            return new ChoiceEditor(label, options, () => [Read()], v => Set(v));
        if (type == typeof(string) && p.Name is "Script" or "Code" or "JavaScript")
            return new CodeEditor(label, () => (string?)Read() ?? string.Empty, v => Set(v)) { Snippets = ScriptSnippets.For(_project, _slide) };
        if (type == typeof(string))
            return new TextEditor(label, () => [(string?)Read()], v => Set(v));
        if (type == typeof(bool))
            return new BoolEditor(label, () => [(bool)(Read() ?? false)], v => Set(v));
        if (type.IsEnum)
            return new ChoiceEditor(label, Enum.GetValues(type).Cast<object>()
                .Select(v => new ChoiceOption(ChoiceEditor.Humanize(v.ToString()!), v)).ToList(), () => [Read()], v => Set(v));
        if (type == typeof(double) || type == typeof(int) || type == typeof(float) || type == typeof(long))
            return new NumberEditor(label, () => [Convert.ToDouble(Read() ?? 0d)], v => Set(Convert.ChangeType(v, type)))
            { Decimals = type == typeof(double) || type == typeof(float) ? 2 : 0, Unit = null };
        return null;
    }

    /// <summary>The choices for a field that names something in the course, or null for free text.</summary>
    private IReadOnlyList<ChoiceOption>? Picks(RecordPart part, string name)
    {
        if (name.EndsWith("ObjectId", StringComparison.Ordinal))
            return TriggerTokens.Objects(_slide).Select(o => new ChoiceOption(o.Name, o.Id)).ToList();
        if (name.EndsWith("LayerId", StringComparison.Ordinal))
            return _slide.AllLayers().Select(l => new ChoiceOption(l.Name, l.Id)).ToList();
        if (name.EndsWith("SlideId", StringComparison.Ordinal))
            return _project.AllSlides().Select(s => new ChoiceOption(s.Name, s.Id)).ToList();
        if (name.StartsWith("Variable", StringComparison.Ordinal) && name.EndsWith("Name", StringComparison.Ordinal))
            return _project.Variables.Select(v => new ChoiceOption(v.Name, v.Name)).ToList();
        if (name == "StateName"
            && part.Value.GetType().GetProperty(nameof(ClickEvent.ObjectId))?.GetValue(part.Value) is string id
            && TriggerTokens.FindObject(id, _slide) is { } owner)
            return TriggerTokens.StateNamesOf(owner).Select(n => new ChoiceOption(n, n)).ToList();
        return null;
    }

    private static object With(object record, PropertyInfo p, object? v)
    {
        var copy = Copy(record);
        p.SetValue(copy, v);
        return copy;
    }

    private void Write(RecordPart part, object value, bool rebuild)
    {
        part.ReplaceValue(value);
        if (rebuild) part.Changed(rebuild: true);
        UpdateSentence();
    }
}
