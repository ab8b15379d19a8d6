/*
 * Stores a settings object as indented JSON with enums written as names. Loading falls back to a
 * new default instance when the file is missing, unreadable, malformed or holds null, and both
 * directions log failures instead of throwing.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NortaRo.App.Services;

/// <summary>JSON settings with a corrupted or missing file defaulting rather than throwing.</summary>
public static class JsonSettingsFile
{
    /// <summary>
    /// Save and Load share these options, so enum names written by one parse back in the other.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static T Load<T>(string path, string what) where T : class, new()
    {
        try
        {
            if (File.Exists(path))
                return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) ?? new T();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            Serilog.Log.Warning(ex, "Could not read {What}", what);
        }
        return new T();
    }

    public static void Save<T>(string path, T settings, string what)
    {
        try
        {
            // Resolving the full path first keeps a bare file name from giving an empty directory,
            // which CreateDirectory would reject.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, JsonSerializer.Serialize(settings, Options));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Serilog.Log.Warning(ex, "Could not save {What}", what);
        }
    }
}
