using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NortaRo.Core.Charts;

/// <summary>
/// Turns a chart specification into drawable marks. Deterministic and measure-free: text widths
/// use a fixed per-character approximation, and colours stay as theme tokens, so the same spec
/// produces the same scene everywhere - in the preview, on export, and in tests. Every shape is
/// carried as its own plain-number mark (<see cref="ChartMark"/>), none packed into an encoded
/// string, because every value flows into generated author-project code verbatim.
/// </summary>
public static class ChartLayout
{
    /// <summary>Tick/category text tone (matches the theme's muted token).</summary>
    public const string TextColor = "@text";

    /// <summary>Separator between adjoining filled segments - pie slices and stacked bar segments.
    /// Drawn with the view's background token so it tracks the theme on both dark and light.</summary>
    public const string Separator = "@background";

    /// <summary>Fill opacities - translucent areas sit over the panel's gridlines, leaving them
    /// visible. The area is subdued so it supports the line it fills rather than competing with it.
    /// Line thickness lives on the mark (<see cref="ChartMark.StrokeWidth"/>), set from the font
    /// size at the call sites above, so it scales with the chart rather than being a constant here.</summary>
    public const double AreaOpacity = 0.45;

    /// <summary>Approximate rendered width of <paramref name="text"/> at <paramref name="size"/>;
    /// a Latin average, erring wide so labels may be shortened rather than overlap.</summary>
    public static double TextWidth(string text, double size) => (text?.Length ?? 0) * size * 0.55;

    /// <summary>Shortens a tick/category label to fit <paramref name="maxWidth"/>, marking the cut
    /// with an ellipsis when anything was removed.</summary>
    public static string Shorten(string text, double size, double maxWidth)
    {
        // A null text has width 0 and is returned unchanged here, so the slicing below only ever
        // sees a non-null string.
        if (TextWidth(text, size) <= maxWidth) return text;
        // Counts the characters that fit and reserves one for the ellipsis, but keeps at least
        // one, so a very narrow width still shows one character and the ellipsis.
        var fits = Math.Max(1, (int)Math.Floor(maxWidth / (size * 0.55)) - 1);
        // The ellipsis is added only when something is really cut; trailing spaces are trimmed
        // first so the mark sits against the last visible character.
        return fits < text.Length ? text[..fits].TrimEnd() + "…" : text;
    }

    /// <summary>A "nice" 1-2-5 step for a raw tick spacing (well above zero).</summary>
    public static double NiceStep(double raw)
    {
        // Written as !(raw > 0) so NaN also falls back to a step of 1, as do zero, negatives and
        // infinities.
        if (!(raw > 0) || !double.IsFinite(raw)) return 1;
        var exponent = Math.Floor(Math.Log10(raw));
        var magnitude = Math.Pow(10, exponent);
        var fraction = raw / magnitude;
        // Snaps the mantissa up to 1, 2, 2.5, 5 or 10, so raw 7.4 gives 10 and raw 0.34 gives 0.5;
        // the result is never below the raw spacing.
        var nice = fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 2.5 ? 2.5 : fraction <= 5 ? 5 : 10;
        return nice * magnitude;
    }

    /// <summary>
    /// Chooses the value axis range and tick positions for the given values: zero always lies
    /// inside the range (so bars sit on the baseline), the range is expanded to nice bounds, and
    /// ticks fall on even nice increments. Fixed bounds from the spec are honoured verbatim.
    /// </summary>
    public static (double Min, double Max, IReadOnlyList<double> Ticks) Axis(
        IEnumerable<double> values, double? fixedMin = null, double? fixedMax = null)
    {
        // Both bounds start at zero, so zero always lies inside a free range and an empty sequence
        // gives 0 to 0, which the flat-range branch widens.
        double min = 0, max = 0;
        foreach (var v in values)
        {
            if (v < min) min = v;
            if (v > max) max = v;
        }

        // A fixed bound replaces the data bound outright, so values beyond it are later clamped to
        // the plot edge rather than widening the axis.
        if (fixedMin is { } fmin) min = fmin;
        if (fixedMax is { } fmax) max = fmax;
        if (max - min < 1e-9) // a flat (or empty) range still yields a drawable axis
        {
            // Only a fixed maximum (a scatter X axis pinned at zero) pushes the floor down;
            // every free range pushes the ceiling up.
            if (fixedMax is not null && fixedMin is null) min = max - 1;
            else max = min + 1;
        }

        // Aims at about five intervals: a range of 0 to 37 gives raw 7.4, nice step 10, axis 0 to
        // 40 with ticks 0, 10, 20, 30, 40.
        var step = NiceStep((max - min) / 5);
        // Free bounds snap outward to step multiples; fixed bounds are kept verbatim even when
        // they fall off the tick grid.
        var niceMin = fixedMin is not null ? min : Math.Floor(min / step + 1e-9) * step;
        var niceMax = fixedMax is not null ? max : Math.Ceiling(max / step - 1e-9) * step;
        // The first tick is the first step multiple at or above the floor, so a fixed minimum off
        // the step grid (for example 3 with step 2) starts ticks at 4 rather than below the axis.
        var first = Math.Ceiling(niceMin / step - 1e-9) * step;
        // The 1e-9 tolerance keeps a tick that lands on the ceiling only by rounding, so 0 to 10
        // in steps of 2 gives six ticks, not five.
        var count = (int)Math.Floor((niceMax - first) / step + 1e-9);
        var ticks = Enumerable.Range(0, Math.Max(0, count) + 1)
            .Select(k => Clean(first + k * step)).ToList();
        return (Clean(niceMin), Clean(niceMax), ticks);
    }

