using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using NortaRo.Core.Commands;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using CsvHelper;
using CsvHelper.Configuration;

namespace NortaRo.Core.Import;

/// <summary>One problem in the spreadsheet. Row is the 1-based row of the file.</summary>
public sealed record GlossaryRowError(int Row, string Message);

public sealed class GlossaryImportResult
{
    public List<GlossaryTerm> Terms { get; } = new();
    public List<GlossaryRowError> Errors { get; } = new();

    /// <summary>Set when the whole file is unusable (not a spreadsheet, no term column ...).</summary>
    public string? FatalError { get; set; }

    /// <summary>
    /// A fatal error outranks row errors. Row errors only mean BadData when the file as a whole was
    /// readable.
    /// </summary>
    public GlossaryImportStatus Status => FatalError is not null ? GlossaryImportStatus.Failed
        : Errors.Count > 0 ? GlossaryImportStatus.BadData
        : GlossaryImportStatus.Success;
}

/// <summary>
/// The glossary as a spreadsheet: UTF-8 CSV with columns term, definition, shortName and link.
/// One term per row. The first line must name the columns; lower and upper case, spaces and
/// underscores in the name are tolerated. Links must be http, https, mailto or a relative link.
/// </summary>
public static class GlossaryCsv
{
    // Limits that keep a wrong or oversized file from being taken as a glossary.
    public const int MaxTermLength = 200;
    public const int MaxDefinitionLength = 5000;
    public const int MaxTerms = 10000;
    /// <summary>
    /// 8 * 1024 * 1024 bytes, i.e. 8 MiB.
    /// </summary>
    private const long MaxBytes = 8_388_608;

