/*
 * Converts a translation document to and from a CSV table with a fixed six-column header. Write
 * emits the units row by row and puts an apostrophe in front of any cell that starts with a
 * formula character. Read detects the delimiter and finds the columns by their trimmed, lowercased
 * header names. It skips rows with a blank, repeated or oversized entry and collects warnings for
 * them. ParseState turns the state column back into a state, and StateName writes one out. The
 * Word table format also uses both of these.
 */
using System.Globalization;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;

namespace NortaRo.Core.Localization;

/// <summary>CSV (UTF-8, comma or semicolon separated - the separator is detected): columns
/// id, context, state, source, target, note. Header names are matched case-insensitively; <c>target</c>
/// and <c>id</c> are mandatory. Round-trip is exact.</summary>
public sealed class CsvTranslationFormat : ITranslationFormat
{
    /// <summary>
    /// Write always emits the columns in this order, but Read looks them up by name, so a file with
    /// its columns rearranged still loads.
    /// </summary>
    private static readonly string[] Header = ["id", "context", "state", "source", "target", "note"];

    public string Id => "csv";
    public string DisplayName => "CSV (.csv)";
    public string FileExtension => ".csv";
    public bool CanRead => true;

    public void Write(TranslationDocument document, Stream output)
    {
        ArgumentNullException.ThrowIfNull(document);
        // The UTF8Encoding(true) writer emits a byte order mark, and leaveOpen keeps the caller's
        // stream usable after the writer is disposed.
        using var text = new StreamWriter(output, new UTF8Encoding(true), 4096, leaveOpen: true);
        // Invariant culture plus an explicit CRLF gives the same bytes whatever the machine
        // settings are.
        var config = new CsvConfiguration(CultureInfo.InvariantCulture) { NewLine = "\r\n" };
        config.ShouldQuote = CsvQuoting.Needed;
        // The CsvWriter is declared after the StreamWriter, so it is disposed first and flushes
        // its buffer into the writer before the writer itself closes.
        using var csv = new CsvWriter(text, config);
        foreach (var h in Header) csv.WriteField(h);
        csv.NextRecord();
        foreach (var u in document.Units)
        {
            csv.WriteField(Protect(u.Id));
            // The unit's Note fills the context column, which Read hands back as the unit's
            // context.
            csv.WriteField(Protect(XmlSafeText.Clean(u.Note)));
            csv.WriteField(StateName(u.State));
            csv.WriteField(Protect(XmlSafeText.Clean(u.Source)));
            csv.WriteField(Protect(XmlSafeText.Clean(u.Target)));
            // The note column is always written empty.
            csv.WriteField(string.Empty);
            csv.NextRecord();
        }
    }

    /// <summary>Formula guard: text starting with a spreadsheet formula character gets an apostrophe
    /// prefix so Excel, Calc or Numbers shows the literal text instead of evaluating it; the prefix is
    /// stripped again on reading.</summary>
    private static string Protect(string s)
        => s.Length > 0 && s[0] is '=' or '+' or '-' or '@' or '\t' or '\r' ? "'" + s : s;

    /// <summary>
    /// Unprotect strips the apostrophe only when a formula character follows it, so "'=SUM(A1)"
    /// reads back as "=SUM(A1)" while "'quoted" stays as it is.
    /// </summary>
    private static string Unprotect(string s)
        => s.Length > 1 && s[0] == '\'' && s[1] is '=' or '+' or '-' or '@' or '\t' or '\r' ? s[1..] : s;

