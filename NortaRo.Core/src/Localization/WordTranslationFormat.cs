/*
 * Exports a translation document as a Word file: a bold title, an instruction paragraph and a
 * bordered table with one row per unit. Source and target pass through InlineMarkup as [[n]] and
 * [[br]] tokens. Read opens the first table in the body, skips its first row and rebuilds units
 * from the cells, converting the tokens back. It applies the same id, duplicate and row-count
 * rules as the CSV reader. The status words come from the CSV format's StateName and go back
 * through its ParseState, so both formats share one vocabulary.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace NortaRo.Core.Localization;

using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

/// <summary>Word table (.docx): one row per unit with the columns ID, Where, Source, Translation and
/// Status. Inline formatting and paragraph breaks travel as [[n]]...[[/n]] and [[br]] tokens.</summary>
public sealed class WordTranslationFormat : ITranslationFormat
{
    public string Id => "docx";
    public string DisplayName => "Word table (.docx)";
    public string FileExtension => ".docx";
    public bool CanRead => true;

    public void Write(TranslationDocument document, Stream output)
    {
        ArgumentNullException.ThrowIfNull(document);
        // With autoSave set to true, the package parts are written out when the document is
        // disposed at the end of Write.
        using var word = WordprocessingDocument.Create(output, WordprocessingDocumentType.Document, true);
        var main = word.AddMainDocumentPart();
        var body = new Body();
        main.Document = new Document(body);
        body.Append(new Paragraph(new Run(new Text("Translation " + document.SourceLanguage + " to " + document.TargetLanguage))
        {
            RunProperties = new RunProperties(new Bold()),
        }));
        body.Append(new Paragraph(new Run(new Text("Fill in the Translation column. Keep tokens such as [[1]]...[[/1]] (formatting) and [[br]] (paragraph break); move them to where they belong in your translation."))));
        // Every outer and inner border is a single line of size 4, measured in eighths of a point.
        var table = new Table(new TableProperties(new TableBorders(
            new TopBorder { Val = BorderValues.Single, Size = 4U },
            new BottomBorder { Val = BorderValues.Single, Size = 4U },
            new LeftBorder { Val = BorderValues.Single, Size = 4U },
            new RightBorder { Val = BorderValues.Single, Size = 4U },
            new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4U },
            new InsideVerticalBorder { Val = BorderValues.Single, Size = 4U })));
        // Read treats the table's first row as this header and skips it.
        table.Append(Row(true, "ID", "Where", "Source", "Translation", "Status"));
        foreach (var u in document.Units)
            table.Append(Row(false, u.Id, u.Note ?? string.Empty, ToTokens(u.Source), ToTokens(u.Target), CsvTranslationFormat.StateName(u.State)));
        body.Append(table);
    }

    public TranslationDocument Read(Stream input)
    {
        ArgumentNullException.ThrowIfNull(input);
        TranslationLimits.CheckSize(input);
        var doc = new TranslationDocument();
        try
        {
            // The package is opened read-only.
            using var word = WordprocessingDocument.Open(input, false);
            // Only the first table directly in the body is read; the title and instruction
            // paragraphs are ignored.
            var table = word.MainDocumentPart?.Document?.Body?.Elements<Table>().FirstOrDefault();
            if (table is null)
                throw new TranslationFormatException("The Word file contains no translation table.");
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var row in table.Elements<TableRow>().Skip(1))
            {
                if (doc.Units.Count >= 200000)
                {
                    doc.Warnings.Add("Only the first " + 200000 + " rows were read.");
                    break;
                }
                // The Where cell is kept exactly as written, so trimming applies only to the id.
                var cells = row.Elements<TableCell>().Select(CellText).ToList();
                // The Status cell is optional, but the ID, Where, Source and Translation cells
                // must all be present.
                if (cells.Count < 4) { doc.Warnings.Add("A row with fewer than four cells was skipped."); continue; }
                var id = cells[0].Trim();
                if (id.Length == 0 || !seen.Add(id))
                {
                    doc.Warnings.Add(id.Length == 0 ? "A row without an id was skipped." : "Duplicate id '" + id + "' skipped.");
                    continue;
                }
                var target = FromTokens(cells[3]);
                // Without a status cell, the state depends only on the target, which matches
                // ParseState for an empty word.
                var state = cells.Count > 4
                    ? CsvTranslationFormat.ParseState(cells[4], target)
                    : target.Length == 0 ? TranslationState.Initial : TranslationState.Translated;
                doc.Units.Add(new TranslationUnit(id, FromTokens(cells[2]), target, state, cells[1].Length > 0 ? cells[1] : null));
            }
        }
        catch (TranslationFormatException) { throw; }
        catch (Exception exception) when (exception is OpenXmlPackageException or InvalidDataException or FileFormatException
                                              or IOException or System.Xml.XmlException or InvalidOperationException or ArgumentException)
        {
            // Package, ZIP and XML failures surface as one format error that keeps the original
            // exception as its cause.
            throw new TranslationFormatException("The file is not a readable Word document: " + exception.Message, exception);
        }
        return doc;
    }

    /// <summary>One table row; each line of a cell value becomes its own paragraph, bold for the header.</summary>
    private static TableRow Row(bool header, params string[] cells)
    {
        var row = new TableRow();
        foreach (var value in cells)
        {
            // "a\r\nb" becomes two paragraphs, "a" and "b", and CellText joins them back as
            // "a\nb".
            var paragraphs = value.Replace("\r\n", "\n").Split('\n').Select(line =>
            {
                // Preserve keeps leading and trailing spaces of each line in the Word XML.
                var run = new Run(new Text(XmlSafeText.Clean(line)) { Space = SpaceProcessingModeValues.Preserve });
                if (header) run.RunProperties = new RunProperties(new Bold());
                return new Paragraph(run);
            });
            row.Append(new TableCell(paragraphs));
        }
        return row;
    }

    /// <summary>
    /// The text of every run in a paragraph is concatenated, so a translator's extra formatting
    /// splits nothing apart.
    /// </summary>
    private static string CellText(TableCell cell)
        => string.Join("\n", cell.Elements<Paragraph>().Select(p => string.Concat(p.Descendants<Text>().Select(t => t.Text))));

    internal static string ToTokens(string markup) => InlineMarkup.ToTokens(markup);

    internal static string FromTokens(string text) => InlineMarkup.FromTokens(text);
}
