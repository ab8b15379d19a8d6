/*
 * Fills in the model3d entries of the published story JSON. Each object node with a model3d object
 * whose id matches a Model3DObject design and a stored asset gets rounded bounds and a triangle
 * count, loses an animation clip its file lacks, and gets a rendered PNG poster when a renderer
 * exists. Each asset's bytes are read once per call. Inspect and Snapshot cache header parses and
 * rendered pictures by SHA-256 hash in process-wide dictionaries, and counters keyed by hash
 * record the real parses and renders. Complete first deletes lib/three and rewrites the three.js
 * files only when a model node exists.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using NortaRo.Core.Models3D;
using NortaRo.Core.Model;
using NortaRo.Core.IO;
using NortaRo.Player;

namespace NortaRo.Publish;

/// <summary>
/// Completes the HTML package for 3D models. Each model is given its bounds, its triangle count
/// and a rendered fallback picture. The bundled three.js files are written to lib/three/ only
/// when the package contains a model.
/// </summary>
internal static class Model3DPublishing
{
    /// <summary>
    /// Header parses keyed by the uppercase hex SHA-256 of the file; emptied as a whole when an
    /// insert finds more than 64 entries.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, ModelInfo> s_infos
        = new(StringComparer.Ordinal);
    /// <summary>
    /// Rendered PNG bytes keyed by the full snapshot key; emptied as a whole when an insert finds
    /// more than 48 entries.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte[]> s_posters
        = new(StringComparer.Ordinal);
    /// <summary>
    /// Counts of real parses per hash; clearing s_infos does not reset them.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> s_inspections
        = new(StringComparer.Ordinal);
    /// <summary>
    /// Counts of renderer calls per hash, including calls that returned null; cache hits are not
    /// counted.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> s_posterRenders
        = new(StringComparer.Ordinal);

    /// <summary>
    /// Hashes the bytes again to find the counter; a file never parsed gives 0.
    /// </summary>
    internal static int InspectionsOf(byte[] glb) => s_inspections.GetValueOrDefault(Hash(glb));
    internal static int PostersOf(byte[] glb) => s_posterRenders.GetValueOrDefault(Hash(glb));

    private static string Hash(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes));

    /// <summary>The same file is published in many courses in one sitting; the header read is <c>O(file)</c>.</summary>
    private static ModelInfo Inspect(byte[] bytes, string hash)
    {
        if (s_infos.TryGetValue(hash, out var cached)) return cached;
        s_inspections.AddOrUpdate(hash, 1, (_, n) => n + 1); // after the cache: measures real parses
        var info = GlbReader.Inspect(bytes);
        // With 65 entries held, the next new file empties the cache first, leaving that file as
        // its only entry.
        if (s_infos.Count > 64) s_infos.Clear();
        s_infos[hash] = info;
        return info;
    }

    public static void Complete(IReadOnlyList<System.Text.Json.Nodes.JsonObject> stories, Project project,
        IAssetStore store, string outDir, List<string> packageFiles, List<string> warnings)
    {
        // A package that no longer contains any model has no business shipping three.js.
        var libDir = Path.Combine(outDir, "lib/three".Replace('/', Path.DirectorySeparatorChar));
        // Runs before the early return below, so the folder is removed even when no model node is
        // found.
        if (Directory.Exists(libDir)) Directory.Delete(libDir, recursive: true);

        // Walk reaches objects at any depth; only nodes whose model3d value is a JSON object
        // count.
        var objects = stories.SelectMany(s => Walk(s))
            .Where(o => o["model3d"] is System.Text.Json.Nodes.JsonObject).ToList();
        if (objects.Count == 0) return;

        // Maps each design id to the first Model3DObject carrying it across slides and bank
        // slides; later duplicates are ignored.
        var designs = project.AllSlidesAndBankSlides()
            .SelectMany(s => s.AllObjects()).OfType<Model3DObject>()
            .GroupBy(m => m.Id).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        // Per-call cache by asset id that also stores null for a missing or failed file, so the
        // read and its warning happen once per asset.
        var read = new Dictionary<string, (byte[] Bytes, ModelInfo Info, string Hash)?>(StringComparer.Ordinal);
        // Node id to relative poster path, so a design shown in several stories is rendered and
        // added to packageFiles once.
        var posters = new Dictionary<string, string>(StringComparer.Ordinal);

        foreach (var node in objects)
        {
            var model = (System.Text.Json.Nodes.JsonObject)node["model3d"]!;
            var id = node["id"]?.GetValue<string>();
            // Nodes with no id, no matching design or no asset id are left as they are.
            if (id is null || !designs.TryGetValue(id, out var design) || design.AssetId is null) continue;
            var asset = project.FindAsset(design.AssetId);
            if (asset is null) continue;

            if (!read.TryGetValue(asset.Id, out var file))
            {
                file = null;
                try
                {
                    // A file the store does not have leaves file null without a warning.
                    if (store.Exists(asset))
                    {
                        var bytes = store.ReadAllBytes(asset);
                        var digest = Hash(bytes);
                        file = (bytes, Inspect(bytes, digest), digest);
                    }
                }
                // A missing or unreadable model must not abort the whole export.
                catch (Exception ex) when (ex is ModelImportException or IOException or UnauthorizedAccessException)
                {
                    warnings.Add($"3D model '{design.Name}': the model file could not be read ({ex.Message}).");
                }
                read[asset.Id] = file;
            }
            if (file is null) continue;

            var (_, info, hash) = file.Value;
            var b = info.Bounds;
            // Stored as [minX, minY, minZ, maxX, maxY, maxZ], each rounded to five decimals by R.
            model["bounds"] = new System.Text.Json.Nodes.JsonArray(
                R(b.Min.X), R(b.Min.Y), R(b.Min.Z), R(b.Max.X), R(b.Max.Y), R(b.Max.Z));
            model["tris"] = info.Triangles;
            // The clip name must match a clip in the file exactly; both clip and clipPlayback are
            // dropped together.
            if (model["clip"] is { } c && !info.Clips.Any(m => m.Name == c.GetValue<string>()))
            {
                model.Remove("clip");
                model.Remove("clipPlayback");
                warnings.Add($"3D model '{design.Name}': the animation '{c.GetValue<string>()}' is not in the model file and was left out.");
            }

            // A null poster is not remembered, so a later node with the same id calls Snapshot
            // again.
            if (!posters.TryGetValue(id, out var poster))
            {
                poster = Snapshot(design, file.Value.Bytes, hash, outDir, warnings);
                if (poster is not null)
                {
                    posters[id] = poster;
                    packageFiles.Add(poster);
                }
            }
            if (poster is not null) model["poster"] = poster;
        }

        // Reached only when at least one model node exists; each relative path uses '/' and is
        // converted for the local file system.
        foreach (var (rel, bytes) in ThreeJsResources.PublishedFiles())
        {
            var path = Path.Combine(outDir, rel.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, bytes);
            packageFiles.Add(rel);
        }
    }

    /// <summary>
    /// Upper bound in pixels for the longer side of a picture, reached unless the 2x cap applies
    /// first.
    /// </summary>
    private const int MaxSnapshot = 1024;

    /// <summary>Renders the fallback picture of a model; the picture cache is cleared rather than kept stale.</summary>
    private static string? Snapshot(Model3DObject model, byte[] glb, string hash, string outDir, List<string> warnings)
    {
        var renderer = ModelSnapshots.Renderer;
        if (renderer is null) return null; // no rendering engine on this machine: no image

        // Rendered at the size it is drawn, so the preview is as sharp as the slide itself.
        const int basis = 640;
        // A fixed width above zero is used, otherwise 640; the height is a fixed height above
        // zero, otherwise the width divided by a positive aspect ratio, otherwise square.
        var w = model.WidthMode == SizeMode.Fixed && model.Width > 0 ? model.Width : basis;
        var h = model.HeightMode == SizeMode.Fixed && model.Height > 0 ? model.Height
            : model.AspectRatio > 0 ? w / model.AspectRatio : w;
        // For a 256 by 256 model, 1024 / 256 is 4, capped at 2, giving 512 by 512 pixels; neither
        // side goes below 16.
        var scale = Math.Min(2.0, MaxSnapshot / Math.Max(w, h));
        var pw = Math.Max(16, (int)Math.Round(w * scale));
        var ph = Math.Max(16, (int)Math.Round(h * scale));

        // Keyed on the renderer, not just the bytes: two renderers can draw a different picture of one file.
        var snapshotKey = string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"{hash}|{model.GetView()}|{model.Lighting}|{model.Fill}|{pw}x{ph}|{RuntimeHelpers.GetHashCode(renderer)}");
        byte[] png;
        // A cache hit skips the renderer and the render counter.
        if (s_posters.TryGetValue(snapshotKey, out var cached))
        {
            png = cached;
        }
        else
        {
            // Only the listed exception types become a warning with no picture; any other
            // exception propagates out of Complete.
            try { png = renderer.RenderPng(model, glb, pw, ph); }
            catch (Exception ex) when (ex is InvalidOperationException or ModelImportException
                or System.Runtime.InteropServices.COMException or OutOfMemoryException)
            {
                warnings.Add($"3D model '{model.Name}': no fallback picture ({ex.Message}).");
                return null;
            }
            s_posterRenders.AddOrUpdate(hash, 1, (_, n) => n + 1);
            if (png is not null)
            {
                // Null results are not cached, so the same key renders again on the next call.
                if (s_posters.Count > 48) s_posters.Clear();
                s_posters[snapshotKey] = png;
            }
        }
        if (png is null) return null;

        // Named after the design id, so a second picture for that id overwrites the file; rel
        // keeps '/' while path uses local separators.
        var rel = "assets/model3d-" + model.Id + ".png";
        var path = Path.Combine(outDir, "assets", "model3d-" + model.Id + ".png");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, png);
        return rel;
    }

    /// <summary>
    /// Depth-first and pre-order: an object yields itself and then every object below it, arrays
    /// only descend, and scalars or null yield nothing.
    /// </summary>
    private static IEnumerable<System.Text.Json.Nodes.JsonObject> Walk(System.Text.Json.Nodes.JsonNode? node)
    {
        switch (node)
        {
            case System.Text.Json.Nodes.JsonObject o:
                yield return o;
                foreach (var (_, v) in o) foreach (var c in Walk(v)) yield return c;
                break;
            case System.Text.Json.Nodes.JsonArray a:
                foreach (var v in a) foreach (var c in Walk(v)) yield return c;
                break;
        }
    }

    /// <summary>
    /// Five decimal places, with the default midpoint rounding of Math.Round.
    /// </summary>
    private static double R(double v) => Math.Round(v, 5);
}
