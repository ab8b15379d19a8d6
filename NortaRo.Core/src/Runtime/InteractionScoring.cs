using System.Globalization;
using System.Text.RegularExpressions;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Scoring of question answers, mirroring the player's logic.
/// </summary>
public static class InteractionScoring
{
	/// <summary>Synthetic answer meaning "the learner gave a wrong answer".</summary>
	public const string Miss = "~miss";

	/// <summary>
	/// Slack added to every numeric comparison so floating-point rounding does not flip a boundary
	/// result.
	/// </summary>
	private const double Eps = 1e-9;

	private static readonly Regex NumberPattern = new(@"^[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?$");

	public static Evaluation Evaluate(QuizQuestionObject q, QuestionAnswer a)
	{
		var spec = q.Spec;
		var sel = a.Selected;
		var map = a.Map ?? new Dictionary<string, string>();
		switch (q.QuestionType)
		{
			case QuestionType.FillIn:
				{
					var answered = !string.IsNullOrWhiteSpace(a.Text);
					var ok = q.IsCorrect(sel, a.Text);
					return new Evaluation(answered, ok, ok ? 1 : 0);
				}
			case QuestionType.MultipleResponse:
				{
					var good = q.Choices.Where(c => c.IsCorrect).Select(c => c.Id).ToHashSet();
					return SetResult(sel.Count > 0, good, sel);
				}
			case QuestionType.MultipleChoice:
			case QuestionType.TrueFalse:
				{
					var ok = q.IsCorrect(sel, null);
					return new Evaluation(sel.Count > 0, ok, ok ? 1 : 0);
				}
			case QuestionType.PickOneSurvey:
			case QuestionType.PickManySurvey:
				// Surveys record an answer but are never correct and carry no credit.
				return new Evaluation(sel.Count > 0, false, 0);
			case QuestionType.ShortAnswer:
			case QuestionType.Essay:
				return new Evaluation(!string.IsNullOrWhiteSpace(a.Text), false, 0);
			case QuestionType.Ranking:
				return new Evaluation(spec != null && sel.Count > 0, false, 0);
			case QuestionType.Likert:
				{
					// A Likert question counts as answered only when every item has a non-empty
					// rating; one with no items never does.
					var answered = spec?.Items is { Count: > 0 }
						&& spec.Items.All(i => map.TryGetValue(i.Id, out var v) && v.Length > 0);
					return new Evaluation(answered, false, 0);
				}
			case QuestionType.ShortcutKeys:
				return ShortcutKeys.Evaluate(q.AcceptedAnswers, a.Text);
			case QuestionType.LabeledGraphic:
				return LabeledGraphicRules.Evaluate(spec, sel);
			default:
				// The remaining types need a spec; without one they are unanswered and score
				// nothing.
				if (spec == null)
					return new Evaluation(false, false, 0);
				switch (q.QuestionType)
				{
					case QuestionType.MatchingDragDrop:
					case QuestionType.MatchingDropDown:
						{
							var texts = spec.Pairs.ToDictionary(p => p.Id, p => p.Answer);
							// Distractor texts share the lookup with pair answers, so a slot
							// filled with a distractor whose text equals the pair's answer still
							// counts as a hit.
							foreach (var d in spec.Distractors)
								texts[d.Id] = d.Text;
							int hits = spec.Pairs.Count(p =>
								map.TryGetValue(p.Id, out var di) && texts.TryGetValue(di, out var txt) && txt == p.Answer);
							return Ratio(map.Values.Any(v => v.Length > 0), hits, spec.Pairs.Count);
						}
					case QuestionType.SequenceDragDrop:
					case QuestionType.SequenceDropDown:
						{
							int hits = 0;
							for (int i = 0; i < spec.Items.Count; i++)
								if (i < sel.Count && sel[i] == spec.Items[i].Id)
									hits++;
							// a correct order with surplus entries is not correct;
							// its credit is scaled by the longer of both lengths
							var r = Ratio(sel.Count > 0, hits, spec.Items.Count);
							// Any order with a different length is rescaled; an order of the
							// right length keeps its plain hits / items ratio.
							if (sel.Count == spec.Items.Count)
								return r;
							var partial = r;
							partial.Correct = false;
							// With 4 items all in place plus 2 extra entries, credit is 4 / 6 ≈
							// 0.67 instead of 1.
							partial.Fraction = (double)hits / Math.Max(sel.Count, spec.Items.Count);
							return partial;
						}
					case QuestionType.Numeric:
						{
							var answered = !string.IsNullOrWhiteSpace(a.Text);
							bool ok = answered
								&& TryParseNumber(a.Text, out var v)
								&& NumericMatches(spec, v);
							return new Evaluation(answered, ok, ok ? 1 : 0);
						}
					case QuestionType.Hotspot:
						{
							var good = spec!.Regions.Where(r => r.IsCorrect).Select(r => r.Id).ToHashSet();
							return SetResult(sel.Count > 0, good, sel);
						}
					case QuestionType.WordBank:
						{
							var blanks = ParseTemplate(spec!.Template).Where(p => p.IsBlank).ToList();
							var cmp = spec.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
							int hits = 0;
							for (int i = 0; i < blanks.Count; i++)
								if (map.TryGetValue(i.ToString(CultureInfo.InvariantCulture), out var w)
									&& blanks[i].Alternatives.Any(x => string.Equals(x, w.Trim(), cmp)))
									hits++;
							// A map holding only whitespace counts as unanswered, matching the
							// trim applied to each word.
							return Ratio(map.Values.Any(v => v.Trim().Length > 0), hits, blanks.Count);
						}
					case QuestionType.FreeformDragDrop:
						{
							int hits = 0;
							foreach (var item in spec.DragItems)
							{
								map.TryGetValue(item.Id, out var t);
								bool placed = !string.IsNullOrEmpty(t);
								// An item with no target ids scores only when left unplaced; any
								// other item scores only when placed on one of its targets.
								if (item.TargetIds.Count == 0 ? !placed : placed && item.TargetIds.Contains(t))
									hits++;
							}
							return Ratio(map.Values.Any(v => v.Length > 0), hits, spec.DragItems.Count);
						}
					default:
						return new Evaluation(false, false, 0);
				}
		}
	}

