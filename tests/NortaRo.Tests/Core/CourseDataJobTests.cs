/*
 * Tests course data through the document: variables and glossary terms written to CSV, read back
 * and merged by undoable import commands; accessibility issues found, resolved by their own
 * command and saved; and spelling checked and replaced across the project. Spell tests also show
 * how custom words are shared between the English checker and a dictionary loaded from the scratch
 * folder.
 */
using System.Text;
using NortaRo.Core;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Import;
using NortaRo.Core.Model;
using NortaRo.Core.Text;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 33, 56, 60 and 61: variables and the glossary through CSV, the accessibility
/// check with its fixes, and the spelling check with its replacement.</summary>
public sealed class CourseDataJobTests : CoreTestFiles
{
    [Fact]
    public void VariablesWrittenToCsvAndImportedIntoAnotherCourse()
    {
        var source = Project.CreateNew();
        source.Variables.Add(Variable.Create("Score", VariableType.Number, VarValue.FromNumber(5)));
        // The comma and the quotes inside the value check that CSV quoting survives a write and a
        // read.
        source.Variables.Add(Variable.Create("Name", VariableType.Text, VarValue.FromText("Ana, \"the\" learner")));
        var csv = new MemoryStream();
        VariableCsv.Write(source.Variables, csv);

        using var doc = ProjectDocument.CreateNew();
        doc.Project.Variables.Add(Variable.Create("Score", VariableType.Number, VarValue.FromNumber(1)));
        var read = VariableCsv.Read(new MemoryStream(csv.ToArray()));
        Assert.Null(read.FatalError);
        Assert.Empty(read.Errors);
        // The target already has Score, so the import adds Name and updates Score: one added, one
        // updated.
        doc.Execute(VariableCsv.CreateImportCommand(doc.Project, read.Rows, VariableMergeMode.AddAndUpdate, out var added, out var updated));
        Assert.Equal((1, 1), (added, updated));
        Assert.Equal(source.FindVariable("Name")!.DefaultValue, doc.Project.FindVariable("Name")!.DefaultValue);
        Assert.Equal(source.FindVariable("Score")!.DefaultValue, doc.Project.FindVariable("Score")!.DefaultValue);

        // The import is one command, so a single undo removes Name and returns Score to 1.
        Assert.True(doc.Undo.Undo());
        Assert.Null(doc.Project.FindVariable("Name"));
        Assert.Equal(VarValue.FromNumber(1), doc.Project.FindVariable("Score")!.DefaultValue);
    }

    [Fact]
    public void VariableRowsWithBadNamesAreReportedNotImported()
    {
        // Of the three rows, "1bad" starts with a digit and the second "ok" repeats a name, so
        // both become errors and only the first ok row is kept.
        var text = "name,type,default\nok,number,3\n1bad,text,x\nok,text,again\n";
        var read = VariableCsv.Read(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        Assert.Equal(["ok"], read.Rows.Select(r => r.Name));
        Assert.Equal(2, read.Errors.Count);
    }

    [Fact]
    public void GlossaryRoundTripsThroughCsvAndMergesWithoutDuplicates()
    {
        var p = Project.CreateNew();
        p.Glossary.Add(new GlossaryTerm { Term = "SCORM", Definition = "A packaging standard." });
        var csv = new MemoryStream();
        GlossaryCsv.Write([new GlossaryTerm { Term = "scorm", Definition = "dup" }, new GlossaryTerm { Term = "xAPI", Definition = "Statements." }], csv);
        var read = GlossaryCsv.Read(new MemoryStream(csv.ToArray()));
        Assert.Equal(GlossaryImportStatus.Success, read.Status);

        // Terms match without regard to case, so "scorm" is taken as the existing "SCORM", which
        // keeps its spelling and only xAPI is added.
        var merge = GlossaryCsv.CreateImportCommand(p, read.Terms, GlossaryMergeMode.Merge);
        merge.Execute();
        Assert.Equal(["SCORM", "xAPI"], p.Glossary.Select(t => t.Term));
        merge.Undo();
        // Replace drops the project's terms and takes the file's, so the lowercase spelling now
        // wins.
        GlossaryCsv.CreateImportCommand(p, read.Terms, GlossaryMergeMode.Replace).Execute();
        Assert.Equal(["scorm", "xAPI"], p.Glossary.Select(t => t.Term));

        Assert.False(GlossaryCsv.IsSafeLink("javascript:alert(1)"));
        // A file without the expected columns is rejected as a whole.
        Assert.Equal(GlossaryImportStatus.Failed, GlossaryCsv.Read(new MemoryStream("no,columns\n"u8.ToArray())).Status);
    }

    [Fact]
    public async Task MissingAltTextIsFoundFixedAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        AddPicture(doc);
        // AddPicture places an image with no alt text, which gives exactly one such issue.
        var issue = Assert.Single(AccessibilityChecker.Check(doc.Project), i => i.Rule == A11yRule.MissingAltText);
        Assert.Equal("Alt text", A11yRuleNames.Name(issue.Rule, System.Globalization.CultureInfo.InvariantCulture));
        // The issue supplies a command that sets alt text; running it through Execute puts it in
        // the undo history.
        doc.Execute(issue.Fix!.Create()!);
        Assert.DoesNotContain(AccessibilityChecker.Check(doc.Project), i => i.Rule == A11yRule.MissingAltText);

        var path = PathOf("a11y.cfproj");
        await doc.SaveAsync(path);
        var picture = (await ProjectDocument.OpenAsync(path)).Project.Scenes[0].Slides[0].AllObjects().OfType<ImageObject>().Single();
        Assert.False(string.IsNullOrWhiteSpace(picture.Accessibility.AltText));
    }

