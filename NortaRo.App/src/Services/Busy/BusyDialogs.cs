/*
 * Keeps the app's busy veil out of the way while any dialog is open by wrapping another dialog
 * service. Each dialog method passes its arguments unchanged to the inner service through Around.
 * Around takes a suspension from the busy service, runs the dialog and ends the suspension when
 * the call finishes. The only state is the two services handed to the constructor.
 */
using System.Collections.Generic;
using NortaRo.App.ViewModels;
using NortaRo.App.Views;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.App.Services.Busy;

/// <summary>
/// Dialog decorator that suspends the app-wide busy veil while a dialog is shown.
/// Every method forwards to the inner dialog service; none adds behaviour.
/// </summary>
public sealed class BusyDialogs : IDialogService
{
    /// <summary>
    /// The wrapped service that actually shows each dialog and produces every result returned here.
    /// </summary>
    private readonly IDialogService _inner;
    /// <summary>
    /// Source of the suspension that each dialog call holds for as long as the dialog is open.
    /// </summary>
    private readonly IBusyService _busy;

    public BusyDialogs(IDialogService inner, IBusyService busy)
    {
        _inner = inner;
        _busy = busy;
    }

    /// <summary>
    /// Holds the suspension open while <paramref name="show" /> runs and releases it
    /// afterwards, whatever the dialog returns or throws.
    /// </summary>
    private T Around<T>(System.Func<T> show)
    {
        // Suspend is called before show runs, so the veil is already lifted when the inner dialog
        // opens. Disposing the suspension is the only step after the dialog, and the dialog's
        // result is returned untouched.
        using (_busy.Suspend())
        {
            return show();
        }
    }

    public string ShowOpenFile(string filter, string? title = null) =>
        Around(() => _inner.ShowOpenFile(filter, title));

    public string ShowSaveFile(string filter, string? defaultFileName = null, string? title = null) =>
        Around(() => _inner.ShowSaveFile(filter, defaultFileName, title));

    /// <summary>
    /// Around needs a result type, so void dialogs return a placeholder true that is discarded
    /// here.
    /// </summary>
    public void ShowMessage(string message, string? title = null) =>
        Around(() => { _inner.ShowMessage(message, title); return true; });

    public void ShowError(string message, string? title = null) =>
        Around(() => { _inner.ShowError(message, title); return true; });

    public bool? AskYesNoCancel(string message, string? title = null) =>
        Around(() => _inner.AskYesNoCancel(message, title));

    public string? Prompt(string message, string initial, string? title = null) =>
        Around(() => _inner.Prompt(message, initial, title));

    public string? ShowFolder(string? initial = null, string? title = null) =>
        Around(() => _inner.ShowFolder(initial, title));

    public StorySizeRequest? ChangeStorySize(double width, double height) =>
        Around(() => _inner.ChangeStorySize(width, height));

    public Insets? EditCellMargins(Insets start) => Around(() => _inner.EditCellMargins(start));

    public PictureCompressRequest? CompressPictures(bool hasSelection) =>
        Around(() => _inner.CompressPictures(hasSelection));

    public ZoomChoice? ChooseZoom(double percent, bool fit) => Around(() => _inner.ChooseZoom(percent, fit));

    public IReadOnlyList<StepDraft>? ReviewRecordingSteps(IReadOnlyList<StepDraft> steps) =>
        Around(() => _inner.ReviewRecordingSteps(steps));

    public IReadOnlyList<StepDraft>? EditSimulationSteps(IReadOnlyList<StepDraft> steps) =>
        Around(() => _inner.EditSimulationSteps(steps));

    /// <summary>
    /// A null from the inner dialog passes straight through, so callers get no steps and no scoring
    /// together.
    /// </summary>
    public (IReadOnlyList<StepDraft> Steps, SimulationScoring Scoring)? EditSimulationSteps(
        IReadOnlyList<StepDraft> steps, SimulationScoring scoring) =>
        Around(() => _inner.EditSimulationSteps(steps, scoring));
}
