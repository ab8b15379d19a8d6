/*
 * Lists every slide object in the project with a readable location label, and rewrites the rich
 * text those objects hold. ProjectObjects.All visits course slides, question-bank slides, master
 * decorations and placeholder templates, layout decorations, templates and skeletons, then bank
 * questions. RichTextHolders walks that same sequence: AllTexts yields each reachable text, and
 * MapRuns turns a per-run function into SetPropertyCommands only for holders whose text changed.
 * MapRuns only builds the commands; nothing in the project is written until the caller executes
 * them.
 */
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Tools;

/// <summary>
/// Enumerates all <see cref="SlideObject"/>s in the project (including slide-master/layout decorations,
/// layout skeletons, placeholder templates and question-bank questions) together with a location label.
/// </summary>
public static class ProjectObjects
{
    public static IEnumerable<(SlideObject Object, string Location)> All(Project project)
    {
        // slideNo counts from 1 in AllSlides order, so the third slide yielded is labelled "Slide
        // 3" whatever its name.
        int slideNo = 0;
        foreach (var slide in project.AllSlides())
        {
            slideNo++;
            foreach (var o in slide.AllObjects())
                yield return (o, $"Slide {slideNo} ({slide.Name}) / {o.Name}");
        }
        // Bank slides are labelled by bank and slide name and are not numbered.
        foreach (var bank in project.Banks)
            foreach (var slide in bank.Slides)
                foreach (var o in slide.AllObjects())
                    yield return (o, $"Bank {bank.Name} / {slide.Name} / {o.Name}");
        foreach (var master in project.Masters)
        {
            foreach (var o in Expand(master.Decorations))
                yield return (o, "Master " + master.Name + " / " + o.Name);
            // A placeholder without a template adds nothing; every object inside a template gets
            // the same label naming the placeholder, not the object.
            foreach (var ph in master.Placeholders)
                if (ph.Template != null)
                    foreach (var o in ph.Template.SelfAndDescendants())
                        yield return (o, "Master " + master.Name + " / placeholder " + ph.Name);
            foreach (var layout in master.Layouts)
            {
                foreach (var o in Expand(layout.Decorations))
                    yield return (o, "Layout " + layout.Name + " / " + o.Name);
                foreach (var ph in layout.Placeholders)
                    if (ph.Template != null)
                        foreach (var o in ph.Template.SelfAndDescendants())
                            yield return (o, "Layout " + layout.Name + " / placeholder " + ph.Name);
                // Skeleton objects are labelled by their own names, like decorations.
                if (layout.Skeleton != null)
                    foreach (var o in layout.Skeleton.SelfAndDescendants())
                        yield return (o, "Layout " + layout.Name + " / " + o.Name);
            }
        }
        // Questions are yielded after all masters and layouts have been visited.
        foreach (var bank in project.Banks)
            foreach (var q in bank.AllQuestions())
                yield return (q, "Question bank " + bank.Name + " / " + q.Name);
    }

    private static IEnumerable<SlideObject> Expand(IEnumerable<SlideObject> roots) =>
        roots.SelectMany(r => r.SelfAndDescendants());
}

/// <summary>
/// Walks and maps every <see cref="RichText"/> holder in the project — slide objects, object states,
/// marker content, panorama hotspots, 3D-model hotspots and table cells — for operations that rewrite text runs.
/// </summary>
public static class RichTextHolders
{
    public static IEnumerable<RichText> AllTexts(Project project)
    {
        foreach (var (o, _) in ProjectObjects.All(project))
        {
            if (o.Text != null) yield return o.Text;
            // Each state's text is yielded separately from the object's own text.
            foreach (var s in o.States)
                if (s.Text != null) yield return s.Text;
            if (o is MarkerObject m && m.Content != null) yield return m.Content;
            if (o is IPanoramaView vr) foreach (var h in vr.Hotspots) if (h.Body != null) yield return h.Body;
            if (o is Model3DObject m3) foreach (var h in m3.Hotspots) if (h.Body != null) yield return h.Body;
            // Each non-null cell text of a table is yielded on its own.
            if (o is TableObject tbl) foreach (var c in tbl.Grid.Cells)
                if (c.Text != null) yield return c.Text;
        }
    }

