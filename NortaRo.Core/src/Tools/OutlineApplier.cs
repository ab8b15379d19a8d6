using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Tools;

/// <summary>One outline line: its nesting level and text.</summary>
public sealed record OutlineBullet(int Level, string Text);

/// <summary>One outline paragraph: the slide title followed by its content bullets.</summary>
public sealed record OutlineEntry(string Title, IReadOnlyList<OutlineBullet> Bullets)
{
    /// <summary>
    /// Compares bullets element by element because record equality would only compare list
    /// references.
    /// </summary>
    public bool Equals(OutlineEntry? other) =>
        other is not null && Title == other.Title && Bullets.SequenceEqual(other.Bullets);

    /// <summary>
    /// Hashes only the bullet count, keeping the hash consistent with Equals without walking the
    /// list; entries with the same title and bullet count collide.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Title, Bullets.Count);
}

/// <summary>Result of applying an outline: the undoable command plus what it changed.</summary>
public sealed record OutlineApplyResult(
    IModelCommand Command, int Changed, IReadOnlyList<Slide> Added, int Untouched)
{
    public string Summary
    {
        get
        {
            var parts = new List<string>();
            if (Changed > 0) parts.Add(Changed == 1 ? "1 slide changed" : $"{Changed} slides changed");
            if (Added.Count > 0) parts.Add(Added.Count == 1 ? "1 new slide" : $"{Added.Count} new slides");
            if (Untouched > 0) parts.Add(Untouched == 1 ? "1 slide after the outline is kept" : $"{Untouched} slides after the outline are kept");
            // Parts join as, for example, "2 slides changed, 1 new slide"; with all counts zero
            // the summary reads "No changes".
            return parts.Count == 0 ? "No changes" : string.Join(", ", parts);
        }
    }
}

/// <summary>
/// The typed outline of a presentation: one entry per slide (its title and body bullets), read
/// from the project, written as indented text, parsed back and applied as one undoable step —
/// changed slides are updated in place, extra entries become new slides, and slides past the
/// outline are kept.
/// </summary>
public static class SlideOutline
{
    /// <summary>The outline of the course slides, in course order.</summary>
    public static IReadOnlyList<OutlineEntry> Read(Project project) =>
        project.AllSlides().Select(s => Entry(project, s)).ToList();

    private static OutlineEntry Entry(Project project, Slide slide)
    {
        var body = BodyOf(project, slide)?.Text;
        var bullets = body is null ? new List<OutlineBullet>()
            : body.Paragraphs.Select(p => new OutlineBullet(p.ListLevel, string.Concat(p.Runs.Select(r => r.Text)).Trim()))
                .Where(b => b.Text.Length > 0).ToList();
        return new OutlineEntry(slide.Name, bullets);
    }

