/*
 * Lays out a forest of items as a top-down tree, or falls back to an indented list. Every leaf
 * takes one slot, and a parent's extent is the sum of its children's, at least one slot. When the
 * roots' total extent exceeds the width, the slot shrinks proportionally. If the node width then
 * drops below MinNodeWidth, or the input is compact, Indented is used instead. Otherwise
 * MeasureLevels fixes one height per depth, the level tops are stacked from those heights, and
 * Place recursively puts children first and then centres each parent above them, adding elbow
 * connectors.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>
/// An org tree: every item at a level gets its own column, a level's nodes are as
/// tall as that level's longest item needs (at least a minimum), and each parent sits
/// centred over its own children with a connector dropping from it.
/// </summary>
internal sealed class HierarchyLayout : IDiagramLayout
{
    private const double BaseNodeWidth = 120;
    /// <summary>
    /// This gap is subtracted from the slot to give the node width, so neighbouring nodes keep this
    /// much space between them.
    /// </summary>
    private const double SlotGap = 16;
    private const double LevelGap = 38;
    private const double MinNodeWidth = 64;

    // Fallback when compact or when nodes would get too narrow: each level indented
    // below its parent, one node per row.
    private const double Indent = 22;
    private const double RowGap = 10;
    private const double MinNodeHeight = 40;

    public DiagramType Type => DiagramType.Hierarchy;
    public bool StacksWhenCompact => true;

    public DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        if (items.Count == 0)
        {
            return new DiagramLayoutResult(input.Width, 1, Array.Empty<DiagramShape>(), Array.Empty<DiagramLine>());
        }

        // For example, 5 leaves in width 500 give an extent of 680, so the slot becomes
        // 136·500/680 = 100 and nodes are 84 wide. Eight leaves give a slot of 62.5 and nodes 46.5
        // wide, which is below 64, so the indented form is used.
        var slot = BaseNodeWidth + SlotGap;
        var rootExtent = items.Sum(i => SubtreeWidth(i, slot));
        if (rootExtent > input.Width)
        {
            slot *= input.Width / rootExtent;
        }

        var nodeW = slot - SlotGap;
        if (input.Compact || nodeW < MinNodeWidth)
        {
            return Indented(items, input);
        }

        var heights = new List<double>();
        // This leaves one entry per depth that has nodes, each at least MinNodeHeight.
        MeasureLevels(items, 0, nodeW, input.FontSize, heights);

        // Each level's top is the previous top plus that level's height and LevelGap. The final y
        // overshoots by one LevelGap, which is removed in the returned height.
        var tops = new List<double>();
        var y = 0.0;
        foreach (var h in heights)
        {
            tops.Add(y);
            y += h + LevelGap;
        }

        var shapes = new List<DiagramShape>();
        var lines = new List<DiagramLine>();

        // This centres the forest. After scaling, the extent equals the width, so x starts at 0.
        var x = Math.Max(0, (input.Width - items.Sum(i => SubtreeWidth(i, slot))) / 2);
        foreach (var item in items)
        {
            Place(item, x, 0, slot, nodeW, heights, tops, input, shapes, lines);
            x += SubtreeWidth(item, slot);
        }

        return new DiagramLayoutResult(input.Width, y - LevelGap, shapes, lines);
    }

    private static double SubtreeWidth(DiagramItem item, double slot)
    {
        // A parent is never narrower than one slot, so a single child's subtree is at least as
        // wide as its parent's box.
        return item.Children.Count == 0 ? slot : Math.Max(slot, item.Children.Sum(c => SubtreeWidth(c, slot)));
    }

    /// <summary>
    /// Records, for each depth, the height its tallest node needs.
    /// </summary>
    private static void MeasureLevels(IReadOnlyList<DiagramItem> level, int depth, double nodeW, double fs, List<double> heights)
    {
        // An empty child list adds no level, so leaves do not create a deeper row.
        if (level.Count == 0)
        {
            return;
        }

        // Pads the list up to this depth, using MinNodeHeight as the floor.
        while (heights.Count <= depth)
        {
            heights.Add(MinNodeHeight);
        }

        foreach (var item in level)
        {
            // Measures a copy holding only the text, because Place draws tree nodes with an empty
            // detail.
            heights[depth] = Math.Max(heights[depth],
                DiagramMetrics.NodeHeight(new DiagramItem(item.Text, Array.Empty<DiagramItem>()), nodeW, fs));
            MeasureLevels(item.Children, depth + 1, nodeW, fs, heights);
        }
    }

    /// <summary>
    /// Places children left to right from left, advancing the cursor by each child's subtree width,
    /// then places the node itself. It returns the node's centre x so the caller can connect to it.
    /// </summary>
    private static double Place(DiagramItem item, double left, int depth, double slot, double nodeW,
        List<double> heights, List<double> tops, DiagramLayoutInput input,
        List<DiagramShape> shapes, List<DiagramLine> lines)
    {
        var width = SubtreeWidth(item, slot);
        var childCentres = new List<double>();
        var cursor = left;
        // The parent is inserted at the index it had before its children were added, so the shapes
        // list holds each parent before its descendants.
        var placementStart = shapes.Count;

        foreach (var child in item.Children)
        {
            childCentres.Add(Place(child, cursor, depth + 1, slot, nodeW, heights, tops, input, shapes, lines));
            cursor += SubtreeWidth(child, slot);
        }

        // A parent is centred between its first and last child, for example children at 68 and 204
        // give 136. A leaf is centred in its own extent.
        var centre = childCentres.Count > 0 ? (childCentres[0] + childCentres[^1]) / 2 : left + (width / 2);
        var nodeH = heights[depth];
        var top = tops[depth];

        shapes.Insert(placementStart, new DiagramShape(BoxLayout.Rect(input), centre - (nodeW / 2), top, nodeW, nodeH,
            item.Text, string.Empty, DiagramMetrics.Color(depth), 1.0, null, true, TextAlign.Center, false, depth));

        if (childCentres.Count > 0)
        {
            // The connector is an elbow: a drop from the parent to a bar halfway down LevelGap,
            // the bar spanning the children when there are several, then a drop to each child's
            // top. tops[depth + 1] exists because MeasureLevels added that level for these
            // children.
            var barY = top + nodeH + (LevelGap / 2);
            lines.Add(new DiagramLine(centre, top + nodeH, centre, barY, DiagramMetrics.Color(depth), false));
            if (childCentres.Count > 1)
            {
                lines.Add(new DiagramLine(childCentres[0], barY, childCentres[^1], barY, DiagramMetrics.Color(depth), false));
            }

            foreach (var c in childCentres)
            {
                lines.Add(new DiagramLine(c, barY, c, tops[depth + 1], DiagramMetrics.Color(depth), false));
            }
        }

        return centre;
    }

    private static DiagramLayoutResult Indented(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input)
    {
        var shapes = new List<DiagramShape>();
        var lines = new List<DiagramLine>();
        var y = 0.0;

        void Walk(DiagramItem item, int depth, double parentX, double parentBottom)
        {
            var x = depth * Indent;
            // Each row runs from its indent to the right edge, but is never narrower than 60.
            var w = Math.Max(60, input.Width - x);
            var h = Math.Max(MinNodeHeight, DiagramMetrics.NodeHeight(new DiagramItem(item.Text, Array.Empty<DiagramItem>()), w, input.FontSize));
            shapes.Add(new DiagramShape(BoxLayout.Rect(input), x, y, w, h, item.Text, string.Empty,
                DiagramMetrics.Color(depth), 1.0, null, true, TextAlign.Center, false, depth));

            if (depth > 0)
            {
                // The spine runs from the parent's bottom, not the previous sibling's, so the
                // connectors of siblings overlap along one vertical line before turning right to
                // stop 2 short of the box.
                var spineX = parentX + (Indent / 2);
                lines.Add(new DiagramLine(spineX, parentBottom, spineX, y + (h / 2), DiagramMetrics.Color(depth - 1), false));
                lines.Add(new DiagramLine(spineX, y + (h / 2), x - 2, y + (h / 2), DiagramMetrics.Color(depth - 1), false));
            }

            // This is captured before y advances, so every child's spine starts at this node's
            // bottom.
            var parentBottomHere = y + h;
            y += h + RowGap;
            foreach (var child in item.Children)
            {
                Walk(child, depth + 1, x, parentBottomHere);
            }
        }

        foreach (var item in items)
        {
            Walk(item, 0, 0, 0);
        }

        // Removes the trailing RowGap left after the last row.
        return new DiagramLayoutResult(input.Width, Math.Max(1, y - RowGap), shapes, lines);
    }
}
