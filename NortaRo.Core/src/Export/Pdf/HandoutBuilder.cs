/*
 * Turns selected slides into one printable HTML handout page. Collect comes first: it matches each
 * selected slide id to its 1-based position in the whole project and pairs it with its picture,
 * notes and transcript. BuildHtml then groups those slides into sheets of the effective
 * slides-per-page and writes print CSS that sets paper size, page breaks and a one- or two-column
 * layout.
 */
using System.Net;
using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Export.Pdf;

/// <summary>Settings for a printed handout.</summary>
public sealed record PdfHandoutOptions(
    IReadOnlyList<string> SlideIds,
    string OutputPath,
    int SlidesPerPage = 2,
    PdfPaperSize Paper = PdfPaperSize.A4,
    bool IncludeNotes = true,
    bool IncludeTranscript = false,
    bool ShowSlideNumbers = true)
{
    /// <summary>The slides-per-page choices the user is offered.</summary>
    public static readonly IReadOnlyList<int> SlidesPerPageChoices = [1, 2, 3, 4, 6];

    /// <summary>The slides-per-page value that is actually used.</summary>
    public int EffectiveSlidesPerPage =>
        SlidesPerPageChoices.FirstOrDefault(n => n >= SlidesPerPage, SlidesPerPageChoices[^1]);
}

/// <summary>One slide of a handout: its picture plus the optional texts next to it.</summary>
public sealed record HandoutSlide(
    int Number,
    string? Title,
    string ImageFile,
    string? Notes,
    string? Transcript);

/// <summary>Builds the printable handout page.</summary>
public static class HandoutBuilder
{
    /// <summary>
    /// Collects the selected slides in the order they are listed, each with its rendered picture,
    /// notes and transcript. <paramref name="imageFiles"/> is parallel to
    /// <paramref name="slideIds"/>.
    /// </summary>
    public static IReadOnlyList<HandoutSlide> Collect(
        Project project,
        IReadOnlyList<string> slideIds,
        IReadOnlyList<string> imageFiles,
        bool notes,
        bool transcript)
    {
        // Numbers come from each slide's place in the whole project, not in the selection, so
        // printed numbers can skip. ToDictionary throws if two slides share an id.
        var numbered = project.AllSlides()
            .Select((s, i) => (Slide: s, Number: i + 1))
            .ToDictionary(x => x.Slide.Id, x => x);
        // A transcript is generated only when requested: each slide's non-subheading, non-empty
        // blocks are joined with newlines.
        var transcripts = transcript
            ? TranscriptBuilder.Build(project, new TranscriptContent(slideIds, false, true, false, true, false)).Slides
                .ToDictionary(s => s.SlideId,
                    s => string.Join("\n", s.Blocks
                        .Where(b => b.Kind != TranscriptBlockKind.Subheading && b.Text.Length > 0)
                        .Select(b => b.Text)))
            : new Dictionary<string, string>();

        var result = new List<HandoutSlide>();
        // Stops at the shorter list, so a missing image ends the run. An unknown id is skipped,
        // but its image index is still used up, which keeps ids and images aligned.
        for (var i = 0; i < slideIds.Count && i < imageFiles.Count; i++)
        {
            if (!numbered.TryGetValue(slideIds[i], out var entry))
                continue;
            string? text = null;
            // The slide's own transcript wins. The generated text is used only when the own one is
            // blank or whitespace.
            if (transcript)
                text = string.IsNullOrWhiteSpace(entry.Slide.Transcript)
                    ? transcripts.GetValueOrDefault(entry.Slide.Id)
                    : entry.Slide.Transcript;
            // A blank menu title falls back to the slide name. Notes are kept only when requested
            // and non-blank, and blank transcript text becomes null, so BuildHtml can test for
            // null alone.
            result.Add(new HandoutSlide(
                entry.Number,
                string.IsNullOrWhiteSpace(entry.Slide.MenuTitle) ? entry.Slide.Name : entry.Slide.MenuTitle,
                imageFiles[i],
                notes && !string.IsNullOrWhiteSpace(entry.Slide.Notes) ? entry.Slide.Notes : null,
                string.IsNullOrWhiteSpace(text) ? null : text));
        }
        return result;
    }

