/*
 * Builds the trigger list for the document's current slide or master session, and turns list
 * actions into undoable document commands. Rebuild is the hub: it runs on model changes, on slide
 * or layer switches and on filter edits. It sorts each shown layer's triggers into slide, folder,
 * per-object, shared and player groups, then adds inherited master and layout groups, flattens
 * them into Rows, and restores the selection and each group's collapsed state. Apply, Delete,
 * ToggleEnabled, Paste, the move actions and the share actions build IModelCommand instances and
 * run them through the document's Execute, and most then seal the undo merge. Implied player
 * triggers exist only as rows, so changing them first writes the slide's implied set out as real
 * triggers through PlayerTriggers.Materialize.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Linking;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Runtime;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>Every trigger authored for the current slide, grouped by what each one is about.</summary>
public sealed partial class TriggersViewModel : ObservableObject
{
    /// <summary>
    /// Source of the project, current slide, active layer, selection, dialogs and undo history;
    /// model changes made here go through its Execute.
    /// </summary>
    private readonly DocumentViewModel _doc;
    /// <summary>
    /// Read from TriggerClipboard.Shared on each access rather than held in a field.
    /// </summary>
    private static TriggerClipboard Clipboard => TriggerClipboard.Shared;
    /// <summary>
    /// A filter of only spaces counts as no filter, which matches Rebuild trimming the text before
    /// matching.
    /// </summary>
    public bool IsFiltering => !string.IsNullOrWhiteSpace(Filter);
    /// <summary>
    /// Keys of the groups the author collapsed. Groups are recreated on every Rebuild, so this set
    /// is what carries the collapsed state across rebuilds.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<string> _collapsed = new();

    /// <summary>
    /// Each change reruns Rebuild through OnFilterChanged.
    /// </summary>
    [ObservableProperty] private string _filter = string.Empty;
    /// <summary>
    /// Changing the selection re-evaluates CanExecute for every row command listed here and raises
    /// change for the copy targets and the toggle header and icon.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(EditCommand), nameof(DeleteCommand),
        nameof(MoveUpCommand), nameof(MoveDownCommand), nameof(CopyCommand), nameof(CopyGroupCommand),
        nameof(MoveToFolderCommand), nameof(ToggleEnabledCommand), nameof(ShareWithCopiesCommand),
        nameof(MakeLocalCommand)), NotifyPropertyChangedFor(nameof(CopyTargets), nameof(ToggleEnabledHeader),
        nameof(ToggleEnabledIcon))]
    private TriggerRow? _selected;
    /// <summary>
    /// Cleared and refilled by Rebuild; Rows is the same content flattened in the same order.
    /// </summary>
    public ObservableCollection<TriggerGroup> Groups { get; } = new();
    /// <summary>Every row in <see cref="Groups"/>, flattened — what the list itself renders.</summary>
    public ObservableCollection<TriggerRow> Rows { get; } = new();
    /// <summary>
    /// Maps the per-copy Trigger shown in a shared row back to its SharedTriggerView, so Apply and
    /// ApplyMaterializing can tell a shared row's trigger from an authored one. Entries are added
    /// by AddSharedGroups, and the weak keys do not keep triggers alive.
    /// </summary>
    private readonly ConditionalWeakTable<Trigger, SharedTriggerView> _shared = new();

    /// <summary>The rows the list has selected. Just <see cref="Selected"/> when only one is.</summary>
    private System.Collections.Generic.IReadOnlyList<TriggerRow> _selectedRows = System.Array.Empty<TriggerRow>();

    /// <summary>
    /// Subscribes to model changes, slide and layer switches and canvas selection, then calls
    /// Rebuild once so the list is filled before any of those events fire.
    /// </summary>
    public TriggersViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        doc.ModelChanged += (_, _) => Rebuild();
        // Only CurrentSlide and ActiveLayer changes rebuild; other document property changes are
        // ignored here.
        doc.PropertyChanged += (_, e) => { if (e.PropertyName is nameof(DocumentViewModel.CurrentSlide)
            or nameof(DocumentViewModel.ActiveLayer)) Rebuild(); };
        // A selection change does not rebuild. It only relights groups and refreshes the paste
        // header, because the paste targets are the selected objects.
        doc.Selection.Changed += (_, _) =>
        {
            HighlightSelection();
            OnPropertyChanged(nameof(PasteHeader));
        };
        Rebuild();
    }

    /// <summary>
    /// Every edit of the filter text rebuilds the whole list.
    /// </summary>
    partial void OnFilterChanged(string value) => Rebuild();

    /// <summary>
    /// In a master session this names the layout being edited, or the master when no layout is: a
    /// layout "Title" gives "Triggers · Title layout". Outside one, a non-base active layer gives
    /// "Triggers · " plus its name, and the base layer or no layer gives plain "Triggers".
    /// </summary>
    public string Header => _doc.MasterSession is { } session
        ? $"Triggers · {(session.Layout?.Name is { } name ? name + " layout" : session.Master.Name + " master")}"
        : _doc.ActiveLayer is { IsBase: false } and var layer ? $"Triggers · {layer.Name}" : "Triggers";
    /// <summary>
    /// Add passes the layer, a null trigger and the primary selected object. Edit and EditRow pass
    /// the row's layer and trigger with a null object. Apply takes the same layer and existing
    /// trigger back.
    /// </summary>
    public event Action<Layer, Trigger?, SlideObject?>? WizardRequested;
    /// <summary>
    /// The active layer when it belongs to the current slide, otherwise the slide's base layer, and
    /// null with no slide. This keeps an ActiveLayer from another slide from being listed or
    /// written to.
    /// </summary>
    private Layer? Layer
    {
        get
        {
            var slide = _doc.CurrentSlide;
            var layer = _doc.ActiveLayer;
            if (slide is null) return null;
            return layer is not null && slide.AllLayers().Contains(layer) ? layer : slide.BaseLayer;
        }
    }

    /// <summary>Rebuild the whole list, keeping what the author had selected when there is something to find again.</summary>
    public void Rebuild()
    {
        // The selected trigger and shared copy are captured before the rows are thrown away, so
        // the matching new row can be selected again at the end.
        var selectedTrigger = Selected?.ModelTrigger;
        var selectedCopy = Selected?.Shared?.Copy;
        Groups.Clear();
        Rows.Clear();
        // Raised before the early return, so the header and filter state update even when there is
        // no slide to list.
        OnPropertyChanged(nameof(Header));
        OnPropertyChanged(nameof(IsFiltering));
        // With no slide, Groups and Rows stay empty and Selected is left as it was.
        if (Layer is not { } layer) return;
        var project = _doc.Project;
        var filter = Filter.Trim();
        // Every TriggerDescriber call below runs inside this scope on the current slide, which
        // closes when Rebuild returns.
        using var _ = TriggerDescriber.PreferSlide(_doc.CurrentSlide);
        // Filtered, the author is looking for a behavior and may not remember which layer it's on.
        // A layer shown inside a slide marks which one each trigger belongs to.
        var targets = IsFiltering && _doc.CurrentSlide is { } s ? s.AllLayers() : new[] { layer };
        foreach (var l in targets)
        {
            // Only used while filtering, for layers other than the active one. If "Quiz" is the
            // active layer, the base layer's groups get "Slide · " and a layer "Intro" gets "Intro
            // · ". The slide or layer group itself takes no prefix because its title already names
            // the layer.
            var prefix = IsFiltering && l != layer ? l.IsBase ? "Slide · " : l.Name + " · " : string.Empty;
            var onSlide = new TriggerGroup(l.IsBase ? "Slide triggers" : "Layer triggers · " + l.Name, null,
                l.IsBase ? TriggerGroupKind.Slide : TriggerGroupKind.Layer);
            // Folder names match case-insensitively, so "Intro" and "intro" share one group,
            // titled with the spelling seen first.
            var folders = new System.Collections.Generic.Dictionary<string, TriggerGroup>(System.StringComparer.OrdinalIgnoreCase);
            // Keyed by object id rather than name, so two objects with the same name still get
            // separate groups.
            var byObject = new System.Collections.Generic.Dictionary<string, TriggerGroup>();
            var player = new TriggerGroup(prefix + "Player triggers", null, TriggerGroupKind.Player);
            foreach (var trigger in l.Triggers)
            {
                var described = Describe(trigger);
                // A trigger is kept when the filter appears, case-insensitively, in either its
                // description or its folder name. The filter "nav" keeps a trigger in folder
                // "Navigation" even when its description never says "nav".
                if (filter.Length > 0 && !described.Contains(filter, System.StringComparison.OrdinalIgnoreCase)
                    && !(trigger.Folder?.Contains(filter, System.StringComparison.OrdinalIgnoreCase) ?? false))
                    continue;
                var sourceId = trigger.Event.GetSourceObjectId();
                // The object the event comes from is looked up through NearObject first, then
                // across the project. If neither finds it, the trigger falls back to the slide or
                // layer group.
                var about = sourceId is null ? null : TriggerDescriber.NearObject(sourceId) ?? project.FindObject(sourceId);
                // Despite its name, this picks the group. A folder wins first, then a player
                // button event, then the source object, and anything else goes to the slide or
                // layer group. A click on a button whose trigger sits in folder "Quiz" lands under
                // "Quiz", not under the button.
                var row = trigger.Folder is { } folder
                    ? folders.TryGetValue(folder, out var byFolder) ? byFolder
                        : folders[folder] = new TriggerGroup(prefix + folder, null, TriggerGroupKind.Folder)
                    : trigger.Event is PlayerButtonClickEvent ? player
                    : about is null ? onSlide
                    : byObject.TryGetValue(about.Id, out var byAbout) ? byAbout
                        : byObject[about.Id] = new TriggerGroup(prefix + about.Name, about, TriggerGroupKind.Object);
                // The last argument is false here and true only for the master and layout rows
                // added below.
                row.Rows.Add(new TriggerRow(this, trigger, l, described, row, project, false));
            }
            // Implied default player triggers are listed only on the current slide's base layer,
            // and not in a master session. They are matched on description alone, since they have
            // no folder.
            if (l.IsBase && _doc.MasterSession is null && _doc.CurrentSlide is { } implied
                && implied.BaseLayer == l)
                foreach (var trigger in PlayerTriggers.ImpliedDefaults(implied))
                {
                    var described = Describe(trigger);
                    if (filter.Length == 0 || described.Contains(filter, System.StringComparison.OrdinalIgnoreCase))
                        player.Rows.Add(new TriggerRow(this, trigger, l, described, player, project, false));
                }
            // Unfiltered, the slide or layer group is added even when it is empty. Filtered, it is
            // added only when something matched. Group order per layer is slide, folders, objects,
            // shared, then player.
            if (!IsFiltering || onSlide.Rows.Count > 0) Groups.Add(onSlide);
            foreach (var group in folders.Values) Groups.Add(group);
            foreach (var group in byObject.Values) Groups.Add(group);
            // Shared symbol triggers are left out while editing a master or layout.
            if (_doc.MasterSession is null) AddSharedGroups(l, prefix, filter);
            if (player.Rows.Count > 0) Groups.Add(player);
        }

        // Inherited master and layout groups appear only when the active layer is the base layer.
        // They come after every layer's groups, and their rows are tied to the active layer.
        if (layer.IsBase)
            foreach (var (name, triggers) in InheritedSources())
            {
                var group = new TriggerGroup(name, null, TriggerGroupKind.Master);
                foreach (var trigger in triggers)
                {
                    var described = Describe(trigger);
                    if (filter.Length == 0 || described.Contains(filter, System.StringComparison.OrdinalIgnoreCase))
                        group.Rows.Add(new TriggerRow(this, trigger, layer, described, group, project, true));
                }
                if (group.Rows.Count > 0) Groups.Add(group);
            }
        foreach (var group in Groups)
        {
            var key = group.Key;
            // While filtering, every group is forced open without touching _collapsed, so clearing
            // the filter restores the author's choices.
            group.IsExpanded = IsFiltering || !_collapsed.Contains(key);
            // The handler records expand and collapse into _collapsed only while not filtering, so
            // the forced expansion of a filtered view is never saved.
            group.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(TriggerGroup.IsExpanded) || IsFiltering) return;
                if (group.IsExpanded) _collapsed.Remove(key); else _collapsed.Add(key);
            };
            // Rows follows group order, so the flat list the view renders matches the grouping.
            foreach (var row in group.Rows) Rows.Add(row);
        }
        // A row matches when it holds the same trigger object or, for implied rows, the same Id,
        // and also belongs to the same shared copy (both null for ordinary rows). When nothing
        // matches, Selected becomes null.
        Selected = Groups.SelectMany(g => g.Rows).FirstOrDefault(r => (ReferenceEquals(r.ModelTrigger, selectedTrigger)
            || (r.IsImplied && selectedTrigger is not null && r.Trigger.Id == selectedTrigger.Id))
            && ReferenceEquals(r.Shared?.Copy, selectedCopy));
        HighlightSelection();
        RefreshPaste();
    }

    /// <summary>The shared triggers on a layer's objects, one group per object — or per symbol
    /// when a symbol is used twice, so two buttons called "Play button" stay apart.</summary>
    private void AddSharedGroups(Layer layer, string prefix, string filter)
    {
        var project = _doc.Project;
        // Views are grouped by the copy object, so each placed copy of a symbol gets its own group
        // even when two copies share a name.
        foreach (var objects in SymbolTriggers.SharedOn(project, layer.AllObjects()).GroupBy(v => v.Copy))
        {
            var definition = objects.First().Definition;
            var copy = objects.Key;
            // A copy named like its symbol shows just that name. A copy renamed "Big play" of
            // symbol "Play button" shows "Big play (Play button)".
            var name = string.Equals(copy.Name, definition.Name, System.StringComparison.Ordinal)
                ? definition.Name : $"{copy.Name} ({definition.Name})";
            var group = new TriggerGroup(prefix + "Shared · " + name, copy, TriggerGroupKind.Shared) { Definition = definition };
            foreach (var view in objects)
            {
                var described = Describe(view.AsCopy);
                // Shared rows also match on the symbol's name, so filtering by a symbol name shows
                // every trigger shared by it.
                if (filter.Length > 0 && !described.Contains(filter, System.StringComparison.OrdinalIgnoreCase)
                    && !definition.Name.Contains(filter, System.StringComparison.OrdinalIgnoreCase)) continue;
                // Only rows that pass the filter are registered, so _shared holds entries for the
                // shared rows currently listed.
                _shared.AddOrUpdate(view.AsCopy, view);
                group.Rows.Add(new TriggerRow(this, view.AsCopy, layer, described, group, project, false, view));
            }
            if (group.Rows.Count > 0) Groups.Add(group);
        }
    }

    /// <summary>Rows an author could share with every copy: editable, and about a symbol's own action.</summary>
    private System.Collections.Generic.List<TriggerRow> ShareableRows()
    {
        if (_doc.CurrentSlide is null) return new();
        // A row qualifies when it is not inherited, not already shared, and sits in an object
        // group whose object has a SymbolId. That symbol must also be found and pass
        // SymbolSync.Compatible.
        return SelectedRows.Where(r => r is { IsInherited: false, Shared: null } && r.Group is { Kind: TriggerGroupKind.Object, Object: { } obj } group
            && obj.SymbolId is not null && SymbolSync.Find(_doc.Project, obj) is { } symbol
            && SymbolSync.Compatible(symbol, obj)).ToList();
    }

    /// <summary>Rows an author could make local again: authored copies of a shared trigger.</summary>
    private System.Collections.Generic.List<TriggerRow> SharedRows() =>
        SelectedRows.Where(r => r.Shared is not null).ToList();

    /// <summary>
    /// ShareableRows and SharedRows rescan the selection on every call, so CanExecute, the headers
    /// and the Show flags always reflect the current SelectedRows.
    /// </summary>
    private bool CanShareWithCopies() => ShareableRows().Count > 0;
    private bool CanMakeLocal() => SharedRows().Count > 0;

    /// <summary>
    /// Zero or one row uses the singular wording; three rows gives "Share 3 Triggers with All
    /// Copies".
    /// </summary>
    public string ShareHeader => ShareableRows().Count switch
    {
        var n when n <= 1 => "Share with All Copies",
        var n => $"Share {n} Triggers with All Copies"
    };

    public string MakeLocalHeader => SharedRows().Count switch
    {
        var n when n <= 1 => "Make Local",
        var n => $"Make {n} Triggers Local"
    };

    public bool ShowShare => CanShareWithCopies();
    public bool ShowMakeLocal => CanMakeLocal();

    [RelayCommand(CanExecute = nameof(CanShareWithCopies))]
    private void ShareWithCopies()
    {
        if (_doc.CurrentSlide is not { } slide) return;
        // One Share command per object; Share may return something that is not an IModelCommand,
        // and OfType drops it.
        var commands = ShareableRows().GroupBy(r => r.Group.Object!)
            .Select(g => SymbolTriggers.Share(_doc.Project, slide, g.Key, g.Select(r => r.Trigger)))
            .OfType<IModelCommand>().ToList();
        if (commands.Count == 0) return;
        // A single command runs as is; several are wrapped in one composite so one undo reverts
        // them all.
        _doc.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand("Share Triggers", commands));
        _doc.Undo.SealMerge();
        // Clearing the multi-selection after the change refreshes every header and CanExecute that
        // depends on it.
        SetSelectedRows(System.Array.Empty<TriggerRow>());
    }

    [RelayCommand(CanExecute = nameof(CanMakeLocal))]
    private void MakeLocal()
    {
        // Grouped by symbol definition. Distinct makes a shared trigger selected under two copies
        // be unshared only once.
        var commands = SharedRows().Select(r => r.Shared!).GroupBy(v => v.Definition)
            .Select(g => SymbolTriggers.Unshare(_doc.Project, g.Key,
                g.Select(v => v.Shared).Distinct()))
            .OfType<IModelCommand>().ToList();
        if (commands.Count == 0) return;
        _doc.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand("Make Triggers Local", commands));
        _doc.Undo.SealMerge();
        SetSelectedRows(System.Array.Empty<TriggerRow>());
    }


    /// <summary>Call after anything that copies, pastes or changes what the current selection holds.</summary>
    public void RefreshPaste()
    {
        // The paste command, the clipboard count and the paste header all depend on clipboard
        // content.
        PasteCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(ClipboardCount));
        OnPropertyChanged(nameof(PasteHeader));
    }
    /// <summary>The master and layout triggers the current slide, or the layout being edited, inherits.</summary>
    private System.Collections.Generic.IEnumerable<(string Name, System.Collections.Generic.IReadOnlyList<Trigger> Triggers)> InheritedSources()
    {
        var project = _doc.Project;
        // Editing a layout inherits only the master's triggers. Editing the master itself yields
        // nothing.
        if (_doc.MasterSession is { } session)
        {
            if (session.Layout is not null && session.Master.Triggers.Count > 0)
                yield return ("Slide master · " + session.Master.Name, session.Master.Triggers);
            yield break;
        }
        SlideLayout layout;
        // A slide with no layout id, or one whose layout is not found, inherits nothing.
        if (_doc.CurrentSlide?.LayoutId is not { } layoutId || project.FindLayout(layoutId) is not { } side) yield break; else layout = side;
        // Master triggers come before layout triggers, and each group is yielded only when it has
        // triggers.
        if (project.Masters.FirstOrDefault(m => m.Layouts.Contains(layout)) is { } master && master.Triggers is { Count: > 0 })
            yield return ("Slide master · " + master.Name, master.Triggers);
        if (layout.Triggers.Count > 0) yield return ("Slide layout · " + layout.Name, layout.Triggers);
    }

    private string Describe(Trigger t)
    {
        var text = TriggerDescriber.Describe(t, _doc.Project);
        // Else actions are appended in lower case after "; otherwise ", separated by commas.
        // Else-if branches are not described, so the filter cannot match text inside them.
        return t.ElseActions.Count == 0 ? text
            : text + "; otherwise " + string.Join(", ", t.ElseActions.Select(a => TriggerDescriber.DescribeAction(a, _doc.Project).ToLowerInvariant()));
    }

    /// <summary>Light the group that belongs to the selection in the canvas or Explorer.</summary>
    private void HighlightSelection()
    {
        // Groups are matched to the selection by object id. Groups with no object are never
        // highlighted.
        var ids = System.Linq.Enumerable.ToHashSet(_doc.Selection.Items.Select(o => o.Id));
        foreach (var group in Groups) group.IsHighlighted = group.Object is not null && ids.Contains(group.Object.Id);
    }

    [RelayCommand] private void Add()
    {
        // Does nothing without a current slide, because Layer is then null.
        if (Layer is { } layer) WizardRequested?.Invoke(layer, null, _doc.Selection.Primary);
    }
    /// <summary>
    /// Inherited rows can be copied but not edited, deleted, moved or toggled, so those commands
    /// use this check while Copy uses HasAnySelection.
    /// </summary>
    private bool HasSelection() => Selected is { IsInherited: false };

    /// <summary>Something selected, including an inherited trigger — that one may be copied, just not changed here.</summary>
    private bool HasAnySelection() => Selected is not null;

    [RelayCommand(CanExecute = nameof(HasSelection))] private void Edit()
    {
        if (Selected is { } r) WizardRequested?.Invoke(r.Layer, r.Trigger, null);
    }

    public void Apply(Layer layer, Trigger? existing, TriggerWizardViewModel wizard)
    {
        // The wizard's result is unpacked into action, event, conditions and else actions, with
        // else-if branches built separately.
        var (a, e, c, el) = wizard.Build();
        var branches = wizard.BuildElseIfs();
        // Edits that touch implied player triggers or Back/Next buttons are handled entirely by
        // ApplyMaterializing. Only when it returns false does the code below run.
        if (ApplyMaterializing(layer, existing, wizard, a, e, c, el, branches)) return;

        if (existing is null)
        {
            var trigger = new Trigger
            {
                Action = a, Event = e, Conditions = c, ElseActions = el, ElseIfs = branches, Enabled = wizard.Enabled
            };
            _doc.Execute(ModelCommands.AddTrigger(layer, trigger));
            Rebuild();
            // Rebuild runs before the search so a row for the new trigger exists to be selected.
            Selected = Groups.SelectMany(g => g.Rows).FirstOrDefault(r => ReferenceEquals(r.Trigger, trigger));
        }
        else if (_shared.TryGetValue(existing, out var view))
        {
            // Shared by every copy: the edit goes to the symbol's own trigger.
            var changed = existing.Clone();
            changed.Action = a; changed.Event = e; changed.Conditions = c;
            changed.ElseActions = el; changed.ElseIfs = branches;
            // A shared trigger keeps its own Enabled value; the wizard's Enabled is only used when
            // creating a trigger.
            changed.Enabled = view.Shared.Enabled;
            // If EditShared returns null, nothing is executed.
            if (SymbolTriggers.EditShared(view.Definition, view.Shared, view.Copy, changed) is { } command)
                _doc.Execute(command);
        }
        else
        {
            var commands = EditCommands(existing, a, e, c, el, branches);
            _doc.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand("Edit Trigger", commands));
        }
        // Sealing the undo merge keeps the next edit from merging into this one.
        _doc.Undo.SealMerge();
    }

    /// <summary>Every property edit Apply makes on an existing trigger, for an authored one.</summary>
    private static List<IModelCommand> EditCommands(Trigger existing, TriggerAction a, TriggerEvent e,
        IReadOnlyList<TriggerCondition> c, IReadOnlyList<TriggerAction> el, IReadOnlyList<ElseIfBranch> ei)
    {
        // Action, event and conditions always go through EditTrigger. Else actions and else-if
        // branches each get a property command only when they differ element by element from what
        // the trigger holds.
        var commands = new List<IModelCommand> { ModelCommands.EditTrigger(existing, a, e, c) };
        if (!existing.ElseActions.SequenceEqual(el))
            commands.Add(new SetPropertyCommand<IReadOnlyList<TriggerAction>>(existing, nameof(Trigger.ElseActions),
                () => existing.ElseActions, v => existing.ElseActions = v, el, "Edit Trigger"));
        if (!SameBranches(existing.ElseIfs, ei))
            commands.Add(new SetPropertyCommand<IReadOnlyList<ElseIfBranch>>(existing, nameof(Trigger.ElseIfs),
                () => existing.ElseIfs, v => existing.ElseIfs = v, ei, "Edit Trigger"));
        return commands;
    }

    /// <summary>The slide whose implied triggers an edit may write into, or null while it can't.</summary>
    private Slide? ImpliedSlide(Layer layer)
    {
        // Null in a master session, with no slide, when the slide already has explicit player
        // triggers, or when the layer is not on that slide.
        if (_doc.MasterSession is not null || _doc.CurrentSlide is not { ExplicitPlayerTriggers: false } slide
            || !slide.AllLayers().Contains(layer)) return null;
        return slide;
    }

    private static bool IsNavTrigger(TriggerEvent e) =>
        e is PlayerButtonClickEvent { Button: PlayerNavButton.Previous or PlayerNavButton.Next };

    /// <summary>Apply without a row to edit in place: materialise the slide's implied player
    /// triggers into <paramref name="layer"/>, then add or change over the copies. False when
    /// there is nothing that needs materialising.</summary>
    private bool ApplyMaterializing(Layer layer, Trigger? existing, TriggerWizardViewModel wizard,
        TriggerAction a, TriggerEvent e, IReadOnlyList<TriggerCondition> c, IReadOnlyList<TriggerAction> el,
        IReadOnlyList<ElseIfBranch> ei)
    {
        var edited = existing is not null && PlayerTriggers.IsImplied(existing);
        // Returns false when no slide has implied triggers to write, when the trigger is a shared
        // copy, or when neither the trigger nor the new or existing event is an implied trigger or
        // a Back/Next button click. Adding a Next-button trigger on a slide still using implied
        // defaults takes this path, so the defaults become real beside the new one.
        if (ImpliedSlide(layer) is not { } slide || existing is not null && _shared.TryGetValue(existing, out _)
            || !edited && !IsNavTrigger(e) && existing is not { Event: PlayerButtonClickEvent { Button: PlayerNavButton.Previous or PlayerNavButton.Next } })
            return false;
        Trigger MakeTrigger() => new()
        {
            Action = a, Event = e, Conditions = c, ElseActions = el, ElseIfs = ei, Enabled = wizard.Enabled
        };
        var made = edited ? MakeTrigger() : null;
        // When an implied trigger is edited, its replacement is passed to Materialize under the
        // implied trigger's Id, so it is written out in that trigger's place with no separate edit
        // command.
        var asImplied = made is null ? null : new System.Collections.Generic.Dictionary<string, Trigger> { [existing!.Id] = made };
        var commands = PlayerTriggers.Materialize(slide, asImplied).ToList();
        // A new trigger is added after the materialized ones; an existing authored Back/Next
        // trigger gets its ordinary edit commands instead.
        if (existing is null) commands.Add(ModelCommands.AddTrigger(layer, made = MakeTrigger()));
        else if (!edited) commands.AddRange(EditCommands(existing, a, e, c, el, ei));
        _doc.Execute(new CompositeCommand(existing is null ? "Add Trigger" : "Edit Trigger", commands));
        _doc.Undo.SealMerge();
        Rebuild();
        // made stays null when an authored Back/Next trigger was edited, so the selection is left
        // to Rebuild in that case.
        if (made is not null) Selected = Rows.FirstOrDefault(r => ReferenceEquals(r.Trigger, made));
        return true;
    }

    /// <summary>Commands that write the slide's implied player triggers out as real ones, each
    /// implied row in <paramref name="rows"/> replaced by what <paramref name="impliedAs"/> gives.
    /// Nothing when none of them is implied — or, when removing, none is a Back or Next button.</summary>
    private System.Collections.Generic.List<IModelCommand> MaterializeFor(
        System.Collections.Generic.IReadOnlyList<TriggerRow> rows, bool removing, System.Func<Trigger, Trigger?> impliedAs)
    {
        // The slide comes from the first row whose layer is on a slide that still has implied
        // triggers.
        var slide = rows.Select(r => ImpliedSlide(r.Layer)).FirstOrDefault(s => s is not null);
        // For a delete, an unshared Back or Next trigger also forces materialization, even when no
        // selected row is implied.
        if (slide is null || !rows.Any(r => r.IsImplied || (removing && r.Shared is null && IsNavTrigger(r.Trigger.Event)))) return new();
        // Keyed by the implied trigger's Id. DeleteRows maps each one to null, while the toggles
        // map it to an enabled or disabled copy.
        var asImplied = rows.Where(r => r.IsImplied)
            .ToDictionary(r => r.Trigger.Id, r => impliedAs(r.Trigger));
        return PlayerTriggers.Materialize(slide, asImplied).ToList();
    }

    /// <summary>A fresh copy of an implied trigger, switched on or off.</summary>
    private static Trigger WithEnabled(Trigger implied, bool on)
    {
        // The copy takes only the action and event, with no conditions; then Enabled is set.
        var copy = Trigger.Create(implied.Action, implied.Event, System.Array.Empty<TriggerCondition>());
        copy.Enabled = on;
        return copy;
    }

    /// <summary>One command removing every target (shared ones from their symbol) —
    /// implied ones are dropped while the slide's other player triggers are written out.</summary>
    private void DeleteRows(System.Collections.Generic.IReadOnlyList<TriggerRow> targets)
    {
        if (targets.Count == 0) return;
        // Materialization commands come first, so the slide's remaining player triggers are
        // written out before any removal runs.
        var commands = MaterializeFor(targets, true, _ => null);
        // Grouping by model trigger removes a shared trigger once, even when it is selected under
        // two copies.
        commands.AddRange(targets.Where(r => !r.IsImplied).GroupBy(r => r.ModelTrigger)
            .Select(g => RemoveCommand(g.First())));
        if (commands.Count == 0) return;
        // One command runs as is; several run as one composite, named in the plural when more than
        // one row was targeted.
        _doc.Execute(commands.Count == 1 ? commands[0]
            : new CompositeCommand(targets.Count > 1 ? "Delete Triggers" : "Delete Trigger", commands));
    }

    /// <summary>
    /// Equal only with the same count and, pair by pair, the same conditions and actions in the
    /// same order, so reordering branches counts as a change.
    /// </summary>
    private static bool SameBranches(IReadOnlyList<ElseIfBranch> a, IReadOnlyList<ElseIfBranch> b) =>
        a.Count == b.Count && a.Zip(b).All(p => p.First.Conditions.SequenceEqual(p.Second.Conditions)
            && p.First.Actions.SequenceEqual(p.Second.Actions));

    [RelayCommand] private void AddPlayerTriggers()
    {
        // Not available while editing a master or layout.
        if (_doc.CurrentSlide is not { } slide || _doc.MasterSession is not null) return;
        var missing = PlayerTriggers.MissingDefaults(slide);
        if (missing.Count == 0) return;
        // All missing defaults go onto the base layer in one composite, so one undo removes them
        // together.
        _doc.Execute(new CompositeCommand("Add Player Triggers",
            missing.Select(t => ModelCommands.AddTrigger(slide.BaseLayer, t)).ToList()));
        Rebuild();
    }

    [RelayCommand(CanExecute = nameof(HasSelection))] private void Delete()
    {
        // Inherited rows in a multi-selection are skipped rather than blocking the delete.
        var targets = EditableTargets();
        if (targets.Count == 0) return;
        DeleteRows(targets);
        SetSelectedRows(System.Array.Empty<TriggerRow>());
    }

    [RelayCommand(CanExecute = nameof(HasAnySelection))] private void Copy()
    {
        // Copies row.Trigger, which for a shared row is that copy's view of the trigger.
        if (SelectedRows.Count > 0) Clipboard.Copy(_doc.Project, SelectedRows.Select(r => r.Trigger));
        ClipboardChanged();
    }
    [RelayCommand(CanExecute = nameof(HasSelection))] private void CopyGroup()
    {
        // Copies every row in the selected row's group, in list order.
        if (Selected is { } r) Clipboard.Copy(_doc.Project, r.Group.Rows.Select(x => x.Trigger));
        ClipboardChanged();
    }

    private void ClipboardChanged()
    {
        RefreshPaste();
    }

    /// <summary>How many triggers are on the clipboard, for the empty state and toolbar tooltip.</summary>
    public int ClipboardCount => Clipboard.Count;

    /// <summary>
    /// Needs content on the clipboard and a current slide to paste onto.
    /// </summary>
    private bool CanPaste() => Clipboard.HasContent && Layer is not null;

    /// <summary>The selected objects on the current slide that the clipboard's object triggers
    /// are pasted onto. Empty when there is no slide or the clipboard holds no object triggers.</summary>
    private IReadOnlyList<SlideObject> PasteTargets()
    {
        // Selected objects that are on the current slide. Objects selected elsewhere are ignored.
        if (_doc.CurrentSlide is not { } slide || !Clipboard.HasObjectTriggers) return System.Array.Empty<SlideObject>();
        var inSlide = System.Linq.Enumerable.ToHashSet(slide.AllObjects());
        return _doc.Selection.Items.Where(inSlide.Contains).ToList();
    }

    /// <summary>
    /// No targets gives "Paste"; one object "Logo" gives "Paste to Logo"; three give "Paste to 3
    /// Objects".
    /// </summary>
    public string PasteHeader => PasteTargets() switch
    {
        { Count: 0 } => "Paste",
        { Count: 1 } t => $"Paste to {t[0].Name}",
        { Count: var n } => $"Paste to {n} Objects"
    };

    [RelayCommand(CanExecute = nameof(CanPaste))] private void Paste()
    {
        if (!Clipboard.HasContent || Layer is not { } layer || _doc.CurrentSlide is not { } slide) return;
        // Clipboard.Paste may decline by returning null; then nothing runs.
        if (Clipboard.Paste(_doc.Project, slide, layer, PasteTargets(), out var pasted) is not { } command) return;
        _doc.Execute(command);
        _doc.Undo.SealMerge();
        Rebuild();
        // Selects the row of the last pasted trigger, or clears the selection when nothing was
        // pasted.
        Selected = Rows.FirstOrDefault(x => pasted.Count > 0 && ReferenceEquals(x.Trigger, pasted[^1]));
    }

    /// <summary>Other objects on the slide a trigger can be copied onto — only meaningful for event triggers.</summary>
    public System.Collections.Generic.IReadOnlyList<TriggerCopyTarget> CopyTargets => (Selected?.Trigger.Event.GetSourceObjectId()
        is { } source && _doc.CurrentSlide is { } slide)
        ? slide.AllObjects().Where(o => o.Id != source
            && !slide.AllLayers().Any(l => ReferenceEquals(l.ResponsiveRoot, o))).Select(o =>
            {
                var row = Selected!;
                return new TriggerCopyTarget(o.Name, new RelayCommand(() => CopyToObject(row, o)));
            }).ToList()
        : new System.Collections.Generic.List<TriggerCopyTarget>();

    public Trigger? CopyToObject(TriggerRow row, SlideObject target)
    {
        // The event is copied through the wizard, then its writable string ObjectId property is
        // pointed at the target by reflection. Events without one return null and add nothing.
        var newEvent = (TriggerEvent)TriggerWizardViewModel.Copy(row.Trigger.Event);
        var prop = newEvent.GetType().GetProperty("ObjectId");
        if (prop is null || !prop.CanWrite || prop.PropertyType != typeof(string)) return null;
        prop.SetValue(newEvent, target.Id);
        var copy = row.Trigger.Clone();
        copy.Event = newEvent;
        // The copy goes onto the layer holding the target object, or the original row's layer if
        // no slide layer holds it.
        var targetLayer = _doc.CurrentSlide?.AllLayers().FirstOrDefault(l => l.AllObjects().Contains(target)) ?? row.Layer;
        _doc.Execute(ModelCommands.AddTrigger(targetLayer, copy));
        Rebuild();
        Selected = Rows.FirstOrDefault(x => ReferenceEquals(x.Trigger, copy));
        return copy;
    }

    /// <summary>Prompt for a folder, listing the ones the slide's triggers already use so a name
    /// is reused rather than respelled.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))] private void MoveToFolder()
    {
        // Shared and implied triggers cannot be put in folders; the command does nothing for them.
        if (Selected is not { Shared: null, IsImplied: false } row) return;
        // Folder names from every layer of the slide, de-duplicated by exact spelling and listed
        // in the prompt.
        var existing = _doc.CurrentSlide?.AllLayers().SelectMany(l => l.Triggers)
            .Select(t => t.Folder).OfType<string>().Distinct().ToList() ?? new System.Collections.Generic.List<string>();
        var listed = existing.Count > 0 ? "Existing folders: " + string.Join(", ", existing) + ". " : string.Empty;
        // A null from Prompt means cancel, and nothing changes.
        if (_doc.Dialogs.Prompt(listed + "Leave empty to take the trigger out of its folder.", row.Trigger.Folder ?? string.Empty,
            "Move Trigger to Folder") is not { } value) return;
        SetFolder(row, value);
    }

    /// <summary>Name the folder a trigger goes in; empty takes it out of one.</summary>
    public void SetFolder(TriggerRow row, string folder)
    {
        // Blank input means no folder; otherwise the name is trimmed, so "  Quiz " becomes "Quiz".
        // An unchanged value does nothing, which keeps empty entries off the undo history.
        var value = string.IsNullOrWhiteSpace(folder) ? null : folder.Trim();
        if (row.Shared is not null || row.IsImplied || value == row.Trigger.Folder) return;
        var trigger = row.Trigger;
        _doc.Execute(new SetPropertyCommand<string?>(trigger, nameof(Trigger.Folder), () => trigger.Folder,
            v => trigger.Folder = v, value, value is null ? "Remove Trigger from Folder" : "Move Trigger to Folder"));
        _doc.Undo.SealMerge();
        Rebuild();
        Selected = Rows.FirstOrDefault(x => ReferenceEquals(x.Trigger, trigger));
    }

    [RelayCommand(CanExecute = nameof(HasSelection))] private void MoveUp() => Move(-1);
    [RelayCommand(CanExecute = nameof(HasSelection))] private void MoveDown() => Move(1);

    private void Move(int delta)
    {
        if (Selected is { } r) MoveRow(r, delta);
    }

    internal void MoveRow(TriggerRow row, int delta)
    {
        if (row.IsInherited || row.IsImplied) return;
        var list = row.OwnerList;
        var rows = row.Group.Rows;
        // The neighbour is found in the group's visible rows, then located in the layer's trigger
        // list. If group rows A and B sit at list indices 0 and 3, moving B up targets slot 0.
        var to = rows.IndexOf(row) + delta;
        // Moving past either end of the group does nothing.
        if (to < 0 || to >= rows.Count) return;
        // Reorder the trigger list rather than the group's own row list: Rebuild puts the two
        // back in step.
        var slot = list.IndexOf(rows[to].ModelTrigger);
        if (slot < 0) return;
        _doc.Execute(new MoveItemCommand<Trigger>(list, row.ModelTrigger, slot, "Move Trigger"));
    }

    /// <summary>Drag-and-drop reordering: only within the same group on the same layer.</summary>
    internal static bool CanMoveRowTo(TriggerRow row, TriggerRow target) =>
        !row.IsInherited && !target.IsInherited && !row.IsImplied && !target.IsImplied &&
        !ReferenceEquals(row, target) && ReferenceEquals(row.Group, target.Group) &&
        ReferenceEquals(row.Layer, target.Layer);

    internal bool MoveRowTo(TriggerRow row, TriggerRow target)
    {
        // Only drops within one group on one layer are accepted, with inherited and implied rows
        // excluded on both sides.
        if (!CanMoveRowTo(row, target)) return false;
        var list = row.OwnerList;
        var to = list.IndexOf(target.ModelTrigger);
        if (to < 0 || list.IndexOf(row.ModelTrigger) < 0) return false;
        _doc.Execute(new MoveItemCommand<Trigger>(list, row.ModelTrigger, to, "Move Trigger"));
        return true;
    }

    /// <summary>The double-click / Edit item.</summary>
    internal void EditRow(TriggerRow row)
    {
        // Inherited rows open nothing; otherwise the row is selected before the wizard opens.
        if (row.IsInherited) return;
        Selected = row;
        WizardRequested?.Invoke(row.Layer, row.Trigger, null);
    }

    /// <summary>The Delete key / Delete item.</summary>
    internal void DeleteRow(TriggerRow row)
    {
        // DeleteRows still materializes when the row is implied or a Back/Next button.
        if (!row.IsInherited) DeleteRows(new[] { row });
    }

    private static IModelCommand RemoveCommand(TriggerRow row)
    {
        // An authored trigger is removed from its layer; a shared one is removed from the symbol
        // definition's triggers, which takes it from every copy.
        if (row.Shared is not { } view) return ModelCommands.RemoveTrigger(row.Layer, row.Trigger);
        // Shared by every copy of the symbol: removing it takes it away from all of them.
        return new RemoveItemCommand<Trigger>(view.Definition.Triggers, view.Shared,
            "Delete Shared Trigger of " + view.Definition.Name);
    }

    /// <summary>The rows a multi-selection-aware button acts on; the selected one when only one is.</summary>
    public System.Collections.Generic.IReadOnlyList<TriggerRow> SelectedRows =>
        _selectedRows.Count > 1 ? _selectedRows : (Selected is null ? System.Array.Empty<TriggerRow>() : new[] { Selected });

    /// <summary>Record the rows the multi-selection's own buttons must act on.</summary>
    public void SetSelectedRows(System.Collections.Generic.IEnumerable<TriggerRow> rows)
    {
        // Copied into a list so later changes to the caller's sequence do not affect it. Every
        // header, visibility flag and share CanExecute that reads SelectedRows is then refreshed.
        _selectedRows = rows.ToList();
        OnPropertyChanged(nameof(SelectedRows));
        OnPropertyChanged(nameof(ToggleEnabledHeader));
        OnPropertyChanged(nameof(ToggleEnabledIcon));
        OnPropertyChanged(nameof(DeleteHeader));
        OnPropertyChanged(nameof(CopyHeader));
        OnPropertyChanged(nameof(ShareHeader));
        OnPropertyChanged(nameof(MakeLocalHeader));
        OnPropertyChanged(nameof(ShowShare));
        OnPropertyChanged(nameof(ShowMakeLocal));
        ShareWithCopiesCommand.NotifyCanExecuteChanged();
        MakeLocalCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The selected rows that may be changed at all — inherited ones are context.</summary>
    private System.Collections.Generic.List<TriggerRow> EditableTargets() =>
        SelectedRows.Where(r => !r.IsInherited).ToList();

    public string DeleteHeader => SelectedRows.Count <= 1 ? "Delete"
        : $"Delete {SelectedRows.Count} Triggers";

    public string CopyHeader => SelectedRows.Count <= 1 ? "Copy" : $"Copy {SelectedRows.Count} Triggers";

    /// <summary>Whether the next toggle turns the target(s) on.</summary>
    private bool TurnsOn => SelectedRows.Count > 0 && SelectedRows.All(r => !r.Enabled);

    public string ToggleEnabledHeader => (TurnsOn ? "Enable" : "Disable")
        + (SelectedRows.Count > 1 ? $" {SelectedRows.Count} Triggers" : "");

    public string ToggleEnabledIcon => TurnsOn ? "Icon.EnableTrigger" : "Icon.DisableTrigger";

    [RelayCommand(CanExecute = nameof(HasSelection))] private void ToggleEnabled()
    {
        var targets = EditableTargets();
        if (targets.Count == 0) return;
        // The direction is read once, before any command changes the rows it depends on.
        var turnOn = TurnsOn;
        var primary = Selected?.ModelTrigger;
        // Implied rows are materialized with an enabled or disabled copy in their place. Authored
        // rows get a property command each, de-duplicated by model trigger.
        var commands = MaterializeFor(targets, false, t => WithEnabled(t, turnOn));
        commands.AddRange(targets.Where(r => !r.IsImplied).Select(r => r.ModelTrigger).Distinct()
            .Select(t => SetPropertyCommand.Create(t, nameof(Trigger.Enabled), turnOn,
                turnOn ? "Enable Trigger" : "Disable Trigger")));
        if (commands.Count == 0) return;
        _doc.Execute(commands.Count == 1 ? commands[0]
            : new CompositeCommand(turnOn ? "Enable Triggers" : "Disable Triggers", commands));
        _doc.Undo.SealMerge();
        // Reselects the primary trigger and narrows the multi-selection to it, or clears both when
        // it is gone.
        Selected = Rows.FirstOrDefault(x => ReferenceEquals(x.ModelTrigger, primary));
        SetSelectedRows(Selected is { } row ? new[] { row } : System.Array.Empty<TriggerRow>());
    }

    /// <summary>Switch one trigger on or off.</summary>
    internal void SetEnabled(TriggerRow row, bool value)
    {
        if (row.IsInherited) return;
        if (row.IsImplied)
        {
            // An implied row can only be switched by writing out the slide's implied set with this
            // row's copy flipped.
            var commands = MaterializeFor(new[] { row }, false, t => WithEnabled(t, value));
            if (commands.Count > 0)
                _doc.Execute(new CompositeCommand(value ? "Enable Trigger" : "Disable Trigger", commands));
        }
        else
            _doc.Execute(SetPropertyCommand.Create(row.ModelTrigger, nameof(Trigger.Enabled), value,
                value ? "Enable Trigger" : "Disable Trigger"));
        _doc.Undo.SealMerge();
    }

    /// <summary>Run a command a row built through the document, so the row never touches the document.</summary>
    internal void ExecuteFromRow(IModelCommand command) => _doc.Execute(command);
}
