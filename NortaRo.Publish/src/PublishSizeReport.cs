using System.Collections.Generic;

namespace NortaRo.Publish;

/// <summary>
/// What a publish produced, file by file, so a developer or an LMS vendor can see
/// where the weight is: one large video, twenty icons, a font six weights deep.
///
/// <para>Files that were minified keep the size they had before, so the report
/// shows before and after, per file.</para>
/// </summary>
public sealed class PublishSizeReport
{
    public PublishSizeReport(IEnumerable<PublishSizeEntry> entries)
    {
        // Largest first, with ties broken by ordinal path, so two publishes of the same files list
        // them in the same order and Files.FirstOrDefault() is the biggest real file.
        Entries = entries.OrderByDescending(e => e.Bytes).ThenBy(e => e.Path, System.StringComparer.Ordinal).ToList();
    }

    public IReadOnlyList<PublishSizeEntry> Entries { get; }

    /// <summary>The files the package actually carries, not counting assets embedded
    /// in index.html.</summary>
    public IEnumerable<PublishSizeEntry> Files => Entries.Where(e => !e.Embedded);

    /// <summary>
    /// Embedded entries are left out because their bytes already sit inside index.html, which is
    /// counted as a file; adding them would count that text twice.
    /// </summary>
    public long TotalBytes => Files.Sum(e => e.Bytes);

    /// <summary>Bytes minification removed, over every file it touched.</summary>
    public long MinifySavedBytes => Entries.Where(e => e.OriginalBytes is not null).Sum(e => e.OriginalBytes!.Value - e.Bytes);

    /// <summary>Totals by what each file is, so "the videos dominate" needs no spreadsheet.</summary>
    public IReadOnlyList<(string Kind, int Files, long Bytes)> ByKind =>
        Entries.GroupBy(e => e.Embedded ? e.Kind + " (embedded)" : e.Kind)
            .Select(g => (g.Key, g.Count(), g.Sum(e => e.Bytes))).OrderByDescending(t => t.Item3).ToList();

    /// <summary>A one-line summary for the log.</summary>
    public string Summary
    {
        get
        {
            var files = Files.ToList();
            var text = new System.Text.StringBuilder($"Package size {Format(TotalBytes)} in {files.Count} file(s)");
            // Entries are sorted by size, so the first non-embedded one is the largest file. An
            // empty package skips this clause.
            if (files.FirstOrDefault() is { } biggest) { text.Append($"; largest {biggest.Path} ({Format(biggest.Bytes)})"); }
            // An entry whose minified size is larger than its original lowers this sum, so the
            // clause appears only when the net saving is positive.
            if (MinifySavedBytes > 0) { text.Append($"; minifying saved {Format(MinifySavedBytes)}"); }
            var embedded = Entries.Count(e => e.Embedded);
            if (embedded > 0) { text.Append($"; {embedded} asset(s) embedded in index.html"); }
            return text.Append('.').ToString();
        }
    }

    public static string Format(long bytes)
    {
        static string K(double n) => n.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
        // Binary units with one decimal and the invariant culture: 1023 gives "1023 bytes", 1536
        // gives "1.5 KB", 3145728 gives "3.0 MB".
        return bytes < 1024 ? bytes.ToString(System.Globalization.CultureInfo.InvariantCulture) + " bytes"
            : bytes < 1024 * 1024 ? K(bytes / 1024d) + " KB"
            : K(bytes / (1024d * 1024d)) + " MB";
    }

    /// <summary>Groups a file by what the reader cares about: its purpose, not its
    /// extension. A .js under slides/ is story, not a script.</summary>
    public static string KindOf(string path)
    {
        // Backslashes are normalised first so a Windows-style path matches the "slides/" prefix
        // and the last-slash split.
        var normalized = path.Replace('\\', '/');
        var name = normalized[(normalized.LastIndexOf('/') + 1)..].ToLowerInvariant();
        // A story file is recognised by its name before its extension, so story.js is Story, not
        // Script.
        if (name.StartsWith("story", StringComparison.Ordinal) && (name.EndsWith(".json", StringComparison.Ordinal) || name.EndsWith(".js", StringComparison.Ordinal))) { return "Story"; }
        // The prefix test uses the whole relative path, so only a top-level slides folder counts;
        // a nested .../slides/x.js is still Script.
        if (normalized.StartsWith("slides/", StringComparison.Ordinal) && name.EndsWith(".js", StringComparison.Ordinal)) { return "Story"; }
        // Tested before the extension switch, which would otherwise file this .json under Other.
        if (name == "cf-integrity.json") { return "Manifest"; }
        return System.IO.Path.GetExtension(name) switch
        {
            ".js" or ".mjs" => "Script", ".css" => "Style", ".htm" or ".html" => "Page",
            ".png" or ".jpg" or ".svg" or ".gif" or ".bmp" or ".ico" or ".jpeg" or ".webp" or ".avif" => "Picture",
            ".mp4" or ".mov" or ".m4v" or ".ogv" or ".webm" => "Video",
            ".ogg" or ".wav" or ".mp3" or ".m4a" or ".aac" or ".opus" or ".flac" => "Audio",
            ".ttf" or ".otf" or ".woff" or ".woff2" => "Font",
            ".glb" or ".bin" or ".gltf" => "3D model",
            ".au" or ".crs" or ".des" or ".xml" or ".xsd" or ".cst" or ".ort" => "Manifest",
            ".vtt" or ".srt" => "Captions",
            _ => "Other"
        };
    }

