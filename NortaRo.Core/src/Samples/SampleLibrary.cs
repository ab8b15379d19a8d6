using System.IO.Compression;
using System.Text.Json;
using NortaRo.Core.Content;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Samples;

/// <summary>
/// One openable sample or user template. Built-in entries may have no <see cref="Path"/> because
/// they can also be generated in memory from <see cref="SampleCourses"/>. <see cref="Source"/>
/// tells packaged content apart from personal templates.
/// </summary>
public sealed record SampleEntry(
    string Id,
    string Name,
    string Description,
    IReadOnlyList<string> Features,
    SampleSource Source,
    string? Path,
    string? Error);

/// <summary>
/// Enumerates packaged and personal course files for the samples launcher and resolves them by
/// id or path.
/// </summary>
public sealed class SampleLibrary
{
    public const string Extension = ".cfproj";
    private readonly Dictionary<string, (long, DateTime, SampleEntry)> _cache = new(StringComparer.OrdinalIgnoreCase);

    /// <param name="builtInDir">Packaged sample directory; defaults to the app content area.</param>
    /// <param name="userDir">Personal course directory; defaults to the user content area.</param>
    public SampleLibrary(string? builtInDir = null, string? userDir = null)
    {
        BuiltInDir = builtInDir ?? ContentFolders.AppSamplesDir;
        UserDir = userDir ?? ContentFolders.UserSamplesDir;
    }

    public string BuiltInDir { get; }
    public string UserDir { get; }
    /// <summary>True when the packaged files are missing or unreadable and the launcher is
    /// showing the code-generated courses instead.</summary>
    public bool UsedCodeFallback { get; private set; }