    private static double Clean(double v) => Math.Round(v * 1e9) / 1e9;

    /// <summary>
    /// Computes the full drawable scene for a spec within a <paramref name="width"/>×
    /// <paramref name="height"/> area - title, legend, then the plot region with its axes,
    /// gridlines, labels, and the mark geometry itself. Values and labels are trusted data.
    /// </summary>
    public static ChartScene Compute(ChartSpec spec, double width, double height)
    {
        var marks = new List<ChartMark>();
        // Negative sizes count as zero, and the font size is at least 1, so every derived gap and
        // offset stays positive.
        var w = Math.Max(0, width);
        var h = Math.Max(0, height);
        var fs = Math.Max(1, spec.FontSize);
        var pad = fs * 0.5;
        var small = fs * 0.85;

        double top = pad, bottom = h - pad, left = pad, right = w - pad;
        var data = spec.Data ?? new ChartData();

        // Title across the top.
        if (!string.IsNullOrWhiteSpace(spec.Title))
        {
            var tfs = fs * 1.25;
            marks.Add(Text(w / 2, top + tfs * 0.6, spec.Title.Trim(), tfs, "middle", bold: true, color: TextColor));
            // The title takes 1.4 times its font size, so the plot starts below it.
            top += tfs * 1.4;
        }

        // The legend entries: the categories themselves for a pie (a single series), each series
        // otherwise.
        var pie = spec.Type is ChartType.Pie or ChartType.Doughnut;
        var entries = pie
            ? data.Categories.Select((c, i) => (Label: c, Fill: ChartData.Accent(i))).ToList()
            : data.Series.Select((s, i) => (Label: s.Name, Fill: data.SeriesColor(i))).ToList();

        if (spec.ShowLegend && entries.Count > 0 && spec.LegendPosition == ChartLegendPosition.Right)
        {
            var swatch = fs * 0.8;
            var gap = fs * 0.4;
            var rowH = fs * 1.5;
            // The legend takes at most 40% of the inner width; longer labels are shortened to fit
            // the column rather than squeezing the plot further.
            var maxLabelW = Math.Min(entries.Max(e => swatch + gap + TextWidth(e.Label, small)), (w - 2 * pad) * 0.4);
            var legendLeft = right - maxLabelW;
            var legendTop = (top + bottom) / 2 - entries.Count * rowH / 2;
            for (var i = 0; i < entries.Count; i++)
            {
                var y = legendTop + i * rowH + rowH / 2;
                marks.Add(new ChartMark { Kind = ChartMarkKind.Rect, X = legendLeft, Y = y - swatch / 2, W = swatch, H = swatch, Fill = entries[i].Fill });
                marks.Add(Text(legendLeft + swatch + gap, y, Shorten(entries[i].Label, small, maxLabelW - swatch - gap), small, "start", color: TextColor));
            }

            // The plot's right edge moves left of the legend column with a small gap, so the chart
            // never draws under the legend.
            right = legendLeft - fs * 0.6;
        }
        else if (spec.ShowLegend && entries.Count > 0)
        {
            var swatch = fs * 0.8;
            var gap = fs * 0.4;
            var itemGap = fs;
            var rowH = fs * 1.5;
            var avail = w - 2 * pad;
            // Greedily pack entries into rows of the available width.
            var rows = new List<(List<(string Label, string Fill, double W)> Items, double Width)>();
            var row = new List<(string Label, string Fill, double W)>();
            var rowWidth = 0.0;
            foreach (var e in entries)
            {
                var itemW = swatch + gap + TextWidth(e.Label, small);
                // Wraps only when the row already holds an item, so one entry wider than the row
                // still gets a row of its own instead of looping forever.
                if (row.Count > 0 && rowWidth + itemGap + itemW > avail)
                {
                    rows.Add((row, rowWidth));
                    row = [];
                    rowWidth = 0;
                }

                rowWidth += (row.Count > 0 ? itemGap : 0) + itemW;
                row.Add((e.Label, e.Fill, itemW));
            }

            // Adds the final partly filled row; entries is non-empty here, so it always holds at
            // least one item.
            rows.Add((row, rowWidth));
            var position = spec.LegendPosition;
            // A bottom legend is measured up from the current bottom so its last row sits on the
            // bottom padding.
            var legendTop = position == ChartLegendPosition.Top ? top : bottom - rows.Count * rowH;
            for (var r = 0; r < rows.Count; r++)
            {
                var y = legendTop + r * rowH + rowH / 2;
                var x = (w - rows[r].Width) / 2; // each wrapped row centred
                foreach (var item in rows[r].Items)
                {
                    marks.Add(new ChartMark { Kind = ChartMarkKind.Rect, X = x, Y = y - swatch / 2, W = swatch, H = swatch, Fill = item.Fill });
                    marks.Add(Text(x + swatch + gap, y, item.Label, small, "start", color: TextColor));
                    x += item.W + itemGap;
                }
            }

            if (position == ChartLegendPosition.Top)
            {
                // A small gap after the legend rows keeps swatches clear of the plot's first tick
                // label.
                top = legendTop + rows.Count * rowH + fs * 0.3;
            }
            else
            {
                bottom = legendTop - fs * 0.3;
            }
        }

        // Only what is left of the area after title and legend goes to the chart-type layout.
        if (pie) Pie(spec, data, marks, left, top, right, bottom, small);
        else if (spec.Type == ChartType.Scatter) Scatter(spec, data, marks, left, top, right, bottom, fs, small);
        else Cartesian(spec, data, marks, left, top, right, bottom, fs, small);

        return new ChartScene(w, h, marks);
    }

