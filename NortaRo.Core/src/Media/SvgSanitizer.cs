using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace NortaRo.Core.Media;

/// <summary>
/// Cleans an imported SVG before the app uses it: scripts, embedded content, event handlers, links that are
/// not fragments or inline images, CSS imports and external CSS references are taken out when the picture is
/// read, and what was removed is reported in plain words.
/// </summary>
public static class SvgSanitizer
{
    /// <summary>
    /// The largest SVG text accepted, in characters. A real picture sits far inside this.
    /// </summary>
    public const int MaxBytes = 10_000_000;

    /// <summary>
    /// Refuses empty or oversized text before any parsing, so the reader never sees input beyond
    /// MaxBytes characters.
    /// </summary>
    public static SvgInfo Sanitize(string svgText)
    {
        if (string.IsNullOrWhiteSpace(svgText)) throw new InvalidDataException("The SVG file is empty.");
        if (svgText.Length > MaxBytes) throw new InvalidDataException("The SVG file is too large.");

        XDocument doc;
        try
        {
            // No DTD and no outside documents, so the reader cannot be made to fetch or expand anything.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersFromEntities = 0,
                MaxCharactersInDocument = MaxBytes,
            };
            using var text = new StringReader(svgText);
            using var reader = XmlReader.Create(text, settings);
            doc = XDocument.Load(reader);
        }
        catch (XmlException ex)
        {
            // The XML error is wrapped so callers only have to catch InvalidDataException for
            // every kind of bad input.
            throw new InvalidDataException("The file is not valid SVG/XML: " + ex.Message, ex);
        }

