using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NortaRo.Core.Model;

namespace NortaRo.Core.Import;

/// <summary>
/// Question files other than QTI: GIFT and Aiken (written from a bank, read into rows), and the
/// CSV / XLSX spreadsheets the import template describes. Every reader yields a
/// <see cref="Table"/> for <see cref="ColumnMapping"/> and <see cref="QuestionImporter"/>.
/// </summary>
public static class QuestionTextFormats
{
    /// <summary>The columns of the rows read from GIFT, Aiken and QTI: type, question, correct,
    /// feedback, tolerance, then the answers.</summary>
    public static IReadOnlyList<string> Headers { get; } =
        new[] { "Type", "Question", "Correct", "Correct feedback", "Incorrect feedback", "Tolerance" }
            .Concat(Enumerable.Range(1, QuestionImporter.MaxAnswers).Select(i => "Answer " + i.ToString(CultureInfo.InvariantCulture)))
            .ToArray();

    private const int FirstAnswer = 6;

    // ---------------------------------------------------------------- writing

    /// <summary>GIFT text (the format of the common learning platforms) for the questions it can express.</summary>
    public static QuestionTextExport WriteGift(IEnumerable<QuizQuestionObject> questions)
    {
        var sb = new StringBuilder();
        var skipped = new List<string>();
        var written = 0;
        foreach (var q in questions)
        {
            var answer = GiftAnswer(q);
            if (answer is null) { skipped.Add(Describe(q)); continue; }
            if (written > 0) sb.Append('\n');
            if (!string.IsNullOrWhiteSpace(q.Name)) sb.Append("::").Append(GiftEscape(q.Name.Trim())).Append("::");
            sb.Append(GiftEscape(q.Prompt ?? string.Empty)).Append(' ').Append(answer).Append('\n');
            written++;
        }
        return new QuestionTextExport(sb.ToString(), written, skipped);
    }

    private static string? GiftAnswer(QuizQuestionObject q)
    {
        string Fb(string? text) => string.IsNullOrWhiteSpace(text) ? string.Empty : "#" + GiftEscape(text.Trim());
        string Num(double v) => v.ToString("0.##########", CultureInfo.InvariantCulture);
        switch (q.QuestionType)
        {
            case QuestionType.TrueFalse:
                if (q.Choices.FirstOrDefault(c => c.IsCorrect) is not { } right) return null;
                var isTrue = right.Text.Trim().Equals("True", StringComparison.OrdinalIgnoreCase);
                // GIFT gives true/false the feedback for a wrong answer first.
                return "{" + (isTrue ? "TRUE" : "FALSE") + Fb(q.IncorrectFeedback) + Fb(q.CorrectFeedback) + "}";
            case QuestionType.MultipleChoice:
                if (q.Choices.Count < 2 || q.Choices.Count(c => c.IsCorrect) != 1) return null;
                return "{" + string.Concat(q.Choices.Select(c => (c.IsCorrect ? " =" : " ~") + GiftEscape(c.Text)
                    + Fb(c.IsCorrect ? q.CorrectFeedback : q.IncorrectFeedback))) + " }";
            case QuestionType.MultipleResponse:
                var right2 = q.Choices.Count(c => c.IsCorrect);
                if (q.Choices.Count < 2 || right2 == 0) return null;
                var wrong = q.Choices.Count - right2;
                string Weight(bool correct) => correct
                    ? Percent(100.0 / right2)
                    : wrong == 0 ? "0" : "-" + Percent(100.0 / wrong);
                return "{" + string.Concat(q.Choices.Select(c => " ~%" + Weight(c.IsCorrect) + "%" + GiftEscape(c.Text))) + " }";
            case QuestionType.FillIn:
            case QuestionType.ShortAnswer when q.AcceptedAnswers.Count > 0:
                if (q.AcceptedAnswers.Count == 0) return null;
                return "{" + string.Concat(q.AcceptedAnswers.Select(a => " =" + GiftEscape(a))) + Fb(q.CorrectFeedback) + " }";
            case QuestionType.Numeric:
                if (q.Spec is not { Comparison: NumericComparison.Equal } ns) return null;
                return "{#" + Num(ns.NumberValue) + (ns.NumberTolerance > 0 ? ":" + Num(ns.NumberTolerance) : string.Empty) + "}";
            case QuestionType.MatchingDragDrop:
            case QuestionType.MatchingDropDown:
                if (q.Spec is not { Pairs.Count: >= 2 } m) return null;
                return "{" + string.Concat(m.Pairs.Select(p => " =" + GiftEscape(p.Prompt) + " -> " + GiftEscape(p.Answer))) + " }";
            case QuestionType.ShortAnswer:
            case QuestionType.Essay:
                return "{}";
            default:
                return null;
        }
    }

