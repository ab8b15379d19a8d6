using System.Linq;
using System.Text.RegularExpressions;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>
/// The simulation's steps — one slide a step in each mode — read back for review
/// and applied afterwards: <b>reorder</b>, <b>re-caption</b> and <b>delete</b>.
/// A step is matched by its name, carried on its slide's
/// <see cref="SimulationTag.Step"/>, never by its place, so a reorder is
/// recognised as such rather than as a delete and an add.
/// </summary>
public static partial class SimulationSteps
{
    private static readonly SimulationMode[] Modes =
        { SimulationMode.ShowMe, SimulationMode.TryMe, SimulationMode.TestMe };

    /// <summary>
    /// One mode's slides in the group, in their current order — at most one to a step.
    /// </summary>
    public static IReadOnlyList<Slide> ModeSlides(Project project, string group, SimulationMode mode) =>
        project.AllSlides()
               .Where(s => s.Simulation is { } t && t.Group == group && t.Mode == mode)
               .DistinctBy(s => s.Simulation.Step, StringComparer.Ordinal)
               .ToList();

    /// <summary>
    /// The line a step says while it shows: the text of its Caption shape —
    /// or, where there is none, its notes, or failing both the alt text of its
    /// first hotspot or text entry.
    /// </summary>
    public static string CaptionOf(Slide slide) =>
        slide.AllObjects().OfType<ShapeObject>().FirstOrDefault(o => o.Name == "Caption" && o.Text is not null)
            is { } caption ? caption.Text!.PlainText.Trim()
        : !string.IsNullOrWhiteSpace(slide.Notes) ? slide.Notes.Trim()
        : slide.AllObjects().FirstOrDefault(o => o is HotspotObject or TextEntryObject)?
               .Accessibility.AltText?.Trim() ?? string.Empty;

    /// <summary>
    /// The group's current steps, in order and by name, ready to review or record:
    /// the steps of the given slide's mode come first, then any that only the other
    /// modes hold; each step is drawn from the first slide found for it.
    /// </summary>
    public static IReadOnlyList<StepDraft> Drafts(Project project, Slide from, Func<string, string?> picturePath)
    {
        // A slide outside any simulation has no group to read from, so no drafts are returned.
        if (from.Simulation is not { } tag) return Array.Empty<StepDraft>();
        // The slide's own mode comes first, so its slides decide the order and the drafts'
        // content. Steps that only other modes hold are added after it.
        var modes = new[] { tag.Mode }.Concat(Modes.Where(m => m != tag.Mode));
        var first = new Dictionary<string, Slide>(StringComparer.Ordinal);
        var order = new List<string>();
        foreach (var mode in modes)
            foreach (var slide in ModeSlides(project, tag.Group, mode))
                if (first.TryAdd(slide.Simulation!.Step, slide)) order.Add(slide.Simulation.Step);
        var drafts = new List<StepDraft>();
        drafts.AddRange(order.Select(k =>
        {
            var slide = first[k];
            var tag = slide.Simulation!;
            // A base-layer image named Screenshot is preferred. Otherwise the first image anywhere
            // on the slide is used, and with no image the path is empty.
            var shot = slide.BaseLayer.Objects.OfType<ImageObject>()
                               .FirstOrDefault(o => o.Name == "Screenshot")
                       ?? slide.AllObjects().OfType<ImageObject>().FirstOrDefault();
            return new StepDraft(shot?.AssetId is { } id ? picturePath(id) ?? string.Empty : string.Empty,
                                 tag.ClickX, tag.ClickY, CaptionOf(slide), tag.TypedText, k);
        }));
        return drafts.AsReadOnly();
    }

