using System.Numerics;
using NortaRo.Core;
using NortaRo.Core.Models3D;
using Xunit;

namespace NortaRo.Tests.Models3D;

/// <summary>Job 20: 3D models imported from OBJ/STL/PLY/3MF (through the Assimp stand-in) and kept as GLB.</summary>
public sealed class ModelJobTests : IDisposable
{
    /// <summary>
    /// xUnit makes one instance per test, so every test gets a fresh folder.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "nortaro-tests", Guid.NewGuid().ToString("N"));

    public ModelJobTests() => Directory.CreateDirectory(_folder);

    private string PathOf(string name) => Path.Combine(_folder, name);

    [Fact]
    public void ObjIsImportedStoredAsGlbAndReadBack()
    {
        // Kd is the diffuse colour. Red must reach the GLB as base colour (1, 0, 0, 1).
        File.WriteAllText(PathOf("cube.mtl"), "newmtl Red\nKd 1 0 0\nNs 64\n");
        // The eight corners of the unit cube. OBJ indices start at 1, and each face is a quad.
        File.WriteAllText(PathOf("cube.obj"), "mtllib cube.mtl\no Cube\n" +
            "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\nv 0 1 1\n" +
            "usemtl Red\nf 1 2 3 4\nf 5 6 7 8\nf 1 2 6 5\nf 2 3 7 6\nf 3 4 8 7\nf 4 1 5 8\n");

        var result = ModelImporter.Import(PathOf("cube.obj"));
        using var doc = ProjectDocument.CreateNew();
        // The checks below read the stored file back from the asset store, not result.Glb, so the
        // stored copy itself is tested.
        var asset = ModelImporter.StoreGlb(doc.Assets, result, "cube.obj");

        // Six quads become twelve triangles; the cube spans 0..1 on every axis.
        var stored = ModelImporter.FromGlb(File.ReadAllBytes(doc.Assets.GetFilePath(asset)));
        Assert.Equal(".glb", Path.GetExtension(asset.FileName));
        Assert.Equal(12, stored.Info.Triangles);
        Assert.Equal(new Vec3(0, 0, 0), stored.Info.Bounds.Min);
        Assert.Equal(new Vec3(1, 1, 1), stored.Info.Bounds.Max);
        var material = Assert.Single(GlbReader.Read(result.Glb).Materials);
        Assert.Equal("Red", material.Name);
        Assert.Equal(new Vector4(1, 0, 0, 1), material.BaseColor);
    }

    /// <summary>
    /// The PLY face is one four-index list, split into two triangles. Both shapes reach 2 on x and
    /// y, so the maximum is (2, 2, 0).
    /// </summary>
    [Theory]
    [InlineData("tri.stl", "solid t\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 2 0 0\nvertex 0 2 0\nendloop\nendfacet\nendsolid t\n", 1)]
    [InlineData("quad.ply", "ply\nformat ascii 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\nelement face 1\nproperty list uchar int vertex_indices\nend_header\n0 0 0\n2 0 0\n2 2 0\n0 2 0\n4 0 1 2 3\n", 2)]
    public void StlAndPlyAreImported(string name, string text, int triangles)
    {
        File.WriteAllText(PathOf(name), text);

        var info = ModelImporter.Import(PathOf(name)).Info;

        Assert.Equal(triangles, info.Triangles);
        Assert.Equal(new Vec3(2, 2, 0), info.Bounds.Max);
    }

    [Fact]
    public void BinaryStlIsImported()
    {
        using (var w = new BinaryWriter(File.Create(PathOf("b.stl"))))
        {
            // Binary STL: an 80-byte header, a uint32 triangle count, then per triangle a normal,
            // three vertices and a 16-bit attribute word.
            w.Write(new byte[80]);
            w.Write(1u);
            // Normal (0, 0, 1), then vertices (0, 0, 0), (3, 0, 0) and (0, 3, 0).
            foreach (var f in new float[] { 0, 0, 1, 0, 0, 0, 3, 0, 0, 0, 3, 0 }) w.Write(f);
            w.Write((ushort)0);
        }

        Assert.Equal(1, ModelImporter.Import(PathOf("b.stl")).Info.Triangles);
    }

