using NortaRo.Core.IO.Parts;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>The assets with their entry names decided for a particular project.</summary>
/// <remarks>
/// One place decides this, so the two ways a project is written out, and the screen that reports on
/// it, all describe the same package.
/// </remarks>
internal sealed class AssetPlan {
    private AssetPlan(IReadOnlyList<PlannedAsset> items) => Items = items;

    /// <summary>The assets in project order, including those whose bytes are shared.</summary>
    public IReadOnlyList<PlannedAsset> Items { get; }

    /// <summary>The assets that write a byte of their own.</summary>
    public IEnumerable<PlannedAsset> Owners => Items.Where(i => i.Writes);

    /// <summary>The entry names of every asset, in project order; for the part's index.</summary>
    public IReadOnlyList<AssetEntryInfo> Rows {
        // A fresh list on every read, so a caller that keeps or changes the rows never touches the
        // plan's items.
        get {
            var rows = new List<AssetEntryInfo>();
            rows.AddRange(Items.Select(i => i.Row));
            return rows;
        }
    }

    /// <summary>How many assets ride another's bytes.</summary>
    public int SharedCount => Items.Count(i => !i.Writes);

    /// <summary>The same plan with every asset writing its own entry.</summary>
    public AssetPlan WithoutSharing() {
        var items = new List<PlannedAsset>();
        // Every entry is named after the asset's own file, so nothing is shared and every asset
        // owns its bytes.
        items.AddRange(Items.Select(i => i with { Entry = $"assets/{i.File}", Writes = true }));
        return new AssetPlan(items);
    }

    /// <summary>
    /// The plan for <paramref name="assets"/>; <paramref name="existing"/> lists the entry names a
    /// group digest already has inside the container being written into this time.
    /// </summary>
    public static AssetPlan Build(IReadOnlyList<Asset> assets, IAssetStore store,
        Func<AssetDigest, IEnumerable<string>>? existing = null, bool checkPackageEntries = true) {
        var members = new List<(Asset Asset, string File, AssetDigest Digest)>();
        // Names compare case-insensitively, so "A.png" and "a.png" count as one file and only the
        // first is planned.
        var handled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var asset in assets) {
            if (string.IsNullOrEmpty(asset.FileName)) continue;
            string file = FileAssetStore.SafeName(asset.FileName);
            // A repeated file name is planned once; later assets with the same name get no item of
            // their own.
            if (!handled.Add(file)) continue;
            // A file that cannot be read cleanly is skipped, so that one bad asset never spoils the
            // whole course.
            if (checkPackageEntries && store is PackageAssetStore packageStore) packageStore.EnsureVerified(file);
            // An asset whose file is missing gets no item at all, rather than an entry with no
            // bytes behind it.
            if (!store.Exists(asset)) continue;
            AssetDigest digest;
            try { digest = AssetDigests.Of(store, asset); }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) { continue; }
            members.Add((asset, file, digest));
        }

        // Maps each planned file to its digest, so an existing entry named after another group's
        // file can be refused.
        var groupOf = members.ToDictionary(m => m.File, m => m.Digest, StringComparer.OrdinalIgnoreCase);
        // The entry name for each group is fixed first, from the entries that already exist, so
        // an asset moved in joins the group without renaming the files it is saved next to.
        var freed = new Dictionary<AssetDigest, string>();
        var items = new List<PlannedAsset>(members.Count);
        foreach (var group in members.GroupBy(m => m.Digest)) {
            var group_members = group.ToList();
            string? entry = null;
            if (existing is not null) {
                var inside = existing(group.Key).ToList();
                // An existing entry named after one of the group's own files wins; failing that,
                // any existing entry not named after a member of a different group.
                entry = inside.FirstOrDefault(e => group_members.Any(m =>
                        string.Equals(e, $"assets/{m.File}", StringComparison.OrdinalIgnoreCase))) ??
                    inside.FirstOrDefault(e => !groupOf.TryGetValue(e["assets/".Length..], out var owner) || owner == group.Key);
            }
            // With no usable existing entry, the group is named after its first member in project
            // order.
            entry ??= $"assets/{group_members[0].File}";
            freed[group.Key] = entry;
        }
        // The owner of each group is the member whose own entry name was chosen, else its first member.
        var owner_of = new Dictionary<AssetDigest, string>();
        foreach (var group in members.GroupBy(m => m.Digest)) {
            string entry = freed[group.Key];
            string owner = (group.FirstOrDefault(m => string.Equals($"assets/{m.File}", entry,
                StringComparison.OrdinalIgnoreCase)).File ?? group.First().File);
            owner_of[group.Key] = owner;
        }
        foreach (var (asset, file, digest) in members) {
            items.Add(new PlannedAsset(asset, file, freed[digest], digest,
                string.Equals(owner_of[digest], file, StringComparison.OrdinalIgnoreCase)));
        }

        var plan = new AssetPlan(items);
        // With sharing turned off, the grouping work is dropped and each asset writes its own
        // entry.
        return ProjectFile.ShareIdenticalMedia ? plan : plan.WithoutSharing();
    }
}
