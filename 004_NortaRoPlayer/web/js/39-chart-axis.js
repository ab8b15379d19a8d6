/* A scatter chart's numeric x axis, as Core's ChartLayout.Axis lays it out: zero always inside, about five intervals
   of a nice step (1, 2, 2.5 or 5 times a power of ten), the bounds snapped outward to the step. */

/** The nice step at or above raw spacing. */
function chartNiceStep(raw) {
  if (!(raw > 0) || !isFinite(raw)) return 1;
  var mag = Math.pow(10, Math.floor(Math.log(raw) / Math.LN10)), f = raw / mag;
  return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 2.5 ? 2.5 : f <= 5 ? 5 : 10) * mag;
}

/** The axis over values: { min, max, ticks }. */
function chartAxis(values) {
  var clean = function (v) { return Math.round(v * 1e9) / 1e9; };
  var min = Math.min.apply(null, values.concat([0])), max = Math.max.apply(null, values.concat([0]));
  if (max - min < 1e-9) max = min + 1;
  var step = chartNiceStep((max - min) / 5), lo = Math.floor(min / step + 1e-9) * step, hi = Math.ceil(max / step - 1e-9) * step, ticks = [];
  for (var k = 0, first = Math.ceil(lo / step - 1e-9) * step; k <= Math.floor((hi - first) / step + 1e-9); k++) ticks.push(clean(first + k * step));
  return { min: clean(lo), max: clean(hi), ticks: ticks };
}