    private static void Pie(
        ChartSpec spec, ChartData data, List<ChartMark> marks,
        double left, double top, double right, double bottom, double small)
    {
        var values = data.Series.Count > 0 ? data.Series[0] : new ChartSeries();
        // Negative or missing values count as zero, since a slice cannot have negative size; only
        // the first series is plotted.
        var slices = data.Categories.Select((_, i) => Math.Max(0, values.ValueAt(i))).ToList();
        var total = slices.Sum();
        var cx = (left + right) / 2;
        var cy = (top + bottom) / 2;
        // Radius comes from the smaller plot side, so the pie stays round and fits within the
        // space left after the title and legend.
        var radius = Math.Max(0, Math.Min(right - left, bottom - top) / 2);
        var inner = spec.Type == ChartType.Doughnut ? radius * 0.55 : 0;
        // Checked after the geometry so a collapsed area gives no marks at all, not even the
        // empty-total placeholder ring.
        if (radius <= 0) return;
        // With nothing positive to divide, a faint outline ring stands in for the pie instead of
        // dividing by zero.
        if (total <= 0)
        {
            marks.Add(new ChartMark { Kind = ChartMarkKind.Circle, X = cx, Y = cy, R = radius,
                Stroke = TextColor, StrokeWidth = 1, Opacity = 0.3 });
            return;
        }

        var angle = -90.0; // start at twelve o'clock, matching charting convention
        for (var i = 0; i < slices.Count; i++)
        {
            var value = slices[i];
            // Zero slices are skipped so they add neither a mark nor a label; the angle does not
            // move, so later slices stay contiguous.
            if (value <= 0) continue;
            var sweep = value / total * 360;
            marks.Add(new ChartMark
            {
                Kind = ChartMarkKind.Path,
                D = SlicePath(cx, cy, radius, inner, angle, angle + sweep),
                Fill = ChartData.Accent(i),
                Stroke = Separator, // a background-toned rim separates adjoining slices
                StrokeWidth = 1.5,
                Series = 0, // the single series plotted; Category names the slice
                Category = i,
            });
            if (spec.ShowValues)
            {
                // A contrast pair so the value stays legible on any of the six slice colours.
                var rad = (angle + sweep / 2) * Math.PI / 180;
                // A doughnut label sits midway across the ring; a pie label sits at 65% of the
                // radius, away from both the crowded centre and the rim.
                var labelR = inner > 0 ? (radius + inner) / 2 : radius * 0.65;
                marks.Add(Text(cx + labelR * Math.Cos(rad), cy + labelR * Math.Sin(rad),
                    spec.Value(value), small, "middle", bold: true,
                    color: $"@onaccent{(i % 6 + 6) % 6 + 1}") with { Series = 0, Category = i });
            }

            angle += sweep;
        }
    }

