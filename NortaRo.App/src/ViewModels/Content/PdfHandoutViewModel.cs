/*
 * Collects PDF handout settings from the dialog and runs the export through the injected exporter.
 * The constructor subscribes to the scope view model's property changes, so any scope change
 * reruns Refresh, as a slides-per-page change does; Refresh recomputes the page-count summary and
 * the export command's enabled state. BuildOptions turns the current properties into a
 * PdfHandoutOptions value, which Refresh reads for its effective grid size and ExportAsync hands
 * to the exporter. ExportAsync runs under the busy service with cancellation allowed, turns
 * progress into Status and busy reports, and clears IsBusy in its finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Busy;
using NortaRo.Core.Export;
using NortaRo.Core.Export.Pdf;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// File ▸ Export ▸ PDF handout. The exporter is injected rather than reached as a
/// concrete type, so the dialog's paging and summary logic runs without the PDF
/// library in the loop.
/// </summary>
public sealed partial class PdfHandoutViewModel : ObservableObject
{
    /// <summary>The file dialog's filter string.</summary>
    public const string PdfFilter = "PDF document (*.pdf)|*.pdf";

    public PdfHandoutViewModel(
        DocumentViewModel doc,
        IDialogService dialogs,
        IExportTarget<PdfHandoutOptions> exporter)
    {
        _doc = doc;
        _dialogs = dialogs;
        _exporter = exporter;

        // The object initializer sets the scope before the handler below is attached, so this
        // assignment does not trigger Refresh.
        Scope = new ExportScopeViewModel(doc) { Scope = ExportScope.AllSlides };
        Scope.PropertyChanged += (_, _) => Refresh();
        // Fills Summary and the command state at construction, since no change event has fired
        // yet.
        Refresh();
    }

    private readonly DocumentViewModel _doc;
    private readonly IDialogService _dialogs;
    private readonly IExportTarget<PdfHandoutOptions> _exporter;

    /// <summary>The shared busy-state service; writable so a headless test can drop in a fake.</summary>
    public IBusyService Busy { get; set; } = BusyService.Shared;

    /// <summary>Which slides go into the handout.</summary>
    public ExportScopeViewModel Scope { get; }

    /// <summary>The grid shapes the dialog offers.</summary>
    public IReadOnlyList<int> SlidesPerPageChoices => PdfHandoutOptions.SlidesPerPageChoices;

    public IReadOnlyList<PdfPaperSize> PaperChoices { get; } =
        [PdfPaperSize.Letter, PdfPaperSize.A4];

    [ObservablePropertyAttribute]
    private int _slidesPerPage = 2;

    [ObservablePropertyAttribute]
    private PdfPaperSize _paper = PdfPaperSize.Letter;

    [ObservablePropertyAttribute]
    private bool _includeNotes = true;

    [ObservablePropertyAttribute]
    private bool _includeTranscript;

    [ObservablePropertyAttribute]
    private bool _showSlideNumbers = true;

    [ObservablePropertyAttribute]
    [NotifyCanExecuteChangedFor(nameof(ExportCommand))]
    private string _outputPath = string.Empty;

    [ObservablePropertyAttribute]
    [NotifyCanExecuteChangedFor(nameof(ExportCommand))]
    private bool _isBusy;

    [ObservablePropertyAttribute]
    private string _status = string.Empty;

    [ObservablePropertyAttribute]
    private string _summary = string.Empty;

    /// <summary>The file written by the last successful export, or null.</summary>
    public string? ExportedFile { get; private set; }

    /// <summary>
    /// Among the option properties, only SlidesPerPage reruns Refresh and changes the page count
    /// shown.
    /// </summary>
    partial void OnSlidesPerPageChanged(int value) => Refresh();

    private void Refresh()
    {
        int slides = Scope.SlideCount;
        int perPage = BuildOptions().EffectiveSlidesPerPage;
        // Ceiling division, which relies on EffectiveSlidesPerPage being positive: 7 slides at 2
        // per page gives (7 + 1) / 2 = 4 pages.
        int pages = (slides + perPage - 1) / perPage;
        Summary = slides == 0
            ? "No slides chosen."
            : $"{slides} slide(s), {pages} page(s).";
        // CanExport reads Scope.SlideCount, which no attribute ties to the command, so a scope
        // change re-evaluates it here.
        ExportCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The options as the exporter will see them.</summary>
    public PdfHandoutOptions BuildOptions() => new(
        Scope.Resolve().Select(s => s.Id).ToList(),
        OutputPath,
        SlidesPerPage,
        Paper,
        IncludeNotes,
        IncludeTranscript,
        ShowSlideNumbers);

    [RelayCommand]
    private void Browse()
    {
        // A path ending in Deck.xyz suggests "Deck handout.pdf"; the project title is used when
        // the document has no file path.
        string name = Path.GetFileNameWithoutExtension(
            _doc.Document.FilePath ?? _doc.Project.Title) + " handout.pdf";
        string? path = _dialogs.ShowSaveFile(PdfFilter, name, "Export PDF handout");
        // A cancelled dialog returns null and keeps the previous path.
        if (path is not null)
            OutputPath = path;
    }

    private bool CanExport() => !IsBusy && OutputPath.Length > 0 && Scope.SlideCount > 0;

    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task ExportAsync()
    {
        // Via NotifyCanExecuteChangedFor, this disables ExportCommand, so a second export cannot
        // start while this one awaits.
        IsBusy = true;
        Status = "Exporting...";
        try
        {
            // Captured before the await, so edits made to the dialog during the export do not
            // reach the running job.
            PdfHandoutOptions options = BuildOptions();
            ExportResult result = await Busy.RunAsync(
                "Exporting the PDF handout…",
                (busy, ct) =>
                {
                    // A Total of zero reports a null fraction; 3 done of 12 reports 0.25.
                    var progress = new Progress<ExportProgress>(p =>
                    {
                        Status = $"{p.Message} ({p.Done}/{p.Total})";
                        busy.Report(new BusyProgress(
                            p.Total == 0 ? null : (double)p.Done / p.Total, p.Message));
                    });
                    return _exporter.ExportAsync(
                        _doc.Project, _doc.Document.Assets, options, progress, ct);
                },
                new BusyOptions { CanCancel = true });
            // Null if the exporter returned no files.
            ExportedFile = result.Files.FirstOrDefault();
            // Warnings do not fail the export; the status gives their count and quotes only the
            // first.
            Status = result.Warnings.Count == 0
                ? "Saved " + ExportedFile
                : $"Saved {ExportedFile}; {result.Warnings.Count} slide(s) could not be drawn: {result.Warnings[0]}";
        }
        catch (OperationCanceledException)
        {
            // Cancellation shows no error dialog.
            Status = "Cancelled.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Exceptions of any other type pass through after the finally block runs.
            Status = "Export failed: " + ex.Message;
            _dialogs.ShowError(Status, "Export PDF handout");
        }
        finally
        {
            // Runs on every path, re-enabling the command.
            IsBusy = false;
        }
    }
}
