using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Publish;

public sealed partial class StoryBuilder
{
    /// <summary>The native word bank interaction: its items and its blank
    /// targets, each carrying the object id found for it in
    /// <paramref name="parts"/>. Targets are identified by their index.</summary>
    private static JsonObject NativeWordBankDrag(IReadOnlyDictionary<string, string> parts, QuestionSpec s)
    {
        var items = new JsonArray();
        foreach (var (id, item) in AnswerObjects.WordItems(s))
        {
            // Each item lists the blank indexes it may be dropped on, as invariant-culture
            // strings. This keeps them equal to the target ids written below.
            var targets = AnswerObjects.BlanksFor(s, item).Select(i => (JsonNode)i.ToString(CultureInfo.InvariantCulture)).ToArray();
            var entry = new JsonObject { ["id"] = id, ["text"] = item, ["targets"] = new JsonArray(targets) };
            // objectId is set only when parts has an object for this item. A missing entry leaves
            // the key out rather than writing null.
            if (lc("wbWord", id, parts) is { } word) entry["objectId"] = word;
            items.Add(entry);
        }

        // The number of blank targets comes from the blanks in the template, not from the items.
        // So a template with three blanks gives targets "0", "1" and "2", labelled "Blank 1" to
        // "Blank 3".
        var blankCount = InteractionScoring.ParseTemplate(s.Template).Count(p => p.IsBlank);
        var blanks = new JsonArray();
        for (var i = 0; i < blankCount; i++)
        {
            var id = i.ToString(CultureInfo.InvariantCulture);
            var slot = new JsonObject { ["id"] = id, ["label"] = "Blank " + (i + 1).ToString(CultureInfo.InvariantCulture) };
            if (lc("wbBlank", id, parts) is { } blank) slot["objectId"] = blank;
            blanks.Add(slot);
        }

        var wordBank = new JsonObject
        {
            ["snap"] = true, ["stack"] = false, ["returnIfIncorrect"] = false,
            ["returnIfOutside"] = true, ["markOnDrop"] = false, ["tiling"] = "stack",
            ["revealOne"] = false,
            ["items"] = items, ["targets"] = blanks, ["objects"] = true,
        };
        if (parts.TryGetValue("wbSentence", out var sentence))
            wordBank["sentenceObjectId"] = sentence;
        return wordBank;
    }

    private static JsonArray TextItems(IEnumerable<QuizChoice> items) =>
        new(items.Select(i => (JsonNode)new JsonObject { ["id"] = i.Id, ["text"] = i.Text }).ToArray());

    private JsonObject BuildDraw(DrawSettings d)
    {
        // Copied to a list so the filter step can add to it without changing the draw's own list.
        var excluded = d.ExcludedQuestionIds.ToList();
        // With a filter, every unlocked question that doesn't match it is excluded too.
        if (d.HasFilter)
        {
            var bank = _project.Banks.FirstOrDefault(b => b.Id == d.BankId);
            // An unknown bank id adds nothing, so only the explicitly excluded ids are written.
            if (bank is not null)
                excluded.AddRange(bank.AllQuestions()
                    .Where(q => !d.LockedQuestionIds.Contains(q.Id) && !d.Matches(q) && !excluded.Contains(q.Id))
                    .Select(q => q.Id));
        }
        return new JsonObject
        {
            ["bankId"] = d.BankId,
            ["count"] = d.Count,
            ["shuffle"] = d.Shuffle,
            ["excludeAlreadyDrawn"] = d.ExcludeAlreadyDrawn,
            ["x"] = R(d.QuestionX),
            ["y"] = R(d.QuestionY),
            ["locked"] = Ids(d.LockedQuestionIds),
            ["excluded"] = Ids(excluded),
        };
    }

