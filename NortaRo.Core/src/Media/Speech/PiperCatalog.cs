using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace NortaRo.Core.Media.Speech;

/// <summary>
/// The voice catalogue, read as a pure function.
///
/// Kept separate from <see cref="PiperStore"/> so it can be tested without the
/// network, and because it is the one place that knows what is in the file,
/// including the 7 voices that need a character-mapping table the pinned engine
/// predates and can never load. Getting those wrong shows users voices they
/// cannot hear.
/// </summary>
public static partial class PiperCatalog
{
    public const string ModelSuffix = ".onnx";
    public const string ConfigSuffix = ".onnx.json";
    public const string CardName = "MODEL_CARD";

    /// <summary>Voices whose character mapping the pinned engine cannot read.
    /// Measured, not inferred: each fails with <c>Could not convert unicode
    /// character … at index 0</c>, which is a missing phoneme table, not a bad
    /// input and not a speed problem. None of them is in English, so excluding
    /// them costs nothing the student asked for. Their ONNX metadata names no
    /// engine version, which is why this list is here instead of being read.
    /// Re-measure with a later engine before deleting it.</summary>
    public static readonly IReadOnlySet<string> NeedsNewerEngine = new HashSet<string>(StringComparer.Ordinal)
    {
        "he_IL-saspeech-medium", "ja_JP-hi_fi_captain-medium",
        "lt_LT-ingute-medium", "lt_LT-reginute1-medium",
        "th_TH-tsync2-medium", "zh_CN-chaowen-medium", "zh_CN-xiao_ya-medium",
    };

    [GeneratedRegex("^[\\p{L}\\p{N}_]+-[\\p{L}\\p{N}_]+-[\\p{L}\\p{N}_]+$")]
    private static partial Regex KeyPattern();

    /// <summary>
    /// A key is three non-empty runs of letters, digits and underscores joined by two hyphens, such
    /// as uk_UA-lada-x_low; null is false rather than thrown.
    /// </summary>
    public static bool IsValidKey(string key) => key is not null && KeyPattern().IsMatch(key);

    /// <summary>The language family at the front of a voice key, or empty when
    /// the key has none. Always derived from the key, because a missing
    /// <c>language</c> field silently files a whole voice under nothing.</summary>
    public static string LanguageOf(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        var cut = key.IndexOf('-', StringComparison.Ordinal);
        // A leading hyphen (cut 0) or no hyphen (cut -1) both give empty, so a key never yields a
        // language starting at the first character.
        return cut <= 0 ? string.Empty : key[..cut];
    }

    /// <summary>How a voice key reads: <c>uk_UA-lada-x_low</c> is
    /// "Lada, x low". Used wherever a voice has no friendlier name.</summary>
    public static string DisplayName(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        var parts = key.Split('-');
        // Anything not split into exactly three parts is shown as the raw key rather than
        // half-formatted.
        if (parts.Length != 3) return key;
        // Invariant culture keeps title-casing the same on every machine; underscores become
        // spaces first so each word is capitalised.
        var title = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(parts[1].Replace('_', ' '));
        return $"{title}, {parts[2].Replace('_', ' ')}";
    }

    /// <summary>Whether a voice's own config can be loaded by the pinned engine.
    /// Checked per voice, because two voices can share a language code and the
    /// first one already installed says nothing about the second one's format.</summary>
    public static bool ConfigSupported(string configJson)
    {
        try
        {
            using var document = JsonDocument.Parse(configJson);
            if (document.RootElement.ValueKind != JsonValueKind.Object) return false;

            // Absent is how the English voices say "espeak", so it is the norm.
            if (!document.RootElement.TryGetProperty("phoneme_type", out var kind) ||
                kind.ValueKind == JsonValueKind.Null)
                return true;
            // Any other phoneme type, or a non-string value, is unsupported; malformed JSON falls
            // to the catch below and is unsupported too.
            return kind.ValueKind == JsonValueKind.String && kind.GetString() is "espeak" or "text";
        }
        catch (JsonException)
        {
            return false;
        }
    }