    private static string Percent(double v) => Math.Round(v, 5).ToString("0.#####", CultureInfo.InvariantCulture);

    /// <summary>Aiken text: single-answer questions with lettered options and an ANSWER line.</summary>
    public static QuestionTextExport WriteAiken(IEnumerable<QuizQuestionObject> questions)
    {
        var sb = new StringBuilder();
        var skipped = new List<string>();
        var written = 0;
        foreach (var q in questions)
        {
            var fits = q.QuestionType is QuestionType.MultipleChoice or QuestionType.TrueFalse
                && q.Choices.Count is >= 2 and <= 26 && q.Choices.Count(c => c.IsCorrect) == 1
                && !string.IsNullOrWhiteSpace(q.Prompt);
            if (!fits) { skipped.Add(Describe(q)); continue; }
            if (written > 0) sb.Append('\n');
            sb.Append(OneLine(q.Prompt)).Append('\n');
            for (var i = 0; i < q.Choices.Count; i++)
                sb.Append((char)('A' + i)).Append(". ").Append(OneLine(q.Choices[i].Text)).Append('\n');
            sb.Append("ANSWER: ").Append((char)('A' + q.Choices.IndexOf(q.Choices.First(c => c.IsCorrect)))).Append('\n');
            written++;
        }
        return new QuestionTextExport(sb.ToString(), written, skipped);
    }

    private static string Describe(QuizQuestionObject q) => q.Name + " (" + QuestionTypes.Info(q.QuestionType).Name + ")";

    private static string OneLine(string? s) => Regex.Replace(s ?? string.Empty, @"\s*[\r\n]+\s*", " ").Trim();

    private static string GiftEscape(string s)
    {
        var sb = new StringBuilder(s.Length);
        foreach (var ch in s.Replace("\r\n", "\n"))
        {
            if (ch is '~' or '=' or '#' or '{' or '}' or ':' or '\\') sb.Append('\\');
            sb.Append(ch == '\n' ? ' ' : ch);
        }
        return sb.ToString();
    }

    // ---------------------------------------------------------------- reading

