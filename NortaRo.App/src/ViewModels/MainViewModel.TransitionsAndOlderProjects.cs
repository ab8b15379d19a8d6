using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Busy;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Microsoft.Extensions.Logging;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The application's view model: owns the open document and implements the
/// author's commands over it. It knows nothing about the concrete windows
/// and panels it is used from.
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{

    [ObservableProperty]
    private string _statusText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZoomText))]
    private double _zoom;

    /// <summary>
    /// Sets the transition's direction; <see cref="AnimationDirection.Auto"/>
    /// restores the automatic slide direction.
    /// </summary>
    [RelayCommand]
    private void SetTransitionDirection(string dir)
    {
        // Parsed values beyond FromBottom are rejected, so only None and the four plain directions
        // can be stored, whatever string the ribbon passes.
        if (Document?.CurrentSlide == null ||
            !Enum.TryParse<AnimationDirection>(dir, out var direction) ||
            direction > AnimationDirection.FromBottom) return;
        // Returning null for a slide whose direction already matches skips it, so the status text
        // and refresh run only when WriteSlides reports a change.
        if (WriteSlides("Transition Direction",
            s => s.Transition.Direction == direction ? null
                : SetPropertyCommand.Create(s, nameof(Slide.Transition),
                    s.Transition with { Direction = direction }, "Transition Direction")))
        {
            StatusText = direction == AnimationDirection.None
                ? "Transition direction: automatic" : $"Transition direction: {direction}";
            RaiseTransitionContext();
        }
    }

    public bool AdvanceOnClick
    {
        get => Document?.CurrentSlide?.Advance == SlideAdvance.ByUser;
        set => SetAdvance(value ? SlideAdvance.ByUser : SlideAdvance.Automatically);
    }

    public bool AdvanceAutomatically
    {
        get => Document?.CurrentSlide?.Advance == SlideAdvance.Automatically;
        set => SetAdvance(value ? SlideAdvance.Automatically : SlideAdvance.ByUser);
    }

    /// <summary>
    /// Each setter maps false to the other mode, so unchecking one option selects the other and the
    /// two properties never both read true.
    /// </summary>
    private void SetAdvance(SlideAdvance a)
    {
        if (Document?.CurrentSlide != null && WriteSlides("Slide Advance",
            s => s.Advance == a ? null
                : SetPropertyCommand.Create(s, nameof(Slide.Advance), a, "Slide Advance")))
        {
            StatusText = a == SlideAdvance.ByUser
                ? "Slide advances when the learner clicks Next"
                : "Slide advances automatically at the end of its timeline";
        }
        // This runs even when nothing was written. The bound toggles then re-read the slide's real
        // mode after the user unchecks an option that was already in effect.
        RaiseTransitionContext();
    }

    /// <summary>
    /// Raises every property derived from the current slide's transition, advance mode and hidden
    /// flag, so ribbon bindings follow a change made by any of these commands.
    /// </summary>
    private void RaiseTransitionContext()
    {
        OnPropertyChanged(nameof(TransitionHasDirection));
        OnPropertyChanged(nameof(TransitionDirection));
        OnPropertyChanged(nameof(AdvanceOnClick));
        OnPropertyChanged(nameof(AdvanceAutomatically));
        OnPropertyChanged(nameof(IsSlideHidden));
    }

    /// <summary>Friendly name for a transition kind ("RandomBar" → "Random
    /// Bars").</summary>
    public static string TransitionDisplayName(TransitionKind kind) =>
        kind == TransitionKind.RandomBars ? "Random Bars" : kind.ToString();

    /// <summary>The slide before <paramref name="slide"/>, or null for the first.</summary>
    public Slide? SlideBefore(Slide slide)
    {
        Slide? prev = null;
        // With no open document the loop runs over an empty list and returns null. A slide not
        // found in the project also yields null, the same result as for the first slide.
        foreach (var s in Document?.Project.AllSlides() ?? [])
        {
            // The match is by reference, so equal but distinct slide instances are never taken for
            // the given one.
            if (ReferenceEquals(s, slide)) return prev;
            prev = s;
        }
        return null;
    }

    /// <summary>
    /// Plays the slide's transition from the slide before it.
    /// </summary>
    [RelayCommand]
    private void PreviewTransition()
    {
        var slide = Document?.CurrentSlide;
        if (slide == null) return;
        if (slide.Transition.Kind == TransitionKind.None)
        {
            StatusText = "This slide has no transition: pick one in the gallery";
            return;
        }
        // Only the current slide's transition is checked here; the preview is handed on only when
        // the editor is not in Story View.
        if (Document!.IsStoryView)
        {
            StatusText = "Click the transition icon under a card to preview it in Story View";
            return;
        }
        // The preview target may be absent or may decline. In either case the status text is left
        // unchanged, so only a preview that really played is reported.
        if (_animationTarget?.PreviewTransition(SlideBefore(slide)) == true)
            StatusText = $"Transition preview: {TransitionDisplayName(slide.Transition.Kind)}, " +
                         $"{slide.Transition.Duration:0.##} s";
    }

    public bool IsSlideHidden => Document?.CurrentSlide?.Hidden == true;

    [RelayCommand]
    private void ToggleHideSlide()
    {
        if (Document?.CurrentSlide == null) return;
        ToggleHideSlides();
    }

    // -- Import older projects -----------------------------------------

    internal IDialogService DialogsForPanels => _dialogs;

    /// <summary>What the last importing/upgrade run did (null before any run).</summary>
    public UpgradeReport? LastUpgradeReport { get; private set; }

    /// <summary>Upgrades an older project to the current format and opens it.</summary>
    [RelayCommand]
    private async Task ImportOlderProjectAsync()
    {
        // The user is asked to confirm closing the open document before the file dialog is shown;
        // declining leaves everything unchanged.
        if (!await ConfirmCloseAsync()) return;
        var path = _dialogs.ShowOpenFile("NortaRo project (*.cfproj)|*.cfproj",
            "Import Older Project");
        if (path == null) return;
        await ImportOlderProjectFromAsync(path);
    }

    /// <summary>
    /// Upgrades an older project file and opens the result. Nothing is
    /// written to disk: the user saves wherever they please with Save As.
    /// </summary>
    public async Task<UpgradeReport?> ImportOlderProjectFromAsync(
        string path, bool showReport = true)
    {
        try
        {
            // The load runs off the UI thread behind the busy indicator. The document is replaced
            // only after it succeeds, so a failed upgrade leaves the open project as it was.
            var (project, store, report) = await Busy.RunInBackgroundAsync(
                "Upgrading " + Path.GetFileNameWithoutExtension(path) + "…",
                (_, _) => ProjectUpgrade.Load(path));
            // A blank or whitespace title falls back to the file name without extension, for
            // example "Intro.cfproj" gives "Intro".
            if (string.IsNullOrWhiteSpace(project.Title))
                project.Title = Path.GetFileNameWithoutExtension(path);
            SetDocument(ProjectDocument.FromProject(project, store));
            // The start page is hidden after SetDocument, so the editor shows the upgraded
            // project.
            IsStartPageVisible = false;
            LastUpgradeReport = report;
            StatusText = report.WasUpgraded
                ? $"Upgraded from format version {report.OriginalVersion} to " +
                  $"{report.FinalVersion} (not saved yet)"
                : "The project is already in the current format";
            // Callers pass showReport false to get the report back without a dialog.
            if (showReport) _dialogs.ShowMessage(report.ToText(), "Import Older Project");
            return report;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or ProjectFormatException or InvalidDataException)
        {
            _log.LogError(ex, "Upgrading {Path} failed", path);
            _dialogs.ShowError("Could not upgrade the project:\n" + ex.Message,
                "Import Older Project");
            return null;
        }
    }

    public SettingsService Settings => _settings;
}
