/*
 * Lists, loads, saves, installs, deletes and exports template packages kept as .cftemplate files
 * in three folders: a shipped folder, a per-user root, and that root's Imported subfolder. List
 * runs Scan over each folder, and Scan calls Describe for each file. Describe reads only the
 * manifest and caches the entry by path, reusing it while the file's length and UTC write time are
 * unchanged. When no shipped file reads cleanly, built-in entries come from the BuiltInTemplates
 * registry instead; those entries have no Path, and Load builds their packages in memory.
 * Unreadable files become entries with an Error, which Load refuses.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using NortaRo.Core.Content;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Templates;

/// <summary>One entry offered in the templates window.</summary>
public sealed record TemplateEntry(
    string Id,
    string Name,
    string Description,
    string Author,
    IReadOnlyList<string> Categories,
    IReadOnlyList<string> Tags,
    TemplateSource Source,
    string? Path,
    string? Error,
    bool Featured,
    DateTime Modified);

/// <summary>
/// Describe and BuiltInTemplateThemes catch this exception and treat it as a failure of one file,
/// not of the whole operation.
/// </summary>
public sealed class TemplateFormatException : Exception
{
    public TemplateFormatException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>
/// The template library: built-in templates shipped with the app, personal
/// templates saved by the user, and imported templates.
/// </summary>
public sealed class TemplateLibrary
{
    /// <summary>
    /// Neither folder is created here: Scan skips missing folders, and SavePersonal and Install
    /// create the ones they need.
    /// </summary>
    public TemplateLibrary(string? root = null, string? builtInDir = null)
    {
        Root = root ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "NortaRo", "Templates");
        BuiltInDir = builtInDir ?? ContentFolders.AppTemplatesDir;
    }

    public string BuiltInDir { get; }

    /// <summary>True when <see cref="List"/> could not read any built-in
    /// <c>.cftemplate</c> and fell back to the code registry.</summary>
    public bool UsedCodeFallback { get; private set; }

    public string Root { get; }
    public string ImportedDir => Path.Combine(Root, "Imported");
    /// <summary>
    /// Maps a path (case-insensitive) to (length, UTC last-write time, entry); on a hit the entry's
    /// Source is replaced with the caller's.
    /// </summary>
    private readonly Dictionary<string, (long, DateTime, TemplateEntry)> _cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps a path to (length, UTC last-write time, serialized first theme or null), so a package
    /// with no themes is not reloaded either.
    /// </summary>
    private readonly Dictionary<string, (long, DateTime, string?)> _themeCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>All templates: built-in first (registry order, then A-Z), then personal, then imported.</summary>
    public IReadOnlyList<TemplateEntry> List()
    {
        var all = new List<TemplateEntry>();
        // Built-in: ship as .cftemplate files; fall back to the code registry.
        var shipped = Scan(BuiltInDir, TemplateSource.BuiltIn, recurse: false).ToList();
        // True when the shipped folder is missing or empty, or every file in it is broken. Broken
        // shipped entries are still added after the registry entries, so their errors stay
        // visible.
        UsedCodeFallback = !shipped.Any(e => e.Error is null);
        if (UsedCodeFallback)
            foreach (var info in BuiltInTemplates.Infos)
                all.Add(new TemplateEntry(info.Id, info.Name, info.Description, "NortaRo",
                    info.Categories, info.Tags, TemplateSource.BuiltIn, null, null, info.Featured, DateTime.MinValue));
        var order = BuiltInTemplates.Infos.Select(i => i.Id).ToList();
        // Registry ids keep registry order, and unknown ids sort last by name. Example: registry
        // [a, b], shipped b, z, a gives a, b, z. Broken entries have "file:" ids, which never
        // match, so they land with the unknown ids.
        all.AddRange(shipped
            .OrderBy(e => { var i = order.IndexOf(e.Id); return i < 0 ? int.MaxValue : i; })
            .ThenBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase));
        all.AddRange(Scan(Root, TemplateSource.Personal, false).OrderBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase));
        all.AddRange(Scan(ImportedDir, TemplateSource.Imported, false).OrderBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase));
        return all;
    }

    private IEnumerable<TemplateEntry> Scan(string dir, TemplateSource source, bool recurse)
    {
        // Scan is a lazy iterator, so these checks run only when List enumerates it. A missing or
        // unlistable folder yields no entries instead of throwing.
        if (!Directory.Exists(dir)) yield break;
        string[] files;
        try { files = Directory.GetFiles(dir, "*.cftemplate",
            recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { yield break; }
        // Keeps only names that end in .cftemplate in any case, whatever the search pattern
        // matched.
        foreach (var file in files.Where(f => f.EndsWith(".cftemplate", StringComparison.OrdinalIgnoreCase)))
            yield return Describe(file, source);
    }

    /// <summary>Reads a template's manifest (cheap: reads only the manifest entry).</summary>
    public TemplateEntry Describe(string file, TemplateSource source)
    {
        FileInfo fi;
        try { fi = new FileInfo(file); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        { return Broken(file, source, ex.Message, DateTime.MinValue); }
        // A hit needs both the same length and the same UTC write time; `with` returns a new
        // record, so the cached entry keeps its own Source.
        if (_cache.TryGetValue(file, out var hit) && hit.Item1 == fi.Length && hit.Item2 == fi.LastWriteTimeUtc)
            return hit.Item3 with { Source = source };
        TemplateEntry entry;
        try
        {
            using var zip = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            var m = TemplateReader.ReadManifest(zip);
            // A manifest with no Featured value counts as not featured.
            entry = new TemplateEntry(m.Id, m.Name, m.Description, m.Author, m.Categories, m.Tags, source,
                file, null, m.Featured == true, fi.LastWriteTimeUtc);
        }
        catch (Exception ex) when (ex is TemplateFormatException or IOException or UnauthorizedAccessException)
        { entry = Broken(file, source, ex.Message, fi.LastWriteTimeUtc); }
        // Broken entries are cached too, so a bad file is read again only after its size or write
        // time changes. Exceptions other than the three caught types propagate and leave nothing
        // cached.
        _cache[file] = (fi.Length, fi.LastWriteTimeUtc, entry);
        return entry;
    }

    /// <summary>
    /// The "file:" prefix plus the path keeps each broken entry's id distinct and unlike any
    /// manifest id.
    /// </summary>
    private static TemplateEntry Broken(string file, TemplateSource source, string message, DateTime time)
        => new("file:" + file, Path.GetFileNameWithoutExtension(file), "", "", Array.Empty<string>(), Array.Empty<string>(),
            source, file, message, false, time);

    /// <summary>
    /// Loads a template's full package. A built-in template without a file
    /// is created from the code registry and validated.
    /// </summary>
    public TemplateReadResult Load(TemplateEntry entry, TemplateReadOptions? options = null)
    {
        if (entry.Error is not null) throw new TemplateFormatException(entry.Error);
        // Registry templates are validated, and the report is returned rather than thrown, so
        // callers decide what to do with errors.
        if (entry.Source == TemplateSource.BuiltIn && entry.Path is null)
        {
            var pkg = BuiltInTemplates.Create(entry.Id) ?? throw new TemplateFormatException("Unknown built-in template.");
            return new TemplateReadResult(pkg, TemplateValidator.Validate(pkg));
        }
        return TemplateReader.Read(entry.Path ?? throw new TemplateFormatException("The template has no file."), options);
    }

    // ---- actions -----------------------------------------------------------------------------

    /// <summary>Saves the project as a personal template; returns the file path.</summary>
    public string SavePersonal(TemplatePackage pkg)
    {
        Directory.CreateDirectory(Root);
        // UniquePath never returns an existing file, so saving never overwrites an earlier
        // template with the same name.
        var file = UniquePath(Root, pkg.Manifest.Name);
        TemplateWriter.Write(pkg, file);
        return file;
    }

    /// <summary>Installs a .cftemplate file into the Imported library folder.</summary>
    public TemplateEntry Install(string file, bool replaceSameId = true)
    {
        var res = TemplateReader.Read(file);
        // The whole package is read and validated before anything is copied, so an invalid file
        // never reaches the Imported folder.
        if (!res.Report.IsValid) throw new TemplateFormatException("The template is not valid: " + string.Join(" ", res.Report.Errors));
        Directory.CreateDirectory(ImportedDir);
        // Only cleanly readable imported files are matched, by exact, case-sensitive id.
        var existing = Scan(ImportedDir, TemplateSource.Imported, false).FirstOrDefault(e => e.Id == res.Package.Manifest.Id && e.Error is null);
        var dest = replaceSameId && existing?.Path is { } same ? same : UniquePath(ImportedDir, res.Package.Manifest.Name);
        // Skips the copy when the source already is the destination, for example when a file in
        // the Imported folder is reinstalled.
        if (!string.Equals(Path.GetFullPath(file), Path.GetFullPath(dest), StringComparison.OrdinalIgnoreCase))
            File.Copy(file, dest, true);
        // File.Copy can keep the source's length and write time, so the stale cache entry is
        // dropped to force Describe to read the file again.
        _cache.Remove(dest);
        return Describe(dest, TemplateSource.Imported);
    }

    public void Delete(TemplateEntry entry)
    {
        // Shipped built-in files are refused as well as registry entries, not just entries without
        // a path.
        if (entry.Source == TemplateSource.BuiltIn || entry.Path is null)
            throw new InvalidOperationException("Built-in templates cannot be deleted.");
        File.Delete(entry.Path);
        _cache.Remove(entry.Path);
    }

    public void Export(TemplateEntry entry, string path)
    {
        // A file-backed entry is copied byte for byte; a registry entry is built by Load and then
        // written.
        if (entry.Path is not null)
            File.Copy(entry.Path, path, true);
        else
            TemplateWriter.Write(Load(entry).Package, path);
    }

    /// <summary>
    /// The first course theme of every built-in template other than Blank,
    /// paired with the template id. Each call returns fresh clones. A
    /// .cftemplate that fails to read is skipped, not fatal.
    /// </summary>
    public IReadOnlyList<(string id, CourseTheme theme)> BuiltInTemplateThemes()
    {
        var list = new List<(string, CourseTheme)>();
        // Calls List, so every call rescans all folders, though Describe's cache avoids re-reading
        // unchanged manifests.
        foreach (var e in List().Where(e => e.Source == TemplateSource.BuiltIn
            && e.Error is null && e.Id != "builtin-blank"))
        {
            if (e.Path is null) { var t = BuiltInTemplates.CreateTheme(e.Id); if (t is not null) list.Add((e.Id, t)); continue; }
            string? fragment;
            try
            {
                var fi = new FileInfo(e.Path);
                if (_themeCache.TryGetValue(e.Path, out var hit) && hit.Item1 == fi.Length && hit.Item2 == fi.LastWriteTimeUtc)
                    fragment = hit.Item3;
                else
                {
                    var pkg = Load(e).Package;
                    var t = pkg.Themes.FirstOrDefault();
                    // The theme is stored as serialized text so that each call deserializes its
                    // own copy and never hands out a shared object.
                    fragment = t == null ? null : ProjectSerializer.SerializeFragment(t);
                    _themeCache[e.Path] = (fi.Length, fi.LastWriteTimeUtc, fragment);
                }
            }
            catch (Exception ex) when (ex is TemplateFormatException or IOException or UnauthorizedAccessException) { continue; }
            if (fragment is not null)
                list.Add((e.Id, ProjectSerializer.DeserializeFragment<CourseTheme>(fragment).Clone(keepIds: true)));
        }
        return list;
    }

    public static string UniquePath(string dir, string name)
    {
        // Invalid file-name characters become '_', then whitespace and trailing dots are trimmed.
        // Example: "Intro/Basics." becomes "Intro_Basics". An empty result becomes "Template", and
        // longer names are cut to 80 characters.
        var safe = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim().TrimEnd('.');
        if (safe.Length == 0) safe = "Template";
        if (safe.Length > 80) safe = safe[..80];
        var path = Path.Combine(dir, safe + ".cftemplate");
        // Counting starts at 2: if "Intro.cftemplate" exists, the next try is "Intro
        // (2).cftemplate", then "Intro (3).cftemplate".
        for (var i = 2; File.Exists(path); i++)
            path = Path.Combine(dir, $"{safe} ({i}).cftemplate");
        return path;
    }
}
