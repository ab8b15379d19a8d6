namespace NortaRo.Core.IO.Parts;

/// <summary>
/// What happened while NortaRo opened a project file. An empty report means every part was
/// present and intact — the common case, with no extra work and no change to what was opened.
/// </summary>
public sealed class ProjectLoadReport
{
    private readonly List<PartRepair> _repairs = [];
    private readonly List<AssetIntegrityProblem> _assetProblems = [];

    /// <summary>
    /// Callers get a read-only view; entries are added only through the internal Add overloads, in
    /// the order repairs were made.
    /// </summary>
    public IReadOnlyList<PartRepair> Repairs => _repairs;

    /// <summary>
    /// Media files whose stored bytes no longer matched what the project recorded about them. The
    /// project still opened and the file is still listed, so the user is warned instead of
    /// silently acting on data that has been changed behind the app's back.
    /// </summary>
    public IReadOnlyList<AssetIntegrityProblem> AssetProblems => _assetProblems;

    /// <summary>True when the manifest inside the package was unreadable and the copy inside
    /// each part was used to rebuild it.</summary>
    public bool ManifestFromCopy { get; internal set; }

    /// <summary>The earlier good copy that was opened because the project file itself could not
    /// be read; null when the project file was read normally.</summary>
    public string? RestoredFromBackup { get; internal set; }

    /// <summary>Full path of the folder the damaged data was written to, for troubleshooting.</summary>
    public string? RecoveredFolder { get; internal set; }

    /// <summary>
    /// The file format version the project was written with.
    /// </summary>
    public int Format { get; internal set; } = 1;

    /// <summary>True when the project needed any repair at all.</summary>
    public bool HasRepairs => _repairs.Count > 0 || _assetProblems.Count > 0 || ManifestFromCopy || RestoredFromBackup is not null;

    /// <summary>
    /// Duplicates are not filtered, so the same part reported twice is listed and counted twice.
    /// </summary>
    internal void Add(PartRepair repair) => _repairs.Add(repair);
    internal void Add(AssetIntegrityProblem problem) => _assetProblems.Add(problem);

    /// <summary>A plain-language description for an alert shown right after opening.</summary>
    public string Describe()
    {
        var sb = new System.Text.StringBuilder();
        // Sections follow a fixed order: backup file, manifest, parts, media, then the kept-data
        // folder. The backup notice comes first because it explains why everything below it
        // applies to the copy.
        if (RestoredFromBackup is not null)
        {
            sb.AppendLine("The project file could not be read, so the previous good copy was opened instead:")
              .AppendLine(RestoredFromBackup)
              .AppendLine();
        }

        if (ManifestFromCopy)
        {
            sb.AppendLine("The project's table of contents was damaged; its second copy inside the file was used.")
              .AppendLine();
        }

        if (_repairs.Count > 0)
        {
            sb.AppendLine(_repairs.Count == 1 ? "One part of the project needed repair:" : $"{_repairs.Count} parts of the project needed repair:");
            // At most 12 entries are listed so the alert stays readable. With 15 repairs, 12 lines
            // are shown, followed by "- and 3 more".
            foreach (var repair in _repairs.Take(12))
            {
                sb.Append("- ").AppendLine(repair.Message);
            }
            // The overflow line appears only when the cap actually hides entries. Exactly 12
            // repairs gives no extra line.
            if (_repairs.Count > 12)
            {
                sb.AppendLine($"- and {_repairs.Count - 12} more (see the Issues panel)");
            }
            sb.AppendLine();
        }

        if (_assetProblems.Count > 0)
        {
            sb.AppendLine(_assetProblems.Count == 1 ? "One media file was damaged:" : $"{_assetProblems.Count} media files were damaged:");
            // Media problems use the same cap of 12, counted separately from part repairs.
            foreach (var problem in _assetProblems.Take(12))
            {
                sb.Append("- ").AppendLine(problem.Describe());
            }
            if (_assetProblems.Count > 12)
            {
                sb.AppendLine($"- and {_assetProblems.Count - 12} more (see the Issues panel)");
            }
            sb.AppendLine();
        }

        if (RecoveredFolder is not null)
        {
            sb.AppendLine("The damaged data was kept in:")
              .AppendLine(RecoveredFolder)
              .AppendLine();
        }

        // This closing sentence is always appended, even when the report is empty. Callers should
        // check HasRepairs before showing the alert.
        sb.Append("Everything else opened normally. Save the project to keep the repaired version.");
        return sb.ToString();
    }
}
