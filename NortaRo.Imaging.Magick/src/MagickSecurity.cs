using NortaRo.Core.Media.Imaging;
using ImageMagick;
using ImageMagick.Configuration;

namespace NortaRo.Imaging.Magick;

/// <summary>
/// Hardening for ImageMagick, expressed through its policy engine.
///
///   * Vector, document and script-like coders are **denied outright**; only an allow list of
///     picture coders may read or write.
///   * Every network, delegate and <c>@file</c> path is denied, and the delegate map is emptied.
///   * Resource ceilings are set both in the policy and in the library's resource limits.
///
/// Policy is a static on the shared native library, so it is installed once per process, before the
/// first read.
/// </summary>
public static class MagickSecurity
{
    /// <summary>The per-side ceiling, in pixels.</summary>
    public const int MaxDimension = 32768;
    /// <summary>The total-pixel ceiling.</summary>
    public const long MaxPixels = 268435456;
    /// <summary>Comfortably above a large RAW; the file-size ceiling.</summary>
    public const long MaxFileBytes = 512L << 20;
    /// <summary>Memory held before pixels spill to disk, in bytes.</summary>
    public const ulong MemoryLimit = 2UL << 30;
    /// <summary>Cache-on-disk ceiling, in bytes.</summary>
    public const ulong DiskLimit = 4UL << 30;
    /// <summary>Images a container file may declare.</summary>
    public const ulong MaxFrames = 512;
    /// <summary>Wall-clock ceiling for a single conversion, in seconds.</summary>
    public const ulong TimeLimitSeconds = 300;

    /// <summary>
    /// The RAW coders the product must read — named explicitly rather than as a `*` wildcard, so each
    /// is allowed by name.
    /// </summary>
    internal static readonly IReadOnlyList<string> RawCoders = new[]
    {
        "DNG", "CR2", "CR3", "CRW", "NEF", "NRW", "ARW", "SRF", "SR2", "ORF", "RW2", "RAF", "PEF", "SRW",
        "ERF", "KDC", "DCR", "MRW", "3FR", "MEF", "MOS", "IIQ", "X3F", "RAW",
    };

    /// <summary>
    /// The allow list: the formats a conversion can produce or accept. Everything else is refused —
    /// not merely logged — by the policy document, so a coder without an explicit deny is still
    /// rejected by the catch-all.
    /// </summary>
    public static readonly IReadOnlyList<string> AllowedCoders = new[]
    {
        "PNG", "PNG8", "PNG24", "PNG32", "PNG48", "PNG64", "PNG00",
        "JPEG", "JPG", "JPE", "PJPEG",
        "GIF", "GIF87",
        "WEBP", "AVIF", "HEIC", "HEIF",
        "BMP", "BMP2", "BMP3", "DIB",
        "TIFF", "TIF", "TIFF64",
        "TGA", "ICB", "VDA", "VST",
        "ICO", "ICON",
        "PSD", "PSB",
        "EMF", "WMF",
        "XC",
    }.Concat(RawCoders).ToArray();

    /// <summary>
    /// The deny list: vector and document coders (a document is an arbitrary program description),
    /// network and delegate coders (a URL or `@file` path becomes a fetch or a local read), and the
    /// X window / clipboard / screenshot coders no picture import has any business reaching.
    /// </summary>
    public static readonly IReadOnlyList<string> DeniedCoders = new[]
    {
        "MVG", "MSL", "SVG", "MSVG", "RSVG",
        "URL", "HTTP", "HTTPS", "FTP", "EPHEMERAL",
        "TEXT", "TXT", "INFO", "LABEL", "CAPTION", "PANGO",
        "PDF", "PDFA", "EPDF", "PS", "PS2", "PS3", "EPS", "EPSI", "EPSF", "EPI", "EPT", "XPS", "PCL",
        "HTML", "SHTML",
        "MPC", "MIFF", "SCREEN", "X", "CLIPBOARD", "VID", "FILE", "FD", "INLINE", "DATA",
    };

    static readonly object Gate = new();
    /// <summary>
    /// Set only once all setup inside the lock is done.
    /// </summary>
    static bool s_initialized;

    /// <summary>The policy document handed to ImageMagick.</summary>
    public static string PolicyXml { get; } = BuildPolicy();

