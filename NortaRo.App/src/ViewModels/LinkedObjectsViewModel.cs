using NortaRo.Core.Linking;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// Article 128's Linked Objects panel: lists the project's shared definitions
/// and how many times each is used, and carries out the panel's commands
/// (rename, delete, go to, place a copy) on the current document.
/// </summary>
public sealed class LinkedObjectsViewModel
{
    private readonly MainViewModel _shell;
    private int _nextUse;
    private string? _nextUseOf;

    public LinkedObjectsViewModel(MainViewModel shell) => _shell = shell;

    private DocumentViewModel? Doc => _shell.Document;

    public IReadOnlyList<LinkedObjectRow> Rows
    {
        get
        {
            var project = Doc?.Project;
            if (project is null)
                return [];
            // Groups are keyed by symbol id with ordinal comparison, so ids differing only in case
            // count as separate definitions.
            var uses = SymbolSync.Instances(project)
                .GroupBy(i => i.Instance.SymbolId!, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => (Uses: g.Count(), Slides: g.Select(i => i.Slide).Distinct().Count()), StringComparer.Ordinal);
            // Every definition gets a row even with no instances, showing zero uses on zero
            // slides; instances whose id has no definition are left out of the rows.
            return project.Symbols
                .Select(d => uses.TryGetValue(d.Id, out var u) ? new LinkedObjectRow(d, u.Uses, u.Slides) : new LinkedObjectRow(d, 0, 0))
                .ToList();
        }
    }

    /// <summary>Instances with no definition or one they no longer match:
    /// the panel shows a repair command.</summary>
    public int BrokenCount
    {
        get
        {
            var project = Doc?.Project;
            return project is null ? 0 : SymbolSync.Instances(project).Count(i =>
                SymbolSync.Find(project, i.Instance) is not { } d || !SymbolSync.Compatible(d, i.Instance));
        }
    }

    /// <summary>Instances whose settings have drifted from their definition —
    /// "copies needing an update".</summary>
    public int OutOfSyncCount
    {
        get
        {
            var project = Doc?.Project;
            return project is null ? 0 : SymbolSync.Instances(project).Count(i => SymbolSync.IsOutOfSync(project, i.Instance));
        }
    }

    public string Summary
    {
        get
        {
            var rows = Rows;
            if (rows.Count == 0)
                return "No linked objects yet. Select an object and choose Convert to Linked Object (right-click > Linked Object).";
            // The copy count is the sum of instance uses over all rows, so two rows used 2 and 1
            // times read "3 copies on slides".
            var text = $"{rows.Count} linked object{(rows.Count == 1 ? "" : "s")}, {rows.Sum(r => r.Uses)} cop{(rows.Sum(r => r.Uses) == 1 ? "y" : "ies")} on slides.";
            // Broken links and stale copies are only mentioned when their count is above zero, so
            // a clean project gets just the first sentence.
            if (BrokenCount is > 0 and var broken)
                text += $" {broken} broken link{(broken == 1 ? "" : "s")}.";
            if (OutOfSyncCount is > 0 and var stale)
                text += $" {stale} cop{(stale == 1 ? "y differs" : "ies differ")} from the linked object.";
            return text;
        }
    }

    /// <summary>"Place on Slide": places a copy of the definition through
    /// the shell.</summary>
    public SlideObject? Place(SymbolDefinition def) => _shell.PlaceLinkedObject(def);

    /// <summary>"Go to...": selects the next place this definition appears,
    /// cycling through them on repeated use.</summary>
    public bool GoToNextUse(SymbolDefinition def)
    {
        var project = Doc?.Project;
        if (project is null)
            return false;
        var places = SymbolSync.InstancesOf(project, def).ToList();
        if (places.Count == 0)
            return false;
        // The cycle position restarts at zero whenever a different definition is chosen; repeated
        // use on the same one walks the places in order and wraps.
        if (_nextUseOf != def.Id) { _nextUseOf = def.Id; _nextUse = 0; }
        // The modulo keeps the index valid if the number of places shrank since the last call, for
        // example three places with the counter at 4 selects the second.
        var next = places[_nextUse % places.Count];
        _nextUse++;
        return _shell.GoToAssetPlace(next.Instance);
    }

    public void Rename(SymbolDefinition def, string name)
    {
        var doc = Doc;
        // A blank name or one equal to the current name after trimming does nothing, so no empty
        // undo step is recorded.
        if (doc is null || string.IsNullOrWhiteSpace(name) || name.Trim() == def.Name)
            return;
        doc.Execute(SymbolCommands.Rename(def, name));
        // Sealing stops the next edit from merging into this undo step, so each panel command
        // undoes on its own.
        doc.Undo.SealMerge();
    }

    /// <summary>Makes the definition's triggers local through the shell and
    /// returns its count.</summary>
    public int MakeTriggersLocal(SymbolDefinition def) => _shell.MakeTriggersLocal(def);

    public void Delete(SymbolDefinition def)
    {
        var doc = Doc;
        if (doc is null)
            return;
        doc.Execute(SymbolCommands.Delete(doc.Project, def));
        doc.Undo.SealMerge();
        _shell.StatusText = $"Deleted linked object {def.Name}; its copies stay on their slides";
    }

    public int UpdateCopies()
    {
        var doc = Doc;
        if (doc is null)
            return 0;
        // The stale count is read before resyncing, since afterwards it would report the copies
        // already updated.
        var stale = OutOfSyncCount;
        // A null command means nothing needs resyncing, so nothing is executed or sealed.
        if (SymbolCommands.Resync(doc.Project) is { } cmd)
        {
            doc.Execute(cmd);
            doc.Undo.SealMerge();
        }
        return stale;
    }

    /// <summary>Repairs broken links. Returns the count that was broken
    /// before the repair.</summary>
    public int RepairLinks()
    {
        var doc = Doc;
        if (doc is null)
            return 0;
        var broken = BrokenCount;
        // A null command means nothing needs repair, so no undo step is added.
        if (SymbolCommands.RepairBrokenLinks(doc.Project) is { } cmd)
        {
            doc.Execute(cmd);
            doc.Undo.SealMerge();
        }
        return broken;
    }
}