    /// <summary>The question banks that the given slides draw from.</summary>
    private JsonArray BuildBanks(IEnumerable<Slide> slides)
    {
        // Ordinal set of the bank ids that slides actually draw from. Banks that no slide draws
        // from are left out of the output.
        var used = slides.Where(s => s.Draw?.BankId is not null).Select(s => s.Draw.BankId)
            .ToHashSet(StringComparer.Ordinal);
        var array = new JsonArray();
        foreach (var bank in _project.Banks.Where(b => used.Contains(b.Id)))
        {
            var entries = new JsonArray();
            // Standalone questions first, then the bank's question slides.
            foreach (var q in bank.Questions) entries.Add(BuildObject(q, false));
            foreach (var slide in bank.Slides)
            {
                var q = QuestionBank.QuestionOf(slide);
                // Bank slides that hold no question are skipped.
                if (q is null) continue;
                var j = BuildObject(q, false);
                // Bank question slides carry their whole slide, built in BankScene, beside the
                // question data.
                j["slide"] = BuildSlide(slide, BankScene);
                entries.Add(j);
            }
            array.Add(new JsonObject
            {
                ["id"] = bank.Id,
                ["name"] = bank.Name,
                ["key"] = BuiltInVariables.BankKey(bank.Name),
                ["questions"] = entries,
            });
        }

        return array;
    }

    /// <summary>True if a result slide calculates or breaks down by tag, or a
    /// trigger retries or reviews by tag. Worked out once.</summary>
    private bool TagsNeeded
    {
        get
        {
            // Computed on first read and cached in _tagsNeeded, so later reads skip the scan of
            // every slide and trigger. The cache is never reset, so project changes after the
            // first read are not seen here.
            _tagsNeeded ??= _project.AllSlides().Any(s =>
                s.ResultScope is { Calculates: ResultCalculation.Tags } or { Breakdown: ResultBreakdown.ByTag }
                || s.AllLayers().SelectMany(l => l.Triggers).Any(t =>
                       t.Action is RetryQuizAction { Tag: not null } or ReviewQuizAction { Tag: not null }));
            return _tagsNeeded.Value;
        }
    }

    /// <summary>A question's authored tags, for the ones that act on tags.
    /// Written only where something reads them.</summary>
    private void AddQuestionTags(JsonObject j, QuizQuestionObject q)
    {
        // Tags are written only when some result slide or trigger acts on tags. Without that, the
        // output stays as it was for courses that never use tags.
        if (!TagsNeeded) return;
        var tags = QuestionTags.Parse(q.Tags);
        if (tags.Count > 0) j["tags"] = new JsonArray(tags.Select(t => (JsonNode)JsonValue.Create(t)!).ToArray());
    }

    /// <summary>The banks or tags a result slide counts, and the rows it breaks
    /// down by with the variables they read. The rows key is omitted when there
    /// are none.</summary>
    private void AddResultBreakdown(JsonObject rj, Slide resultSlide)
    {
        var sc = resultSlide.ResultScope!;
        if (sc.Calculates == ResultCalculation.Banks)
            rj["banks"] = new JsonArray((sc.BankIds ?? Array.Empty<string>()).Select(b => (JsonNode)JsonValue.Create(b)!).ToArray());
        if (sc.Calculates == ResultCalculation.Tags)
            rj["tags"] = new JsonArray((sc.Tags ?? Array.Empty<string>()).Select(t => (JsonNode)JsonValue.Create(t)!).ToArray());
        var rows = ResultBreakdowns.Rows(_project, resultSlide);
        if (rows.Count == 0) return;
        // Rows are written only when there are any, as the summary says. The banks and tags lists
        // above are written even when empty, using an empty array for null.
        rj["rows"] = new JsonArray(rows.Select(r => (JsonNode)new JsonObject
        {
            // Any row kind other than Banks is written as "tag".
            ["kind"] = r.Kind == ResultBreakdown.ByBank ? "bank" : "tag",
            ["id"] = r.Id,
            ["key"] = r.Key,
            ["label"] = r.Label,
            ["var"] = r.Prefix(sc.Key),
        }).ToArray());
    }

    /// <summary>True if any slide overrides the defaults, which is what decides
    /// whether story.json carries the master switches at all.</summary>
    private bool AnySlideOptions => _project.AllSlides().Any(s => s.PlayerOptions is not null);

    /// <summary>True if any slide pins resources on.</summary>
    private bool SlidesNeedResources => _project.AllSlides()
        .Any(s => s.PlayerOptions is { Resources: OptionOverride.On });

