using System.Reflection;
using System.Text.Json.Serialization;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Versioning;

/// <summary>
/// Writes version snapshots: automatic ones, deduplicated and spaced out, and manual named ones.
/// </summary>
public sealed class VersionRecorder(IVersionStore store, Func<VersionSettings> settings, TimeProvider? clock = null)
{
    /// <summary>
    /// An injected TimeProvider lets tests control the interval and retention clock.
    /// </summary>
    readonly TimeProvider _clock = clock ?? TimeProvider.System;

    /// <summary>
    /// The settings are read through a delegate on every call, so a change takes effect on the next
    /// save without recreating the recorder.
    /// </summary>
    private Func<VersionSettings> _settings = settings;

    public IVersionStore Store { get; } = store;

    /// <summary>
    /// Records an automatic version unless <paramref name="snapshot"/> matches the newest one's
    /// content hash (the "unchanged save" rule) or the newest automatic version was recorded within
    /// the minimum interval. Returns null when nothing was recorded.
    /// </summary>
    public async Task<VersionInfo?> RecordAutomaticAsync(VersionSnapshot snapshot, IAssetStore assets,
        CancellationToken ct = default)
    {
        VersionSettings s = _settings();
        if (!s.Enabled)
        {
            return null;
        }

        IReadOnlyList<VersionInfo> versions = Store.List();
        // Treats the last listed version as the newest, so Store.List() must return versions
        // oldest first.
        VersionInfo? newest = versions.Count > 0 ? versions[^1] : null;
        DateTime now = _clock.GetUtcNow().UtcDateTime;

        if (newest is not null)
        {
            // The hash is compared against the newest version of either kind, so an unchanged save
            // right after a manual version also records nothing.
            if (newest.ContentHash == snapshot.ComputeHash())
            {
                return null;
            }
            // The interval applies only when the newest version is automatic; a manual save never
            // delays the next automatic one. A value of zero or less turns the spacing off.
            if (s.MinAutomaticIntervalMinutes > 0
                && newest.IsAutomatic
                && now - newest.CreatedUtc < TimeSpan.FromMinutes(s.MinAutomaticIntervalMinutes))
            {
                return null;
            }
        }

        VersionInfo info = await Store.CreateAsync(snapshot, assets, note: string.Empty, automatic: true, ct)
            .ConfigureAwait(false);
        // Retention runs after the write, so the new version is counted when old ones are trimmed.
        Store.ApplyRetention(s, now);
        return info;
    }

    /// <summary>Records a manual named version. Never deduplicated — a named save is always wanted.</summary>
    public async Task<VersionInfo> RecordManualAsync(VersionSnapshot snapshot, IAssetStore assets, string note,
        CancellationToken ct = default)
    {
        VersionInfo info = await Store.CreateAsync(snapshot, assets, note, automatic: false, ct).ConfigureAwait(false);
        // A manual save also triggers retention, even when automatic versions are disabled.
        Store.ApplyRetention(_settings(), _clock.GetUtcNow().UtcDateTime);
        return info;
    }

    /// <summary>
    /// Restores version <paramref name="id"/> into <paramref name="document"/>: the current state
    /// (<paramref name="backup"/>) is first recorded as a manual version noted <paramref name="label"/>,
    /// then the version's content replaces the document's as one undo step, left unsaved.
    /// </summary>
    public async Task RestoreAsync(string id, ProjectDocument document, VersionSnapshot backup, string label,
        CancellationToken ct = default)
    {
        await RecordManualAsync(backup, document.Assets, label, ct).ConfigureAwait(true);
        var (restored, assets) = await Store.LoadAsync(id, ct).ConfigureAwait(true);
        using (assets)
        {
            // The version's media files join the document's store under their own names.
            foreach (var asset in restored.Assets)
            {
                if (document.Assets.Exists(asset) || !assets.Exists(asset)) continue;
                File.Copy(assets.GetFilePath(asset),
                    Path.Combine(document.Assets.RootDirectory, FileAssetStore.SafeName(asset.FileName)), overwrite: true);
            }
        }
        document.Execute(new ReplaceContentCommand(document.Project, restored, "Restore Version"));
    }

    /// <summary>Puts every stored property of another project in place of a project's own; undo puts them back.</summary>
    private sealed class ReplaceContentCommand(Project target, Project source, string description) : IModelCommand
    {
        private static readonly PropertyInfo[] s_stored = typeof(Project)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetSetMethod() is not null && p.GetIndexParameters().Length == 0
                && !p.IsDefined(typeof(JsonIgnoreAttribute), true))
            .ToArray();

        private readonly object?[] _before = s_stored.Select(p => p.GetValue(target)).ToArray();
        private readonly object?[] _after = s_stored.Select(p => p.GetValue(source)).ToArray();

        public string Description => description;

        public void Execute() => Apply(_after);

        public void Undo() => Apply(_before);

        private void Apply(object?[] values)
        {
            for (var i = 0; i < s_stored.Length; i++) s_stored[i].SetValue(target, values[i]);
        }
    }
}
