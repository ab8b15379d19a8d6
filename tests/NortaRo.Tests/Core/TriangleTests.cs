using System.IO.Compression;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;
using NortaRo.Core.Shapes;
using NortaRo.Tests.Player;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>The shape gallery's triangle as the player draws it, and a 3MF triangle that lacks a corner.</summary>
public sealed class TriangleTests : CoreTestFiles
{
    [Fact]
    public void Triangle_from_the_shape_gallery_plays_as_a_triangle()
    {
        var project = Project.CreateNew("Triangle");
        var shape = ObjectKinds.Create<ShapeObject>("Triangle 1");
        ShapePresets.Apply(ShapePresets.Find("Triangle")!, shape);
        (shape.X, shape.Y, shape.Width, shape.Height) = (100, 100, 120, 100);
        project.Scenes[0].Slides[0].BaseLayer.Objects.Add(shape);

        // The $$ raw string keeps the script's single braces literal; only {{ }} interpolates the
        // id.
        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, Folder), $$"""
            var path = d().querySelector('[data-id="{{shape.Id}}"] svg path');
            log('outline: ' + (path && path.getAttribute('d')));
            """);

        Assert.Contains("outline: M 60 0 L 120 100 L 0 100 Z", log);
    }

    [Fact]
    public void ThreeMf_triangle_without_a_corner_is_refused_as_damaged()
    {
        using (var zip = ZipFile.Open(PathOf("broken.3mf"), ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("3D/broken.model").Open()))
            w.Write("""<model xmlns="http://schemas.microsoft.com/3dmanufacturing/core/2015/02"><resources><object id="1"><mesh><vertices><vertex x="0" y="0" z="0"/><vertex x="1" y="0" z="0"/><vertex x="0" y="1" z="0"/></vertices><triangles><triangle v1="0" v2="1"/></triangles></mesh></object></resources><build><item objectid="1"/></build></model>""");

        var error = Assert.Throws<ModelImportException>(() => ModelImporter.Import(PathOf("broken.3mf")));
        // The importer's message is wrapped inside the general read failure message.
        Assert.Equal("The file could not be read: The file \"broken.3mf\" is damaged: A triangle has no v3.", error.Message);
    }
}
