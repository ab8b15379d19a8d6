/* The numeric axes, as Core's ChartLayout.Axis lays them out (a scatter chart's x axis, every chart's value axis): zero
   always inside, about five intervals of a nice step (1, 2, 2.5 or 5 times a power of ten), the bounds snapped outward
   to the step; and the value axis's labels and gridlines at its ticks. */

/** The nice step at or above raw spacing. */
function chartNiceStep(raw) {
  if (!(raw > 0) || !isFinite(raw)) return 1;
  var mag = Math.pow(10, Math.floor(Math.log(raw) / Math.LN10)), f = raw / mag;
  return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 2.5 ? 2.5 : f <= 5 ? 5 : 10) * mag;
}

/** The axis over values: { min, max, ticks }; a fixed bound (the author's axis minimum or maximum) is kept as it is. */
function chartAxis(values, fixedMin, fixedMax) {
  var clean = function (v) { return Math.round(v * 1e9) / 1e9; };
  var min = Math.min.apply(null, values.concat([0])), max = Math.max.apply(null, values.concat([0]));
  if (fixedMin != null) min = fixedMin;
  if (fixedMax != null) max = fixedMax;
  if (max - min < 1e-9) { if (fixedMax != null && fixedMin == null) min = max - 1; else max = min + 1; }
  var step = chartNiceStep((max - min) / 5), lo = fixedMin != null ? min : Math.floor(min / step + 1e-9) * step;
  var hi = fixedMax != null ? max : Math.ceil(max / step - 1e-9) * step, ticks = [];
  for (var k = 0, first = Math.ceil(lo / step - 1e-9) * step; k <= Math.floor((hi - first) / step + 1e-9); k++) ticks.push(clean(first + k * step));
  return { min: clean(lo), max: clean(hi), ticks: ticks };
}

/** The widest value label, at Core's text width (0.55 of the font size a character). */
function chartTicksWidth(ticks, format, size) {
  return Math.max.apply(null, ticks.map(function (t) { return chartFormat(t, format).length * size * 0.55; }).concat([0]));
}

/** The value axis's labels (in the chart's number format) and gridlines at its ticks: left of the plot, or under it
    for a bar chart. at places a value; plot is the plot's left, top, right and bottom. */
function chartValueTicks(c, svg, ticks, horizontal, at, plot, fs) {
  each(ticks, function (t) {
    var p = at(t);
    if (c.gridlines !== false) chartNode('line', horizontal ? { x1: p, x2: p, y1: plot.top, y2: plot.bottom, stroke: '#ddd' } : { x1: plot.left, x2: plot.right, y1: p, y2: p, stroke: '#ddd' }, svg);
    chartNode('text', horizontal ? { 'class': 'cf-chart-value-tick', x: p, y: plot.bottom + fs * 1.5, 'text-anchor': 'middle', 'font-size': fs * 0.85 }
      : { 'class': 'cf-chart-value-tick', x: plot.left - fs * 0.4, y: p, 'text-anchor': 'end', 'dominant-baseline': 'middle', 'font-size': fs * 0.85 }, svg).textContent = chartFormat(t, c.format);
  });
}
