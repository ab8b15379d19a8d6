using NortaRo.Core;
using NortaRo.Core.Media.Lottie;
using Xunit;

namespace NortaRo.Tests.Media;

/// <summary>Job 21 (Lottie part): an animation file inserted on a slide and drawn at a frame.</summary>
public sealed class LottieJobTests : IDisposable
{
    /// <summary>200 x 100, two seconds at 30 fps: one red square.</summary>
    private const string Json = """
        {"v":"5.7.0","fr":30,"ip":0,"op":60,"w":200,"h":100,"layers":[{"ty":4,"ind":1,"ip":0,"op":60,
        "ks":{"o":{"a":0,"k":100},"p":{"a":0,"k":[100,50,0]},"a":{"a":0,"k":[0,0,0]},"s":{"a":0,"k":[100,100,100]},"r":{"a":0,"k":0}},
        "shapes":[{"ty":"rc","p":{"a":0,"k":[0,0]},"s":{"a":0,"k":[50,50]},"r":{"a":0,"k":0}},{"ty":"fl","c":{"a":0,"k":[1,0,0,1]},"o":{"a":0,"k":100}}]}]}
        """;

    /// <summary>
    /// xUnit makes one instance per test, so every test gets a fresh folder and parallel tests
    /// never share files.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "nortaro-tests", Guid.NewGuid().ToString("N"));

    public LottieJobTests() => Directory.CreateDirectory(_folder);

    [Fact]
    public void LottieIsInsertedAtItsAspectAndDrawn()
    {
        var file = Path.Combine(_folder, "square.json");
        File.WriteAllText(file, Json);
        using var doc = ProjectDocument.CreateNew();

        var imported = LottieInsert.Import(doc.Assets, file, 1280, 720, responsive: false);

        // Duration is (op - ip) / fr, so (60 - 0) / 30 = 2 seconds.
        Assert.Equal((200.0, 100.0, 2.0), (imported.Info.Width, imported.Info.Height, imported.Info.Duration));
        Assert.Equal(imported.Asset.Id, imported.Animation.AssetId);
        // Placed on a 1280 x 720 slide, the animation keeps the 200:100 aspect, a ratio of 2,
        // whatever size it is given.
        Assert.Equal(2.0, imported.Animation.Width / imported.Animation.Height, 3);
        Assert.NotEmpty(LottieFrameRenderer.RenderAt(imported.Info.Json, 0.5));
    }

    [Fact]
    public void FilesThatAreNotAnimationsAreRefused()
    {
        // Width and height alone do not make an animation: there is no frame rate, no frames and
        // no layers.
        Assert.Throws<InvalidDataException>(() => LottieImport.Parse("""{"w":10,"h":10}"""));
        // A zero width is refused even when every other field is present.
        Assert.Throws<InvalidDataException>(() => LottieImport.Parse("""{"w":0,"h":10,"fr":30,"ip":0,"op":10,"layers":[]}"""));
        Assert.Equal(2.0, LottieImport.Read(System.Text.Encoding.UTF8.GetBytes(Json)).Duration);
    }

    public void Dispose()
    {
        // Cleanup failures are swallowed so that a file still held open does not fail the test.
        try { Directory.Delete(_folder, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
