using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Templates;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Design;

public sealed partial class MasterViewModel : ObservableObject
{
    private readonly Func<DocumentViewModel?> _doc;
    private readonly IDialogService _dialogs;
    private readonly Action<string> _status;

    public ObservableCollection<MasterNode> Nodes { get; } = new();

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Title))] private bool _feedbackOnly;

    public MasterViewModel(Func<DocumentViewModel?> document, IDialogService dialogs, Action<string>? status = null)
    {
        _doc = document;
        _dialogs = dialogs;
        _status = status ?? (_ => { });
    }

    private DocumentViewModel? Doc => _doc();

    private DocumentViewModel? _hooked;

    /// <summary>Keep the tree in step with the model while the master view is open.</summary>
    private void Hook()
    {
        var d = Doc;
        // Subscribes only once per document and unsubscribes from the previous one, so switching
        // documents never leaves two handlers running.
        if(d == null || ReferenceEquals(d, _hooked)) return;
        if(_hooked != null) _hooked.ModelChanged -= OnModelChanged;
        _hooked = d;
        d.ModelChanged += OnModelChanged;
    }

    private void OnModelChanged(object? sender, EventArgs e)
    {
        // Model changes are ignored while the view is closed; the tree is refreshed on the next
        // open.
        if(!IsOpen) return;
        Rebuild(null);
    }
    [ObservableProperty] private MasterNode? _selected;

    public string Title => FeedbackOnly ? "Feedback Master View" : "Slide Master View";
    public bool IsOpen => Doc?.IsMasterView ?? false;

    // ---- open/close --------------------------------------------------------

    public void Open(bool feedback = false)
    {
        var d = Doc;
        if(d == null) return;
        Hook();
        FeedbackOnly = feedback;
        var p = d.Project;
        // Called before the masters are read.
        ProjectThemes.EnsureSetup(p);

        // Default: Normal view opens on the current slide's master with its layout selected, otherwise
        // the first master of the wanted kind.
        SlideMaster? master = null;
        SlideLayout? chosen = null;
        // Only a Normal-view slide master open starts on the current slide's layout; opening
        // feedback, or reopening from master view, skips it.
        if(!feedback && !d.IsMasterView && p.FindLayout(d.CurrentSlide?.LayoutId) is { } curLayout)
        {
            chosen = curLayout;
            master = p.FindMasterOf(curLayout);
        }
        // Falls back to any master when none of the wanted kind exists; with no masters at all the
        // view is not opened.
        master ??= p.Masters.FirstOrDefault(m => m.Kind == (feedback ? MasterKind.Feedback : MasterKind.Content))
                   ?? p.Masters.FirstOrDefault();
        if(master == null) return;
        // Feedback opens on the master's first layout; slide master view opens on the master row
        // itself.
        chosen ??= feedback ? master.Layouts.FirstOrDefault() : null;

        d.EnterMasterView(master, chosen);
        Rebuild(chosen?.Id ?? master.Id);
        OnPropertyChanged(nameof(IsOpen));
        _status(feedback ? "Feedback Master view" : "Slide Master view");
    }

    /// <summary>Open straight on <paramref name="master"/> with <paramref name="layout"/> selected.</summary>
    public void OpenOn(SlideMaster master, SlideLayout? layout = null)
    {
        var d = Doc;
        if(d == null) return;
        Hook();
        FeedbackOnly = master.Kind == MasterKind.Feedback;
        d.EnterMasterView(master, layout);
        Rebuild(layout?.Id ?? master.Id);
        OnPropertyChanged(nameof(IsOpen));
    }

    public void Toggle(bool feedback = false)
    {
        if(IsOpen) Close();
        else Open(feedback);
    }

    public void Close()
    {
        var d = Doc;
        if(d == null) return;
        d.ExitMasterView();
        OnPropertyChanged(nameof(IsOpen));
        _status("Closed Master View");
    }

    // ---- tree --------------------------------------------------------------

    public void Rebuild(string? select = null)
    {
        var d = Doc;
        if(d == null) { Nodes.Clear(); return; }
        // An explicit id wins over the current selection; with neither, or when the id is no
        // longer in the tree, the first node is selected.
        var keep = select ?? Selected?.Id;
        var p = d.Project;

        var ordered = new List<(SlideMaster Master, SlideLayout? Layout)>();
        foreach(var m in p.Masters.Where(m => !FeedbackOnly || (m.Kind == MasterKind.Feedback)))
        {
            ordered.Add((m, null));
            foreach(var l in m.Layouts) ordered.Add((m, l));
        }

        // Rebuilding from scratch would throw away every thumbnail. Keep nodes whose master and
        // layout are still the same objects; anything else gets a new node.
        var prev = Nodes.ToDictionary(n => n.Id);
        Nodes.Clear();
        foreach(var (m, l) in ordered)
        {
            var id = l?.Id ?? m.Id;
            // A node is reused only when its id and both its master and layout objects are
            // unchanged, so a replaced object with the same id still gets a fresh node and no
            // stale thumbnail.
            var n = prev.TryGetValue(id, out var old) && ReferenceEquals(old.Master, m) && ReferenceEquals(old.Layout, l)
                ? old
                : new MasterNode(m, l);
            n.Refresh(p);
            Nodes.Add(n);
        }
        // Setting Selected runs OnSelectedChanged, which may re-enter the master view on the
        // chosen node.
        Selected = Nodes.FirstOrDefault(n => n.Id == keep) ?? Nodes.FirstOrDefault();
        NotifyState();
    }

    /// <summary>Draw a real thumbnail of each layout, the way PowerPoint's layout gallery does.</summary>
    /// <param name="isVisible">Rows for which this returns false are skipped.</param>
    public void RefreshThumbnails(Func<MasterNode, bool>? isVisible = null)
    {
        var d = Doc;
        if(d == null) return;
        foreach(var n in Nodes)
        {
            if(isVisible != null && !isVisible(n)) continue;
            try
            {
                if(n.Layout is { Mode: SlideLayoutMode.Fixed } tpl && ThumbnailService is { } ts)
                {
                    // A template layout is rendered through the thumbnail service; the result is
                    // applied back on the UI thread.
                    var node = n;
                    // The thumbnail appears later. The continuation runs on the calling thread's
                    // context, so this must be called from the UI thread, and a failed or
                    // cancelled render leaves the old thumbnail in place.
                    ts.PreviewLayoutAsync(d.Project, n.Master, tpl, Breakpoint.Desktop, 192, 108)
                      .ContinueWith(t => { if(t.IsCompletedSuccessfully) node.Thumbnail = t.Result; },
                            TaskScheduler.FromCurrentSynchronizationContext());
                    continue;
                }
                // Other layouts are drawn directly; a master row is drawn from a stand-in layout
                // carrying the master's boxes and decorations.
                var layout = n.Layout ?? new SlideLayout { Name = n.Master.Name, Placeholders = n.Master.Placeholders, Decorations = n.Master.Decorations, ShowMasterDecorations = false };
                // Master rows are drawn at 192x108 and layout rows at 144x81; both are 16:9.
                n.Thumbnail = ThemePreview.LayoutThumbnail(d.Project, n.Master, layout, n.IsMaster ? 192 : 144, n.IsMaster ? 108 : 81);
            }
            catch(Exception ex) when(ex is InvalidOperationException or ArgumentException)
            {
                // A failed drawing clears the thumbnail instead of aborting the loop, so the
                // remaining rows still get drawn.
                n.Thumbnail = null;
            }
        }
    }

    public NortaRo.Wpf.Rendering.TemplateThumbnailService? ThumbnailService { get; set; }

    // ---- structure editing -------------------------------------------------

    private bool Ready(out DocumentViewModel d)
    {
        // The out value is null when there is no document; callers may use it only after this
        // returns true.
        d = Doc!;
        return Doc?.IsMasterView == true;
    }

    public SlideMaster? InsertMaster()
    {
        if(!Ready(out var d)) return null;
        var theme = d.Project.ThemeLibrary.Themes.FirstOrDefault();
        var m = FeedbackOnly
            ? MasterFactory.CreateFeedbackMaster("Feedback Master " + (d.Project.Masters.Count + 1), theme?.Id)
            : MasterFactory.CreateContentMaster("Master " + (d.Project.Masters.Count + 1), theme?.Id);
        d.ExecuteTheme(ThemeCommands.InsertMaster(d.Project, m));
        Rebuild(m.Id);
        return m;
    }

    public SlideLayout? InsertLayout(bool responsive = false)
    {
        if(!Ready(out var d) || Selected is not { } node) return null;
        var m = node.Master;
        SlideLayout l;
        if(responsive)
        {
            l = MasterFactory.CreateResponsiveLayout("Custom Responsive Layout", LayoutRole.Custom, "2-columns");
        }
        else
        {
            l = new SlideLayout { Name = "Custom Layout", Role = LayoutRole.Custom };
            if(m.Kind == MasterKind.Feedback) l.Placeholders.Add(MasterFactory.CreatePlaceholder(PlaceholderKind.Message, 1, "Message", 340, 220, 600, 160));
            else l.Placeholders.Add(MasterFactory.CreatePlaceholder(PlaceholderKind.Title, 1, "Title", 64, 40, 1152, 90));
        }
        d.ExecuteTheme(ThemeCommands.InsertLayout(m, l));
        Rebuild(l.Id);
        return l;
    }

    /// <summary>Drop a new box of <paramref name="kind"/> into the master or layout being edited.</summary>
    public bool InsertPlaceholder(PlaceholderKind kind)
    {
        if(!Ready(out var d) || d.MasterSession is not { } s) return false;
        d.ExecuteTheme(s.InsertPlaceholder(kind));
        // The session is refreshed and the selection cleared after the command, so the new box
        // shows and no stale selection remains.
        s.Refresh();
        d.Selection.Clear();
        return true;
    }

    public void Rename(MasterNode? node = null, string? name = null)
    {
        if(!Ready(out var d)) return;
        node ??= Selected;
        if(node is null) return;
        name ??= _dialogs.Prompt("Name:", node.Name, node.IsMaster ? "Rename Master" : "Rename Layout");
        // Blank names and unchanged names are ignored; the stored name is trimmed, so a name that
        // differs only by surrounding spaces still creates a step.
        if(string.IsNullOrWhiteSpace(name) || name == node.Name) return;
        d.ExecuteTheme(node.Layout is { } l ? ThemeCommands.RenameLayout(l, name.Trim()) : ThemeCommands.RenameMaster(node.Master, name.Trim()));
        Rebuild(node.Id);
    }

    public void Duplicate(MasterNode? node = null)
    {
        if(!Ready(out var d)) return;
        node ??= Selected;
        if(node is null) return;
        string id;
        if(node.Layout is { } l)
        {
            var (cmd, copy) = ThemeCommands.DuplicateLayout(node.Master, l);
            d.ExecuteTheme(cmd);
            id = copy.Id;
        }
        else
        {
            var (cmd, copy) = ThemeCommands.DuplicateMaster(d.Project, node.Master);
            d.ExecuteTheme(cmd);
            id = copy.Id;
        }
        Rebuild(id);
    }

    public void TogglePreserve(MasterNode? node = null)
    {
        if(!Ready(out var d)) return;
        node ??= Selected;
        if(node is null) return;
        d.ExecuteTheme(ThemeCommands.SetPreserve(node.Master, !node.Master.Preserve));
        Rebuild(node.Id);
    }

    /// <summary>Delete the layout or master. Slides that use it are moved onto another layout first, if the user
    /// agrees. Returns false if nothing was deleted.</summary>
    public bool Delete(MasterNode? node = null)
    {
        if(!Ready(out var d)) return false;
        node ??= Selected;
        if(node is null) return false;
        var p = d.Project;
        try
        {
            d.ExecuteTheme(node.Layout is { } l ? ThemeCommands.DeleteLayout(p, node.Master, l) : ThemeCommands.DeleteMaster(p, node.Master));
        }
        catch(InUseException ex)
        {
            // Slides are still on it. Offer to move them onto a remaining layout first.
            var fallback = node.Layout != null
                ? node.Master.Layouts.FirstOrDefault(x => !ReferenceEquals(x, node.Layout) && x.Role == LayoutRole.Section) ?? node.Master.Layouts.FirstOrDefault(x => !ReferenceEquals(x, node.Layout))
                : p.Masters.Where(m => !ReferenceEquals(m, node.Master) && m.Kind == node.Master.Kind).SelectMany(m => m.Layouts).FirstOrDefault(x => x.Role == LayoutRole.Section);
            var what = node.IsMaster ? "master '" + node.Name + "'" : "layout '" + node.Name + "'";
            // Returns false with the model unchanged when there is no fallback or the user
            // declines.
            if(fallback is null) { _dialogs.ShowMessage($"{ex.Slides.Count} slide(s) use {what}, and there is nowhere to move them. Apply another layout to those slides first.", "Cannot delete"); return false; }
            if(!_dialogs.AskYesNo($"{ex.Slides.Count} slide(s) use {what}. Reassign them to '{fallback.Name}' and delete it?", "Delete in use")) return false;
            // The slides are looked up again rather than taken from the exception, and are
            // reassigned in their own step before the delete, so undo restores the delete and the
            // reassignment separately.
            var slides = node.Layout != null ? MasterGuards.SlidesUsing(p, node.Layout) : MasterGuards.SlidesUsing(p, node.Master);
            // The reassignment runs first; otherwise the second delete would throw InUseException
            // again.
            d.ExecuteTheme(ThemeCommands.ApplyLayout(p, slides, fallback));
            d.ExecuteTheme(node.Layout != null ? ThemeCommands.DeleteLayout(p, node.Master, node.Layout) : ThemeCommands.DeleteMaster(p, node.Master));
        }
        // If we were editing what was just removed, move the view onto something that still exists.
        var ms = d.MasterSession;
        // Deleting a master removes its layouts too, so the session is moved when its master is
        // gone or when its layout has left the master.
        if(ms != null && (!p.Masters.Contains(ms.Master) || ms.Layout != null && !ms.Master.Layouts.Contains(ms.Layout)))
        {
            var master = p.Masters.FirstOrDefault();
            // With no masters left the view stays on the deleted item; Rebuild then shows an empty
            // tree.
            if(master != null) d.EnterMasterView(master);
        }
        Rebuild(null);
        return true;
    }

    public void SetShowMasterDecorations(bool show)
    {
        if(!Ready(out var d) || Selected?.Layout is not { } l) return;
        d.ExecuteTheme(SetPropertyCommand.Create(l, nameof(SlideLayout.ShowMasterDecorations), show, "Master Layout"));
        d.MasterSession?.Refresh();
    }

    public void SetShowTitle(bool show)
    {
        if(!Ready(out var d) || d.MasterSession is not { } s) return;
        var title = s.Placeholders.FirstOrDefault(p => p.Kind == PlaceholderKind.Title);
        if(title is null) return;
        d.ExecuteTheme(ThemeCommands.SetPlaceholderVisible(title, show));
        s.Refresh();
    }

    public bool ShowTitle => Doc?.MasterSession?.Placeholders.FirstOrDefault(p => p.Kind == PlaceholderKind.Title)?.Visible ?? false;
    /// <summary>
    /// True when no layout is selected, so master rows show decorations as on.
    /// </summary>
    public bool ShowMasterDecorations => Selected?.Layout?.ShowMasterDecorations ?? true;
    // PowerPoint's layout types, for the layout type picker.
    public static IReadOnlyList<(string Key, string Name)> LayoutTypes { get; } = LayoutTypeKeys.All.Where(i => i.Role != LayoutRole.Custom).Select(i => (i.Key, i.Name)).ToList();

    private void NotifyState()
    {
        foreach(var p in new[] { nameof(HasLayoutSelected), nameof(HasMasterSelected), nameof(CanDelete), nameof(CanRename), nameof(CanPreserve),
            nameof(CanMasterLayout), nameof(CanInsertLayout), nameof(CanRemoveUnused), nameof(ShowFooters), nameof(ShowTitle), nameof(ShowMasterDecorations), nameof(SelectedTypeKey), nameof(CanChooseFooters), nameof(CanChooseTitle),
            nameof(OtherMasters), nameof(ModeText) })
            OnPropertyChanged(p);
    }

    partial void OnSelectedChanged(MasterNode? value)
    {
        NotifyState();
        if(value == null || Doc is not { IsMasterView: true } d) return;
        // Only swap when the selection really changed - a refresh can write back the same node.
        var s = d.MasterSession;
        // Without this check a rebuild that reselects the node already being edited would restart
        // the editing session.
        if(s != null && ReferenceEquals(s.Master, value.Master) && ReferenceEquals(s.Layout, value.Layout)) return;
        d.EnterMasterView(value.Master, value.Layout);
    }

    // The selection decides what the toolbar may do.
    public bool HasLayoutSelected => Selected?.Layout is not null;
    public bool HasMasterSelected => Selected is { IsMaster: true };
    /// <summary>
    /// A master that still has slides on it cannot be deleted from the toolbar, but a layout in use
    /// can, since Delete offers to move its slides.
    /// </summary>
    public bool CanDelete => Selected is { } sel && (!sel.IsMaster || sel.InUse == 0) && Doc?.IsMasterView == true;
    public bool CanRename => Selected is not null && Doc?.IsMasterView == true;
    public bool CanPreserve => Selected is { IsMaster: true } && Doc?.IsMasterView == true;

    /// <summary>PowerPoint's Master Layout dialog: choose which boxes a master carries - content masters only.</summary>
    public bool CanMasterLayout => Selected is { IsMaster: true, Master: { Kind: MasterKind.Content } } && Doc?.IsMasterView == true;
    /// <summary>A layout has no existence outside the master it belongs to.</summary>
    public bool CanInsertLayout => Selected is not null && Doc?.IsMasterView == true;
    public bool CanRemoveUnused => Selected is { } m && Doc is { IsMasterView: true } d && LayoutTools.UnusedLayouts(d.Project, m.Master).Count > 0;

    /// <summary>The footer boxes are an optional variation, the way PowerPoint layouts can hide
    /// the slide number - offer it on template layouts that include them.</summary>
    public bool CanChooseFooters => Selected?.Layout is { Mode: SlideLayoutMode.Fixed } l && l.Placeholders.Any(p => LayoutTools.IsFooterKind(p.Kind));
    public bool CanChooseTitle => Doc?.MasterSession?.Placeholders.Any(p => p.Kind == PlaceholderKind.Title) == true;
    public string ModeText => FeedbackOnly ? "Feedback Master" : "Slide Master";

    public bool ShowFooters => Selected?.Layout is { } l && LayoutTools.LayoutHasFooters(l);
    public void SetShowFooters(bool show)
    {
        // Needs CanChooseFooters, so only template layouts that already have footer boxes can be
        // toggled.
        if(!Ready(out var d) || Selected?.Layout is not { } l || !CanChooseFooters) return;
        d.ExecuteTheme(LayoutTools.SetLayoutFooters(l, show));
        d.MasterSession?.Refresh();
        NotifyState();
    }

    public string SelectedTypeKey => Selected?.Layout?.TypeKey ?? "cust";
    public void SetTypeKey(string key)
    {
        if(!Ready(out var d) || Selected?.Layout is not { } l) return;
        // A null TypeKey counts as "cust", and the keys are compared without case, so setting the
        // same type adds no undo step.
        if(string.Equals(l.TypeKey ?? "cust", key, StringComparison.OrdinalIgnoreCase)) return;
        d.ExecuteTheme(LayoutTools.SetTypeKey(l, key));
        Selected!.Refresh(d.Project);
        NotifyState();
    }

    /// <summary>PowerPoint's "Remove unused layouts" for the selected master.</summary>
    public int RemoveUnusedLayouts()
    {
        if(!Ready(out var d) || Selected is not { } node) return 0;
        // The count is taken before removal, for the status message.
        var n = LayoutTools.UnusedLayouts(d.Project, node.Master).Count;
        if(n == 0) return 0;
        d.ExecuteTheme(LayoutTools.RemoveUnusedLayouts(d.Project, node.Master));
        // The session is moved only when the layout being edited was one of those removed.
        if(d.MasterSession is { Layout: { } l } s && !s.Master.Layouts.Contains(l))
            d.EnterMasterView(node.Master);
        Rebuild(node.Master.Id);
        _status($"Removed {n} unused layout(s)");
        return n;
    }

    /// <summary>The other masters of the same kind as the selected one.</summary>
    public IReadOnlyList<SlideMaster> OtherMasters
        => Selected is { } n && Doc is { } d ? d.Project.Masters.Where(m => !ReferenceEquals(m, n.Master) && m.Kind == n.Master.Kind).ToList() : new();

    /// <summary>Copy the selected layout (with its boxes) into another master.</summary>
    public SlideLayout? CopyLayoutTo(SlideMaster target)
    {
        if(!Ready(out var d) || Selected?.Layout is not { } l) return null;
        var (cmd, copy) = LayoutTools.CopyLayoutToMaster(l, target);
        d.ExecuteTheme(cmd);
        Rebuild(copy.Id);
        _status("Copied layout to " + target.Name);
        return copy;
    }

    /// <summary>Reorder within a master - the layout thumbnail list is where designers expect drag-reorder.</summary>
    public bool MoveLayout(MasterNode moving, MasterNode target)
    {
        if(!Ready(out var d) || moving.Layout is not { } l || target.Layout is not { } t
           || !ReferenceEquals(moving.Master, target.Master) || ReferenceEquals(l, t)) return false;
        var list = moving.Master.Layouts;
        // The layout takes the target's current index, so it lands where the target was and the
        // target shifts by one.
        d.ExecuteTheme(new NortaRo.Core.Commands.ThemeStep(new MoveItemCommand<SlideLayout>(list, l, list.IndexOf(t), "Reorder Layouts")));
        Rebuild(moving.Id);
        return true;
    }

    /// <summary>Placeholder kinds a master can carry.</summary>
    public static IReadOnlyList<PlaceholderKind> MasterPlaceholderKinds { get; } = new[]
    {
        PlaceholderKind.Body, PlaceholderKind.Text, PlaceholderKind.Picture, PlaceholderKind.Table, PlaceholderKind.Chart,
        PlaceholderKind.Media, PlaceholderKind.Quiz
    };

    public bool MasterHas(PlaceholderKind kind)
    {
        var n = Selected;
        return n != null && n.Master.Placeholders.Any(p => p.Kind == kind && p.Visible);
    }

    /// <summary>Apply a set of master-layout checkboxes as ONE undoable step - turning a placeholder on
    /// when its object is missing, off when it is not, and leaving everything else alone. This is
    /// PowerPoint's Master Layout dialog: ticking a box never deletes placeholders already on a master.</summary>
    public bool SetMasterPlaceholders(IReadOnlyDictionary<PlaceholderKind, bool> wanted)
    {
        if(!Ready(out var d) || !CanMasterLayout) return false;
        var m = Selected!.Master;
        var steps = new List<IModelCommand>();
        foreach(var (kind, want) in wanted)
        {
            // Only the first placeholder of each kind is considered; any later ones of that kind
            // are left alone.
            var existing = m.Placeholders.FirstOrDefault(p => p.Kind == kind);
            if(existing == null)
            {
                if(!want) continue;
                // Missing and wanted: add a standard box along the bottom edge.
                var geo = kind == PlaceholderKind.SlideNumber
                    ? (x: 900.0, y: 660.0, w: 180.0, h: 32.0)
                    : (x: 64.0, y: 660.0, w: 800.0, h: 32.0);
                // The new Idx is one above the highest Idx on the master, or 0 when it has none,
                // for example Idx values 0, 1 and 4 give 5.
                var ph = MasterFactory.CreatePlaceholder(kind, m.Placeholders.Count == 0 ? 0 : m.Placeholders.Max(p => p.Idx) + 1, kind.ToString(), geo.x, geo.y, geo.w, geo.h);
                steps.Add(ThemeCommands.AddPlaceholder(m.Placeholders, ph));
            }
            else if(existing.Visible != want)
            {
                steps.Add(ThemeCommands.SetPlaceholderVisible(existing, want));
            }
        }
        // With nothing to change, no empty step is pushed onto the undo stack.
        if(steps.Count == 0) return false;
        // All additions and visibility changes run as one composite, so one undo reverts the whole
        // dialog.
        d.ExecuteTheme(new NortaRo.Core.Commands.ThemeStep(new CompositeCommand("Master Layout", steps)));
        d.MasterSession?.Refresh();
        NotifyState();
        return true;
    }

    /// <summary>Import a template as a new master in the <i>current</i> project - your decks stay, the template's
    /// layouts join this one's layout list. The inverse of "new deck from template".</summary>
    public SlideMaster? InsertMasterFromTemplate(NortaRo.Core.Templates.TemplatePackage pkg, NortaRo.Core.Templates.TemplateVariant? variant = null)
    {
        if(!Ready(out var d)) return null;
        // Themes, the master and any new assets are added together in one composite step, so one
        // undo removes them all.
        var design = NortaRo.Core.Templates.TemplateService.Import(pkg, variant ?? NortaRo.Core.Templates.TemplateService.DefaultVariant(pkg), false, d.Project, d.Document.Assets, true);
        var steps = new List<IModelCommand>();
        foreach(var t in design.Themes) steps.Add(ThemeCommands.AddTheme(d.Project, t));
        // The imported master is named after the template package.
        design.Content.Name = pkg.Manifest.Name;
        steps.Add(ThemeCommands.InsertMaster(d.Project, design.Content));
        foreach(var a in design.NewAssets) steps.Add(ModelCommands.AddAsset(d.Project, a));
        d.ExecuteTheme(new NortaRo.Core.Commands.ThemeStep(new CompositeCommand("Insert Master '" + pkg.Manifest.Name + "'", steps)));
        Rebuild(design.Content.Id);
        _status("Inserted master from template " + pkg.Manifest.Name);
        return design.Content;
    }
}
