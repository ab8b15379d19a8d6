namespace NortaRo.Core.Media.Speech;

/// <summary>
/// One file of a voice in the Piper voice catalog: its path, size in bytes and MD5
/// checksum.
/// </summary>
public sealed record PiperCatalogFile(string Path, long Size, string Md5);

/// <summary>
/// One catalog voice; Files lists all of its downloadable files.
/// </summary>
public sealed record PiperCatalogVoice(
    string Key,
    string LanguageCode,
    string LanguageName,
    string Quality,
    int Speakers,
    IReadOnlyList<PiperCatalogFile> Files)
{
    /// <summary>
    /// Sums every listed file, so this is the full download size of the voice; an empty list gives
    /// 0.
    /// </summary>
    public long TotalSize => Files.Sum(f => f.Size);

    /// <summary>A display name for the picker, derived from the catalog key.</summary>
    public string DisplayName => PiperCatalog.DisplayName(Key);

    /// <summary>
    /// Ordinal, case-sensitive suffix match; when several paths share the suffix, the first listed
    /// wins, and null means none matched.
    /// </summary>
    public PiperCatalogFile? FileEndingIn(string suffix)
        => Files.FirstOrDefault(f => f.Path.EndsWith(suffix, StringComparison.Ordinal));
}
