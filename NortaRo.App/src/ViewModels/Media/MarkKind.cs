namespace NortaRo.App.ViewModels.Media;

/// <summary>What the video editor's time line marks: nothing, the pauses found, or the still parts.</summary>
public enum MarkKind
{
    None,
    Pauses,
    Stills,
}
