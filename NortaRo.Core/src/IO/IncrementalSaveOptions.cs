namespace NortaRo.Core.IO;

/// <summary>
/// Settings for the incremental save: whether the previous package store may be reused, and when it is
/// compacted instead.
/// </summary>
public sealed record IncrementalSaveOptions
{
    /// <summary>
    /// One shared instance is safe because the record's properties are init-only and cannot be
    /// changed after construction.
    /// </summary>
    public static IncrementalSaveOptions Default { get; } = new();

    /// <summary>Master switch for incremental saving.</summary>
    public bool Enabled { get; init; } = true;

    /// <summary>
    /// Below this many abandoned bytes the store is never compacted.
    /// </summary>
    public long MinReusedBytes { get; init; } = 2L * 1024 * 1024;

    /// <summary>
    /// Abandoned bytes as a fraction of the stored bytes above which the whole store is rewritten.
    /// </summary>
    public double CompactWhenStaleRatio { get; init; } = 0.5;

    /// <summary>
    /// Absolute abandoned-byte threshold past which the store is rewritten even when the ratio is small.
    /// </summary>
    public long CompactWhenStaleBytes { get; init; } = 8L * 1024 * 1024;

    /// <summary>
    /// A save that reuses fewer than this many parts rewrites every part instead.
    /// </summary>
    public int MinReusedParts { get; init; } = 16;

    /// <summary>
    /// Keep the previous project directory as a backup instead of deleting it.
    /// </summary>
    public bool KeepBackup { get; init; } = true;

    /// <summary>
    /// Reuse the stored slide JSON of slides that were not changed instead of re-serializing them.
    /// </summary>
    public bool ReuseSlideJson { get; init; } = true;
}
