using System.IO.Compression;
using System.Text;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Import;

/// <summary>
/// What the import found and did with it. Everything that could not be converted automatically
/// ends up in the report.
/// </summary>
public sealed class PptxImportResult
{
    public List<Slide> Slides { get; } = new();
    public List<Asset> Assets { get; } = new();
    public List<string> Report { get; } = new();
    public IModelCommand? Command { get; set; }

    /// <summary>
    /// Summary for the user: the counts first, then each report line as a bullet.
    /// </summary>
    public string ToText()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Imported {Slides.Count} slide(s) and {Assets.Count} picture(s).");
        if (Report.Count == 0) sb.AppendLine("Everything was converted.");
        else { sb.AppendLine($"{Report.Count} item(s) need attention:"); foreach (var r in Report) sb.AppendLine("- " + r); }
        return sb.ToString();
    }
}

/// <summary>
/// The defaults import every slide with notes, layouts and responsive rows.
/// </summary>
public sealed class PptxImportOptions
{
    /// <summary>null = all slides, otherwise the 1-based source slide numbers to take.</summary>
    public ISet<int>? OnlySlides { get; set; }
    /// <summary>Wrap content text boxes into responsive rows.</summary>
    public bool Responsive { get; set; } = true;
    /// <summary>Take over the speaker notes.</summary>
    public bool ImportNotes { get; set; } = true;
    /// <summary>Use the slide layouts when placing boxes.</summary>
    public bool UseLayouts { get; set; } = true;
}
