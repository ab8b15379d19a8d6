namespace NortaRo.Core.Commands;

using NortaRo.Core.Animation;
using NortaRo.Core.Model;

/// <summary>
/// Whole-story geometry changes. The mapping is computed once from the two sizes and an anchor, then applied to every object
/// of every fixed slide, master and layout as ordinary property edits, which keeps the whole operation a single undo step.
/// </summary>
public static class StorySizeCommands
{
    /// <summary>
    /// How the old stage relates to the new one. <paramref name="ScaleX"/> and <paramref name="ScaleY"/> are normally equal;
    /// they only differ for <see cref="StoryResizeMode.Stretch"/>, which deliberately distorts every shape.
    /// </summary>
    public readonly record struct Mapping(double ScaleX, double ScaleY, double OffsetX, double OffsetY)
    {
        public (double X, double Y) Map(double x, double y) => (x * ScaleX + OffsetX, y * ScaleY + OffsetY);
    }

    /// <summary>How <paramref name="a"/> splits leftover stage space: 0 leaves it all below/right, 0.5 centres the content.</summary>
    private static (double Fx, double Fy) Factors(StoryAnchor a) => ((int)a % 3 * 0.5, (int)a / 3 * 0.5);

    /// <summary>The single mapping for every mode.</summary>
    public static Mapping MappingFor(double oldW, double oldH, double newW, double newH, StoryResizeMode mode, StoryAnchor anchor)
    {
        // A degenerate old stage yields the identity mapping, which also avoids dividing by zero.
        if (oldW <= 0 || oldH <= 0) return new(1, 1, 0, 0);
        double sx, sy;
        switch (mode)
        {
            case StoryResizeMode.Fit:
                // Fit uses the smaller ratio so the whole old stage fits inside the new one:
                // 1000×500 to 800×800 scales by 0.8.
                sx = sy = Math.Min(newW / oldW, newH / oldH);
                break;
            case StoryResizeMode.Stretch:
                // Stretch fills the new stage on both axes, so no space is left over and the
                // anchor is ignored.
                return new(newW / oldW, newH / oldH, 0, 0);
            default:
                sx = sy = 1; // nothing is scaled
                break;
        }
        var (fx, fy) = Factors(anchor);
        // Leftover space is split by the anchor factors: with the 0.8 example, 800 − 800 = 0
        // horizontally and 800 − 400 = 400 vertically, so a centred anchor offsets Y by 200.
        return new(sx, sy, (newW - oldW * sx) * fx, (newH - oldH * sy) * fy);
    }

    /// <summary>
    /// Clamps and rounds the new size, then maps every fixed slide, layout and master as one command.
    /// Returns null when the size does not change.
    /// </summary>
    public static IModelCommand Resize(Project project, double newW, double newH,
        StoryResizeMode mode, StoryAnchor anchor)
    {
        // Sizes are clamped to 100–8000 and rounded before comparing, so a request that rounds to
        // the current size returns null.
        newW = Math.Round(Math.Clamp(newW, 100d, 8000d));
        newH = Math.Round(Math.Clamp(newH, 100d, 8000d));
        var oldW = project.SlideWidth;
        var oldH = project.SlideHeight;
        if (newW == oldW && newH == oldH) return null;

        var m = MappingFor(oldW, oldH, newW, newH, mode, anchor);
        // Fonts and strokes are scaled by the smaller scale factor only when the mode is not
        // CropOrLetterbox.
        var scaleText = mode != StoryResizeMode.CropOrLetterbox; // cropping happens at the old size, so nothing is smaller

        var cmds = new List<IModelCommand>
        {
            SetPropertyCommand.Create(project, nameof(Project.SlideWidth), newW),
            SetPropertyCommand.Create(project, nameof(Project.SlideHeight), newH),
        };

        void MapAll(IEnumerable<SlideObject> objects)
        {
            foreach (var o in objects) cmds.AddRange(MapObject(o, m, oldW, oldH, newW, newH, scaleText));
        }

        // Responsive slides are skipped: their percentage layout follows the stage on its own.
        foreach (var slide in project.AllSlides().Where(s => s.Mode != SlideLayoutMode.Responsive))
            foreach (var layer in slide.AllLayers()) MapAll(layer.Objects);

        foreach (var master in project.Masters)
        {
            // A master is only rewritten when none of its layouts is responsive.
            var layouts = master.Layouts.Where(l => l.Mode != SlideLayoutMode.Responsive).ToList();
            // Layouts are mapped one by one even when their master is skipped because a sibling
            // layout is responsive.
            foreach (var layout in layouts)
            {
                MapAll(layout.Decorations);
                MapAll(layout.Placeholders.Select(p => p.Template).OfType<SlideObject>());
            }
            // Shared master content is only moved when every layout follows it, so responsive
            // layouts never inherit pixel-mapped decorations.
            if (master.Layouts.Count == 0 || layouts.Count == master.Layouts.Count)
            {
                MapAll(master.Decorations);
                MapAll(master.Placeholders.Select(p => p.Template).OfType<SlideObject>());
            }
        }

        return new CompositeCommand("Change Story Size", cmds);
    }