    /// <summary>SVG path data for a pie slice (or a doughnut ring when <paramref name="ri"/> is
    /// above zero), from angle <paramref name="a0"/> to <paramref name="a1"/> in degrees, clockwise.
    /// </summary>
    public static string SlicePath(double cx, double cy, double r, double ri, double a0, double a1)
    {
        string P(double rad, double deg) =>
            N(cx + rad * Math.Cos(deg * Math.PI / 180)) + " " + N(cy + rad * Math.Sin(deg * Math.PI / 180));

        var sweep = a1 - a0;
        var sb = new StringBuilder();
        // A sweep of a full circle cannot be drawn as one arc, because start and end coincide and
        // the arc would vanish, so it is drawn as two half arcs.
        if (sweep >= 359.999) // a whole ring (or disc)
        {
            sb.Append("M").Append(P(r, a0)).Append(" A").Append(N(r)).Append(' ').Append(N(r))
              .Append(" 0 1 1 ").Append(P(r, a0 + 180))
              .Append(" A").Append(N(r)).Append(' ').Append(N(r)).Append(" 0 1 1 ").Append(P(r, a0)).Append(" Z");
            // The inner ring runs the other way (sweep flag 0), so with nonzero fill the hole
            // stays empty and the doughnut is not painted solid.
            if (ri > 0)
            {
                sb.Append(" M").Append(P(ri, a0)).Append(" A").Append(N(ri)).Append(' ').Append(N(ri))
                  .Append(" 0 1 0 ").Append(P(ri, a0 + 180))
                  .Append(" A").Append(N(ri)).Append(' ').Append(N(ri)).Append(" 0 1 0 ").Append(P(ri, a0)).Append(" Z");
            }

            return sb.ToString();
        }

        // The large-arc flag must be set past 180 degrees; otherwise the path takes the short way
        // round and draws the complement of the slice.
        var large = sweep > 180 ? "1" : "0";
        if (ri > 0)
        {
            // Doughnut slice: outer arc clockwise, straight in to the inner radius, inner arc back
            // counter-clockwise, then closed.
            sb.Append("M").Append(P(r, a0)).Append(" A").Append(N(r)).Append(' ').Append(N(r))
              .Append(" 0 ").Append(large).Append(" 1 ").Append(P(r, a1))
              .Append(" L").Append(P(ri, a1))
              .Append(" A").Append(N(ri)).Append(' ').Append(N(ri))
              .Append(" 0 ").Append(large).Append(" 0 ").Append(P(ri, a0)).Append(" Z");
        }
        else
        {
            sb.Append("M").Append(N(cx)).Append(' ').Append(N(cy)).Append(" L").Append(P(r, a0))
              .Append(" A").Append(N(r)).Append(' ').Append(N(r)).Append(" 0 ").Append(large)
              .Append(" 1 ").Append(P(r, a1)).Append(" Z");
        }

        return sb.ToString();
    }

