using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>
/// Rich-text content: an ordered list of paragraphs, each an ordered list of styled runs.
/// Supports per-run character formatting and per-paragraph alignment/indent/space-before-after.
/// </summary>
public sealed class RichText
{
  public List<TextParagraph> Paragraphs { get; set; } = new();
  public VerticalTextAlign VerticalAlign { get; set; } = VerticalTextAlign.Top;

  /// <summary>Text flow direction.</summary>
  public TextDirection Direction { get; set; }
  public TextReadingDirection ReadingDirection { get; set; }
  public Insets Padding { get; set; } = Insets.Uniform(8);

  /// <summary>
  /// Newspaper columns inside the frame (<see cref="EffectiveColumns"/>, 1 to 6);
  /// overflow continues the flow into the next column. 1 = a single measure.
  /// </summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
  public int Columns { get; set; }

  /// <summary>Breaks words across lines ("Soft Hyphenation").</summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
  public bool Hyphenate { get; set; }

  /// <summary>
  /// Shrinks the font (glyphs and line pitch together, down to a 25% floor)
  /// until the text fits the frame instead of clipping — fit to the frame.
  /// </summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
  public bool ShrinkOnOverflow { get; set; }

  /// <summary>
  /// Zero, which is also the unset default, counts as one column; 9 counts as 6.
  /// </summary>
  [JsonIgnore] public int EffectiveColumns => Math.Clamp(Columns, 1, 6);
  public double? ColumnSpacing { get; set; }
  /// <summary>
  /// Negative spacing counts as 0; null takes the 18 px default.
  /// </summary>
  [JsonIgnore] public double EffectiveColumnSpacing => Math.Max(0, ColumnSpacing ?? DefaultColumnSpacing);
  public const double MinShrinkScale = 0.25;
  public const double DefaultColumnSpacing = 18;

  /// <summary>The text with same-shape formatting and a new paragraph list.</summary>
  public RichText WithParagraphs(IEnumerable<TextParagraph> paragraphs) => new()
  {
    VerticalAlign = VerticalAlign,
    Direction = Direction,
    ReadingDirection = ReadingDirection,
    Padding = Padding,
    Columns = Columns,
    ColumnSpacing = ColumnSpacing,
    Hyphenate = Hyphenate,
    ShrinkOnOverflow = ShrinkOnOverflow,
    Paragraphs = paragraphs.ToList(),
  };

  [JsonIgnore]
  public string PlainText
  {
    get
    {
      // Paragraphs join with a single "\n" and runs join with no separator, so this text splits
      // back into the same paragraph count.
      return string.Join(
        "\n",
        Paragraphs.Select(p => string.Concat(p.Runs.Select(r => r.Text))));
    }
  }

  public static RichText FromPlain(string text, double fontSize = 18, bool bold = false,
    string? color = null, TextAlign align = TextAlign.Left, string? fontFamily = null,
    VerticalTextAlign verticalAlign = VerticalTextAlign.Top) =>
    new()
    {
      VerticalAlign = verticalAlign,
      Paragraphs = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n')
        .Select(l => new TextParagraph
        {
          Align = align,
          Runs = new List<TextRun>
          {
            new()
            {
              Text = l,
              FontSize = fontSize,
              Bold = bold,
              Color = color,
              FontFamily = fontFamily,
            },
          },
        })
        .ToList(),
    };

  /// <summary>
  /// Returns a copy with its text replaced (formatting of the first run is reused).
  /// </summary>
  public RichText WithPlainText(string text)
  {
    TextParagraph? firstPara = Paragraphs.FirstOrDefault();
    // With no paragraphs or runs, default formatting is used; every new line copies the first
    // paragraph and run, so any later styling is lost.
    TextRun firstRun = firstPara?.Runs.FirstOrDefault() ?? new TextRun();
    string[] lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
    return WithParagraphs(lines.Select(l =>
      (firstPara ?? new TextParagraph()).WithRuns(new List<TextRun> { firstRun with { Text = l } })));
  }

  /// <summary>
  /// Paragraph and run lists are new lists, but the TextRun items themselves are shared with the
  /// source.
  /// </summary>
  public RichText Clone() => WithParagraphs(
    Paragraphs.Select(p => p.WithRuns(p.Runs.ToList())));

  public override string ToString() => PlainText;
}

