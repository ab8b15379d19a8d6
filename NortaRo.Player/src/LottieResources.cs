using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NortaRo.Player;

/// <summary>
/// The vendored <see href="https://airbnb.io/lottie/">lottie-web</see> "light" engine (<c>lottie_light.min.js</c>,
/// v5.12.2), embedded into the class library together with its licence file. Publishing copies the files into
/// <c>lib/lottie/</c>.
/// </summary>
public static class LottieResources
{
    /// <summary>The vendored lottie-web version.</summary>
    public const string Version = "5.12.2";

    /// <summary>The vendored files' folder, published next to the player page.</summary>
    public const string Folder = "lib/lottie";

    /// <summary>The vendored script's published path.</summary>
    public const string Script = Folder + "/lottie_light.min.js";

    private const string Prefix = "NortaRo.Vendor.lottie.";

    /// <summary>
    /// Order here fixes the order PublishedFiles returns; each name is appended to Prefix to form
    /// the embedded resource name.
    /// </summary>
    private static readonly string[] s_files = ["lottie_light.min.js", "LICENSE.md"];

    /// <summary>The files to publish: target-relative path and raw bytes, in a deterministic order.</summary>
    public static IReadOnlyList<(string RelativePath, byte[] Content)> PublishedFiles() =>
        [.. s_files.Select(f => (RelativePath: Folder + "/" + f, Content: ReadRaw(f)))];

    public static byte[] ReadRaw(string fileName)
    {
        // A missing resource surfaces as FileNotFoundException naming the file, since
        // GetManifestResourceStream returns null rather than throwing.
        using var stream = typeof(LottieResources).Assembly.GetManifestResourceStream(Prefix + fileName)
            ?? throw new FileNotFoundException("Vendored lottie-web file '" + fileName + "' is missing.", fileName);
        // Copying through a MemoryStream yields an exact-length array even when the resource
        // stream's length is not read up front.
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }
}
