using NortaRo.Core.Model;

namespace NortaRo.Core.Text;

/// <summary>The link a run carries, as the immutable value the editing commands move around.</summary>
public sealed record HyperlinkSpec(string Link, string? Tooltip = null, bool SameWindow = false)
{
	/// <summary>The link a run carries, or <c>null</c> when the run is not a link.</summary>
	public static HyperlinkSpec? Of(TextRun run) => string.IsNullOrEmpty(run.Link)
		? null
		: new(run.Link!, string.IsNullOrWhiteSpace(run.LinkTooltip) ? null : run.LinkTooltip, run.LinkSameWindow);

	/// <summary>Stamps the link onto <paramref name="run"/>, underlined (a link reads as one).</summary>
	public TextRun ApplyTo(TextRun run) => run with
	{
		Link = Link,
		LinkTooltip = string.IsNullOrWhiteSpace(Tooltip) ? null : Tooltip.Trim(),
		LinkSameWindow = SameWindow,
		Underline = true,
	};

	/// <summary>The run with no link at all, underlining switched back off.</summary>
	public static TextRun Remove(TextRun run) => run with { Link = null, LinkTooltip = null, LinkSameWindow = false, Underline = false };
}

/// <summary>One hyperlink within a <see cref="RichText"/>: where its text sits.</summary>
/// <param name="Paragraph">Zero-based paragraph.</param>
/// <param name="Start">Offset of the first character, paragraph-relative.</param>
/// <param name="Length">Length of the text.</param>
/// <param name="Text">The linked text (the whole run).</param>
/// <param name="Spec">What it points at.</param>
public sealed record TextLink(int Paragraph, int Start, int Length, string Text, HyperlinkSpec Spec);

/// <summary>
/// Reads, and remakes, the hyperlinks a <see cref="RichText"/> block carries.
/// </summary>
/// <remarks>
/// Mutations return a new text and replace whole paragraphs rather than touching runs in place.
/// </remarks>
public static class RichTextLinks
{
	/// <summary>Every hyperlink in the text, in document order — adjacent runs of one link merged.</summary>
	public static IReadOnlyList<TextLink> Find(RichText? text)
	{
		var links = new List<TextLink>();
		if (text is null)
		{
			return links;
		}
		for (var p = 0; p < text.Paragraphs.Count; p++)
		{
			var offset = 0;
			var continuing = false;
			foreach (var run in text.Paragraphs[p].Runs)
			{
				var spec = HyperlinkSpec.Of(run);
				// A run joins the previous link only when the run before it was also a link and
				// its spec is equal by value, so two neighbouring links to different targets stay
				// separate entries.
				if (spec is not null && continuing && links[^1].Spec == spec)
				{
					// Extends the last entry in place: its Start stays put and its Length and Text
					// grow, e.g. runs "Read" and " more" with one spec give one link of length 9.
					links[^1] = links[^1] with { Length = links[^1].Length + run.Text.Length, Text = links[^1].Text + run.Text };
				}
				else if (spec is not null)
				{
					links.Add(new(p, offset, run.Text.Length, run.Text, spec));
					continuing = true;
				}
				else
				{
					// A plain run between two runs with the same spec ends the chain, so they come
					// back as two links.
					continuing = false;
				}
				// Offsets count every run, linked or not, so Start is always paragraph-relative.
				offset += run.Text.Length;
			}
		}
		return links;
	}

	/// <summary>The link an offset falls inside (an edge counts), or <c>null</c>.</summary>
	public static TextLink? At(RichText text, int paragraph, int offset) =>
		Find(text).FirstOrDefault(l => l.Paragraph == paragraph && offset >= l.Start && offset <= l.Start + l.Length);