    /// <summary>All openable entries: packaged first, then personal templates by name.</summary>
    public IReadOnlyList<SampleEntry> List()
    {
        var entries = new List<SampleEntry>();
        var packaged = ContentFolders.Files(BuiltInDir, Extension).Select(f => Describe(f, SampleSource.BuiltIn)).ToList();
        // Fallback is decided before the packaged entries are added, so broken packaged files
        // still appear next to the generated courses. An empty directory also counts as a
        // fallback.
        UsedCodeFallback = !packaged.Any(e => e.Error is null);
        if (UsedCodeFallback)
        {
            entries.AddRange(SampleCourses.All.Select(s => new SampleEntry(s.Id, s.Name, s.Description,
                s.Features, SampleSource.BuiltIn, null, null)));
        }

        int Rank(SampleEntry e)
        {
            // Rebuilds the list for every comparison, so sorting costs grow with the number of
            // samples times the number of files.
            int i = SampleCourses.All.ToList().FindIndex(s => s.Id == e.Id);
            return i >= 0 ? i : int.MaxValue;
        }

        // Packaged files that match a generated sample keep that sample's order; all others sort
        // after them by name.
        entries.AddRange(packaged.OrderBy(Rank).ThenBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase));
        entries.AddRange(ContentFolders.Files(UserDir, Extension)
            .Select(f => Describe(f, SampleSource.Personal))
            .OrderBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase));

        // Ids must be unique: a duplicate is made unique by its path, or by its position.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < entries.Count; i++)
        {
            if (seen.Add(entries[i].Id)) continue;
            // A duplicate takes its file path as id, which cannot collide with a prefixed or
            // built-in id. A code-generated entry has no path, so it gets "#" plus its list
            // position, e.g. "intro#3".
            entries[i] = entries[i] with { Id = entries[i].Path ?? entries[i].Id + "#" + i };
            seen.Add(entries[i].Id);
        }
        return entries;
    }

    /// <summary>
    /// Finds an entry by id, falling back to matching its file path.
    /// </summary>
    public SampleEntry? Find(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        var all = List();
        // An exact, case-sensitive id match wins over a path match, and the path match ignores
        // case.
        return all.FirstOrDefault(e => e.Id == id)
            ?? all.FirstOrDefault(e => e.Path is not null && string.Equals(e.Path, id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Reads a course file's metadata without its media, cached by path while the file is
    /// unchanged. Unreadable files still become an entry (with <see cref="SampleEntry.Error"/>
    /// set) so they surface in the launcher instead of disappearing.
    /// </summary>
    public SampleEntry Describe(string file, SampleSource source)
    {
        string stem = Path.GetFileNameWithoutExtension(file);
        FileInfo info;
        try { info = new FileInfo(file); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return Broken(file, stem, source, ex.Message);
        }
        // The cache key is the path alone; length and UTC write time decide freshness, so an edit
        // that keeps both unchanged reuses the old entry. The cached entry is restamped with the
        // caller's source.
        if (_cache.TryGetValue(file, out var cached) && cached.Item1 == info.Length && cached.Item2 == info.LastWriteTimeUtc)
            return cached.Item3 with { Source = source };
        SampleEntry entry;
        try
        {
            var project = ProjectFile.LoadProjectOnly(file);
            // A course with no slides is treated as unreadable, so it shows with an error instead
            // of opening empty.
            if (project.AllSlides().Any() == false) throw new ProjectFormatException("The course has no slides.");
            string name = string.IsNullOrWhiteSpace(project.Title) ? stem : project.Title;
            // Both comma and semicolon separate keywords, blanks are dropped and at most 12 are
            // kept; "a; b,,c" gives ["a", "b", "c"].
            var features = (project.Keywords ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Take(12).ToList();
            entry = new SampleEntry(IdFor(stem, name, source), name, project.Description ?? "", features, source, file, null);
        }
        catch (Exception ex) when (IsReadError(ex)) { entry = Broken(file, stem, source, ex.Message); }
        // Broken results are cached too, so an unreadable file is not parsed again until its size
        // or write time changes.
        _cache[file] = (info.Length, info.LastWriteTimeUtc, entry);
        return entry;
    }

    /// <summary>Opens an entry as a project plus the asset store that holds its media.</summary>
    public (Project Project, IAssetStore Assets) Open(SampleEntry entry)
    {
        if (entry.Error is not null)
            throw new ProjectFormatException($"The sample '{entry.Name}' cannot be opened: {entry.Error}");
        if (entry.Path is null)
        {
            var code = SampleCourses.Find(entry.Id) ?? throw new ProjectFormatException($"Unknown sample '{entry.Id}'.");
            // Generated samples write their media into a fresh in-memory store that is returned
            // with the project.
            var memory = new FileAssetStore();
            return (code.Create(memory), memory);
        }
        try
        {
            var opened = ProjectFile.OpenExtracted(entry.Path);
            return (opened.Project, opened.Assets);
        }
        catch (Exception ex) when (IsReadError(ex) && ex is not ProjectFormatException)
        {
            throw new ProjectFormatException($"The sample '{entry.Name}' cannot be opened: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Metadata for the preview pane: loads only the project from a file. Code-generated entries
    /// are built in memory.
    /// </summary>
    public Project LoadPreview(SampleEntry entry)
    {
        // The null-path check comes first, so a generated entry is built through Open, which still
        // rejects an entry that has an error.
        if (entry.Path is null) return Open(entry).Project;
        if (entry.Error is not null) throw new ProjectFormatException(entry.Error);
        try { return ProjectFile.LoadProjectOnly(entry.Path); }
        catch (Exception ex) when (IsReadError(ex) && ex is not ProjectFormatException)
        { throw new ProjectFormatException(ex.Message, ex); }
    }

    private static string IdFor(string stem, string name, SampleSource source)
    {
        // Only packaged files can take a generated sample's id, matched by id, name or generated
        // file name, so a packaged copy and its code twin share one id.
        if (source == SampleSource.BuiltIn)
            foreach (var s in SampleCourses.All)
                if (string.Equals(stem, s.Id, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(stem, s.Name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(stem, Path.GetFileNameWithoutExtension(ContentGenerator.SampleFileName(s)), StringComparison.OrdinalIgnoreCase))
                    return s.Id;
        // A course that is not one of the code-generated samples gets a prefixed id so it
        // cannot look like a built-in sample.
        return (source == SampleSource.Personal ? "user:" : "file:") + stem;
    }

    /// <summary>
    /// Broken entries always get the prefixed stem as id, even when the stem names a built-in
    /// sample.
    /// </summary>
    private static SampleEntry Broken(string file, string stem, SampleSource source, string message)
        => new((source == SampleSource.Personal ? "user:" : "file:") + stem, stem, "", Array.Empty<string>(),
            source, file, message);

    /// <summary>Failures that mean "this file cannot be read as a course" (never a crash).</summary>
    internal static bool IsReadError(Exception ex) => ex is IOException or InvalidDataException or
        UnauthorizedAccessException or ProjectFormatException or JsonException or NotSupportedException or
        InvalidOperationException or ArgumentException or FormatException or System.Security.SecurityException;
}