        var root = doc.Root;
        // The root name is compared without its namespace, so both a namespaced and a bare <svg>
        // root are accepted.
        if (root == null || !root.Name.LocalName.Equals("svg", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("The file is not an SVG image.");

        var removed = new List<string>();
        // Cleaning edits the loaded tree in place, so the text returned below is the cleaned
        // document.
        Clean(root, removed, 0);

        var (width, height) = Size(root);
        return new SvgInfo(
            doc.ToString(SaveOptions.DisableFormatting),
            width,
            height,
            removed.Distinct().ToList());
    }

    private static readonly HashSet<string> BlockedElements = new(StringComparer.OrdinalIgnoreCase)
    {
        // Executable or embedded content has no place in a static exercise image.
        "script", "foreignObject", "iframe", "object", "embed", "audio", "video", "canvas",
        "handler", "listener", "animation",
    };

    private static readonly Regex UrlRx = new(@"url\(\s*['""]?\s*([^)'""]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(1));
    private static readonly Regex ImportRx = new(@"@import[^;]*;?", RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(1));

    /// <summary>
    /// Depth is checked first, so a document nested too deeply is refused rather than walked until the stack
    /// runs out. The limit is far above any honest SVG.
    /// </summary>
    private static void Clean(XElement e, List<string> removed, int depth)
    {
        if (depth > 200) throw new InvalidDataException("The SVG is nested too deeply.");
        // Children are copied to a list first because removing an element while enumerating the
        // live sequence would throw.
        foreach (var el in e.Elements().ToList())
        {
            // A blocked element goes with its whole subtree, so nothing inside it is walked.
            if (BlockedElements.Contains(el.Name.LocalName)) { removed.Add($"<{el.Name.LocalName}> element"); el.Remove(); continue; }
            if ((el.Name.LocalName.Equals("set", StringComparison.OrdinalIgnoreCase) || el.Name.LocalName.Equals("animate", StringComparison.OrdinalIgnoreCase))
                && (el.Attribute("attributeName")?.Value.Trim().EndsWith("href", StringComparison.OrdinalIgnoreCase) ?? false)
                && el.Attributes().Any(a => a.Name.LocalName is "to" or "from" or "by" or "values"
                    && a.Value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Any(v => !SafeHref(v))))
            { removed.Add("animated link"); el.Remove(); continue; }
            if (el.Name.LocalName.Equals("style", StringComparison.OrdinalIgnoreCase))
            {
                var css = el.Value;
                var cleaned = CleanCss(css, removed);
                // The value is only written back when something changed, leaving untouched styles
                // exactly as they were.
                if (cleaned != css) el.Value = cleaned;
            }
            Clean(el, removed, depth + 1);
        }
        // Attributes are copied for the same reason as elements: several branches remove the
        // current attribute.
        foreach (var attr in e.Attributes().ToList())
        {
            var name = attr.Name.LocalName;
            // Any attribute whose name starts with "on" is dropped, which catches every event
            // handler, however it is spelled in case.
            if (name.StartsWith("on", StringComparison.OrdinalIgnoreCase))
            {
                removed.Add($"{name} event handler");
                attr.Remove();
                continue;
            }
            // Matched by local name, so both xlink:href and plain href are checked.
            if (name.Equals("href", StringComparison.OrdinalIgnoreCase) && !SafeHref(attr.Value))
            {
                removed.Add("external or script link");
                attr.Remove();
                continue;
            }
            if (name.Equals("style", StringComparison.OrdinalIgnoreCase))
            {
                var cleaned = CleanCss(attr.Value, removed);
                if (cleaned != attr.Value) attr.Value = cleaned;
                continue;
            }
            // Style attributes have already continued above, so this covers presentation
            // attributes such as fill or filter.
            if (attr.Value.Contains("url(", StringComparison.OrdinalIgnoreCase))
                // A bare fragment ("url(#gradient)") points at the document's own defs and stays. Anything else
                // could point outside the document, so the attribute is removed alone and the element stays.
                foreach (Match m in UrlRx.Matches(attr.Value))
                    if (!m.Groups[1].Value.Trim().StartsWith('#'))
                    {
                        removed.Add($"external reference in {name}");
                        // One outside reference is enough; the break stops the loop from removing
                        // the same attribute twice.
                        attr.Remove();
                        break;
                    }
        }
    }

    private static bool SafeHref(string v)
    {
        v = v.Trim();
        if (v.StartsWith('#')) return true;
        // Only base64 raster images are allowed; data:image/svg+xml and every other data type fail
        // this test.
        return Regex.IsMatch(v, @"^data:image/(png|jpeg|jpg|gif|webp);base64,", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Removes <c>@import</c> rules and points every <c>url()</c> that is neither a fragment nor an inline image
    /// at <c>about:blank</c>.
    /// </summary>
    private static string CleanCss(string css, List<string> removed)
    {
        // Imports go first so a url() inside an @import is never judged on its own.
        var withoutImports = ImportRx.Replace(css, _ => { removed.Add("CSS @import"); return ""; });
        return UrlRx.Replace(withoutImports, m =>
        {
            var target = m.Groups[1].Value.Trim();
            // Unlike href, CSS keeps any data:image/ type, not just the raster list in SafeHref.
            if (target.StartsWith('#') || target.StartsWith("data:image/", StringComparison.OrdinalIgnoreCase))
                return m.Value;
            removed.Add("external CSS reference");
            // The closing parenthesis is not part of the match, so the original one after it still
            // closes this url(.
            return "url(about:blank";
        });
    }

    /// <summary>
    /// The picture's own size. A missing width or height is worked out from <c>viewBox</c>; a size that is still
    /// missing or out of range falls back to 300 by 150.
    /// </summary>
    private static (double Width, double Height) Size(XElement root)
    {
        double? width = Len(root.Attribute("width")?.Value), height = Len(root.Attribute("height")?.Value);
        var viewBox = root.Attribute("viewBox")?.Value;
        if (viewBox != null)
        {
            // viewBox numbers may be separated by spaces, commas or both; empty pieces are dropped
            // so "0, 0, 800, 600" gives four parts.
            var p = viewBox.Split([' ', ',', '\t', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 4 && double.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var vw)
                && double.TryParse(p[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var vh) && vw > 0 && vh > 0)
            {
                // With one side given, the other keeps the viewBox's proportions: width 400 and
                // viewBox 0 0 800 600 gives height 300.
                if (width == null && height == null) { width = vw; height = vh; }
                else if (width == null) width = height * vw / vh;
                else if (height == null) height = width * vh / vw;
            }
        }
        // Zero, negative or 100000 and more falls back, so a nonsense size cannot reach the
        // layout.
        var w = width is { } a && a > 0 && a < 100_000 ? a : 300;
        var h = height is { } b && b > 0 && b < 100_000 ? b : 150;
        return (w, h);
    }

    /// <summary>A length in CSS pixels, or <c>null</c>.</summary>
    /// <remarks>
    /// A bare number counts as pixels. Percentages and units other than px, pt, pc, mm, cm and in give
    /// <c>null</c>, so that <see cref="Size"/> can fall back to the <c>viewBox</c>.
    /// </remarks>
    private static double? Len(string? s)
    {
        // Percentages are refused here because they depend on a container the file does not have.
        if (string.IsNullOrWhiteSpace(s) || s.Contains('%')) return null;
        var m = Regex.Match(s.Trim(), @"^(-?[0-9]*\.?[0-9]+)\s*(px|pt|pc|mm|cm|in)?$", RegexOptions.IgnoreCase,
            TimeSpan.FromSeconds(1));
        if (!m.Success || !double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
            return null;
        // Converted at 96 pixels per inch: 12pt is 16px, 1in is 96px, 10mm is about 37.8px.
        return m.Groups[2].Value.ToLowerInvariant() switch
        {
            "pt" => v * 96 / 72,
            "pc" => v * 16,
            "mm" => v * 96 / 25.4,
            "cm" => v * 96 / 2.54,
            "in" => v * 96,
            _ => v,   // px, and none at all
        };
    }
}
