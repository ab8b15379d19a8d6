/*
 * Turns picture adjustments on image objects into pre-rendered files, then rewrites the story JSON
 * so it points at those files. BakeAsync gathers one job per slot: the empty string for the base
 * picture, plus each state's name. Jobs with the same asset id and adjust key share one task. A
 * semaphore limits how many run at once, and results are cached on disk under content and settings
 * hashes. PatchStory is meant to run with BakeAsync's result: it swaps in image URLs and strips
 * the effect keys that are now in the pixels.
 */
using NortaRo.Core;
using NortaRo.Core.IO;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace NortaRo.Publish;

public static class PictureEffectBaking
{
    /// <summary>
    /// Hashed together with each adjust key, so changing it changes every settings hash and
    /// therefore every cache and served file name.
    /// </summary>
    internal const string CacheVersion = "e1";

    /// <summary>
    /// Removed from baked image objects and their state pictures in PatchStory, because the baked
    /// pixels already carry these effects.
    /// </summary>
    public static readonly IReadOnlyList<string> BakedStoryKeys =
        ["brightness", "contrast", "recolor", "tintColor"];

    public static async Task<PictureEffectResult> BakeAsync(
        Project project,
        IEnumerable<ImageObject> images,
        IAssetStore store,
        IImageProcessor processor,
        string cacheDirectory,
        bool bakeAll,
        int parallelJobs,
        CancellationToken ct)
    {
        var messages = new List<string>();
        var jobs = new List<(ImageObject Image, string Slot, Asset Asset, PictureAdjust Adjust)>();
        foreach (var img in images)
        {
            var baseAdjust = PictureAdjust.From(img, project.Theme.ResolveColor);
            var variants = img.States.Where(st => st.Picture is not null)
                .Select(st => PictureAdjust.From(img, st.Picture!, project.Theme.ResolveColor))
                .ToList();
            // Only the test for skipping uses Needed; once one slot qualifies, every slot with a
            // usable asset is queued, even one whose own adjust is an identity.
            if (!Needed(baseAdjust, bakeAll) && !variants.Any(a => Needed(a, bakeAll)))
            {
                continue;
            }

            void Add(string slot, string? assetId, PictureAdjust a)
            {
                // Slots with no asset id, an unknown asset, or a file missing from the store get
                // no job; SVG files are left out as well.
                if (assetId is null || project.FindAsset(assetId) is not Asset asset
                    || !store.Exists(asset))
                {
                    return;
                }

                if (!Path.GetExtension(asset.FileName)
                    .ToLowerInvariant().Equals(".svg", StringComparison.Ordinal))
                {
                    jobs.Add((img, slot, asset, a));
                }
            }

            // The empty string names the base slot; PatchStory later looks it up under the same
            // key.
            Add(string.Empty, img.AssetId, baseAdjust);
            foreach (var st in img.States)
            {
                // A state's own image wins, and a state with only picture overrides reuses the
                // base asset; a state with neither gets a null id and is skipped. A state image
                // without a picture block gets the base adjust.
                Add(st.Name, st.ImageAssetId ?? (st.Picture is null ? null : img.AssetId),
                    st.Picture is null ? baseAdjust
                    : PictureAdjust.From(img, st.Picture, project.Theme.ResolveColor));
            }
        }

        var objectSlots = new Dictionary<string, Dictionary<string, BakedPicture>>(StringComparer.Ordinal);
        if (jobs.Count == 0)
        {
            // Returns before the cache directory is created when no jobs were found.
            return new(new Dictionary<string, IReadOnlyDictionary<string, BakedPicture>>(), messages);
        }

        Directory.CreateDirectory(cacheDirectory);
        // At least one slot, so a zero or negative parallelJobs still makes progress.
        var gate = new SemaphoreSlim(Math.Max(1, parallelJobs));
        // Keyed by asset id and adjust key, so identical work across objects or slots runs once.
        // lockObj guards this map and the messages list that BakeOne writes to.
        var produced = new Dictionary<(string Asset, string Key), Task<BakedPicture?>>();
        var lockObj = new object();
        var processed = await Task.WhenAll(jobs.Select(async j =>
        {
            BakedPicture? shared;
            Task<BakedPicture?> task;
            lock (lockObj)
            {
                if (!produced.TryGetValue((j.Asset.Id, j.Adjust.Key), out task!))
                {
                    task = Task.Run(async () =>
                    {
                        // The wait happens inside the task, so at most the semaphore's count of
                        // BakeOne calls run at once; cancellation throws from here.
                        await gate.WaitAsync(ct).ConfigureAwait(false);
                        try
                        {
                            return BakeOne(
                                j.Asset, () => store.OpenRead(j.Asset), j.Adjust,
                                processor,
                                cacheDirectory!, messages, lockObj, ct);
                        }
                        finally
                        {
                            gate.Release();
                        }
                    }, ct);
                    produced[(j.Asset.Id, j.Adjust.Key)] = task;
                }
            }

            shared = await task.ConfigureAwait(false);
            return (j.Image, j.Slot, shared);
        })).ConfigureAwait(false);

        foreach (var (img, slot, baked) in processed)
        {
            // Null means the processor rejected the image, so that slot is left out.
            if (baked is null)
            {
                continue;
            }

            if (!objectSlots.TryGetValue(img.Id, out Dictionary<string, BakedPicture>? slots))
            {
                objectSlots[img.Id] = slots = new Dictionary<string, BakedPicture>(StringComparer.Ordinal);
            }

            slots[slot] = baked;
        }

        // Objects without a baked base slot are dropped whole. For example, an SVG base with a PNG
        // state image bakes the state but publishes nothing for that object.
        foreach (var id in objectSlots.Where(p => !p.Value.ContainsKey(string.Empty)).Select(p => p.Key).ToList())
        {
            objectSlots.Remove(id);
        }

        return new(objectSlots.ToDictionary(p => p.Key, p => p.Value as IReadOnlyDictionary<string, BakedPicture>,
            StringComparer.Ordinal), messages);
    }

