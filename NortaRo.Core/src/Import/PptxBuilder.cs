/*
 * Converts a parsed PowerPoint deck into project slides and packages the resulting asset additions
 * and slide insertions as one composite command. Build walks the source slides and picks fixed or
 * responsive construction for each one. It then copies slide-level properties and gathers stored
 * picture assets and report messages in the shared result object. Fixed mode places every item at
 * its scaled coordinates. Responsive mode may apply a project layout and fill its title and body
 * placeholders, then stacks the remaining items into the responsive root in rough reading order.
 * Both modes share the object builders at the end.
 */
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Import;

// Turns parsed slides into native slides (fixed mode) or responsive slides populated
// into project layouts (responsive mode), emitting assets.
//
// In responsive mode pictures are width-constrained and centered in the slide's flow;
// fixed mode scales the geometry to the project's slide size instead.
public static class PptxBuilder
{
    // Width cap for a responsive picture or shape.
    private const double MaxResponsivePicture = 760;

    public static PptxImportResult Build(Project project, Scene scene, PptxDocument source, PptxImportOptions options, IAssetStore assets, int index = -1)
    {
        var result = new PptxImportResult();
        result.Report.AddRange(source.Unsupported);
        // Scale maps source coordinates to the project's slide width; for example a 960-wide deck
        // imported into a 1280-wide project gives 1.333. Math.Max guards against a zero source
        // width.
        double scale = project.SlideWidth / Math.Max(1, source.Width);

        var commands = new List<IModelCommand>();
        foreach (var ps in source.Slides)
        {
            // A null OnlySlides imports every slide; otherwise slides whose number is not listed
            // are skipped.
            if (options.OnlySlides is not null && !options.OnlySlides.Contains(ps.Number)) continue;

            var slide = options.Responsive ? BuildResponsive(project, ps, scale, options, assets, result)
                                           : BuildFixed(project, ps, scale, assets, result);
            // The name set by the mode builder is replaced here: a title is cut to 80 characters,
            // otherwise the slide number is used.
            slide.Name = ps.Title is not null ? Truncate(ps.Title, 80) : $"Slide {ps.Number}";
            slide.Background = ps.Background;
            slide.ShowInMenu = !ps.Hidden;
            slide.Hidden = ps.Hidden;
            if (options.ImportNotes && ps.Notes is not null) slide.Notes = ps.Notes;
            result.Slides.Add(slide);
        }

        // Asset additions are queued ahead of the slide insertions, so in list order the assets
        // come before the images that reference their ids.
        foreach (var asset in result.Assets)
            commands.Add(ModelCommands.AddAsset(project, asset));
        foreach (var slide in result.Slides)
            commands.Add(new InsertItemCommand<Slide>(scene.Slides, slide, index >= 0 ? index++ : -1, "Insert imported slide"));

        // When nothing was imported, result.Command stays at its default and the caller has
        // nothing to execute.
        if (commands.Count > 0)
            result.Command = new CompositeCommand("Import PowerPoint", commands);

        return result;
    }

    // ---- Fixed mode ----------------------------------------------------

    private static Slide BuildFixed(Project project, PptxSlide ps, double scale, IAssetStore assets, PptxImportResult result)
    {
        var slide = Slide.CreateFixed($"Slide {ps.Number}");
        double sw = project.SlideWidth, sh = project.SlideHeight;
        foreach (var item in ps.Items)
        {
            // Every kind other than Picture and Shape is built as a text box.
            var o = item.Kind switch
            {
                PptxItemKind.Picture => MakePicture(item, assets, result, ps),
                PptxItemKind.Shape => MakeShape(item, scale),
                _ => MakeText(item, scale)
            };
            // MakePicture returns null when the picture has no data or could not be stored, and
            // such items are dropped.
            if (o is null) continue;

            if (item.HasGeometry)
            {
                o.X = Math.Round(item.X * scale, 1);
                o.Y = Math.Round(item.Y * scale, 1);
                // Sizes have a floor of 4, so an item 2 wide at scale 1.333 becomes 4 rather than
                // 2.7. Lines are exempt from the height floor and may be 0 high.
                o.Width = Math.Max(4, Math.Round(item.W * scale, 1));
                o.Height = Math.Max(item.Kind == PptxItemKind.Shape && item.Geometry == ShapeKind.Line ? 0 : 4, Math.Round(item.H * scale, 1));
                o.Rotation = item.Rotation;
            }
            else if (item.Role == PptxRole.Title)
            {
                // Items without geometry get default boxes: titles take a band at the top,
                // everything else fills the area below it with 60-unit side margins.
                o.X = 60; o.Y = 40; o.Width = sw - 120; o.Height = 100;
            }
            else
            {
                o.X = 60; o.Y = 160; o.Width = sw - 120; o.Height = sh - 220;
            }
            // Auto height is switched off so the text box keeps the scaled or default height set
            // above.
            if (o is TextBoxObject tb) tb.AutoHeight = false;
            slide.BaseLayer.Objects.Add(o);
        }
        return slide;
    }

