/*
 * Keeps the find/replace options, the result list and the selected hit for the project open in the
 * main view model. FindAll commits any pending text edit, runs ProjectSearch.Find with the current
 * options and records them, and Previous/Next search again first when the list is empty or those
 * options have changed. Selecting a hit works out which occurrence it is within its place and asks
 * the main view model to navigate there. Both replace commands commit pending edits, build one
 * command through ProjectSearch.Replace, execute it on the document and search again to refresh
 * the list.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Search;

namespace NortaRo.App.ViewModels;

/// <summary>Project find/replace — one place, every editable string, undoable.</summary>
public sealed partial class FindReplaceViewModel : ObservableObject
{
    /// <summary>
    /// Supplies the current document, the active text target and navigation; each command reads
    /// Document afresh because it may be null.
    /// </summary>
    private readonly MainViewModel _main;

    public FindReplaceViewModel(MainViewModel main) => _main = main;

    public ObservableCollection<SearchHit> Results { get; } = new();

    [ObservableProperty] private string _query = string.Empty;
    [ObservableProperty] private string _replacement = string.Empty;
    [ObservableProperty] private bool _matchCase;
    [ObservableProperty] private bool _wholeWord;

    [ObservableProperty] private bool _inSlideText = true;
    [ObservableProperty] private bool _inNotes = true;
    [ObservableProperty] private bool _inAltText = true;
    [ObservableProperty] private bool _inScripts = true;
    [ObservableProperty] private bool _inVariables;

    [ObservableProperty] private string _status = "Type text and press Enter.";

    /// <summary>Picking a result opens where it is and selects the matched bit, so you can SEE which
    /// instance you're about to replace.</summary>
    [ObservableProperty]
    private SearchHit? _selectedHit;

    /// <summary>
    /// Options of the last completed search, which Step compares with the current Options to tell
    /// whether Results is stale.
    /// </summary>
    private SearchOptions? _searched;

    /// <summary>
    /// Built anew on each read from the current property values.
    /// </summary>
    public SearchOptions Options => new(Query, MatchCase, WholeWord, InSlideText, InNotes, InAltText, InScripts, InVariables);

    partial void OnSelectedHitChanged(SearchHit? value)
    {
        if (value is null) return;
        // Which occurrence within the same place this hit is, counted from the first one there.
        var occurrence = Results.Where(r => r.Key == value.Key).TakeWhile(r => !ReferenceEquals(r, value)).Count();
        // For hits a, b and c in one place, selecting c gives occurrence 2, which is passed along
        // with the pattern from the current options.
        _main.NavigateToHit(value, Options.Pattern(), occurrence);
    }

    [RelayCommand]
    public void FindAll()
    {
        Results.Clear();
        // Committing first lets the search see text that was typed but not yet written into the
        // project.
        _main.TextTarget?.CommitTextEdit();
        var doc = _main.Document;
        if (doc is null || Query.Length == 0)
        {
            Status = "Type text to find.";
            return;
        }

        var hits = ProjectSearch.Find(doc.Project, Options);
        foreach (var h in hits) Results.Add(h);
        _searched = Options;
        // For example, three hits spread over two keys read "3 matches in 2 place(s)."
        Status = Results.Count == 0 ? "No matches." : $"{Results.Count} match{(Results.Count == 1 ? "" : "es")} in {Results.Select(r => r.Key).Distinct().Count()} place(s).";
    }

    [RelayCommand]
    public void FindNext() => Step(forward: true);

    [RelayCommand]
    public void FindPrevious() => Step(forward: false);

    /// <summary>Previous/Next walk the whole result list and wrap. With nothing highlighted yet, they start
    /// from the slide you're on.</summary>
    private void Step(bool forward)
    {
        if (Results.Count == 0 || _searched != Options) FindAll();
        if (Results.Count == 0) return;
        var doc = _main.Document;
        if (doc is null) return;

        var at = SelectedHit is null ? -1 : Results.IndexOf(SelectedHit);
        int next;
        if (at >= 0)
        {
            // Adding Count - 1 steps back one place without going negative: from index 0 of 5, (0
            // + 4) % 5 gives 4.
            next = (at + (forward ? 1 : Results.Count - 1)) % Results.Count;
        }
        else
        {
            // Maps slide id to position. Hits with no slide rank as int.MaxValue, so a forward
            // step can still reach them, but a backward step never does.
            var order = doc.Project.AllSlides().Select((s, i) => (s.Id, i)).ToDictionary(x => x.Item1, x => x.Item2);
            var here = doc.CurrentSlide is { } slide && order.TryGetValue(slide.Id, out var index) ? index : 0;
            int SlideOrder(SearchHit h) => h.SlideId is { } id && order.TryGetValue(id, out var o) ? o : int.MaxValue;

            next = forward
                ? Results.ToList().FindIndex(h => SlideOrder(h) >= here)
                : Results.ToList().FindLastIndex(h => SlideOrder(h) <= here);
            // If no hit lies on or beyond the current slide in that direction, wrap to the first
            // or last result.
            if (next < 0) next = forward ? 0 : Results.Count - 1;
        }

        SelectedHit = Results[next];
        Status = $"Match {next + 1} of {Results.Count}.";
    }

    [RelayCommand]
    public void ReplaceSelected()
    {
        var doc = _main.Document;
        if (doc is null) return;
        var hit = SelectedHit;
        if (hit is null)
        {
            Status = "Select a result first.";
            return;
        }

        _main.TextTarget?.CommitTextEdit();
        // The filter counts matches in the selected hit's place, so only that one instance is
        // replaced.
        var occurrence = Results.Where(r => r.Key == hit.Key).TakeWhile(r => !ReferenceEquals(r, hit)).Count();
        var seen = 0;
        // Because && short-circuits, seen only advances for hits in the selected place, so the
        // filter is true only on the call whose position there equals occurrence.
        var cmd = ProjectSearch.Replace(doc.Project, Options, Replacement, h => h.Key == hit.Key && seen++ == occurrence);
        if (cmd is null) { Status = "Nothing to replace."; return; }

        doc.Execute(cmd);
        doc.Undo.SealMerge();
        // Searching again rebuilds the list from the changed text.
        FindAll();
    }

    /// <summary>Replace All: every match, project-wide, as one undoable step.</summary>
    [RelayCommand]
    public void ReplaceAll()
    {
        var doc = _main.Document;
        if (doc is null || Query.Length == 0) return;

        _main.TextTarget?.CommitTextEdit();
        // Counted before replacing, since the matches are gone afterwards, and the status is set
        // after FindAll because FindAll overwrites it.
        var count = ProjectSearch.Find(doc.Project, Options).Count;
        var cmd = ProjectSearch.Replace(doc.Project, Options, Replacement, null);
        if (cmd is null) { Status = "Nothing to replace."; return; }

        doc.Execute(cmd);
        doc.Undo.SealMerge();
        FindAll();
        Status = $"Replaced {count} match{(count == 1 ? "" : "es")}. Ctrl+Z undoes them all.";
    }
}
