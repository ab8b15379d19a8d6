using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Export;
using NortaRo.Wpf.Export;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// Drives the Export Transcript dialog: slide scope, which studio-only text
/// lanes to include, and the output path. Mirror of the course exporter, but
/// the options are transcript-specific (notes, alt text, quiz answers).
/// </summary>
public sealed partial class ExportTranscriptViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;
    private readonly IDialogService _dialogs;
    private readonly IExportTarget<TranscriptExportOptions> _exporter;

    [ObservableProperty] private bool _includeNotes = true;
    [ObservableProperty] private bool _includeAltText = true;
    [ObservableProperty] private bool _includeQuizAnswers = true;
    [ObservableProperty] private bool _includeMediaText = true;
    [ObservableProperty] private bool _includeThumbnails;
    [ObservableProperty] private string _outputPath = string.Empty;
    [ObservableProperty] private string _status = string.Empty;
    [ObservableProperty] private bool _isBusy;

    public ExportTranscriptViewModel(DocumentViewModel doc, IDialogService dialogs,
        IExportTarget<TranscriptExportOptions> exporter)
    {
        _doc = doc;
        _dialogs = dialogs;
        _exporter = exporter;
        // Defaults to checkpoint slides rather than the whole course.
        Scope = new ExportScopeViewModel(doc) { Scope = ExportScope.AllSlides };
        // Recompute Export's enabled state as slides are checked/cleared. Without
        // this the button stays disabled until the output path changes too.
        Scope.PropertyChanged += (_, _) => ExportCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Slide-selection scope (whole course / checkpoints / custom).</summary>
    public ExportScopeViewModel Scope { get; }

    /// <summary>Set after a successful export; null until then.</summary>
    public string? ExportedFile { get; private set; }

    /// <summary>Build the transcript payload from the current selection and toggles.</summary>
    public TranscriptContent BuildContent() => new(
        Scope.Resolve().Select(s => s.Id).ToList(),
        IncludeNotes,
        IncludeAltText,
        IncludeQuizAnswers,
        IncludeMediaText,
        IncludeThumbnails);

    /// <summary>
    /// The path is part of CanExport, so a new path must re-enable or disable the command.
    /// </summary>
    partial void OnOutputPathChanged(string value) => ExportCommand.NotifyCanExecuteChanged();

    [RelayCommand]
    private void BrowseFile()
    {
        var fileName = ExportFileNames.Sanitize(_doc.Project.Title) + " transcript.docx";
        var path = _dialogs.ShowSaveFile("Word document (*.docx)|*.docx", fileName, "Export transcript");
        // A cancelled dialog returns null and leaves the previous path in place.
        if (path is not null) OutputPath = path;
    }

    /// <summary>
    /// Export is enabled only when idle, a path has been chosen and the scope resolves to at least
    /// one slide; an empty selection keeps the button disabled.
    /// </summary>
    private bool CanExport() => !IsBusy && OutputPath.Length > 0 && Scope.SlideCount > 0;

    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task ExportAsync()
    {
        IsBusy = true;
        // IsBusy is a plain observable field with no command notification attached, so the button
        // must be re-queried by hand or it stays clickable during the export.
        ExportCommand.NotifyCanExecuteChanged();
        Status = "Exporting...";
        try
        {
            // Render real slide start-frame images for an embedded media column when
            // asked; otherwise the exporter falls back to script text.
            ThumbnailProvider? thumbs = IncludeThumbnails
                ? SlideThumbnailProvider.Create(_doc.Project, _doc.Document.Assets)
                : null;
            var options = new TranscriptExportOptions(OutputPath, BuildContent(), Thumbnails: thumbs);
            // Progress<T> posts back to the context it was created on, so Status updates from the
            // exporter land on the UI thread.
            var progress = new Progress<ExportProgress>(p => Status = p.Message + "...");
            var result = await _exporter.ExportAsync(_doc.Project, _doc.Document.Assets, options, progress);
            // Stays null if the exporter reports no files.
            ExportedFile = result.Files.FirstOrDefault();
            // Only the first warning is shown; the rest are dropped from the status line.
            Status = result.Warnings.Count == 0 ? $"Saved {OutputPath}" : "Saved with notes: " + result.Warnings[0];
        }
        catch (System.Exception ex) when (ex is System.IO.IOException or System.UnauthorizedAccessException
            or System.InvalidOperationException)
        {
            Status = "Export failed: " + ex.Message;
            _dialogs.ShowError(Status);
        }
        finally
        {
            // Runs on success and on the caught failures alike, so the dialog never stays locked
            // after an I/O or access error.
            IsBusy = false;
            ExportCommand.NotifyCanExecuteChanged();
        }
    }
}
