using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace NortaRo.Core.Import;

using Text = DocumentFormat.OpenXml.Spreadsheet.Text;

/// <summary>
/// The import template the course converter offers for bulk question entry: a fixed header row plus
/// example rows per question type, in both CSV and XLSX form so authors who keep their content in a
/// spreadsheet can fill it in without learning the quizzes format.
/// </summary>
public static class QuestionImportTemplate
{
    /// <summary>The recognised columns, in template order.</summary>
    public static readonly string[] Headers = ["Type", "Question", "Answer 1", "Answer 2", "Answer 3", "Answer 4",
        "Answer 5", "Answer 6", "Correct", "Correct feedback", "Incorrect feedback", "Points", "Attempts", "Shuffle", "Tolerance"];

    /// <summary>One worked row per question type.</summary>
    public static IReadOnlyList<string[]> Examples { get; } =
    [
        // type, question, answer1..6, correct, correct feedback, incorrect feedback, points, attempts, shuffle, tolerance
        Row("Multiple choice", "What is the capital of France?", "Paris", "Rome", "Madrid", "Berlin", "", "", "1", "Correct!", "Not quite.", "10", "1", "yes", ""),
        Row("Multiple response", "Which of these are primary colors?", "Red", "Green", "Yellow", "Orange", "", "", "1; 3", "", "", "10", "2", "yes", ""),
        Row("True/False", "The Earth orbits the Sun.", "", "", "", "", "", "", "True", "", "", "5", "1", "", ""),
        Row("Fill in the blank", "The chemical symbol for water is ___.", "H2O", "h2o", "", "", "", "", "", "", "", "10", "2", "", ""),
        Row("Numeric", "How many days are in a leap year?", "", "", "", "", "", "", "366", "", "", "10", "1", "", "0"),
        Row("Matching", "Match each country with its capital.", "France => Paris", "Italy => Rome", "Spain => Madrid", "", "", "", "", "", "", "10", "1", "yes", ""),
        Row("Sequence", "Put the steps in order.", "Plan", "Build", "Test", "Ship", "", "", "", "", "", "10", "1", "yes", ""),
        Row("Word bank", "The capital of France is [[Paris]] and of Italy is [[Rome]].", "Berlin", "Madrid", "", "", "", "", "", "", "", "10", "1", "", ""),
        Row("Pick one (survey)", "How did you hear about us?", "Search", "Friend", "Advert", "", "", "", "", "", "", "", "", "", ""),
        Row("Short answer", "What did you like most about the course?", "", "", "", "", "", "", "", "", "", "", "", "", ""),
    ];

    /// <summary>Notes shown on the template's second sheet, so the spreadsheet stands alone.</summary>
    public static IReadOnlyList<string> Instructions { get; } =
    [
        "One row per question. Keep the header row. Columns can be reordered or renamed; the importer lets you map them.",
        "Type: Multiple choice, Multiple response, True/False, Fill in the blank, Numeric, Matching, Sequence, Word bank, Pick one (survey), Pick many (survey), Short answer, Essay.",
        "Answer 1..n: choices, accepted answers (fill in), pairs written 'prompt => answer' (matching), items in the correct order (sequence), or extra distractor words (word bank).",
        "Correct: the number (1 = first answer), letter (A) or exact text of the correct answer; separate several with ';'. Or start the correct answer with '*'. True/False: True or False. Numeric: a number or a range such as 10..20.",
        "Points, Attempts (0 = unlimited), Shuffle (yes/no) and Tolerance (numeric only) are optional.",
        "Hotspot, freeform drag and drop and Likert questions cannot be imported from a spreadsheet.",
    ];

    /// <summary>
    /// Gives each example a terse call site. Every row is expected to have one cell per entry in
    /// Headers, in the same order.
    /// </summary>
    private static string[] Row(params string[] cells) => cells;

    /// <summary>Writes the template as CSV (UTF-8, header plus one example per question type).</summary>
    public static void WriteCsv(string path)
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", Headers.Select(Csv)));
        foreach (var row in Examples)
            sb.AppendLine(string.Join(",", row.Select(Csv)));
        // Lines end with Environment.NewLine, so the line endings depend on the platform.
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true)); // BOM so Excel reads it as UTF-8
    }

    /// <summary>
    /// Fields holding a comma, double quote or line break are quoted, with inner quotes doubled as
    /// the CSV convention requires. For example, a"b becomes "a""b" only when a comma or line break
    /// is also present; otherwise it stays as written.
    /// </summary>
    private static string Csv(string s) => s.IndexOfAny([',', '"', '\n', '\r']) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// Writes the template as an XLSX workbook: the header plus example rows on Questions, the
    /// notes on Instructions. Plain OpenXML (no Excel dependency), text cells throughout.
    /// </summary>
    public static void WriteXlsx(string path)
    {
        using var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var wb = doc.AddWorkbookPart();
        wb.Workbook = new Workbook();
        var sheets = wb.Workbook.AppendChild(new Sheets());
        // The header is prepended to the example rows so that it lands on row 1 and the first
        // example on row 2.
        AddSheet(wb, sheets, 1, "Questions", new[] { Headers }.Concat(Examples).ToList());
        // Each note becomes a one-cell row, so the notes stack down column A.
        AddSheet(wb, sheets, 2, "Instructions", Instructions.Select(i => new[] { i }).ToList());
        // Only the workbook is saved here, because each worksheet saves itself in AddSheet.
        // Disposing the document completes the package.
        wb.Workbook.Save();
    }

    private static void AddSheet(WorkbookPart wb, Sheets sheets, uint id, string name, IReadOnlyList<string[]> rows)
    {
        var ws = wb.AddNewPart<WorksheetPart>();
        var data = new SheetData();
        // Row indices are 1-based, counting up from 1 with no gaps in the order given.
        uint r = 1;
        foreach (var row in rows)
        {
            var xr = new Row { RowIndex = r++ };
            foreach (var cell in row)
                xr.Append(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(cell) { Space = SpaceProcessingModeValues.Preserve }) });
            data.Append(xr);
        }
        ws.Worksheet = new Worksheet(data);
        ws.Worksheet.Save();
        // The sheet entry links to the worksheet part through its relationship id, so the part has
        // to be added first. SheetId must be unique within the workbook, which is why the callers
        // pass 1 and 2.
        sheets.Append(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = id, Name = name });
    }
}
