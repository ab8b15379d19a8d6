namespace NortaRo.Core.Content;

/// <summary>
/// the two folders of bundled content — the shipped baseline under the app, and any additions under AppData.
/// </summary>
public static class ContentFolders
{
    public const string TemplatesFolderName = "Templates", SamplesFolderName = "Samples";

    public static string AppTemplatesDir => Path.Combine(AppContext.BaseDirectory, TemplatesFolderName);

    /// <summary>The shipped samples — read-only, with the installation, replaced on every update.</summary>
    public static string AppSamplesDir => Path.Combine(AppContext.BaseDirectory, SamplesFolderName);

    /// <summary>Additions and replacements of same-named samples, readable and writable through the app.</summary>
    public static string UserSamplesDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NortaRo", SamplesFolderName);

    /// <summary>Paths of the files of the given extension in a folder, sorted by file name. A missing or unreadable folder yields none.</summary>
    public static IReadOnlyList<string> Files(string dir, string extension)
    {
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return [];
        try
        {
            // The pattern also matches longer extensions in 8.3 short names, so the extension is
            // checked again exactly.
            return Directory.GetFiles(dir, "*" + extension, SearchOption.TopDirectoryOnly)
                .Where(f => f.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException) { return []; }
    }

    /// <summary>Ids derived from the content itself, not from a clock or a random source: two generator runs on
    /// the same input are byte-identical, so rebuilding the shipped templates and samples produces no diffs elsewhere.</summary>
    public static Func<string> DeterministicIds(string seed)
    {
        // The counter is captured by the closure, so each call on the same generator yields the
        // next id in sequence. A new generator with the same seed restarts the sequence.
        var counter = 0;
        return () =>
        {
            var bytes = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes($"nortaro-content:{seed}:{counter++}"));
            // The first 16 hash bytes give 32 lowercase hex characters.
            return Convert.ToHexString(bytes, 0, 16).ToLowerInvariant();
        };
    }

    /// <summary>A member name derived from a title, which may contain anything a person types. Path separators and
    /// characters Windows reserves are replaced; a title that sanitises to nothing gets a stable fallback.</summary>
    public static string SafeFileName(string name, string extension)
    {
        var chars = name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c);
        // Trailing dots are trimmed because Windows drops them from file names, which would leave
        // the stored and the requested name different.
        var stem = string.Concat(chars).Trim().TrimEnd('.');
        if (stem.Length == 0) stem = "Untitled";
        // Stems are capped at 80 characters to keep full paths short. Two long titles that share
        // their first 80 characters get the same name.
        if (stem.Length > 80) stem = stem[..80];
        return stem + extension;
    }
}
