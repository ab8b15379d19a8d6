using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.App.Services;

/// <summary>Abstraction over file pickers and message boxes so view models stay testable.</summary>
public interface IDialogService
{
    string? ShowOpenFile(string filter, string? title = null);
    string? ShowSaveFile(string filter, string? defaultFileName = null, string? title = null);
    void ShowMessage(string message, string? title = null);
    void ShowError(string message, string? title = null);
    /// <summary>
    /// Cancel counts as No: only an explicit Yes returns true.
    /// </summary>
    bool AskYesNo(string message, string? title = null) => AskYesNoCancel(message, title) == true;
    /// <summary>Asks Yes, No or Cancel.</summary>
    bool? AskYesNoCancel(string message, string? title = null);
    /// <param name="initial">Pre-filled text.</param>
    /// <returns>The text, or null if the person backed out.</returns>
    string? Prompt(string message, string initial, string? title = null);

    /// <summary>Colours for a theme being edited; null when backed out.</summary>
    CustomColorSet? EditThemeColors(CourseTheme basis, ColorScheme start, string name, bool editing) => null;
    /// <summary>Fonts for a theme being edited; null when backed out.</summary>
    CustomFontSet? EditThemeFonts(CourseTheme basis, string heading, string body, string name, bool editing) => null;

    /// <summary>A new story size; null when backed out.</summary>
    Views.StorySizeRequest? ChangeStorySize(double width, double height) => null;

    /// <summary>A table cell's own inner margins; null when backed out.</summary>
    Insets? EditCellMargins(Insets start) => null;

    /// <summary>Settings for making the story's pictures smaller; null when backed out.</summary>
    Views.PictureCompressRequest? CompressPictures(bool hasSelection) => null;

    /// <summary>Zoom to a percentage, or to fit the workspace; null when backed out.</summary>
    ViewModels.ZoomChoice? ChooseZoom(double percent, bool fit) => null;

    /// <summary>A folder chosen in the folder picker; null when backed out.</summary>
    string? ShowFolder(string? initial = null, string? title = null);

    /// <summary>Recorded actions: what got captured, with each step rewritable before anything is made.</summary>
    IReadOnlyList<Core.Media.Recording.StepDraft>? ReviewRecordingSteps(IReadOnlyList<Core.Media.Recording.StepDraft> steps) => steps;

    /// <summary>The steps of a learner task; null when backed out.</summary>
    IReadOnlyList<Core.Media.Recording.StepDraft>? EditSimulationSteps(IReadOnlyList<Core.Media.Recording.StepDraft> steps) => null;

    /// <summary>The task and the scoring that goes with it.</summary>
    (IReadOnlyList<Core.Media.Recording.StepDraft> Steps, Core.Templates.SimulationScoring Scoring)? EditSimulationSteps(
        IReadOnlyList<Core.Media.Recording.StepDraft> steps,
        Core.Templates.SimulationScoring scoring)
    {
        // The default forwards to the steps-only overload, so scoring comes back exactly as passed
        // in; a null there makes the whole result null.
        var edited = EditSimulationSteps(steps);
        return edited is null ? null : (edited, scoring);
    }
}
