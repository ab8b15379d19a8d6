/*
 * View models for the template dialogs. The change dialog works in three steps. Picking a template
 * loads its package, fills the variants and builds a remap plan. Recompute refreshes the plan's
 * placement and turns its results into display lists and a summary. Apply hands the planned change
 * to the document. The insert dialog loads a package's samples as checkbox rows whose selection
 * changes bubble up to SelectedCount, and Insert passes the chosen sample indexes on. Both dialogs
 * read the current document through a delegate each time, so every entry point returns early when
 * no document is open.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels.Templates;

/// <summary>
/// Drives the Change template dialog: pick a new template, see exactly which
/// slide goes to which new layout, and apply.
/// </summary>
public sealed partial class ChangeTemplateViewModel : ObservableObject
{
    /// <summary>
    /// Invoked on every read of Doc, so each step sees whichever document is current at that
    /// moment, or null.
    /// </summary>
    private readonly Func<DocumentViewModel?> _doc;
    private readonly TemplateLibrary _library;

    public ChangeTemplateViewModel(Func<DocumentViewModel?> doc, TemplateLibrary library)
    {
        _doc = doc;
        _library = library;
        // Entries that report an Error are filtered out, so only templates the library lists
        // without error can be picked.
        Templates = new ObservableCollection<TemplateEntry>(
            library.List().Where(e => e.Error == null));
    }

    public ObservableCollection<TemplateEntry> Templates { get; }
    public ObservableCollection<TemplateVariant> Variants { get; } = new();
    public ObservableCollection<MappingRowViewModel> Rows { get; } = new();
    public ObservableCollection<string> Unmapped { get; } = new();
    public ObservableCollection<string> Notes { get; } = new();

    [ObservableProperty] private TemplateEntry? _template;
    [ObservableProperty] private TemplateVariant? _variant;
    [ObservableProperty] private bool _includeLegacy;
    [ObservableProperty] private bool _removeOldMasters;
    [ObservableProperty] private string _summary = "Choose a template.";

    /// <summary>
    /// Design and Plan are assigned together by Rebuild and cleared together when the template
    /// changes; CanApply and Apply require both.
    /// </summary>
    public ImportedDesign? Design { get; private set; }
    public RemapPlan? Plan { get; private set; }

    public bool CanApply => Plan is not null && Design is not null;

    private DocumentViewModel? Doc => _doc();

    /// <summary>
    /// Reloads the package on every call and falls back to the package's default variant when none
    /// is chosen, then adds one row per plan row and finishes with Recompute.
    /// </summary>
    public void Rebuild()
    {
        Rows.Clear();
        Unmapped.Clear();
        Notes.Clear();

        if (Template is null || Doc is null) return;

        var package = _library.Load(Template).Package;
        var chosen = Variant ?? TemplateService.DefaultVariant(package);
        var (design, plan) = TemplateService.PlanChange(
            Doc.Project, package, chosen,
            new RemapOptions { IncludeLegacy = IncludeLegacy }, Doc.Document.Assets);

        Design = design;
        Plan = plan;
        foreach (var row in plan.Rows) Rows.Add(new MappingRowViewModel(this, row));
        Recompute();
    }

    /// <summary>Re-run placement for the current choices without reparsing.</summary>
    internal void Recompute(bool rebuildRows = false)
    {
        // Refresh updates the existing plan in place, so the lists and counts read below reflect
        // the current choices without loading the package again.
        if (Plan is null || Doc is null) return;
        TemplateRemapper.Refresh(Doc.Project, Plan);

        Unmapped.Clear();
        Notes.Clear();
        foreach (var u in Plan.UnmappedContent)
        {
            // The preview text is appended only when non-empty, giving for example: Slide 'Intro':
            // Title ("Hello") becomes a free object.
            Unmapped.Add($"Slide '{u.SlideName}': {u.ObjectName}" +
                         (u.Preview.Length > 0 ? $" (\"{u.Preview}\")" : "") +
                         " becomes a free object");
        }
        foreach (var c in Plan.Warnings) Notes.Add(c);
        if (Plan.LiteralColors > 0)
            Notes.Add($"{Plan.LiteralColors} literal color(s) will not change with the new theme.");

        Summary =
            $"{Plan.SlidesChanged} slide(s) will change layout, " +
            $"{Plan.Untouched.Count} stay as they are, " +
            $"{Plan.OrphanCount} object(s) lose their placeholder link (kept on the slide). " +
            "Nothing is deleted.";
        // CanApply is a computed property with no backing field, so its change notice has to be
        // raised by hand.
        OnPropertyChanged(nameof(CanApply));
    }

    public bool Apply()
    {
        // Returns false and does nothing until a plan exists; RemoveOldMasters is read only here,
        // which is why it needs no change handler.
        if (Doc is null || Design is null || Plan is null) return false;
        Doc.ExecuteTheme(TemplateService.ChangeTemplate(Doc.Project, Design, Plan, RemoveOldMasters));
        return true;
    }

    partial void OnTemplateChanged(TemplateEntry? value)
    {
        Variants.Clear();
        Design = null;
        Plan = null;
        if (value is null || Doc is null) return;

        // Only TemplateFormatException and IOException are turned into a summary message; any
        // other exception propagates to the caller.
        try
        {
            var package = _library.Load(value).Package;
            foreach (var v in package.Variants) Variants.Add(v);
            Variant = TemplateService.DefaultVariant(package);
            Rebuild();
        }
        catch (Exception ex) when (ex is TemplateFormatException or IOException)
        {
            Summary = "That template could not be opened: " + ex.Message;
        }
    }

    /// <summary>
    /// A new variant or legacy setting replans from scratch, because both are inputs to PlanChange.
    /// </summary>
    partial void OnVariantChanged(TemplateVariant? value) => Rebuild();
    partial void OnIncludeLegacyChanged(bool value) => Rebuild();
}

/// <summary>
/// Drives the Insert from template dialog: a sample gallery with checkboxes.
/// </summary>
public sealed partial class InsertFromTemplateViewModel : ObservableObject
{
    private readonly Func<DocumentViewModel?> _doc;
    private readonly TemplateLibrary _library;

    public InsertFromTemplateViewModel(Func<DocumentViewModel?> doc, TemplateLibrary library)
    {
        _doc = doc;
        _library = library;
        Templates = new ObservableCollection<TemplateEntry>(
            library.List().Where(e => e.Error == null));
    }

    public ObservableCollection<TemplateEntry> Templates { get; }
    public ObservableCollection<InsertSampleViewModel> Samples { get; } = new();

    [ObservableProperty] private TemplateEntry? _template;
    [ObservableProperty] private bool _keepCurrentDesign = true;

    public TemplatePackage? Package { get; private set; }

    /// <summary>
    /// Counted afresh on each read; the rows' PropertyChanged handlers raise its change notice.
    /// </summary>
    public int SelectedCount => Samples.Count(s => s.IsSelected);
    public string? Result { get; private set; }

    /// <summary>Toggle a whole group at once.</summary>
    public void SelectKind(string kind, bool on)
    {
        foreach (var s in Samples.Where(s => s.Kind == kind)) s.IsSelected = on;
    }

    public bool Insert()
    {
        var doc = _doc();
        if (doc is null || Package is null || SelectedCount == 0) return false;

        // Targets the selected slide's scene, or otherwise the project's first scene.
        var scene = doc.SelectedSlide?.Scene ?? doc.Project.Scenes.First();
        // Inserts after the selected slide: if it sits at index 2, at becomes 3. With no slide
        // selected, at is -1.
        var at = doc.SelectedSlide is { } cur ? scene.Slides.IndexOf(cur.Slide) + 1 : -1;

        var (command, inserted, notes) = TemplateService.InsertSlides(
            doc.Project, Package,
            Samples.Where(s => s.IsSelected).Select(s => s.Index),
            KeepCurrentDesign ? InsertDesignMode.KeepCurrentDesign : InsertDesignMode.KeepSourceDesign,
            scene, at, store: doc.Document.Assets);

        doc.ExecuteTheme(command);
        if (inserted.Count > 0) doc.Select(inserted[0]);

        // Duplicate notes are removed with Distinct and the rest are joined with spaces after the
        // count.
        Result = $"Inserted {inserted.Count} slide(s)."
               + (notes.Count > 0 ? " " + string.Join(" ", notes.Distinct()) : "");
        return true;
    }

    partial void OnTemplateChanged(TemplateEntry? value)
    {
        Samples.Clear();
        Package = null;
        if (value is null) return;

        try
        {
            Package = _library.Load(value).Package;
            for (int i = 0; i < Package.Samples.Count; i++)
            {
                var sample = Package.Samples[i];
                var row = new InsertSampleViewModel
                {
                    Index = i,
                    Name = sample.Slide.Name,
                    Kind = KindName(sample.Kind),
                };
                // Forwards every checkbox toggle, including those made by SelectKind, as a
                // SelectedCount change.
                row.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(InsertSampleViewModel.IsSelected))
                        OnPropertyChanged(nameof(SelectedCount));
                };
                Samples.Add(row);
            }
        }
        catch (Exception ex) when (ex is TemplateFormatException or IOException)
        {
            Result = ex.Message;
        }
        // Raised on every path, including a cleared selection or a failed load, so the count shown
        // drops to zero.
        OnPropertyChanged(nameof(SelectedCount));
    }

    /// <summary>
    /// Maps a sample kind to its group label, and SelectKind matches against these labels; any
    /// unrecognised kind falls under Content.
    /// </summary>
    private static string KindName(string kind) => kind switch
    {
        "question" => "Questions",
        "results" => "Results",
        "section" => "Sections",
        _ => "Content",
    };
}

public sealed partial class InsertSampleViewModel : ObservableObject
{
    /// <summary>
    /// Position of the sample in Package.Samples; this is the value passed to InsertSlides.
    /// </summary>
    public int Index { get; init; }
    public string Name { get; init; } = "";
    public string Kind { get; init; } = "";

    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private System.Windows.Media.ImageSource? _thumbnail;
}

/// <summary>One item in the save-template dialog's content list.</summary>
public sealed partial class SaveItemViewModel : ObservableObject
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string Detail { get; init; } = "";
    /// <summary>
    /// Items start selected, so every item is included unless the user unticks it.
    /// </summary>
    [ObservableProperty] private bool _isSelected = true;
}