    /// <summary>Rows from a question file, chosen by its extension: .gift, .txt (Aiken), .csv, .xlsx.</summary>
    public static Table Read(string path, TabularLimits? limits = null)
    {
        limits ??= TabularLimits.Default;
        var info = new FileInfo(path);
        if (!info.Exists) throw new ImportException("The file does not exist.");
        if (info.Length > limits.MaxBytes) throw new ImportException("The file is larger than the supported limit.");
        using var stream = File.OpenRead(path);
        return Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".gift" => ReadGift(ReadText(stream), limits),
            ".txt" => ReadAiken(ReadText(stream), limits),
            ".csv" => ReadCsv(stream, limits),
            ".xlsx" => ReadXlsx(stream, limits),
            _ => throw new ImportException("Use a .csv, .xlsx, .gift or Aiken .txt file."),
        };
    }

    private static string ReadText(Stream s)
    {
        using var reader = new StreamReader(s, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, leaveOpen: true);
        return reader.ReadToEnd();
    }

    /// <summary>A CSV file (comma or semicolon separated): its first row is the header.</summary>
    public static Table ReadCsv(Stream stream, TabularLimits? limits = null)
    {
        limits ??= TabularLimits.Default;
        var text = ReadText(stream);
        var firstLine = text.Split('\n', 2)[0];
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = firstLine.Count(c => c == ';') > firstLine.Count(c => c == ',') ? ";" : ",",
            BadDataFound = null,
            MissingFieldFound = null,
            DetectColumnCountChanges = false,
        };
        var rows = new List<string[]>();
        try
        {
            using var parser = new CsvParser(new StringReader(text), config);
            while (parser.Read())
            {
                if (rows.Count > limits.MaxRows) break;
                rows.Add(parser.Record ?? []);
            }
        }
        catch (CsvHelperException ex) { throw new ImportException("The file could not be read: " + ex.Message, ex); }
        return Build(rows, limits);
    }

    /// <summary>The first worksheet of an XLSX workbook: its first row is the header.</summary>
    public static Table ReadXlsx(Stream stream, TabularLimits? limits = null)
    {
        limits ??= TabularLimits.Default;
        var rows = new List<string[]>();
        try
        {
            using var doc = SpreadsheetDocument.Open(stream, false);
            var wb = doc.WorkbookPart ?? throw new ImportException("The workbook has no sheets.");
            var first = wb.Workbook.Sheets?.Elements<Sheet>().FirstOrDefault() ?? throw new ImportException("The workbook has no sheets.");
            var sheet = (WorksheetPart)wb.GetPartById(first.Id!);
            var shared = wb.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(i => i.InnerText).ToList() ?? [];
            foreach (var row in sheet.Worksheet.Descendants<Row>())
            {
                if (rows.Count > limits.MaxRows) break;
                var cells = new List<string>();
                foreach (var cell in row.Elements<Cell>())
                {
                    var col = ColumnIndex(cell.CellReference?.Value) ?? cells.Count;
                    if (col >= limits.MaxColumns) continue;
                    while (cells.Count < col) cells.Add(string.Empty);
                    cells.Add(CellText(cell, shared));
                }
                // Rows keep their sheet position, so a blank row still counts.
                var index = (int)(row.RowIndex?.Value ?? (uint)(rows.Count + 1)) - 1;
                while (rows.Count < index && rows.Count <= limits.MaxRows) rows.Add([]);
                rows.Add(cells.ToArray());
            }
        }
        catch (Exception ex) when (ex is DocumentFormat.OpenXml.Packaging.OpenXmlPackageException or InvalidDataException or System.Xml.XmlException
                                       or FileFormatException)
        {
            throw new ImportException("The file is not a valid Excel workbook.", ex);
        }
        return Build(rows, limits);
    }

    private static int? ColumnIndex(string? reference)
    {
        if (string.IsNullOrEmpty(reference)) return null;
        var n = 0;
        foreach (var ch in reference)
        {
            if (!char.IsAsciiLetter(ch)) break;
            n = n * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
        }
        return n == 0 ? null : n - 1;
    }

    private static string CellText(Cell cell, List<string> shared)
    {
        var raw = cell.CellValue?.Text ?? cell.InnerText;
        if (cell.DataType?.Value == CellValues.SharedString)
            return int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) && i >= 0 && i < shared.Count ? shared[i] : string.Empty;
        if (cell.DataType?.Value == CellValues.InlineString) return cell.InlineString?.InnerText ?? string.Empty;
        if (cell.DataType?.Value == CellValues.Boolean) return raw == "1" ? "True" : "False";
        return raw ?? string.Empty;
    }

    /// <summary>Header plus data rows; blank rows are left out, cells are trimmed and capped.</summary>
    private static Table Build(List<string[]> rows, TabularLimits limits)
    {
        if (rows.Count == 0) throw new ImportException("The file is empty.");
        var headers = rows[0].Take(limits.MaxColumns).Select(h => h.Trim()).ToArray();
        var table = new Table { Headers = headers };
        for (var i = 1; i < rows.Count; i++)
        {
            if (table.Rows.Count >= limits.MaxRows) { table.Warnings.Add($"Only the first {limits.MaxRows} rows are read."); break; }
            var cells = rows[i].Take(limits.MaxColumns).Select(c => Cap(c.Trim(), limits)).ToArray();
            if (cells.All(c => c.Length == 0)) continue;
            table.Rows.Add(cells);
            table.RowNumbers.Add(i + 1);
        }
        return table;
    }

    private static string Cap(string s, TabularLimits limits) => s.Length > limits.MaxCellChars ? s[..limits.MaxCellChars] : s;

    private static string[] NewRow() => Enumerable.Repeat(string.Empty, Headers.Count).ToArray();

    private static void Answers(string[] row, IEnumerable<string> answers, Table table, string title)
    {
        var i = 0;
        foreach (var a in answers)
        {
            if (i >= QuestionImporter.MaxAnswers) { table.Warnings.Add($"{title}: only the first {QuestionImporter.MaxAnswers} answers are read."); return; }
            row[FirstAnswer + i++] = a;
        }
    }

    private static void Add(Table table, string[] row, int number, TabularLimits limits)
    {
        if (table.Rows.Count >= limits.MaxRows)
        {
            var w = $"Only the first {limits.MaxRows} questions are read.";
            if (!table.Warnings.Contains(w)) table.Warnings.Add(w);
            return;
        }
        for (var i = 0; i < row.Length; i++) row[i] = Cap(row[i], limits);
        table.Rows.Add(row);
        table.RowNumbers.Add(number);
    }

    /// <summary>
    /// Aiken questions: a question line, options "A." / "A)", then "ANSWER: X"; questions are
    /// separated by the ANSWER line (blank lines are optional).
    /// </summary>
    public static Table ReadAiken(string text, TabularLimits? limits = null)
    {
        limits ??= TabularLimits.Default;
        var table = new Table { Headers = Headers };
        var option = new Regex(@"^([A-Z])[\.\)]\s+(.*)$");
        var answer = new Regex(@"^ANSWER\s*:\s*([A-Z])\s*$", RegexOptions.IgnoreCase);
        var prompt = new List<string>();
        var options = new List<(char Letter, string Text)>();
        var number = 0;
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0) continue;
            if (answer.Match(line) is { Success: true } a)
            {
                number++;
                var letter = char.ToUpperInvariant(a.Groups[1].Value[0]);
                if (prompt.Count == 0 || options.Count < 2 || options.All(o => o.Letter != letter))
                    table.Warnings.Add($"Question {number}: needs a question, at least two options and an answer that names one of them; skipped.");
                else
                {
                    var row = NewRow();
                    row[0] = "Multiple choice";
                    row[1] = string.Join(" ", prompt);
                    Answers(row, options.Select(o => (o.Letter == letter ? "*" : string.Empty) + o.Text), table, "Question " + number);
                    Add(table, row, number, limits);
                }
                prompt.Clear();
                options.Clear();
                continue;
            }
            if (option.Match(line) is { Success: true } o && prompt.Count > 0)
                options.Add((o.Groups[1].Value[0], o.Groups[2].Value.Trim()));
            else if (options.Count == 0)
                prompt.Add(line);
            else
                // Text after the options without an ANSWER line continues the last option.
                options[^1] = (options[^1].Letter, options[^1].Text + " " + line);
        }
        if (number == 0) throw new ImportException("The file holds no Aiken questions.");
        if (prompt.Count > 0 || options.Count > 0) table.Warnings.Add("The last question has no ANSWER line; skipped.");
        return table;
    }

    /// <summary>
    /// GIFT questions: "::title:: text {answers}" separated by blank lines; comments start with //.
    /// Multiple choice (=right ~wrong), multiple response (~%50%), true/false, short answer,
    /// numeric (#value:tolerance), matching (=a -> b) and essay ({}) are read.
    /// </summary>
    public static Table ReadGift(string text, TabularLimits? limits = null)
    {
        limits ??= TabularLimits.Default;
        var table = new Table { Headers = Headers };
        var number = 0;
        foreach (var block in GiftBlocks(text))
        {
            number++;
            var row = ParseGift(block, number, table);
            if (row is not null) Add(table, row, number, limits);
        }
        if (number == 0) throw new ImportException("The file holds no GIFT questions.");
        return table;
    }

    /// <summary>The question texts: comment lines dropped, split at blank lines.</summary>
    private static IEnumerable<string> GiftBlocks(string text)
    {
        var current = new StringBuilder();
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.TrimEnd();
            if (line.TrimStart().StartsWith("//", StringComparison.Ordinal)) continue;
            if (line.Trim().Length == 0)
            {
                if (current.Length > 0) { yield return current.ToString(); current.Clear(); }
                continue;
            }
            // A "$CATEGORY:" line sets a category for the following questions; it is not a question.
            if (line.TrimStart().StartsWith("$CATEGORY:", StringComparison.OrdinalIgnoreCase)) continue;
            if (current.Length > 0) current.Append('\n');
            current.Append(line);
        }
        if (current.Length > 0) yield return current.ToString();
    }

    /// <summary>Index of the first unescaped <paramref name="ch"/> at or after <paramref name="from"/>; -1 when none.</summary>
    private static int FindUnescaped(string s, char ch, int from)
    {
        for (var i = from; i < s.Length; i++)
        {
            if (s[i] == '\\') { i++; continue; }
            if (s[i] == ch) return i;
        }
        return -1;
    }

    private static string GiftUnescape(string s)
    {
        var sb = new StringBuilder(s.Length);
        for (var i = 0; i < s.Length; i++)
        {
            if (s[i] == '\\' && i + 1 < s.Length) { sb.Append(s[++i] == 'n' ? '\n' : s[i]); continue; }
            sb.Append(s[i]);
        }
        return Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
    }

    private static string StripFormat(string s) =>
        // A leading [html], [markdown], [plain] or [moodle] marker names the text format.
        Regex.Replace(s, @"^\s*\[(html|markdown|plain|moodle)\]", string.Empty, RegexOptions.IgnoreCase);

    private static string[]? ParseGift(string block, int number, Table table)
    {
        var title = "Question " + number;
        var body = block;
        if (body.StartsWith("::", StringComparison.Ordinal))
        {
            var end = body.IndexOf("::", 2, StringComparison.Ordinal);
            if (end > 0) { title = GiftUnescape(body[2..end]); body = body[(end + 2)..]; }
        }
        var open = FindUnescaped(body, '{', 0);
        if (open < 0) { table.Warnings.Add($"{title}: no answer part {{…}}; skipped (descriptions are not questions)."); return null; }
        var close = FindUnescaped(body, '}', open + 1);
        if (close < 0) { table.Warnings.Add($"{title}: the answer part is not closed; skipped."); return null; }
        var before = StripFormat(body[..open]);
        var after = body[(close + 1)..];
        var answers = body[(open + 1)..close].Trim();
        var row = NewRow();
        // Text after the answers makes a missing-word question; the blank is kept as "___".
        row[1] = GiftUnescape(after.Trim().Length > 0 ? before + " ___ " + after : before);
        if (row[1].Length == 0) row[1] = title;

        // General feedback (####) is not a question field; it is dropped.
        var general = answers.IndexOf("####", StringComparison.Ordinal);
        if (general >= 0) answers = answers[..general].Trim();

        if (answers.Length == 0) { row[0] = "Essay"; return row; }

        if (answers.StartsWith('#'))
        {
            row[0] = "Numeric";
            var spec = answers[1..].Trim();
            // "=" alternatives: the first full-credit answer is used.
            if (spec.StartsWith('=')) spec = spec[1..].Split('=', '~')[0];
            var feedback = FindUnescaped(spec, '#', 0);
            if (feedback >= 0) spec = spec[..feedback];
            spec = spec.Trim();
            var range = spec.Split("..");
            if (range.Length == 2) { row[2] = spec; return row; }
            var parts = spec.Split(':');
            row[2] = parts[0].Trim();
            if (parts.Length > 1) row[5] = parts[1].Trim();
            return row;
        }

        var upper = answers.Split('#')[0].Trim().ToUpperInvariant();
        if (upper is "T" or "TRUE" or "F" or "FALSE")
        {
            row[0] = "True/False";
            row[2] = upper.StartsWith('T') ? "True" : "False";
            var fb = SplitUnescaped(answers, '#');
            if (fb.Count > 1) row[4] = GiftUnescape(fb[1]);
            if (fb.Count > 2) row[3] = GiftUnescape(fb[2]);
            return row;
        }

        // Split into =/~ options at unescaped markers.
        var options = new List<(char Mark, string Text)>();
        var start = -1;
        char mark = ' ';
        for (var i = 0; i <= answers.Length; i++)
        {
            if (i < answers.Length && answers[i] == '\\') { i++; continue; }
            if (i == answers.Length || answers[i] is '=' or '~')
            {
                if (start >= 0) options.Add((mark, answers[start..i]));
                if (i < answers.Length) { mark = answers[i]; start = i + 1; }
            }
        }
        if (options.Count == 0) { table.Warnings.Add($"{title}: the answers could not be read; skipped."); return null; }

        string TextOf(string option, out string? feedback, out double? weight)
        {
            weight = null;
            var o = option.Trim();
            var w = Regex.Match(o, @"^%(-?[0-9]+(\.[0-9]+)?)%");
            if (w.Success)
            {
                weight = double.Parse(w.Groups[1].Value, CultureInfo.InvariantCulture);
                o = o[w.Length..];
            }
            var parts = SplitUnescaped(o, '#');
            feedback = parts.Count > 1 ? GiftUnescape(parts[1]) : null;
            return GiftUnescape(parts[0]);
        }

        // Matching: every option is "=a -> b".
        if (options.All(o => o.Mark == '=' && o.Text.Contains("->", StringComparison.Ordinal)))
        {
            row[0] = "Matching";
            Answers(row, options.Select(o =>
            {
                var arrow = o.Text.IndexOf("->", StringComparison.Ordinal);
                return GiftUnescape(o.Text[..arrow]) + " => " + GiftUnescape(o.Text[(arrow + 2)..]);
            }), table, title);
            return row;
        }

        // Short answer: only "=" options.
        if (options.All(o => o.Mark == '='))
        {
            row[0] = "Fill in the blank";
            var texts = options.Select(o => TextOf(o.Text, out _, out _)).ToList();
            TextOf(options[0].Text, out var first, out _);
            if (first is not null) row[3] = first;
            Answers(row, texts, table, title);
            return row;
        }

        // Multiple choice or multiple response (weights).
        var parsed = options.Select(o =>
        {
            var t = TextOf(o.Text, out var fb, out var weight);
            var correct = o.Mark == '=' || weight > 0;
            return (Text: t, Feedback: fb, Correct: correct, Weighted: weight is not null);
        }).ToList();
        var multiple = parsed.Count(p => p.Correct) > 1 || parsed.Any(p => p.Weighted) && options.All(o => o.Mark == '~');
        row[0] = multiple ? "Multiple response" : "Multiple choice";
        if (parsed.FirstOrDefault(p => p.Correct).Feedback is { } right) row[3] = right;
        if (parsed.FirstOrDefault(p => !p.Correct).Feedback is { } wrong) row[4] = wrong;
        if (!parsed.Any(p => p.Correct)) { table.Warnings.Add($"{title}: no answer is marked correct; skipped."); return null; }
        Answers(row, parsed.Select(p => (p.Correct ? "*" : string.Empty) + p.Text), table, title);
        return row;
    }

    private static List<string> SplitUnescaped(string s, char separator)
    {
        var parts = new List<string>();
        var start = 0;
        for (var i = 0; i < s.Length; i++)
        {
            if (s[i] == '\\') { i++; continue; }
            if (s[i] == separator) { parts.Add(s[start..i]); start = i + 1; }
        }
        parts.Add(s[start..]);
        return parts;
    }
}