    [GeneratedRegex("^\\s*\\*?\\s*License:\\s*(.+?)\\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline)]
    private static partial Regex LicenseLine();

    /// <summary>The licence line of a voice's model card. Returns null when the
    /// card has none, which means nothing either way.</summary>
    public static string? LicenseFromCard(string? card)
    {
        // Multiline lets the pattern match a licence line anywhere in the card, with an optional
        // leading bullet; only the first match is used.
        var match = card is null ? null : LicenseLine().Match(card);
        return match is { Success: true } ? match.Groups[1].Value : null;
    }

    /// <summary>Whether a licence text looks restricted.</summary>
    [GeneratedRegex("(?<![a-z])nc(?![a-z])|non.?commercial|blizzard", RegexOptions.IgnoreCase)]
    private static partial Regex RestrictedLicense();

    /// <summary>
    /// A null licence is not treated as restricted, matching the card having no licence line at
    /// all.
    /// </summary>
    public static bool LicenseLooksRestricted(string? license) =>
        license is not null && RestrictedLicense().IsMatch(license);

    /// <summary>A file path, quoted one segment at a time so the slashes survive.</summary>
    public static string EscapePath(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // Each segment is escaped separately, so "a b/c.onnx" becomes "a%20b/c.onnx" and the
        // separators stay literal.
        return string.Join('/', path.Split('/').Select(Uri.EscapeDataString));
    }

    /// <summary>Reads voices.json, in the file's own order.</summary>
    public static List<PiperCatalogVoice> Parse(string json)
    {
        var voices = new List<PiperCatalogVoice>();
        using var document = JsonDocument.Parse(json);
        // A non-object root gives an empty list instead of throwing; malformed JSON still throws
        // from Parse.
        if (document.RootElement.ValueKind != JsonValueKind.Object) return voices;

        foreach (var entry in document.RootElement.EnumerateObject())
        {
            // Bad keys and voices the engine cannot load are dropped before their files are
            // examined.
            if (!IsValidKey(entry.Name) || NeedsNewerEngine.Contains(entry.Name)) continue;
            if (entry.Value.ValueKind != JsonValueKind.Object) continue;

            var voice = ReadVoice(entry.Name, entry.Value);
            // A voice with any unusable file is skipped whole, not kept with fewer files.
            if (voice is not null) voices.Add(voice);
        }
        return voices;
    }

    private static PiperCatalogVoice? ReadVoice(string key, JsonElement voice)
    {
        if (!voice.TryGetProperty("files", out var filesElement) ||
            filesElement.ValueKind != JsonValueKind.Object) return null;

        var files = new List<PiperCatalogFile>();
        foreach (var file in filesElement.EnumerateObject())
        {
            // The path becomes a local path and a URL, so anything that could
            // escape its own folder is refused rather than downloaded.
            if (!IsSafePath(file.Name) || file.Value.ValueKind != JsonValueKind.Object) return null;

            // A missing or non-integer size reads as 0, which the next check refuses along with a
            // missing digest.
            var size = file.Value.TryGetProperty("size_bytes", out var s) && s.TryGetInt64(out var n) ? n : 0L;
            var md5 = file.Value.TryGetProperty("md5_digest", out var m) && m.ValueKind == JsonValueKind.String
                ? m.GetString() : null;
            if (size <= 0 || string.IsNullOrEmpty(md5)) return null;

            files.Add(new PiperCatalogFile(file.Name, size, md5));
        }

        // A voice without both halves cannot run, so it is not shown at all.
        if (!files.Exists(f => f.Path.EndsWith(ModelSuffix, StringComparison.Ordinal)) ||
            !files.Exists(f => f.Path.EndsWith(ConfigSuffix, StringComparison.Ordinal))) return null;

        var language = LanguageOf(key);
        var quality = voice.TryGetProperty("quality", out var q) && q.ValueKind == JsonValueKind.String ? q.GetString()! : string.Empty;
        // A missing or non-integer speaker count defaults to one speaker.
        var speakers = voice.TryGetProperty("num_speakers", out var n2) && n2.TryGetInt32(out var sp) ? sp : 1;

        return new PiperCatalogVoice(key, language, SpeechVoiceList.LanguageName(language), quality, speakers, files);
    }

    /// <summary>
    /// Backslashes, drive colons, leading slashes and empty, "." or ".." segments are all refused,
    /// so the path stays under the voice folder on disk and in the URL.
    /// </summary>
    private static bool IsSafePath(string path) =>
        !string.IsNullOrWhiteSpace(path) &&
        !path.Contains('\\', StringComparison.Ordinal) &&
        !path.Contains(':', StringComparison.Ordinal) &&
        !path.StartsWith('/') &&
        Array.TrueForAll(path.Split('/'), part => part.Length > 0 && part != "." && part != "..");

    /// <summary>A size, in the units a person reading it would use.</summary>
    public static string SizeText(long bytes) =>
        bytes < 1_000_000 ? (bytes / 1000.0).ToString("0", CultureInfo.CurrentCulture) + " KB"
                          : (bytes / 1_000_000.0).ToString("0.0", CultureInfo.CurrentCulture) + " MB";

    /// <summary>Decodes downloaded text as UTF-8, dropping any byte-order mark.</summary>
    internal static string Decode(byte[] bytes) =>
        new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
}
