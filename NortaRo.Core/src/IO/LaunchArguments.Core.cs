using System;
using System.Collections.Generic;
using System.IO;

namespace NortaRo.Core.IO;

/// <summary>The command-line convention shared by the app and the single-instance forward.</summary>
public static class LaunchArguments
{
    /// <summary>The course project archive extension.</summary>
    public const string ProjectExtension = ".cfproj";

    /// <summary>Classifies a path by its extension (case-insensitive).</summary>
    public static LaunchFileKind KindOf(string? path)
    {
        // Null, empty and whitespace-only paths classify as None rather than throwing.
        if (string.IsNullOrWhiteSpace(path))
        {
            return LaunchFileKind.None;
        }
        // Trims whitespace and a trailing quote before reading the extension, so "a.cfproj\""
        // still yields ".cfproj".
        string extension = Path.GetExtension(path.Trim().TrimEnd('"')); // tolerate a stray trailing quote
        if (extension.Equals(ProjectExtension, StringComparison.OrdinalIgnoreCase))
        {
            return LaunchFileKind.Project;
        }
        if (extension.Equals(".cftemplate", StringComparison.OrdinalIgnoreCase))
        {
            return LaunchFileKind.Template;
        }
        if (extension.Equals(".cftheme", StringComparison.OrdinalIgnoreCase))
        {
            return LaunchFileKind.Theme;
        }
        return LaunchFileKind.None;
    }

    /// <summary>
    /// The first launch file found among the arguments: a quoted or unquoted path carrying a
    /// NortaRo extension that points at an existing file. The first such argument wins —
    /// one process opens one file. Null-tolerant of the array (library entry points passed
    /// none); <paramref name="fileExists"/> exists for testability.
    /// </summary>
    public static LaunchRequest Parse(IEnumerable<string>? args, Func<string, bool>? fileExists = null)
    {
        if (args == null)
        {
            return LaunchRequest.None;
        }
        // Defaults to the real file system when no probe is supplied.
        fileExists ??= File.Exists;

        foreach (string raw in args)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                continue;
            }
            // Strips surrounding whitespace and quotes, so "\"C:\\x.cfproj\"" becomes C:\x.cfproj.
            string candidate = raw.Trim().Trim('"');
            // A leading dash or single slash marks a switch, but a leading double slash is a UNC
            // path and is kept.
            if (candidate.StartsWith('-') || (candidate.StartsWith('/') && !candidate.StartsWith("//")))
            {
                continue; // switches — not UNC paths
            }
            LaunchFileKind kind = KindOf(candidate);
            if (kind == LaunchFileKind.None)
            {
                continue;
            }
            string full;
            // Malformed paths are skipped instead of aborting the scan, so a later valid argument
            // can still win.
            try
            {
                full = Path.GetFullPath(candidate);
            }
            catch (Exception e) when (e is ArgumentException or NotSupportedException or PathTooLongException)
            {
                continue;
            }
            // A well-named path that does not exist is passed over and the search continues.
            if (fileExists(full))
            {
                return new LaunchRequest(kind, full);
            }
        }
        return LaunchRequest.None;
    }
}
