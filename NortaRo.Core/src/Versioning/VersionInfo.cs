namespace NortaRo.Core.Versioning;

/// <summary>
/// Per-project version retention settings: automatic versions on by default, 25 kept, at least
/// 5 minutes apart.
/// </summary>
public sealed class VersionSettings
{
    public const int DefaultMaxAutomatic = 25;
    public const int DefaultMinIntervalMinutes = 5;

    /// <summary>Master switch for automatic versions. Manual versions are always allowed.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>How many automatic versions to keep.</summary>
    public int MaxAutomaticVersions { get; set; } = DefaultMaxAutomatic;

    /// <summary>Minimum gap between automatic versions; automatic saves within this window are not recorded.</summary>
    public int MinAutomaticIntervalMinutes { get; set; } = DefaultMinIntervalMinutes;

    /// <summary>Maximum age of automatic versions, in days.</summary>
    public int MaxAgeDays { get; set; }
}

/// <summary>Lightweight description of one saved version, for the version panel / restore picker.</summary>
public sealed record VersionInfo(
    string Id,
    DateTime CreatedUtc,
    string Note,
    bool IsAutomatic,
    string Title,
    int SlideCount,
    int AssetCount,
    long SizeBytes,
    string ContentHash);
