using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Export;

/// <summary>
/// Turns a project into the transcript document model. Walks the slides in reading order (a Grid
/// slide flattens by row band then column, a Responsive one by its DOM/reading order), emitting an
/// accessible text rendering of every object: headings, running text, bullet lists, tables, images
/// with their alt text, media with its transcript + captions, and quiz questions with their
/// choices, accepted answers, and feedback. Content a course author deliberately hid from screen
/// readers (`HiddenFromScreenReaders`) and editor-hidden objects are excluded.
/// </summary>
public static class TranscriptBuilder
{
	/// <summary>
	/// One row band for grid reading order.
	/// </summary>
	private const double RowBand = 24.0;

	/// <summary>
	/// Builds the document. Slides are numbered 1..N in <see cref="Project.AllSlides"/> (scene)
	/// order, which is the order a learner meets them.
	/// </summary>
	public static TranscriptDocument Build(Project project, TranscriptContent content)
	{
		// Numbers come from the full slide list before filtering, so an exported subset keeps each
		// slide's course-wide number, for example slides 3 and 7 rather than 1 and 2.
		var all = project.AllSlides().Select((s, i) => (Slide: s, Number: i + 1)).ToList();
		var scenes = project.Scenes
			.SelectMany(sc => sc.Slides.Select(sl => (id: sl.Id, scene: sc.Name)))
			.ToDictionary(x => x.id, x => x.scene);
		// A null SlideIds means every slide is exported. An empty list exports none.
		var wanted = content.SlideIds is { } ids ? ids.ToHashSet() : null;
		var slides = all
			.Where(x => wanted is null || wanted.Contains(x.Slide.Id))
			.Select(x => BuildSlide(project, x.Slide, x.Number, scenes.GetValueOrDefault(x.Slide.Id, string.Empty), content))
			.ToList();
		// A blank project language falls back to "en".
		return new TranscriptDocument(project.Title, string.IsNullOrWhiteSpace(project.Language) ? "en" : project.Language, slides);
	}

