namespace NortaRo.Core.Model;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

/// <summary>One entry of the sidebar menu: a link to a slide, or a heading above it.</summary>
public sealed class MenuEntry : ModelObject
{
    private string? _title;
    private string? _slideId;
    private string? _sceneId;
    private int _level;

    /// <summary>Displayed text. Blank on a slide entry falls back to the slide's own menu title.</summary>
    public string? Title
    {
        get => _title;
        // Blank becomes null, so the entry falls back to the live slide or scene name.
        set => SetProperty(ref _title, string.IsNullOrWhiteSpace(value) ? null : value);
    }

    /// <summary>The slide this entry links to. Null makes it a heading.</summary>
    public string? SlideId
    {
        get => _slideId;
        // An empty ID becomes null, which turns the entry into a heading.
        set => SetProperty(ref _slideId, string.IsNullOrEmpty(value) ? null : value);
    }

    /// <summary>The scene a heading introduces; null for a free heading.</summary>
    public string? SceneId
    {
        get => _sceneId;
        set => SetProperty(ref _sceneId, string.IsNullOrEmpty(value) ? null : value);
    }

    /// <summary>0 is top-level; 1 is nested under the nearest heading above.</summary>
    public int Level
    {
        get => _level;
        // Out-of-range levels are clamped, so 3 is stored as 1 and −1 as 0.
        set => SetProperty(ref _level, Math.Clamp(value, 0, CourseMenus.MaxLevel));
    }

    [JsonIgnore]
    public bool IsHeading => SlideId is null;
}

/// <summary>
/// The sidebar menu as authored. Resolution against the live story lives in
/// <see cref="CourseMenus"/>.
/// </summary>
public sealed class CourseMenu
{
    /// <summary>
    /// List order is display order.
    /// </summary>
    public List<MenuEntry> Entries { get; set; } = new();

    /// <summary>
    /// Slide IDs deliberately dropped from this menu. Resolution appends any
    /// eligible slide the author has not placed, so removals are recorded here
    /// to keep them out.
    /// </summary>
    public List<string> RemovedSlideIds { get; set; } = new();
}

/// <summary>One resolved entry: titles and membership are live, never copied.</summary>
public sealed record ResolvedMenuEntry(string Title, string? SlideId, string? SceneId, int Level, bool CustomTitle = false)
{
    /// <summary>True for a heading (no slide to show).</summary>
    public bool IsHeading => SlideId is null;
}

/// <summary>Menu generation and resolution.</summary>
public static class CourseMenus
{
    /// <summary>
    /// The deepest nesting level a menu entry may have.
    /// </summary>
    public const int MaxLevel = 1;

    /// <summary>A slide appears in the menu only if it is shown in the menu and not hidden.</summary>
    public static bool Eligible(Slide slide) => slide.ShowInMenu && !slide.Hidden;

    /// <summary>The title a slide shows in the menu: its override, else its name.</summary>
    public static string SlideTitle(Slide slide) =>
        string.IsNullOrWhiteSpace(slide.MenuTitle) ? slide.Name : slide.MenuTitle!;

    /// <summary>
    /// The menu generated from the story – one the author can customise – and
    /// the very menu a course without one publishes. Scene headings appear only
    /// when there is more than one scene to head.
    /// </summary>
    public static CourseMenu FromStory(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var menu = new CourseMenu();
        // Scenes without an eligible slide get no heading and do not count toward the heading
        // decision.
        var scenes = project.Scenes.Where(sc => sc.Slides.Any(Eligible)).ToList();
        // With a single scene the menu is flat: no heading, and every slide at level 0.
        bool headings = scenes.Count > 1;

        foreach (Scene scene in scenes)
        {
            if (headings)
            {
                // No Title is stored, so resolution shows the scene's current name.
                menu.Entries.Add(new MenuEntry { SceneId = scene.Id, Level = 0 });
            }

            foreach (Slide slide in scene.Slides.Where(Eligible))
            {
                // No Title is stored, so a renamed slide follows automatically.
                menu.Entries.Add(new MenuEntry { SlideId = slide.Id, Level = headings ? 1 : 0 });
            }
        }

        return menu;
    }

    /// <summary>Resolve the project's own custom menu against the live story.</summary>
    public static IReadOnlyList<ResolvedMenuEntry> Resolve(Project project) =>
        Resolve(project, project.Player.CustomMenu);

