using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>The pure half of two capabilities: multi-column ANSWER OPTIONS (questions) and paragraph
/// ALIGNMENT (text). Answer columns are 1 to 4; the options flow row-major across the columns, in reading
/// order.</summary>
public static class ViewText
{
    /// <summary>The most answer columns a question may have.</summary>
    public const int MaxAnswerColumns = 4;

    /// <summary>The set the answer-columns control offers.</summary>
    public static int ClampColumns(int columns) => Math.Clamp(columns, 1, 4);

    /// <summary>Whether an object can carry multi-column answer options at all.</summary>
    public static bool HasAnswerColumns(SlideObject o) => o is QuizQuestionObject;

    /// <summary>A question can take answer columns only when its type uses choice options and is not
    /// freeform.</summary>
    public static bool UsesAnswerColumns(QuizQuestionObject q) =>
        QuestionTypes.UsesChoices(q.QuestionType) && !FreeformQuestion.IsFreeform(q);

    /// <summary>Whether paragraph alignment applies to an object — containers, tables and questions lay out
    /// their own text.</summary>
    public static bool CanAlignText(SlideObject o) => !(o is ContainerObject || o is TableObject || o is QuizQuestionObject);

    /// <summary>Given the answer count, how many rows the grid has.</summary>
    public static int Rows(int count, int columns) => count <= 0 ? 0 : (count + ClampColumns(columns) - 1) / ClampColumns(columns);

    // ---- Paragraph alignment ----

    /// <summary>The CSS <c>text-align</c> value for an alignment — null for Default (no declaration).</summary>
    public static string? Css(ParagraphAlign a) => a switch
    {
        ParagraphAlign.Left => "left",
        ParagraphAlign.Center => "center",
        ParagraphAlign.Right => "right",
        ParagraphAlign.Justify => "justify",
        _ => null,
    };

    /// <summary>The model's text alignment for a paragraph alignment — null for Default (no override is
    /// written).</summary>
    public static TextAlign? ToTextAlign(ParagraphAlign a) => a switch
    {
        ParagraphAlign.Left => TextAlign.Left,
        ParagraphAlign.Center => TextAlign.Center,
        ParagraphAlign.Right => TextAlign.Right,
        ParagraphAlign.Justify => TextAlign.Justify,
        _ => null,
    };

    /// <summary>A compact UI label.</summary>
    public static string Describe(ParagraphAlign a) => a == ParagraphAlign.AsTyped ? "As typed" : a.ToString();

    /// <summary>A copy of <paramref name="text"/> with <paramref name="a"/> on every paragraph; the INPUT is
    /// returned UNCHANGED for Default or when every paragraph already has it — a no-op edit must not clone a
    /// model that a command's change path then has to detect as unchanged.</summary>
    public static RichText Apply(RichText text, ParagraphAlign a)
    {
        // Default has no alignment, so it maps to null and leaves the text untouched.
        var align = ToTextAlign(a);
        // The no-op check compares every paragraph, so one paragraph that differs is enough to
        // produce a copy.
        if (align is not { } v || text.Paragraphs.All(p => p.Align == v)) return text;
        // Only the clone is changed, so the caller's text stays as it was.
        var copy = text.Clone();
        foreach (var p in copy.Paragraphs) p.Align = v;
        return copy;
    }
}