    // ---- Responsive mode -----------------------------------------------

    private static Slide BuildResponsive(Project project, PptxSlide ps, double scale, PptxImportOptions options, IAssetStore assets, PptxImportResult result)
    {
        var slide = Slide.CreateResponsive($"Slide {ps.Number}");
        // Only the first title item can go into a title placeholder; any further ones are stacked
        // with the rest.
        var title = ps.Items.FirstOrDefault(i => i.Role == PptxRole.Title);
        // Body and Other text items are the candidates for the body placeholder; pictures and
        // shapes are never merged into it.
        var body = ps.Items.Where(i => i.Role is PptxRole.Body or PptxRole.Other
                                       && i.Kind is not (PptxItemKind.Picture or PptxItemKind.Shape)).ToList();
        // Items placed into placeholders are recorded here so the stacking loop below skips them.
        var consumed = new HashSet<PptxItem>();
        var root = slide.ResponsiveRoot;

        bool hasPictures = ps.Items.Any(i => i.Kind == PptxItemKind.Picture);
        // PickLayout receives only presence flags; a null result (layouts disabled or none found)
        // leaves the slide without placeholders.
        var layout = options.UseLayouts ? PickLayout(project, title is not null, body.Count > 0, hasPictures) : null;
        if (layout is not null)
        {
            LayoutApplier.Apply(project, slide, layout);
            // One flat snapshot of the text placeholders, taken before any of them is filled.
            var phObjects = slide.AllObjects().Where(o => o.PlaceholderIdx is not null && o.SupportsText).ToList();
            SlideObject? Take(params PlaceholderKind[] kinds)
            {
                // Matches a snapshot object to its layout placeholder by index and accepts the
                // first one of the requested kinds; removing the filled objects from phObjects
                // prevents a placeholder from being filled twice.
                var o = phObjects.FirstOrDefault(o => layout.FindPlaceholder(o.PlaceholderIdx!.Value) is { } ph
                                                      && kinds.Contains(ph.Kind));
                return o;
            }
            // When the layout has no title placeholder, the title stays unconsumed and is stacked
            // in the flow instead.
            if (title is not null && Take(PlaceholderKind.Title) is { } titleObj)
            {
                FillPlaceholder(titleObj, title);
                consumed.Add(title);
                phObjects.Remove(titleObj);
            }
            if (body.Count > 0 && Take(PlaceholderKind.Body, PlaceholderKind.Text) is { } bodyObj)
            {
                var merged = new PptxItem { Kind = PptxItemKind.Text };
                // All Body and Other text items are merged into the one body placeholder in slide
                // order. Each merged item is marked consumed so it is not stacked again below.
                foreach (var b in body) { merged.Paragraphs.AddRange(b.Paragraphs); consumed.Add(b); }
                FillPlaceholder(bodyObj, merged);
                phObjects.Remove(bodyObj);
            }
            // Hide leftover empty placeholders rather than showing their prompt text.
            foreach (var leftover in phObjects.Where(o => o.Text is null || o.Text.PlainText.Trim().Length == 0).ToList())
                RemoveFromTree(slide, leftover);
        }

        // Positioned items sort into 40-unit bands of source Y, then by X. For example, Y=95 gives
        // band 2 and Y=130 gives band 3. Unpositioned titles sort first (-1) and other
        // unpositioned items fall into band 0.
        foreach (var item in ps.Items.Where(i => !consumed.Contains(i))
                                     .OrderBy(i => i.HasGeometry ? Math.Round(i.Y / 40) : (i.Role == PptxRole.Title ? -1 : 0))
                                     .ThenBy(i => i.X))
        {
            SlideObject? o;
            switch (item.Kind)
            {
                case PptxItemKind.Picture:
                {
                    o = MakePicture(item, assets, result, ps);
                    if (o is null) continue;
                    // Width is the scaled source width clamped to 40..760, and height follows the
                    // source aspect ratio. For example, 900x600 at scale 1.333 gives 1200, which
                    // is capped to 760, ratio 1.5, height 507. A missing dimension falls back to
                    // ratio 1.5.
                    double intrinsic = Math.Min(MaxResponsivePicture, Math.Max(40, item.W * scale));
                    double ratio = item.H > 0 && item.W > 0 ? item.W / item.H : 1.5;
                    o.Width = Math.Round(intrinsic);
                    o.Height = Math.Round(intrinsic / ratio);
                    o.AspectRatio = Math.Round(ratio, 4);
                    o.AlignSelf = AlignSelf.Center;
                    o.MaxWidth = 0;
                    break;
                }
                case PptxItemKind.Shape:
                    o = MakeShape(item, scale);
                    o.Width = Math.Min(MaxResponsivePicture, Math.Max(4, Math.Round(item.W * scale)));
                    // Line shapes get zero height; other shapes have a floor of 4 and are capped
                    // in width like pictures.
                    o.Height = item.Geometry == ShapeKind.Line ? 0 : Math.Max(4, Math.Round(item.H * scale));
                    break;
                default:
                    o = MakeText(item, scale);
                    // Text spans the flow's width and grows with its content.
                    o.WidthMode = SizeMode.Fill;
                    o.HeightMode = SizeMode.Hug;
                    o.Width = 100;
                    if (o is TextBoxObject t) t.AutoHeight = true;
                    break;
            }
            root.Children.Add(o);
        }
        return slide;
    }

