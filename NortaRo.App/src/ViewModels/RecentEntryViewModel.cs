namespace NortaRo.App.ViewModels;

using System;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>One row of the start page's recent list.</summary>
public sealed partial class RecentEntryViewModel : ObservableObject
{
    public RecentEntryViewModel(string path, DateTime? modified, bool exists, bool pinned, DateTime now)
    {
        Path = path;
        Exists = exists;
        _isPinned = pinned;
        Modified = modified;
        // A missing file or an unknown time leaves the date column blank.
        DateText = exists && modified is { } date ? FriendlyDate(date, now) : "";
    }

    /// <summary>The project's full path.</summary>
    public string Path { get; }

    /// <summary>Whether the file is still there - a missing one is shown with a warning line.</summary>
    public bool Exists { get; }

    /// <summary>The file's last-modified time, null for a missing file.</summary>
    public DateTime? Modified { get; }

    /// <summary>Whether the entry is pinned.</summary>
    [ObservableProperty]
    private bool _isPinned;

    /// <summary>The date column: "Today", "Yesterday", a date this year, or a full date.</summary>
    public string DateText { get; }

    /// <summary>The bold top line.</summary>
    public string Name => System.IO.Path.GetFileNameWithoutExtension(Path);

    /// <summary>The folder with » crumb separators; empty for a bare filename.</summary>
    public string Location => FormatLocation(System.IO.Path.GetDirectoryName(Path));

    /// <summary>The location for an existing file; a warning line for a missing one.</summary>
    public string Subtitle => Exists ? Location : "File not found";

    /// <summary>What a screen reader should say for the row.</summary>
    public string Automation => Exists
        ? $"{Name}, {Location}, modified {DateText}" + (IsPinned ? ", pinned" : "")
        : $"{Name}, file not found";

    /// <summary>"Component Basics » Articulate Captivate";</summary>
    public static string FormatLocation(string? folder)
    {
        // Null comes from GetDirectoryName for a root path; both null and an empty folder give no
        // crumbs.
        if (string.IsNullOrEmpty(folder))
        {
            return "";
        }
        // Both separators are split on, and empty pieces are dropped, so a leading slash or a
        // doubled separator adds no blank crumb.
        var parts = folder.Split([System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar],
                                 StringSplitOptions.RemoveEmptyEntries);
        return string.Join(" » ", parts); // U+00BB, " \u00BB "
    }

    /// <summary>
    /// Today, yesterday, else <c>June 11</c> for this year and <c>June 11, 2025</c>
    /// otherwise.
    /// </summary>
    public static string FriendlyDate(DateTime modified, DateTime now)
    {
        // Whole days between calendar dates, ignoring the time of day: 23:59 yesterday against
        // 00:01 today gives 1.
        var days = (now.Date - modified.Date).Days;
        // A modified time later than now gives a negative count and falls through to the dated
        // forms below.
        if (days == 0) return "Today";
        if (days == 1) return "Yesterday";
        // Month names follow CurrentCulture, so the text changes with the user's locale.
        return modified.Year == now.Year
            ? modified.ToString("MMMM d", System.Globalization.CultureInfo.CurrentCulture)
            : modified.ToString("MMMM d, yyyy", System.Globalization.CultureInfo.CurrentCulture);
    }
}