    /// <summary>
    /// Applies a reviewed step list: deletes the steps it dropped across the three
    /// modes, reorders the rest to its order, carries a changed caption to every
    /// slide of its step, and renumbers the slides' names and screenshot alt text —
    /// all as undoable commands. Returns the counts.
    /// </summary>
    public static SimulationEditResult Apply(Project project, string group, IReadOnlyList<StepDraft> original,
                                             IReadOnlyList<StepDraft> reviewed,
                                             Action<IModelCommand> run)
    {
        // Only ids that came from the original read-back count. A reviewed draft with no id or an
        // unknown id is ignored, so a review cannot add steps.
        var known = original.Where(d => d.Id is not null).DistinctBy(d => d.Id!, StringComparer.Ordinal)
                            .ToDictionary(d => d.Id!, StringComparer.Ordinal);
        // wanted keeps the reviewed order with duplicates removed. A known step missing from it is
        // deleted in every mode.
        var wanted = reviewed.Where(d => d.Id is not null && known.ContainsKey(d.Id)).Select(d => d.Id!)
                             .Distinct(StringComparer.Ordinal).ToList();
        var keep = wanted.ToHashSet(StringComparer.Ordinal);
        int removed = 0, moved = 0, captioned = 0;
        foreach (var m in Modes)
            foreach (var slide in ModeSlides(project, group, m).Where(s => s.Simulation is not null
                                                                           && !keep.Contains(s.Simulation.Step)))
            { run(IntegrityCommands.DeleteSlide(project, slide)); removed++; }
        foreach (var mode in Modes)
        {
            var current = ModeSlides(project, group, mode).ToList();
            var targeted = wanted.Where(k => current.Any(s => s.Simulation!.Step == k)).ToList();
            // Slides that share a step are put in the reviewed order. Steps absent from this mode
            // are skipped, so k runs over this mode's own slides. After deletion every remaining
            // step is in wanted, so current and targeted hold the same steps.
            for (var k = 0; k < targeted.Count; k++)
            {
                // Positions before k already hold their targets, so a slide that is out of place
                // can only be found after k.
                if (current[k].Simulation!.Step == targeted[k]) continue;
                // FindIndex starts at k + 1 because the slide that belongs at k lies further on.
                // Each swap puts one step in place, like a selection sort, and adds two to the
                // move count.
                var j = current.FindIndex(k + 1, s => s.Simulation!.Step == targeted[k]);
                Swap(project, current[k], current[j], run);
                (current[k], current[j]) = (current[j], current[k]);
                moved += 2;
            }
        }
        foreach (var d in reviewed.Where(d => d.Id is not null && keep.Contains(d.Id)).DistinctBy(d => d.Id!, StringComparer.Ordinal))
        {
            var (old, now) = (known[d.Id!].Caption.Trim(), d.Caption.Trim());
            // An empty caption on either side is skipped. A blank edit does not wipe text, and an
            // empty old caption cannot match every empty field.
            if (now.Length == 0 || old.Length == 0 || string.Equals(old, now, StringComparison.Ordinal)) continue;
            // The slides are listed first with ToList, so the project is not enumerated while
            // commands change it.
            foreach (var slide in project.AllSlides().Where(s => s.Simulation is { } t
                                                                 && t.Group == group && t.Step == d.Id).ToList())
                Recaption(slide, old, now, run);
            captioned++;
        }
        // The steps' own numbering — the screen reader announces "step 2 of N",
        // and a reorder moves what stands where — is rebuilt in the new order.
        foreach (var m in Modes)
        {
            var slides = ModeSlides(project, group, m);
            var mode = SimulationBuilder.ModeName(m);
            for (var k = 0; k < slides.Count; k++)
            {
                var slide = slides[k];
                // Only names that still follow the generated "<mode> <n>" pattern are renumbered.
                // A slide the author renamed keeps its name.
                if (NumberedName().IsMatch(slide.Name) && slide.Name.StartsWith(mode + " ", StringComparison.Ordinal)
                    && slide.Name != $"{mode} {k + 1}")
                    run(SetPropertyCommand.Create(slide, "Name", $"{mode} {k + 1}", "Rename Slide"));
                var alt = $"Screenshot, step {k + 1} of {slides.Count}";
                // The same rule applies to alt text: only text matching the generated screenshot
                // pattern is rewritten, so hand-written alt text stays.
                foreach (var image in slide.AllObjects().OfType<ImageObject>()
                                          .Where(o => o.Accessibility.AltText is { } a
                                                      && ScreenshotAlt().IsMatch(a) && a != alt))
                    run(SetPropertyCommand.Create(image.Accessibility, "AltText", alt, "Alt Text"));
            }
        }
        // The fourth count is always zero here.
        return new(removed, moved, captioned, 0);
    }

