using DocumentFormat.OpenXml.Packaging;
using NortaRo.Core;
using NortaRo.Core.Export;
using NortaRo.Core.Export.Pdf;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 65 and 66: the handout page a PDF is printed from, and the course transcript
/// written as a Word document.</summary>
public sealed class TranscriptJobTests : CoreTestFiles
{
    /// <summary>
    /// Every requested id maps to the same PNG bytes, so the one slide yields exactly one image
    /// part in the document.
    /// </summary>
    [Fact]
    public async Task TranscriptDocxHoldsTheSlideTextAndItsPictures()
    {
        using var doc = ProjectDocument.CreateNew();
        AddText(doc, "Wear gloves in the workshop.");
        doc.Project.Scenes[0].Slides[0].Notes = "Say it twice.";
        var path = PathOf("out/transcript.docx");
        ThumbnailProvider pictures = (ids, _) => Task.FromResult<IReadOnlyDictionary<string, byte[]>>(ids.ToDictionary(id => id, _ => Png));

        var result = await new TranscriptExporter().ExportAsync(doc.Project, doc.Assets,
            new TranscriptExportOptions(path, new TranscriptContent(), Thumbnails: pictures));

        // The result reports the full path even when the options were given whatever form PathOf
        // returns.
        Assert.Equal([Path.GetFullPath(path)], result.Files);
        Assert.Empty(result.Warnings);
        using var word = WordprocessingDocument.Open(path, false);
        var text = word.MainDocumentPart!.Document.Body!.InnerText;
        Assert.Contains("Slide 1", text);
        Assert.Contains("Wear gloves in the workshop.", text);
        Assert.Contains("Say it twice.", text);
        Assert.Single(word.MainDocumentPart.ImageParts);
        // The OpenXML validator returns nothing only when the written package matches the Word
        // schema.
        Assert.Empty(new DocumentFormat.OpenXml.Validation.OpenXmlValidator().Validate(word));
    }

    [Fact]
    public async Task NoSlidesChosenGivesAnEmptyTranscriptWithANote()
    {
        using var doc = ProjectDocument.CreateNew();
        var result = await new TranscriptExporter().ExportAsync(doc.Project, doc.Assets,
            new TranscriptExportOptions(PathOf("empty.docx"), new TranscriptContent(SlideIds: [])));
        Assert.Single(result.Warnings);
        Assert.True(File.Exists(PathOf("empty.docx")));
    }

    [Fact]
    public void HandoutPageKeepsCourseNumbersAndEscapesNotes()
    {
        var p = Project.CreateNew();
        var second = Slide.CreateFixed("Tools");
        second.Notes = "Use <gloves>";
        p.Scenes[0].Slides.Add(second);
        var slides = HandoutBuilder.Collect(p, [second.Id], ["s2.png"], notes: true, transcript: false);
        // The slide keeps its course number 2 although it is the only one collected. Notes stay
        // unescaped in the collected data and are escaped only in the HTML.
        Assert.Equal((2, "Use <gloves>"), (slides.Single().Number, slides.Single().Notes));

        // Letter paper must reach the page's CSS, and the note's angle brackets must appear only
        // as entities.
        var html = HandoutBuilder.BuildHtml("Safety", "en", slides, new PdfHandoutOptions([second.Id], "out.pdf", Paper: PdfPaperSize.Letter));
        Assert.Contains("size: Letter", html);
        Assert.Contains("s2.png", html);
        Assert.Contains("Use &lt;gloves&gt;", html);
        Assert.DoesNotContain("<gloves>", html);
    }
}
