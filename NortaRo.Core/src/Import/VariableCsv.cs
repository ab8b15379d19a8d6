/*
 * Turns a project's variables into a CSV stream with a fixed header and parses such a CSV back
 * into validated rows, then merges those rows into a project as a single undoable command. Write
 * and Read are independent: Read collects accepted VariableRow objects plus per-row errors or one
 * fatal error, and the caller passes the rows to CreateImportCommand. Empty cells mean "not
 * given", so a merge keeps the existing value there. List defaults travel as JSON string arrays.
 * Text cells that a spreadsheet would take as formulas get an apostrophe prefix on write, and the
 * prefix is removed on read.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using NortaRo.Core.Commands;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using CsvHelper;
using CsvHelper.Configuration;

namespace NortaRo.Core.Import;

/// <summary>
/// How CreateImportCommand treats a row whose name already exists in the project.
/// </summary>
public enum VariableMergeMode
{
    /// <summary>
    /// Existing variables are skipped entirely, and only new names are added.
    /// </summary>
    AddOnly,
    /// <summary>
    /// Existing variables get every column the row gives, and empty cells keep the current value.
    /// </summary>
    AddAndUpdate,
}

/// <summary>Source-generated JSON metadata for the string array of a list cell.</summary>
[System.Text.Json.Serialization.JsonSourceGenerationOptions(PropertyNamingPolicy = System.Text.Json.Serialization.JsonKnownNamingPolicy.Unspecified, WriteIndented = false)]
[System.Text.Json.Serialization.JsonSerializable(typeof(string[]))]
internal sealed partial class VariableCsvJson : System.Text.Json.Serialization.JsonSerializerContext
{
}

/// <summary>
/// The variable CSV: writes a project's variables and reads them back for import.
/// Names are unique within a file.
/// </summary>
public static class VariableCsv
{
    /// <summary>
    /// Counts accepted rows only. Blank rows and rejected rows do not use up the limit.
    /// </summary>
    public const int MaxRows = 5000;
    /// <summary>
    /// 4 × 1024 × 1024 bytes. Checked only when the stream can report its length.
    /// </summary>
    private const long MaxBytes = 4194304L;

    /// <summary>The header row, in column order.</summary>
    public static readonly string[] Columns =
    [
        "name", "type", "default", "access", "persist", "randomStart", "randomFrom",
        "randomTo", "emptyIfZero", "folder", "description", "shared",
    ];

    // ------------------------------------------------------------------
    // Writing
    // ------------------------------------------------------------------

    public static void Write(IEnumerable<Variable> variables, Stream output)
    {
        // N prints up to twelve decimals with an invariant '.', and no trailing zeros: 2.5 gives
        // "2.5" and 3 gives "3".
        static string B(bool v) => v ? "true" : "false";
        static string N(double v) => v.ToString("0.############", CultureInfo.InvariantCulture);

        // Writes a UTF-8 byte order mark, which Read's BOM detection consumes. leaveOpen keeps the
        // caller's stream usable after the writer flushes on dispose.
        using var writer = new StreamWriter(output, new UTF8Encoding(true), bufferSize: 4096, leaveOpen: true);
        using var csv = new CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            ShouldQuote = CsvQuoting.Needed,
            NewLine = "\r\n",
        });

        // The header comes from Columns, so its order must match the field order written below.
        foreach (var c in Columns) csv.WriteField(c);
        csv.NextRecord();

        foreach (var v in variables)
        {
            csv.WriteField(v.Name);
            csv.WriteField(v.Type.ToString());
            // A list default becomes a JSON array such as ["a","b"]. It starts with '[' and needs
            // no formula protection.
            csv.WriteField(v.Type == VariableType.Number ? Protect(v.DefaultValue.ToString())
                : v.Type == VariableType.List ? ListCell(v.DefaultValue)
                : Protect(v.DefaultValue.ToString()));
            csv.WriteField(v.Access.ToString());
            csv.WriteField(B(v.Persist));
            csv.WriteField(B(v.RandomInit));
            csv.WriteField(N(v.RandomMin));
            csv.WriteField(N(v.RandomMax));
            csv.WriteField(B(v.EmptyIfZero));
            csv.WriteField(Protect(v.Folder ?? string.Empty));
            csv.WriteField(Protect(v.Description ?? string.Empty));
            csv.WriteField(B(v.Shared));
            csv.NextRecord();
        }
    }

    // ------------------------------------------------------------------
    // Reading
    // ------------------------------------------------------------------

    public static VariableImportResult Read(Stream input)
    {
        // Each exit path returns this same object, either with FatalError set or with Rows and
        // Errors filled in.
        var result = new VariableImportResult();
        if (input.CanSeek && input.Length > MaxBytes)
        {
            result.FatalError = "The file is too large.";
            return result;
        }

        try
        {
            // The decoder throws on invalid bytes instead of substituting them. The catch below
            // turns that into a fatal error.
            using var reader = new StreamReader(input, new UTF8Encoding(false, true), detectEncodingFromByteOrderMarks: true, bufferSize: 4096, leaveOpen: true);
            // With these callbacks cleared, ragged or short rows do not throw. Missing columns are
            // handled by the count check in Field.
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                BadDataFound = null,
                MissingFieldFound = null,
                HeaderValidated = null,
                DetectDelimiter = true, // ';' too, for locales that write decimals with ','
            });

            // Reading the first record as the header leaves a file with no lines rejected before
            // any column lookup.
            if (!csv.Read() || !csv.ReadHeader() || csv.HeaderRecord is null)
            {
                result.FatalError = "The file is empty.";
                return result;
            }

            // GroupBy, not ToDictionary: GroupBy never throws, and this header is a file's input.
            var columns = csv.HeaderRecord.Select((h, i) => (name: Key(h), index: i))
                .GroupBy(x => x.name)
                .ToDictionary(g => g.Key, g => g.First().index);
            // Matching goes through Key, so a header like " Name " also satisfies this check.
            if (!columns.ContainsKey("name"))
            {
                result.FatalError = string.Concat("The file needs a 'name' column (found: ", string.Join(", ", csv.HeaderRecord), ").");
                return result;
            }

            var seen = new HashSet<string>(StringComparer.Ordinal); // names are case-sensitive here

            while (csv.Read())
            {
                // The parser's row number, used so every error message points at its record.
                int row = csv.Parser.Row;
                // Rows whose cells are all blank are skipped silently and not counted toward
                // MaxRows.
                if (csv.Parser.Record is { } all && all.All(string.IsNullOrWhiteSpace)) continue;

                // Reports the overflow once and stops reading. The rows accepted so far are still
                // returned.
                if (result.Rows.Count >= MaxRows)
                {
                    result.Errors.Add(new VariableRowError(row, $"More than {MaxRows} variables; the rest was ignored."));
                    break;
                }

                // A column absent from the header, or past the end of a short row, gives null. A
                // present but empty cell gives an empty string after trimming.
                string? Field(string column) =>
                    columns.TryGetValue(Key(column), out var i) && i < csv.Parser.Count
                        ? Unprotect((csv.GetField(i) ?? string.Empty).Trim())
                        : null;

                string name = Field("name") ?? string.Empty;
                if (name.Length == 0) { result.Errors.Add(new VariableRowError(row, "The name is empty.")); continue; }
                // A dot is rejected even where IsValidName would allow it.
                if (!Variable.IsValidName(name) || name.Contains('.'))
                    { result.Errors.Add(new VariableRowError(row, string.Concat("'", name, "' is not a valid name (letters, digits and _, not starting with a digit)."))); continue; }
                if (BuiltInVariables.IsBuiltIn(name))
                    { result.Errors.Add(new VariableRowError(row, string.Concat("'", name, "' is a built-in variable."))); continue; }
                // The name is recorded before its other cells are checked. If its first row fails
                // later, a second row with the same name is still reported as a duplicate.
                if (!seen.Add(name))
                    { result.Errors.Add(new VariableRowError(row, string.Concat("'", name, "' appears more than once."))); continue; }

                // Holds only the first bad cell of the row; Parse leaves it alone once set.
                string? problem = null;

                // An empty cell yields null here, which Apply later treats as "keep the existing
                // value".
                var type = Parse(Field("type"), ParseType, "type", ref problem);
                var access = Parse(Field("access"), ParseAccess, "access", ref problem);
                var persist = Parse(Field("persist"), ParseBool, "persist", ref problem);
                var randomStart = Parse(Field("randomStart"), ParseBool, "randomStart", ref problem);
                var emptyIfZero = Parse(Field("emptyIfZero"), ParseBool, "emptyIfZero", ref problem);
                var shared = Parse(Field("shared"), ParseBool, "shared", ref problem);
                var randomFrom = Parse(Field("randomFrom"), ParseNumber, "randomFrom", ref problem);
                var randomTo = Parse(Field("randomTo"), ParseNumber, "randomTo", ref problem);
                string? def = Field("default");

                // The default has to be in its own type when given.
                if (problem == null && type == VariableType.Number && !string.IsNullOrEmpty(def)
                    && ParseNumber(def) is null)
                    problem = string.Concat("the default '", def, "' is not a number");
                // When the type cell is empty, the default is not checked here. ParseValue later
                // turns an unreadable value into 0 or false for the existing type.
                if (problem == null && type == VariableType.TrueFalse && !string.IsNullOrEmpty(def)
                    && ParseBool(def) is null)
                    problem = string.Concat("the default '", def, "' is not true or false");

                if (problem != null)
                    { result.Errors.Add(new VariableRowError(row, $"'{name}': {problem}.")); continue; }

                // An empty default is dropped except for Text, where "" is kept so it can clear
                // the text. A missing default column still gives null.
                result.Rows.Add(new VariableRow(name)
                {
                    Type = type,
                    Default = string.IsNullOrEmpty(def) && type != VariableType.Text ? null : def,
                    Access = access,
                    Persist = persist,
                    RandomInit = randomStart,
                    RandomMin = randomFrom,
                    RandomMax = randomTo,
                    EmptyIfZero = emptyIfZero,
                    Folder = Field("folder"),
                    Description = Field("description"),
                    Shared = shared,
                });
            }
        }
        catch (CsvHelper.CsvHelperException e)
        {
            result.FatalError = string.Concat("The file could not be read: ", e.Message);
        }
        catch (DecoderFallbackException)
        {
            result.FatalError = "The file is not valid UTF-8 text.";
        }

        return result;
    }

    // ------------------------------------------------------------------
    // As a command
    // ------------------------------------------------------------------

    /// <summary>One undoable command for the whole import.</summary>
    public static IModelCommand CreateImportCommand(
        Project project, IReadOnlyList<VariableRow> rows, VariableMergeMode mode,
        out int added, out int updated)
    {
        // Collected in row order, so undo reverses them as one step.
        var commands = new List<IModelCommand>();
        added = updated = 0;

        foreach (var row in rows)
        {
            // The lookup runs against the project as it is now. Rows that add a variable are not
            // inserted until the command runs.
            var existing = project.FindVariable(row.Name);
            if (existing is not null)
            {
                if (mode == VariableMergeMode.AddOnly) continue;

                // Snapshots are taken now. Do and undo replay them, so later edits between runs
                // are overwritten.
                var before = VariableState.Of(existing);
                var after = Apply(before, row);
                // Record equality compares every member, so a row that changes nothing adds no
                // command and is not counted as updated.
                if (after == before) continue;

                // Each closure captures its own loop-scoped existing, before and after, so every
                // command restores the right variable.
                commands.Add(new DelegateCommand($"Update Variable {row.Name}",
                    () => after.ApplyTo(existing), () => before.ApplyTo(existing)));
                updated++;
            }
            else
            {
                // With no type in the row, the type is the enum's default value.
                var fresh = Variable.Create(row.Name, row.Type.GetValueOrDefault());
                // The new variable is fully configured before insertion. Only the insert itself is
                // recorded for undo.
                Apply(VariableState.Of(fresh), row).ApplyTo(fresh);
                commands.Add(new InsertItemCommand<Variable>(project.Variables, fresh, -1, $"Add Variable {fresh.Name}"));
                added++;
            }
        }

        // Returned even when empty, with added and updated both zero.
        return new CompositeCommand("Import Variables", commands);
    }

    /// <summary>All of the variable's settable state; merging changes it through one undo step.</summary>
    private sealed record VariableState(VariableType Type, VarValue Default, VariableAccess Access,
        bool Persist, bool RandomInit, double RandomMin, double RandomMax, bool EmptyIfZero,
        string? Folder, string? Description, bool Shared)
    {
        /// <summary>
        /// Captures every field that ApplyTo writes, in the same order as the record's parameters.
        /// </summary>
        public static VariableState Of(Variable v) => new(v.Type, v.DefaultValue, v.Access, v.Persist, v.RandomInit, v.RandomMin, v.RandomMax, v.EmptyIfZero, v.Folder, v.Description, v.Shared);

        /// <summary>
        /// Writes all eleven fields, including ones the row left unchanged. This makes undo an
        /// exact restore.
        /// </summary>
        public void ApplyTo(Variable v)
        {
            v.Type = Type;
            v.DefaultValue = Default;
            v.Access = Access;
            v.Persist = Persist;
            v.RandomInit = RandomInit;
            v.RandomMin = RandomMin;
            v.RandomMax = RandomMax;
            v.EmptyIfZero = EmptyIfZero;
            v.Folder = Folder;
            v.Description = Description;
            v.Shared = Shared;
        }
    }

    /// <summary>Each column's value when the row has one; the existing one otherwise.</summary>
    private static VariableState Apply(VariableState s, VariableRow r)
    {
        // A type from the row wins, and the default is then coerced to that type.
        var type = r.Type ?? s.Type;
        // Example: changing Number to Text with no default cell converts the old number via
        // ConvertTo. A given default is parsed in the new type.
        var defaultValue = r.Default != null
            ? ParseValue(r.Default, type)
            : s.Default.ConvertTo(type);

        // Folder goes through NormalizeFolder, and an empty description becomes null.
        return s with
        {
            Type = type,
            Default = defaultValue,
            Access = r.Access ?? s.Access,
            Persist = r.Persist ?? s.Persist,
            RandomInit = r.RandomInit ?? s.RandomInit,
            RandomMin = r.RandomMin ?? s.RandomMin,
            RandomMax = r.RandomMax ?? s.RandomMax,
            EmptyIfZero = r.EmptyIfZero ?? s.EmptyIfZero,
            Folder = r.Folder is null ? s.Folder : Variable.NormalizeFolder(r.Folder),
            Description = r.Description is null ? s.Description : r.Description.Length == 0 ? null : r.Description,
            Shared = r.Shared ?? s.Shared,
        };
    }

    /// <summary>
    /// Never fails: "abc" as Number gives 0, and "maybe" as TrueFalse gives false.
    /// </summary>
    public static VarValue ParseValue(string text, VariableType type) => type switch
    {
        VariableType.Number => VarValue.FromNumber(ParseNumber(text) ?? 0),
        VariableType.TrueFalse => VarValue.FromBool(ParseBool(text) ?? false),
        VariableType.List => ParseList(text),
        _ => VarValue.FromText(text),
    };

    /// <summary>A JSON array when the text is one; otherwise the text converted to a list.</summary>
    public static VarValue ParseList(string text)
    {
        // Only the trimmed copy is tested for JSON. The fallback converts the untrimmed original.
        string t = (text ?? string.Empty).Trim();
        if (t.StartsWith('['))
        {
            try
            {
                using var doc = JsonDocument.Parse(t);
                // Non-string elements keep their JSON text, so ["a",1,true] becomes "a", "1",
                // "true". A root that is not an array, or invalid JSON, falls through to text
                // conversion.
                if (doc.RootElement.ValueKind == JsonValueKind.Array)
                    return VarValue.FromList(doc.RootElement.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString()! : e.ToString()));
            }
            catch (JsonException) { }
        }
        return VarValue.FromText(text).ConvertTo(VariableType.List);
    }

    /// <summary>
    /// Uses the source-generated context so serialization needs no runtime reflection metadata.
    /// </summary>
    public static string ListCell(VarValue v) =>
        JsonSerializer.Serialize(v.ListValue.ToArray(), VariableCsvJson.Default.StringArray);

    // ------------------------------------------------------------------
    // Parsing
    // ------------------------------------------------------------------

    private delegate T? Parser<T>(string s) where T : struct;

    /// <summary>
    /// Returns null for a missing or empty cell, meaning "not given". Only a non-empty cell that
    /// fails to parse produces an error.
    /// </summary>
    private static T? Parse<T>(string? cell, Parser<T> parser, string column, ref string? error) where T : struct
    {
        if (string.IsNullOrEmpty(cell)) return null;
        var value = parser(cell);
        if (value is null && error == null) error = "'" + cell + "' is not a valid " + column;
        return value;
    }

    /// <summary>Headers are matched loosely: "Random from", "random_from", "randomfrom" all work.</summary>
    private static string Key(string header) =>
        header.Trim().ToLowerInvariant().Replace(" ", "", StringComparison.Ordinal)
            .Replace("_", "", StringComparison.Ordinal).Replace("-", "", StringComparison.Ordinal);

    /// <summary>
    /// Key plus removing '/' lets "True/False", "true_false" and "TrueFalse" all map to TrueFalse.
    /// </summary>
    private static VariableType? ParseType(string s) => Key(s).Replace("/", "", StringComparison.Ordinal) switch
    {
        "text" or "string" => VariableType.Text,
        "number" or "numeric" => VariableType.Number,
        "bool" or "boolean" or "truefalse" => VariableType.TrueFalse,
        "list" or "array" => VariableType.List,
        _ => null,
    };

    /// <summary>
    /// "Read-only", "read only" and "RO" all become ReadOnly.
    /// </summary>
    private static VariableAccess? ParseAccess(string s) => Key(s).Replace("/", "", StringComparison.Ordinal) switch
    {
        "readwrite" or "rw" => VariableAccess.ReadWrite,
        "readonly" or "ro" => VariableAccess.ReadOnly,
        _ => null,
    };

    /// <summary>
    /// Not passed through Key, so "y e s" or "ye-s" are rejected.
    /// </summary>
    private static bool? ParseBool(string s) => s.Trim().ToLowerInvariant() switch
    {
        "true" or "yes" or "1" or "y" => true,
        "false" or "no" or "0" or "n" => false,
        _ => null,
    };

    /// <summary>
    /// Invariant culture with Float style: "1.5" and "2e3" parse, but "1,5" and "1,000" do not,
    /// even in a ';'-delimited file.
    /// </summary>
    private static double? ParseNumber(string s) =>
        double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

    // ------------------------------------------------------------------
    // Formula injection. A cell starting with - or = is a formula in Excel.
    // ------------------------------------------------------------------

    private static string Protect(string s) =>
        s.Length > 0 && s[0] is '=' or '+' or '-' or '@' or '\t' or '\r' ? "'" + s : s;

    /// <summary>
    /// Removes the apostrophe only when a trigger character follows it. "'=x" reads back as "=x",
    /// while "'hello" stays as it is.
    /// </summary>
    private static string Unprotect(string s) =>
        s.Length > 1 && s[0] == '\'' && s[1] is '=' or '+' or '-' or '@' or '\t' or '\r' ? s[1..] : s;
}