    /// <summary>
    /// Resolve an authored menu against the live story.
    /// <para>
    /// A stored menu is a guide, not a ledger: eligible slides the author has
    /// not placed (a lesson added after the menu was customised) are appended
    /// under their scene's group rather than silently unreachable; entries for
    /// deleted or now-hidden slides drop out. Resolution never writes the model,
    /// so the project file keeps only the author's actual deviations. A null
    /// menu resolves to the story, which is how a course without one publishes.
    /// </para>
    /// </summary>
    public static IReadOnlyList<ResolvedMenuEntry> Resolve(Project project, CourseMenu? menu)
    {
        ArgumentNullException.ThrowIfNull(project);

        // A missing menu resolves as the generated one, and nothing is stored on the project.
        menu ??= FromStory(project);

        var slides = new Dictionary<string, (Slide Slide, Scene Scene)>(StringComparer.Ordinal);
        foreach (Scene scene in project.Scenes)
        {
            foreach (Slide slide in scene.Slides)
            {
                // If a slide ID repeats, its first occurrence in scene order wins.
                slides.TryAdd(slide.Id, (slide, scene));
            }
        }
        // Scene IDs must be unique: ToDictionary throws on a duplicate.
        var scenesById = project.Scenes.ToDictionary(s => s.Id, StringComparer.Ordinal);

        var resolved = new List<ResolvedMenuEntry>();
        var placed = new HashSet<string>(StringComparer.Ordinal);

        foreach (MenuEntry entry in menu.Entries)
        {
            if (entry.SlideId is null)
            {
                // Heading text is the author's title, else the scene's live name. A free heading,
                // or one whose scene no longer exists, shows "Heading".
                string title = entry.Title ?? (entry.SceneId is not null && scenesById.TryGetValue(entry.SceneId, out Scene? s)
                    ? s.Name : "Heading");
                // Headings are always level 0, whatever level was stored.
                resolved.Add(new ResolvedMenuEntry(title, null, entry.SceneId, 0, CustomTitle: entry.Title is not null));
            }
            else if (slides.TryGetValue(entry.SlideId, out var hit)
                && Eligible(hit.Slide)
                && placed.Add(entry.SlideId))
            {
                resolved.Add(new ResolvedMenuEntry(
                    entry.Title ?? SlideTitle(hit.Slide),
                    entry.SlideId,
                    hit.Scene.Id,
                    entry.Level,
                    CustomTitle: entry.Title is not null));
            }
        }

        var removed = new HashSet<string>(menu.RemovedSlideIds, StringComparer.Ordinal);

        // New slides appear, but deliberate removals do not: the author who
        // dropped a slide from the menu does not want it back behind their back.
        foreach (Scene scene in project.Scenes)
        {
            foreach (Slide slide in scene.Slides.Where(Eligible))
            {
                if (!placed.Contains(slide.Id) && !removed.Contains(slide.Id))
                {
                    // Marking the slide placed stops a slide ID repeated elsewhere in the story
                    // from being appended twice.
                    placed.Add(slide.Id);
                    // Slides appended for one scene land in story order, because each insertion
                    // extends the group that the next lookup finds.
                    int at = InsertPoint(resolved, scene.Id, out int level);
                    resolved.Insert(at, new ResolvedMenuEntry(SlideTitle(slide), slide.Id, scene.Id, level));
                }
            }
        }

        // Level 1 nests only under a heading. A level-1 entry with no heading since the last
        // top-level slide is promoted. For example, in A(0), B(1), B becomes 0, and in H, A(1),
        // B(0), C(1), C becomes 0.
        bool saw = false;
        for (int i = 0; i < resolved.Count; i++)
        {
            ResolvedMenuEntry e = resolved[i];
            if (e.IsHeading)
            {
                saw = true;
            }
            else if (e.Level == 0)
            {
                saw = false;
            }
            else if (!saw)
            {
                resolved[i] = e with { Level = 0 };
            }
        }

        return resolved;
    }

    /// <summary>
    /// Where a story slide the menu does not mention belongs: under its scene's
    /// group, or at the end when the scene has no entries at all.
    /// </summary>
    private static int InsertPoint(List<ResolvedMenuEntry> list, string sceneId, out int level)
    {
        // Only the first heading for the scene is used.
        int heading = list.FindIndex(e => e.IsHeading && e.SceneId == sceneId);
        if (heading >= 0)
        {
            int end = heading + 1;
            // The scene's group ends at the next heading or the first top-level entry, and the new
            // slide joins at level 1.
            while (end < list.Count && !list[end].IsHeading && list[end].Level > 0)
            {
                end++;
            }
            level = 1;
            return end;
        }

        // Without a heading, the slide goes after the scene's last listed slide, at that slide's
        // level.
        int last = list.FindLastIndex(e => !e.IsHeading && e.SceneId == sceneId);
        if (last >= 0)
        {
            level = list[last].Level;
            return last + 1;
        }

        // A scene with no entries at all is appended at top level.
        level = 0;
        return list.Count;
    }

    /// <summary>Slide IDs the resolved menu links to.</summary>
    public static HashSet<string> SlideIdsInMenu(Project project) =>
        Resolve(project).Where(e => e.SlideId is not null).Select(e => e.SlideId!).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Entries split at headings, for rendering. A run of top-level entries with
    /// no heading before any of them ("preamble") keeps Heading=null, and its
    /// children follow it until the next heading.
    /// </summary>
    public static IReadOnlyList<MenuGroup> Groups(IReadOnlyList<ResolvedMenuEntry> entries)
    {
        // Expects entries shaped by Resolve, in which no level-1 entry comes before a heading, so
        // current is set when such an entry arrives.
        var groups = new List<MenuGroup>();
        MenuGroup? current = null;
        foreach (ResolvedMenuEntry e in entries)
        {
            if (e.IsHeading)
            {
                current = new MenuGroup(e.Title, e.SceneId, new List<ResolvedMenuEntry>());
                groups.Add(current);
            }
            else
            {
                // A top-level slide after a heading leaves that heading's group and starts a group
                // without a heading.
                if (e.Level == 0 && (current is null || current.Heading is not null))
                {
                    current = new MenuGroup(null, null, new List<ResolvedMenuEntry>());
                    groups.Add(current);
                }
                current!.Slides.Add(e);
            }
        }
        // Headings with no slides under them are not rendered.
        return groups.Where(g => g.Slides.Count > 0).ToList();
    }

    /// <summary>Whether an authored menu is exactly what resolution would publish anyway.</summary>
    public static bool IsStoryMenu(Project project, CourseMenu? menu) =>
        menu is null || Resolve(project, menu).SequenceEqual(Resolve(project, null));
}
