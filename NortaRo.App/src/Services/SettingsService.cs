/*
 * Keeps the user's preferences in one JSON-backed object that is loaded once when the service is
 * built and written back after each change. The constructor reads the settings file if it exists;
 * if the read fails, it logs a warning and keeps the defaults. The list helpers change Current in
 * place and then call SaveInBackground, which takes a JSON snapshot on the caller's thread and
 * writes it on a pool thread. RecentChanged fires after the recent or pinned file lists change and
 * before the save; recent templates do not raise it.
 */
using System.IO;
using System.Text.Json;
using Serilog;
using NortaRo.Core.IO;
using NortaRo.App.Docking;

namespace NortaRo.App.Services;

/// <summary>User preferences, persisted in the app's data directory.</summary>
public sealed class EditorSettings
{
    public bool DarkTheme { get; set; }
    public string? LastPublishFolder { get; set; }
    public bool PublishUnminified { get; set; }
    public bool PublishSingleFile { get; set; }
    public string? PublishAssetBaseUrl { get; set; }
    public bool PublishHashFileNames { get; set; }
    public bool PublishNoIndex { get; set; }
    public bool PublishContentSecurityPolicy { get; set; }
    public WorkspaceSettings? Workspace { get; set; }
    /// <summary>The author name stamped into each revision's history.</summary>
    public string? AuthorName { get; set; }
    public List<string> RecentFiles { get; set; } = [];
    public List<string> PinnedFiles { get; set; } = [];
    /// <summary>Recently used templates ("builtin:id" or an absolute path), newest first.</summary>
    public List<string> RecentTemplates { get; set; } = [];
    public List<string> RecentShapes { get; set; } = [];
    /// <summary>The last tab the template gallery was on ("Featured" or a category folder name).</summary>
    public string TemplateGalleryLastTab { get; set; } = "Featured";
    /// <summary>
    /// Keyed by section name; the value is that section's stored flag.
    /// </summary>
    public Dictionary<string, bool> PanelSections { get; set; } = new();
    /// <summary>Version-history policy (retention caps, thumbnails, checkpoints).</summary>
    public NortaRo.Core.Versioning.VersionSettings VersionHistory { get; set; } = new();
    /// <summary>Ribbon tab layout and quick-access pins.</summary>
    public RibbonLayoutSettings? Ribbon { get; set; }
    public string? RibbonDisplay { get; set; }
    public Dictionary<string, string> Shortcuts { get; set; } = new();
    /// <summary>GPU rendering. Default on.</summary>
    public bool UseHardwareAcceleration { get; set; } = true;
}

/// <summary>Loads and saves <see cref="EditorSettings"/> as indented JSON.</summary>
public sealed class SettingsService
{
    /// <summary>
    /// Caps RecentFiles only; RecentTemplates uses its own cap of 20 in AddRecentTemplate.
    /// </summary>
    private const int MaxRecent = 12;
    private readonly string _path;

    /// <summary>
    /// The constructor replaces this with the loaded object; the initializer stays when the file is
    /// missing, unreadable or deserialises to null.
    /// </summary>
    public EditorSettings Current { get; } = new();
    public event EventHandler? RecentChanged;

    public SettingsService(string? path = null)
    {
        // The default location is settings.json under App.DataDirectory; a caller can pass its own
        // path instead.
        _path = path ?? Path.Combine(App.DataDirectory, "settings.json");
        try
        {
            if (File.Exists(_path))
                Current = JsonSerializer.Deserialize<EditorSettings>(File.ReadAllText(_path)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // Only I/O, JSON and access errors are swallowed here; any other exception escapes the
            // constructor.
            Log.Warning(ex, "Could not read settings");
        }
    }

    public void AddRecent(string path)
    {
        // Normalising to a full path lets two relative spellings of one file deduplicate against
        // each other, and the match ignores case.
        var full = Path.GetFullPath(path);
        Current.RecentFiles.RemoveAll(p => string.Equals(p, full, StringComparison.OrdinalIgnoreCase));
        Current.RecentFiles.Insert(0, full);
        // For example, a list of 12 becomes 13 after the insert, and RemoveRange(12, 1) drops the
        // oldest entry.
        if (Current.RecentFiles.Count > MaxRecent)
            Current.RecentFiles.RemoveRange(MaxRecent, Current.RecentFiles.Count - MaxRecent);
        RecentChanged?.Invoke(this, EventArgs.Empty);
        SaveInBackground();
    }

    public void AddRecentTemplate(string key)
    {
        Current.RecentTemplates.RemoveAll(p => string.Equals(p, key, StringComparison.OrdinalIgnoreCase));
        Current.RecentTemplates.Insert(0, key);
        if (Current.RecentTemplates.Count > 20)
            Current.RecentTemplates.RemoveRange(20, Current.RecentTemplates.Count - 20);
        SaveInBackground();
    }

    public bool IsPinned(string path) => Current.PinnedFiles.Any(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));

    public void SetPinned(string path, bool pinned)
    {
        // Pinning an already pinned path moves it to the front and still counts as a change.
        var changed = Current.PinnedFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) > 0;
        if (pinned)
        {
            Current.PinnedFiles.Insert(0, path);
            changed = true;
        }
        // Unpinning a path that was not pinned is a no-op, so no event fires and nothing is saved.
        if (!changed)
            return;

        RecentChanged?.Invoke(this, EventArgs.Empty);
        SaveInBackground();
    }

    public void RemoveRecent(string path)
    {
        // Removing a recent file also unpins it, and either removal alone is enough to notify and
        // save.
        var removedPin = Current.PinnedFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) > 0;
        var removed = Current.RecentFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        if (removed == 0 && !removedPin)
            return;

        RecentChanged?.Invoke(this, EventArgs.Empty);
        SaveInBackground();
    }

    /// <summary>Serialises on the calling thread and writes off it, so the write never sees a later
    /// settings mutation and does not stall the UI.</summary>
    public void SaveInBackground()
    {
        var json = JsonSerializer.Serialize(Current, JsonFormats.Indented);
        var path = _path;
        Task.Run(() =>
        {
            // The directory is created first so that the very first save succeeds when the data
            // folder does not exist yet.
            try { Directory.CreateDirectory(Path.GetDirectoryName(path)!); File.WriteAllText(path, json); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { Log.Warning(ex, "Could not save settings"); }
        });
    }
}
