/*
 * Shows the project's glossary as editable rows and adds, deletes, imports and exports terms.
 * Every change is executed as a command on the document and followed by SealMerge. The panel then
 * calls Reload, which rebuilds the rows only when the glossary's terms differ from the ones shown.
 * Each row edit writes one property of the shared GlossaryTerm. CSV import reads the file, reports
 * what will be added or skipped, and lets the user merge the terms into the glossary or replace
 * it.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Import;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>One glossary term for the editor. Edits go through commands.</summary>
public sealed class GlossaryRowViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;

    public GlossaryRowViewModel(DocumentViewModel doc, GlossaryTerm term)
    {
        _doc = doc;
        Term = term;
    }

    public GlossaryTerm Term { get; }

    /// <summary>
    /// Raises a change for the model property name passed in, which matches the row property for
    /// every setter except Name.
    /// </summary>
    private void Set(string property, object? value, string description)
    {
        _doc.Execute(SetPropertyCommand.Create(Term, property, value, description));
        _doc.Undo.SealMerge();
        OnPropertyChanged(property);
    }

    public string Name
    {
        get => Term.Term;
        set
        {
            // The comparison uses the untrimmed text, so ' Foo ' against a stored 'Foo' still runs
            // the command and stores 'Foo'.
            if (value != Term.Term) Set(nameof(GlossaryTerm.Term), value.Trim(), "Edit glossary term");
            // This is raised even when nothing was set, because Set announces only 'Term', and it
            // pushes the stored, trimmed value back to the bound control.
            OnPropertyChanged();
        }
    }

    public string ShortName
    {
        get => Term.ShortName ?? string.Empty;
        // Blank or whitespace input clears the short name to null, and the getter shows that as an
        // empty string.
        set => Set(nameof(GlossaryTerm.ShortName),
            string.IsNullOrWhiteSpace(value) ? null : value.Trim(), "Edit glossary short name");
    }

    public string Definition
    {
        get => Term.Definition;
        set => Set(nameof(GlossaryTerm.Definition), value, "Edit glossary definition");
    }

    public string Link
    {
        get => Term.Link ?? string.Empty;
        // Follows the same rule as ShortName: text that is only whitespace is stored as null and
        // reads back as empty.
        set => Set(nameof(GlossaryTerm.Link),
            string.IsNullOrWhiteSpace(value) ? null : value.Trim(), "Edit glossary link");
    }
}

/// <summary>The Glossary panel: a list of terms with editable name, short name and definition.</summary>
public sealed partial class GlossaryViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;
    private readonly IDialogService _dialogs;

    public ObservableCollection<GlossaryRowViewModel> Rows { get; } = new();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private GlossaryRowViewModel? _selected;

    [ObservableProperty]
    private string _status = string.Empty;

    public GlossaryViewModel(DocumentViewModel doc, IDialogService dialogs)
    {
        _doc = doc;
        _dialogs = dialogs;
        Reload();
    }

    public void Reload()
    {
        var terms = _doc.Project.Glossary;
        // Keep the rows when nothing changed, so the text box the user is editing is not
        // rebuilt under the cursor.
        if (Rows.Select(r => r.Term).SequenceEqual(terms)) return;

        // Rows are rebuilt only after a mismatch, and Status is set only here, so an unchanged
        // glossary keeps the last status text.
        Rows.Clear();
        foreach (GlossaryTerm term in terms) Rows.Add(new GlossaryRowViewModel(_doc, term));
        Status = terms.Count == 1 ? "1 term" : $"{terms.Count} terms";
    }

    [RelayCommand]
    private void Add()
    {
        var term = new GlossaryTerm { Term = "New term", Definition = "Definition" };
        // The new term is kept in a local so that it can be found and selected again after Reload
        // creates its row.
        _doc.Execute(new InsertItemCommand<GlossaryTerm>(_doc.Project.Glossary, term, -1, "Add glossary term"));
        _doc.Undo.SealMerge();
        Reload();
        Selected = Rows.FirstOrDefault(r => r.Term == term);
    }

    private bool HasSelection() => Selected is not null;

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Delete()
    {
        GlossaryRowViewModel? row = Selected;
        if (row is null) return;
        _doc.Execute(new RemoveItemCommand<GlossaryTerm>(_doc.Project.Glossary, row.Term, "Delete glossary term"));
        _doc.Undo.SealMerge();
        Reload();
    }

    [RelayCommand]
    private async Task ImportCsv()
    {
        string? path = _dialogs.ShowOpenFile("CSV files (*.csv)|*.csv|All files (*.*)|*.*", "Import glossary");
        if (path is null) return;

        GlossaryImportResult result;
        try
        {
            // Reads the whole file into memory and parses from that copy; only IO and access
            // errors are caught here.
            using var stream = new MemoryStream(await File.ReadAllBytesAsync(path));
            result = GlossaryCsv.Read(stream);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The file could not be read:\n" + ex.Message, "Import glossary");
            return;
        }

        if (result.Status == GlossaryImportStatus.Failed)
        {
            _dialogs.ShowError(result.FatalError ?? "The file could not be imported.", "Import glossary");
            return;
        }

        var message = new System.Text.StringBuilder($"{result.Terms.Count} term(s) can be imported.");
        if (result.Errors.Count > 0)
        {
            message.Append($"\n\n{result.Errors.Count} row(s) have bad data and are skipped:");
            // At most ten row errors are listed, so with 13 errors the message shows ten rows
            // followed by 'and 3 more'.
            foreach (var error in result.Errors.Take(10)) message.Append($"\n  Row {error.Row}: {error.Message}");
            if (result.Errors.Count > 10) message.Append($"\n  and {result.Errors.Count - 10} more");
        }
        message.Append("\n\nYes = add the new terms and keep the existing ones.\nNo = replace the whole glossary.\nCancel = do nothing.");

        bool? answer = _dialogs.AskYesNoCancel(message.ToString(), "Import glossary");
        // Null means Cancel, true merges the new terms into the glossary, and false replaces the
        // glossary.
        if (answer is null) return;
        GlossaryMergeMode mode = answer.Value ? GlossaryMergeMode.Merge : GlossaryMergeMode.Replace;

        _doc.Execute(GlossaryCsv.CreateImportCommand(_doc.Project, result.Terms, mode));
        _doc.Undo.SealMerge();
        Reload();
        Status = result.Errors.Count == 0
            ? $"Imported {result.Terms.Count} terms"
            : $"Imported {result.Terms.Count} terms, {result.Errors.Count} rows skipped";
    }

    [RelayCommand]
    private async Task ExportCsv()
    {
        string? path = _dialogs.ShowSaveFile("CSV files (*.csv)|*.csv", "glossary.csv", "Export glossary");
        if (path is null) return;
        try
        {
            // Writes the CSV into memory first, so the target file is written only once the whole
            // CSV exists.
            using var ms = new MemoryStream();
            GlossaryCsv.Write(_doc.Project.Glossary, ms);
            await File.WriteAllBytesAsync(path, ms.ToArray());
            // Status changes only on success; a failed write keeps the previous text and shows an
            // error instead.
            Status = $"Exported {_doc.Project.Glossary.Count} terms";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The file could not be written:\n" + ex.Message, "Export glossary");
        }
    }
}
