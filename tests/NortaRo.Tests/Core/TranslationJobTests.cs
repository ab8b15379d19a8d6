using NortaRo.Core;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 57: a course's texts exported for translation, translated in the file, imported
/// back as one undo step and published as a translated copy.</summary>
public sealed class TranslationJobTests : CoreTestFiles
{
    /// <summary>
    /// Returns the German slot whose source holds the added text. The caller disposes the document.
    /// </summary>
    private static (ProjectDocument Doc, TranslationStore Store, TextSlot Slot) Course()
    {
        var doc = ProjectDocument.CreateNew();
        AddText(doc, "Hello world");
        doc.Execute(new TranslationStore(doc.Project).AddLanguage("de"));
        var store = new TranslationStore(doc.Project);
        return (doc, store, store.Slots().First(s => s.Source.Contains("Hello world")));
    }

    public static TheoryData<string> Files => new() { "course-de.xlf", "course-de.xliff", "course-de.csv", "course-de.docx" };

    [Theory]
    [MemberData(nameof(Files))]
    public void ExportTranslateImportAndPublishTheLanguage(string fileName)
    {
        var (doc, store, slot) = Course();
        using var _ = doc;
        var format = TranslationFormats.ForFile(fileName)!;
        var document = store.CreateDocument("de");
        var unit = document.Units.Single(u => u.Id == slot.Key);
        Assert.Equal(TranslationState.Initial, unit.State);

        // The translator fills in the target and sends the file back.
        var index = document.Units.IndexOf(unit);
        // Units are records, so the changed copy made with "with" has to be stored back at the
        // same index.
        document.Units[index] = unit with { Target = "Hallo Welt", State = TranslationState.Translated };
        var path = PathOf(fileName);
        using (var file = File.Create(path)) format.Write(document, file);

        TranslationDocument read;
        // The stream is passed along with the name, so the format is also checked against the
        // file's content.
        using (var file = File.OpenRead(path)) read = TranslationFormats.ForFile(path, file)!.Read(file);
        // Missing is read before the import so the check below can require a drop of exactly one.
        var missing = store.Summarize("de").Missing;
        var plan = store.PlanImport(read, "de");
        Assert.Equal(1, plan.AppliedCount);
        Assert.Empty(plan.Unmatched);
        // The whole import runs as one command, so one Undo takes it back.
        doc.Execute(store.ApplyImport(plan));
        Assert.Equal("Hallo Welt", store.Entry("de", slot.Key)!.Text);
        Assert.Equal(missing - 1, store.Summarize("de").Missing);

        var german = LanguageProjection.Create(doc.Project, "de").Project;
        Assert.Equal("Hallo Welt", FirstText(german));
        // The projection is a translated copy; the source project keeps its English text.
        Assert.Equal("Hello world", FirstText(doc.Project));

        Assert.True(doc.Undo.Undo());
        // After undoing the import, the German entry is gone entirely rather than reset to an
        // empty text.
        Assert.Null(store.Entry("de", slot.Key));
    }

    [Fact]
    public void ImportReportsUnknownIdsAndKeepsFormattingOfTheSource()
    {
        var (doc, store, slot) = Course();
        using var _ = doc;
        var read = new TranslationDocument { TargetLanguage = "de" };
        read.Units.Add(new TranslationUnit("slide:gone:text", "x", "y", TranslationState.Translated));
        read.Units.Add(new TranslationUnit(slot.Key, slot.Source, "<g id=\"99\">Hallo</g>", TranslationState.Translated));
        var plan = store.PlanImport(read, "de");
        // Ids that match no slot are listed here and are not applied.
        Assert.Equal(["slide:gone:text"], plan.Unmatched);
        // A span the source does not have is dropped from the imported text.
        Assert.Equal("Hallo", plan.Entries[slot.Key]!.Text);
    }

    [Fact]
    public void EditedSourceMakesTheTranslationOutdatedUntilAccepted()
    {
        var (doc, store, slot) = Course();
        using var _ = doc;
        doc.Execute(store.SetTranslation("de", slot, "Hallo Welt", TranslationState.Translated));
        var box = doc.Project.Scenes[0].Slides[0].AllObjects().OfType<TextBoxObject>().First();
        box.Text = box.Text.WithPlainText("Hello there");
        Assert.Equal(1, store.Summarize("de").Outdated);
        // A NeedsWork export includes outdated units as well as untranslated ones.
        Assert.Contains(store.CreateDocument("de", ExportScope.NeedsWork).Units, u => u.Id == slot.Key);
        doc.Execute(store.AcceptOutdated("de"));
        Assert.Equal(0, store.Summarize("de").Outdated);
    }

    [Fact]
    public void LanguagesAreCheckedWhenAdded()
    {
        var (doc, store, _) = Course();
        using var __ = doc;
        // The source language cannot be added as a target.
        Assert.Throws<ArgumentException>(() => store.AddLanguage(store.SourceLanguage));
        // "DE" differs from the existing "de" only in case, yet it is refused as already present.
        Assert.Throws<InvalidOperationException>(() => store.AddLanguage("DE"));
    }

    [Theory]
    [InlineData("xlf")]
    [InlineData("xliff")]
    public void ProtectedTermsAndFormattingSurviveXliff(string extension)
    {
        var document = new TranslationDocument { TargetLanguage = "de", DoNotTranslate = ["NortaRo"] };
        document.Units.Add(new TranslationUnit("k", "Use <g id=\"1\">NortaRo</g> daily<br/>now", "", TranslationState.Initial));
        var format = TranslationFormats.ForFile("x." + extension)!;
        using var stream = new MemoryStream();
        format.Write(document, stream);
        // The protected term is written inside an mrk element so translators leave it alone.
        Assert.Contains("NortaRo</mrk>", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
        stream.Position = 0;
        // The name "x.xml" does not decide the format; the rewound stream's content picks the same
        // XLIFF format.
        Assert.Same(format, TranslationFormats.ForFile("x.xml", stream));
        // The inline g and br markup reads back unchanged.
        Assert.Equal(document.Units[0].Source, format.Read(stream).Units.Single().Source);
    }

    [Fact]
    public void BrokenFilesAreRefusedWithAFormatError()
    {
        using var xml = new MemoryStream("<xliff version=\"1.2\"><file>"u8.ToArray());
        // A truncated document is a TranslationFormatException, not a raw XML error.
        Assert.Throws<TranslationFormatException>(() => TranslationFormats.Xliff12.Read(xml));
        Assert.Null(TranslationFormats.ForFile("notes.txt"));
    }

    [Fact]
    public void PseudoLocaleAccentsAndPadsTheText()
    {
        var pseudo = InlineMarkup.ToPlainText(PseudoLocalizer.Transform("Hello"));
        Assert.NotEqual("Hello", pseudo);
        // Padding makes the pseudo text longer than the five characters of "Hello".
        Assert.True(pseudo.Length > "Hello".Length);
    }
}
