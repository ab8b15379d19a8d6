using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.ViewModels.Design;
using NortaRo.App.ViewModels.Triggers;
using NortaRo.Core;
using NortaRo.Core.IO;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Linking;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Core.Templates;
using NortaRo.Core.Validation;
using System.IO;
using Microsoft.Extensions.Logging;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Re-derives the Issues list from every cache. Called whenever something can change an
    /// answer — the document, a cache validity token, the import report — never on timers.
    /// </summary>
    private void UpdateIssues()
    {
        // Bumped on every pass, even one that ends up changing no rows.
        _issuesPass++;
        var rows = new List<IssueRow>();

        // Load repairs come first, so what went wrong while opening the file heads the list ahead
        // of any validation result.
        var load = Document?.Document.LoadReport;
        if (load != null && load.HasRepairs)
        {
            if (load.RestoredFromBackup is { } original)
            {
                rows.Add(new IssueRow(IssueSeverity.Warning,
                    "The project file could not be read; its previous good copy was opened (" + Path.GetFileName(original) + "). Save to replace the damaged file.",
                    null, "Opened file"));
            }
            if (load.ManifestFromCopy)
            {
                rows.Add(new IssueRow(IssueSeverity.Warning,
                    "The project's table of contents was damaged; its second copy in the file was used. Save to repair the file.",
                    null, "Opened file"));
            }
            foreach (var repair in load.Repairs)
            {
                // Only a slide repair carries an id that Go To can follow; every other part kind
                // gets a null id, so clicking its row does nothing.
                rows.Add(new IssueRow(IssueSeverity.Warning, repair.Message,
                    repair.Kind == PartKind.Slide ? repair.Id : null,
                    load.RecoveredFolder != null ? "Damaged data kept in " + load.RecoveredFolder : "Opened file"));
            }
        }

        var document = Document?.Document;
        if (document != null)
        {
            rows.AddRange(AssetIntegrityRows(document));
        }

        var project = Document?.Project;
        if (project != null)
        {
            // Validation and lint results are merged and ordered by severity, highest first. Load
            // repairs and asset rows stay ahead of them whatever their severity.
            var validation = ProjectValidator.Validate(project, _validationCache).Concat(LayoutLintSafe(project))
                .OrderByDescending(i => i.Severity).ToList();
            // The location map is built only when there is at least one issue. Each row that has
            // an id then looks itself up in it, which is why the null-forgiving operator on
            // locations holds.
            var locations = validation.Count > 0 ? LocationMap(project) : null;
            foreach (var issue in validation)
            {
                rows.Add(new IssueRow(issue.Severity, issue.Message, issue.ElementId,
                    issue.ElementId is { } id && locations!.TryGetValue(id, out var where) ? where : DescribeOutsideSlides(project, issue.ElementId)));
            }
            // The Fix References command follows this flag, so it is recomputed on every pass.
            // With no project it is forced off.
            HasFixableReferences = _referenceCache.HasDangling(project);
        }
        else
        {
            HasFixableReferences = false;
        }

        // The header is raised only when the list actually changed, so an unchanged pass causes no
        // header refresh.
        if (SyncRows(Issues, rows))
        {
            OnPropertyChanged(nameof(IssuesHeader));
        }
    }

    /// <summary>
    /// Brings an observable collection to <paramref name="rows"/> by touching only what changed,
    /// so the list and its DataGrid are not rebuilt wholesale on every keystroke.
    /// Returns whether anything changed.
    /// </summary>
    public static bool SyncRows(ObservableCollection<IssueRow> target, IReadOnlyList<IssueRow> rows)
    {
        // Counts the rows that match at the front. Rows are compared with ==, so IssueRow must
        // compare by value for this to find anything shared.
        int head = 0;
        while (head < target.Count && head < rows.Count && target[head] == rows[head]) head++;
        int tail = 0;
        // Counts the rows that match at the back, limited to what the head did not already take,
        // so no row is counted twice. For example, with old [A,B,C] and new [A,X,C], head is 1 and
        // tail is 1. That leaves one row to replace at index 1.
        while (tail < target.Count - head && tail < rows.Count - head
               && target[target.Count - 1 - tail] == rows[rows.Count - 1 - tail]) tail++;

        var oldLength = target.Count - head - tail;
        var newLength = rows.Count - head - tail;
        // Both spans empty means the lists are already equal, and no change notification is
        // raised.
        if (oldLength == 0 && newLength == 0) return false;

        // A clear is used only when no row matched at either end and new rows follow. Removing
        // everything with nothing to add goes through RemoveAt one row at a time instead.
        if (oldLength > 0 && oldLength == target.Count && newLength > 0)
        {
            // Everything differs and there will be something to show: reset the list in one step.
            target.Clear();
        }
        else
        {
            // Removes repeatedly at the same index, because each removal shifts the later rows
            // down into it.
            for (var i = 0; i < oldLength; i++) target.RemoveAt(head);
        }
        // Inserts in order after the kept head, so the kept tail ends up behind the new rows.
        for (var i = 0; i < newLength; i++) target.Insert(head + i, rows[head + i]);
        return true;
    }

    /// <summary>Maps each known element id to where it lives: the slide, and the layer within it.</summary>
    private static Dictionary<string, string> LocationMap(Project project)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var scene in project.Scenes)
        {
            foreach (var slide in scene.Slides)
            {
                var slideName = scene.Name + " › " + slide.Name;
                // TryAdd keeps the first place an id was seen. If an id is repeated, it points at
                // the earliest slide in scene order rather than throwing.
                map.TryAdd(slide.Id, slideName);
                foreach (var layer in slide.AllLayers())
                {
                    map.TryAdd(layer.Id, slideName + " › " + layer.Name);
                    foreach (var obj in layer.AllObjects())
                    {
                        // An object shows as slide › object, without its layer name, while a layer
                        // itself shows as slide › layer.
                        map.TryAdd(obj.Id, slideName + " › " + obj.Name);
                    }
                    foreach (var trigger in layer.Triggers)
                    {
                        map.TryAdd(trigger.Id, slideName + " › trigger");
                    }
                }
            }
        }
        return map;
    }

    /// <summary>The linter can reject odd input; the Issues list must never throw over that.</summary>
    private IEnumerable<ValidationIssue> LayoutLintSafe(Project project)
    {
        // Only these two exception types are swallowed. Anything else the linter throws still
        // propagates out of UpdateIssues.
        try { return _lintCache.Check(project); }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
        {
            return [];
        }
    }

    /// <summary>
    /// Where an element lives when it is not on a slide: a master, a layout, a theme, a scene
    /// or a variable. A row without an id is project-wide.
    /// </summary>
    private static string DescribeOutsideSlides(Project project, string? id)
    {
        // A null id marks a project-wide issue.
        if (id is null) return "Project";

        // A master's Triggers belong to the master itself — unlike a layout's — so they need
        // their own lookup here.
        if (MasterTriggerOwner(project, id) is ({ } master, var layout))
        {
            return layout is null
                ? master.Name + " › trigger"
                : master.Name + " › " + layout.Name + " › trigger";
        }
        if (project.FindLayout(id) is { } layoutHit)
        {
            // A layout whose master cannot be found still gets a location, which then begins with
            // the separator.
            return project.FindMasterOf(layoutHit)?.Name + " › " + layoutHit.Name;
        }
        if (project.FindMaster(id) is { } masterHit) return masterHit.Name;
        if (project.ThemeLibrary.Find(id) is { } themeHit) return "Theme › " + themeHit.Name;
        // Scenes are checked before variables. An id that matches neither gives an empty string
        // rather than null.
        return project.FindScene(id)?.Name
               ?? project.Variables.FirstOrDefault(v => v.Id == id)?.Name
               ?? string.Empty;
    }

    /// <summary>
    /// The master (and, when the trigger sits on one of its layouts, that layout) that owns the
    /// trigger <paramref name="id"/>; null when no master owns it.
    /// </summary>
    private static (SlideMaster Master, SlideLayout? Layout)? MasterTriggerOwner(Project project, string id)
    {
        foreach (var master in project.Masters)
        {
            // The master's own triggers are checked before its layouts' triggers. The first master
            // in order that matches wins.
            if (master.Triggers.Any(t => t.Id == id))
            {
                return (master, null);
            }
            var layout = master.Layouts.FirstOrDefault(l => l.Triggers.Any(t => t.Id == id));
            if (layout is not null)
            {
                return (master, layout);
            }
        }
        return null;
    }

    /// <summary>
    /// Selects what an issue points at — the slide, the layer, the element or trigger — so
    /// it can be fixed without hunting for it. A row without an id (project-wide)
    /// simply reports where it is.
    /// </summary>
    [RelayCommand]
    public void GoToIssue(IssueRow? row)
    {
        var id = row?.ElementId;
        // Rows without an id have nothing to select. They also leave the status text unchanged.
        if (id is null || Document is not { } document) return;

        // Themes live outside the slide tree: open the theme editor instead of leaving the
        // click with no effect.
        if (document.Project.ThemeLibrary.Find(id) is not null)
        {
            StatusText = row!.Message;
            ThemeEditorRequestedFromIssue();
            return;
        }

        if (MasterTriggerOwner(document.Project, id) is ({ } owner, var layout))
        {
            MasterView.OpenOn(owner, layout);
            // The trigger list is rebuilt after the master view opens, so that its rows belong to
            // the view now shown before one is selected.
            document.Triggers.Rebuild();
            document.Triggers.Selected = document.Triggers.Groups.SelectMany(g => g.Rows)
                .FirstOrDefault(r => r.Trigger.Id == id);
            StatusText = row!.Message;
            return;
        }

        // A layout is handled here only when its master can be found. Otherwise the search falls
        // through to the master and slide checks.
        if (document.Project.FindLayout(id) is { } outsideLayout
            && document.Project.FindMasterOf(outsideLayout) is { } master)
        {
            MasterView.OpenOn(master, outsideLayout);
            StatusText = row!.Message;
            return;
        }
        if (document.Project.FindMaster(id) is { } masterOnly)
        {
            MasterView.OpenOn(masterOnly);
            StatusText = row!.Message;
            return;
        }

        foreach (var slide in document.Project.AllSlides())
        {
            // Looks for the id as a layer first, then as an object or trigger inside any layer.
            // The first slide that holds it wins.
            var layer = slide.FindLayer(id)
                        ?? slide.AllLayers().FirstOrDefault(l => l.AllObjects().Any(o => o.Id == id)
                                                                 || l.Triggers.Any(t => t.Id == id));
            // Skips slides that neither hold the id nor are the slide itself.
            if (layer is null && slide.Id != id) continue;

            // Hides the start page so the selection is visible.
            IsStartPageVisible = false;
            document.Select(slide);
            if (layer is not null) document.ActiveLayer = layer;
            // The object is searched across the whole slide rather than only the chosen layer.
            if (slide.AllObjects().FirstOrDefault(o => o.Id == id) is { } obj) document.Selection.Select(obj);
            var trigger = layer?.Triggers.FirstOrDefault(t => t.Id == id);
            if (trigger is not null)
            {
                document.Triggers.Rebuild();
                document.Triggers.Selected = document.Triggers.Groups.SelectMany(g => g.Rows)
                    .FirstOrDefault(r => ReferenceEquals(r.Trigger, trigger));
            }
            StatusText = row!.Message;
            return;
        }
        // Reached when the id is no longer found anywhere. The message is still shown, so the
        // click gives some feedback.
        StatusText = row!.Message;
    }

    /// <summary>Removes the broken references the project contains, as one undoable step.</summary>
    [RelayCommand]
    private void FixReferences()
    {
        if (Document is not { } document) return;
        document.Execute(IntegrityCommands.FixDanglingReferences(document.Project));
        // Sealing keeps a later edit from merging into this undo step.
        document.Undo.SealMerge();
        RefreshIssues();
        StatusText = "Broken references removed";
    }

    /// <summary>
    /// Opens a file handed to the program at launch. Returns whether it opened, so the caller
    /// knows there is something to show instead of the Start tab.
    /// </summary>
    public async Task<bool> OpenLaunchFileAsync(LaunchRequest request)
    {
        switch (request.Kind)
        {
            case LaunchFileKind.Project:
                await OpenPathAsync(request.Path);
                // Success is judged by whether a document is open afterwards, not by what
                // OpenPathAsync returns.
                return Document != null;
            case LaunchFileKind.Template:
                return await NewFromTemplateFileAsync(request.Path);
            case LaunchFileKind.Theme:
                return OpenThemeFile(request.Path) != null;
            default:
                return false;
        }
    }

    /// <summary>
    /// Creates an editable copy of a template (File > New from Template). The copy is an
    /// ordinary unsaved project.
    /// </summary>
    public async Task<bool> NewFromTemplateFileAsync(string path)
    {
        TemplateReadResult read;
        try
        {
            read = TemplateReader.Read(path);
            // An invalid report goes through the same catch as a read failure, so the user sees a
            // single error path.
            if (!read.Report.IsValid)
            {
                throw new TemplateFormatException("The template is not valid: " + string.Join(" ", read.Report.Errors));
            }
        }
        catch (Exception ex) when (ex is TemplateFormatException or IOException or UnauthorizedAccessException or InvalidDataException)
        {
            _log.LogError(ex, "Failed to read template {Path}", path);
            _dialogs.ShowError("The template could not be opened:\n" + ex.Message, "New from Template");
            return false;
        }

        var package = read.Package;
        // A file store is created only when the template carries assets. Otherwise the project
        // gets no store.
        var copyStore = package.Assets.Count > 0 ? new FileAssetStore() : null;
        var project = TemplateService.CreateProject(package, new CreateProjectOptions { Title = package.Manifest.Name }, copyStore);
        await OpenCreatedProjectAsync(project, copyStore);
        return Document != null;
    }

    /// <summary>
    /// Adds a theme file to the owner's personal themes (Design tab > Themes). Returns the name
    /// it was saved under, or null when the file could not be opened.
    /// </summary>
    public string? OpenThemeFile(string path)
    {
        try
        {
            // A theme is a small text document; refuse anything that is clearly not one.
            var info = new FileInfo(path);
            // The size is checked before reading, so an oversized file is never loaded into
            // memory.
            if (info.Length > 8 * 1024 * 1024)
            {
                throw new ThemeFormatException("The theme file is too large.");
            }
            var theme = ThemeFile.Import(File.ReadAllText(path)).Theme;
            var name = UniqueThemeName(Design.Personal, theme.Name);
            // Saved under a unique name, so an existing personal theme is never replaced.
            Design.Personal.SaveTheme(theme, name);
            // A project open right now is offered the theme as well, from its Design tab.
            if (Document != null) Design.Import(path);
            StatusText = $"Theme \"{name}\" added to your themes (Design tab > Themes)";
            return name;
        }
        catch (Exception ex) when (ex is ThemeFormatException or IOException or UnauthorizedAccessException)
        {
            _log.LogError(ex, "Failed to open theme {Path}", path);
            _dialogs.ShowError("The theme could not be opened:\n" + ex.Message, "Open Theme");
            return null;
        }
    }

    /// <summary>
    /// "name" unchanged, or "name (2)", "name (3)", … — so opening a theme never overwrites
    /// one the owner already has.
    /// </summary>
    internal static string UniqueThemeName(PersonalThemeStore store, string name)
    {
        // A blank name falls back to "Theme" before uniqueness is checked.
        if (string.IsNullOrWhiteSpace(name)) name = "Theme";
        if (!store.HasTheme(name)) return name;
        // The loop has no upper bound. It ends as soon as the store lacks a candidate name.
        for (var n = 2; ; n++)
        {
            var candidate = $"{name} ({n})";
            if (!store.HasTheme(candidate)) return candidate;
        }
    }

    /// <summary>Asks the shell to open the Properties dialog of one layer.</summary>
    private void OnLayerPropertiesRequested(Layer layer)
    {
        ViewRequested?.Invoke(this, LayerPropertiesView + layer.Id);
    }

    /// <summary>Asks the shell to open the Properties dialog of several layers at once.</summary>
    private void OnLayersPropertiesRequested(IReadOnlyList<Layer> layers)
    {
        // Several layers are sent as ids separated by commas after the same prefix, so the shell
        // can tell them apart from the single-layer form by the comma.
        ViewRequested?.Invoke(this, LayerPropertiesView + string.Join(",", layers.Select(l => l.Id)));
    }

    [RelayCommand]
    private void ShowLayerProperties()
    {
        Document?.Layers.ShowActiveLayerProperties();
    }

    /// <summary>The menu caption: the base layer is the slide itself.</summary>
    public string LayerPropertiesCaption => Document?.ActiveLayer is { IsBase: false }
        ? "Layer Properties..."
        : "Slide Properties...";

    public event EventHandler? LinkedObjectsRequested;

    // ----- linked objects (reusable symbols) -----------------------------------

    /// <summary>The selected objects that can become linked (not questions or placeholders).</summary>
    private List<SlideObject> LinkableSelection()
    {
        // Linking is offered only on slides, never in the master view.
        if (Document is not { IsMasterView: false })
        {
            return [];
        }
        var selection = EditableSelection();
        // Only objects that SymbolCommands.CanLink accepts are kept. An unusable selection yields
        // an empty list.
        return selection is (_, var objects) ? [.. objects.Where(SymbolCommands.CanLink)] : [];
    }

    /// <summary>The selected objects that are copies of a linked object.</summary>
    public IReadOnlyList<SlideObject> SelectedLinkedCopies => Document is { IsMasterView: false } document
        ? document.Selection.Items.Where(o => o.SymbolId != null).ToList()
        : new List<SlideObject>();

    /// <summary>Whether there is anything to convert to a linked object.</summary>
    public bool CanConvertToLinked => LinkableSelection().Count > 0;

    /// <summary>The definition behind the selected linked objects, or null when none of them is linked.</summary>
    public SymbolDefinition? SelectedLinkedDefinition => Document is { } document
        && SelectedLinkedCopies.FirstOrDefault() is { } copy
        ? SymbolSync.Find(document.Project, copy)
        : null;

    /// <summary>Whether every selected linked object keeps its own value for an override group.</summary>
    public bool SelectionOverrides(SymbolOverride group)
    {
        var copies = SelectedLinkedCopies;
        // Objects without an override value count as having no overrides. An empty selection
        // counts as false, not as vacuously true.
        return copies is { Count: > 0 } && copies.All(o => o.SymbolOverrides.GetValueOrDefault().HasFlag(group));
    }

    /// <summary>Turns the selected objects into linked objects, as one undoable step.</summary>
    [RelayCommand]
    public void ConvertToLinked()
    {
        if (Document is not { } document) return;
        var objects = LinkableSelection();
        if (objects.Count == 0)
        {
            StatusText = "Select an object that is not linked yet (questions and placeholders cannot be linked)";
            return;
        }
        // All the conversions share one transaction, so a single undo reverses the whole batch.
        using (document.Undo.BeginTransaction(objects.Count == 1 ? "Convert " + objects[0].Name + " to Linked Object" : "Convert to Linked Objects"))
        {
            foreach (var obj in objects)
            {
                document.Execute(SymbolCommands.Create(document.Project, obj, null).Item1);
            }
        }
        document.Undo.SealMerge();
        StatusText = objects.Count == 1
            ? objects[0].Name + " is now a linked object: copy and paste it, or place it from View > Linked Objects; editing any copy changes all"
            : $"{objects.Count} linked objects made";
    }

    /// <summary>Makes the selected linked copies ordinary objects again.</summary>
    [RelayCommand]
    public void UnlinkSelected()
    {
        var copies = SelectedLinkedCopies;
        if (Document is not { } document || copies is not { Count: > 0 })
        {
            StatusText = "Select a linked object to unlink it";
            return;
        }
        using (document.Undo.BeginTransaction(copies.Count == 1 ? "Unlink " + copies[0].Name : "Unlink Objects"))
        {
            foreach (var copy in copies)
            {
                document.Execute(SymbolCommands.Unlink(document.Project, copy));
            }
        }
        document.Undo.SealMerge();
        StatusText = copies.Count == 1 ? copies[0].Name + " is no longer linked" : $"{copies.Count} objects unlinked";
    }

    /// <summary>Switches an override group between "kept on this slide" and "follows the linked object".</summary>
    [RelayCommand]
    public void ToggleLinkedOverride(string group)
    {
        if (Document is not { } document
            || !Enum.TryParse<SymbolOverride>(group, out var kind) || kind == default)
        {
            return;
        }
        var copies = SelectedLinkedCopies;
        if (copies is not { Count: > 0 }) return;

        // If any selected copy does not keep the group, all of them are made to keep it. The group
        // is released only when every copy already keeps it.
        var keep = !SelectionOverrides(kind);
        using (document.Undo.BeginTransaction(keep ? $"Keep {kind} on This Slide" : $"Link {kind} Again"))
        {
            foreach (var copy in copies)
            {
                document.Execute(SymbolCommands.SetOverride(document.Project, copy, kind, keep));
            }
        }
        document.Undo.SealMerge();
        StatusText = keep
            ? $"{kind} of the selected copy now stays as it is on this slide"
            : $"{kind} follows the linked object again";
    }

    /// <summary>Drops every override of the selected linked copies.</summary>
    [RelayCommand]
    public void ResetLinkedOverrides()
    {
        var copies = SelectedLinkedCopies;
        if (Document is not { } document || copies is not { Count: > 0 }) return;

        using (document.Undo.BeginTransaction("Reset to Linked Object"))
        {
            foreach (var copy in copies)
            {
                document.Execute(SymbolCommands.ResetOverrides(document.Project, copy));
            }
        }
        document.Undo.SealMerge();
        StatusText = "Reset to the linked object";
    }

    /// <summary>How many triggers on the current slide belong to the one selected linked copy.</summary>
    public int SelectedCopyOwnTriggerCount =>
        Document?.CurrentSlide is { } slide && SelectedLinkedCopies is { Count: 1 } copies
            ? SymbolTriggers.OwnTriggers(slide, copies[0]).Count
            : 0;

    /// <summary>Moves the triggers of the one selected linked copy to every copy of its linked object.</summary>
    [RelayCommand]
    public void ShareLinkedTriggers()
    {
        if (Document is not { } document || document.CurrentSlide is not { } slide
            || SelectedLinkedCopies is not { Count: 1 } copies)
        {
            StatusText = "Select one linked copy to share its triggers";
            return;
        }
        var copy = copies[0];
        var command = SymbolTriggers.Share(document.Project, slide, copy);
        if (command is null)
        {
            StatusText = copy.Name + " has no triggers on this slide to share";
            return;
        }
        // Counted before Execute, because sharing moves these triggers off the copy and the count
        // afterwards would be lower.
        var count = SymbolTriggers.OwnTriggers(slide, copy).Count;
        document.Execute(command);
        document.Undo.SealMerge();
        StatusText = $"{count} trigger{(count == 1 ? "" : "s")} of {copy.Name} now run{(count == 1 ? "s" : "")} on every copy of {SymbolSync.Find(document.Project, copy)?.Name}";
    }

    /// <summary>Makes the shared triggers of the selected linked object local to its copies.</summary>
    [RelayCommand]
    public void MakeLinkedTriggersLocal()
    {
        if (Document is not null && SelectedLinkedDefinition is { } def)
        {
            MakeTriggersLocal(def);
        }
    }
}