	/// <summary>Blocks for one slide: each layer's objects in reading order.</summary>
	private static TranscriptSlide BuildSlide(Project project, Slide slide, int number, string scene, TranscriptContent c)
	{
		var blocks = new List<TranscriptBlock>();
		foreach (var layer in slide.AllLayers().ToList())
		{
			var objects = InReadingOrder(layer, slide).ToList();
			var section = new List<TranscriptBlock>();
			foreach (var root in objects)
			{
				AddObject(root, section, c);
			}
			// A layer that yields nothing gets no "Layer:" heading, so empty layers leave no
			// trace.
			if (section.Count == 0)
			{
				continue;
			}
			if (!layer.IsBase)
			{
				blocks.Add(new TranscriptBlock(TranscriptBlockKind.Subheading, "Layer: " + layer.Name));
			}
			blocks.AddRange(section);
		}
		if (c.IncludeNotes && !string.IsNullOrWhiteSpace(slide.Notes))
		{
			blocks.Add(new TranscriptBlock(TranscriptBlockKind.Subheading, "Notes"));
			foreach (var line in Lines(slide.Notes))
			{
				blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph, line));
			}
		}
		return new TranscriptSlide(slide.Id, number, scene, string.IsNullOrWhiteSpace(slide.MenuTitle) ? slide.Name : slide.MenuTitle, blocks);
	}

	/// <summary>
	/// A layer's content in reading order. Grid: row band then column. Responsive: the stored
	/// DOM/`ReadingOrder` of the layer's responsive root, which a draft may deliberately put out of
	/// visual position.
	/// </summary>
	public static IEnumerable<SlideObject> InReadingOrder(Layer layer, Slide slide)
	{
		if (slide.Mode == SlideLayoutMode.Responsive && layer.ResponsiveRoot is { } root)
		{
			return Flatten(root, responsive: true);
		}
		return layer.Objects
			.OrderBy(o => Math.Round(o.Y / RowBand))
			.ThenBy(o => o.X)
			.SelectMany(o => Flatten(o, responsive: false));
	}

	/// <summary>A container's descendants in its place (reading order is one pass), skipping
	/// editor-hidden objects and everything inside them.</summary>
	private static IEnumerable<SlideObject> Flatten(SlideObject o, bool responsive)
	{
		// A hidden container is dropped together with its whole subtree, even when its children
		// are visible. A container hidden from screen readers is dropped the same way.
		if (o.EditorHidden || (o is ContainerObject && o.Accessibility.HiddenFromScreenReaders))
		{
			yield break;
		}
		if (o is not ContainerObject container)
		{
			yield return o;
			yield break;
		}
		var children = responsive
			? ReadingOrder.DomOrder(container)
			: (IEnumerable<SlideObject>)container.Children.OrderBy(k => Math.Round(k.Y / RowBand)).ThenBy(k => k.X);
		foreach (var child in children)
		{
			foreach (var flat in Flatten(child, responsive))
			{
				yield return flat;
			}
		}
	}

	/// <summary>Appends one object's accessible transcript representation, if it has one to give.</summary>
	private static void AddObject(SlideObject o, List<TranscriptBlock> blocks, TranscriptContent c)
	{
		// Only leaves reach this point, because Flatten never yields containers. The flag is
		// therefore checked here on each leaf object; Flatten already dropped flagged groups.
		if (o.Accessibility.HiddenFromScreenReaders)
		{
			return; // a deliberate omission by the author
		}

		switch (o)
		{
			case QuizQuestionObject question:
				AddQuestion(question, blocks, c);
				return;
			case TableObject table:
				AddTable(table, blocks);
				return;
			case MarkerObject marker:
				if (!string.IsNullOrWhiteSpace(marker.Title))
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.Label, marker.Title));
				}
				foreach (var line in Lines(marker.Content?.PlainText))
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph, line));
				}
				return;
			case MediaObject media:
				// Media always announces itself.
				AddMedia(media, blocks, c);
				return;
		}

		// Visible text takes priority. Alt text is used only when the object has no words of its
		// own.
		if (!string.IsNullOrWhiteSpace(o.Text?.PlainText))
		{
			AddRichText(o.Text, blocks);
		}
		else if (c.IncludeAltText && !string.IsNullOrWhiteSpace(o.Accessibility.AltText))
		{
			// A picture or graphic with no visible words: its alt text is the whole payload.
			blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph,
				(o is ImageObject ? "Image: " : "Graphic: ") + o.Accessibility.AltText));
		}
	}

	/// <summary>Paragraphs become bullet/paragraph per the paragraph's list state.</summary>
	private static void AddRichText(RichText text, List<TranscriptBlock> blocks)
	{
		foreach (var paragraph in text.Paragraphs)
		{
			var line = string.Concat(paragraph.Runs.Select(r => r.Text)).Trim();
			if (line.Length == 0)
			{
				continue;
			}
			// The paragraph's list state decides the marker, and a bulleted paragraph keeps its
			// indent level — a nested bullet reads as nested in the transcript, as on the slide.
			blocks.Add(paragraph.List == default
				? new TranscriptBlock(TranscriptBlockKind.Paragraph, line)
				: new TranscriptBlock(TranscriptBlockKind.BulletItem, line, Level: Math.Max(0, paragraph.ListLevel)));
		}
	}

	private static void AddTable(TableObject t, List<TranscriptBlock> blocks)
	{
		var grid = t.Grid;
		if (grid.Rows == 0 || grid.Columns == 0)
		{
			return;
		}
		var rows = new List<IReadOnlyList<string>>();
		for (var r = 0; r < grid.Rows; r++)
		{
			rows.Add(Enumerable.Range(0, grid.Columns)
				.Select(col => grid[r, col].Text?.PlainText.Replace('\n', ' ').Trim() ?? string.Empty)
				.ToList());
		}
		// A grid with no text at all carries no information.
		if (rows.All(a => a.All(string.IsNullOrEmpty)))
		{
			return;
		}
		blocks.Add(new TranscriptBlock(TranscriptBlockKind.Table, "", Rows: rows, HeaderRow: t.HeaderRow));
	}

	private static void AddMedia(MediaObject media, List<TranscriptBlock> blocks, TranscriptContent c)
	{
		var kind = media is VideoObject ? "Video" : "Audio";
		// Without alt text, the media object's editor name is used as its label.
		var label = !string.IsNullOrWhiteSpace(media.Accessibility.AltText) ? media.Accessibility.AltText : media.Name;
		blocks.Add(new TranscriptBlock(TranscriptBlockKind.Label, kind + ": " + label));
		if (!c.IncludeMediaText)
		{
			return;
		}
		foreach (var line in Lines(media.Transcript))
		{
			blocks.Add(new TranscriptBlock(TranscriptBlockKind.Quote, line));
		}
		// Captions only when there is no transcript, so the two are alternatives, not duplicates.
		if (!string.IsNullOrWhiteSpace(media.Transcript))
		{
			return;
		}
		foreach (var track in media.CaptionTracks.Where(t => t.Cues.Count > 0))
		{
			blocks.Add(new TranscriptBlock(TranscriptBlockKind.Subheading, "Captions (" + track.Label + ")"));
			// Cues are sorted by start time, so the stored cue order does not matter. Tracks with
			// no cues produce no heading at all.
			foreach (var cue in track.Cues.OrderBy(q => q.Start))
			{
				if (string.IsNullOrWhiteSpace(cue.Text))
				{
					continue;
				}
				blocks.Add(new TranscriptBlock(TranscriptBlockKind.Caption,
					(cue.Speaker is { } speaker ? speaker + ": " : string.Empty) + cue.Text.Replace('\n', ' ').Trim()));
			}
		}
	}

	private static void AddQuestion(QuizQuestionObject q, List<TranscriptBlock> blocks, TranscriptContent c)
	{
		blocks.Add(new TranscriptBlock(TranscriptBlockKind.Label, "Question: " + q.Prompt));
		if (!c.IncludeQuizAnswers)
		{
			return;
		}
		var survey = q.IsEffectiveSurvey;
		// A survey has no right answer, so no choice is ever marked correct when the question is a
		// survey.
		string Mark(bool correct) => correct && !survey ? " (correct)" : string.Empty;
		// The typed spec family has its own shapes (a multi-answer template, matching or
		// sequencing pairs, a numeric tolerance, a scale…). Each spec type's output falls through
		// to the shared feedback tail below.
		var spec = q.Spec;
		switch (q.QuestionType)
		{
			// This case has no spec guard. In the cases below, the `when` clause covers the whole
			// `or` pattern, so a typed question whose spec is null falls through to the default
			// choice list.
			case QuestionType.FillIn or QuestionType.ShortAnswer:
				if (q.AcceptedAnswers.Count > 0)
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph,
						"Accepted answers: " + string.Join("; ", q.AcceptedAnswers)));
				}
				break;
			case QuestionType.WordBank when spec is not null:
				blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph, "Text: " + spec.Template));
				break;
			case QuestionType.MatchingDragDrop or QuestionType.MatchingDropDown when spec is not null:
				foreach (var pair in spec.Pairs)
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.BulletItem, pair.Prompt + " → " + pair.Answer));
				}
				break;
			case QuestionType.SequenceDragDrop or QuestionType.SequenceDropDown when spec is not null:
				for (var i = 0; i < spec.Items.Count; i++)
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.BulletItem, (i + 1) + ". " + spec.Items[i].Text));
				}
				break;
			case QuestionType.Likert or QuestionType.Ranking when spec is not null:
				foreach (var item in spec.Items)
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.BulletItem, item.Text));
				}
				if (spec.Scale.Count > 0)
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph, "Scale: " + string.Join(", ", spec.Scale.Select(s => s.Text))));
				}
				break;
			case QuestionType.Numeric when spec is not null:
				blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph, "Correct answer: " + NumericText(spec)));
				break;
			case QuestionType.Hotspot when spec is not null:
				blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph,
					$"Click the correct area of the picture ({spec.Regions.Count(r => r.IsCorrect)} correct of {spec.Regions.Count} areas)."));
				break;
			case QuestionType.FreeformDragDrop when spec is not null:
				foreach (var item in spec.DragItems)
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.BulletItem, item.Text));
				}
				break;
			default:
				// Multiple/true-false, including a typed question with no spec yet:
				// its plain choice list is authored and reads correctly.
				foreach (var choice in q.Choices)
				{
					blocks.Add(new TranscriptBlock(TranscriptBlockKind.BulletItem, choice.Text + Mark(choice.IsCorrect)));
				}
				break;
		}
		// Surveys end here, without correct or incorrect feedback.
		if (survey)
		{
			return;
		}
		// Feedback is part of what the learner reads, whatever the response type.
		if (!string.IsNullOrWhiteSpace(q.CorrectFeedback))
		{
			blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph, "If correct: " + q.CorrectFeedback));
		}
		if (!string.IsNullOrWhiteSpace(q.IncorrectFeedback))
		{
			blocks.Add(new TranscriptBlock(TranscriptBlockKind.Paragraph, "If incorrect: " + q.IncorrectFeedback));
		}
	}

	/// <summary>A numeric answer in words, with the tolerance when there is one.</summary>
	private static string NumericText(QuestionSpec s)
	{
		// Uses an invariant culture so the decimal separator is always a dot. Trailing zeros are
		// dropped and at most four decimals are kept: 2.5000 gives "2.5", and 0.123456 gives
		// "0.1235".
		string N(double v) => v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
		return s.Comparison switch
		{
			NumericComparison.Equal => s.NumberTolerance > 0 ? N(s.NumberValue) + " (within " + N(s.NumberTolerance) + ")" : N(s.NumberValue),
			NumericComparison.NotEqual => "not " + N(s.NumberValue),
			NumericComparison.Between => "from " + N(s.NumberValue) + " to " + N(s.NumberMax),
			NumericComparison.NotBetween => "outside " + N(s.NumberValue) + " to " + N(s.NumberMax),
			NumericComparison.Greater => "more than " + N(s.NumberValue),
			NumericComparison.GreaterOrEqual => N(s.NumberValue) + " or more",
			NumericComparison.Less => "less than " + N(s.NumberValue),
			_ => N(s.NumberValue) + " or less",
		};
	}

	/// <summary>Splits free text into its non-empty lines.</summary>
	private static IEnumerable<string> Lines(string? text) =>
		(text ?? string.Empty).Split(['\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
