namespace NortaRo.App.ViewModels.Content;

/// <summary>The content windows the main view model asks the shell to open.</summary>
public enum ContentWindow
{
    Diagram,
    Equation,
    ExportImages,
    ExportTranscript,
    ExportVideo,
    MediaLibrary,
    ReplaceFonts,
    ReplaceMedia,
}
