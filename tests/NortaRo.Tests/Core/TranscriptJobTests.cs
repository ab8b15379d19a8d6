using DocumentFormat.OpenXml.Packaging;
using NortaRo.Core;
using NortaRo.Core.Export;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 66: the course transcript written as a Word document.</summary>
public sealed class TranscriptJobTests : CoreTestFiles
{
    [Fact]
    public async Task Job66_TranscriptDocxHoldsTheSlideTextAndItsPictures()
    {
        using var doc = ProjectDocument.CreateNew();
        AddText(doc, "Wear gloves in the workshop.");
        doc.Project.Scenes[0].Slides[0].Notes = "Say it twice.";
        var path = PathOf("out/transcript.docx");
        ThumbnailProvider pictures = (ids, _) => Task.FromResult<IReadOnlyDictionary<string, byte[]>>(ids.ToDictionary(id => id, _ => Png));

        var result = await new TranscriptExporter().ExportAsync(doc.Project, doc.Assets,
            new TranscriptExportOptions(path, new TranscriptContent(), Thumbnails: pictures));

        Assert.Equal([Path.GetFullPath(path)], result.Files);
        Assert.Empty(result.Warnings);
        using var word = WordprocessingDocument.Open(path, false);
        var text = word.MainDocumentPart!.Document.Body!.InnerText;
        Assert.Contains("Slide 1", text);
        Assert.Contains("Wear gloves in the workshop.", text);
        Assert.Contains("Say it twice.", text);
        Assert.Single(word.MainDocumentPart.ImageParts);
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
}
