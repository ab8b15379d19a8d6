using NortaRo.Core.Versioning;

namespace NortaRo.App.ViewModels.History;

/// <summary>Pure presentation of one <see cref="VersionInfo"/>, split out of the
/// pane so the formatting is testable in isolation.</summary>
public sealed class VersionRow
{
    public VersionRow(VersionInfo info) => Info = info;

    public VersionInfo Info { get; }

    /// <summary>Local wall-clock timestamp formatted with the current
    /// culture's short date+time. Stored as UTC but shown in local time.</summary>
    public string When => Info.CreatedUtc.ToLocalTime()
        .ToString("g", System.Globalization.CultureInfo.CurrentCulture);

    public string Kind => Info.IsAutomatic ? "Auto" : "Manual";

    /// <summary>
    /// An empty note shows "-" so the cell is never blank.
    /// </summary>
    public string Note => Info.Note.Length > 0 ? Info.Note : "-";

    public string Slides => Info.SlideCount.ToString(
        System.Globalization.CultureInfo.CurrentCulture);

    public string Size => SizeText.Format(Info.SizeBytes);
}

/// <summary>Byte-size abbreviation for the version rows.</summary>
public static class SizeText
{
    /// <summary>
    /// Units are powers of 1024; 1536 gives "1.5 KB", and GB keeps two decimals.
    /// </summary>
    public static string Format(long bytes) => bytes switch
    {
        < 1024L => $"{bytes} B" ,
        < 1048576L => $"{bytes / 1024.0:0.#} KB" ,
        < 1073741824L => $"{bytes / 1048576.0:0.#} MB" ,
        _ => $"{bytes / 1073741824.0:0.##} GB" ,
    };
}