    /// <summary>The course-wide switches. Swipe and resources are always
    /// written; the others only where some slide's options turn them on.</summary>
    private void AddSlideFeatureConfig(JsonObject player)
    {
        // The course options are resolved over the defaults, so swipe and resources always get a
        // concrete value.
        var course = SlidePlayerOptions.Default.Resolve(_project.Player);
        player["swipe"] = course.Swipe;
        player["showResources"] = course.Resources;

        // When no slide overrides anything, the optional switches are never written.
        if (!AnySlideOptions) return;

        if (Any(f => f.Menu)) player["showSidebarMenu"] = true;
        if (Any(f => f.Seekbar)) player["showSeekbar"] = true;
        if (Any(f => f.Title)) player["showTitle"] = true;
        // One switch covers both buttons: it is set if any slide turns on either previous or next.
        if (Any(f => f.Prev || f.Next)) player["showPrevNext"] = true;
    }

    /// <summary>One slide's own resolved switches. Null when nothing overrides:
    /// a course that uses none of it writes the exact story it always did.</summary>
    private JsonObject? BuildSlideUi(Slide slide)
    {
        // Null whenever no slide has options, matching AddSlideFeatureConfig. A slide with no
        // options of its own still gets the defaults resolved against the course once any slide
        // overrides.
        if (!AnySlideOptions) return null;

        var f = (slide.PlayerOptions ?? SlidePlayerOptions.Default).Resolve(_project.Player);
        var ui = new JsonObject();
        foreach (var (key, get) in SlideFeatures) ui[key] = get(f);
        return ui;
    }

    private JsonObject BuildTable(TableObject t)
    {
        var style = TableStyles.Resolve(TableStyles.Get(t.StyleId), _project.Theme);
        var g = t.Grid;
        var rows = new JsonArray();
        for (var r = 0; r < g.Rows; r++)
        {
            var cells = new JsonArray();
            for (var c = 0; c < g.Columns; c++)
            {
                var cell = g[r, c];
                // A covered cell is part of another cell's span and is left out. A row can
                // therefore hold fewer cells than Columns, and the player places cells using
                // colspan and rowspan.
                if (cell.Covered) continue;
                var j = new JsonObject();
                // A span of 1 is implied by leaving the key out.
                if (cell.ColSpan > 1) j["colspan"] = cell.ColSpan;
                if (cell.RowSpan > 1) j["rowspan"] = cell.RowSpan;
                Set(j, "fill", FillJson(TableStyles.CellFill(t, style, r, c), $"table '{t.Name}' cell fill"));
                j["align"] = E(cell.HAlign);
                j["valign"] = E(cell.VAlign);
                var content = TableText.ForDisplay(cell, TableStyles.CellTextColor(t, style, r), TableStyles.CellBold(t, r, c));
                // A cell with no plain text gets no text key.
                if (content.PlainText.Length > 0) j["text"] = BuildText(content);
                var borders = new JsonObject();
                // Edges in top, right, bottom, left order, written under the keys t, r, b and l.
                foreach (var edge in "TRBL")
                {
                    var b = TableStyles.EdgeBorder(t, style, r, c, edge);
                    // A zero-width edge is written as an explicit null, so all four keys are
                    // always present. A border with no color of its own falls back to the style's
                    // border color.
                    borders[edge.ToString().ToLowerInvariant()] = b.Width > 0
                        ? new JsonObject { ["color"] = b.Color ?? style.Border, ["width"] = R(b.Width) }
                        : null;
                }
                j["borders"] = borders;
                cells.Add(j);
            }
            rows.Add(new JsonObject { ["height"] = R(g.RowHeights[r]), ["cells"] = cells });
        }
        return new JsonObject
        {
            ["headerRow"] = t.HeaderRow,
            ["bandedRows"] = t.BandedRows,
            ["firstColumn"] = t.FirstColumn,
            ["totalRow"] = t.TotalRow,
            ["lastColumn"] = t.LastColumn,
            ["bandedColumns"] = t.BandedColumns,
            ["columns"] = new JsonArray(g.ColumnWidths.Select(w => (JsonNode)JsonValue.Create(R(w))!).ToArray()),
            ["rows"] = rows,
        };
    }

    static bool IsNumberedList(ListStyle s) => s is ListStyle.Number or ListStyle.LowerAlpha
        or ListStyle.UpperAlpha or ListStyle.LowerRoman or ListStyle.UpperRoman;
}