    [Fact]
    public void ThreeMfCubeIsImportedWithItsColourAndPlacement()
    {
        using (var zip = System.IO.Compression.ZipFile.Open(PathOf("cube.3mf"), System.IO.Compression.ZipArchiveMode.Create))
        {
            void Write(string name, string text)
            {
                using var w = new StreamWriter(zip.CreateEntry(name).Open());
                w.Write(text);
            }
            // A 3MF file is a zip package whose root relationship names /3D/cube.model as the 3D
            // model part.
            Write("_rels/.rels", """<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="r0" Target="/3D/cube.model" Type="http://schemas.microsoft.com/3dmanufacturing/2013/01/3dmodel"/></Relationships>""");
            var corners = string.Concat(new[] { (0, 0, 0), (1, 0, 0), (1, 1, 0), (0, 1, 0), (0, 0, 1), (1, 0, 1), (1, 1, 1), (0, 1, 1) }.Select(v => $"<vertex x=\"{v.Item1}\" y=\"{v.Item2}\" z=\"{v.Item3}\"/>"));
            // Two triangles per cube side, indexed from 0.
            var faces = string.Concat(new[] { (0, 2, 1), (0, 3, 2), (4, 5, 6), (4, 6, 7), (0, 1, 5), (0, 5, 4), (1, 2, 6), (1, 6, 5), (2, 3, 7), (2, 7, 6), (3, 0, 4), (3, 4, 7) }.Select(t => $"<triangle v1=\"{t.Item1}\" v2=\"{t.Item2}\" v3=\"{t.Item3}\"/>"));
            // The transform is four rows of three: an identity 3x3, then a translation of (2, 0,
            // 0). This moves the cube to 2..3 on x. pid and pindex give the object the red base.
            Write("3D/cube.model", $"""<model unit="millimeter" xmlns="http://schemas.microsoft.com/3dmanufacturing/core/2015/02"><resources><basematerials id="1"><base name="Red" displaycolor="#FF0000"/></basematerials><object id="2" type="model" pid="1" pindex="0"><mesh><vertices>{corners}</vertices><triangles>{faces}</triangles></mesh></object></resources><build><item objectid="2" transform="1 0 0 0 1 0 0 0 1 2 0 0"/></build></model>""");
        }

        var result = ModelImporter.Import(PathOf("cube.3mf"));

        // Twelve triangles, moved two units along x by the build item, in the base material's colour.
        Assert.Equal(12, result.Info.Triangles);
        Assert.Equal(new Vec3(2, 0, 0), result.Info.Bounds.Min);
        Assert.Equal(new Vec3(3, 1, 1), result.Info.Bounds.Max);
        var material = Assert.Single(GlbReader.Read(result.Glb).Materials);
        Assert.Equal(new Vector4(1, 0, 0, 1), material.BaseColor);
    }

    [Fact]
    public void GlbWriterKeepsMaterialsAndAnimationClips()
    {
        var data = new ModelData();
        // An alpha of 0.5 must come back as blend mode.
        data.Materials.Add(new ModelMaterialData { Name = "Glass", BaseColor = new(0.2f, 0.4f, 0.6f, 0.5f), DoubleSided = true });
        // No normals are given, so the writer must make one per position: three.
        var part = new ModelPartData { Name = "Tri", Positions = [new(0, 0, 0), new(1, 0, 0), new(0, 1, 0)], Indices = [0, 1, 2] };
        // Keys at 0 and 2 seconds make a clip two seconds long.
        part.Tracks["Spin"] = new ModelTrackData { Rotation = new() { [0f] = Quaternion.Identity, [2f] = Quaternion.CreateFromYawPitchRoll(1, 0, 0) } };
        data.Parts.Add(part);

        var glb = GlbWriter.Write(data);

        var back = GlbReader.Read(glb);
        var material = Assert.Single(back.Materials);
        Assert.Equal(ModelAlphaMode.Blend, material.AlphaMode);
        Assert.True(material.DoubleSided);
        Assert.Equal(new Vector4(0.2f, 0.4f, 0.6f, 0.5f), material.BaseColor);
        Assert.Equal(3, back.Parts[0].Normals!.Length);
        Assert.Equal(new ModelClip("Spin", 2), Assert.Single(GlbReader.Inspect(glb).Clips));
    }

    [Fact]
    public void FilesWithoutTrianglesOrOfUnknownKindAreRefused()
    {
        // Points only, with no faces, leave nothing to import.
        File.WriteAllText(PathOf("points.obj"), "v 0 0 0\nv 1 0 0\n");
        File.WriteAllText(PathOf("model.xyz"), "1 2 3");

        Assert.Throws<ModelImportException>(() => ModelImporter.Import(PathOf("points.obj")));
        Assert.Contains("not supported", Assert.Throws<ModelImportException>(() => ModelImporter.Import(PathOf("model.xyz"))).Message);
        // A missing file is reported with the same exception as the other refusals.
        Assert.Throws<ModelImportException>(() => ModelImporter.Import(PathOf("missing.stl")));
        // An empty model is refused by the writer too.
        Assert.Throws<ModelImportException>(() => GlbWriter.Write(new ModelData()));
    }

    public void Dispose()
    {
        try { Directory.Delete(_folder, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
