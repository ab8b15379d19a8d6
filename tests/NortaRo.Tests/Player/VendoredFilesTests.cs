using System.Text;
using NortaRo.Player;
using Xunit;

namespace NortaRo.Tests.Player;

public class VendoredFilesTests
{
    [Fact]
    public void Three_js_files_are_published_with_the_loader_pointed_at_the_files_beside_it()
    {
        var files = ThreeJsResources.PublishedFiles().ToDictionary(f => f.RelativePath, f => f.Content);

        // The paths are compared as an ordered sequence, so the order PublishedFiles returns is
        // part of the contract.
        Assert.Equal(
            ["lib/three/three.module.min.js", "lib/three/GLTFLoader.js", "lib/three/BufferGeometryUtils.js", "lib/three/LICENSE.txt"],
            files.Keys);
        Assert.All(files.Values, c => Assert.NotEmpty(c));
        var loader = Encoding.UTF8.GetString(files[ThreeJsResources.LoaderModule]);
        Assert.Contains("from './three.module.min.js';", loader);
        Assert.Contains("from './BufferGeometryUtils.js';", loader);
        // A bare 'three' specifier would only resolve through an import map, so the published
        // loader must name the sibling file by relative path.
        Assert.DoesNotContain("from 'three';", loader);
        var utils = Encoding.UTF8.GetString(files["lib/three/BufferGeometryUtils.js"]);
        Assert.Contains("from './three.module.min.js';", utils);
        // Split('.')[1] is the second dot-separated part of Version (for 1.2.3 that is 2), and the
        // core module must hold it as a quoted string.
        Assert.Contains("\"" + ThreeJsResources.Version.Split('.')[1] + "\"", Encoding.UTF8.GetString(files[ThreeJsResources.CoreModule]));
    }

    [Fact]
    public void Lottie_files_are_published_under_their_folder()
    {
        var files = LottieResources.PublishedFiles();

        Assert.Equal(["lib/lottie/lottie_light.min.js", "lib/lottie/LICENSE.md"], files.Select(f => f.RelativePath));
        Assert.Contains("5.12.2", Encoding.UTF8.GetString(files[0].Content));
        Assert.Equal(LottieResources.Script, files[0].RelativePath);
    }

    [Fact]
    public void A_file_that_is_not_vendored_is_reported_missing()
    {
        // A name that is not vendored must throw FileNotFoundException rather than yield empty
        // content.
        Assert.Throws<FileNotFoundException>(() => ThreeJsResources.ReadRaw("OrbitControls.js"));
        Assert.Throws<FileNotFoundException>(() => LottieResources.ReadRaw("lottie.min.js"));
    }
}