/// <param name="Align">How the text sits on the stop.</param>
public sealed record TabStop(double Position, TabAlign Align = TabAlign.Left)
{
  /// <summary>
  /// Parses a stop list authored as "96 left, 288 center, 480 right" (a px
  /// suffix is allowed, semicolons also separate); malformed entries are skipped.
  /// </summary>
  public static List<TabStop> ParseList(string? text)
  {
    var known = new List<TabStop>();
    foreach (string chunk in (text ?? string.Empty).Split(
      new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
    {
      // Only the first two words are read: the position, then an alignment matched by its first
      // letter, so "ctr" or "centre" means centre. An unknown word falls back to left.
      string[] parts = chunk.Split(' ', StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length == 0) continue;
      string num = parts[0];
      if (num.EndsWith("px", StringComparison.OrdinalIgnoreCase))
        num = num[..^2];
      // The invariant culture keeps "96.5" parsing the same in every locale. Zero, negative and
      // beyond-4000 positions are skipped.
      if (!double.TryParse(
        num,
        System.Globalization.NumberStyles.Float,
        System.Globalization.CultureInfo.InvariantCulture,
        out double pos) || pos <= 0 || pos > 4000)
        continue;
      TabAlign align = parts.Length < 2 ? TabAlign.Left : char.ToLowerInvariant(parts[1][0]) switch
      {
        'c' => TabAlign.Center,
        'r' => TabAlign.Right,
        'd' => TabAlign.Decimal,
        _ => TabAlign.Left,
      };
      // A stop within half a pixel of an earlier one is dropped; the first wins.
      if (known.All(s => Math.Abs(s.Position - pos) > 0.5))
        known.Add(new TabStop(Math.Round(pos, 1), align));
    }
    // The list comes back sorted by position, whatever order it was typed in.
    return known.OrderBy(s => s.Position).ToList();
  }

  /// <summary>Canonical round-trip text for the Tab stops field.</summary>
  public static string FormatList(IEnumerable<TabStop>? stops) =>
    string.Join(", ", (stops ?? []).Select(s =>
      s.Position.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)
      + (s.Align == TabAlign.Left ? string.Empty : " " + s.Align.ToString().ToLowerInvariant())));
}

public sealed class TextParagraph
{
  public const double DefaultTabSpacing = 48;

  public TextAlign Align { get; set; } = TextAlign.Left;
  public double LineHeight { get; set; } = 1.2;

  /// <summary>
  /// When > 0, an exact line pitch in logical px — overrides
  /// <see cref="LineHeight"/> for layout, measurement and rendering.
  /// Otherwise the <see cref="LineHeight"/> multiple applies.
  /// </summary>
  public double? LineSpacingExact { get; set; }

  /// <summary>LineHeight multiple, or the exact override scaled by <paramref name="scale"/>; never below 1 px.</summary>
  public double LineHeightPx(double maxSize, double scale = 1.0)
  {
    const double minFloor = 1;
    // An exact pitch is scaled but ignores font size and LineHeight; null or a value of zero or
    // below falls back to the multiple. For example, maxSize 20 at scale 1 with 1.2 gives 24 px.
    if (LineSpacingExact is > 0 and var exact)
      return Math.Max(minFloor, exact * scale);
    return Math.Max(minFloor, maxSize * scale * LineHeight);
  }

  public double SpaceBefore { get; set; } = 0;
  public double SpaceAfter { get; set; } = 0;
  public double IndentLeft { get; set; } = 0;
  public double FirstLineIndent { get; set; } = 0;

  /// <summary>List marker style.</summary>
  public ListStyle List { get; set; } = ListStyle.None;
  public int ListLevel { get; set; } = 0;
  public double ListSize { get; set; } = 100;
  public string? ListColor { get; set; }

  /// <summary>Custom glyph for <see cref="ListStyle.CustomSymbol"/> markers.</summary>
  public string? ListSymbol { get; set; }

  /// <summary>Picture for <see cref="ListStyle.Graphic"/> markers.</summary>
  public string? ListPicture { get; set; }

  public int ListStart { get; set; } = 1;
  public ListNumberFormat? ListNumberFormat { get; set; }

  /// <summary>
  /// Tab stops in design px. Past the last stop, or with none set, tabs
  /// follow the <see cref="DefaultTabSpacing"/> grid.
  /// </summary>
  public List<TabStop>? TabStops { get; set; }

  /// <summary>The next stop past column x (for resolving non-left tabs).</summary>
  public TabStop NextTabStop(double x)
  {
    List<TabStop>? stops = TabStops;
    if (stops is { Count: > 0 })
    {
      // Stops are ordered here as well, so a list set by hand out of order still resolves to the
      // nearest stop.
      foreach (TabStop s in stops.OrderBy(s => s.Position))
        if (s.Position > x + 0.5) return s;
    }
    const double spacing = DefaultTabSpacing;
    // Past the last stop, tabs snap to the next multiple of 48. For example, x 50 gives 96 and x
    // 47.6 gives 96, because it counts as being on 48.
    return new((Math.Floor((x + 0.5) / spacing) + 1) * spacing);
  }

  public List<TextRun> Runs { get; set; } = new();

  /// <summary>Clones this paragraph with <see cref="Runs"/> replaced.</summary>
  public TextParagraph WithRuns(List<TextRun> runs) => new()
  {
    Align = Align,
    LineHeight = LineHeight,
    SpaceBefore = SpaceBefore,
    SpaceAfter = SpaceAfter,
    IndentLeft = IndentLeft,
    FirstLineIndent = FirstLineIndent,
    List = List,
    ListLevel = ListLevel,
    ListSize = ListSize,
    ListColor = ListColor,
    ListSymbol = ListSymbol,
    ListPicture = ListPicture,
    ListStart = ListStart,
    ListNumberFormat = ListNumberFormat,
    LineSpacingExact = LineSpacingExact,
    TabStops = TabStops?.ToList(),
    Runs = runs,
  };
}
