namespace NortaRo.Player;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// The pinned three.js release that ships *inside* NortaRo: the core engine, the GLTF model loader,
/// the one module the loader imports, and the licence. Because they travel with the app, a model never
/// reaches out to a CDN and keeps rendering on a machine with no network.
/// </summary>
public static class ThreeJsResources
{
    /// <summary>three.js release the bundled files came from.</summary>
    public const string Version = "0.170.0";

    /// <summary>
    /// Where the library lives inside a course package.
    /// </summary>
    public const string Folder = "lib/three";

    /// <summary>The GLTF model loader module, as its path inside a course package.</summary>
    public const string LoaderModule = Folder + "/GLTFLoader.js";

    /// <summary>The three.js core ES module, as its path inside a course package.</summary>
    public const string CoreModule = Folder + "/three.module.min.js";

    private const string Prefix = "NortaRo.Vendor.three.";

    /// <summary>The files delivered inside every player package, as the relative paths the player fetches them under.</summary>
    public static IReadOnlyList<(string RelativePath, byte[] Content)> PublishedFiles() =>
        s_files.Select(f => (Folder + "/" + f, Rewrite(f, ReadRaw(f)))).ToList();

    /// <summary>The text of a bundled file as it was published.</summary>
    public static string ReadRaw(string fileName)
    {
        // A missing resource makes GetManifestResourceStream return null; throwing here stops a
        // package from being published without one of its files.
        using var stream = typeof(ThreeJsResources).Assembly.GetManifestResourceStream(Prefix + fileName)
            ?? throw new FileNotFoundException($"Vendored three.js file '{fileName}' is missing.", fileName);
        // This reader drops a leading byte-order mark, so the returned text never starts with one.
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Each name is both the resource suffix after Prefix and the file name under Folder, so
    /// "GLTFLoader.js" ships as "lib/three/GLTFLoader.js", which is LoaderModule.
    /// </summary>
    private static readonly string[] s_files =
    {
        "three.module.min.js",
        "GLTFLoader.js",
        "BufferGeometryUtils.js",
        "LICENSE.txt"
    };

    /// <summary>
    /// One adaptation only: the two bundled scripts that refer to the core by the bare specifier "three"
    /// and to their sibling utility by "../utils/BufferGeometryUtils.js" are pointed at the files next to them.
    /// Every other byte of every file is the released one.
    ///
    /// An ES module cannot import a bare specifier on its own unless the page declares an import map, so
    /// without this the loader would fail to load when the page has none.
    /// </summary>
    private static byte[] Rewrite(string file, string text)
    {
        if (file is "GLTFLoader.js" or "BufferGeometryUtils.js")
        {
            // The match includes the single quotes and semicolon exactly as the released files
            // write them.
            text = Replace(text, "from 'three';", "from './three.module.min.js';");
            text = Replace(text, "from '../utils/BufferGeometryUtils.js';", "from './BufferGeometryUtils.js';");
        }

        // Written out without a byte-order mark, so the files are the same bytes on every platform this ships from.
        return new UTF8Encoding(false).GetBytes(text);
    }

    /// <summary>
    /// Ordinal so culture never changes the match; when the expected text is absent, the text comes
    /// back unchanged and no error is raised.
    /// </summary>
    private static string Replace(string text, string expected, string replacement) =>
        text.Replace(expected, replacement, StringComparison.Ordinal);
}
