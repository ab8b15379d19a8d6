/*
 * Converts a PowerPoint package, from a file path or a stream, into a PptxDocument of slides made
 * of text, shape, picture and line items, with positions in pixels and a list of messages about
 * what was dropped or approximated. The path overload checks the file and then calls the stream
 * overload, which opens the package and hands each slide to ReadSlide. ReadSlide walks the slide's
 * shape tree through ReadTree, which sends each element to a reader for its kind and recurses into
 * groups. A per-slide item counter and a running total of picture bytes are passed by ref so the
 * limits apply across nested groups and across slides. Any exception outside the expected set,
 * other than ImportException, is wrapped as an ImportException with the first line of the original
 * message.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;

namespace NortaRo.Core.Import;

/// <summary>Pure-code .pptx reader (DocumentFormat.OpenXml).</summary>
public static class PptxReader
{
    /// <summary>
    /// English Metric Units per screen pixel: 914400 EMU per inch divided by 96 px per inch gives
    /// 9525. For example, a 12192000 EMU slide width becomes 1280 px.
    /// </summary>
    private const double EmuPerPx = 914400d / 96d;

    public static PptxDocument Read(string path, PptxLimits? limits = null)
    {
        // Default limits used when the caller passes none; the same values are repeated in the
        // stream overload.
        limits ??= new PptxLimits(300_000_000, 500, 1500, 30_000_000, 400_000_000, 200_000);
        FileInfo fi;
        // The FileInfo constructor throws on malformed paths, so that case is reported as an
        // invalid path rather than a format error.
        try { fi = new FileInfo(path); }
        catch (Exception ex) { throw new ImportException("The file path is not valid.", ex); }
        if (!fi.Exists) throw new ImportException("The file does not exist.");
        // Both .pptx and .pptm extensions pass; any other extension is rejected before the file is
        // opened.
        if (!fi.Extension.Equals(".pptx", StringComparison.OrdinalIgnoreCase)
            && !fi.Extension.Equals(".pptm", StringComparison.OrdinalIgnoreCase))
            throw new ImportException("Only .pptx presentations can be imported (save older .ppt files as .pptx first).");
        // The size is checked from file metadata, so an oversized file is rejected without reading
        // any of it.
        if (fi.Length > limits.MaxFileBytes)
            throw new ImportException("The presentation is larger than the supported limit.");
        try
        {
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // The stream overload does all parsing; this overload only adds path checks and maps
            // I/O and access errors to ImportException.
            return Read(fs, limits);
        }
        catch (ImportException) { throw; }
        catch (UnauthorizedAccessException ex) { throw new ImportException("The file could not be opened (access denied).", ex); }
        catch (Exception ex) when (ex is DocumentFormat.OpenXml.Packaging.OpenXmlPackageException or FileFormatException
            or InvalidDataException or XmlException or IOException or InvalidOperationException or ArgumentException
            or NotSupportedException)
        {
            // Only the first line of the underlying message is kept so the user-facing text stays
            // on one line.
            throw new ImportException("The file is not a valid PowerPoint presentation (" + ex.Message.Split('\n')[0] + ").", ex);
        }
    }

    public static PptxDocument Read(Stream stream, PptxLimits? limits = null)
    {
        limits ??= new PptxLimits(300_000_000, 500, 1500, 30_000_000, 400_000_000, 200_000);
        var doc = new PptxDocument();
        try
        {
            // The package is opened read-only with AutoSave off, so reading never writes back into
            // the stream.
            using var pres = DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(stream, false,
                new DocumentFormat.OpenXml.Packaging.OpenSettings { AutoSave = false });
            var part = pres.PresentationPart ?? throw new ImportException("The file has no presentation part.");

            var sz = part.Presentation?.SlideSize;
            // Slide size is applied only when both dimensions are present and positive; otherwise
            // the document keeps the size it was created with.
            if (sz?.Cx?.Value is int cx && sz.Cy?.Value is int cy && cx > 0 && cy > 0)
            {
                doc.Width = cx / EmuPerPx;
                doc.Height = cy / EmuPerPx;
            }

            // A missing slide list is treated as empty, which leads to the no-slides error below.
            var ids = part.Presentation?.SlideIdList?.Elements<DocumentFormat.OpenXml.Presentation.SlideId>().ToList()
                      ?? new List<DocumentFormat.OpenXml.Presentation.SlideId>();
            if (ids.Count == 0) throw new ImportException("The presentation contains no slides.");

            // Running byte total of accepted pictures, shared by every slide through ReadSlide so
            // MaxTotalImageBytes applies to the whole presentation.
            long totalImages = 0;
            int index = 0;
            foreach (var id in ids)
            {
                // Index counts from 1 and increases even for slides that are skipped, so slide
                // numbers in messages and on PptxSlide follow the presentation order.
                index++;
                // Once the count passes MaxSlides, one note is added and the remaining slides are
                // not read.
                if (index > limits.MaxSlides)
                {
                    doc.Unsupported.Add(
                        $"Only the first {limits.MaxSlides} slides were imported.");
                    break;
                }
                var relId = id.RelationshipId?.Value;
                DocumentFormat.OpenXml.Packaging.SlidePart? sp = null;
                if (relId != null)
                {
                    // The relationship id from the slide list is resolved to a part; anything that
                    // is not a SlidePart is treated as missing.
                    sp = part.GetPartById(relId) as DocumentFormat.OpenXml.Packaging.SlidePart;
                }
                if (sp == null)
                {
                    doc.Unsupported.Add($"Slide {index}: the slide part is missing.");
                    continue;
                }
                var slide = new PptxSlide { Number = index };
                // A failure inside one slide is recorded and the partly filled slide is still
                // added, so one broken slide does not stop the import; ImportException and
                // OutOfMemoryException still propagate.
                try { ReadSlide(sp, slide, doc, limits, ref totalImages); }
                catch (Exception ex) when (ex is not OutOfMemoryException and not ImportException)
                {
                    doc.Unsupported.Add($"Slide {index}: could not be read completely ({ex.Message.Split('\n')[0]}).");
                }
                doc.Slides.Add(slide);
            }
        }
        catch (ImportException) { throw; }
        catch (Exception ex) when (ex is DocumentFormat.OpenXml.Packaging.OpenXmlPackageException or FileFormatException
            or InvalidDataException or XmlException or InvalidOperationException or ArgumentException
            or NotSupportedException)
        {
            // Unlike the path overload, IOException is not in this filter here, so a raw I/O error
            // from the stream passes through unchanged.
            throw new ImportException("The file is not a valid PowerPoint presentation (" + ex.Message.Split('\n')[0] + ").", ex);
        }
        return doc;
    }

    // --- slides -----------------------------------------------------------------
    private static void ReadSlide(
        DocumentFormat.OpenXml.Packaging.SlidePart sp, PptxSlide slide, PptxDocument doc, PptxLimits limits,
        ref long totalImages)
    {
        var sld = sp.Slide;
        if (sld == null) return;
        // Only an explicit show="false" hides the slide; an absent attribute leaves it visible.
        slide.Hidden = sld.Show?.Value == false;
        if (slide.Hidden)
            doc.Unsupported.Add($"Slide {slide.Number}: was hidden in PowerPoint (imported, but hidden from the menu).");
        if (sld.Transition != null)
            doc.Unsupported.Add($"Slide {slide.Number}: slide transition not imported.");
        var timing = sp.Slide?.Timing;
        // Animations are reported only when the timing tree holds at least one parallel time node,
        // so an empty timing element adds no message.
        if (timing != null && timing.Descendants<DocumentFormat.OpenXml.Presentation.ParallelTimeNode>().Any())
            doc.Unsupported.Add($"Slide {slide.Number}: animations not imported.");

        // Only a solid RGB background is kept; theme, gradient or picture backgrounds give null.
        slide.Background = SolidColor(sld.CommonSlideData?.Background?.BackgroundProperties?
            .GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>());
        // Item counter for the whole slide, shared by ref with nested groups so grouped children
        // count toward MaxItemsPerSlide.
        int seen = 0;
        if (sld.CommonSlideData?.ShapeTree is { } tree)
            ReadTree(tree.ChildElements, sp, slide, doc, limits, ref seen, ref totalImages, depth: 0);

        // Notes are read after the shapes and do not count toward the item limit.
        slide.Notes = ReadNotes(sp);
    }

    private static void ReadTree(
        IEnumerable<DocumentFormat.OpenXml.OpenXmlElement> elements, DocumentFormat.OpenXml.Packaging.SlidePart sp,
        PptxSlide slide, PptxDocument doc, PptxLimits limits, ref int count, ref long totalImages, int depth)
    {
        // Elements of other kinds, such as content parts, fall through the switch and are ignored,
        // though they still count toward the item limit.
        foreach (var el in elements)
        {
            // Every element counts, including group containers themselves; when the limit is
            // passed, reading of this level stops.
            if (++count > limits.MaxItemsPerSlide) { doc.Unsupported.Add($"Slide {slide.Number}: only the first {limits.MaxItemsPerSlide} objects were imported."); return; }
            switch (el)
            {
                case DocumentFormat.OpenXml.Presentation.Shape sh:
                    ReadShape(sh, sp, slide, doc, limits);
                    break;
                case DocumentFormat.OpenXml.Presentation.Picture pic:
                    ReadPicture(pic, sp, slide, doc, limits, ref totalImages);
                    break;
                case DocumentFormat.OpenXml.Presentation.GroupShape g:
                    // Top-level groups are at depth 0, so groups up to depth 7 are flattened and a
                    // group met at depth 8 is skipped with all its contents.
                    if (depth >= 8) { doc.Unsupported.Add($"Slide {slide.Number}: groups nested deeper than 8 levels skipped."); break; }
                    doc.Unsupported.Add($"Slide {slide.Number}: group '{g.NonVisualGroupShapeProperties?.NonVisualDrawingProperties?.Name?.Value}' was ungrouped.");
                    // Group children are read as if they sat on the slide; their transforms are
                    // used as stored, without the group's own offset or scale.
                    ReadTree(g.ChildElements, sp, slide, doc, limits, ref count, ref totalImages, depth + 1);
                    break;
                case DocumentFormat.OpenXml.Presentation.GraphicFrame gf:
                    ReadFrame(gf, slide, doc);
                    break;
                case DocumentFormat.OpenXml.Presentation.ConnectionShape cx:
                    ReadConnector(cx, slide);
                    break;
            }
        }
    }

    // --- shapes -----------------------------------------------------------------
    private static void ReadShape(
        DocumentFormat.OpenXml.Presentation.Shape sh, DocumentFormat.OpenXml.Packaging.SlidePart sp, PptxSlide slide,
        PptxDocument doc, PptxLimits limits)
    {
        var nv = sh.NonVisualShapeProperties;
        // The placeholder element marks the shape as inheriting from the layout; its type decides
        // both skipping and the item's role.
        var ph = nv?.ApplicationNonVisualDrawingProperties?.GetFirstChild<DocumentFormat.OpenXml.Presentation.PlaceholderShape>();
        var phType = ph?.Type?.Value;
        // Date, footer and slide-number placeholders are dropped entirely.
        if (ph != null && (phType == DocumentFormat.OpenXml.Presentation.PlaceholderValues.DateAndTime
                           || phType == DocumentFormat.OpenXml.Presentation.PlaceholderValues.Footer
                           || phType == DocumentFormat.OpenXml.Presentation.PlaceholderValues.SlideNumber))
            return;

        var item = new PptxItem { Kind = PptxItemKind.Text };
        item.Name = nv?.NonVisualDrawingProperties?.Name?.Value ?? "";
        item.Alt = nv?.NonVisualDrawingProperties?.Description?.Value;
        // Any placeholder that is not a title, centered title or subtitle becomes Body, including
        // placeholders with no type.
        item.Role = ph == null ? PptxRole.None
            : phType == DocumentFormat.OpenXml.Presentation.PlaceholderValues.Title
              || phType == DocumentFormat.OpenXml.Presentation.PlaceholderValues.CenteredTitle ? PptxRole.Title
            : phType == DocumentFormat.OpenXml.Presentation.PlaceholderValues.SubTitle ? PptxRole.Subtitle
            : PptxRole.Body;

        // A placeholder with no transform of its own takes the position of the matching layout or
        // master placeholder; a non-placeholder without one keeps no geometry.
        var xfrm = sh.ShapeProperties?.Transform2D
                   ?? (ph != null ? FindLayoutTransform(sp, ph) : null);
        // ApplyTransform resets StrokeWidth to 0, so it must run before the outline is read below
        // or the width would be lost.
        ApplyTransform(item, xfrm);

        var sp_ = sh.ShapeProperties;
        var preset = sp_?.GetFirstChild<DocumentFormat.OpenXml.Drawing.PresetGeometry>()?.Preset?.InnerText;
        if (preset != null)
        {
            item.Geometry = MapGeometry(preset, out var exact);
            // Approximation notes are added only for non-placeholder shapes, so layout
            // placeholders never produce geometry warnings.
            if (!exact && ph == null)
                doc.Unsupported.Add($"Slide {slide.Number}: shape '{item.Name}' ({preset}) was approximated as a {item.Geometry.ToString().ToLowerInvariant()}.");
        }
        else if (sp_?.GetFirstChild<DocumentFormat.OpenXml.Drawing.CustomGeometry>() != null && ph == null)
        {
            doc.Unsupported.Add($"Slide {slide.Number}: freeform shape '{item.Name}' was approximated as a rectangle.");
        }

        var solid = sp_?.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>();
        item.Fill = SolidColor(solid);
        if (sp_?.GetFirstChild<DocumentFormat.OpenXml.Drawing.GradientFill>() is { } grad)
        {
            // A gradient is replaced by the RGB color of its first stop, but only when no solid
            // fill already set a color.
            item.Fill ??= SolidColor(grad.GradientStopList?.Elements<DocumentFormat.OpenXml.Drawing.GradientStop>().FirstOrDefault());
            doc.Unsupported.Add($"Slide {slide.Number}: gradient fill on '{item.Name}' replaced by its first color.");
        }
        if (sp_?.GetFirstChild<DocumentFormat.OpenXml.Drawing.BlipFill>() != null)
            doc.Unsupported.Add($"Slide {slide.Number}: picture fill on '{item.Name}' not imported.");
        // An outline explicitly set to no fill is skipped, leaving the shape without a stroke.
        if (sp_?.GetFirstChild<DocumentFormat.OpenXml.Drawing.Outline>() is { } ln
            && ln.GetFirstChild<DocumentFormat.OpenXml.Drawing.NoFill>() == null)
        {
            item.Stroke = SolidColor(ln.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>());
            // Line width is converted from EMU to pixels with a floor of 0.5 px; without a width,
            // a colored line gets 1 px and an uncolored one 0. For example, 12700 EMU gives about
            // 1.33 px.
            item.StrokeWidth = ln.Width?.Value is { } lw
                ? Math.Max(0.5, lw / EmuPerPx)
                : item.Stroke != null ? 1 : 0;
        }

        ReadParagraphs(sh.TextBody, sp, item, limits);
        // A shape with a real preset and content becomes a Shape, keeping any text.
        bool isTextbox = nv?.NonVisualShapeDrawingProperties?.TextBox?.Value == true;
        // Placeholders always stay Text. A non-placeholder becomes a Shape when it has a fill or
        // stroke, or a preset other than rect that is not a text box; for example, an unfilled
        // ellipse becomes a Shape while an unfilled rect text box stays Text.
        if ((item.Fill != null || item.Stroke != null || (preset != null && !isTextbox && ph == null && preset != "rect")) && ph == null)
            item.Kind = PptxItemKind.Shape;
        // Text items whose paragraphs are all blank, or that have no paragraphs at all, are
        // dropped; Shape items are kept even without text.
        if (item.Kind == PptxItemKind.Text && item.Paragraphs.All(p => p.Text.Trim().Length == 0)) return;
        slide.Items.Add(item);
    }

    private static void ReadParagraphs(
        DocumentFormat.OpenXml.Presentation.TextBody? body, DocumentFormat.OpenXml.Packaging.SlidePart sp,
        PptxItem item, PptxLimits limits)
    {
        if (body == null) return;
        // Character count is per shape, so MaxTextChars limits each text body separately.
        int chars = 0;
        foreach (var para in body.Elements<DocumentFormat.OpenXml.Drawing.Paragraph>())
        {
            var pp = new PptxParagraph();
            var pr = para.ParagraphProperties;
            // Indent level is clamped to 0 through 8, so a missing level is 0.
            pp.Level = Math.Clamp(pr?.Level?.Value ?? 0, 0, 8);
            // Only center, right and justified map to their own alignment; any other value, or
            // none, gives left.
            pp.Align = pr?.Alignment?.Value is { } al
                ? al == DocumentFormat.OpenXml.Drawing.TextAlignmentTypeValues.Center ? Model.TextAlign.Center
                : al == DocumentFormat.OpenXml.Drawing.TextAlignmentTypeValues.Right ? Model.TextAlign.Right
                : al == DocumentFormat.OpenXml.Drawing.TextAlignmentTypeValues.Justified ? Model.TextAlign.Justify
                : Model.TextAlign.Left : Model.TextAlign.Left;
            // Numbered bullets are checked first, so a paragraph with both kinds of bullet element
            // is a numbered list.
            if (pr?.GetFirstChild<DocumentFormat.OpenXml.Drawing.AutoNumberedBullet>() != null)
                pp.List = Model.ListStyle.Number;
            else if (pr?.GetFirstChild<DocumentFormat.OpenXml.Drawing.CharacterBullet>() != null)
                pp.List = Model.ListStyle.Bullet;

            // The end-of-paragraph run properties supply a size for runs that do not set their
            // own.
            double? fallbackSize = FontPx(para.GetFirstChild<DocumentFormat.OpenXml.Drawing.EndParagraphRunProperties>()
                ?.FontSize?.Value);

            // Children are walked in document order so runs, fields and line breaks keep their
            // sequence.
            foreach (var child in para.ChildElements)
            {
                switch (child)
                {
                    case DocumentFormat.OpenXml.Drawing.Run run:
                        AddRun(pp, run.Text?.Text ?? "", run.RunProperties, sp, fallbackSize, ref chars, limits);
                        break;
                    case DocumentFormat.OpenXml.Drawing.Field fld:
                        AddRun(pp, fld.Text?.Text ?? "", fld.RunProperties, sp, fallbackSize, ref chars, limits);
                        break;
                    case DocumentFormat.OpenXml.Drawing.Break:
                        // Line breaks become a newline run with no formatting and do not count
                        // toward the character limit.
                        pp.Runs.Add(new PptxRun("\n", false, false, false, null, null, null, null));
                        break;
                }
            }
            item.Paragraphs.Add(pp);
            // The paragraph that reaches the limit is still added, then the remaining paragraphs
            // are skipped.
            if (chars >= limits.MaxTextChars) return;
        }
    }

    private static void AddRun(
        PptxParagraph p, string text, DocumentFormat.OpenXml.Drawing.RunProperties? rp,
        DocumentFormat.OpenXml.Packaging.SlidePart sp, double? fallbackSize, ref int chars, PptxLimits limits)
    {
        // Empty runs add nothing, so paragraphs made only of empty runs end up with no runs.
        if (text.Length == 0) return;
        // The run is cut to the characters still allowed; for example, with a limit of 200000 and
        // 199990 already used, a 25-character run keeps its first 10.
        if (chars + text.Length > limits.MaxTextChars)
            text = text.Substring(0, Math.Max(0, limits.MaxTextChars - chars));
        // The count is taken before control characters are removed, so stripped characters still
        // use up the allowance.
        chars += text.Length;
        text = StripControl(text);
        string? link = null;
        var hid = rp?.GetFirstChild<DocumentFormat.OpenXml.Drawing.HyperlinkOnClick>()?.Id?.Value;
        // A hyperlink is kept only when its relationship is external, absolute and uses http,
        // https or mailto; other targets leave the run without a link.
        if (hid is { Length: > 0 })
        {
            var hr = sp.HyperlinkRelationships.FirstOrDefault(h => h.Id == hid);
            if (hr is { IsExternal: true } && hr.Uri.IsAbsoluteUri
                && hr.Uri.Scheme is "http" or "https" or "mailto")
                link = hr.Uri.AbsoluteUri;
        }
        p.Runs.Add(new PptxRun(
            text,
            rp?.Bold?.Value == true,
            rp?.Italic?.Value == true,
            rp?.Underline?.Value is { } u && u != DocumentFormat.OpenXml.Drawing.TextUnderlineValues.None,
            FontPx(rp?.FontSize?.Value) ?? fallbackSize,
            SolidColor(rp?.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>()),
            rp?.GetFirstChild<DocumentFormat.OpenXml.Drawing.LatinFont>()
                ?.Typeface?.Value is { Length: > 0 } face && !face.StartsWith('+') ? face : null,
            link));
    }

    /// <summary>
    /// Removes every control character except tab, so newlines inside run text are removed too.
    /// </summary>
    private static string StripControl(string s) => new(s.Where(c => c == '\t' || !char.IsControl(c)).ToArray());

    /// <summary>
    /// Converts hundredths of a point to pixels rounded to one decimal; 1800 becomes 18 pt, then 18
    /// × 96 / 72 = 24 px. Zero, negative and values of 100000 or more give null.
    /// </summary>
    private static double? FontPx(int? hundredthsPt) => hundredthsPt is > 0 and < 100000
        ? Math.Round(hundredthsPt.Value / 100d * 96d / 72d, 1) : null;

    // --- pictures ---------------------------------------------------------------
    private static void ReadPicture(
        DocumentFormat.OpenXml.Presentation.Picture pic, DocumentFormat.OpenXml.Packaging.SlidePart sp,
        PptxSlide slide, PptxDocument doc, PptxLimits limits, ref long totalImages)
    {
        var nv = pic.NonVisualPictureProperties;
        var name = nv?.NonVisualDrawingProperties?.Name?.Value ?? "Picture";
        // Pictures carrying a video or audio reference are skipped before any image data is read.
        if (nv?.ApplicationNonVisualDrawingProperties?.GetFirstChild<DocumentFormat.OpenXml.Drawing.VideoFromFile>() != null
            || nv?.ApplicationNonVisualDrawingProperties?.GetFirstChild<DocumentFormat.OpenXml.Drawing.AudioFromFile>() != null)
        {
            doc.Unsupported.Add($"Slide {slide.Number}: audio/video '{name}' not imported (insert the media file again).");
            return;
        }
        // A blip without an embed id is treated as a linked picture and skipped.
        var relId = pic.BlipFill?.Blip?.Embed?.Value;
        if (relId == null)
        {
            doc.Unsupported.Add($"Slide {slide.Number}: picture '{name}' is linked, not embedded; skipped.");
            return;
        }
        if (sp.GetPartById(relId) is not DocumentFormat.OpenXml.Packaging.ImagePart img)
        {
            doc.Unsupported.Add($"Slide {slide.Number}: picture '{name}' could not be found.");
            return;
        }
        // The extension comes from the part's content type; formats outside the supported list are
        // skipped with the type named in the message.
        var ext = ExtensionFor(img.ContentType);
        if (ext == null)
        {
            doc.Unsupported.Add($"Slide {slide.Number}: picture '{name}' uses an unsupported format ({img.ContentType}).");
            return;
        }
        byte[] data;
        using (var stream = img.GetStream(FileMode.Open, FileAccess.Read))
        using (var ms = new MemoryStream())
        {
            // Data is copied in 80 KB chunks so an oversized picture is rejected as soon as the
            // running count passes MaxImageBytes, without reading all of it.
            var buf = new byte[81920];
            int read;
            long n = 0;
            while ((read = stream.Read(buf, 0, buf.Length)) > 0)
            {
                n += read;
                if (n > limits.MaxImageBytes)
                {
                    // The limit is shown in whole MB by integer division, so a limit of 30000000
                    // is reported as 30 MB.
                    doc.Unsupported.Add($"Slide {slide.Number}: picture '{name}' is larger than {limits.MaxImageBytes / 1_000_000} MB; skipped.");
                    return;
                }
                ms.Write(buf, 0, read);
            }
            data = ms.ToArray();
        }
        // The picture's bytes are added to the total before the check, so a picture that crosses
        // the limit stays counted and every later picture in the presentation is skipped as well.
        totalImages += data.Length;
        if (totalImages > limits.MaxTotalImageBytes)
        {
            doc.Unsupported.Add($"Slide {slide.Number}: picture '{name}' skipped (total picture size limit reached).");
            return;
        }
        var item = new PptxItem
        {
            Kind = PptxItemKind.Picture,
            Name = name,
            Alt = nv?.NonVisualDrawingProperties?.Description?.Value,
            Data = data,
            Extension = ext,
        };
        ApplyTransform(item, pic.ShapeProperties?.Transform2D);
        if (pic.BlipFill?.SourceRectangle is { } src)
        {
            // Source-rectangle offsets are in thousandths of a percent, so 25000 becomes a 0.25
            // crop; each side is clamped to 0 through 0.9 and negative values become 0.
            item.CropL = Math.Clamp((src.Left?.Value ?? 0) / 100000d, 0, 0.9);
            item.CropT = Math.Clamp((src.Top?.Value ?? 0) / 100000d, 0, 0.9);
            item.CropR = Math.Clamp((src.Right?.Value ?? 0) / 100000d, 0, 0.9);
            item.CropB = Math.Clamp((src.Bottom?.Value ?? 0) / 100000d, 0, 0.9);
        }
        slide.Items.Add(item);
    }

    /// <summary>
    /// Matching is case-insensitive; both jpg spellings map to .jpg and any other type gives null.
    /// </summary>
    private static string? ExtensionFor(string? contentType) => contentType?.ToLowerInvariant() switch
    {
        "image/png" => ".png",
        "image/jpg" or "image/jpeg" => ".jpg",
        "image/gif" => ".gif",
        "image/bmp" => ".bmp",
        "image/webp" => ".webp",
        "image/svg+xml" => ".svg",
        _ => null,
    };

    // --- tables & objects -------------------------------------------------------
    private static void ReadFrame(
        DocumentFormat.OpenXml.Presentation.GraphicFrame gf, PptxSlide slide, PptxDocument doc)
    {
        var name = gf.NonVisualGraphicFrameProperties?.NonVisualDrawingProperties?.Name?.Value ?? "Object";
        // The first table anywhere inside the frame decides the table path; other frames are only
        // reported.
        var table = gf.Descendants<DocumentFormat.OpenXml.Drawing.Table>().FirstOrDefault();
        if (table != null)
        {
            var item = new PptxItem { Kind = PptxItemKind.Text, Name = name };
            // The frame's transform is read directly here because graphic frames carry their own
            // transform element, not the one ApplyTransform takes.
            if (gf.Transform is { } tx && tx.Offset is { } tx_off && tx.Extents is { } tx_ext)
            {
                item.X = (tx_off.X?.Value ?? 0) / EmuPerPx;
                item.Y = (tx_off.Y?.Value ?? 0) / EmuPerPx;
                item.W = (tx_ext.Cx?.Value ?? 0) / EmuPerPx;
                item.H = (tx_ext.Cy?.Value ?? 0) / EmuPerPx;
                item.HasGeometry = item.W > 0;
            }
            // Each table row becomes one plain paragraph: cells are joined with "  |  " and a
            // cell's paragraphs with a space, so cells "A" and "B" give "A  |  B".
            foreach (var row in table.Elements<DocumentFormat.OpenXml.Drawing.TableRow>())
            {
                var pp = new PptxParagraph();
                pp.Runs.Add(new PptxRun(
                    string.Join("  |  ", row.Elements<DocumentFormat.OpenXml.Drawing.TableCell>()
                        .Select(c => string.Join(" ", c.TextBody?.Elements<DocumentFormat.OpenXml.Drawing.Paragraph>()
                            .Select(x => x.InnerText) ?? Array.Empty<string>()))),
                    false, false, false, null, null, null, null));
                item.Paragraphs.Add(pp);
            }
            doc.Unsupported.Add($"Slide {slide.Number}: table '{name}' was imported as text lines (rebuild it with Insert > Table).");
            slide.Items.Add(item);
            return;
        }
        var uri = gf.Descendants<DocumentFormat.OpenXml.Drawing.GraphicData>().FirstOrDefault()?.Uri?.Value ?? "";
        // The object kind is guessed from the graphic data URI: chart first, then diagram,
        // otherwise a generic embedded object.
        var kind = uri.Contains("chart", StringComparison.OrdinalIgnoreCase) ? "chart"
                 : uri.Contains("diagram", StringComparison.OrdinalIgnoreCase) ? "SmartArt diagram" : "embedded object";
        doc.Unsupported.Add($"Slide {slide.Number}: {kind} '{name}' not imported.");
    }

    private static void ReadConnector(DocumentFormat.OpenXml.Presentation.ConnectionShape cx, PptxSlide slide)
    {
        var item = new PptxItem { Kind = PptxItemKind.Shape, Geometry = Model.ShapeKind.Line,
            Name = cx.NonVisualConnectionShapeProperties?.NonVisualDrawingProperties?.Name?.Value ?? "Line" };
        ApplyTransform(item, cx.ShapeProperties?.Transform2D);
        var ln = cx.ShapeProperties?.GetFirstChild<DocumentFormat.OpenXml.Drawing.Outline>();
        // A connector without a solid RGB line color is drawn black.
        item.Stroke = SolidColor(ln?.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>()) ?? "#000000";
        // Connector width has a 1 px floor, so a missing or thin line is 1 px wide.
        item.StrokeWidth = ln?.Width?.Value is { } lw ? Math.Max(1, lw / EmuPerPx) : 1;
        // Connectors without a usable transform are dropped instead of being placed at the origin.
        if (item.HasGeometry) slide.Items.Add(item);
    }

    // --- geometry ---------------------------------------------------------------
    private static void ApplyTransform(PptxItem item, DocumentFormat.OpenXml.Drawing.Transform2D? x)
    {
        // Both offset and extents are needed; otherwise the item keeps its default position and
        // size and HasGeometry stays unset.
        if (x?.Offset is not { } off || x.Extents is not { } ext)
            return;
        item.X = (off.X?.Value ?? 0) / EmuPerPx;
        item.Y = (off.Y?.Value ?? 0) / EmuPerPx;
        item.W = (ext.Cx?.Value ?? 0) / EmuPerPx;
        item.H = (ext.Cy?.Value ?? 0) / EmuPerPx;
        // Rotation is stored in 60000ths of a degree, so 5400000 becomes 90.
        item.Rotation = (x.Rotation?.Value ?? 0) / 60000d;
        // Either dimension is enough, since a horizontal or vertical line has zero height or
        // width.
        item.HasGeometry = item.W > 0 || item.H > 0;
        item.StrokeWidth = 0;
    }

    /// <summary>Place-from-layout: position of the placeholder with the same index/type.</summary>
    private static DocumentFormat.OpenXml.Drawing.Transform2D? FindLayoutTransform(
        DocumentFormat.OpenXml.Packaging.SlidePart sp, DocumentFormat.OpenXml.Presentation.PlaceholderShape ph)
    {
        var layout = sp.SlideLayoutPart?.SlideLayout?.CommonSlideData?.ShapeTree;
        // On the layout, a placeholder matches when its index equals the slide placeholder's
        // index, or when the slide placeholder has a type and the types are equal; the first match
        // in tree order wins.
        var match = layout?.Elements<DocumentFormat.OpenXml.Presentation.Shape>()
            .FirstOrDefault(s =>
                s.NonVisualShapeProperties?.ApplicationNonVisualDrawingProperties
                    ?.GetFirstChild<DocumentFormat.OpenXml.Presentation.PlaceholderShape>() is { } p
                && ((p.Index?.Value is { } pi && pi == ph.Index?.Value)
                    || (ph.Type?.Value is { } pt && p.Type?.Value == pt)));
        // Only a layout match that has its own transform is used; otherwise the search continues
        // on the master.
        if (match?.ShapeProperties?.Transform2D is { } t) return t;
        var master = sp.SlideLayoutPart?.SlideMasterPart?.SlideMaster?.CommonSlideData?.ShapeTree;
        return master?.Elements<DocumentFormat.OpenXml.Presentation.Shape>()
            .FirstOrDefault(s =>
            {
                var p = s.NonVisualShapeProperties?.ApplicationNonVisualDrawingProperties
                    ?.GetFirstChild<DocumentFormat.OpenXml.Presentation.PlaceholderShape>();
                // The master is searched by type only, and a subtitle also matches the master's
                // body placeholder; a placeholder with no type finds nothing and the result is
                // null.
                return p?.Type?.Value is { } mt && ph.Type?.Value is { } pt
                    && (mt == pt || (mt == DocumentFormat.OpenXml.Presentation.PlaceholderValues.Body
                        && pt == DocumentFormat.OpenXml.Presentation.PlaceholderValues.SubTitle));
            })?.ShapeProperties?.Transform2D;
    }

    // --- notes ------------------------------------------------------------------
    private static string? ReadNotes(DocumentFormat.OpenXml.Packaging.SlidePart sp)
    {
        var tree = sp.NotesSlidePart?.NotesSlide?.CommonSlideData?.ShapeTree;
        if (tree == null) return null;
        var parts = new List<string>();
        foreach (var sh in tree.Elements<DocumentFormat.OpenXml.Presentation.Shape>())
        {
            var t = sh.NonVisualShapeProperties?.ApplicationNonVisualDrawingProperties
                ?.GetFirstChild<DocumentFormat.OpenXml.Presentation.PlaceholderShape>()?.Type?.Value;
            // Only body placeholders on the notes page are read, which leaves out the slide image
            // and header or footer placeholders.
            if (t != DocumentFormat.OpenXml.Presentation.PlaceholderValues.Body) continue;
            // Paragraphs of one body are joined by newlines and trimmed; several bodies are joined
            // by newlines as well.
            var text = string.Join("\n", sh.TextBody?.Elements<DocumentFormat.OpenXml.Drawing.Paragraph>()
                .Select(p => p.InnerText) ?? Array.Empty<string>()).Trim();
            if (text.Length > 0) parts.Add(StripControl2(text));
        }
        var joined = string.Join("\n", parts);
        // Empty notes give null, and longer notes are cut to 20000 characters.
        return joined.Length == 0 ? null : joined.Length > 20000 ? joined[..20000] : joined;
    }

    /// <summary>
    /// Same as StripControl but keeps newlines, since notes text uses them between paragraphs.
    /// </summary>
    private static string StripControl2(string s) => new(s.Where(c => c == '\n' || c == '\t' || !char.IsControl(c)).ToArray());

    // --- colors & geometry maps -------------------------------------------------
    private static string? SolidColor(DocumentFormat.OpenXml.OpenXmlElement? fill)
    {
        // Accepts any element and reads its direct RGB color child, which is why fills, gradient
        // stops and background properties can all be passed in.
        var hex = fill?.GetFirstChild<DocumentFormat.OpenXml.Drawing.RgbColorModelHex>()?.Val?.Value;
        // Only six hex digits are accepted, and the result is uppercased with a leading '#', so
        // "ff8800" becomes "#FF8800".
        if (hex is { Length: 6 } && hex.All(Uri.IsHexDigit)) return "#" + hex.ToUpperInvariant();
        // scheme colors (theme) are not resolved to RGB
        return null;
    }

    private static Model.ShapeKind MapGeometry(string preset, out bool exact)
    {
        exact = true;
        // Names are compared lowercased, so "roundRect" matches the roundrect case exactly.
        switch (preset.ToLowerInvariant())
        {
            case "rect": return Model.ShapeKind.Rectangle;
            case "roundrect": return Model.ShapeKind.RoundedRectangle;
            case "ellipse": return Model.ShapeKind.Ellipse;
            case "triangle" or "rttriangle": return Model.ShapeKind.Triangle;
            case "line" or "straightconnector1": return Model.ShapeKind.Line;
            case "rightarrow": return Model.ShapeKind.Arrow;
            // Unknown presets are approximated by name: containing "round" gives a rounded
            // rectangle, "oval" or "circle" an ellipse, anything else a rectangle; for example
            // "round2SameRect" becomes a rounded rectangle with exact set to false.
            default:
                exact = false;
                if (preset.Contains("round", StringComparison.OrdinalIgnoreCase)) return Model.ShapeKind.RoundedRectangle;
                if (preset.Contains("oval", StringComparison.OrdinalIgnoreCase) || preset.Contains("circle", StringComparison.OrdinalIgnoreCase)) return Model.ShapeKind.Ellipse;
                return Model.ShapeKind.Rectangle;
        }
    }

    /// <summary>
    /// Formats with at most one decimal in invariant culture, so 12.34 gives "12.3" and 12.0 gives
    /// "12".
    /// </summary>
    internal static string F(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);
}