	/// <summary>
	/// Makes <c>[start, end)</c> of a paragraph carry the link (or none, given <c>null</c>), splitting
	/// runs at the boundaries and leaving everything outside untouched.
	/// </summary>
	public static RichText WithLink(RichText text, int paragraph, int start, int end, HyperlinkSpec? spec)
	{
		// An empty or reversed range, or a paragraph out of range, returns the same instance
		// rather than a copy.
		if (paragraph < 0 || paragraph >= text.Paragraphs.Count || end <= start)
		{
			return text;
		}
		var copy = text.Clone();
		var tp = copy.Paragraphs[paragraph];
		var runs = new List<TextRun>();
		var at = 0;
		foreach (var run in tp.Runs)
		{
			var runStart = at;
			var runEnd = at + run.Text.Length;
			at = runEnd;
			// Runs wholly outside the range, and empty runs, are kept as they are so their
			// formatting survives.
			if (runEnd <= start || runStart >= end || run.Text.Length == 0)
			{
				runs.Add(run);
				continue;
			}
			// a and b are run-relative cut points; for a run at 10..20 and a range 12..15 they are
			// 2 and 5, giving pieces of 2, 3 and 5 characters.
			var a = Math.Max(start, runStart) - runStart;
			var b = Math.Min(end, runEnd) - runStart;
			if (a > 0)
			{
				runs.Add(run with { Text = run.Text[..a] });
			}
			var hit = run with { Text = run.Text[a..b] };
			// Only the middle piece changes; the pieces before and after keep the run's original
			// link and underline.
			runs.Add(spec is null ? HyperlinkSpec.Remove(hit) : spec.ApplyTo(hit));
			if (b < run.Text.Length)
			{
				runs.Add(run with { Text = run.Text[b..] });
			}
		}
		copy.Paragraphs[paragraph] = tp.WithRuns(runs);
		return copy;
	}

	/// <summary>Inserts new text as a link at an offset (inside an existing run when there is one there).</summary>
	public static RichText InsertLinked(RichText text, int paragraph, int offset, string linkText, HyperlinkSpec spec)
	{
		if (paragraph < 0 || paragraph >= text.Paragraphs.Count || linkText.Length == 0)
		{
			return text;
		}
		var copy = text.Clone();
		var tp = copy.Paragraphs[paragraph];
		var runs = new List<TextRun>();
		var at = 0;
		var done = false;
		foreach (var run in tp.Runs)
		{
			var end = at + run.Text.Length;
			// The first run whose span contains the offset wins, so an offset on a boundary
			// between two runs goes into the earlier one.
			if (!done && offset >= at && offset <= end)
			{
				var cut = offset - at;
				if (cut > 0)
				{
					runs.Add(run with { Text = run.Text[..cut] });
				}
				// The inserted run inherits the host run's formatting but never its link, so the
				// new spec does not merge with an old tooltip or window setting.
				runs.Add(spec.ApplyTo(HyperlinkSpec.Remove(run) with { Text = linkText }));
				if (cut < run.Text.Length)
				{
					runs.Add(run with { Text = run.Text[cut..] });
				}
				done = true;
			}
			else
			{
				runs.Add(run);
			}
			at = end;
		}
		// An offset past the paragraph's end, or a paragraph with no runs, appends the link as a
		// plain new run.
		if (!done)
		{
			runs.Add(spec.ApplyTo(new TextRun { Text = linkText }));
		}
		copy.Paragraphs[paragraph] = tp.WithRuns(runs);
		return copy;
	}

	/// <summary>Links the whole text (the Interaction Link's "everything the text says" form).</summary>
	public static RichText WithLinkEverywhere(RichText text, HyperlinkSpec spec)
	{
		var copy = text;
		for (var p = 0; p < text.Paragraphs.Count; p++)
		{
			// Each paragraph's length is read from the original text; WithLink only splits runs,
			// so the character count is the same in the copy.
			copy = WithLink(copy, p, 0, text.Paragraphs[p].Runs.Sum(r => r.Text.Length), spec);
		}
		return copy;
	}

	/// <summary>
	/// Rewrites every link tooltip, returning a new text or <c>null</c> when nothing moved — so a caller
	/// can leave a text that needed no change untouched.
	/// </summary>
	public static RichText? MapTooltips(RichText text, Func<string, string> map)
	{
		// The copy is thrown away when no tooltip maps to something different, which lets the
		// caller skip a needless replace.
		var changed = false;
		var copy = text.Clone();
		foreach (var paragraph in copy.Paragraphs)
		{
			for (var r = 0; r < paragraph.Runs.Count; r++)
			{
				var tip = paragraph.Runs[r].LinkTooltip;
				// Runs without a tooltip are never passed to the map, so it cannot add a tooltip
				// where there was none.
				if (string.IsNullOrEmpty(tip))
				{
					continue;
				}
				var mapped = map(tip);
				if (mapped != tip)
				{
					paragraph.Runs[r] = paragraph.Runs[r] with { LinkTooltip = mapped };
					changed = true;
				}
			}
		}
		return changed ? copy : null;
	}
}
