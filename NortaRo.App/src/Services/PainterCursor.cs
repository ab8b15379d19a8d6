using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NortaRo.App.Services;

/// <summary>The custom mouse cursor the Animation Painter shows — an arrow with the painter's badge
/// icon at its lower right. Baked from a drawing at runtime, since the badge comes from the same
/// XAML resources the buttons use, and wrapped into a .cur file with its hot spot at the arrow's tip.</summary>
public static class PainterCursor
{
    /// <summary>The cursor bitmap size in pixels.</summary>
    public const int Size = 32;

    /// <summary><paramref name="iconKey"/>'s cursor — the arrow with the badge drawing —
    /// or null when the drawing isn't a resource or the cursor image won't build (the caller falls back
    /// to the system cursor). One per icon, built once.</summary>
    public static Cursor? For(string iconKey)
    {
        if (s_cache.TryGetValue(iconKey, out var cursor)) return cursor;
        if (Application.Current?.TryFindResource(iconKey) is not ImageSource badge) return null;
        try
        {
            // The hot spot at (1, 1) matches the arrow tip drawn in Render.
            cursor = new Cursor(new MemoryStream(CurFile(Render(badge), 1, 1)), scaleWithDpi: true);
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or COMException)
        {
            // The failure is not cached, so a later call tries to build the cursor again.
            return null; // a cursor must never fail painter setup
        }
        // Only successful builds are cached; a missing resource returns null before caching and is
        // looked up again next time.
        s_cache[iconKey] = cursor;
        return cursor;
    }

    /// <summary>The arrow, filled white with a black outline, and the badge inside a small rounded
    /// white plate at its lower right, bitmapped as non-premultiplied BGRA.</summary>
    public static BitmapSource Render(ImageSource? badge)
    {
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            // The arrow body with its tip at (1, 1), the click point. A closed path, so its outline
            // is one even ring (round joins).
            const string arrow = "M1,1 L1,17 L5,13 L8,20 L10.5,19 L7.6,12.2 L13,12.2 Z";
            var body = Geometry.Parse(arrow);
            dc.DrawGeometry(Brushes.White, new Pen(Brushes.Black, 1) { LineJoin = PenLineJoin.Round }, body);
            if (badge is not null)
            {
                // The plate's outline at half-pixel offsets lands on whole pixel columns, and the
                // badge sits half a pixel inside it.
                dc.DrawRoundedRectangle(Brushes.White, new Pen(new SolidColorBrush(Color.FromArgb(144, 64, 64, 64)), 1),
                    new Rect(12.5, 12.5, 19, 19), 3, 3);
                // The badge itself, inside the plate.
                dc.DrawImage(badge, new Rect(13, 13, 18, 18));
            }
        }
        var bitmap = new RenderTargetBitmap(Size, Size, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        // RenderTargetBitmap only renders premultiplied Pbgra32, so it is converted to the
        // straight alpha the .cur data carries.
        var converted = new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
        // Frozen so the bitmap can be shared and read from other threads.
        converted.Freeze();
        return converted;
    }

    /// <summary>Wraps a bitmap, converted to 32-bit BGRA, into a one-image Windows cursor (.cur) file,
    /// hot spot at (<paramref name="hotX"/>, <paramref name="hotY"/>), for <see cref="Cursor"/>'s
    /// stream constructor. Fully transparent pixels are set in the AND mask.</summary>
    public static byte[] CurFile(BitmapSource image, int hotX, int hotY)
    {
        var width = image.PixelWidth;
        var height = image.PixelHeight;
        var pixels = new byte[width * height * 4];
        // The input is converted again here, so callers may pass any pixel format.
        new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0).CopyPixels(pixels, width * 4, 0);
        // One bit per pixel, padded to 4-byte rows; 32 pixels wide gives 4 bytes a row.
        var maskRow = (width + 31) / 32 * 4; // the AND mask's rows, 32-bit aligned
        // For a 32×32 image that is 40 + 4096 + 128 = 4264 bytes.
        var imageSize = 40 + pixels.Length + maskRow * height; // BITMAPINFOHEADER + colors + mask
        using var file = new MemoryStream();
        using (var writer = new BinaryWriter(file))
        {
            writer.Write((short)0);                  // reserved
            writer.Write((short)2);                  // type: cursor
            writer.Write((short)1);                  // one image
            // The directory stores the size in one byte, so 256 or more is written as 0.
            writer.Write((byte)(width >= 256 ? 0 : width));   // 0 means 256
            writer.Write((byte)(height >= 256 ? 0 : height));
            writer.Write((byte)0); // palette colors (none in a 32-bit image)
            writer.Write((byte)0); // reserved
            writer.Write((short)hotX);
            writer.Write((short)hotY);
            writer.Write(imageSize);
            // 6-byte header plus one 16-byte directory entry puts the image data at offset 22.
            writer.Write(22); // the image data's offset
            // The image itself: a bitmap with the cursor's doubled data height — the colour part
            // bottom-up, then the AND mask.
            writer.Write(40);            // BITMAPINFOHEADER size
            writer.Write(width);
            // Cursor bitmaps declare twice the height, covering the colour rows and then the mask
            // rows.
            writer.Write(height * 2);    // data height covers the XOR and AND parts
            writer.Write((short)1);      // planes
            writer.Write((short)32);     // bits per pixel
            writer.Write(0);             // BI_RGB
            writer.Write(pixels.Length + maskRow * height);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            // DIB rows are stored bottom-up, so the last pixel row is written first.
            for (var row = height - 1; row >= 0; row--)
            {
                writer.Write(pixels, row * width * 4, width * 4);
            }
            var mask = new byte[maskRow];
            // The mask runs bottom-up too, matching the colour rows.
            for (var row = height - 1; row >= 0; row--)
            {
                Array.Clear(mask, 0, maskRow);
                for (var col = 0; col < width; col++)
                {
                    // Fully transparent pixels are masked in.
                    if (pixels[(row * width + col) * 4 + 3] == 0)
                    {
                        // The leftmost pixel is the high bit of each mask byte.
                        mask[col / 8] |= (byte)(0x80 >> (col % 8));
                    }
                }
                writer.Write(mask);
            }
            writer.Flush();
            // ToArray runs before the writer is disposed, while the stream is still open.
            return file.ToArray();
        }
    }

    private static readonly Dictionary<string, Cursor> s_cache = new();
}