    private static void Scatter(
        ChartSpec spec, ChartData data, List<ChartMark> marks,
        double left, double top, double right, double bottom, double fs, double small)
    {
        var cats = data.Categories;
        var series = data.Series;
        // Each category is turned into an X value (ChartFormat.ScatterX), so the X axis is
        // numeric; a spec's fixed bounds apply only to Y.
        var xVals = cats.Select((c, i) => ChartFormat.ScatterX(c, i)).ToList();
        var (xMin, xMax, xTicks) = Axis(xVals);
        var (yMin, yMax, yTicks) = Axis(series.SelectMany(s => cats.Select((_, i) => s.ValueAt(i))), spec.AxisMin, spec.AxisMax);
        var categoryTitle = spec.CategoryAxisTitle?.Trim();
        var valueTitle = spec.ValueAxisTitle?.Trim();
        var hasCategoryTitle = !string.IsNullOrEmpty(categoryTitle);
        var hasValueTitle = !string.IsNullOrEmpty(valueTitle);
        var titleSize = fs * 1.4;

        var plotLeft = left + (hasValueTitle ? titleSize : 0)
                            + (yTicks.Count == 0 ? 0 : yTicks.Max(t => TextWidth(spec.Value(t), small))) + fs * 0.4;
        // Keeps half the widest likely X label, the one at xMax, inside the area, since X tick
        // labels are centred on their ticks.
        var plotRight = right - TextWidth(ChartFormat.Number(xMax), small) / 2;
        var plotTop = top + small * 0.6;
        var plotBottom = bottom - fs * 1.4 - (hasCategoryTitle ? titleSize : 0);
        // Gives up when the plot would be under 4 units on a side, so the scale functions never
        // divide by a vanishing span.
        if (plotRight - plotLeft < 4 || plotBottom - plotTop < 4) return;

        // Values are clamped to the axis range, so points outside fixed bounds are pinned to the
        // plot edge rather than drawn outside it.
        double IX(double x) => plotLeft + (Math.Clamp(x, xMin, xMax) - xMin) / (xMax - xMin) * (plotRight - plotLeft);
        double IY(double y) => plotBottom - (Math.Clamp(y, yMin, yMax) - yMin) / (yMax - yMin) * (plotBottom - plotTop);

        foreach (var t in yTicks)
        {
            if (spec.ShowGridlines) marks.Add(Line(plotLeft, IY(t), plotRight, IY(t), 0.15));
            marks.Add(Text(plotLeft - fs * 0.4, IY(t), spec.Value(t), small, "end", color: TextColor));
        }

        foreach (var t in xTicks)
        {
            if (spec.ShowGridlines) marks.Add(Line(IX(t), plotTop, IX(t), plotBottom, 0.15));
            marks.Add(Text(IX(t), plotBottom + fs * 0.7, ChartFormat.Number(t), small, "middle", color: TextColor));
        }

        // Plain axis lines through zero (drawn before the points, so markers sit on top of them).
        marks.Add(Line(plotLeft, IY(Math.Clamp(0, yMin, yMax)), plotRight, IY(Math.Clamp(0, yMin, yMax)), 0.5));
        marks.Add(Line(IX(Math.Clamp(0, xMin, xMax)), plotTop, IX(Math.Clamp(0, xMin, xMax)), plotBottom, 0.5));
        if (hasCategoryTitle)
            marks.Add(Text((plotLeft + plotRight) / 2, bottom - titleSize / 2, categoryTitle, fs, "middle", bold: true, color: TextColor));
        if (hasValueTitle)
            marks.Add(Text(left + titleSize / 2, (plotTop + plotBottom) / 2, valueTitle, fs, "middle", bold: true, color: TextColor)
                with { Rotate = -90 });

        for (var s = 0; s < series.Count; s++)
        {
            var color = data.SeriesColor(s);
            for (var c = 0; c < cats.Count; c++)
            {
                var x = IX(xVals[c]);
                var v = series[s].ValueAt(c);
                marks.Add(new ChartMark { Kind = ChartMarkKind.Circle, X = x, Y = IY(v),
                    R = Math.Max(3.5, fs * 0.28), Fill = color, Stroke = Separator, StrokeWidth = 1.5, Series = s, Category = c });
                if (spec.ShowValues)
                    marks.Add(Text(x, IY(v) - small, spec.Value(v), small, "middle", color: TextColor)
                        with { Series = s, Category = c });
            }
        }
    }

    /// <summary>One value stacked on category <paramref name="c"/>: positive and negative values
    /// stack separately from zero, so mixed signs grow out on opposite sides of the baseline
    /// instead of cancelling. Returns where the segment starts and ends, and moves that side's
    /// running total to the end.</summary>
    private static (double Baseline, double End) Stack(double[] pos, double[] neg, int c, double v)
    {
        var baseline = v >= 0 ? pos[c] : neg[c];
        var end = baseline + v;
        if (v >= 0) pos[c] = end;
        else neg[c] = end;
        return (baseline, end);
    }