    // Removes an object (placeholder or item) from wherever it sits in the tree.
    private static void RemoveFromTree(Slide slide, SlideObject target)
    {
        // Container children are searched before layer objects; the search stops at the first
        // successful removal, and ToList snapshots the containers before the tree changes.
        foreach (var c in slide.AllObjects().OfType<ContainerObject>().ToList())
            if (c.Children.Remove(target)) return;
        foreach (var l in slide.AllLayers())
            if (l.Objects.Remove(target)) return;
    }

    // The layout a slide is populated into: a title-only slide without pictures uses the
    // title layout, otherwise a content layout that has the needed placeholders, preferring
    // ones without picture placeholders when the slide has no picture.
    private static SlideLayout? PickLayout(Project project, bool hasTitle, bool hasBody, bool hasPicture)
    {
        // Only responsive layouts from content masters are considered.
        var all = project.Masters.Where(m => m.Kind == MasterKind.Content)
                                 .SelectMany(m => m.Layouts)
                                 .Where(l => l.Mode == SlideLayoutMode.Responsive)
                                 .ToList();
        if (all.Count == 0) return null;

        // A title with nothing competing for space reads best on the title layout.
        if (hasTitle && !hasBody && all.FirstOrDefault(l => l.Role == LayoutRole.Title && HasPh(l, PlaceholderKind.Title)) is { } centered && !hasPicture)
            return centered;

        // Layouts whose role was never set (the enum default) count as content layouts.
        var candidates = all.Where(l => l.Role is LayoutRole.Content or default(LayoutRole)).ToList();
        // Layouts must have the placeholders the slide needs. Without pictures, layouts with fewer
        // picture or media placeholders win, and then those with fewer placeholders overall. The
        // fallbacks are any layout with a title, then the project default, which may also be null.
        return candidates.Where(l => (!hasTitle || HasPh(l, PlaceholderKind.Title)) && (!hasBody || HasBody(l)))
                         .OrderBy(l => hasPicture ? 0 : l.Placeholders.Count(p => p.Kind is PlaceholderKind.Picture or PlaceholderKind.Media))
                         .ThenBy(l => l.Placeholders.Count)
                         .FirstOrDefault()
               ?? all.FirstOrDefault(l => HasPh(l, PlaceholderKind.Title))
               ?? project.FindLayout(project.DefaultLayoutId);

        // Hidden placeholders do not count as present.
        static bool HasPh(SlideLayout l, PlaceholderKind k) => l.Placeholders.Any(p => p.Kind == k && p.Visible);
        static bool HasBody(SlideLayout l) => HasPh(l, PlaceholderKind.Body) || HasPh(l, PlaceholderKind.Text);
    }

