/*
 * Generates a breakdown of score rows for a result slide and installs them as one undoable edit.
 * Build lays out five objects per row: name, score and status text boxes plus Retry and Review
 * buttons, each button with its own click trigger. InsertRows swaps these in for any earlier rows.
 * On fixed-coordinate slides the objects go in as placed. On responsive slides they are regrouped
 * into flow containers.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Commands;

/// <summary>Generated score breakdown rows (AddResultBreakdown): one naming convention over
/// ordinary objects and triggers, so "Remove generated code" deletes them all.</summary>
public static class ResultBreakdownCommands
{
    /// <summary>Name prefix marking every generated object & trigger.</summary>
    public const string RowPrefix = "Score Row";

    /// <summary>Name of the optional flow container wrapping generated rows.</summary>
    public const string ContainerName = "Score Rows";

    /// <summary>
    /// Ordinal prefix match. ContainerName also starts with RowPrefix, so a generated container
    /// counts as a row object and is replaced along with the rows.
    /// </summary>
    public static bool IsRowObject(SlideObject o) => o.Name.StartsWith(RowPrefix, StringComparison.Ordinal);

    /// <summary>
    /// Returns empty lists when the slide has no result scope or no rows. Positions are designed on
    /// a 1280x720 reference and scaled to the slide size.
    /// </summary>
    public static (List<SlideObject> Objects, List<Trigger> Triggers) Build(Project project, Slide slide)
    {
        List<SlideObject> objects = [];
        List<Trigger> triggers = [];
        var scope = slide.ResultScope;
        if (scope is null) return (objects, triggers);
        var rows = ResultBreakdowns.Rows(project, slide);
        if (rows.Count == 0) return (objects, triggers);
        double sx = project.SlideWidth / 1280d;
        // The rows fill the band from 470/720 of the height down to 16 below the bottom edge.
        double top = 470d * project.SlideHeight / 720d;
        double bottom = project.SlideHeight - 16d;
        // Row height is split evenly and clamped to 22..46. On 1280x720 with 3 rows, (704-470)/3 =
        // 78, which gives 46 and a font of 19.32 clamped to 18. With 10 rows, 23.4 gives a font of
        // 9.83, raised to 10.
        double h = Math.Clamp((bottom - top) / rows.Count, 22, 46);
        double font = Math.Clamp(h * 0.42, 10, 18);
        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // The prefix, derived from the scope key, is put before the variable names in the
            // score and status text.
            var prefix = row.Prefix(scope.Key);
            double y = top + i * h;
            // Captures the loop's row, y, h, i and font. Height is h-4 to leave a gap between
            // rows, and only even rows get a background fill.
            TextBoxObject Part(string part, string text, double x, double w, bool bold = false) => new()
            {
                Name = $"{RowPrefix} {row.Label} {part}",
                X = x * sx,
                Y = y,
                Width = w * sx,
                Height = h - 4,
                Fill = i % 2 == 0 ? "#F1F5F9" : null,
                CornerRadius = 4,
                Text = RichText.FromPlain(text, font, bold),
            };
            objects.Add(Part("Name", row.Label, 80, 380, true));
            objects.Add(Part("Score", $"%{prefix}ScorePercent%% (%{prefix}QuestionsCorrect% correct)", 470, 250));
            objects.Add(Part("Status", $"%{prefix}Status%", 730, 170));

            // A row targets either a bank or a tag. For any other kind, both stay null.
            var bankId = row.Kind == ResultBreakdown.ByBank ? row.Id : null;
            var tag = row.Kind == ResultBreakdown.ByTag ? row.Id : null;
            // Incorrect-only retry: re-serving identical known answers would be pointless.
            var retry = ResultBreakdownCommands.RowButton("Score Row " + row.Label + " Retry", "Retry incorrect", 910 * sx, y, 140 * sx, h - 4, font);
            retry.Accessibility.AltText = "Retry incorrect: " + row.Label;
            objects.Add(retry);
            triggers.Add(Trigger.Create(
                new RetryQuizAction { ResultSlideId = slide.Id, BankId = bankId, Tag = tag, IncorrectOnly = true },
                new ClickEvent { ObjectId = retry.Id }));
            var review = RowButton("Score Row " + row.Label + " Review", "Review", 1060 * sx, y, 140 * sx, h - 4, font);
            review.Accessibility.AltText = "Review: " + row.Label;
            objects.Add(review);
            triggers.Add(Trigger.Create(
                new ReviewQuizAction { ResultSlideId = slide.Id, BankId = bankId, Tag = tag },
                new ClickEvent { ObjectId = review.Id }));
        }
        return (objects, triggers);
    }

    /// <summary>
    /// Starts from the template button, then overrides position, size and text so it matches the
    /// row height and font.
    /// </summary>
    private static ButtonObject RowButton(string name, string label, double x, double y, double w, double h, double font)
    {
        var b = ResultSlideTemplate.Button(name, label, x);
        b.Y = y; b.Width = w; b.Height = h;
        b.Text = RichText.FromPlain(label, font, bold: true, color: "#FFFFFF");
        return b;
    }

    public static IModelCommand InsertRows(Project project, Slide slide)
    {
        var (rowObjects, rowTriggers) = Build(project, slide);
        var layer = slide.BaseLayer;
        // Collected before any change, while the old row objects are still in the layer. Only
        // click triggers that target a row object are picked.
        var oldTriggers = layer.Triggers.Where(t => t.Event is ClickEvent click && layer.AllObjects().Any(o => o.Id == click.ObjectId && IsRowObject(o))).ToList();
        var rt = slide.ResponsiveRoot;
        var holder = rt is null ? layer.Objects : rt.Children;
        var oldObjects = holder.Where(IsRowObject).ToList();
        // Returns null, hidden by the null-forgiving operator, when there is nothing to add or
        // remove.
        if (rowObjects.Count == 0 && oldObjects.Count == 0) return null!;
        List<SlideObject> added = [];
        if (rt is null)
        {
            // Fixed-coordinate slides: absolute rects (the original layout).
            added.AddRange(rowObjects);
        }
        else if (rowObjects.Count > 0)
        {
            // Responsive slides: flow them, never switch the parent back to fixed coordinates.
            // A column flow container holding one visual card per row.
            ContainerObject container = new()
            {
                Name = ContainerName,
                Mode = ContainerMode.Flow,
                Direction = LayoutDirection.Column,
                Gap = 6,
                WidthMode = SizeMode.Fill,
                Width = 100,
                HeightMode = SizeMode.Hug,
            };
            // Relies on Build emitting exactly five objects per row in a fixed order: Name, Score,
            // Status, Retry, Review. So index i is always a row's Name part, and its name gives
            // the line's name.
            for (int i = 0; i < rowObjects.Count; i += 5)
            {
                ContainerObject line = new()
                {
                    Name = rowObjects[i].Name.Replace(" Name", " Line", StringComparison.Ordinal),
                    Mode = ContainerMode.Flow,
                    Direction = LayoutDirection.Row,
                    WrapMode = WrapMode.Wrap,
                    Gap = 8,
                    AlignItems = AlignItems.Center,
                    WidthMode = SizeMode.Fill,
                    Width = 100,
                    HeightMode = SizeMode.Hug,
                };
                foreach (var part in rowObjects.Skip(i).Take(5))
                {
                    // Buttons keep their fixed 140-unit scaled size. The text parts fill the line
                    // with width 40 for the name and 25 for score and status.
                    if (part is ButtonObject)
                    {
                        part.WidthMode = SizeMode.Fixed;
                        part.HeightMode = SizeMode.Fixed;
                    }
                    else
                    {
                        part.WidthMode = SizeMode.Fill;
                        part.Width = part.Name.EndsWith(" Name", StringComparison.Ordinal) ? 40 : 25;
                        part.HeightMode = SizeMode.Hug;
                    }
                    line.Children.Add(part);
                }
                container.Children.Add(line);
            }
            added.Add(container);
        }
        // The new objects go where the first old row object was, so their position among the other
        // siblings is kept.
        var oldIndex = oldObjects.Count > 0 ? holder.IndexOf(oldObjects[0]) : -1;
        return new DelegateCommand("Insert Score Rows",
            () =>
            {
                foreach (var o in oldObjects) holder.Remove(o);
                foreach (var t in oldTriggers) layer.Triggers.Remove(t);
                // Clamped because removing the old objects can shrink the list. For [A, R1, R2,
                // B], oldIndex 1 becomes [A, B], and the new objects are inserted at 1.
                int at = oldIndex >= 0 ? Math.Min(oldIndex, holder.Count) : holder.Count;
                foreach (var o in added) holder.Insert(at++, o);
                foreach (var t in rowTriggers) layer.Triggers.Add(t);
            },
            () =>
            {
                // Undo puts the old objects back as one contiguous run at the same index. The same
                // added objects and triggers are reused on every redo.
                foreach (var o in added) holder.Remove(o);
                foreach (var t in rowTriggers) layer.Triggers.Remove(t);
                int at = oldIndex >= 0 ? Math.Min(oldIndex, holder.Count) : holder.Count;
                foreach (var o in oldObjects) holder.Insert(at++, o);
                foreach (var t in oldTriggers) layer.Triggers.Add(t);
            });
    }
}
