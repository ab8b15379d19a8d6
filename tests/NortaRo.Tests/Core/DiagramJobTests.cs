using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Diagrams;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 17: a diagram inserted from its sample, laid out, turned into shapes and back into text.</summary>
public sealed class DiagramJobTests : CoreTestFiles
{
    [Fact]
    public async Task DiagramInsertedConvertedToShapesAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var layer = doc.Project.Scenes[0].Slides[0].BaseLayer;
        // Insert Diagram (MainViewModel.InsertDiagram): the type's sample outline at its default width.
        var d = ObjectKinds.Create<DiagramObject>(DiagramSamples.Name(DiagramType.ProcessHorizontal));
        d.Type = DiagramType.ProcessHorizontal;
        d.Outline = DiagramSamples.Outline(d.Type);
        d.Width = DiagramSamples.DefaultWidth(d.Type);
        doc.Execute(ModelCommands.AddObject(layer, d));

        // Convert to Shapes replaces the diagram with a group of plain shapes, one per step plus its arrows.
        var layout = DiagramLayouts.Compute(d.Type, d.Outline, d.Width, d.FontSize, false, d.Rounded);
        var group = DiagramConverter.ToShapes(d, layout);
        // Removing the diagram and inserting the group in one composite makes the later single
        // undo restore the diagram.
        doc.Execute(new CompositeCommand("Convert Diagram to Shapes",
        [
            new RemoveItemCommand<SlideObject>(layer.Objects, d, "Convert Diagram to Shapes"),
            new InsertItemCommand<SlideObject>(layer.Objects, group, 0, "Convert Diagram to Shapes"),
        ]));
        var shapes = group.Children.OfType<ShapeObject>().ToList();
        // The horizontal process sample has four steps, so three arrowed connectors join them.
        Assert.Equal(["Plan", "Build", "Test", "Release"], shapes.Where(s => s.Shape != ShapeKind.StraightConnector).Select(s => s.Name));
        Assert.Equal(3, shapes.Count(s => s.Shape == ShapeKind.StraightConnector && s.ArrowEnd == ArrowheadKind.Triangle));
        // Every shape in the group is sized in percent.
        Assert.All(shapes, s => Assert.Equal(SizeMode.Percent, s.WidthMode));

        var path = PathOf("diagram.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0];
        Assert.Empty(saved.AllObjects().OfType<DiagramObject>());
        // The saved slide holds no diagram, only a group with the same number of children.
        Assert.Equal(group.Children.Count, saved.AllObjects().OfType<ContainerObject>().Single().Children.Count);

        // One undo reverts the whole conversion and brings back the same diagram instance.
        Assert.True(doc.Undo.Undo());
        Assert.Same(d, layer.Objects.OfType<DiagramObject>().Single());
    }

    [Fact]
    public void EveryTypeLaysOutItsSampleInsideTheWidth()
    {
        foreach (var type in Enum.GetValues<DiagramType>())
        {
            var result = DiagramLayouts.Compute(type, DiagramSamples.Outline(type), 600, 18, false, true);
            Assert.NotEmpty(result.Shapes);
            // The half-point margin allows for rounding at the edges.
            Assert.All(result.Shapes, s => Assert.True(s.X >= -0.5 && s.X + s.Width <= 600.5, $"{type}: {s.Text}"));
        }
    }

    [Fact]
    public void CompactLayoutsStackIntoTheCompactWidth()
    {
        var compact = DiagramLayouts.ComputeCompact(DiagramType.ProcessHorizontal, "A\nB\nC", 18, true)!;
        Assert.Equal(DiagramLayouts.CompactWidth, compact.Width);
        // Compact layout stacks the three items on three distinct rows at CompactWidth.
        Assert.Equal(3, compact.Shapes.Select(s => s.Y).Distinct().Count());
        // A cycle has no compact form, so ComputeCompact returns null.
        Assert.Null(DiagramLayouts.ComputeCompact(DiagramType.Cycle, "A\nB\nC", 18, true));
    }

    [Fact]
    public void TextBecomesAnOutlineAndBack()
    {
        // Convert Text to Diagram reads bullet levels; Convert Diagram to Text writes them back.
        var text = DiagramText.TextFrom("Goal\n\tStep one\n\tStep two\nReview");
        Assert.True(DiagramText.CanConvert(text));
        Assert.Equal("Goal\n\tStep one\n\tStep two\nReview", DiagramText.OutlineFrom(text));
        Assert.False(DiagramText.CanConvert(RichText.FromPlain("  ")));

        // Pasted bullet glyphs and blank lines drop out; children feed their parent's detail.
        var items = DiagramOutline.Parse("- First\n\n  * child\n• Second");
        // The blank line and the "-", "*" and "•" glyphs drop out. The indented "child" becomes
        // First's detail, not an item.
        Assert.Equal(["First", "Second"], items.Select(i => i.Text));
        Assert.Equal("child", items[0].Detail);
    }

    [Fact]
    public void FilledAndOutlineStylesPaintDifferentParts()
    {
        var box = new DiagramShape(ShapeKind.Rectangle, 0, 0, 10, 10, "A", "", 1);
        var filled = DiagramPaint.Of(box, DiagramStyle.Filled);
        var outline = DiagramPaint.Of(box, DiagramStyle.Outline);
        // Filled paints the box in accent2 with onaccent2 text and no stroke. Outline strokes in
        // accent2 with no fill and the default text colour.
        Assert.Equal(("@accent2", null, "@onaccent2"), (filled.Fill, filled.Stroke, filled.TextColor));
        Assert.Equal((null, "@accent2", DiagramPaint.TextColor), (outline.Fill, outline.Stroke, outline.TextColor));
    }
}