	/// <summary>Graded set choice (multiple response, hotspot): closed ⇒ exact; open ⇒ penalised.</summary>
	private static Evaluation SetResult(bool answered, HashSet<string> good, IReadOnlyList<string> sel)
	{
		// Duplicate ids are collapsed first so ticking one option twice can neither count as two
		// hits nor break the exact-set test.
		var selected = sel.Distinct().ToList();
		// An empty correct set is never closed, so a question with no correct option cannot be
		// answered correctly.
		bool closed = good.Count > 0 && good.SetEquals(selected);
		int hits = selected.Count(good.Contains);
		double fraction = good.Count == 0 ? 0 :
			(double)Math.Max(0, hits - (selected.Count - hits)) / good.Count;
		return new Evaluation(answered, closed, closed ? 1 : fraction);
	}

	private static Evaluation Ratio(bool answered, int hits, int total) =>
		new(answered, total > 0 && hits == total, total > 0 ? (double)hits / total : 0);

	/// <summary>Splits a template into plain segments and <c>[[w|alt|alt]]</c> groups.</summary>
	public static IReadOnlyList<TemplatePart> ParseTemplate(string? template)
	{
		var parts = new List<TemplatePart>();
		string t = template ?? string.Empty;
		int i = 0;
		while (i < t.Length)
		{
			int open = t.IndexOf("[[", i, StringComparison.Ordinal);
			int close = open < 0 ? -1 : t.IndexOf("]]", open + 2, StringComparison.Ordinal);
			// An unclosed "[[" leaves the rest of the template as plain text.
			if (open < 0 || close < 0)
			{
				parts.Add(new TemplatePart(t[i..], []));
				break;
			}
			if (open > i)
				parts.Add(new TemplatePart(t[i..open], []));
			var words = t[(open + 2)..close].Split('|')
				.Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
			// An empty or all-separator group like "[[ | ]]" is kept verbatim as plain text, not
			// as a blank.
			if (words.Length == 0)
				parts.Add(new TemplatePart(t[open..(close + 2)], []));
			else
				parts.Add(new TemplatePart(words[0], words));
			i = close + 2;
		}
		return parts;
	}

	/// <summary>The word bank of a word-bank question (blanks + distractors).</summary>
	public static IReadOnlyList<string> WordBankWords(QuestionSpec spec) =>
		ParseTemplate(spec.Template).Where(p => p.IsBlank).Select(p => p.Text)
			.Concat(spec.Distractors.Select(d => d.Text)).ToList();