    private static IEnumerable<IModelCommand> MapObject(SlideObject o, Mapping m, double oldW, double oldH, double newW, double newH, bool scaleText)
    {
        var (x, y) = m.Map(o.X, o.Y);
        yield return SetPropertyCommand.Create(o, nameof(SlideObject.X), Math.Round(x, 2));
        yield return SetPropertyCommand.Create(o, nameof(SlideObject.Y), Math.Round(y, 2));
        // Width and height are only written when that axis scales, which keeps the composite
        // command smaller for CropOrLetterbox.
        if (m.ScaleX != 1) yield return SetPropertyCommand.Create(o, nameof(SlideObject.Width), Math.Round(o.Width * m.ScaleX, 2));
        if (m.ScaleY != 1) yield return SetPropertyCommand.Create(o, nameof(SlideObject.Height), Math.Round(o.Height * m.ScaleY, 2));

        // Fonts use the smaller scale, so under Stretch text shrinks with the tighter axis instead
        // of growing.
        var uniform = Math.Min(m.ScaleX, m.ScaleY);
        if (scaleText && uniform != 1)
        {
            if (o.StrokeWidth > 0) yield return SetPropertyCommand.Create(o, nameof(SlideObject.StrokeWidth), Math.Round(o.StrokeWidth * uniform, 2));
            // Nested objects get their font sizes scaled here, while their own positions are left
            // as they are.
            foreach (var d in o.SelfAndDescendants())
            {
                var text = d.Text;
                if (text == null) continue;
                var scaled = ScaleFonts(text, uniform);
                if (scaled != null) yield return SetPropertyCommand.Create(d, nameof(SlideObject.Text), scaled);
            }
        }

        if (o.Timeline.Paths.Count > 0)
            yield return SetPropertyCommand.Create(o.Timeline, nameof(TimelineInfo.Paths),
                o.Timeline.Paths.Select(p => MapPath(p, m, oldW, oldH, newW, newH)).ToList());
    }

    public static RichText ScaleFonts(RichText text, double factor)
    {
        var changed = false;
        var copy = text.Clone();
        copy.Paragraphs = copy.Paragraphs.Select(p => p.WithRuns(p.Runs.Select(r =>
        {
            // Sizes round to half points with a floor of 1: 13 × 0.8 = 10.4, which becomes 10.5.
            var size = Math.Max(1d, Math.Round(r.FontSize * factor * 2) / 2);
            if (size == r.FontSize) return r;
            changed = true;
            return r with { FontSize = size };
        }).ToList())).ToList();
        // Null signals that no run changed, so no edit command is produced for that text.
        return changed ? copy : null;
    }

    /// <summary>
    /// Path nodes are percentages of the stage: they are rescaled to the new stage, and absolute paths also take the
    /// mapping's offset. Node handles are scaled with their nodes so a curve keeps its tangents.
    /// </summary>
    public static MotionPathSpec MapPath(MotionPathSpec p, Mapping m, double oldW, double oldH, double newW, double newH)
    {
        // Nodes are percentages, so the factor combines the scale with the change of stage: a 0.8
        // scale from 1000 to 800 wide gives kx = 1 and X stays unchanged.
        var kx = m.ScaleX * oldW / newW;
        var ky = m.ScaleY * oldH / newH;
        // Relative paths only move with their object, so they take the scale but not the stage
        // offset.
        var ox = p.Relative ? 0 : m.OffsetX / newW * 100;
        var oy = p.Relative ? 0 : m.OffsetY / newH * 100;
        return p with
        {
            Nodes = p.Nodes.Select(n => new PathNode(
                Math.Round(n.X * kx + ox, 3), Math.Round(n.Y * ky + oy, 3),
                n.InDx * kx, n.InDy * ky, n.OutDx * kx, n.OutDy * ky)).ToList(),
        };
    }
}
