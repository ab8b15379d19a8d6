namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Enumerates the windows a recording could capture.
/// </summary>
public interface IWindowCatalog
{
    /// <summary>
    /// Returns a snapshot, so windows opened or closed later need another call.
    /// </summary>
    IReadOnlyList<RecordableWindow> List();
}
