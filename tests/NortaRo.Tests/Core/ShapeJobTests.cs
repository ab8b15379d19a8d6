using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Core.Shapes.Icons;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 13: a gallery shape drawn, turned into a freeform and its points edited.</summary>
public sealed class ShapeJobTests : CoreTestFiles
{
    [Fact]
    public async Task ShapeConvertedToFreeformAndItsPointEditedSaves()
    {
        using var doc = ProjectDocument.CreateNew();
        var layer = doc.Project.Scenes[0].Slides[0].BaseLayer;
        var shape = ObjectKinds.Create<ShapeObject>("Triangle 1");
        ShapePresets.Apply(ShapePresets.Find("Triangle")!, shape);
        doc.Execute(ModelCommands.AddObject(layer, shape));

        Assert.True(FreeformEdit.CanEdit(shape));
        // ConvertToFreeform can return null, so CanEdit is checked first to justify the
        // null-forgiving operator.
        doc.Execute(FreeformEdit.ConvertToFreeform(shape)!);
        Assert.Equal(ShapeKind.Freeform, shape.Shape);
        // A triangle becomes one closed figure, not an open path.
        var figures = FreeformEdit.Parse(shape.Freeform!.D);
        var figure = Assert.Single(figures);
        Assert.True(figure.Closed);

        // Edit Points: drag the first anchor far up and left; the frame grows around the path.
        var before = shape.Freeform.D;
        // The size is kept so the test can show the frame grows to take in the moved anchor.
        var (width, height) = (shape.Width, shape.Height);
        var p = figure.Nodes[0].P;
        // The indices are figure 0 and node 0, moved 1000 units left and up.
        var moved = FreeformEdit.MovePoint(figures, 0, 0, new PointD(p.X - 1000, p.Y - 1000));
        doc.Execute(FreeformEdit.Apply(shape, FreeformEdit.Frame.Of(shape), moved)!);
        Assert.NotEqual(before, shape.Freeform!.D);
        Assert.True(shape.Width > width && shape.Height > height);

        var path = PathOf("shapes.cfproj");
        await doc.SaveAsync(path);
        // The file is read back through ProjectFile.Load, which does not depend on the open
        // document.
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0].AllObjects().OfType<ShapeObject>().Single();
        Assert.Equal(ShapeKind.Freeform, saved.Shape);
        Assert.Equal(shape.Freeform.D, saved.Freeform!.D);

        // Both edits undo back to the gallery triangle.
        Assert.True(doc.Undo.Undo());
        Assert.True(doc.Undo.Undo());
        Assert.Equal(ShapeKind.Triangle, shape.Shape);
    }

    [Fact]
    public void EveryGalleryPresetHasAGeometryAndASize()
    {
        foreach (var preset in ShapePresets.All)
        {
            var s = new ShapeObject();
            ShapePresets.Apply(preset, s);
            // Each preset's kind must resolve in ShapeLibrary to that same kind.
            Assert.Equal(preset.Kind, ShapeLibrary.Get(preset.Kind).Kind);
            Assert.True(s.Width > 0 && s.Height > 0, preset.Key);
        }
    }

    [Fact]
    public void EveryCatalogueIconHasAnOutlineAndUnknownIdsFallBack()
    {
        var icons = IconLibrary.Default;
        Assert.True(icons.Icons.Count > 1000);
        // The fallback check below needs every catalogue icon to have a non-empty outline.
        Assert.All(icons.Icons, i => Assert.NotEmpty(IconOutline.Native(i).Commands));
        Assert.Contains(icons.Search("arrow left"), i => i.Id == "arrow-left");
        Assert.Null(icons.Find("no-such-icon"));
        Assert.Equal(IconLibrary.FallbackId, IconOutline.Resolve("no-such-icon").Id);
    }

    [Fact]
    public void RecentShapesMoveToTheFrontWithoutDuplicatesAndAreCapped()
    {
        // "triangle" matches the stored "Triangle" regardless of case, so the list keeps one entry
        // and keeps its length of 2.
        var recent = ShapePresets.PushRecent(["Triangle", "Ellipse"], "triangle");
        Assert.Equal(["Triangle", "Ellipse"], recent);
        var many = ShapePresets.All.Take(ShapePresets.MaxRecent).Select(p => p.Key).ToList();
        // The list is already full at MaxRecent. Pushing the last preset puts it first and drops
        // an entry, so the count stays the same.
        var capped = ShapePresets.PushRecent(many, ShapePresets.All[^1].Key);
        Assert.Equal(ShapePresets.MaxRecent, capped.Count);
        Assert.Equal(ShapePresets.All[^1].Key, capped[0]);
    }

    [Fact]
    public void AnchorEditsKeepTheOutlineValid()
    {
        var square = FreeformEdit.Parse("M 0 0 L 100 0 L 100 100 L 0 100 Z");
        Assert.Equal(4, square[0].Nodes.Count);
        Assert.Equal(4, square[0].SegmentCount);

        // A straight segment splits at its midpoint; curving it puts handles a third along.
        var (split, index) = FreeformEdit.AddPoint(square, 0, 0, 0.5);
        Assert.Equal(new PointD(50, 0), split[0].Nodes[index].P);
        var curved = FreeformEdit.SetSegment(square, 0, 0, curved: true);
        Assert.True(curved[0].IsCurved(0));
        Assert.Contains(" C ", FreeformEdit.Write(curved));

        // A closed figure keeps at least three anchors.
        var triangle = FreeformEdit.DeletePoint(square, 0, 3)!;
        Assert.Null(FreeformEdit.DeletePoint(triangle, 0, 0));

        // Opening at an anchor repeats it at the end.
        var open = FreeformEdit.SetClosed(square, 0, 2, false)!;
        Assert.False(open[0].Closed);
        Assert.Equal(open[0].Nodes[0].P, open[0].Nodes[^1].P);
    }

    [Fact]
    public void SmoothPointsGetEqualHandlesAndStraightPointsKeepTheirLengths()
    {
        var figures = FreeformEdit.Parse("M 0 0 L 100 0 L 100 60 Z");
        var smooth = FreeformEdit.SetPointKind(figures, 0, 1, FreeformPointKind.Smooth)[0].Nodes[1];
        Assert.Equal(FreeformPointKind.Smooth, smooth.Kind);
        double Len(PointD a, PointD b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        // The two handle lengths must match to 6 decimal places.
        Assert.Equal(Len(smooth.In!.Value, smooth.P), Len(smooth.Out!.Value, smooth.P), 6);

        // Re-read from its path, an anchor with opposed handles of different lengths is Straight.
        var d = "M 0 0 C 10 0 40 -10 50 0 C 70 20 90 0 100 0";
        Assert.Equal(FreeformPointKind.Straight, FreeformEdit.Parse(d)[0].Nodes[1].Kind);
    }
}
