using System.Collections.Concurrent;
using System.IO.Compression;
using NortaRo.Core.Media.Imaging;

namespace NortaRo.Publish;

/// <summary>
/// Optimisation d'images à la publication, options de qualité et déclinaisons.
/// </summary>
public sealed record PublishImageOptions
{
    /// <summary>
    /// Half the logical cores, kept between 1 and 6, so a 16-core machine gets 6 jobs and a 1-core
    /// machine gets 1.
    /// </summary>
    public static int DefaultParallelJobs => Math.Clamp(Environment.ProcessorCount / 2, 1, 6);

    public IImageProcessor? Processor { get; init; }
    public ImageQualityPreset Quality { get; init; }
    /// <summary>
    /// Used only with the Custom preset, where LossyQuality clamps it to 1..100.
    /// </summary>
    public int CustomQuality { get; init; } = 80;
    public bool ResizeToDisplaySize { get; init; }
    public double DensityFactor { get; init; } = 2.0;
    public double MaxViewportWidth { get; init; } = 1920;
    public double MaxViewportHeight { get; init; } = 1080;
    public ImageOutputFormat Format { get; init; }
    public bool StripMetadata { get; init; } = true;
    public bool PanoramaMobileVariants { get; init; } = true;
    public PanoramaVariantOptions Panorama { get; init; } = new();
    public string? CacheDirectory { get; init; }
    /// <summary>
    /// Defaults to DefaultParallelJobs, which is read once per new options instance.
    /// </summary>
    public int ParallelJobs { get; init; } = DefaultParallelJobs;

    /// <summary>Vrai s'il y a un traitement actif (sinon les fichiers sont copiés bruts).</summary>
    public bool IsActive => Processor is not null
        && (Quality != ImageQualityPreset.Original || ResizeToDisplaySize || Format != ImageOutputFormat.Original || StripMetadata || PanoramaMobileVariants);

    /// <summary>Qualité JPEG/WebP effective selon le préréglage, ou null si « Original ».</summary>
    public int? LossyQuality => Quality switch
    {
        ImageQualityPreset.High => 85,
        ImageQualityPreset.Medium => 75,
        ImageQualityPreset.Low => 60,
        ImageQualityPreset.Custom => Math.Clamp(CustomQuality, 1, 100),
        _ => null,
    };
}

/// <summary>Fichiers publiés pour une image : l'original en priorité, avec ses déclinaisons éventuelles.</summary>
public sealed record OptimizedImage(string Path, string Extension, string? AvifPath = null, string? MobilePath = null);

/// <summary>Synthèse de l'optimisation des images à la publication.</summary>
public sealed record ImageOptimizationSummary(int Considered, int Optimized, int FromCache, long OriginalBytes, long PublishedBytes)
{
    /// <summary>
    /// This is negative when the published files are larger than the originals.
    /// </summary>
    public long SavedBytes => OriginalBytes - PublishedBytes;

    /// <summary>
    /// Example: 3 of 5 optimised, 2,097,152 → 524,288 bytes gives "2.0 MB → 512 KB (saved 1.5 MB,
    /// 75%)". The percentage is left out when OriginalBytes is 0, which avoids dividing by zero.
    /// </summary>
    public override string ToString() =>
        FormattableString.Invariant($"Pictures: {Optimized} of {Considered} optimised, {Mb(OriginalBytes)} → {Mb(PublishedBytes)} (saved {Mb(SavedBytes)}")
        + (OriginalBytes > 0 ? FormattableString.Invariant($", {100.0 * SavedBytes / OriginalBytes:0}%") : "") + ")"
        + (FromCache > 0 ? FormattableString.Invariant($", {FromCache} reused from the cache.") : ".");

    /// <summary>
    /// Values under 1 MiB are shown in whole KB and larger ones in MB with one decimal, so
    /// 1,048,575 bytes shows as "1024 KB". A negative value always takes the KB branch.
    /// </summary>
    private static string Mb(long bytes) => bytes < 1024 * 1024
        ? FormattableString.Invariant($"{bytes / 1024.0:0} KB")
        : FormattableString.Invariant($"{bytes / 1024.0 / 1024.0:0.0} MB");
}

/// <summary>Résultat de l'optimisation des images à la publication.</summary>
public sealed record ImageOptimizationResult(
    IReadOnlyDictionary<string, OptimizedImage> Files,
    ImageOptimizationSummary Summary,
    IReadOnlyList<string> Messages,
    string? AvifProbe);