    private static void Swap(Project project, Slide a, Slide b, Action<IModelCommand> run)
    {
        var sa = project.FindSceneOf(a)!; var sb = project.FindSceneOf(b)!;
        var ia = sa.Slides.IndexOf(a); var ib = sb.Slides.IndexOf(b);
        if (sa == sb)
        {
            // Within one scene the later slide moves first, to the lower index, which pushes the
            // earlier slide down one place. That slide then moves to the higher index. For slides
            // at 2 and 5: the slide at 5 goes to 2, the old slide at 2 is now at 3 and goes to 5,
            // and the slides at 3 and 4 end up back at 3 and 4.
            var (lo, hi) = ia < ib ? (a, b) : (b, a);
            var low = Math.Min(ia, ib); var high = Math.Max(ia, ib);
            run(ModelCommands.MoveSlide(project, hi, sa, low));
            run(ModelCommands.MoveSlide(project, lo, sa, high));
        }
        else
        {
            // Across scenes each slide takes the other's index in the other scene. Moving b first
            // does not shift ia, since b was not in sa.
            run(ModelCommands.MoveSlide(project, b, sa, ia));
            run(ModelCommands.MoveSlide(project, a, sb, ib));
        }
    }

    private static void Recaption(Slide slide, string old, string now, Action<IModelCommand> run)
    {
        // Text is replaced only where it equals the old caption after trimming. Text the author
        // edited to differ is left alone.
        if (string.Equals(slide.Notes?.Trim(), old, StringComparison.Ordinal))
            run(SetPropertyCommand.Create(slide, "Notes", now, "Edit Notes"));
        // The objects are copied with ToList before any SetText or property command runs.
        foreach (var obj in slide.AllObjects().ToList())
        {
            if (obj is ShapeObject shape && obj.Text is { } text)
            {
                var plain = text.PlainText;
                if (shape.Name == "Caption" && string.Equals(plain.Trim(), old, StringComparison.Ordinal))
                    run(ModelCommands.SetText(shape, text.WithPlainText(now)));
                else if (shape.Name == "Try Again Caption" && plain.TrimEnd().EndsWith(old, StringComparison.Ordinal))
                {
                    var t = plain.TrimEnd();
                    // The text is trimmed at the end first, so ^old.Length removes exactly the
                    // matched caption. Trailing whitespace is dropped.
                    run(ModelCommands.SetText(shape, text.WithPlainText(t[..^old.Length] + now)));
                }
            }
            else if (obj is HotspotObject or TextEntryObject
                     && string.Equals(obj.Accessibility.AltText?.Trim(), old, StringComparison.Ordinal))
                run(SetPropertyCommand.Create(obj.Accessibility, "AltText", now, "Alt Text"));
            else if (obj is QuizQuestionObject q)
            {
                if (string.Equals(q.Prompt.Trim(), old, StringComparison.Ordinal))
                    run(SetPropertyCommand.Create(q, "Prompt", now, "Question Text"));
                if (string.Equals(q.Accessibility.AltText?.Trim(), old, StringComparison.Ordinal))
                    run(SetPropertyCommand.Create(q.Accessibility, "AltText", now, "Alt Text"));
                foreach (var r in q.Spec?.Regions.Where(r => string.Equals(r.Label.Trim(), old, StringComparison.Ordinal))
                                   ?? Enumerable.Empty<HotspotRegion>())
                    run(SetPropertyCommand.Create(r, "Label", now, "Area Name"));
            }
        }
    }

    [GeneratedRegex(@"^(Show me|Try me|Test me) \d+$")]
    private static partial Regex NumberedName();
    [GeneratedRegex(@"^Screenshot, step \d+ of \d+$")]
    private static partial Regex ScreenshotAlt();
}
