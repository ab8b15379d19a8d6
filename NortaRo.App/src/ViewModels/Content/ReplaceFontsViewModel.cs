using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Tools;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// Replace a typeface everywhere the project names it -- Tools ▸ Replace Fonts…
/// The dialog scans once when it opens and hands the result over as an
/// ordinary model command, so the change carries its own undo step and
/// a saved project gains no record of the dialog ever having been open.
/// </summary>
public sealed partial class ReplaceFontsViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;

    public ReplaceFontsViewModel(DocumentViewModel doc, IEnumerable<string> installedFonts)
    {
        _doc = doc;
        // The project is scanned once, here; the list does not follow later edits to the project.
        Usages = new ObservableCollection<FontUsage>(FontReplacement.Scan(doc.Project));
        // Names that differ only in case collapse to one entry, and the list is sorted the same
        // case-insensitive way.
        InstalledFonts = installedFonts.Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
        Missing = MissingFonts.Find(doc.Project, InstalledFonts).Select(u => u.Family).ToList();
        MissingText = Missing.Count == 0
            ? string.Empty
            : "Not installed and not embedded: " + string.Join(", ", Missing)
                + ". Pick a replacement for each.";
        // The first missing font is preselected, so the dialog opens on the typeface that most
        // needs a replacement; otherwise the first usage is chosen.
        SelectedUsage = Usages.FirstOrDefault(u => Missing.Contains(u.Family, StringComparer.OrdinalIgnoreCase))
                        ?? Usages.FirstOrDefault();
    }

    /// <summary>Fonts the project names that exist neither on this machine nor
    /// in the file itself -- the ones players actually fail to find.</summary>
    public IReadOnlyList<string> Missing { get; }

    public string MissingText { get; }
    public bool HasMissing => Missing.Count > 0;

    /// <summary>Every typeface the project names, with how many places name it.</summary>
    public ObservableCollection<FontUsage> Usages { get; }

    /// <summary>Typefaces the programme can load, for the replacement box.</summary>
    public IReadOnlyList<string> InstalledFonts { get; }

    [ObservableProperty]
    private FontUsage? _selectedUsage;

    [ObservableProperty]
    private string _replacement = string.Empty;

    [ObservableProperty]
    private bool _includeTheme = true;

    [ObservableProperty]
    private string _summary = "Choose the font to replace.";

    /// <summary>
    /// Apply needs a replacement that differs from the current family, ignoring case and
    /// surrounding spaces, and at least one place that would change. Theme uses count only while
    /// IncludeTheme is on.
    /// </summary>
    public bool CanApply =>
        SelectedUsage is not null
        && !string.IsNullOrWhiteSpace(Replacement)
        && !string.Equals(SelectedUsage.Family, Replacement.Trim(), StringComparison.OrdinalIgnoreCase)
        && (SelectedUsage.Runs > 0 || (IncludeTheme && SelectedUsage.ThemeUses > 0));

    partial void OnSelectedUsageChanged(FontUsage? value) => Refresh();
    partial void OnReplacementChanged(string value) => Refresh();
    partial void OnIncludeThemeChanged(bool value) => Refresh();

    /// <summary>
    /// Refresh runs on every selection, replacement or theme-toggle change, and re-raises CanApply
    /// because that property has no backing field that would announce it.
    /// </summary>
    private void Refresh()
    {
        Summary = SelectedUsage is null
            ? "The project does not name any font explicitly."
            : $"{SelectedUsage.DisplayName}" +
              $"{(Missing is not null && Missing.Contains(SelectedUsage.Family, StringComparer.OrdinalIgnoreCase) ? " (not installed)" : "")}: " +
              $"{SelectedUsage.Runs} text run(s)" +
              (SelectedUsage.ThemeUses > 0
                  ? $", {SelectedUsage.ThemeUses} theme setting(s){(IncludeTheme ? " (will change)" : " (kept)")}"
                  : "") + ".";
        OnPropertyChanged(nameof(CanApply));
        ApplyCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Whether the replacement went through.</summary>
    public bool Applied { get; private set; }

    [RelayCommand(CanExecute = nameof(CanApply))]
    private void Apply()
    {
        if (SelectedUsage is null)
            return;
        var command = FontReplacement.Replace(
            _doc.Project, SelectedUsage.Family, Replacement.Trim(), IncludeTheme);
        // A null command means nothing was changed, so Applied stays false.
        if (command is null)
            return;
        // Running the change through the document makes it a single undoable step.
        _doc.Execute(command);
        Applied = true;
        OnPropertyChanged(nameof(Applied));
    }
}