    /// <summary>
    /// Maps every run in every rich-text holder with <paramref name="map"/> in a single undoable command.
    /// Runs whose map returns the same reference (or an equal instance) are left untouched.
    /// </summary>
    public static IReadOnlyList<IModelCommand> MapRuns(Project project, Func<TextRun, TextRun> map, string description)
    {
        // Commands are collected in visiting order and not executed here; the caller applies them.
        var cmds = new List<IModelCommand>();
        foreach (var (o, _) in ProjectObjects.All(project))
        {
            if (o.Text != null)
            {
                var t = MapRuns(o.Text, map);
                // A null result means the map changed no run in this text, so no command is added
                // for it.
                if (t != null) cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Text), t, description));
            }
            foreach (var s in o.States)
                if (s.Text != null)
                {
                    var t = MapRuns(s.Text, map);
                    if (t != null) cmds.Add(SetPropertyCommand.Create(s, nameof(ObjectState.Text), t, description));
                }
            if (o is MarkerObject m && m.Content != null)
            {
                var t = MapRuns(m.Content, map);
                if (t != null) cmds.Add(SetPropertyCommand.Create(m, nameof(MarkerObject.Content), t, description));
            }
            if (o is IPanoramaView vr)
                foreach (var h in vr.Hotspots)
                    if (h.Body != null)
                    {
                        var t = MapRuns(h.Body, map);
                        if (t != null) cmds.Add(SetPropertyCommand.Create(h, nameof(PanoramaHotspot.Body), t, description));
                    }
            if (o is Model3DObject m3)
                foreach (var h in m3.Hotspots)
                    if (h.Body != null)
                    {
                        var t = MapRuns(h.Body, map);
                        if (t != null) cmds.Add(SetPropertyCommand.Create(h, nameof(Model3DHotspot.Body), t, description));
                    }
            if (o is TableObject tbl)
            {
                // Cells get no commands of their own; a changed table is replaced through its
                // whole Grid property.
                var g = MapGrid(tbl.Grid, map);
                if (g != null) cmds.Add(SetPropertyCommand.Create(tbl, nameof(TableObject.Grid), g, description));
            }
        }
        return cmds;
    }

    private static TableGrid? MapGrid(TableGrid grid, Func<TextRun, TextRun> map)
    {
        TableGrid? g = null;
        for (int i = 0; i < grid.Cells.Count; i++)
        {
            var rt = grid.Cells[i].Text;
            if (rt == null) continue;
            var mapped = MapRuns(rt, map);
            if (mapped == null) continue;
            // The grid is cloned only at the first changed cell, so a table with four cells where
            // only cell 2 changes gets one clone with cell 2's text replaced; if no cell changes,
            // g stays null and no command is made.
            g ??= grid.Clone();
            g.Cells[i].Text = mapped;
        }
        return g;
    }

    /// <summary>Returns a new <see cref="RichText"/> with every run mapped, or <c>null</c> if nothing changed.</summary>
    public static RichText? MapRuns(RichText text, Func<TextRun, TextRun> map)
    {
        bool changed = false;
        var paras = new List<TextParagraph>();
        foreach (var p in text.Paragraphs)
        {
            var runs = new List<TextRun>();
            foreach (var r in p.Runs)
            {
                var m = map(r);
                // A run counts as changed only when the map returns neither the same reference nor
                // an equal value, so an identity map leaves changed false.
                if (!ReferenceEquals(m, r) && m != r) changed = true;
                runs.Add(m);
            }
            paras.Add(p.WithRuns(runs));
        }
        // Paragraphs are rebuilt even when unchanged, but the rebuilt text is kept only if some
        // run changed; null tells both callers above to skip the holder.
        return changed ? text.WithParagraphs(paras) : null;
    }
}