    /// <summary>Installs the hardened policy. Safe to call repeatedly; only the first call does work.</summary>
    public static void EnsureInitialized()
    {
        // Fast path; the lock and second check keep setup to a single thread.
        if (s_initialized)
            return;
        lock (Gate)
        {
            if (s_initialized)
                return;

            IConfigurationFiles configuration = ConfigurationFiles.Default;
            // The policy and empty delegate map must be in place before MagickNET.Initialize,
            // which loads them.
            configuration.Policy.Data = PolicyXml;
            // No external delegates: the whole delegate map is emptied
            configuration.Delegates.Data = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><delegatemap></delegatemap>";
            MagickNET.Initialize(configuration);

            // Width, height, list length and time repeat the policy values from the same
            // constants; area, memory and disk are set only here.
            ResourceLimits.Width = MaxDimension;
            ResourceLimits.Height = MaxDimension;
            ResourceLimits.Area = MaxPixels;
            ResourceLimits.Memory = MemoryLimit;
            ResourceLimits.Disk = DiskLimit;
            ResourceLimits.ListLength = MaxFrames;
            ResourceLimits.Time = TimeLimitSeconds;
            // One allocation is capped at 1 GiB and one embedded profile at 16 MiB, against 2 GiB
            // of memory and 4 GiB of disk overall.
            ResourceLimits.MaxMemoryRequest = 1UL << 30;
            ResourceLimits.MaxProfileSize = 16UL << 20;

            // Acceleration follows the operator's preference, and is switched on only once ImageMagick
            // is up.
            MagickAcceleration.Initialized();

            // Set last, so if Initialize throws the flag stays false and the next call tries
            // again.
            s_initialized = true;
        }
    }

    /// <summary>
    /// The coder a *read* is pinned to, resolved from the sniffed format rather than the filename.
    /// The extension only picks the coder among the RAW family.
    /// </summary>
    internal static MagickFormat? ReadFormat(ImageFormatKind kind, string extension) => kind switch
    {
        ImageFormatKind.Png => MagickFormat.Png,
        ImageFormatKind.Jpeg => MagickFormat.Jpeg,
        ImageFormatKind.Gif => MagickFormat.Gif,
        ImageFormatKind.WebP => MagickFormat.WebP,
        ImageFormatKind.Avif => MagickFormat.Avif,
        ImageFormatKind.Heic => MagickFormat.Heic,
        ImageFormatKind.Bmp => MagickFormat.Bmp,
        ImageFormatKind.Tiff => MagickFormat.Tiff,
        ImageFormatKind.Tga => MagickFormat.Tga,
        ImageFormatKind.Ico => MagickFormat.Ico,
        ImageFormatKind.Psd => MagickFormat.Psd,
        ImageFormatKind.Wmf => MagickFormat.Wmf,
        ImageFormatKind.Emf => MagickFormat.Emf,
        ImageFormatKind.Raw => RawFormat(extension.TrimStart('.').ToUpperInvariant()),
        _ => null,
    };

    /// <summary>
    /// The RAW coder for an uppercase extension, derived by name from the allowed RAW coders; 3FR's
    /// leading digit does not parse as an enum identifier, so it is mapped by hand.
    /// </summary>
    static MagickFormat RawFormat(string extension) => extension switch
    {
        "3FR" => MagickFormat.ThreeFr,
        _ => RawCoders.Contains(extension, StringComparer.OrdinalIgnoreCase) &&
             Enum.TryParse(extension, ignoreCase: true, out MagickFormat format)
            ? format
            : MagickFormat.Dng,     // any other camera RAW goes to the DNG reader
    };

    /// <summary>
    /// Builds the ImageMagick policy document, published through <see cref="PolicyXml"/> so the exact
    /// text the library is handed can be inspected.
    /// </summary>
    static string BuildPolicy()
    {
        // Every coder is denied by the catch-all, the allow list then opens only the named coders,
        // and the deny list names the dangerous ones explicitly. Brace patterns are comma-joined
        // alternatives, so no coder name may contain a comma. The "@*" path entry blocks @file
        // reads.
        return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
            + "<!DOCTYPE policymap [ <!ELEMENT policymap (policy)*> <!ATTLIST policymap xmlns CDATA #FIXED \"\"> <!ELEMENT policy EMPTY> <!ATTLIST policy xmlns CDATA #FIXED \"\" domain NMTOKEN #REQUIRED name NMTOKEN #IMPLIED pattern CDATA #IMPLIED rights NMTOKEN #IMPLIED stealth NMTOKEN #IMPLIED value CDATA #IMPLIED> ]>\n"
            + "<policymap>\n"
            + "  <policy domain=\"delegate\" rights=\"none\" pattern=\"*\" />\n"
            + "  <policy domain=\"path\" rights=\"none\" pattern=\"@*\" />\n"
            + "  <policy domain=\"coder\" rights=\"none\" pattern=\"*\" />\n"
            + "  <policy domain=\"coder\" rights=\"read|write\" pattern=\"{" + string.Join(",", AllowedCoders) + "}\" />\n"
            + "  <policy domain=\"coder\" rights=\"none\" pattern=\"{" + string.Join(",", DeniedCoders) + "}\" />\n"
            + $"  <policy domain=\"resource\" name=\"width\" value=\"{MaxDimension}\" />\n"
            + $"  <policy domain=\"resource\" name=\"height\" value=\"{MaxDimension}\" />\n"
            + $"  <policy domain=\"resource\" name=\"list-length\" value=\"{MaxFrames}\" />\n"
            + $"  <policy domain=\"resource\" name=\"time\" value=\"{TimeLimitSeconds}\" />\n"
            + "</policymap>\n";
    }
}
