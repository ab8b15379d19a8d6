using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels.Templates;

/// <summary>Save the current project as a reusable template: pick metadata and the masters/slides
/// included, then write it to a file or into the personal library.</summary>
public sealed partial class SaveAsTemplateViewModel : ObservableObject
{
    private readonly Func<DocumentViewModel?> _doc;
    private readonly TemplateLibrary _library;

    public ObservableCollection<SaveItemViewModel> Masters { get; } = new();
    public ObservableCollection<SaveItemViewModel> Slides { get; } = new();

    [ObservableProperty] private string _name = "My Template";
    [ObservableProperty] private string _description = "";
    [ObservableProperty] private string _author = "";
    [ObservableProperty] private string _license = "";
    [ObservableProperty] private string _categories = "";   // comma- or semicolon-separated
    [ObservableProperty] private string _tags = "";
    [ObservableProperty] private bool _stripTriggers = true;
    [ObservableProperty] private bool _includeMedia;
    [ObservableProperty] private string? _result;

    public SaveAsTemplateViewModel(Func<DocumentViewModel?> doc, TemplateLibrary library)
    {
        _doc = doc; _library = library;
        var vm = doc();
        if (vm != null)
        {
            // The " (mine)" suffix applies only when the project's template has a non-empty name;
            // otherwise the project title is used as the default name.
            Name = (vm.Project.Template?.Name?.Length is > 0 ? vm.Project.Template!.Name + " (mine)" : vm.Project.Title);
            Author = vm.Project.Author ?? "";
            foreach (var m in vm.Project.Masters)
                Masters.Add(new SaveItemViewModel { Id = m.Id, Name = m.Name, Detail = $"{m.Layouts.Count} layouts, {m.Kind}" });
            // Slides start unselected, and non-responsive slides are labelled "fixed (skipped)"
            // because the save reports them as skipped.
            foreach (var s in vm.Project.AllSlides())
                Slides.Add(new SaveItemViewModel { Id = s.Id, Name = s.Name,
                    Detail = s.Mode == SlideLayoutMode.Responsive ? "responsive" : "fixed (skipped)", IsSelected = false });
        }
    }

    /// <summary>
    /// Empty pieces are dropped and whitespace trimmed, so "a, ;b" gives ["a", "b"] and an empty
    /// field gives an empty list.
    /// </summary>
    private static List<string> Split(string s)
        => s.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    /// <summary>The save options assembled from the editable fields and the picked masters and slides.</summary>
    public TemplateService.SaveOptions Options => new()
    {
        Name = string.IsNullOrWhiteSpace(Name) ? "My Template" : Name.Trim(),
        Description = Description, Author = Author, License = License,
        Categories = Split(Categories), Tags = Split(Tags),
        StripTriggers = StripTriggers, IncludeMedia = IncludeMedia,
        MasterIds = Masters.Where(m => m.IsSelected).Select(m => m.Id).ToList(),
        SlideIds = Slides.Where(s => s.IsSelected).Select(s => s.Id).ToList()
    };

    /// <summary>Export to the chosen path. A null path saves into the personal library instead.
    /// Returns the path written (null on failure) and reports a summary / skipped items in
    /// <see cref="Result"/>.</summary>
    public string? Save(string? path = null, byte[]? tileThumbnail = null)
    {
        // The document getter is read again here because the active document may have changed or
        // closed since construction; with no document nothing is saved and Result stays unchanged.
        var vm = _doc();
        if (vm == null) return null;
        try
        {
            var built = TemplateService.SaveAsTemplate(vm.Project, Options, vm.Document.Assets);
            // The caller's tile image replaces any package entry under "template.png" before the
            // package is written.
            if (tileThumbnail != null)
                built.Package.Thumbs["template.png"] = tileThumbnail;
            // A null path sends the package to the personal library, and the path that call
            // returns is what this method reports.
            var dest = path is null ? _library.SavePersonal(built.Package) : Write(built.Package, path);
            Result = $"Saved '{built.Package.Manifest.Name}'." +
                     (built.Skipped.Count > 0 ? " Skipped: " + string.Join("; ", built.Skipped) + "." : "");
            return dest;   // the resolved destination path
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException)
        {
            Result = "The template could not be saved: " + ex.Message;
            return null;
        }
    }

    /// <summary>Write a package to the given path.</summary>
    private static string Write(TemplatePackage pkg, string path)
    {
        TemplateWriter.Write(pkg, path);
        return path;
    }
}