    // Replaces a placeholder's prompt text with the deck's own runs/paragraphs, inheriting
    // the placeholder's styling for the first paragraph and matching list structure.
    private static void FillPlaceholder(SlideObject target, PptxItem source)
    {
        // Imported runs inherit the font, size and color of the placeholder's first run. Bold is
        // ORed with the source, while italic, underline and link come from the source alone.
        var baseRun = target.Text?.Paragraphs.FirstOrDefault()?.Runs.FirstOrDefault() ?? new TextRun();
        var baseParagraph = target.Text?.Paragraphs.FirstOrDefault() ?? new TextParagraph();
        var paragraphs = new List<TextParagraph>();
        foreach (var p in source.Paragraphs)
        {
            var paragraph = baseParagraph.WithRuns(p.Runs.Select(r => baseRun with
            {
                Text = r.Text,
                Bold = r.Bold || baseRun.Bold,
                Italic = r.Italic,
                Underline = r.Underline,
                Link = r.Link,
            }).ToList());
            // Left is treated as unspecified, so a left-aligned source paragraph takes the
            // placeholder's alignment.
            paragraph.Align = p.Align == TextAlign.Left ? baseParagraph.Align : p.Align;
            // List indent grows 24 per level with a -20 hanging first line; for example, level 1
            // gives IndentLeft 48.
            if (p.List != ListStyle.None && p.Level >= 0)
            {
                paragraph.List = p.List;
                paragraph.ListLevel = p.Level;
                paragraph.IndentLeft = 24.0 * (p.Level + 1);
                paragraph.FirstLineIndent = -20;
            }
            // An empty source paragraph keeps one empty run, so it still carries the base run's
            // styling.
            if (paragraph.Runs.Count == 0) paragraph.Runs.Add(baseRun with { Text = "" });
            paragraphs.Add(paragraph);
        }
        if (paragraphs.Count == 0) return;   // keep the prompt rather than an empty box
        // Vertical alignment, direction and padding are kept from the placeholder's text, with
        // defaults of Top, Horizontal, Auto and 8 when it had none.
        target.Text = new RichText
        {
            VerticalAlign = target.Text?.VerticalAlign ?? VerticalTextAlign.Top,
            Direction = target.Text?.Direction ?? TextDirection.Horizontal,
            ReadingDirection = target.Text?.ReadingDirection ?? TextReadingDirection.Auto,
            Padding = target.Text?.Padding ?? Insets.Uniform(8),
            Paragraphs = paragraphs
        };
    }

    // ---- Object construction ---------------------------------------------------

    private static SlideObject MakeText(PptxItem item, double scale, string? fallbackColor = null)
        => new TextBoxObject { Name = Name(item, "Text"), Text = ToRichText(item, scale) };

