/*
 * Estimates the pixel height of a quiz question's answer area from measured text, so space can be
 * reserved to match the rendered HTML. AnswerGroupHeight adds outer padding, an optional prompt,
 * an answer block chosen by question type, and a minimum feedback strip. The answer block is one
 * of: native answer objects, matching rows, a hotspot image, zero for freeform, or a choice grid.
 * Every size scales from BaseFontSize by one font factor. Text is measured by the caller's
 * IQuizTextMetrics. AltRow lays out wrapping label/select pairs and serves both NativeAltHeight
 * and FreeformAltRow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Layout;

/// <summary>Layout metrics mirroring the rendered HTML quiz, used to estimate answer heights.</summary>
public static class QuizMetrics
{
    /// <summary>
    /// Constants are pixels, except the Em ones, which are multiplied by the scaled font size, and
    /// the Basis ones, which are fractions of a width.
    /// </summary>
    public const double BaseFontSize = 18;
    public const double LineHeightFactor = 1.4;
    public const double Padding = 16;
    public const double PromptScale = 1.1;
    public const double PromptGap = 12;
    public const double ChoiceGap = 8;
    public const double ChoicePaddingY = 10;
    public const double ChoicePaddingX = 12;
    public const double ChoiceBorder = 1;
    public const double ChoiceMarkGap = 10;
    public const double ChoiceMarkSize = 15.333;
    public const double FeedbackGap = 12;
    public const double FeedbackMinEm = 1.4;
    public const double MatchRowGap = 8;
    public const double MatchRowPaddingY = 6;
    public const double MatchRowPaddingX = 8;
    public const double MatchColumnGap = 12;
    public const double MatchSlotMinEm = 2.2;
    public const double MatchSelectExtra = 22.8;
    public const double MatchPromptBasis = 0.4;
    public const double MatchSlotBasis = 0.5;
    public const double ChipPaddingY = 6;
    public const double ChipPaddingX = 12;
    public const double ChipBorder = 1;
    public const double ChipGap = 8;
    public const double PoolMarginTop = 12;
    public const double PoolPadding = 8;
    public const double PoolBorder = 1;
    public const double PoolMinEm = 2.4;
    public const double HotspotBlankHeight = 260;
    public const double AltMarginTop = 12;
    public const double AltRowGap = 8;
    public const double AltColumnGap = 16;
    public const double AltLabelGap = 6;
    public const double SelectPaddingX = 8;
    public const double SelectPaddingY = 6;
    public const double SelectBorder = 1;
    public const double SelectArrow = 20;
    /// <summary>
    /// NotPlaced is always one of the measured select options, so the shared select width fits it.
    /// </summary>
    public const string NotPlaced = "Not placed";

    /// <summary>One label/select entry in the mirrored answer-objects layout.</summary>
    public readonly record struct AltEntry(double X, double Y, double LabelWidth, double SelectWidth, double Height);

    /// <summary>Lay freeform drag items and drop targets out inline, the way
    /// they sit in the rendered quiz.</summary>
    public static (IReadOnlyList<AltEntry> Entries, double Height) FreeformAltRow(
        QuestionSpec s, double inner, IQuizTextMetrics text, double fontScale = 1)
    {
        // Drag item texts become the labels and drop target labels become the select options.
        return AltRow(
            s.DragItems.Select(d => d.Text).ToList(),
            s.DropTargets.Select(t => t.Label),
            inner, text, fontScale);
    }

    /// <summary>Generic inline label/select grid: the widest option fixes one
    /// shared select width, and entries that don't fit wrap to the next row.</summary>
    public static (IReadOnlyList<AltEntry> Entries, double Height) AltRow(
        IReadOnlyList<string> items, IEnumerable<string> targets,
        double inner, IQuizTextMetrics text, double fontScale = 1)
    {
        double fontSize = BaseFontSize * fontScale;
        // Prepending NotPlaced keeps the sequence non-empty, so Max always has a value even with
        // no targets.
        var allTargets = new[] { NotPlaced }.Concat(targets);
        double widest = allTargets.Max(o => text.MeasureWidth(o, fontSize, false));
        // Example: a widest option of 100 gives 100 + 16 + 2 + 20 = 138, capped at the inner
        // width.
        double selectWidth = Math.Min(inner, widest + 2 * SelectPaddingX + 2 * SelectBorder + SelectArrow);
        // At font size 18 the row height is 25.2 + 12 + 2 = 39.2.
        double rowHeight = Math.Max(
            LineHeight(fontSize),
            LineHeight(fontSize) + 2 * SelectPaddingY + 2 * SelectBorder);
        var entries = new List<AltEntry>();
        double x = 0, y = 0;
        foreach (var item in items)
        {
            // The label shrinks so that label, gap and select fit on one line; if the select alone
            // fills the width, the label gets 0.
            double labelWidth = Math.Min(text.MeasureWidth(item, fontSize, false), Math.Max(0, inner - AltLabelGap - selectWidth));
            double itemWidth = labelWidth + AltLabelGap + selectWidth;
            // An entry wraps only when it is not at the start of a row, so an overlong entry still
            // sits alone on its row. Example: inner 500, x 300 and item width 200 give 300 + 16 +
            // 200 > 500, so it wraps.
            if (entries.Count > 0 && x > 0 && x + AltColumnGap + itemWidth > inner)
            {
                x = 0;
                y += rowHeight + AltRowGap;
            }
            else if (entries.Count > 0)
            {
                x += AltColumnGap;
            }
            entries.Add(new AltEntry(x, y, labelWidth, selectWidth, rowHeight));
            x += itemWidth;
        }
        // With no items the height is 0 rather than one empty row.
        double height = entries.Count == 0 ? 0 : y + rowHeight;
        return (entries, height);
    }

    public static double LineHeight(double fontSize) => fontSize * LineHeightFactor;

    /// <summary>The kinds whose answer height this class can estimate.</summary>
    public static bool Supports(QuizQuestionObject q) =>
        QuestionTypes.UsesChoices(q.QuestionType)
        || AnswerObjects.IsNative(q)
        || q.QuestionType is QuestionType.MatchingDragDrop or QuestionType.MatchingDropDown or QuestionType.Hotspot;

    /// <summary>Visual height of an answer group, mirroring the HTML layout.
    /// <paramref name="imageSize"/> supplies intrinsic pixel dimensions
    /// (width, height) for an asset id, for hotspot image height.</summary>
    public static double AnswerGroupHeight(
        QuizQuestionObject q, double width, IQuizTextMetrics text,
        double fontScale = 1, Func<string, (double, double)?>? imageSize = null,
        int columns = 1)
    {
        double f = BaseFontSize * fontScale;
        // The inner width is clamped at 0 so narrow boxes never yield negative widths.
        double inner = Math.Max(0, width - 2 * Padding);
        double h = 2 * Padding;
        // The prompt is measured only when it is not rendered in a separate prompt box and is
        // non-empty. It uses 1.1× the font, for example 19.8 at scale 1.
        if (q.PromptBoxId == null && q.Prompt.Length > 0)
        {
            double pf = f * PromptScale;
            h += text.MeasureHeight(q.Prompt, pf, LineHeight(pf), true, inner) + PromptGap;
        }
        // Arm order matters: native answer objects are tested first, so native matching and
        // sequence questions take NativeAltHeight. Object hotspots and freeform questions add
        // nothing.
        h += q.QuestionType switch
        {
            _ when AnswerObjects.IsNative(q) => NativeAltHeight(q, inner, text, fontScale),
            QuestionType.MatchingDragDrop => MatchingHeight(q, inner, f, text, drag: true),
            QuestionType.MatchingDropDown => MatchingHeight(q, inner, f, text, drag: false),
            QuestionType.Hotspot => FreeformQuestion.IsObjectHotspot(q) ? 0 : HotspotHeight(q, inner, imageSize),
            _ when FreeformQuestion.IsFreeform(q) => 0,
            _ => ChoicesHeight(q, inner, f, text, columns),
        };
        // Space for feedback is always reserved: at scale 1 that is 12 + 25.2 = 37.2.
        return h + FeedbackGap + FeedbackMinEm * f;
    }

    /// <summary>The accessible mirror the native answer object renders.</summary>
    private static double NativeAltHeight(QuizQuestionObject q, double inner, IQuizTextMetrics text, double fontScale)
    {
        // Matching uses option texts as labels and pair prompts as options. Sequences use item
        // texts against positions "1" to "n", formatted with the invariant culture.
        if (q.Spec is not { } spec) return 0;
        (List<string> items, List<string> targets) = q.QuestionType switch
        {
            QuestionType.MatchingDragDrop or QuestionType.MatchingDropDown => (
                AnswerObjects.MatchOptions(spec).Select(o => o.Item2).ToList(),
                spec.Pairs.Select(p => p.Prompt).ToList()),
            QuestionType.SequenceDragDrop or QuestionType.SequenceDropDown => (
                spec.Items.Select(i => i.Text).ToList(),
                spec.Items.Select((_, i) => (i + 1).ToString(CultureInfo.InvariantCulture)).ToList()),
            _ => (new List<string>(), new List<string>()),
        };
        // An empty item list adds neither the margin nor a row.
        if (items.Count == 0) return 0;
        return AltMarginTop + AltRow(items, targets, inner, text, fontScale).Height;
    }

    /// <summary>Height the answer choices take: one row per group of
    /// <c>columns</c> choices, each group as tall as its tallest label, plus a
    /// gap between rows.</summary>
    private static double ChoicesHeight(QuizQuestionObject q, double inner, double f, IQuizTextMetrics text, int columns)
    {
        int n = ViewText.ClampColumns(columns);
        // Example: inner 600 with 2 columns gives (600 − 8) / 2 = 296 per item, and 296 − 2 − 24 −
        // 15.333 − 10 = 244.667 for text.
        double itemWidth = Math.Max(0, (inner - ChoiceGap * (n - 1)) / n);
        double textWidth = Math.Max(0,
            itemWidth - 2 * ChoiceBorder - 2 * ChoicePaddingX - ChoiceMarkSize - ChoiceMarkGap);
        double h = 0;
        int rows = ViewText.Rows(q.Choices.Count, n);
        for (int r = 0; r < rows; r++)
        {
            // Each row is as tall as its tallest choice, but at least the mark size, plus 20 and
            // the two borders.
            h += q.Choices.Skip(r * n).Take(n).Max(c =>
                Math.Max(text.MeasureHeight(c.Text, f, LineHeight(f), false, textWidth), ChoiceMarkSize))
                + SelectArrow + 2 * ChoiceBorder;
        }
        // Gaps fall only between rows.
        return h + ChoiceGap * Math.Max(0, rows - 1);
    }

    /// <summary>The answer columns a question renders with, resolved and clamped.</summary>
    public static int ColumnsFor(QuizQuestionObject q, ResolvedProps props) =>
        ViewText.UsesAnswerColumns(q) ? ViewText.ClampColumns(props.AnswerColumns) : 1;

    private static double MatchingHeight(QuizQuestionObject q, double inner, double f, IQuizTextMetrics text, bool drag)
    {
        var pairs = q.Spec?.Pairs ?? [];
        // The width excludes 8 px of padding and a border on each side.
        double baseW = Math.Max(0, inner - 2 * 8 - 2 * ChoiceBorder);
        double gap = 12;
        double overflow = 0.9 * baseW;
        // Example: baseW 500 gives flex (500 − 12 − 450) / 2 = 19 and a prompt width of 0.4 × 500
        // + 19 = 219.
        double flex = (baseW - gap - overflow) / 2;
        double promptWidth = Math.Max(0, MatchPromptBasis * baseW + flex);
        double slotForm = MatchSlotMinEm * f;
        // Dropdown slots need at least a line plus 22.8, which is 48 at scale 1 against the 39.6
        // minimum.
        if (!drag) slotForm = Math.Max(slotForm, LineHeight(f) + MatchSelectExtra);

        double total = 0;
        // Each pair row is the taller of its wrapped prompt and its slot, plus row padding and
        // borders.
        foreach (var p in pairs)
            total += Math.Max(text.MeasureHeight(p.Prompt, f, LineHeight(f), false, promptWidth), slotForm)
                + 2 * MatchRowPaddingY + 2 * ChoiceBorder;
        total += MatchRowGap * Math.Max(0, pairs.Count - 1);
        // Dropdown matching has no chip pool, so it ends after the rows.
        if (!drag) return total;

        // The pool holds one chip per pair answer plus one per distractor.
        var answers = pairs.Select(p => p.Answer).Concat((q.Spec?.Distractors ?? []).Select(d => d.Text)).ToList();
        double poolWidth = Math.Max(0, inner - 2 * PoolPadding - 2 * PoolBorder);
        int rows = 0;
        double rowW = 0;
        foreach (var ans in answers)
        {
            double cw = text.MeasureWidth(ans, f, false) + 2 * ChipPaddingX + 2 * ChipBorder;
            // Chips wrap greedily; the first chip always opens a row, and a chip wider than the
            // pool still takes a row of its own.
            if (rows == 0 || (rowW > 0 && rowW + ChipGap + cw > poolWidth)) { rows++; rowW = cw; }
            else rowW += ChipGap + cw;
        }
        double ch = LineHeight(f) + 2 * ChipPaddingY + 2 * ChipBorder;
        double poolContent = rows == 0 ? 0 : rows * ch + (rows - 1) * ChipGap;
        double poolTotal = poolContent + 2 * PoolPadding + 2 * PoolBorder;
        // The pool is at least 2.4 em tall even when empty.
        return total + PoolMarginTop + Math.Max(PoolMinEm * f, poolTotal);
    }

    private static double HotspotHeight(QuizQuestionObject q, double inner, Func<string, (double, double)?>? imageSize)
    {
        var id = q.Spec?.ImageAssetId;
        if (id != null && imageSize != null)
        {
            var dim = imageSize(id);
            // The image is scaled down to the inner width with its aspect ratio kept: 800×400 in
            // 600 gives 600 × 400 / 800 = 300. A missing id, lookup or positive width falls back
            // to 260.
            if (dim is { Item1: > 0 } d) return Math.Min(d.Item1, inner) * d.Item2 / d.Item1;
        }
        return HotspotBlankHeight;
    }
}
