using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// Identifies an image from its leading bytes.
/// </summary>
public static class ImageFormatSniffer
{
    /// <summary>How many leading bytes are needed to identify any supported container.</summary>
    public const int HeaderLength = 64;

    /// <summary>
    /// Camera RAW extensions. A file with a TIFF-style signature under one of these is taken for
    /// camera RAW rather than for an ordinary TIFF. Matched case-insensitively.
    /// </summary>
    public static readonly IReadOnlySet<string> RawExtensions = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
    {
        ".dng", ".cr2", ".cr3", ".crw", ".nef", ".nrw", ".arw", ".srf", ".sr2", ".orf",
        ".rw2", ".raf", ".pef", ".srw", ".erf", ".kdc", ".dcr", ".mrw", ".3fr", ".mef",
        ".mos", ".iiq", ".x3f",
    };

    /// <summary>
    /// File types accepted for import, followed by the camera RAW extensions.
    /// </summary>
    public static readonly IReadOnlyList<string> ImportExtensions = new List<string>
    {
        ".png", ".jpg", ".jpeg", ".jpe", ".jfif", ".gif", ".webp", ".avif", ".heic", ".heif",
        ".bmp", ".dib", ".tif", ".tiff", ".tga", ".ico", ".psd", ".psb", ".emf", ".wmf",
    }.Concat(RawExtensions).ToList();

    /// <summary>
    /// The dialog filter pattern these extensions add up to, optionally with SVG. Generated here
    /// rather than written in each host so the hosts cannot drift apart.
    /// </summary>
    public static string DialogPattern(bool includeSvg)
        => string.Join(";", ImportExtensions
            .Concat(includeSvg ? new[] { ".svg" } : System.Array.Empty<string>())
            .Select(e => "*" + e));

