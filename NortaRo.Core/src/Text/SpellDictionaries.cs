using System.Collections.Concurrent;
using System.Text;
using NortaRo.Core.Model;
using WeCantSpell.Hunspell;

namespace NortaRo.Core.Text;

/// <summary>
/// One spell-checker per BCP-47 language tag, computed once. The fallback
/// answers untagged and English runs.
/// </summary>
/// <remarks>
/// A word list parses in tens of milliseconds, and a large block proofs one
/// language run at a time, so without this every tag would rebuild its list
/// on every keystroke. The fallback is the app's own dictionary, which
/// carries the user's personal words; every other tag gets a checker over
/// the word list installed for it in the folder.
///
/// Languages live on disk rather than inside the application. Hunspell word
/// lists run from a few hundred kilobytes to close on a hundred megabytes,
/// and most projects touch two or three languages, so they are placed where
/// the user can add to them.
/// A regional tag falls back to the first pack of its language, so
/// "nl-BE" proofs against any "nl" list that is installed.
/// </remarks>
public sealed class SpellDictionaries
{
    /// <summary>Per-user folder the installed word lists live in.</summary>
    public static string DefaultFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "NortaRo", "dictionaries");

    /// <summary>
    /// Keyed by trimmed tag, ignoring case. A null result is cached too, so a tag with no usable
    /// list is not looked up again for this instance's lifetime.
    /// </summary>
    private readonly ConcurrentDictionary<string, SpellChecker?> _cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by .dic path, so tags that resolve to the same files share one checker instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, SpellChecker?> _byFile = new(StringComparer.OrdinalIgnoreCase);

    public SpellDictionaries(SpellChecker fallback, string folder)
    {
        Fallback = fallback;
        Folder = folder;
    }

    /// <summary>The checker that runs without consulting the language, English today.</summary>
    public SpellChecker Fallback { get; }

    /// <summary>Where the active project's language lists live.</summary>
    public string Folder { get; }

    /// <summary>True for untagged and English tags, which the fallback proofs.</summary>
    public static bool IsDefault(string? language) =>
        string.IsNullOrWhiteSpace(language)
        || language.Equals("en", StringComparison.OrdinalIgnoreCase)
        || language.StartsWith("en-", StringComparison.OrdinalIgnoreCase)
        || language.StartsWith("en_", StringComparison.OrdinalIgnoreCase);

    /// <summary>The checker for a tag, or null when its runs are not checked.</summary>
    public SpellChecker? For(string? language)
    {
        // Null, blank and English tags return here, before the null-forgiving trim below can be
        // reached.
        if (IsDefault(language))
            return Fallback;
        // "zxx" is the BCP-47 tag for running text no language applies to;
        // every other tag loads its list from the folder.
        var tag = language!.Trim();
        return tag.Equals("zxx", StringComparison.OrdinalIgnoreCase)
            ? null
            : _cache.GetOrAdd(tag, Load);
    }

    /// <summary>True when a tag's runs will actually be proofed — the fallback counts.</summary>
    public bool IsAvailable(string? language) => For(language) is not null;

    /// <summary>
    /// Proofs an inline rope, choosing a checker per run's language. Each
    /// maximal run of equal tags goes to its own checker, so a quoted phrase
    /// is measured against the list it is written in rather than the one the
    /// author is writing. Offsets index the concatenated text, not the runs.
    /// </summary>
    public List<ProofingIssue> Check(RichText text)
    {
        var issues = new List<ProofingIssue>();
        var offset = 0;
        foreach (var paragraph in text.Paragraphs)
        {
            for (var i = 0; i < paragraph.Runs.Count;)
            {
                // All default tags count as one language, so untagged and "en-GB" runs merge into
                // one buffer.
                var language = paragraph.Runs[i].Language;
                var start = offset;
                var buffer = new StringBuilder();
                for (; i < paragraph.Runs.Count
                       && SameLanguage(paragraph.Runs[i].Language, language); i++)
                    buffer.Append(paragraph.Runs[i].Text);
                // The offset advances even when no checker runs, keeping later issue offsets
                // aligned with the whole text.
                offset += buffer.Length;

                var checker = For(language);
                if (checker is not null)
                    foreach (var issue in checker.Check(buffer.ToString()))
                        issues.Add(new ProofingIssue(start + issue.Start, issue.Length, issue.Word, checker));
            }
            // The paragraph break occupies an offset the index counts, and
            // neither run owns it.
            offset++;
        }
        return issues;
    }

    /// <summary>
    /// Null, blank and any English form are equal to each other; other tags compare trimmed and
    /// case-insensitively.
    /// </summary>
    private static bool SameLanguage(string? a, string? b) =>
        IsDefault(a) && IsDefault(b)
        || string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>Every language the folder holds a whole word-list pair for, sorted.</summary>
    public IReadOnlyList<string> Installed()
    {
        if (Folder is null || !Directory.Exists(Folder))
            return [];
        try
        {
            // A .dic without its .aff is not listed, and "de_DE" is reported as "de-DE".
            return Directory.EnumerateFiles(Folder, "*.dic")
                .Where(f => File.Exists(Path.ChangeExtension(f, ".aff")))
                .Select(f => Path.GetFileNameWithoutExtension(f).Replace('_', '-'))
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (IOException) { return []; }
        catch (UnauthorizedAccessException) { return []; }
    }

    private SpellChecker? Load(string tag)
    {
        if (Folder is null || !Directory.Exists(Folder))
            return null;
        // A regional tag with nothing of its own installed still proofs
        // against any pack of its language: dutch spelling does not change
        // between nl-NL and nl-BE, and declining the squiggles entirely would
        // hide misspellings the reader expects.
        var fallback = tag.Split('-', '_')[0];
        // Order for "nl-BE": "nl_BE", "nl-BE", "nl", then any nl_*.dic sorted, such as "nl_NL".
        var candidates = Candidates(tag).Concat([fallback]).ToList();
        try
        {
            // If enumeration fails, the explicit candidates are still tried.
            candidates.AddRange(Directory.EnumerateFiles(Folder, fallback + "_*.dic")
                .Select(Path.GetFileNameWithoutExtension).OfType<string>()
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase));
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        foreach (var candidate in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var dic = Path.Combine(Folder, candidate + ".dic");
            var aff = Path.Combine(Folder, candidate + ".aff");
            if (!File.Exists(dic) || !File.Exists(aff))
                continue;
            // Two tags can name the same files, and a regional tag with no pack
            // of its own ends up here too, so the word list is built once per
            // file.
            if (_byFile.TryGetValue(dic, out var shared))
                return shared;
            try
            {
                using var dicStream = File.OpenRead(dic);
                using var affStream = File.OpenRead(aff);
                // Under a race the first stored checker wins and is returned. Every checker shares
                // the fallback's custom words and file, so personal words apply in every language.
                return _byFile.GetOrAdd(dic, new SpellChecker(
                    WordList.CreateFromStreams(dicStream, affStream), Fallback));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            catch (InvalidDataException) { }
        }
        // Cached as null by the caller, so this tag's runs go unchecked.
        return null;
    }

    /// <summary>
    /// Candidate file stems for a tag. OpenOffice names dictionaries
    /// lang_COUNTRY with an underscore, so that form is tried before the tag
    /// as written.
    /// </summary>
    private static IEnumerable<string> Candidates(string tag)
    {
        // "pt-BR" yields "pt_BR" then "pt-BR"; a tag without a hyphen yields only itself.
        yield return tag.Replace('-', '_');
        if (tag.Contains('-'))
            yield return tag;
    }
}
