using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>Turns a <see cref="RichText">rich text</see> value into the markup a
/// translator works with, and back — the one place the two are related, so rendering a
/// translated string and extracting one agree on where the formatting goes.</summary>
public static class RichTextMarkup
{
    /// <summary>Serializes rich text as markup, paragraphs separated by <c>&lt;br/&gt;</c>.</summary>
    public static string ToMarkup(RichText? text) => Convert(text).Markup;

    /// <summary>Serializes rich text as markup, with a span for every formatting run
    /// whose formatting differs from the paragraph's base.</summary>
    /// <remarks>Spans are numbered in document order across paragraphs. A run formatted
    /// like the first run of its paragraph is written as plain text.</remarks>
    public static Result Convert(RichText? text)
    {
        var spans = new List<TextRun>();
        if (text is null) return new Result(string.Empty, spans);

        var sb = new StringBuilder();
        for (var paragraph = 0; paragraph < text.Paragraphs.Count; paragraph++)
        {
            if (paragraph > 0) sb.Append("<br/>");
            var runs = text.Paragraphs[paragraph].Runs;
            if (runs.Count == 0) continue;

            // A paragraph's base is the formatting of its first run. Text in that formatting is
            // written without a span.
            var baseFormat = Format(runs[0]);
            for (var i = 0; i < runs.Count;)
            {
                // Coalesce the run with every adjacent run whose formatting is the
                // same, so a passage split across runs yields one `<g>` span rather
                // than one per run.
                var run = Format(runs[i]);
                // Adjacent runs with the same formatting are merged, for example "He" + "llo" in
                // bold become one span.
                var shared = new StringBuilder(runs[i].Text);
                var j = i + 1;
                for (; j < runs.Count && Format(runs[j]) == run; j++) shared.Append(runs[j].Text);

                // Runs with no text produce no span, so span ids only count spans that are
                // visible.
                if (shared.Length > 0)
                {
                    if (run == baseFormat) sb.Append(InlineMarkup.Escape(shared.ToString()));
                    else
                    {
                        // Span ids are 1-based and equal spans.Count, so id n maps back to spans[n
                        // - 1]. The formatting comes from the first run of the merged group.
                        spans.Add(runs[i]);
                        sb.Append("<g id=\"").Append(spans.Count).Append("\">")
                          .Append(InlineMarkup.Escape(shared.ToString())).Append("</g>");
                    }
                }
                i = j;
            }
        }
        return new Result(sb.ToString(), spans);
    }

    /// <summary>Applies translated markup onto a rich text value, keeping every span's
    /// formatting and every paragraph's setup from the source.</summary>
    public static RichText FromMarkup(string markup, RichText? source)
    {
        var parsed = InlineMarkup.Parse(markup);
        if (source is null || source.Paragraphs.Count == 0)
            return RichText.FromPlain(InlineMarkup.ToPlainText(markup));

        // Rebuilds the span list from the source, so the ids in the translation must follow the
        // source's numbering.
        var spans = Convert(source).Spans;
        var result = source.WithParagraphs(Array.Empty<TextParagraph>());
        var paragraphIndex = 0;
        var runs = new List<TextRun>();

        // The paragraph a run belongs to when the markup says nothing about it.
        TextRun BaseRun() => source.Paragraphs[Math.Min(paragraphIndex, source.Paragraphs.Count - 1)].Runs.FirstOrDefault() ?? new TextRun();

        void EndParagraph()
        {
            // When the translation has more breaks than the source has paragraphs, the extra
            // paragraphs reuse the last source paragraph's setup.
            var source_paragraph = source.Paragraphs[Math.Min(paragraphIndex, source.Paragraphs.Count - 1)];
            // An empty paragraph still needs a run to carry its formatting.
            if (runs.Count == 0) runs.Add(BaseRun() with { Text = string.Empty });
            result.Paragraphs.Add(source_paragraph.WithRuns(runs));
            runs = new List<TextRun>();
            paragraphIndex++;
        }

        var open = new Stack<int>();
        foreach (var node in parsed)
        {
            switch (node.Kind)
            {
                case InlineNodeKind.Text:
                    // Nested spans take the innermost id. Text outside any span uses id 0, which
                    // means the paragraph's base run.
                    var id = open.Count > 0 ? open.Peek() : 0;
                    // An unknown id falls back to the base run instead of throwing.
                    var origin = id >= 1 && id <= spans.Count ? spans[id - 1] : BaseRun();
                    runs.Add(origin with { Text = node.Text });
                    break;
                case InlineNodeKind.Open: open.Push(node.Id); break;
                // A closing tag with no matching open tag is ignored.
                case InlineNodeKind.Close: if (open.Count > 0) open.Pop(); break;
                case InlineNodeKind.Break: EndParagraph(); break;
            }
        }
        // Closes the final paragraph, so markup with one <br/> always yields two paragraphs.
        EndParagraph();
        return result;
    }

    /// <summary>
    /// Compares formatting only: the text is blanked and record equality compares the remaining
    /// fields.
    /// </summary>
    private static TextRun Format(TextRun run) => run with { Text = string.Empty };

    /// <summary>The markup, and the formatting each <c>&lt;g&gt;</c> span stands for.</summary>
    public readonly record struct Result(string Markup, IReadOnlyList<TextRun> Spans);
}
