using NortaRo.Core.Model;

namespace NortaRo.Core.Import;

/// <summary>A run of text with uniform formatting (the smallest styled piece of a paragraph).</summary>
public sealed record PptxRun(string Text,
                             bool Bold = false, bool Italic = false, bool Underline = false,
                             double? SizePx = null, string? Color = null, string? Font = null,
                             string? Link = null);

/// <summary>A text paragraph (one per shape paragraph, or a cell's paragraph).</summary>
public sealed class PptxParagraph
{
    public TextAlign Align { get; set; }
    public int Level { get; set; }
    public ListStyle List { get; set; } = ListStyle.None;
    /// <summary>
    /// Text joins these runs in list order, so an empty list gives an empty string.
    /// </summary>
    public List<PptxRun> Runs { get; } = new();
    /// <summary>The paragraph's concatenated text.</summary>
    public string Text => string.Concat(Runs.Select(r => r.Text));
}

/// <summary>One slide: its content items, optional title and notes.</summary>
public sealed class PptxSlide
{
    public int Number { get; set; }
    public string? Notes { get; set; }
    /// <summary>The slide background as a hex color, if any.</summary>
    public string? Background { get; set; }
    public bool Hidden { get; set; }
    /// <summary>
    /// Order matters: Title uses the first item whose role is Title, and any later Title items are
    /// ignored.
    /// </summary>
    public List<PptxItem> Items { get; } = new();
    /// <summary>The title placeholder's text, if present.</summary>
    public string? Title => Items.FirstOrDefault(i => i.Role == PptxRole.Title)?.PlainText.Replace('\n', ' ').Trim() is { Length: > 0 } t ? t : null;
}

/// <summary>A parsed PowerPoint deck, ready for the converter.</summary>
public sealed class PptxDocument
{
    /// <summary>
    /// 9525 EMU make one pixel at 96 DPI (914400 EMU per inch / 96), so a 12192000-EMU wide deck
    /// gives 12192000 / 9525 = 1280px.
    /// </summary>
    public double Width { get; set; } = 1280;   // EMU→px-equivalent at 96 DPI (12192000 EMU → 1280px)
    /// <summary>
    /// Same scale as Width, so 6858000 EMU gives 720px; the defaults keep a 16:9 size.
    /// </summary>
    public double Height { get; set; } = 720;
    public List<PptxSlide> Slides { get; } = new();
    /// <summary>Human-readable skip notes: tables/SmartArt/charts etc. the reader could not render.</summary>
    public List<string> Unsupported { get; } = new();
}

/// <summary>Limits applied while reading a deck (untrusted input).</summary>
public sealed record PptxLimits(
    long MaxFileBytes = 300_000_000,
    int MaxSlides = 500,
    int MaxItemsPerSlide = 1500,
    long MaxImageBytes = 30_000_000,
    long MaxTotalImageBytes = 400_000_000,
    int MaxTextChars = 200_000);

/// <summary>What a slide item is.</summary>
public enum PptxItemKind { Text, Shape, Picture }

/// <summary>The placeholder role of an item; None for free shapes.</summary>
public enum PptxRole { None, Title, Subtitle, Body, Other }

/// <summary>One item of a slide: a text box or placeholder, a shape or a picture, in slide pixels.</summary>
public sealed class PptxItem
{
    public PptxItemKind Kind { get; set; }
    public PptxRole Role { get; set; }
    public string Name { get; set; } = "";
    public string? Alt { get; set; }

    /// <summary>Position and size; only meaningful when <see cref="HasGeometry"/>.</summary>
    public double X { get; set; }
    public double Y { get; set; }
    public double W { get; set; }
    public double H { get; set; }
    public bool HasGeometry { get; set; }
    /// <summary>Degrees clockwise.</summary>
    public double Rotation { get; set; }

    public ShapeKind Geometry { get; set; } = ShapeKind.Rectangle;
    public string? Fill { get; set; }
    public string? Stroke { get; set; }
    public double StrokeWidth { get; set; }

    /// <summary>A picture's bytes and file extension (with its dot).</summary>
    public byte[]? Data { get; set; }
    public string? Extension { get; set; }

    /// <summary>Picture crop per side, as a fraction of the side (0..0.9).</summary>
    public double CropL { get; set; }
    public double CropT { get; set; }
    public double CropR { get; set; }
    public double CropB { get; set; }

    public List<PptxParagraph> Paragraphs { get; } = new();

    /// <summary>The text of every paragraph, one line each.</summary>
    public string PlainText => string.Join("\n", Paragraphs.Select(p => p.Text));
}
