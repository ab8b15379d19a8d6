using System.IO;
using System.Windows.Media.Imaging;

namespace NortaRo.Wpf.Rendering;

/// <summary>Bounded cache of decoded bitmaps. It evicts least-recently-used bitmaps until the total is
/// back under <see cref="LimitBytes"/>, so there is always an exact answer to "how big is this cache
/// right now".
///
/// Each entry is keyed on a path, with a time stamp as its tag. A lookup with a different stamp drops
/// the entry. SizeOf counts the decoded pixels at four bytes each, not the encoded bytes.</summary>
public sealed class DecodedImageCache
{
    /// <summary>One decoded bitmap with its tag and its counted size.</summary>
    private sealed record Entry(string Key, DateTime Stamp, BitmapSource Image, long Bytes);

    private readonly object _gate = new();
    private readonly Dictionary<string, LinkedListNode<Entry>> _map = new(StringComparer.OrdinalIgnoreCase);
    private readonly LinkedList<Entry> _order = new(); // newest <-> oldest
    private long _bytes;

    public DecodedImageCache(long limitBytes) => LimitBytes = limitBytes;

    public long LimitBytes { get; }
    public long Bytes { get { lock (_gate) return _bytes; } }
    public int Count { get { lock (_gate) return _map.Count; } }

    /// <summary>
    /// Pixels times four, so a 100 by 50 bitmap counts as 20000 bytes. A zero-sized bitmap still
    /// counts as 1.
    /// </summary>
    public static long SizeOf(BitmapSource image) =>
        Math.Max(1L, (long)image.PixelWidth * image.PixelHeight * 4);

    public BitmapSource? TryGet(string key, DateTime stamp)
    {
        // Every read and write of the map, the list and the byte total happens under this lock, so
        // the three always agree.
        lock (_gate)
        {
            if (!_map.TryGetValue(key, out var node))
                return null;
            // A different stamp means the file changed after it was decoded, so the stale bitmap
            // is dropped rather than returned.
            if (node.Value.Stamp != stamp)
            {
                Remove(node);
                return null;
            }
            // Moving the hit to the front keeps the tail as the eviction candidate in Add.
            _order.Remove(node); _order.AddFirst(node); // least-recently-used order
            return node.Value.Image;
        }
    }

    public void Add(string key, DateTime stamp, BitmapSource image)
    {
        long bytes = SizeOf(image);
        lock (_gate)
        {
            // Replacing a key first subtracts the old entry's bytes, so the total never counts one
            // key twice.
            if (_map.TryGetValue(key, out var existing))
                Remove(existing);
            // An image bigger than the whole budget is never cached — caching it would evict
            // everything and still leave the cache over budget.
            if (bytes > LimitBytes)
                return;
            _map[key] = _order.AddFirst(new Entry(key, stamp, image, bytes));
            _bytes += bytes;
            // Evicts from the tail until the total fits. The new entry is at the head and fits
            // alone, so the loop stops before reaching it.
            while (_bytes > LimitBytes && _order.Last is { } oldest)
                Remove(oldest);
        }
    }

    /// <summary>Drop everything under <paramref name="folder"/>. Returns the count removed.</summary>
    public int RemoveUnder(string folder)
    {
        // The trailing separator stops a folder "C:\a" from also matching keys under "C:\ab". Keys
        // must be full paths in the same form for the prefix to match.
        var prefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;
        lock (_gate)
        {
            // The matches are copied to a list first because Remove changes the dictionary being
            // enumerated.
            var doomed = _map.Values.Where(n =>
                n.Value.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var node in doomed)
                Remove(node);
            return doomed.Count;
        }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _map.Clear();
            _order.Clear();
            _bytes = 0;
        }
    }

    /// <summary>
    /// Callers must hold the lock; this keeps the map, the order list and the byte total in step.
    /// </summary>
    private void Remove(LinkedListNode<Entry> node)
    {
        _order.Remove(node);
        _map.Remove(node.Value.Key);
        _bytes -= node.Value.Bytes;
    }
}