    private static void Cartesian(
        ChartSpec spec, ChartData data, List<ChartMark> marks,
        double left, double top, double right, double bottom, double fs, double small)
    {
        var cats = data.Categories;
        var series = data.Series;
        // At least one band, so an empty category list does not divide the plot width by zero.
        var n = Math.Max(1, cats.Count);
        var stacked = spec.Type is ChartType.StackedColumn or ChartType.StackedBar or ChartType.StackedArea;

        // Stacked charts scale to each category's summed positive and summed negative extent,
        // since the stacks, not single values, reach furthest from zero.
        var values = stacked
            ? cats.SelectMany((_, i) => new[]
            {
                series.Sum(s => Math.Max(0, s.ValueAt(i))),
                series.Sum(s => Math.Min(0, s.ValueAt(i))),
            })
            : series.SelectMany(s => cats.Select((_, i) => s.ValueAt(i)));
        var (axisMin, axisMax, ticks) = Axis(values, spec.AxisMin, spec.AxisMax);
        var horizontal = spec.Type == ChartType.Bar || spec.Type == ChartType.StackedBar;

        var categoryTitle = spec.CategoryAxisTitle?.Trim();
        var valueTitle = spec.ValueAxisTitle?.Trim();
        var hasCategoryTitle = !string.IsNullOrEmpty(categoryTitle);
        var hasValueTitle = !string.IsNullOrEmpty(valueTitle);
        var titleSize = fs * 1.4;

        double plotLeft, plotRight, plotTop, plotBottom;
        var slantLabels = false;
        var slantMax = double.PositiveInfinity;
        if (!horizontal)
        {
            plotLeft = left + (hasValueTitle ? titleSize : 0)
                            + (ticks.Count == 0 ? 0 : ticks.Max(t => TextWidth(spec.Value(t), small))) + fs * 0.4;
            plotRight = right;
            plotTop = top + small * 0.6;
            var longest = cats.Count == 0 ? 0 : cats.Max(c => TextWidth(c, small));
            // Labels are slanted only when the longest is wider than 90% of its band; a single
            // category is never slanted.
            slantLabels = cats.Count > 1 && longest > (plotRight - plotLeft) / n * 0.9;
            if (slantLabels)
            {
                // A 45-degree label rises by its length times sqrt(0.5); this caps that to 40% of
                // the height, with a floor of two text heights.
                slantMax = Math.Max(small * 2, (bottom - top) * 0.4 / Slant);
                // The plot bottom is raised by the vertical extent of the tallest slanted label
                // plus a line of clearance.
                plotBottom = bottom - (Math.Min(longest, slantMax) + small) * Slant
                                    - fs * 0.4 - (hasCategoryTitle ? titleSize : 0);
            }
            else plotBottom = bottom - fs * 1.4 - (hasCategoryTitle ? titleSize : 0);
        }
        else
        {
            plotLeft = left + (hasCategoryTitle ? titleSize : 0)
                            + Math.Min(cats.Count == 0 ? 0 : cats.Max(c => TextWidth(c, small)), (right - left) * 0.35)
                            + fs * 0.4;
            // Keeps half the widest likely value label, the one at the axis maximum, inside the
            // area, since those labels are centred on their ticks.
            plotRight = right - TextWidth(spec.Value(axisMax), small) / 2;
            plotTop = top;
            plotBottom = bottom - fs * 1.4 - (hasValueTitle ? titleSize : 0);
        }

        if (plotRight - plotLeft < 4 || plotBottom - plotTop < 4) return;
        var pw = plotRight - plotLeft;
        var ph = plotBottom - plotTop;

        double Position(double v)
        {
            v = Math.Clamp(v, axisMin, axisMax);
            return horizontal
                ? plotLeft + (v - axisMin) / (axisMax - axisMin) * pw
                : plotBottom - (v - axisMin) / (axisMax - axisMin) * ph;
        }

        foreach (var t in ticks)
        {
            var p = Position(t);
            if (spec.ShowGridlines)
                marks.Add(horizontal ? Line(p, plotTop, p, plotBottom, 0.15) : Line(plotLeft, p, plotRight, p, 0.15));
            marks.Add(horizontal
                ? Text(p, plotBottom + fs * 0.7, spec.Value(t), small, "middle", color: TextColor)
                : Text(plotLeft - fs * 0.4, p, spec.Value(t), small, "end", color: TextColor));
        }

        // The baseline is zero clamped into range, so with fixed bounds that exclude zero, bars
        // grow from the nearest axis edge.
        var zero = Position(Math.Clamp(0, axisMin, axisMax));
        marks.Add(horizontal ? Line(zero, plotTop, zero, plotBottom, 0.5) : Line(plotLeft, zero, plotRight, zero, 0.5));

        var band = (horizontal ? ph : pw) / n;
        for (var c = 0; c < cats.Count; c++)
        {
            var along = band * (c + 0.5);
            marks.Add(horizontal
                ? Text(plotLeft - fs * 0.4, plotTop + along, cats[c], small, "end", color: TextColor)
                : slantLabels
                    ? Text(plotLeft + along, plotBottom + small * 0.6, Shorten(cats[c], small, slantMax), small, "end", color: TextColor) with { Rotate = -45 }
                    : Text(plotLeft + along, plotBottom + fs * 0.7, cats[c], small, "middle", color: TextColor));
        }

        if (hasCategoryTitle)
            marks.Add(horizontal
                ? Text(left + titleSize / 2, (plotTop + plotBottom) / 2, categoryTitle, fs, "middle", bold: true, color: TextColor) with { Rotate = -90 }
                : Text((plotLeft + plotRight) / 2, bottom - titleSize / 2, categoryTitle, fs, "middle", bold: true, color: TextColor));
        if (hasValueTitle)
            marks.Add(horizontal
                ? Text((plotLeft + plotRight) / 2, bottom - titleSize / 2, valueTitle, fs, "middle", bold: true, color: TextColor)
                : Text(left + titleSize / 2, (plotTop + plotBottom) / 2, valueTitle, fs, "middle", bold: true, color: TextColor) with { Rotate = -90 });

        // Line and area charts return early; the code below handles only bar and column types.
        if (spec.Type is ChartType.Line or ChartType.Area or ChartType.StackedArea)
        {
            var area = spec.Type != ChartType.Line;
            var stackPos = new double[cats.Count];
            var stackNeg = new double[cats.Count];
            for (var s = 0; s < series.Count; s++)
            {
                var color = data.SeriesColor(s);
                var lows = new double[cats.Count];
                var highs = new double[cats.Count];
                for (var c = 0; c < cats.Count; c++)
                {
                    var v = series[s].ValueAt(c);
                    (lows[c], highs[c]) = stacked ? Stack(stackPos, stackNeg, c, v) : (0, v);
                }

                var line = new StringBuilder();
                for (var c = 0; c < cats.Count; c++)
                    line.Append(c == 0 ? "M" : " L").Append(N(plotLeft + band * (c + 0.5)))
                        .Append(' ').Append(N(Position(highs[c])));
                // The area fill closes down to the zero line (or, when stacked, back along the
                // series beneath); ToString(1, ...) drops the line's leading "M" so it continues the path.
                if (cats.Count > 0 & area) // an area needs a baseline span to close against
                {
                    var fill = new StringBuilder("M").Append(N(plotLeft + band * 0.5)).Append(' ').Append(N(Position(lows[0])))
                        .Append(" L").Append(line.ToString(1, line.Length - 1));
                    for (var c = cats.Count - 1; c >= 0; c--)
                        if (stacked || c == cats.Count - 1)
                            fill.Append(" L").Append(N(plotLeft + band * (c + 0.5))).Append(' ').Append(N(Position(lows[c])));
                    fill.Append(" Z");
                    // The fill carries no stroke - only the line strokes.
                    marks.Add(new ChartMark { Kind = ChartMarkKind.Path, D = fill.ToString(), Fill = color,
                        Opacity = AreaOpacity, Series = s });
                }

                if (cats.Count > 0)
                    marks.Add(new ChartMark { Kind = ChartMarkKind.Path, D = line.ToString(),
                        Stroke = color, StrokeWidth = Math.Max(2, fs * 0.15), Series = s });
                for (var c = 0; c < cats.Count; c++)
                {
                    var px = plotLeft + band * (c + 0.5);
                    var v = series[s].ValueAt(c);
                    var py = Position(highs[c]);
                    // An area's outline stroke is the line's affordance; markers would double
                    // every selectable point.
                    if (!area)
                        marks.Add(new ChartMark { Kind = ChartMarkKind.Circle, X = px, Y = py,
                            R = Math.Max(3, fs * 0.22), Fill = color, Stroke = Separator, StrokeWidth = 1.5, Series = s, Category = c });
                    if (spec.ShowValues)
                        marks.Add(Text(px, py - small, spec.Value(v), small, "middle", color: TextColor) with { Series = s, Category = c });
                }
            }

            return;
        }

        var seriesCount = Math.Max(1, series.Count);
        // Bars take 70% of the band, centred in it; unstacked series then split that span side by
        // side.
        var barSpan = band * 0.7;
        var width = stacked ? barSpan : barSpan / seriesCount;
        var pos = new double[cats.Count];
        var neg = new double[cats.Count];
        for (var s = 0; s < series.Count; s++)
        {
            var color = data.SeriesColor(s);
            for (var c = 0; c < cats.Count; c++)
            {
                var v = series[s].ValueAt(c);
                var alongOffset = band * c + (band - barSpan) / 2 + (stacked ? 0 : s * width);
                if (stacked)
                {
                    var (baseline, end) = Stack(pos, neg, c, v);
                    var from = Position(baseline);
                    var to = Position(end);
                    var mid = (from + to) / 2;
                    if (!horizontal) // category runs along X, values up the Y axis
                    {
                        marks.Add(new ChartMark { Kind = ChartMarkKind.Rect, X = plotLeft + alongOffset, Y = Math.Min(from, to), W = width, H = Math.Abs(to - from),
                            Fill = color, Stroke = Separator, StrokeWidth = 1, Series = s, Category = c });
                        // Zero-height segments get no label, since text there would overlap the
                        // next segment.
                        if (spec.ShowValues && v != 0)
                            marks.Add(Text(plotLeft + alongOffset + width / 2, mid, spec.Value(v), small, "middle", color: OnColor(color)) with { Series = s, Category = c });
                    }
                    else // stacked bar: categories along Y, values along X
                    {
                        marks.Add(new ChartMark { Kind = ChartMarkKind.Rect, X = Math.Min(from, to), Y = plotTop + alongOffset, W = Math.Abs(to - from), H = width,
                            Fill = color, Stroke = Separator, StrokeWidth = 1, Series = s, Category = c });
                        if (spec.ShowValues && v != 0)
                            marks.Add(Text(mid, plotTop + alongOffset + width / 2, spec.Value(v), small, "middle", color: OnColor(color)) with { Series = s, Category = c });
                    }
                }
                else
                {
                    var end = Position(v);
                    if (!horizontal)
                    {
                        marks.Add(new ChartMark { Kind = ChartMarkKind.Rect, X = plotLeft + alongOffset, Y = Math.Min(zero, end), W = width, H = Math.Abs(end - zero),
                            Fill = color, Series = s, Category = c });
                        if (spec.ShowValues)
                            marks.Add(Text(plotLeft + alongOffset + width / 2, v >= 0 ? end - small * 0.7 : end + small * 0.7,
                                spec.Value(v), small, "middle", color: TextColor) with { Series = s, Category = c });
                    }
                    else
                    {
                        marks.Add(new ChartMark { Kind = ChartMarkKind.Rect, X = Math.Min(zero, end), Y = plotTop + alongOffset, W = Math.Abs(end - zero), H = width,
                            Fill = color, Series = s, Category = c });
                        if (spec.ShowValues)
                            marks.Add(Text(v >= 0 ? end + fs * 0.3 : end - fs * 0.3, plotTop + alongOffset + width / 2,
                                spec.Value(v), small, v >= 0 ? "start" : "end", color: TextColor) with { Series = s, Category = c });
                    }
                }
            }
        }
    }

    /// <summary>The theme's dark-on-accent text token for a filled value/slice label; muted for an
    /// explicit custom colour, which has no paired "on" entry.</summary>
    public static string OnColor(string fill) =>
        fill.StartsWith("@accent", StringComparison.Ordinal) && !fill.Contains('/')
            ? "@on" + fill[1..]
            : TextColor;

    private static ChartMark Text(double x, double y, string text, double size, string anchor,
        bool bold = false, string color = "@text") =>
        new() { Kind = ChartMarkKind.Text, X = x, Y = y, Text = text, Size = size, Anchor = anchor, Bold = bold, Fill = color };

    private static ChartMark Line(double x1, double y1, double x2, double y2, double opacity) =>
        new() { Kind = ChartMarkKind.Line, X = x1, Y = y1, X2 = x2, Y2 = y2, Stroke = TextColor, StrokeWidth = 1, Opacity = opacity };

    private static string N(double v) => ChartFormat.Number(v);

    /// <summary>
    /// sin 45 degrees, the vertical share of a label rotated by -45 degrees.
    /// </summary>
    private static readonly double Slant = Math.Sqrt(0.5);
}