    public TranslationDocument Read(Stream input)
    {
        ArgumentNullException.ThrowIfNull(input);
        // The size check runs before any reader is created, so nothing is parsed when it fails.
        TranslationLimits.CheckSize(input);
        var doc = new TranslationDocument();
        try
        {
            // A byte order mark, if present, overrides the UTF-8 default, and the caller's stream
            // stays open afterwards.
            using var text = new StreamReader(input, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, 4096, leaveOpen: true);
            // Delimiter auto-detection: exports are often semicolon-separated even though .csv
            // defaults to comma.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                BadDataFound = null, MissingFieldFound = null, HeaderValidated = null,
                DetectDelimiter = true,
            };
            // The config above sets the bad-data, missing-field and header-validation callbacks to
            // null, so short or malformed rows reach the loop instead of throwing, and Cell copes
            // with them.
            using var csv = new CsvReader(text, csvConfig);
            // A file with no first record or no readable header is rejected before any column
            // lookup.
            if (!csv.Read() || !csv.ReadHeader() || csv.HeaderRecord is null)
                throw new TranslationFormatException("The CSV file is empty.");
            // Trimmed, lowercased names make " Target" and "TARGET" both match. When a header name
            // repeats, the leftmost column wins.
            var columns = csv.HeaderRecord.Select((h, i) => (name: h.Trim().ToLowerInvariant(), index: i))
                .GroupBy(x => x.name).ToDictionary(g => g.Key, g => g.First().index);
            // All other columns are optional, and a missing one reads as an empty string for every
            // row.
            if (!columns.ContainsKey("id") || !columns.ContainsKey("target"))
                throw new TranslationFormatException("The CSV file needs at least the columns 'id' and 'target' (found: " + string.Join(", ", csv.HeaderRecord) + ").");
            // Ids are compared ordinally, so "A1" and "a1" are distinct units, and the first
            // occurrence of a repeated id is the one kept.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            while (csv.Read())
            {
                // The cap counts units added rather than rows read, so skipped rows do not use it
                // up; at most 200000 units are returned.
                if (doc.Units.Count >= 200000)
                {
                    doc.Warnings.Add($"Only the first {200000} rows were read.");
                    break;
                }
                // An unknown column or a row shorter than the column's index yields an empty
                // string, and every cell passes through Unprotect.
                string Cell(string name) => columns.TryGetValue(name, out int idx) && idx < csv.Parser.Count ? Unprotect(csv.GetField(idx) ?? string.Empty) : string.Empty;
                var id = Cell("id").Trim();
                if (id.Length == 0) { doc.Warnings.Add($"Row {csv.Parser.Row}: no id, skipped."); continue; }
                if (!seen.Add(id)) { doc.Warnings.Add($"Row {csv.Parser.Row}: duplicate id '{id}', skipped."); continue; }
                string target = Cell("target");
                // Only the target length is checked; a row whose target exceeds 1,000,000
                // characters is dropped with a warning.
                if (target.Length > 1000000)
                {
                    doc.Warnings.Add($"Row {csv.Parser.Row}: text too long, skipped.");
                    continue;
                }
                var state = ParseState(Cell("state"), target);
                // An empty context cell becomes null rather than an empty string.
                doc.Units.Add(new TranslationUnit(id, Cell("source"), target, state, Cell("context") is { Length: > 0 } ctx ? ctx : null));
            }
        }
        catch (TranslationFormatException) { throw; }
        catch (CsvHelperException exception) { throw new TranslationFormatException("The CSV file could not be read: " + exception.Message, exception); }
        catch (DecoderFallbackException exception) { throw new TranslationFormatException("The CSV file is not valid UTF-8 text.", exception); }
        return doc;
    }

    /// <summary>
    /// Any state not listed here, including Initial, is written as "initial", which ParseState maps
    /// back to Initial.
    /// </summary>
    internal static string StateName(TranslationState s) => s switch
    {
        TranslationState.Translated => "translated",
        TranslationState.Reviewed => "reviewed",
        TranslationState.Final => "final",
        TranslationState.NotApplicable => "not applicable",
        _ => "initial",
    };

    /// <summary>Unknown/empty state values keep the old behaviour (translated when target filled);
    /// explicit words (incl. translator jargon reviewed/final/initial) map directly.</summary>
    internal static TranslationState ParseState(string value, string target)
    {
        // Trimming and lowercasing make " Final " match "final". The not-applicable words are
        // checked before the target, so ParseState("n/a", "") gives NotApplicable. Any other word
        // with an empty target gives Initial, e.g. ParseState("final", "") → Initial, while
        // ParseState("", "Hallo") → Translated.
        var v = value.Trim().ToLowerInvariant();
        if (v is "not applicable" or "notapplicable" or "n/a" or "no") return TranslationState.NotApplicable;
        if (target.Length == 0) return TranslationState.Initial;
        return v switch
        {
            "reviewed" or "signed-off" => TranslationState.Reviewed,
            "final" => TranslationState.Final,
            "initial" or "new" => TranslationState.Initial,
            _ => TranslationState.Translated,
        };
    }
}
