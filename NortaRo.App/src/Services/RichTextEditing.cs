using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Services;

/// <summary>Pure transforms over an object's current rich text, and the command that applies them.</summary>
public static class RichTextEditing
{
    /// <summary>Resolves the selection of a table from its active state - installed by the app, which
    /// knows about the stage's transient table selection.</summary>
    public static Func<TableObject, CellRange?>? TableRange { get; set; }
    /// <summary>
    /// Wraps WithParagraphs so the map helpers below share one place that rebuilds the text from
    /// new paragraphs.
    /// </summary>
    public static RichText With(RichText t, IEnumerable<TextParagraph> paragraphs) => t.WithParagraphs(paragraphs);

    public static RichText MapRuns(RichText t, Func<TextRun, TextRun> f) =>
        With(t, t.Paragraphs.Select(p => p.WithRuns(p.Runs.Select(f).ToList())));

    public static RichText MapParagraphs(RichText t, Func<TextParagraph, TextParagraph> f) =>
        With(t, t.Paragraphs.Select(p => f(p.WithRuns([])).WithRuns(p.Runs.ToList())));

    public static RichText WithAlign(RichText t, TextAlign align) => MapParagraphs(t, p => { p.Align = align; return p; });

    /// <summary>Flows the text into balanced columns (1 = none).</summary>
    public static RichText WithColumns(RichText t, int columns, double? spacing)
    {
        var c = t.Clone();
        // One column or fewer is stored as 0 (no columns); more is capped at 6, so 9 becomes 6.
        c.Columns = columns <= 1 ? 0 : Math.Min(6, columns);
        // Negative spacing is clamped to 0; null keeps the default spacing.
        c.ColumnSpacing = spacing is { } s ? Math.Max(0, s) : null;
        return c;
    }

    /// <summary>Toggles soft-hyphenation when text wraps.</summary>
    public static RichText WithHyphenation(RichText t, bool on) { var c = t.Clone(); c.Hyphenate = on; return c; }

    /// <summary>Toggles arrangement-time size fitting for text overflowing its box.</summary>
    public static RichText WithShrinkOnOverflow(RichText t, bool on) { var c = t.Clone(); c.ShrinkOnOverflow = on; return c; }

    /// <summary>Aligns the text block vertically inside its box.</summary>
    public static RichText WithVerticalAlign(RichText t, VerticalTextAlign v) { var c = t.Clone(); c.VerticalAlign = v; return c; }

    /// <summary>Sets the writing direction.</summary>
    public static RichText WithDirection(RichText t, TextDirection d) { var c = t.Clone(); c.Direction = d; return c; }

    /// <summary>Sets inner padding as a fraction of the box size.</summary>
    public static RichText WithPadding(RichText t, Insets padding) { var c = t.Clone(); c.Padding = padding; return c; }

    /// <summary>The first run's settings, where a caret has none (the next typing should match it).</summary>
    public static TextRun? FirstRun(RichText? t) => t?.Paragraphs.FirstOrDefault()?.Runs.FirstOrDefault();

    /// <summary>The first paragraph, or null for no text.</summary>
    public static TextParagraph? FirstParagraph(RichText? t) => t?.Paragraphs.FirstOrDefault();

    /// <summary>Every run of every paragraph, none for no text.</summary>
    public static IEnumerable<TextRun> Runs(RichText? t) => t?.Paragraphs.SelectMany(p => p.Runs) ?? [];

    /// <summary>The run with the format applied.</summary>
    public static TextRun WithRunFormat(TextRun r, NortaRo.Wpf.Editing.RunFormat f) => f.Apply(r);

    /// <summary>The text a rich-text edit applies to: the object's state text where it has one (stage
    /// and publish editing text per state - otherwise an edit silently changes state 0), else the base
    /// text. <paramref name="state"/> is the rendered state's name, null for the base.</summary>
    public static RichText? TextOf(SlideObject o, string? state) =>
        (state is null ? null : o.FindState(state)?.Text) ?? o.Text;

    /// <summary>Applies a transform to the selected rich text as ONE composite step - the shared
    /// bold/italic/align plumbing of the ribbon controls and the floating mini-bar.</summary>
    public static IModelCommand? Format(IEnumerable<SlideObject> objects, Func<SlideObject, string?> stateFor,
        Func<RichText, RichText> transform, string description)
    {
        var cmds = new List<IModelCommand>();
        // Grid tables format per selected cell, one undo entry for the batch.
        foreach (var table in objects.OfType<TableObject>())
        {
            // With no selection resolver, or a null range, the whole grid is formatted: a 3x4
            // table gives cells (0,0) to (2,3).
            var range = TableRange?.Invoke(table)
                        ?? new CellRange(0, 0, table.Grid.Rows - 1, table.Grid.Columns - 1);
            cmds.Add(TableCommands.FormatText(table, range, transform, description));
        }
        foreach (var o in objects.Where(o => o.SupportsText))
        {
            // A null state means the base text.
            var state = stateFor(o)!;
            // Through the state, so formatting hits the state the artboard shows - and
            // undoes the same way.
            var stateObj = state is null ? null : o.FindState(state);
            // An object with no text yet is formatted from an empty plain text, so a format set
            // before typing still sticks.
            var text = TextOf(o, state) ?? RichText.FromPlain(string.Empty);
            var next = transform(text);
            // The command targets the same place TextOf read from, so redo and undo restore the
            // text that was transformed.
            if (stateObj is not null)
                cmds.Add(new SetPropertyCommand<RichText?>(stateObj, nameof(ObjectState.Text), () => stateObj.Text,
                    v => stateObj.Text = v!, next, description));
            else
                cmds.Add(new SetPropertyCommand<RichText?>(o, nameof(SlideObject.Text), () => o.Text,
                    v => o.Text = v!, next, description));
        }
        // Empty selection yields null (nothing to do); a single command is returned bare, not
        // wrapped.
        return cmds.Count switch { 0 => null, 1 => cmds[0], _ => new CompositeCommand(description, cmds) };
    }
}
