using System.Text.Encodings.Web;
using System.Text.Json;

namespace NortaRo.Core.IO;

/// <summary>
/// Shared JSON serializer options so project, template, theme and version files use one
/// consistent format. Immutable and cached.
/// </summary>
public static class JsonFormats
{
    /// <summary>
    /// Locks the options before any serializer call can use them, so the shared instances cannot be
    /// changed later by a caller.
    /// </summary>
    private static JsonSerializerOptions Freeze(JsonSerializerOptions options)
    {
        // MakeReadOnly(true) also fills in the default type-info resolver, so the frozen options
        // still serialize plain types.
        options.MakeReadOnly(true);
        return options;
    }

    /// <summary>Human-readable, indented JSON (saved project files).</summary>
    public static JsonSerializerOptions Indented { get; } = Freeze(new JsonSerializerOptions
    {
        WriteIndented = true,
    });

    /// <summary>Compact, relaxed-escaping JSON (clipboard transfer payloads).</summary>
    public static JsonSerializerOptions CompactRelaxed { get; } = Freeze(new JsonSerializerOptions
    {
        WriteIndented = false,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    });
}