    [Fact]
    public void DecorativePicturesAndUnnamedSlidesAreJudgedByTheirRules()
    {
        var p = Project.CreateNew();
        var slide = p.Scenes[0].Slides[0];
        // A picture hidden from screen readers is decorative and needs no alt text.
        slide.BaseLayer.Objects.Add(new ImageObject { Name = "Divider", Accessibility = { HiddenFromScreenReaders = true } });
        // The second slide reuses the first slide's name, and the checker reports a title issue
        // for each of the two.
        p.Scenes[0].Slides.Add(Slide.CreateFixed(slide.Name));
        var issues = AccessibilityChecker.Check(p);
        Assert.DoesNotContain(issues, i => i.Rule == A11yRule.MissingAltText);
        Assert.Equal(2, issues.Count(i => i.Rule == A11yRule.SlideTitle));
    }

    [Fact]
    public void MisspeltWordIsFoundAndReplacedAsOneStep()
    {
        using var doc = ProjectDocument.CreateNew();
        AddText(doc, "Welcome to the corse");
        var checker = new SpellChecker(customPath: null);
        var issue = Assert.Single(ProjectSpellCheck.Scan(doc.Project, checker));
        Assert.Equal("corse", issue.Word);
        // Replace takes the offset and length of the found word and returns one command that
        // changes the text box.
        doc.Execute(issue.Replace(issue.Offset, issue.Word.Length, "course")!);
        Assert.Equal("Welcome to the course", FirstText(doc.Project));
        Assert.Empty(ProjectSpellCheck.Scan(doc.Project, checker));
    }

    [Fact]
    public void AddressesAndCustomWordsAreNotSpellingMistakes()
    {
        var custom = PathOf("custom.txt");
        File.WriteAllText(custom, "NortaRo\n");
        var checker = new SpellChecker(custom);
        // The misspelt host name inside the link and the e-mail address is skipped, and NortaRo is
        // accepted from the custom file.
        Assert.Empty(checker.Check("See https://exmaple.test or mail ana@exmaple.test about NortaRo"));
        Assert.Single(checker.Check("A speling mistake"));
    }

    [Fact]
    public void WordsAddedThroughEnglishAndAnotherLanguageAreBothKept()
    {
        var custom = PathOf("custom.txt");
        File.WriteAllText(PathOf("nl.aff"), "SET UTF-8\n");
        File.WriteAllText(PathOf("nl.dic"), "1\nhuis\n");
        var english = new SpellChecker(custom);
        // The Dutch dictionary is built from nl.aff and nl.dic in the scratch folder and shares
        // the English checker's custom list.
        var dutch = new SpellDictionaries(english, Folder).For("nl")!;
        english.Add("NortaRo");
        dutch.Add("Moodle");
        // Both additions land in one custom file, listed as Moodle then NortaRo rather than in the
        // order added.
        Assert.Equal(["Moodle", "NortaRo"], File.ReadAllLines(custom));
        Assert.True(dutch.IsCorrect("NortaRo"));
    }
}
