/*
 * Produces perspective views of equirectangular panoramas as frozen BGRA bitmaps. Render first
 * checks a bounded cache of finished views, keyed by the picture's identity hash, the angles
 * rounded to three decimals and the pixel size. On a miss, SourceOf supplies the picture's decoded
 * pixels, held weakly per bitmap, and Draw casts one ray per output pixel into them. The view
 * cache is shared across threads and evicts oldest-first once it holds more than 64 entries.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Interactions;

namespace NortaRo.Wpf.Rendering
{
    /// <summary>
    /// Renders perspective views of equirectangular panoramas: decoded pixels
    /// are kept per <see cref="BitmapSource"/> identity, and one frozen raster
    /// is cached per distinct (source, yaw, pitch, fov, size) key.
    /// </summary>
    public static class PanoramaViews
    {
        public const int MaxSide = 960;
        private const int MaxCached = 64;

        /// <summary>
        /// ConditionalWeakTable ties each pixel copy to its bitmap's lifetime without keeping the
        /// bitmap alive.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<BitmapSource, Pixels>
            s_sources = new();
        private static readonly ConcurrentDictionary<string, BitmapSource> s_views
            = new(StringComparer.Ordinal);
        /// <summary>
        /// Records keys in insertion order for oldest-first eviction.
        /// </summary>
        private static readonly ConcurrentQueue<string> s_order = new();
        /// <summary>
        /// Counts Draw calls, that is, cache misses, and is updated atomically.
        /// </summary>
        private static int s_renderCount;
        public static int RenderCount { get => s_renderCount; }
        /// <summary>Snapshot pixel size: the longest side is capped at
        /// <see cref="MaxSide"/>, and each side is at least one pixel.</summary>
        public static (int Width, int Height) PixelSize(double w, double h)
        {
            w = Math.Max(1, w);
            h = Math.Max(1, h);
            // Example: 1920×1080 scales by 0.5 to 960×540, 400×300 keeps scale 1, and zero or
            // negative sizes become 1.
            double scale = Math.Min(1, MaxSide / Math.Max(w, h));
            return (Math.Max(1, (int)Math.Round(w * scale)), Math.Max(1, (int)Math.Round(h * scale)));
        }

        public static BitmapSource? Render(BitmapSource picture, double yaw, double pitch, double fov,
            int pixelWidth, int pixelHeight)
        {
            if (pixelWidth < 1 || pixelHeight < 1) return null;
            // Angles are formatted to three decimals in the invariant culture, so values that
            // differ only beyond that share one view.
            string key = FormattableString.Invariant(
                $"{RuntimeHelpers.GetHashCode(picture)}|{yaw:0.###}|{pitch:0.###}|{fov:0.###}|{pixelWidth}x{pixelHeight}");
            if (s_views.TryGetValue(key, out var cached)) return cached;
            var src = SourceOf(picture);
            if (src == null) return null;
            // Two threads missing on the same key may both draw, but only the one whose TryAdd
            // succeeds enqueues the key, so the queue holds no duplicates.
            var built = Draw(src, yaw, pitch, fov, pixelWidth, pixelHeight);
            Interlocked.Increment(ref s_renderCount);
            if (s_views.TryAdd(key, built)) s_order.Enqueue(key);
            // Evicts the oldest keys until the cache is back at 64.
            while (s_views.Count > MaxCached && s_order.TryDequeue(out var evicted))
                s_views.TryRemove(evicted, out _);
            return built;
        }

        private static Pixels? SourceOf(BitmapSource picture)
        {
            // A failure returns null without caching anything, so a later call retries the
            // conversion.
            if (s_sources.TryGetValue(picture, out var held)) return held;
            try
            {
                var bmp = picture.Format == PixelFormats.Bgra32
                    ? picture : new FormatConvertedBitmap(picture, PixelFormats.Bgra32, null, 0);
                // One int per pixel; on little-endian machines a Bgra32 pixel reads as 0xAARRGGBB.
                var data = new int[bmp.PixelWidth * bmp.PixelHeight];
                bmp.CopyPixels(data, bmp.PixelWidth * 4, 0);
                held = new Pixels(bmp.PixelWidth, bmp.PixelHeight, data);
                s_sources.AddOrUpdate(picture, held);
                return held;
            }
            catch (Exception ex) when (ex is InvalidOperationException or ArgumentException
                or System.Runtime.InteropServices.COMException or OutOfMemoryException)
            {
                return null;
            }
        }

        private static BitmapSource Draw(Pixels src, double yaw, double pitch, double fov,
            int pw, int ph)
        {
            var aspect = (double)pw / ph;
            var verticalFov = PanoramaMath.CoverFov(fov, aspect);
            double yawRad = yaw * (Math.PI / 180), pitchRad = pitch * (Math.PI / 180);
            double t = Math.Tan(verticalFov * (Math.PI / 180) / 2);
            // The camera basis comes from yaw and pitch: at yaw 0 and pitch 0, right is (1,0,0),
            // up is (0,1,0) and forward is (0,0,1), and positive pitch tilts forward toward +Y.
            double rX = Math.Cos(yawRad), rZ = -Math.Sin(yawRad);
            double uX = -Math.Sin(yawRad) * Math.Sin(pitchRad), uY = Math.Cos(pitchRad),
                   uZ = -Math.Cos(yawRad) * Math.Sin(pitchRad);
            double fX = Math.Sin(yawRad) * Math.Cos(pitchRad), fY = Math.Sin(pitchRad),
                   fZ = Math.Cos(yawRad) * Math.Cos(pitchRad);
            var outPx = new int[pw * ph];
            int sw = src.Width, sh = src.Height;
            var data = src.Data;
            Parallel.For(0, ph, row =>
            {
                // Pixel centers span −t..t vertically with row 0 at the top, and x is widened by
                // the aspect ratio.
                double ndcY = (1 - (row + 0.5) / ph * 2) * t;
                for (int col = 0; col < pw; col++)
                {
                    double ndcX = ((col + 0.5) / pw * 2 - 1) * t * aspect;
                    double dirX = ndcX * rX + ndcY * uX + fX;
                    double dirY = ndcY * uY + fY;
                    double dirZ = ndcX * rZ + ndcY * uZ + fZ;
                    double len = Math.Sqrt(dirX * dirX + dirY * dirY + dirZ * dirZ);
                    // Longitude comes from atan2(x, z) and latitude from the normalized y. Forward
                    // at yaw 0 therefore maps to u 0.5, the center column, and straight up maps to
                    // the top row.
                    double azimuth = Math.Atan2(dirX, dirZ);
                    double lat = Math.Asin(Math.Clamp(dirY / len, -1, 1));
                    double uReal = azimuth / (2 * Math.PI) + 0.5;
                    double vReal = 0.5 - lat / Math.PI;
                    // Nearest-neighbor sampling, with clamping that keeps u or v equal to 1 inside
                    // the image.
                    int sx = Math.Clamp((int)(uReal * sw), 0, sw - 1);
                    int sy = Math.Clamp((int)(vReal * sh), 0, sh - 1);
                    // ORing in 0xFF000000 forces the alpha byte to opaque. Each row writes only
                    // its own slice of outPx, so the parallel loop shares no writes.
                    outPx[row * pw + col] = data[sy * sw + sx] | unchecked((int)0xFF000000);
                }
            });
            var built = BitmapSource.Create(pw, ph, 96, 96, PixelFormats.Bgra32, null, outPx, pw * 4);
            built.Freeze();
            return built;
        }

        private sealed class Pixels
        {
            public Pixels(int width, int height, int[] data)
            {
                Width = width;
                Height = height;
                Data = data;
            }
            public int Width { get; }
            public int Height { get; }
            public int[] Data { get; }
        }
    }
}
