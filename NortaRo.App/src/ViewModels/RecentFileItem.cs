namespace NortaRo.App.ViewModels;

/// <summary>One entry in the File > Recent Files menu.</summary>
public sealed record RecentFileItem(string Path)
{
    /// <summary>
    /// Name drops the folder and the extension, e.g. "C:\a\Intro.cfp" gives "Intro".
    /// </summary>
    public string Name => System.IO.Path.GetFileNameWithoutExtension(Path);
    /// <summary>
    /// A root or bare file name has no directory, so this falls back to empty.
    /// </summary>
    public string Folder => System.IO.Path.GetDirectoryName(Path) ?? string.Empty;
}
