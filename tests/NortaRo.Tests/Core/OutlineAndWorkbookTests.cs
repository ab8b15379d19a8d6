using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Import;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>An unchanged outline applied back to its slides, and a damaged question workbook.</summary>
public sealed class OutlineAndWorkbookTests : CoreTestFiles
{
    [Fact]
    public void UnchangedOutlineKeepsATitleBoxThatDiffersFromTheSlideName()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        var layout = doc.Project.Masters.First(m => m.Kind == MasterKind.Content).Layouts.First(l => l.Mode == SlideLayoutMode.Fixed && l.Role == LayoutRole.Content);
        // Applying a fixed content layout gives the slide a title placeholder to find below.
        doc.Execute(new LayoutCommand(doc.Project, slide, layout));
        // The title box is picked by its placeholder kind in the layout, not by name or position.
        var title = slide.AllObjects().First(o => o.PlaceholderIdx is { } idx && layout.FindPlaceholder(idx)?.Kind == PlaceholderKind.Title);
        // The title is set to text that differs from the slide name.
        doc.Execute(SetPropertyCommand.Create(title, nameof(SlideObject.Text), title.Text!.WithPlainText("Your topic")));

        // Reading the outline and applying it unchanged must yield no command and leave the title
        // text alone.
        var result = SlideOutline.Apply(doc.Project, SlideOutline.Read(doc.Project));

        Assert.Null(result.Command);
        Assert.Equal("No changes", result.Summary);
        Assert.Equal("Your topic", title.Text!.PlainText);
    }

    [Fact]
    public void DamagedWorkbookIsReportedAsUnreadable()
    {
        var path = PathOf("questions.xlsx");
        QuestionImportTemplate.WriteXlsx(path);
        var bytes = File.ReadAllBytes(path);
        // Keeping only the first half of the bytes leaves a truncated workbook, which must surface
        // as an ImportException with this message.
        File.WriteAllBytes(path, bytes[..(bytes.Length / 2)]);

        var error = Assert.Throws<ImportException>(() => QuestionTextFormats.Read(path));
        Assert.Equal("The file is not a valid Excel workbook.", error.Message);
    }
}
