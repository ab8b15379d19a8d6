namespace NortaRo.Core.IO.Parts;

/// <summary>
/// One damaged package part that NortaRo repaired while opening a project.
/// </summary>
/// <param name="PartName">The path inside the package that was damaged.</param>
/// <param name="RecoveredFrom">Where the replacement data came from.</param>
/// <param name="Preserved">
/// true when the part was newer than this build understands and was kept untouched so saving
/// cannot destroy it. Such parts are shown as placeholders until a newer NortaRo opens them.
/// </param>
public sealed record PartRepair(PartKind Kind, string Id, string Name, string PartName, string Problem, string RecoveredFrom, bool Preserved = false)
{
    /// <summary>Human-readable kind of the repaired part.</summary>
    public string KindText => Kind switch
    {
        PartKind.Slide => "Slide",
        PartKind.Master => "Slide master",
        _ => "Question bank",
    };

    /// <summary>One-line statement of what happened, suitable for a message box.</summary>
    public string Message => Preserved
        ? $"{KindText} \"{Name}\" was made with a newer version of NortaRo. It is shown as a placeholder and saved back unchanged."
        : $"{KindText} \"{Name}\" was damaged in the file ({Problem}). It was restored from {RecoveredFrom}.";
}
