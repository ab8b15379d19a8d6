namespace NortaRo.Core.IO;

/// <summary>
/// One media file found damaged while reading a project, and, when a saved copy still had the
/// original, where it was restored from.
///
/// <paramref name="FileName"/> is the file name as recorded in the project file.
///
/// <paramref name="Problem"/> says what was wrong, in words an author can report.
///
/// <paramref name="RecoveredFrom"/> names the file the bytes came from when a saved copy was used, and
/// is null when the file is gone.
/// </summary>
public sealed record AssetIntegrityProblem(string FileName, string Problem, string? RecoveredFrom)
{
    /// <summary>True when the bytes were restored from a saved copy and nothing was lost.</summary>
    public bool Recovered => RecoveredFrom is not null;

    /// <summary>
    /// The sentence for this problem, naming the file as the author would: the title they gave the audio
    /// or video, falling back to the file name. <paramref name="displayName"/> is that title; an empty or
    /// null value means the file name is all there is.
    /// </summary>
    public string Describe(string? displayName = null)
    {
        // A whitespace-only title counts as no title, so the message never shows empty quotes; the
        // file name is used instead.
        string name = string.IsNullOrWhiteSpace(displayName) ? FileName : displayName!;
        // The two sentences differ in what the author must do: a restored file only needs a save,
        // while a lost one must be replaced by hand.
        return Recovered
            ? $"Media file \"{name}\" was damaged in the project file ({Problem}). It was restored from {RecoveredFrom}; save to keep the repair."
            : $"Media file \"{name}\" is damaged in the project file ({Problem}) and no saved copy had it. Objects that use it show \"Media missing\"; replace it with Find Missing Media.";
    }
}

/// <summary>
/// A project file whose stored bytes are damaged, so the project cannot be opened. It is an
/// <see cref="System.IO.IOException"/> so the existing file-read failure handling covers it.
/// </summary>
public sealed class AssetDamagedException : System.IO.IOException
{
    public AssetDamagedException(string? fileName, string problem)
        : base($"Media file \"{fileName}\" is damaged in the project file ({problem}).") => FileName = fileName;

    /// <summary>The damaged file, as recorded in the project.</summary>
    public string? FileName { get; }
}
