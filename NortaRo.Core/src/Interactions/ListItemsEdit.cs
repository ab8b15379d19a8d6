using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>A problem the list's rows have: the row index and what is wrong.</summary>
public sealed record ListItemProblem(int Row, string Message);

/// <summary>
/// The bulk interface's logic: validating a row set, parsing a pasted
/// column, and turning an edited set into one undoable command.
/// </summary>
public static class ListItemsEdit
{
    /// <summary>
    /// What is wrong with these rows (empty texts and case-insensitive
    /// duplicates), in row order. Duplicates flag the later row so the first
    /// occurrence keeps its index.
    /// </summary>
    public static IReadOnlyList<ListItemProblem> Validate(IReadOnlyList<string> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);
        var problems = new List<ListItemProblem>();
        if (rows.Count == 0)
        {
            // Row -1 marks a problem with the whole list rather than any single row.
            problems.Add(new ListItemProblem(-1, "Add at least one item."));
            return problems;
        }
        var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < rows.Count; i++)
        {
            // A null row is treated as empty, and rows are compared trimmed, so " Yes" duplicates
            // "yes".
            string text = rows[i]?.Trim() ?? string.Empty;
            if (text.Length == 0)
            {
                problems.Add(new ListItemProblem(i, $"Item {i + 1} is empty: type a text or delete the row."));
                continue;
            }
            if (seen.TryGetValue(text, out int first))
                problems.Add(new ListItemProblem(i, $"Item {i + 1} \"{text}\" is the same as item {first + 1}."));
            else
                seen[text] = i;
        }
        return problems;
    }

    /// <summary>
    /// A pasted column as rows: split on line breaks, each line cut at its
    /// first tab (a pasted spreadsheet row keeps its first cell), trimmed,
    /// and empties dropped.
    /// </summary>
    public static IReadOnlyList<string> ParseLines(string text) =>
        (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
            .Select(line => line.Split('\t')[0].Trim())
            .Where(line => line.Length > 0).ToList();

    /// <summary>
    /// One undoable command for the edited rows: the new trimmed items and,
    /// when the start index is out of range, a cleared selection.
    /// Null for an unchanged set. <exception cref="ArgumentException">The
    /// rows have a problem found by <see cref="Validate"/>.</exception>
    /// </summary>
    public static IModelCommand? Apply(DropdownObject dropdown, IReadOnlyList<string> rows,
        int startIndex, string description = "Edit List Items")
    {
        ArgumentNullException.ThrowIfNull(dropdown);
        var problems = Validate(rows);
        if (problems is { Count: > 0 })
            throw new ArgumentException(problems[0].Message, nameof(rows));
        var items = rows.Select(r => r.Trim()).ToList();
        // A start index outside the new list resets the selection to -1, so it never points past
        // the items.
        int selected = startIndex >= 0 && startIndex < items.Count ? startIndex : -1;
        var parts = new List<IModelCommand>();
        if (dropdown.SelectedIndex != selected)
            parts.Add(SetPropertyCommand.Create(dropdown, nameof(DropdownObject.SelectedIndex),
                () => dropdown.SelectedIndex, v => dropdown.SelectedIndex = v, selected));
        // The items are compared ordinally, so a change of case alone still counts as an edit.
        if (!dropdown.Items.SequenceEqual(items, StringComparer.Ordinal))
            parts.Add(SetPropertyCommand.Create(dropdown, nameof(DropdownObject.Items),
                () => dropdown.Items, v => dropdown.Items = v, items));
        // Both changes go into one composite command so a single undo reverts them together.
        return parts.Count == 0 ? null : new CompositeCommand(description, parts);
    }

    /// <summary>
    /// A reason when the dropdown carries the live answer of a question whose
    /// choices are edited where the question is (Form View); null when its
    /// items are the dropdown's own content and the bulk interface owns them.
    /// </summary>
    public static string? ReadOnlyReason(Slide? slide, DropdownObject dropdown)
    {
        ArgumentNullException.ThrowIfNull(dropdown);
        var answer = dropdown.AnswerOf;
        // Only matching and sequence choices tied to a native question in this slide are locked;
        // any other dropdown stays editable in bulk.
        if (answer is not { Role: "matchChoice" or "seqChoice" } || slide is null) return null;
        if (!slide.AllObjects().OfType<QuizQuestionObject>().Any(q => q.Id == answer.QuestionId && AnswerObjects.IsNative(q)))
            return null;
        return "This list belongs to the question: edit its choices in the question's Form View.";
    }
}
