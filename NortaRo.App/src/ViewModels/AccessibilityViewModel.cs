/*
 * Runs the accessibility checker over the open project, lists its issues sorted for display and
 * writes a one-line summary. Both fix commands execute the issue's fix commands on the document
 * and then call Check again, so the list and the summary match the changed project. Selecting an
 * issue refreshes whether Fix Selected is enabled and moves the editor to that issue's slide and
 * object.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Search;
using NortaRo.Core.Validation;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The Accessibility panel. It reports problems in the document and can fix some of them
/// automatically. Selecting a row jumps to the object the problem is on.
/// </summary>
public sealed partial class AccessibilityViewModel : ObservableObject
{
    private readonly MainViewModel _main;

    public ObservableCollection<A11yIssue> Issues { get; } = new();

    [ObservableProperty]
    private A11yIssue? _selected;

    [ObservableProperty]
    private string _summary = "Run the check to review accessibility.";

    public AccessibilityViewModel(MainViewModel main)
    {
        _main = main;
    }

    [RelayCommand]
    public void Check()
    {
        // Clearing first means that a closed project leaves an empty list rather than stale
        // issues.
        Issues.Clear();
        DocumentViewModel? doc = _main.Document;
        if (doc is null)
        {
            Summary = "No project open.";
            return;
        }

        // The highest severity comes first, and ties are ordered by location text using the
        // current culture.
        foreach (A11yIssue issue in AccessibilityChecker.Check(doc.Project)
                     .OrderByDescending(i => i.Severity)
                     .ThenBy(i => i.Location, StringComparer.CurrentCulture))
        {
            Issues.Add(issue);
        }

        int errors = Issues.Count(i => i.Severity == IssueSeverity.Error);
        int warnings = Issues.Count(i => i.Severity == IssueSeverity.Warning);
        // Anything that is not an error or a warning counts as a suggestion, so 6 issues with 2
        // errors and 1 warning report 3 suggestions.
        Summary = Issues.Count == 0
            ? "No accessibility problems found."
            : $"{errors} error(s), {warnings} warning(s), {Issues.Count - errors - warnings} suggestion(s). " +
              $"{Issues.Count(i => i.Fix is not null)} can be fixed automatically.";
    }

    private bool CanFixSelected() => Selected?.Fix is not null;

    [RelayCommand(CanExecute = nameof(CanFixSelected))]
    public void FixSelected()
    {
        DocumentViewModel? doc = _main.Document;
        A11yFix? fix = Selected?.Fix;
        if (doc is null || fix is null) return;
        doc.Execute(fix.Create());
        doc.Undo.SealMerge();
        Check();
    }

    [RelayCommand]
    public void FixAll()
    {
        DocumentViewModel? doc = _main.Document;
        if (doc is null) return;

        // The fixes are taken from the current list, so this acts on the last Check result rather
        // than on a fresh check.
        var fixes = Issues.Where(i => i.Fix is not null).Select(i => i.Fix!).ToList();
        if (fixes.Count == 0)
        {
            Summary = "Nothing can be fixed automatically.";
            return;
        }
        // All fixes run inside one transaction named for the whole batch instead of each fix
        // running on its own.
        using (doc.Undo.BeginTransaction("Fix Accessibility Issues"))
        {
            foreach (A11yFix fix in fixes)
                doc.Execute(fix.Create());
        }
        doc.Undo.SealMerge();
        Check();
    }

    partial void OnSelectedChanged(A11yIssue? value)
    {
        // CanFixSelected reads Selected, so the command's enabled state has to be queried again
        // whenever the selection changes.
        FixSelectedCommand.NotifyCanExecuteChanged();
        if (value is not null)
            _main.NavigateToHit(new SearchHit("a11y", SearchField.AltText, value.SlideId, value.ObjectId,
                null, value.Location, string.Empty, string.Empty));
    }
}
