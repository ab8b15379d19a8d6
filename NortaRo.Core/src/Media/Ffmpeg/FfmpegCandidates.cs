using System;
using System.Collections.Generic;
using System.IO;

namespace NortaRo.Core.Media.Ffmpeg;

// Where FFmpeg can be found, in priority order. Pure path arithmetic - no process is started. The repository entry
// steps up from the application folder looking for assets/ffmpeg/<exe>, at most MaxRepositoryDepth levels.
public static class FfmpegCandidates
{
    public const string FolderName = "ffmpeg";
    public const int MaxRepositoryDepth = 8;

    // ffmpeg.exe on Windows, plain ffmpeg elsewhere.
    public static string ExecutableName => OperatingSystem.IsWindows() ? "ffmpeg.exe" : FolderName;

    // Order: the user's choice, the copy shipped beside the exe, the repository checkout, then PATH.
    public static IReadOnlyList<FfmpegCandidate> Enumerate(string? userPath, string? appBaseDirectory, string? pathVariable)
    {
        var list = new List<FfmpegCandidate>();
        void Add(string? path, FfmpegSource source)
        {
            if (string.IsNullOrWhiteSpace(path)) return;
            string full;
            // A malformed entry, such as one with invalid characters, is dropped quietly instead
            // of aborting the whole enumeration.
            try { full = Path.GetFullPath(path); }
            catch (Exception e) when (e is ArgumentException or NotSupportedException or PathTooLongException) { return; }
            // Paths compare without case, so a folder listed twice on PATH, or one matching an
            // earlier candidate, is probed only once and keeps the first source.
            if (!list.Exists(c => string.Equals(c.Path, full, StringComparison.OrdinalIgnoreCase))) list.Add(new(full, source));
        }

        if (!string.IsNullOrWhiteSpace(userPath))
        {
            // Quotes are stripped because paths pasted from a shell or file manager often arrive
            // wrapped in them.
            var trimmed = userPath.Trim().Trim('"');
            Add(Directory.Exists(trimmed) ? Path.Combine(trimmed, ExecutableName) : trimmed, FfmpegSource.UserSetting);
        }
        if (!string.IsNullOrWhiteSpace(appBaseDirectory))
        {
            Add(Path.Combine(appBaseDirectory, FolderName, ExecutableName), FfmpegSource.AppFolder);
            var dir = new DirectoryInfo(appBaseDirectory);
            // Stops at the filesystem root (Parent is null) or after MaxRepositoryDepth levels,
            // and keeps only the nearest assets copy.
            for (var up = 0; dir != null && up < MaxRepositoryDepth; up++, dir = dir.Parent)
            {
                var asset = Path.Combine(dir.FullName, "assets", FolderName, ExecutableName);
                if (File.Exists(asset)) { Add(asset, FfmpegSource.Repository); break; }
            }
        }
        // TrimEntries drops whitespace-only entries as well, so PATH values like "a; ;b" give only
        // a and b.
        foreach (var entry in (pathVariable ?? string.Empty).Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            Add(Path.Combine(entry.Trim('"'), ExecutableName), FfmpegSource.Path);
        return list;
    }
}
