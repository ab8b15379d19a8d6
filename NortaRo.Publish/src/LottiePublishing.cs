using System.Text;
using System.Text.Json.Nodes;
using NortaRo.Core.IO;
using NortaRo.Core.Media.Lottie;
using NortaRo.Core.Model;
using NortaRo.Player;

namespace NortaRo.Publish;

/// <summary>The package-side work for animations.
/// <para>Each animation file's data is written as a small script under <c>assets/</c> that registers it
/// in a window global, and every page animation that uses the file points its <c>script</c> at it.
/// The player's Lottie library files are shipped only when some page has an animation.</para></summary>
internal static class LottiePublishing
{
    /// <summary>The window global the animation data is registered under.</summary>
    public const string DataGlobal = "CF_LOTTIE";

    /// <summary>Writes each animation's data as a script beside the package's assets, points the
    /// stories' animations at it and ships the Lottie library files.</summary>
    public static void Complete(
        IReadOnlyList<JsonObject> stories, Project project, IAssetStore store, string outDir,
        List<string> packageFiles, List<string> warnings)
    {
        // Any previous export's copy of the library goes first; it is written again below only
        // when a page has an animation.
        string libDir = Path.Combine(outDir, "lib/lottie".Replace('/', Path.DirectorySeparatorChar));
        if (Directory.Exists(libDir)) Directory.Delete(libDir, recursive: true);

        List<JsonObject> referrers = stories.SelectMany(Walk)
            .Where(o => o["lottie"] is JsonObject { } l && l["src"] is not null).ToList();
        if (referrers.Count == 0) return;

        Dictionary<string, LottieObject> model = project.AllSlidesAndBankSlides()
            .SelectMany(s => s.AllObjects()).OfType<LottieObject>()
            .GroupBy(m => m.Id).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
        // One small .js per distinct animation file; every page that shows it points its script at it.
        Dictionary<string, string?> sidecar = new(StringComparer.Ordinal);
        foreach (JsonObject referrer in referrers)
        {
            JsonObject animation = (JsonObject)referrer["lottie"]!;
            string? id = referrer["id"]?.GetValue<string>();
            // Pages whose id matches no animation object, or whose object has no file, are left
            // without a script and produce no warning.
            if (id is null || !model.TryGetValue(id, out LottieObject? item) || item.AssetId is null) continue;
            Asset? asset = project.FindAsset(item.AssetId);
            if (asset is null) continue;
            // The outcome per asset is cached, null included, so a missing or unreadable file
            // warns once however many pages use it.
            if (!sidecar.TryGetValue(asset.Id, out string? src))
            {
                src = null;
                try
                {
                    if (store.Exists(asset))
                    {
                        LottieInfo info = LottieImport.Read(store.ReadAllBytes(asset));
                        // The script is referenced through an escaped URL path but written to disk
                        // under the raw file name; the registry key is the escaped path without
                        // ".js", e.g. "assets/a%20b.json" for file "a b.json".
                        string name = Uri.EscapeDataString(asset.FileName);
                        string path = $"assets/{name}";
                        src = $"{path}.js";
                        // Registers the animation data in a global, keyed by its path in the package.
                        string scriptSource =
                            $"(window.{DataGlobal}=window.{DataGlobal}||{{}})" +
                            $"[{JsonValue.Create(path).ToJsonString()}]" +
                            $"={info.Json};\n";
                        string target = Path.Combine(outDir, "assets", $"{asset.FileName}.js");
                        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                        // UTF-8 without a byte order mark keeps the script's first character the
                        // opening parenthesis.
                        File.WriteAllText(target, scriptSource, new UTF8Encoding(false));
                        packageFiles.Add($"assets/{asset.FileName}.js");
                    }
                    else
                        warnings.Add($"Animation '{item.Name}': the animation file is missing.");
                }
                catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException)
                {
                    // A corrupt or unreadable file becomes a warning rather than failing the whole publish.
                    warnings.Add($"Animation '{item.Name}': the animation file could not be read ({ex.Message}).");
                }
                sidecar[asset.Id] = src;
            }
            if (src is not null)
                animation["script"] = src;
        }

        // The player's Lottie library files ship with every package that has an animation.
        foreach ((string path, byte[] bytes) in LottieResources.PublishedFiles())
        {
            string target = Path.Combine(outDir, path.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.WriteAllBytes(target, bytes);
            packageFiles.Add(path);
        }
    }

    /// <summary>Every JSON object in a subtree, including the node itself.</summary>
    private static IEnumerable<JsonObject> Walk(JsonNode? node)
    {
        // Values that are neither objects nor arrays yield nothing; the walk is lazy and runs once
        // when the referrers are materialized.
        switch (node)
        {
            case JsonObject o:
                yield return o;
                foreach ((_, JsonNode? child) in o)
                    foreach (JsonObject d in Walk(child)) yield return d;
                break;
            case JsonArray a:
                foreach (JsonNode? child in a)
                    foreach (JsonObject d in Walk(child)) yield return d;
                break;
        }
    }
}
