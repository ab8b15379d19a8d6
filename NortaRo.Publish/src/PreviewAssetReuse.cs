using System.Globalization;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>
/// Lets successive preview builds share the asset copies an earlier build made: an unchanged asset is copied from
/// the earlier build's file, with the hash it had, instead of being read from the project again. One instance
/// serves the builds of one preview; <see cref="Auto"/> is the one shared by builds that bring none.
/// </summary>
public sealed class PreviewAssetReuse
{
    private readonly object _gate = new();
    private readonly Dictionary<string, (string Path, string Hash)> _copies = new(StringComparer.Ordinal);

    /// <summary>The instance used when a preview names none.</summary>
    public static PreviewAssetReuse Auto { get; } = new();

    /// <summary>Starts a build: copies whose file is gone (an older preview folder was cleaned up) are forgotten.</summary>
    public void Begin()
    {
        lock (_gate)
        {
            foreach (var key in _copies.Where(c => !File.Exists(c.Value.Path)).Select(c => c.Key).ToList())
            {
                _copies.Remove(key);
            }
        }
    }

    /// <summary>The key of an asset's stored file: its path, size and write time. Null when the store keeps no file
    /// for it on disk, which is never reused.</summary>
    public static string? Key(IAssetStore store, Asset asset)
    {
        string path;
        try
        {
            path = store.GetFilePath(asset);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException or NotSupportedException)
        {
            return null;
        }

        var info = new FileInfo(path);
        return info.Exists
            ? string.Create(CultureInfo.InvariantCulture, $"{info.FullName}|{info.Length}|{info.LastWriteTimeUtc.Ticks}")
            : null;
    }

    /// <summary>Copies the earlier build's file for <paramref name="key"/> to <paramref name="destination"/> and returns
    /// its hash; null when there is none to reuse.</summary>
    public string? TryReuse(string? key, string destination)
    {
        if (key == null)
        {
            return null;
        }

        (string Path, string Hash) copy;
        lock (_gate)
        {
            if (!_copies.TryGetValue(key, out copy))
            {
                return null;
            }
        }

        try
        {
            File.Copy(copy.Path, destination, overwrite: true);
            return copy.Hash;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            lock (_gate)
            {
                _copies.Remove(key);
            }

            return null;
        }
    }

    /// <summary>Records the copy a build made for <paramref name="key"/>.</summary>
    public void Remember(string? key, string path, string hash)
    {
        if (key == null)
        {
            return;
        }

        lock (_gate)
        {
            _copies[key] = (path, hash);
        }
    }

    /// <summary>Points <paramref name="key"/> at another copy with the same content (its own copy was deleted as a
    /// duplicate).</summary>
    public void Repoint(string? key, string path)
    {
        if (key == null)
        {
            return;
        }

        lock (_gate)
        {
            if (_copies.TryGetValue(key, out var copy))
            {
                _copies[key] = (path, copy.Hash);
            }
        }
    }
}
