namespace NortaRo.Core.IO;

/// <summary>A project file whose content cannot be read as a project.</summary>
public sealed class ProjectFormatException(string message, Exception? innerException = null)
    : Exception(message, innerException)
{
    /// <summary>True when the file was saved by a newer version of the program; no backup is tried then.</summary>
    public bool IsNewerVersion { get; init; }
}
