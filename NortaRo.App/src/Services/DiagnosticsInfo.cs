using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.App.Services.Graphics;

namespace NortaRo.App.Services;

/// <summary>
/// What somebody needs to hand over when something goes wrong, gathered in one place: version,
/// runtime, hardware path, where the program keeps its files, and what is being edited.
/// </summary>
public static class DiagnosticsInfo
{
    /// <summary>The folder it all lives in: settings, logs, and anything recovery is holding.</summary>
    public static string DataFolder => App.DataDirectory;
    public static string LogFolder => Path.Combine(DataFolder, "logs");

    /// <summary>
    /// The open project line is added only when a path or at least one slide is given; zero slides
    /// with no path leaves it out.
    /// </summary>
    public static IReadOnlyList<(string Name, string Value)> Collect(string? projectPath = null, int slideCount = 0)
    {
        // The informational version is preferred, falling back to the assembly version, then "?".
        var version = typeof(DiagnosticsInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? typeof(DiagnosticsInfo).Assembly.GetName().Version?.ToString() ?? "?";
        // The first candidate that exists on disk is reported; null when none do, which becomes
        // the "not found" text.
        var ffmpeg = FfmpegCandidates.Enumerate(null, AppContext.BaseDirectory, Environment.GetEnvironmentVariable("PATH"))
            .Select(c => c.Path)
            .FirstOrDefault(File.Exists);
        var report = "";
        // A graphics report that throws one of these gives "unknown" rather than breaking the
        // whole list; other exceptions still propagate.
        try { report = GraphicsAcceleration.Report().ToString() ?? ""; } catch (Exception ex) when (ex is InvalidOperationException or IOException) { report = "unknown"; }
        var lines = new List<(string, string)>
        {
            ("NortaRo", version),
            ("Program folder", AppContext.BaseDirectory),
            (".NET", RuntimeInformation.FrameworkDescription),
            ("Windows", RuntimeInformation.OSDescription),
            ("Architecture", $"{RuntimeInformation.ProcessArchitecture} process on {RuntimeInformation.OSArchitecture}"),
            ("Processors", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture)),
            ("Memory", $"{GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1_048_576} MB available, NortaRo uses {Environment.WorkingSet / 1_048_576} MB"),
            ("Language", CultureInfo.CurrentUICulture.Name),
            ("FFmpeg", ffmpeg ?? "not found next to NortaRo or on PATH (video tools need it)"),
            ("Graphics", report.Replace(Environment.NewLine, "; ", StringComparison.Ordinal).Replace("\n", "; ", StringComparison.Ordinal)),
            ("Settings and autosave folder", DataFolder),
            ("Log folder", LogFolder)
        };
        if (projectPath is not null || slideCount > 0)
            lines.Add(("Open project", $"{projectPath ?? "(not saved)"}, {slideCount} slides"));
        return lines;
    }

    /// <summary>Plain text of the same, for the clipboard: pasted into an email or a report unchanged.</summary>
    public static string Text(IReadOnlyList<(string Name, string Value)> items) =>
        string.Join(Environment.NewLine, items.Select(i => i.Name + ": " + i.Value));
}
