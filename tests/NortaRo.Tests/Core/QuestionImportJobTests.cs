using System.Text;
using NortaRo.Core;
using NortaRo.Core.Import;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 39: questions imported from a spreadsheet into a bank, and the bank exported as
/// GIFT, Aiken and a QTI package that read back as the same questions.</summary>
public sealed class QuestionImportJobTests : CoreTestFiles
{
    /// <summary>
    /// The text is encoded as UTF-8 in memory so the CSV reader gets it as a stream, as it would a
    /// file.
    /// </summary>
    private static Table Csv(string text) => QuestionTextFormats.ReadCsv(new MemoryStream(Encoding.UTF8.GetBytes(text)));

    /// <summary>
    /// Columns are mapped from the header names, so each test's header row decides the mapping.
    /// </summary>
    private static ImportReport Import(Table table) => QuestionImporter.Import(table, ColumnMapping.AutoDetect(table.Headers));

    [Fact]
    public async Task SpreadsheetIntoBankThenGiftAikenAndQtiRoundTrip()
    {
        var path = PathOf("template.csv");
        QuestionImportTemplate.WriteCsv(path);
        Table table;
        using (var file = File.OpenRead(path)) table = QuestionTextFormats.ReadCsv(file);
        var report = Import(table);
        // Every example row in the template must import as a valid question.
        Assert.Equal(QuestionImportTemplate.Examples.Count, report.ValidCount);

        // The starter bank gives Banks[0] to import into.
        using var doc = ProjectDocument.FromProject(Project.CreateNewWithStarterBank());
        var bank = doc.Project.Banks[0];
        doc.Execute(QuestionImportApply.ToBank(bank, report.Questions));
        Assert.Equal(report.ValidCount, bank.AllQuestions().Count);
        var saved = PathOf("bank.cfproj");
        await doc.SaveAsync(saved);

        // The exports are made from the reopened project, so they also check that questions
        // survive a save.
        var questions = (await ProjectDocument.OpenAsync(saved)).Project.Banks[0].AllQuestions();
        var gift = QuestionTextFormats.WriteGift(questions);
        var fromGift = Import(QuestionTextFormats.ReadGift(gift.Text));
        // Each writer reports how many questions it wrote; reading its text back must give that
        // many valid questions.
        Assert.Equal(gift.Written, fromGift.ValidCount);
        var mc = fromGift.Questions.First(q => q.QuestionType == QuestionType.MultipleChoice);
        // The correct choice of the template's multiple-choice example must survive the GIFT round
        // trip.
        Assert.Equal("Paris", mc.Choices.Single(c => c.IsCorrect).Text);

        var aiken = QuestionTextFormats.WriteAiken(questions);
        Assert.Equal(aiken.Written, Import(QuestionTextFormats.ReadAiken(aiken.Text)).ValidCount);
        // Aiken writes fewer questions than the bank holds and lists the ones it skipped.
        Assert.NotEmpty(aiken.Skipped);

        var qti = QtiPackage.Write(questions, bank.Name);
        // zip: true reads the QTI bytes as a zip package.
        Assert.Equal(qti.Written, Import(QtiPackage.Read(new MemoryStream(qti.Zip), zip: true)).ValidCount);
    }

    [Fact]
    public void StarredAnswersAndSemicolonSeparatedFilesAreRead()
    {
        // Semicolons separate the columns and a leading asterisk marks a right answer and is
        // dropped from its text; two marked answers make a multiple-response question.
        var report = Import(Csv("Question;Answer 1;Answer 2;Answer 3\nPick two;*Red;Green;*Blue\n"));
        var q = Assert.Single(report.Questions);
        Assert.Equal(QuestionType.MultipleResponse, q.QuestionType);
        Assert.Equal(["Red", "Blue"], q.Choices.Where(c => c.IsCorrect).Select(c => c.Text));
    }

    [Fact]
    public void BadRowsAreReportedAndTheRestImported()
    {
        // Row 1 is the header, so the "maybe" row is row 3; the Hotspot row fails too, leaving one
        // valid question.
        var report = Import(Csv("Type,Question,Correct\nTrue/False,The sky is blue.,True\nTrue/False,Broken,maybe\nHotspot,Click it,\n"));
        Assert.Equal(1, report.ValidCount);
        Assert.Equal(2, report.ErrorCount);
        Assert.Contains(report.Issues, i => i.Row == 3 && i.Severity == IssueSeverity.Error);
    }

    [Fact]
    public void GiftKindsAreRead()
    {
        // Comment lines are skipped, ::Cap:: names a question, text after # is feedback, and a
        // line with no braces only raises a warning.
        var table = QuestionTextFormats.ReadGift("""
            // a comment
            ::Cap:: Capital of France? {=Paris#Yes ~Rome#No}

            Water boils at 100 C. {T}

            Pi to two places? {#3.14:0.01}

            Match them. {=cat -> meow =dog -> woof}

            Tell us more. {}

            Just a description.
            """);
        var report = Import(table);
        // The description line yields no question, so five types come back in input order.
        Assert.Equal([QuestionType.MultipleChoice, QuestionType.TrueFalse, QuestionType.Numeric, QuestionType.MatchingDragDrop, QuestionType.Essay],
            report.Questions.Select(q => q.QuestionType));
        // Text after # on the right answer becomes the correct feedback.
        Assert.Equal("Yes", report.Questions.First().CorrectFeedback);
        Assert.Contains(table.Warnings, w => w.Contains("no answer part"));
    }

    [Fact]
    public void AikenNeedsAnAnswerThatNamesAnOption()
    {
        // The second question's ANSWER: D names no option, so it is dropped with one warning; text
        // with no question at all throws.
        var table = QuestionTextFormats.ReadAiken("Q1?\nA. one\nB. two\nANSWER: B\n\nQ2?\nA. one\nB. two\nANSWER: D\n");
        Assert.Single(table.Rows);
        Assert.Single(table.Warnings);
        Assert.Throws<ImportException>(() => QuestionTextFormats.ReadAiken("no questions here"));
    }

    [Fact]
    public void UnknownFileTypesAndEmptyFilesAreRefused()
    {
        var path = PathOf("questions.pdf");
        File.WriteAllText(path, "x");
        Assert.Throws<ImportException>(() => QuestionTextFormats.Read(path));
        // An empty CSV throws instead of giving an empty table.
        Assert.Throws<ImportException>(() => Csv(""));
    }
}