    /// <summary>Builds the report by examining what really went out, so it cannot
    /// disagree with the package. <paramref name="originalSizes"/> maps an output
    /// path to the size it had before minification; <paramref name="embedded"/> is
    /// the text that no longer has a file of its own.</summary>
    public static PublishSizeReport Scan(string outputDirectory, IReadOnlyDictionary<string, long>? originalSizes = null, IEnumerable<PublishSizeEntry>? embedded = null)
    {
        var root = System.IO.Path.GetFullPath(outputDirectory);
        var entries = new List<PublishSizeEntry>();
        // Paths are relative to the full root, with forward slashes, so they match the keys of
        // originalSizes and the paths KindOf expects.
        foreach (var file in System.IO.Directory.EnumerateFiles(root, "*", System.IO.SearchOption.AllDirectories))
        {
            var relative = System.IO.Path.GetRelativePath(root, file).Replace('\\', '/');
            // An original size is attached only when the map holds the exact relative path; the
            // lookup uses the dictionary's own comparer.
            entries.Add(new PublishSizeEntry(relative, KindOf(relative), new System.IO.FileInfo(file).Length,
                originalSizes is not null && originalSizes.TryGetValue(relative, out var original) ? original : null, false));
        }

        // Embedded entries are added as given, without being re-examined, so their Kind and
        // Embedded flag come from the caller.
        if (embedded is not null) { entries.AddRange(embedded); }
        return new PublishSizeReport(entries);
    }

    /// <summary>A small, self-contained page so a developer can look at the weight
    /// without opening a CSV in a spreadsheet.</summary>
    public string ToHtml(string title)
    {
        string E(string s) => System.Net.WebUtility.HtmlEncode(s);
        var text = new System.Text.StringBuilder();
        text.Append("<!DOCTYPE html>\n<html lang=\"en\"><head><meta charset=\"utf-8\"><title>Size report: ").Append(E(title)).Append("</title>\n")
            .Append("<style>body{font:14px/1.4 Segoe UI,system-ui,sans-serif;margin:24px;color:#1f2937}table{border-collapse:collapse;margin:8px 0 24px}")
            .Append("th,td{padding:4px 10px;border-bottom:1px solid #e5e7eb;text-align:left}td.n,th.n{text-align:right;font-variant-numeric:tabular-nums}")
            .Append(".bar{background:#3b82f6;height:8px;border-radius:2px}h1{font-size:20px}h2{font-size:16px;margin-top:24px}.muted{color:#6b7280}</style></head><body>\n");
        text.Append("<h1>Size report: ").Append(E(title)).Append("</h1>\n<p>").Append(E(Summary)).Append("</p>\n");
        text.Append("<h2>By kind</h2>\n<table><tr><th>Kind</th><th class=\"n\">Files</th><th class=\"n\">Size</th></tr>\n");
        foreach (var (kind, count, bytes) in ByKind)
        {
            text.Append("<tr><td>").Append(E(kind)).Append("</td><td class=\"n\">").Append(count).Append("</td><td class=\"n\">").Append(E(Format(bytes))).Append("</td></tr>\n");
        }

        text.Append("</table>\n<h2>Files, largest first</h2>\n<table><tr><th>File</th><th>Kind</th><th class=\"n\">Size</th><th class=\"n\">Bytes</th><th>Note</th><th style=\"width:160px\"></th></tr>\n");
        // The longest bar is 160 px. The floor of 1 avoids division by zero when there are no
        // entries or all are zero bytes.
        var max = Math.Max(1L, Entries.Count == 0 ? 1 : Entries.Max(e => e.Bytes));
        foreach (var entry in Entries)
        {
            var note = entry.Embedded ? "embedded in index.html" : entry.OriginalBytes is { } original ? "minified from " + Format(original) : string.Empty;
            // Every row shows a bar of at least 1 px. For example, 40 KB against a 4 MB maximum
            // rounds to 2 px.
            var width = (int)Math.Max(1, Math.Round(160.0 * entry.Bytes / max));
            text.Append("<tr><td>").Append(E(entry.Path)).Append("</td><td>").Append(E(entry.Kind)).Append("</td><td class=\"n\">").Append(E(Format(entry.Bytes))).Append("</td><td class=\"n\">").Append(entry.Bytes.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)).Append("</td><td class=\"muted\">").Append(E(note)).Append("</td><td><div class=\"bar\" style=\"width:").Append(width).Append("px\"></div></td></tr>\n");
        }

        text.Append("</table>\n<p class=\"muted\">Sizes are before zipping. Generated by NortaRo.</p>\n</body></html>\n");
        return text.ToString();
    }

    /// <summary>The same numbers for a spreadsheet or a diff between two publishes.</summary>
    public string ToCsv()
    {
        // Fields are separated by commas and rows end in CRLF. Only the path is quoted, with inner
        // quotes doubled; Kind is written raw, which is fine for the fixed names KindOf returns.
        var text = new System.Text.StringBuilder("path,kind,bytes,originalBytes,embedded\r\n");
        foreach (var e in Entries)
        {
            text.Append('"').Append(e.Path.Replace("\"", "\"\"")).Append("\",").Append(e.Kind).Append(',')
                .Append(e.Bytes.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(',')
                .Append(e.OriginalBytes?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty).Append(',')
                .Append(e.Embedded ? "true" : "false").Append("\r\n");
        }

        return text.ToString();
    }
}
