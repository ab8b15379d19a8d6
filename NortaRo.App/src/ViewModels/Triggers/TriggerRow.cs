using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Linking;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>
/// One row of the Triggers workspace: a single trigger plus the display strings,
/// segments and per-row commands its grid binds to. Rows always belong to a
/// <see cref="TriggerGroup"/> (object / state / interaction headers).
/// </summary>
public sealed class TriggerRow : ObservableObject
{
    /// <summary>Owner view model for row commands.</summary>
    private TriggersViewModel outline;

    /// <summary>Project root for token expansion and pickers.</summary>
    private Project _project;

    /// <summary>Cached display strings, computed once in the ctor; they don't change after.</summary>
    private readonly (string title, string icon) _presentation;

    /// <summary>Per-row cached segments, built on first read.</summary>
    private IReadOnlyList<TriggerSegment>? _detailSegments;
    /// <summary>
    /// Both segment lists are built once and never rebuilt, so after an edit the row still shows
    /// the old tokens. A changed trigger therefore needs a fresh row, not a refresh of this one.
    /// </summary>
    private IReadOnlyList<TriggerSegment>? _whenSegments;

    /// <summary>
    /// Commands are created lazily on first binding and then reused, so each row keeps one instance
    /// of each command and its CanExecute delegate.
    /// </summary>
    private RelayCommand? _edit;
    private RelayCommand? _delete;
    private RelayCommand? _moveUp;
    private RelayCommand? _moveDown;

    /// <summary>
    /// Creates a row bound to one trigger in one layer of one slide.
    /// </summary>
    /// <param name="owner">The owning outline view model.</param>
    /// <param name="trigger">The trigger to display.</param>
    /// <param name="layer">The layer that stores the trigger.</param>
    /// <param name="sentence">The plain summary sentence shown by the row.</param>
    /// <param name="group">The group (object / state / interactions) the row belongs to.</param>
    /// <param name="project">The project root, used to expand token display strings.</param>
    /// <param name="inherited">True when the trigger is shown but read only here.</param>
    /// <param name="shared">Set for rows holding a shared definition trigger: reads and edits go
    /// through the overlay onto the definition (affecting every copy).</param>
    public TriggerRow(TriggersViewModel owner, Trigger trigger, Layer layer, string sentence, TriggerGroup group, Project project, bool inherited = false, SharedTriggerView? shared = null)
    {
        // Only the owner, project and the flags are needed by the later calls. The presentation
        // and clause strings below read the trigger and project directly, so none of them depends
        // on another's result.
        outline = owner;
        _project = project;
        Shared = shared;
        IsInherited = inherited;
        // Implied is decided from the row's own trigger, not from the shared definition's, even
        // when the row is shared.
        IsImplied = PlayerTriggers.IsImplied(trigger);
        // Title and icon are fixed here from the action, so a changed action needs a rebuilt row
        // before the card shows the new verb or icon.
        _presentation = TriggerPresentation.Of(trigger.Action);
        Group = group;
        Trigger = trigger;
        Layer = layer;
        Sentence = sentence;
        // The clause strings are read from the row's Trigger, not from ModelTrigger. For shared
        // rows the text comes from the slide-side trigger while edits and Enabled go to the
        // definition's trigger.
        Detail = TriggerPresentation.Detail(trigger.Action, _project);
        When = TriggerPresentation.When(trigger, _project);
        Condition = TriggerPresentation.Condition(trigger, _project);
        Otherwise = TriggerPresentation.Otherwise(trigger, _project);
        ElseIfs = TriggerPresentation.ElseIfs(trigger, _project);
    }

    /// <summary>Set for shared-definition rows: editing the trigger routes through the overlay
    /// onto the definition.</summary>
    public SharedTriggerView? Shared { get; }

    /// <summary>True for shared-definition rows.</summary>
    public bool IsShared => Shared is not null;

    /// <summary>The trigger the commands address: the definition's trigger for shared rows.</summary>
    public Trigger ModelTrigger => Shared?.Shared ?? Trigger;

    /// <summary>The list the row's trigger lives in (the definition's for shared rows).</summary>
    public IList<Trigger> OwnerList => Shared?.Definition.Triggers ?? Layer.Triggers;

    /// <summary>Tooltip for the Shared badge on linked rows; null on a slide's own triggers.</summary>
    public string? SharedTip => Shared is { } v
        ? $"Shared trigger of the linked object {v.Definition.Name}: every copy runs it, and edits change all copies"
        : null;

