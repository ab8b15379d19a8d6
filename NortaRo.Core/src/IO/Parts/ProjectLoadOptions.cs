using NortaRo.Core.Model;

namespace NortaRo.Core.IO.Parts;

/// <summary>
/// A <see cref="IPartRecoverySource"/> built from a delegate that loads a whole project. The
/// project is loaded on the first request and then reused for every later one.
/// </summary>
public sealed class ProjectRecoverySource : IPartRecoverySource
{
    private readonly Func<Project> _load;
    private Project? _project;
    /// <summary>
    /// This flag records that a load was attempted, separately from its result. A null _project can
    /// then mean either not yet loaded or failed to load.
    /// </summary>
    private bool _loaded;

    public ProjectRecoverySource(string label, Func<Project> load)
    {
        Label = label;
        _load = load;
    }

    public string Label { get; }

    public byte[]? TryGetPart(PartKind kind, string id)
    {
        if (!_loaded)
        {
            // The flag is set before calling the delegate, so a load that throws is never retried.
            // Every later request returns null immediately.
            _loaded = true;
            try { _project = _load(); }
            // Unavailable, never fatal: this runs while an otherwise good project is being
            // repaired, so a damaged backup file must cost only this source.
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ProjectFormatException or InvalidDataException
                or System.Text.Json.JsonException or KeyNotFoundException or NotSupportedException or InvalidOperationException)
            {
                // Nothing to recover from this source; repair continues with the others.
                _project = null;
            }
        }

        // Parts are looked up by id in the loaded project and re-serialized as UTF-8 fragments. An
        // id the backup does not contain yields null, the same as an unavailable source.
        return _project is null ? null : kind switch
        {
            PartKind.Slide => _project.FindSlide(id) is { } s ? System.Text.Encoding.UTF8.GetBytes(ProjectSerializer.SerializeFragment(s)) : null,
            PartKind.Master => _project.FindMaster(id) is { } m ? System.Text.Encoding.UTF8.GetBytes(ProjectSerializer.SerializeFragment(m)) : null,
            _ => _project.Banks.FirstOrDefault(b => b.Id == id) is { } b ? System.Text.Encoding.UTF8.GetBytes(ProjectSerializer.SerializeFragment(b)) : null,
        };
    }
}

/// <summary>
/// Options controlling how a project file is opened, checked and, if need be, repaired.
/// </summary>
public sealed record ProjectLoadOptions
{
    /// <summary>
    /// When true (the default), the built-in recovery sources are consulted when healing.
    /// </summary>
    public bool UseDefaultRecoverySources { get; init; } = true;

    /// <summary>Additional sources, consulted before the defaults.</summary>
    public IReadOnlyList<IPartRecoverySource> ExtraSources { get; init; } = Array.Empty<IPartRecoverySource>();

    /// <summary>
    /// Sources of known-good media bytes, consulted when damaged media is healed. May be empty.
    /// </summary>
    public IReadOnlyList<IAssetRecoverySource> ExtraAssetSources { get; init; } = Array.Empty<IAssetRecoverySource>();

    /// <summary>
    /// When true (the default), a part that cannot be read or was damaged and could not be healed is
    /// kept verbatim as a placeholder and carried through untouched on save. Disable only where a
    /// failure to read must be loud rather than survivable — an integration test, for one.
    /// </summary>
    public bool KeepDamagedParts { get; init; } = true;

    /// <summary>
    /// When true (the default), a project file that cannot be opened at all or cannot be checked
    /// causes a previous good copy of the same project to be opened instead. Disable when the
    /// caller manages its own copies.
    /// </summary>
    public bool FallBackToBackupFile { get; init; } = true;

    /// <summary>
    /// Caps on how far the package may expand, so that opening an untrusted file — an email
    /// attachment, a download — cannot run the machine out of memory; see
    /// <see cref="PackageLimits.Default"/>.
    /// </summary>
    public PackageLimits Limits { get; init; } = PackageLimits.Default;

    /// <summary>
    /// This is one shared instance. Because the record is init-only, callers derive variants with a
    /// `with` expression instead of changing it.
    /// </summary>
    public static ProjectLoadOptions Default { get; } = new();
}