    /// <summary>Titles at the margin, bullets indented one tab per level (level 0 = one tab).</summary>
    public static string Format(IReadOnlyList<OutlineEntry> entries)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var e in entries)
        {
            sb.Append(OneLine(e.Title)).Append('\n');
            foreach (var b in e.Bullets)
                sb.Append('\t', b.Level + 1).Append(OneLine(b.Text)).Append('\n');
        }
        return sb.ToString();
    }

    private static string OneLine(string s) => s.Replace("\r", " ").Replace("\n", " ").Trim();

    /// <summary>
    /// Lines at the margin are titles; indented lines (a tab or four spaces per level, or a
    /// leading "-", "*" or "•") are bullets of the title above. Blank lines are skipped; bullets
    /// before the first title start an untitled slide.
    /// </summary>
    public static IReadOnlyList<OutlineEntry> Parse(string text)
    {
        var entries = new List<OutlineEntry>();
        string? title = null;
        var bullets = new List<OutlineBullet>();
        void Flush()
        {
            if (title is not null || bullets.Count > 0) entries.Add(new OutlineEntry(title ?? string.Empty, bullets.ToList()));
            title = null;
            bullets.Clear();
        }
        foreach (var raw in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
        {
            if (raw.Trim().Length == 0) continue;
            var depth = 0;
            var i = 0;
            while (i < raw.Length && raw[i] is '\t' or ' ')
            {
                if (raw[i] == '\t') { depth += 4; i++; }
                else { depth++; i++; }
            }
            var level = (depth + 3) / 4;
            var line = raw[i..].TrimEnd();
            if (line.Length > 1 && line[0] is '-' or '*' or '•' && line[1] == ' ')
            {
                line = line[2..].Trim();
                level = Math.Max(level, 1);
            }
            if (level == 0)
            {
                Flush();
                title = line;
            }
            else bullets.Add(new OutlineBullet(level - 1, line));
        }
        Flush();
        return entries;
    }

    /// <summary>
    /// Applies the entries to the course slides in order; entries past the last slide become new
    /// slides in the last scene on <paramref name="layout"/>. The command is null when nothing
    /// changes.
    /// </summary>
    public static OutlineApplyResult Apply(Project project, IReadOnlyList<OutlineEntry> entries, SlideLayout? layout = null)
    {
        var slides = project.AllSlides().ToList();
        var cmds = new List<IModelCommand>();
        var changed = 0;
        for (var i = 0; i < Math.Min(entries.Count, slides.Count); i++)
        {
            var before = cmds.Count;
            Write(project, slides[i], entries[i], cmds);
            if (cmds.Count > before) changed++;
        }

        var added = new List<Slide>();
        var scene = project.Scenes.LastOrDefault();
        if (scene is not null)
            foreach (var entry in entries.Skip(slides.Count))
            {
                var slide = layout?.Mode == SlideLayoutMode.Responsive
                    ? Slide.CreateResponsive(entry.Title) : Slide.CreateFixed(entry.Title);
                if (layout is not null) Responsive.LayoutApplier.Apply(project, slide, layout);
                // The new slide is filled before it is inserted, so the insert alone is the undo step.
                var fill = new List<IModelCommand>();
                Write(project, slide, entry, fill, isNew: true);
                foreach (var c in fill) c.Execute();
                added.Add(slide);
                cmds.Add(new InsertItemCommand<Slide>(scene.Slides, slide, -1, "Insert Slide"));
            }

        var untouched = Math.Max(0, slides.Count - entries.Count);
        var command = cmds.Count == 0 ? null : new CompositeCommand("Apply Outline", cmds);
        return new OutlineApplyResult(command!, changed, added, untouched);
    }

    /// <summary>The commands that give a slide the entry's title and bullets.</summary>
    /// <remarks>The title box is written only on a new or renamed slide, so an unchanged
    /// outline changes nothing.</remarks>
    private static void Write(Project project, Slide slide, OutlineEntry entry, List<IModelCommand> cmds, bool isNew = false)
    {
        var renamed = slide.Name != entry.Title;
        if (renamed)
            cmds.Add(SetPropertyCommand.Create(slide, nameof(Slide.Name), entry.Title, "Outline"));
        if (TitleOf(project, slide) is { Text: { } titleText } title && titleText.PlainText != entry.Title
            && (isNew || renamed))
            cmds.Add(SetPropertyCommand.Create(title, nameof(SlideObject.Text), titleText.WithPlainText(entry.Title), "Outline"));
        if (BodyOf(project, slide) is { Text: { } bodyText } body)
        {
            var current = Entry(project, slide).Bullets;
            if (!current.SequenceEqual(entry.Bullets))
                cmds.Add(SetPropertyCommand.Create(body, nameof(SlideObject.Text), WithBullets(bodyText, entry.Bullets), "Outline"));
        }
    }

    private static RichText WithBullets(RichText template, IReadOnlyList<OutlineBullet> bullets)
    {
        var para = template.Paragraphs.FirstOrDefault() ?? new TextParagraph();
        var run = para.Runs.FirstOrDefault() ?? new TextRun();
        var lines = bullets.Count == 0 ? [new OutlineBullet(0, string.Empty)] : bullets;
        return template.WithParagraphs(lines.Select(b =>
        {
            var p = para.WithRuns([run with { Text = b.Text }]);
            p.ListLevel = b.Level;
            return p;
        }));
    }

    private static PlaceholderKind? KindOf(Project project, Slide slide, SlideObject o) =>
        o.PlaceholderIdx is { } idx ? project.FindLayout(slide.LayoutId)?.FindPlaceholder(idx)?.Kind : null;

    /// <summary>The slide's title placeholder object.</summary>
    private static SlideObject? TitleOf(Project project, Slide slide) =>
        slide.BaseLayer.AllObjects().FirstOrDefault(o => o.SupportsText && KindOf(project, slide, o) == PlaceholderKind.Title);

    /// <summary>The slide's body placeholder object (body or text).</summary>
    private static SlideObject? BodyOf(Project project, Slide slide) =>
        slide.BaseLayer.AllObjects().FirstOrDefault(o => o.SupportsText && KindOf(project, slide, o) is PlaceholderKind.Body or PlaceholderKind.Text);
}