    private static SlideObject MakeShape(PptxItem item, double scale)
    {
        var shape = new ShapeObject { Name = Name(item, "Shape"), Shape = item.Geometry };
        shape.Fill = item.Fill;
        shape.Stroke = item.Stroke;
        // A stroke width is scaled with a 0.5 floor only when a stroke exists; otherwise it is 0.
        shape.StrokeWidth = item.Stroke is not null ? Math.Round(Math.Max(0.5, item.StrokeWidth * scale), 1) : 0;
        // A line or arrow without a stroke would draw nothing, so it is stroked with its fill
        // color (or black) at width 2.
        if (item.Geometry is ShapeKind.Line or ShapeKind.Arrow && shape.Stroke is null)
        {
            shape.Stroke = item.Fill ?? "#000000";
            shape.StrokeWidth = 2;
        }

        if (item.Alt is { Length: > 0 })
            shape.Accessibility.AltText = item.Alt;
        // Text inside a shape becomes the shape's text.
        if (item.Paragraphs.Any(p => p.Text.Trim().Length > 0) && shape.SupportsText)
        {
            shape.Text = ToRichText(item, scale);
            shape.Text.VerticalAlign = VerticalTextAlign.Middle;
        }
        return shape;
    }

    private static SlideObject? MakePicture(PptxItem item, IAssetStore assets, PptxImportResult result, PptxSlide ps)
    {
        // Pictures without data or extension are skipped without a report entry.
        if (item.Data is null || item.Extension is null) return null;
        Asset asset;
        // Only IOException is caught and reported; any other failure from the store propagates out
        // of Build.
        try
        {
            using var ms = new MemoryStream(item.Data);
            asset = assets.Import(ms, SafeFileName(item.Name, item.Extension));
        }
        catch (IOException ex)
        {
            result.Report.Add($"Slide {ps.Number}: picture '{item.Name}' could not be stored ({ex.Message}).");
            return null;
        }
        result.Assets.Add(asset);

        var image = new ImageObject
        {
            Name = Name(item, "Picture"),
            AssetId = asset.Id,
            CropLeft = item.CropL * 100,
            CropTop = item.CropT * 100,
            CropRight = item.CropR * 100,
            CropBottom = item.CropB * 100
        };
        // Blank or whitespace alt text is stored as null and produces a report entry.
        image.Accessibility.AltText = string.IsNullOrWhiteSpace(item.Alt) ? null : item.Alt;
        if (image.Accessibility.AltText is null)
            result.Report.Add($"Slide {ps.Number}: picture '{item.Name}' has no alt text (add one for accessibility).");
        return image;
    }

    private static RichText ToRichText(PptxItem item, double scale)
    {
        const double defaultSize = 24;
        bool title = item.Role == PptxRole.Title;
        // Titles default to 40 and other text to 24.
        double baseSize = title ? 40 : defaultSize;
        var paragraphs = new List<TextParagraph>();
        foreach (var p in item.Paragraphs)
        {
            var para = new TextParagraph { Align = p.Align };
            foreach (var r in p.Runs)
                para.Runs.Add(new TextRun
                {
                    Text = r.Text,
                    Bold = r.Bold || title,
                    Italic = r.Italic,
                    Underline = r.Underline,
                    Link = r.Link,
                    Color = r.Color,
                    FontFamily = r.Font,
                    FontSize = Math.Clamp(Math.Round((r.SizePx ?? (baseSize / scale)) * scale, 1), 8, 200)
                });
            if (para.Runs.Count == 0) para.Runs.Add(new TextRun { Text = "", FontSize = baseSize });
            // Unlike FillPlaceholder, this applies list formatting without checking that Level is
            // non-negative.
            if (p.List != ListStyle.None)
            {
                para.List = p.List;
                para.ListLevel = p.Level;
                para.IndentLeft = 24.0 * (p.Level + 1);
                para.FirstLineIndent = -20;
            }
            paragraphs.Add(para);
        }
        return new RichText { Paragraphs = paragraphs };
    }

    private static string Name(PptxItem item, string fallback)
        => string.IsNullOrWhiteSpace(item.Name) ? fallback : Truncate(item.Name, 60);

    private static string Truncate(string s, int max) => s.Length <= max ? s : s[..max];

    private static string SafeFileName(string name, string ext)
    {
        // Only letters, digits, '-' and '_' survive, so "My photo (1)" becomes "Myphoto1". An
        // empty result becomes "picture", and the stem is cut to 40 characters before the
        // extension is appended.
        var safe = new string(name.Where(c => char.IsLetterOrDigit(c) || c is '-' or '_').ToArray());
        if (safe.Length == 0) safe = "picture";
        return Truncate(safe, 40) + ext;
    }
}
