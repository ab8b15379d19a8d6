using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Tests.Core;

/// <summary>A scratch folder per test class, and the small project pieces the tests share.</summary>
public abstract class CoreTestFiles : IDisposable
{
    /// <summary>A 1 x 1 PNG.</summary>
    protected static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

    protected CoreTestFiles()
    {
        Folder = Path.Combine(Path.GetTempPath(), "nortaro-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
    }

    protected string Folder { get; }

    protected string PathOf(string name) => Path.Combine(Folder, name);

    /// <summary>Adds a text box to the first slide through the document's undo history.</summary>
    protected static TextBoxObject AddText(ProjectDocument doc, string text)
    {
        var box = new TextBoxObject { Name = "Text 1", X = 10, Y = 10, Width = 300, Height = 60, Text = RichText.FromPlain(text) };
        doc.Execute(ModelCommands.AddObject(doc.Project.Scenes[0].Slides[0].BaseLayer, box));
        return box;
    }

    /// <summary>Imports a picture into the document's store and places it on the first slide.</summary>
    protected Asset AddPicture(ProjectDocument doc, string name = "photo.png")
    {
        var file = PathOf(name);
        File.WriteAllBytes(file, Png);
        var asset = doc.Assets.Import(file);
        doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
        doc.Execute(ModelCommands.AddObject(doc.Project.Scenes[0].Slides[0].BaseLayer,
            new ImageObject { Name = "Picture 1", AssetId = asset.Id, Width = 100, Height = 100 }));
        return asset;
    }

    protected static string FirstText(Project project) =>
        project.Scenes[0].Slides[0].AllObjects().OfType<TextBoxObject>().First().Text.PlainText;

    public void Dispose()
    {
        try { Directory.Delete(Folder, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        GC.SuppressFinalize(this);
    }
}
