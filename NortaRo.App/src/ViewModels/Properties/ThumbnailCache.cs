using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// Picture thumbnails — in the filmstrip, the slide properties and asset browser — decoded once
/// and kept for the next tile that wants them, up to <see cref="Capacity"/> at a time.
/// <para>
/// Only <see cref="DecodeWidth"/> pixels wide — what a thumbnail shows — is decoded, so a large
/// image does not cost its full size.
/// </para>
/// </summary>
public static class ThumbnailCache
{
    /// <summary>How many decoded thumbnails are held at once.</summary>
    public const int Capacity = 32;

    /// <summary>The width of a decoded image. Wider than any thumbnail is drawn, so there is a
    /// little to spare.</summary>
    public const int DecodeWidth = 160;

    /// <summary>Decodes since the last <see cref="Clear"/>, so the cache can be shown to spare
    /// decoding work.</summary>
    public static int Decodes { get; private set; }

    /// <summary>How many images the cache holds now.</summary>
    public static int Count { get { lock (s_lock) return s_map.Count; } }

    /// <summary>Drops every held image and resets <see cref="Decodes"/>.</summary>
    public static void Clear()
    {
        // Count and Clear share s_lock, so a reader never sees the map and the order list out of
        // step.
        lock (s_lock)
        {
            s_map.Clear();
            // The map and the list hold the same entries, one node per key, and must be emptied
            // together.
            s_order.Clear();
            Decodes = 0;
        }
    }

    /// <summary>The thumbnail of the picture at <paramref name="path"/>, decoded once at
    /// <see cref="DecodeWidth"/>; null when WPF cannot decode the file.</summary>
    public static ImageSource? Get(string path)
    {
        var info = new System.IO.FileInfo(path);
        var key = new Key(info.FullName, info.LastWriteTimeUtc, info.Length);
        lock (s_lock)
        {
            if (s_map.TryGetValue(key, out var node))
            {
                s_order.Remove(node);
                s_order.AddFirst(node);
                return node.Value.Image;
            }
        }
        ImageSource? image;
        try
        {
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.DecodePixelWidth = DecodeWidth;
            bitmap.UriSource = new Uri(info.FullName);
            bitmap.EndInit();
            bitmap.Freeze();
            image = bitmap;
        }
        catch (NotSupportedException)
        {
            image = null;
        }
        lock (s_lock)
        {
            Decodes++;
            if (!s_map.ContainsKey(key)) s_map[key] = s_order.AddFirst((key, image));
            while (s_order.Count > Capacity)
            {
                s_map.Remove(s_order.Last!.Value.Key);
                s_order.RemoveLast();
            }
        }
        return image;
    }

    /// <summary>The key is the file's own content version (its path, when it was written last
    /// and how many bytes) rather than its name. Saving a file with a new picture whose name
    /// happens to still be what it was must not show the old thumbnail.</summary>
    private readonly record struct Key(string Path, DateTime Written, long Length);

    /// <summary>Most recently used first.</summary>
    private static readonly LinkedList<(Key Key, ImageSource? Image)> s_order = new();
    /// <summary>
    /// Maps each key to its node in s_order, so an entry can be found and moved to the front
    /// without walking the list.
    /// </summary>
    private static readonly Dictionary<Key, LinkedListNode<(Key Key, ImageSource? Image)>> s_map = new();
    private static readonly object s_lock = new();
}