    /// <summary>Whether a name's extension is one we import.</summary>
    public static bool IsImportExtension(string path)
    {
        // Path.GetExtension returns an empty string for a name with no extension, so such a name
        // is never accepted.
        var ext = Path.GetExtension(path);
        // SVG is checked on its own because it is not in ImportExtensions; DialogPattern adds it
        // only on request.
        return ext.Equals(".svg", System.StringComparison.OrdinalIgnoreCase)
            || ImportExtensions.Contains(ext, System.StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Reads the first bytes of a file and classifies them.</summary>
    public static ImageFormatKind Detect(string path)
    {
        // 64 bytes is enough to reach every offset tested below: the EMF signature at 40, the TGA
        // header up to 18, and the ftyp brands.
        Span<byte> header = stackalloc byte[HeaderLength];
        int read;
        // A single Read may return fewer bytes than asked for, so ReadAtMost loops. The stream is
        // closed before classifying.
        using (var stream = File.OpenRead(path)) read = ReadAtMost(stream, header);
        // A file shorter than the header is classified on just the bytes that were read, and the
        // checks below guard each length.
        return Detect(header[..read], Path.GetExtension(path));
    }

    /// <summary>Classifies a header span. The extension breaks ties the bytes alone cannot.</summary>
    public static ImageFormatKind Detect(ReadOnlySpan<byte> h, string extension)
    {
        // The extension is lowercased once so the later `==` comparisons act case-insensitively. A
        // null extension is treated as none.
        var ext = (extension ?? string.Empty).ToLowerInvariant();
        // Every check below reads at least h[0..3], so anything shorter cannot be identified.
        if (h.Length < 4) return ImageFormatKind.Unknown;

        // PNG: 89 50 4E 47 0D 0A 1A 0A.
        if (h.Length >= 8 && h[0] == 0x89 && h[1] == 0x50 && h[2] == 0x4E && h[3] == 0x47
            && h[4] == 0x0D && h[5] == 0x0A && h[6] == 0x1A && h[7] == 0x0A) return ImageFormatKind.Png;

        // JPEG: FF D8 FF.
        if (h[0] == 0xFF && h[1] == 0xD8 && h[2] == 0xFF) return ImageFormatKind.Jpeg;

        // GIF87a / GIF89a.
        if (h.Length >= 6 && h[0] == 0x47 && h[1] == 0x49 && h[2] == 0x46 && h[3] == 0x38
            && (h[4] == 0x37 || h[4] == 0x39) && h[5] == 0x61)
            return ImageFormatKind.Gif;

        // RIFF....WEBP.
        if (h.Length >= 12 && Ascii(h, 0, "RIFF") && Ascii(h, 8, "WEBP"))
            return ImageFormatKind.WebP;

        // ISO-BMFF family: HEIC/AVIF, or a Canon CR3 (its own brand inside an ordinary `ftyp`).
        if (h.Length >= 12 && Ascii(h, 4, "ftyp"))
            return IsoBrand(h, ext);

        // BMP: "BM" and room for the file header.
        if (h[0] == 0x42 && h[1] == 0x4D && h.Length >= 14)
            return ImageFormatKind.Bmp;

        // Photoshop: "8BPS", version 1 (PSD) or 2 (PSB/large).
        if (Ascii(h, 0, "8BPS") && h.Length >= 6 && h[4] == 0x00 && (h[5] == 0x01 || h[5] == 0x02))
            return ImageFormatKind.Psd;

        // ICO: reserved 0000, type 0001 (icon).
        if (h[0] == 0x00 && h[1] == 0x00 && h[2] == 0x01 && h[3] == 0x00)
            return ImageFormatKind.Ico;

        // Fujifilm RAF is not a TIFF container: it opens with its own signature, recognised from
        // the bytes on any extension.
        if (h.Length >= 15 && Ascii(h, 0, "FUJIFILMCCD-RAW"))
            return ImageFormatKind.Raw;

        // Little-endian raw variants whose magic differs from TIFF's (`IIR`, `IIU`); taken as raw
        // only under a raw extension.
        if (h[0] == 0x49 && h[1] == 0x49 && (h[2] == 0x52 || h[2] == 0x55) && RawExtensions.Contains(ext))
            return ImageFormatKind.Raw;

        // TIFF and BigTIFF, little-endian (`II`) and big-endian (`MM`). A raw file carries the same
        // signature, so the magic bytes alone do not decide between them – the extension does, and
        // `tif` is not a raw extension.
        if ((h[0] == 0x49 && h[1] == 0x49 && h[2] == 0x2A && h[3] == 0x00)
            || (h[0] == 0x4D && h[1] == 0x4D && h[2] == 0x00 && h[3] == 0x2A)
            || (h[0] == 0x49 && h[1] == 0x49 && h[2] == 0x2B && h[3] == 0x00)
            || (h[0] == 0x4D && h[1] == 0x4D && h[2] == 0x00 && h[3] == 0x2B))
            return RawExtensions.Contains(ext) ? ImageFormatKind.Raw : ImageFormatKind.Tiff;

        // Metafiles: EMF by its record signature, WMF by its placeable header, or by a plain header
        // under a `.wmf` extension.
        if (h.Length >= 44 && h[0] == 0x01 && h[1] == 0x00 && h[2] == 0x00 && h[3] == 0x00
            && Ascii(h, 40, " EMF"))
            return ImageFormatKind.Emf;
        // A placeable WMF is recognised from its bytes alone. A plain header is too generic to
        // trust without the `.wmf` extension.
        if ((h[0] == 0xD7 && h[1] == 0xCD && h[2] == 0xC6 && h[3] == 0x9A)
            || (ext == ".wmf" && (h[0] == 0x01 || h[0] == 0x02) && h[1] == 0x00 && h[2] == 0x09 && h[3] == 0x00))
            return ImageFormatKind.Wmf;

        // TGA has no magic at all; fall back on the extension and a plausible header.
        if (ext == ".tga" && LooksLikeTga(h)) return ImageFormatKind.Tga;
        // SVG has no binary signature. It is accepted only under `.svg` and when the text opens
        // with a tag.
        if (ext == ".svg" && LooksLikeXml(h)) return ImageFormatKind.Svg;

        // Unknown is also returned for `.tga` or `.svg` files whose content fails the plausibility
        // test.
        return ImageFormatKind.Unknown;
    }

    /// <summary>
    /// Reads the `ftyp` major brand and the compatible brands and classifies the container by them.
    /// </summary>
    private static ImageFormatKind IsoBrand(ReadOnlySpan<byte> h, string ext)
    {
        // Brands run to the end of the `ftyp` box, clamped to what the header holds.
        int boxEnd = Math.Min(h.Length, (h[0] << 24) | (h[1] << 16) | (h[2] << 8) | h[3]);
        // The major brand sits at offset 8. The minor version at 12–15 is skipped, and compatible
        // brands start at 16.
        var brands = new List<string> { Encoding.ASCII.GetString(h.Slice(8, 4)) };
        // The box size is big-endian and is clamped to the header. For example, a declared size of
        // 200 in a 64-byte header reads brands only up to offset 60.
        for (int i = 16; i + 4 <= boxEnd; i += 4) brands.Add(Encoding.ASCII.GetString(h.Slice(i, 4)));

        // CR3: the container advertises `crx ` as its major brand. Checked first because `ftyp`+`crx `
        // is otherwise an unknown brand and would be turned away.
        if (brands[0] == "crx ") return ImageFormatKind.Raw;

        // The major brand takes precedence over compatible brands, so an AVIF that also lists
        // `mif1` is still AVIF.
        if (brands[0] is "avif" or "avis") return ImageFormatKind.Avif;
        if (brands[0] is "heic" or "heix" or "heim" or "heis" or "hevc" or "hevx") return ImageFormatKind.Heic;
        // The `avif` compatible brand is checked before `mif1`/`heic`, because AVIF files commonly
        // list `mif1` too.
        if (brands.Contains("avif")) return ImageFormatKind.Avif;
        if (brands[0] is "mif1" or "msf1" || brands.Contains("heic") || brands.Contains("mif1"))
            return ImageFormatKind.Heic;
        // An `ftyp` box with none of these brands, such as an ordinary video, is not an image.
        return ImageFormatKind.Unknown;
    }

    /// <summary>
    /// TGA is only considered after every signature check has failed, so this test cannot mask
    /// another format.
    /// </summary>
    private static bool LooksLikeTga(ReadOnlySpan<byte> h)
    {
        // Conservative: an image type in the defined set, a colour-map flag of 0 or 1, a pixel depth
        // of a depth that exists, and non-zero dimensions.
        if (h.Length < 18) return false;
        // Header offsets: 1 is the colour-map flag, 2 the image type, 12–15 the little-endian
        // width and height, 16 the bits per pixel.
        byte cmap = h[1], type = h[2], depth = h[16];
        bool typeOk = cmap <= 1 && type is 1 or 2 or 3 or 9 or 10 or 11;
        bool depthOk = depth is 8 or 15 or 16 or 24 or 32;
        int width = h[12] | (h[13] << 8), height = h[14] | (h[15] << 8);
        return typeOk && depthOk && width > 0 && height > 0;
    }

    /// <summary>
    /// Decoding a 64-byte slice can split a multi-byte character at the end. Only the leading
    /// characters matter here.
    /// </summary>
    private static bool LooksLikeXml(ReadOnlySpan<byte> h)
    {
        // A BOM and leading whitespace are skipped before looking for the opening `<`.
        string text = Encoding.UTF8.GetString(h).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
        return text.StartsWith('<');
    }

    /// <summary>
    /// The comparison is byte against char, so it only works for ASCII literals.
    /// </summary>
    private static bool Ascii(ReadOnlySpan<byte> h, int offset, string s)
    {
        // Reading past a short header counts as a mismatch, not an error.
        if (h.Length < offset + s.Length) return false;
        for (int i = 0; i < s.Length; i++)
            if (h[offset + i] != s[i]) return false;
        return true;
    }

    private static int ReadAtMost(Stream s, Span<byte> buffer)
    {
        int total = 0;
        // Stops when the buffer is full or the stream ends, whichever comes first.
        while (total < buffer.Length)
        {
            int n = s.Read(buffer[total..]);
            // Read returns 0 only at end of stream, so this is the only way out of a short file.
            if (n == 0) break;
            total += n;
        }
        return total;
    }

    /// <summary>
    /// Extension for a re-encoded candidate – used to stage it under the right name so the codec
    /// is unambiguous when it is read back.
    /// </summary>
    public static string Extension(ImageEncodeFormat format) => format switch
    {
        ImageEncodeFormat.Jpeg => ".jpg",
        ImageEncodeFormat.WebP => ".webp",
        ImageEncodeFormat.Avif => ".avif",
        _ => ".png",
    };

    /// <summary>MIME type for a candidate.</summary>
    public static string ContentType(ImageEncodeFormat format) => format switch
    {
        ImageEncodeFormat.Jpeg => "image/jpeg",
        ImageEncodeFormat.WebP => "image/webp",
        ImageEncodeFormat.Avif => "image/avif",
        _ => "image/png",
    };
}