    public static void PatchStory(JsonNode node, PictureEffectResult baked)
    {
        if (baked.Objects.Count == 0)
        {
            return;
        }

        const string Prefix = "assets/";
        switch (node)
        {
            case JsonObject obj:
                // Matches only objects with kind "image" whose string id has baked slots;
                // everything else is just searched recursively.
                if (obj["kind"] is JsonValue k && k.TryGetValue<string>(out var kind) && kind == "image"
                    && obj["id"] is JsonValue idNode && idNode.TryGetValue<string>(out var id)
                    && baked.Objects.TryGetValue(id, out var slots))
                {
                    if (slots.TryGetValue(string.Empty, out var direct))
                    {
                        // Example: served name "my pic-ab12-fx3f.png" becomes
                        // "assets/my%20pic-ab12-fx3f.png".
                        obj["imageUrl"] = Prefix + Uri.EscapeDataString(direct.FileName);
                    }

                    foreach (var bakedKey in BakedStoryKeys)
                    {
                        obj.Remove(bakedKey);
                    }

                    if (obj["states"] is JsonArray states)
                    {
                        foreach (var state in states.OfType<JsonObject>())
                        {
                            var srcPic = state["props"]?["picture"] as JsonObject;
                            if (state["name"] is JsonValue nm && nm.TryGetValue<string>(out var stateName)
                                && slots.TryGetValue(stateName, out var sb))
                            {
                                // A state gets a URL only if it already had one or carries picture
                                // overrides; otherwise it keeps showing the base image.
                                if (state["imageUrl"] is not null || srcPic is not null)
                                {
                                    state["imageUrl"] = Prefix + Uri.EscapeDataString(sb.FileName);
                                }

                                if (srcPic is not null)
                                {
                                    foreach (var bakedKey in BakedStoryKeys)
                                    {
                                        srcPic.Remove(bakedKey);
                                    }
                                }
                            }
                        }
                    }
                }

                // Walks every child, including patched objects; null children match neither case
                // and are ignored.
                foreach (var (_, child) in obj.ToList())
                {
                    PatchStory(child!, baked);
                }

                break;
            case JsonArray arr:
                foreach (var child in arr.ToList())
                {
                    PatchStory(child!, baked);
                }

                break;
        }
    }

    /// <summary>
    /// An identity adjust is never baked; otherwise bakeAll forces baking, or the adjust must
    /// report that it needs it.
    /// </summary>
    internal static bool Needed(PictureAdjust a, bool all) =>
        !a.IsPixelIdentity && (all || a.NeedsBaking);

    private static BakedPicture? BakeOne(
        Asset asset,
        Func<Stream> source,
        PictureAdjust adjust,
        IImageProcessor processor,
        string cache,
        List<string> messages,
        object lockObj,
        CancellationToken ct)
    {
        var ext = Path.GetExtension(asset.FileName).ToLowerInvariant();
        // PNG when the adjust introduces alpha or the source type may hold transparency; otherwise
        // JPEG.
        var format = adjust.ProducesAlpha ||
                     ext is ".png" or ".gif" or ".webp" or ".bmp"
            ? ImageEncodeFormat.Png
            : ImageEncodeFormat.Jpeg;
        var outExt = ImageFormatSniffer.Extension(format);

        string fileHash;
        // The source is opened twice: once here to hash its content, and again inside
        // processor.Convert.
        using (var s = source())
        {
            fileHash = Convert.ToHexString(SHA256.HashData(s));
        }

        // First 10 lowercase hex characters of SHA-256 over adjust key plus CacheVersion.
        var settingsHash = Convert.ToHexString(
                SHA256.HashData(Encoding.UTF8.GetBytes(adjust.Key + CacheVersion)))[..10]
            .ToLowerInvariant();
        // The cache name depends on content, not on the asset, so identical files from different
        // assets share one cache entry.
        var name = fileHash[..40] + "-fx" + settingsHash + outExt;
        var path = Path.Combine(cache!, name);
        // Public name keeps the original base name and adds part of the content hash, so assets
        // with the same base name and settings but different content get distinct served names.
        var served = Path.GetFileNameWithoutExtension(asset.FileName) + "-" + fileHash[..10].ToLowerInvariant()
                     + "-fx" + settingsHash + outExt;
        // A cache hit returns without decoding the image.
        if (File.Exists(path))
        {
            return new(asset.Id, path, served);
        }

        // Writes to a unique temp file and then moves it over the target, so a file at the cache
        // path is complete.
        var tmp = Path.Combine(cache!, "tmp-" + Guid.NewGuid().ToString("N") + outExt);
        try
        {
            processor.Convert(source, Path.GetExtension(asset.FileName), tmp, new ImageEncodeOptions
            {
                Format = format, Quality = 92, AutoOrient = true, StripMetadata = true,
                Adjust = adjust
            }, ct);
            File.Move(tmp, path, true);
            return new(asset.Id, path, served);
        }
        catch (ImageRejectedException ex)
        {
            lock (lockObj)
            {
                messages!.Add(
                    $"Picture effects of '{asset.OriginalName}' could not be applied and are shown with browser filters only: {ex.Message}");
            }

            return null;
        }
        finally
        {
            // After a successful move the temp file is gone; cleanup errors are ignored so they
            // never mask the result.
            try
            {
                if (File.Exists(tmp!))
                {
                    File.Delete(tmp!);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
