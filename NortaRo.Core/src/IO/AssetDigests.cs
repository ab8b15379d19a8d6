using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.IO.Zip;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>
/// The content digest of an asset, answered without rehashing anything that has not changed.
/// </summary>
/// <remarks>
/// <para>A digest is a pure function of a file's bytes, so the cache cannot be wrong about
/// identity — only about whether the file is unchanged, and the file's length and last-write
/// time answer that.</para>
///
/// <para>The cache is keyed by full path and validated by size and write time. It is bounded:
/// once it holds more than <see cref="MaxCached"/> entries it is cleared.</para>
/// </remarks>
internal static class AssetDigests
{
    private const int MaxCached = 20_000;

    private static readonly ConcurrentDictionary<string, (long Length, long Ticks, AssetDigest Digest)> s_cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The digest of the asset's buffer, from the store that holds it.</summary>
    public static AssetDigest Of(IAssetStore store, Asset asset)
    {
        // A store that already hashed these bytes hands the result over instead of a second pass.
        if (store is PackageAssetStore package)
        {
            return package.DigestOf(asset);
        }

        string path = store.GetFilePath(asset);
        // A file on disk goes through the cache; otherwise the stream is hashed each time with
        // nothing cached.
        if (File.Exists(path))
        {
            return OfFile(path);
        }

        using Stream stream = store.OpenRead(asset);
        return AssetDigest.Compute(stream);
    }

    /// <summary>
    /// Reads a zip entry to the end, hashing its bytes and, when <paramref name="withCrc"/> is set,
    /// computing their CRC in the same pass.
    /// </summary>
    /// <remarks>
    /// <para>When <paramref name="copyTo"/> is given, the same read also writes the entry out to
    /// that file.</para>
    /// </remarks>
    public static (AssetDigest Digest, uint Crc) Read(ZipArchiveEntry entry, string? copyTo = null, bool withCrc = true)
    {
        using IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        // 128 << 10 is a 128 KiB buffer, rented and always returned in the finally even when
        // reading or writing throws.
        byte[] buffer = ArrayPool<byte>.Shared.Rent(128 << 10);
        // The CRC starts with all bits set and Finish produces the final value; when withCrc is
        // false the returned CRC is just the finished initial value.
        uint crc = uint.MaxValue;
        long length = 0;
        try
        {
            using Stream source = entry.Open();
            using FileStream? file = copyTo is null ? null : new FileStream(copyTo, FileMode.Create, FileAccess.Write, FileShare.None, 64 << 10);
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                hash.AppendData(buffer, 0, read);
                if (withCrc)
                {
                    crc = Crc32.Append(crc, buffer.AsSpan(0, read));
                }
                // The copy is written in the same pass, so the entry is decompressed only once.
                file?.Write(buffer, 0, read);
                length += read;
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }

        return (new AssetDigest(Convert.ToHexStringLower(hash.GetHashAndReset()), length), Crc32.Finish(crc));
    }

    /// <summary>The digest of a file, taken from the cache while its length and last-write time are unchanged.</summary>
    public static AssetDigest OfFile(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists)
        {
            throw new FileNotFoundException("The media file is missing.", path);
        }

        // The full path is the key, compared without regard to case, so different spellings of one
        // file share an entry.
        string key = info.FullName;
        long ticks = info.LastWriteTimeUtc.Ticks;
        // A hit needs both the same length and the same write time; changing either forces a
        // rehash.
        if (s_cache.TryGetValue(key, out (long Length, long Ticks, AssetDigest Digest) cached)
            && cached.Length == info.Length && cached.Ticks == ticks)
        {
            return cached.Digest;
        }

        var digest = AssetDigest.OfFile(path);
        // The whole cache is dropped rather than evicted piecemeal, so it can reach just past
        // 20,000 before it resets to empty.
        if (s_cache.Count > MaxCached)
        {
            s_cache.Clear();
        }

        // Stores the length and time read before hashing, so a file that changed during hashing
        // mismatches on its next lookup.
        s_cache[key] = (info.Length, ticks, digest);
        return digest;
    }

    /// <summary>
    /// What an asset's digest is already known to be, without computing one — <c>null</c> when
    /// nothing known covers these bytes and a hash is genuinely required.
    /// </summary>
    /// <remarks>
    /// <para>A package store is asked for the digest it already knows; otherwise, and for a
    /// package store that does not know it, the file on disk under the asset's name is looked
    /// up in the cache with the same length and write-time test <see cref="OfFile"/> uses.</para>
    /// </remarks>
    public static AssetDigest? TryKnown(IAssetStore store, Asset asset)
    {
        // With no file name there is no path to look up, so the answer is "unknown".
        if (string.IsNullOrEmpty(asset.FileName))
        {
            return null;
        }

        if (store is PackageAssetStore package)
        {
            // When the package does not know the digest, its on-disk copy under the sanitised name
            // is checked in the cache.
            return package.TryKnownDigest(asset) ?? TryCached(Path.Combine(package.RootDirectory, FileAssetStore.SafeName(asset.FileName)));
        }

        try
        {
            return TryCached(store.GetFilePath(asset));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }

    private static AssetDigest? TryCached(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists)
        {
            return null;
        }

        // This only reads the cache; a miss or a stale entry returns null and never computes a
        // hash.
        return s_cache.TryGetValue(info.FullName, out (long Length, long Ticks, AssetDigest Digest) cached)
            && cached.Length == info.Length && cached.Ticks == info.LastWriteTimeUtc.Ticks
            ? cached.Digest
            : null;
    }
}