    public static void Write(IEnumerable<GlossaryTerm> terms, Stream output)
    {
        // The byte order mark lets spreadsheet programs recognise the file as UTF-8. leaveOpen
        // leaves the stream to the caller, which still owns it after the writer is disposed.
        using var writer = new StreamWriter(output, new UTF8Encoding(true), bufferSize: 4096, leaveOpen: true);
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            NewLine = "\r\n",
            ShouldQuote = CsvQuoting.Needed
        };
        using var csv = new CsvWriter(writer, config);
        foreach (string header in new[] { "term", "definition", "shortName", "link" }) csv.WriteField(header);
        csv.NextRecord();
        foreach (GlossaryTerm term in terms)
        {
            // Every cell is protected, so a spreadsheet program never runs a cell as a formula.
            csv.WriteField(Protect(term.Term));
            csv.WriteField(Protect(term.Definition));
            csv.WriteField(Protect(term.ShortName ?? string.Empty));
            csv.WriteField(Protect(term.Link ?? string.Empty));
            csv.NextRecord();
        }
    }

    public static GlossaryImportResult Read(Stream input)
    {
        var result = new GlossaryImportResult();
        // The size is checked only when the stream can report its length. A non-seekable stream is
        // read without this limit.
        if (input.CanSeek && input.Length > MaxBytes) { result.FatalError = "The file is too large."; return result; }
        try
        {
            using var reader = new StreamReader(input, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 4096, leaveOpen: true);
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                // The default is to throw at the first bad row. A report keeps going and says where.
                BadDataFound = null, MissingFieldFound = null, HeaderValidated = null,
                // A spreadsheet exported with semicolons or tabs is a glossary as well as a comma one.
                DetectDelimiter = true
            };
            using var csv = new CsvReader(reader, config);
            if (!csv.Read() || !csv.ReadHeader() || csv.HeaderRecord is null) { result.FatalError = "The file is empty."; return result; }

            // Header names are normalised before lookup, so "Short_Name" and "short name" both
            // become "shortname". When two headers normalise to the same key, the leftmost column
            // wins.
            var columns = csv.HeaderRecord
                .Select((h, i) => (Key: h.Trim().ToLowerInvariant().Replace(" ", string.Empty).Replace("_", string.Empty), Index: i))
                .GroupBy(x => x.Key)
                .ToDictionary(g => g.Key, g => g.First().Index);
            if (!columns.ContainsKey("term") || !columns.ContainsKey("definition"))
            { result.FatalError = "The file needs the columns 'term' and 'definition' (found: " + string.Join(", ", csv.HeaderRecord) + ")."; return result; }
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            while (csv.Read())
            {
                // This is the file's physical row, with the header as row 1, so the report matches
                // what a spreadsheet program shows.
                int row = csv.Parser.Row;
                // The limit is checked before the row is parsed and counts accepted terms only.
                // Rows rejected with errors do not use up the limit.
                if (result.Terms.Count >= MaxTerms)
                { result.Errors.Add(new GlossaryRowError(row, $"More than {MaxTerms} terms; the rest was ignored.")); break; }

                string term = Cell("term"), definition = Cell("definition"), link = Cell("link");
                // A row with no term, definition or short name is skipped without an error, so
                // trailing blank lines don't show up in the report. A row with only a link is
                // skipped the same way.
                if (term.Length == 0 && definition.Length == 0 && Cell("shortname").Length == 0) continue;
                if (term.Length == 0) { result.Errors.Add(new GlossaryRowError(row, "The term is empty.")); continue; }
                if (definition.Length == 0) { result.Errors.Add(new GlossaryRowError(row, $"'{term}' has no definition.")); continue; }
                if (term.Length > MaxTermLength) { result.Errors.Add(new GlossaryRowError(row, $"The term is longer than {MaxTermLength} characters.")); continue; }
                if (definition.Length > MaxDefinitionLength) { result.Errors.Add(new GlossaryRowError(row, $"The definition of '{term}' is longer than {MaxDefinitionLength} characters.")); continue; }
                if (link.Length > 0 && !IsSafeLink(link)) { result.Errors.Add(new GlossaryRowError(row, $"The link of '{term}' is not an http, https, mailto or relative link.")); continue; }
                // A repeated term is reported rather than silently dropped or merged: only the
                // coordinator can tell a real entry from an accidental repeat.
                if (!seen.Add(term)) { result.Errors.Add(new GlossaryRowError(row, $"'{term}' appears more than once.")); continue; }
                string shortName = Cell("shortname");
                result.Terms.Add(new GlossaryTerm { Term = term, Definition = definition, ShortName = shortName.Length > 0 ? shortName : null, Link = link.Length > 0 ? link : null });
            }
            // An absent column, or a row shorter than the header, gives an empty cell. Cells are
            // trimmed before the apostrophe is removed.
            string Cell(string name) => columns.TryGetValue(name, out int i) && i < csv.Parser.Count ? Unprotect((csv.GetField(i) ?? string.Empty).Trim()) : string.Empty;
        }
        catch (CsvHelperException ex) { result.FatalError = "The file could not be read: " + ex.Message; }
        catch (DecoderFallbackException) { result.FatalError = "The file is not valid UTF-8 text."; }
        return result;
    }

    /// <summary>
    /// Formula protection against CSV injection: a cell that starts with a tab, CR, '+', '-', '='
    /// or '@' gets a leading apostrophe. Unprotect removes it again when the file is read back.
    /// </summary>
    private static string Protect(string s) => s.Length > 0 && s[0] is '\t' or '\r' or '+' or '-' or '=' or '@' ? "'" + s : s;

    /// <summary>
    /// The apostrophe is removed only when it precedes a protected character. A term that really
    /// starts with an apostrophe, such as "'tis", therefore survives a round trip, while "'=SUM"
    /// reads back as "=SUM".
    /// </summary>
    private static string Unprotect(string s) => s.Length > 1 && s[0] == '\'' && s[1] is '\t' or '\r' or '+' or '-' or '=' or '@' ? s[1..] : s;

    /// <summary>
    /// A link for the glossary marker. http, https and mailto links are accepted, as is anything
    /// without a colon. A link with a colon is only accepted when a slash, ? or # comes before it,
    /// i.e. it is a relative path and not an unknown scheme.
    /// </summary>
    public static bool IsSafeLink(string link)
    {
        string l = link.Trim();
        if (l.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || l.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || l.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) return true;
        int colon = l.IndexOf(':');
        if (colon < 0) return true;
        // Examples: "docs/a:b" is accepted because the slash at index 4 comes before the colon at
        // 6. "javascript:x" is rejected because it has no slash, ? or # before its colon.
        int stop = l.IndexOfAny(new[] { '/', '?', '#' });
        return stop >= 0 && stop < colon;
    }

    /// <summary>
    /// The file becomes the project's glossary, undoably. Replace swaps the whole list; any other
    /// mode keeps the project's terms and adds the imported ones it does not have yet.
    /// </summary>
    public static IModelCommand CreateImportCommand(Project project, IReadOnlyList<GlossaryTerm> imported, GlossaryMergeMode mode)
    {
        var list = project.Glossary;
        // This snapshot is what undo restores. Apply refills the same list instance, so anything
        // holding project.Glossary sees the change.
        var before = list.ToList();
        // When merging, an existing term wins over an imported one with the same term in any
        // casing. Existing terms keep their order, and new ones are appended in file order.
        var after = mode == GlossaryMergeMode.Replace ? imported.ToList() : before.Concat(imported.Where(t => !before.Any(existing => string.Equals(existing.Term, t.Term, StringComparison.OrdinalIgnoreCase)))).ToList();
        void Apply(IEnumerable<GlossaryTerm> items) { list.Clear(); foreach (var t in items) list.Add(t); }
        return new DelegateCommand(mode == GlossaryMergeMode.Replace ? "Replace glossary" : "Import glossary terms", () => Apply(after), () => Apply(before));
    }
}

/// <summary>How an imported glossary file meets the project's glossary.</summary>
public enum GlossaryMergeMode
{
    /// <summary>Keep the project's terms and add the new ones.</summary>
    Merge,
    /// <summary>The file's terms replace the glossary.</summary>
    Replace,
}

/// <summary>The outcome of reading a glossary file.</summary>
public enum GlossaryImportStatus
{
    Success,
    /// <summary>Readable, but some rows had errors.</summary>
    BadData,
    /// <summary>The file could not be used at all.</summary>
    Failed,
}
