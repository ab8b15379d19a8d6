namespace NortaRo.Core.Model;

/// <summary>The page a packaged web object opens (<see cref="WebObject.Entry"/>), inside its HTML package.</summary>
public static class WebPackage
{
    /// <summary>The entry as a relative path with '/' separators, or null when it could leave the
    /// package: empty, rooted, with a drive or scheme, or with "." or ".." segments.</summary>
    public static string? SafeEntryPath(string? entry)
    {
        if (string.IsNullOrWhiteSpace(entry)) return null;
        var path = entry.Trim().Replace('\\', '/');
        if (path.StartsWith('/') || path.Contains(':')) return null;
        var segments = path.Split('/');
        if (segments.Any(s => s.Length == 0 || s is "." or ".." || s.Any(char.IsControl))) return null;
        return string.Join('/', segments);
    }
}