    /// <summary>True when the trigger is inherited: shown, but read only here.</summary>
    public bool IsInherited { get; }

    /// <summary>Inverse of <see cref="IsInherited"/> for the grid's editability.</summary>
    public bool IsEditable => !IsInherited;

    /// <summary>True for a trigger the player implies: its tokens are read only and it can't be moved.</summary>
    public bool IsImplied { get; }

    /// <summary>The group this row belongs to (object / state / interactions).</summary>
    public TriggerGroup Group { get; }

    /// <summary>Live trigger; commands write through this reference.</summary>
    public Trigger Trigger { get; }

    /// <summary>Layer that stores <see cref="Trigger"/>.</summary>
    public Layer Layer { get; }

    /// <summary>Plain Player-speak sentence cached for list labels and accessibility text.</summary>
    public string Sentence { get; }

    /// <summary>Bold verb (Navigate / Show / Play Audio) on the action card.</summary>
    public string Title => _presentation.title;

    /// <summary>Icon key for the trigger's action.</summary>
    public string IconKey => _presentation.icon;

    /// <summary>Plain action clause.</summary>
    public string Detail { get; }

    /// <summary>
    /// Tokenized form of <see cref="Detail"/>: plain runs interleaved with in-place
    /// editable tokens, for the action card's message view. Computed once per row;
    /// tokens are read only for inherited, shared and implied rows.
    /// </summary>
    public IReadOnlyList<TriggerSegment> DetailSegments =>
        _detailSegments ??= TriggerTokens.ForAction(
            Detail,
            Trigger,
            TriggerTokens.SlideOf(Layer, _project),
            _project,
            outline.ExecuteFromRow,
            IsEditable && Shared is null && !IsImplied);

    /// <summary>Tokenized event clause, for the edit card's "When ..." message
    /// line. Computed once per row. Same read-only rule as the action.</summary>
    public IReadOnlyList<TriggerSegment> WhenSegments =>
        _whenSegments ??= TriggerTokens.ForEvent(
            When,
            Trigger,
            TriggerTokens.SlideOf(Layer, _project),
            outline.ExecuteFromRow,
            IsEditable && Shared is null && !IsImplied,
            _project);

    /// <summary>Plain event clause.</summary>
    public string When { get; }

    /// <summary>Plain Condition clause (empty for unconditional triggers).</summary>
    public string Condition { get; }

    /// <summary>Plain "otherwise do X" clause (or empty string).</summary>
    public string Otherwise { get; }

    /// <summary>Plain "else if [c2] do Y" chain (or empty string when no else-ifs).</summary>
    public string ElseIfs { get; }

    /// <summary>True when the trigger has conditions.</summary>
    public bool HasConditions => Trigger.Conditions.Count > 0;

    /// <summary>Read/write proxy for the trigger's Enabled flag.
    /// Setting through here routes through <see cref="TriggersViewModel.SetEnabled"/>.</summary>
    public bool Enabled
    {
        // The read goes through ModelTrigger, so a shared row reflects the definition's flag that
        // every copy runs.
        get => ModelTrigger.Enabled;
        set
        {
            // An unchanged value is dropped here, so a binding echoing the current state never
            // reaches SetEnabled and records nothing.
            if (value != ModelTrigger.Enabled)
            {
                // The model is not written here; the owner applies the change, and the getter
                // picks up the new value on the next read.
                outline.SetEnabled(this, value);
            }
        }
    }

    /// <summary>Open Edit dialog for this row.</summary>
    public RelayCommand EditCommand => _edit ??= new RelayCommand(() => outline.EditRow(this), () => IsEditable);

    /// <summary>Routes through <see cref="TriggersViewModel.DeleteRow"/>.</summary>
    public RelayCommand DeleteCommand => _delete ??= new RelayCommand(() => outline.DeleteRow(this), () => IsEditable);

    /// <summary>Move this row one slot up.</summary>
    public RelayCommand MoveUpCommand => _moveUp ??= new RelayCommand(() => outline.MoveRow(this, -1), () => IsEditable && !IsImplied);

    /// <summary>Move this row one slot down.</summary>
    public RelayCommand MoveDownCommand => _moveDown ??= new RelayCommand(() => outline.MoveRow(this, 1), () => IsEditable && !IsImplied);
}