    /// <summary>Builds the handout as a single HTML page.</summary>
    public static string BuildHtml(
        string courseTitle, string language, IReadOnlyList<HandoutSlide> slides, PdfHandoutOptions options)
    {
        // This rounds the request up to the next offered choice: 5 gives 6, 0 gives 1, and
        // anything above 6 gives 6.
        var perPage = options.EffectiveSlidesPerPage;
        var withText = options.IncludeNotes || options.IncludeTranscript;
        // Up to three slides per page sit beside their text in one column; denser pages use two columns.
        var sideBySide = perPage <= 3;
        var columns = sideBySide ? 1 : 2;
        // Every paper size other than Letter is printed as A4.
        var size = options.Paper == PdfPaperSize.Letter ? "Letter" : "A4";

        var html = new StringBuilder();
        // A blank language falls back to "en" for the lang attribute.
        html.Append("<!DOCTYPE html>\n<html lang=\"").Append(WebUtility.HtmlEncode(
            string.IsNullOrWhiteSpace(language) ? "en" : language)).Append("\">\n<head>\n<meta charset=\"utf-8\">\n");
        html.Append("<title>").Append(WebUtility.HtmlEncode(courseTitle)).Append(" - handout</title>\n<style>\n");
        html.Append("@page { size: ").Append(size).Append(" portrait; margin: 12mm; }\n");
        html.Append("* { box-sizing: border-box; }\n");
        html.Append("html, body { margin: 0; padding: 0; font: 10pt/1.35 \"Segoe UI\", Arial, sans-serif; color: #111; }\n");
        // Each sheet is one printed page: it forces a break after itself, and the next rule lifts
        // that break for the last sheet to avoid a trailing blank page.
        html.Append(".sheet { page-break-after: always; break-after: page; display: grid; gap: 6mm;")
            .Append(" grid-template-columns: repeat(").Append(columns).Append(", 1fr); align-content: start; }\n");
        html.Append(".sheet:last-child { page-break-after: auto; break-after: auto; }\n");
        html.Append(".slide { break-inside: avoid; page-break-inside: avoid; }\n");
        // With text and at most three per page, each slide splits into picture (58%) and text (the
        // rest).
        html.Append(sideBySide && withText
            ? ".slide { display: grid; grid-template-columns: 58% 1fr; gap: 5mm; align-items: start; }\n" : string.Empty);
        html.Append(".pic { border: 0.3mm solid #888; line-height: 0; background: #fff; }\n.pic img { width: 100%; height: auto; }\n");
        html.Append(".num { font-weight: 600; margin: 0 0 1mm; font-size: 9pt; color: #333; }\n");
        // Pages with four or more slides use smaller body text to fit the narrower columns.
        html.Append(".txt { font-size: ").Append(perPage >= 4 ? "8" : "9.5").Append("pt; }\n")
            .Append(".txt h4 { margin: 0 0 0.5mm; font-size: 8pt; text-transform: uppercase; letter-spacing: .04em; color: #555; }\n");
        html.Append(".txt p { margin: 0 0 2.5mm; white-space: pre-wrap; overflow-wrap: anywhere; }\n");
        // With no text beside them, single-column pictures are capped at 70% width so they do not
        // fill the page.
        html.Append(sideBySide && !withText
            ? ".slide { max-width: 70%; }\n" : string.Empty);
        html.Append("</style>\n</head>\n<body>\n");

        // Slides are cut into sheets in order: 5 slides at 2 per page give sheets of 2, 2 and 1.
        for (var start = 0; start < slides.Count; start += perPage)
        {
            html.Append("<section class=\"sheet\">\n");
            foreach (var slide in slides.Skip(start).Take(perPage))
            {
                html.Append("<article class=\"slide\">\n<div class=\"left\">");
                if (options.ShowSlideNumbers)
                    html.Append("<p class=\"num\">Slide ").Append(slide.Number).Append(": ")
                        .Append(WebUtility.HtmlEncode(slide.Title)).Append("</p>");
                // The image path and alt text are HTML-encoded. The alt text carries number and
                // title even when visible numbers are off.
                html.Append("<div class=\"pic\"><img src=\"").Append(WebUtility.HtmlEncode(slide.ImageFile))
                    .Append("\" alt=\"").Append(WebUtility.HtmlEncode("Slide " + slide.Number + ": "
                        + slide.Title)).Append("\"></div></div>\n");
                // The text box is written whenever either option is on, even if this slide has
                // neither notes nor transcript.
                if (withText)
                {
                    html.Append("<div class=\"txt\">");
                    // Both checks need the option and a non-null value, so a heading never appears
                    // without text.
                    if (options.IncludeNotes && slide.Notes is not null)
                        html.Append("<h4>Notes</h4><p>").Append(WebUtility.HtmlEncode(slide.Notes)).Append("</p>");
                    if (options.IncludeTranscript && slide.Transcript is not null)
                        html.Append("<h4>Transcript</h4><p>").Append(WebUtility.HtmlEncode(slide.Transcript)).Append("</p>");
                    html.Append("</div>\n");
                }
                html.Append("</article>\n");
            }
            html.Append("</section>\n");
        }
        html.Append("</body>\n</html>\n");
        return html.ToString();
    }
}