	/// <summary>Parses a number; accepts a comma as decimal separator.</summary>
	public static bool TryParseNumber(string? text, out double value)
	{
		value = 0;
		string s = (text ?? string.Empty).Trim().Replace(" ", "");
		// A single comma with no dot is read as a decimal separator, so "3,5" becomes 3.5;
		// "1,000.5" or "1,2,3" keep their commas and fail the pattern.
		if (s.Contains(',') && !s.Contains('.') && s.Count(c => c == ',') == 1)
			s = s.Replace(',', '.');
		// The pattern rejects forms such as "Infinity", "NaN", hex or thousands separators that
		// double.TryParse would otherwise accept.
		if (!NumberPattern.IsMatch(s))
			return false;
		return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
			&& double.IsFinite(value);
	}

	/// <summary>Numeric tolerance test; extra conditions combine per <see cref="QuestionSpec.NumericMatch"/>.</summary>
	public static bool NumericMatches(QuestionSpec s, double v)
	{
		bool primary = ConditionMatches(s.Comparison, s.NumberValue, s.NumberMax, s.NumberTolerance, v);
		if (s.ExtraConditions.Count == 0)
			return primary;
		var others = s.ExtraConditions.Select(c =>
			ConditionMatches(c.Comparison, c.Value, c.Max, c.Tolerance, v));
		// With All every condition must hold; otherwise any single one is enough, including the
		// primary one.
		return s.NumericMatch == NumericMatch.All ? primary && others.All(m => m)
			: primary || others.Any(m => m);
	}

	/// <summary>One comparison; <c>between</c>/<c>not-between</c> accept value and max in either order.</summary>
	public static bool ConditionMatches(NumericComparison comparison, double value, double max, double tolerance, double v)
	{
		// Sorting the bounds lets authors enter a range in either order, e.g. value 10 and max 2
		// means 2 to 10.
		double lo = Math.Min(value, max), hi = Math.Max(value, max);
		return comparison switch
		{
			NumericComparison.Equal => Math.Abs(v - value) <= tolerance + Eps,
			NumericComparison.NotEqual => Math.Abs(v - value) > tolerance + Eps,
			NumericComparison.Between => v >= lo - Eps && v <= hi + Eps,
			NumericComparison.NotBetween => v < lo - Eps || v > hi + Eps,
			NumericComparison.Greater => v > value + Eps,
			NumericComparison.GreaterOrEqual => v >= value - Eps,
			NumericComparison.Less => v < value - Eps,
			NumericComparison.LessOrEqual => v <= value + Eps,
			_ => false
		};
	}

	// ---- per-option scoring (ScoreMode.ByChoice) -------------------------

	/// <summary>
	/// Whether a question carries its weight per option (point grid) rather than
	/// as one lump sum. Survey questions and the choice-free types never do.
	/// </summary>
	public static bool ScoresByChoice(QuizQuestionObject q) =>
		q.ScoreMode == ScoreMode.ByChoice && !q.IsEffectiveSurvey && QuestionTypes.UsesChoices(q.QuestionType);

	/// <summary>
	/// The most a question can be worth.
	/// <para>
	/// By points this is simply the question's own weight. By choice it is the
	/// reachable ceiling: every positive-weighted option of a multiple response,
	/// but only the single best option otherwise (options are mutually exclusive
	/// there). A question with <em>no</em> positive option has a ceiling of zero —
	/// it can only cost points, which is a legitimate, if unusual, design.
	/// </para>
	/// </summary>
	public static double MaxPoints(QuizQuestionObject q)
	{
		if (q.IsEffectiveSurvey)
			return 0;
		if (!ScoresByChoice(q))
			return q.Points;
		// The floor keeps a question whose options are all negative at a ceiling of zero rather
		// than below.
		return Math.Max(0,
			q.QuestionType == QuestionType.MultipleResponse
				? q.Choices.Where(c => c.Points > 0).Sum(c => c.Points)
				: q.Choices.Select(c => c.Points).DefaultIfEmpty(0).Max());
	}

	/// <summary>
	/// What a learner has earned for a multiple-response question: the sum of the
	/// ticked options' weights, floored at zero and capped at <see cref="MaxPoints"/>.
	/// </summary>
	/// <remarks>
	/// Only multiple response has this accumulating grid: for one-of-several types
	/// there is one choice, so the choice's weight is the answer.
	/// </remarks>
	public static double ChoicePoints(QuizQuestionObject q, IReadOnlyCollection<string> selected) =>
		Math.Clamp(q.Choices.Where(c => selected.Contains(c.Id)).Sum(c => c.Points), 0, MaxPoints(q));
}
