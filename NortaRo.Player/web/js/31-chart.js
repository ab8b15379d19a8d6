/* Charts: column, bar, stacked, line, area, pie, doughnut and scatter charts drawn as SVG from the story's chart block, with legend and axis titles. */

var CHART_NS = 'http://www.w3.org/2000/svg';
var CHART_COLORS = ['#2563eb', '#f97316', '#16a34a', '#dc2626', '#9333ea', '#0891b2', '#ca8a04'];

function chartNode(tag, attrs, parent) {
  var n = doc.createElementNS(CHART_NS, tag);
  for (var k in attrs) if (Object.prototype.hasOwnProperty.call(attrs, k)) n.setAttribute(k, attrs[k]);
  if (parent) parent.appendChild(n);
  return n;
}

function chartFormat(v, f) {
  if (!f || (f.decimals == null && !f.thousands && !f.prefix && !f.suffix)) return String(Math.round(v * 100) / 100 || 0);
  var d = f.decimals != null ? Math.max(0, Math.min(4, f.decimals)) : -1, m = Math.abs(v);
  var s = d < 0 ? String(Math.round(m * 100) / 100) : (Math.floor(m * Math.pow(10, d) + 0.5) / Math.pow(10, d)).toFixed(d);
  if (f.thousands) s = s.replace(/^\d+/, function (head) { return head.replace(/\B(?=(\d{3})+$)/g, ','); });
  return (v < 0 && /[1-9]/.test(s) ? '-' : '') + (f.prefix || '') + s + (f.suffix || '');
}

function drawChart(o, e) {
  var c = o.chart, w = o.width || 400, h = o.height || 300;
  e.innerHTML = '';
  var svg = chartNode('svg', { viewBox: '0 0 ' + w + ' ' + h, 'class': 'cf-chart-svg', role: 'img', 'aria-label': c.description || c.title || 'Chart' }, null);
  e.appendChild(svg);
  var fs = c.fontSize || 12, top = c.title ? fs * 2 : fs, left = fs * 3, bottom = 0, right = fs;
  if (c.title) chartNode('text', { x: w / 2, y: fs * 1.3, 'text-anchor': 'middle', 'font-size': fs * 1.2 }, svg).textContent = c.title;
  var series = c.series || [], cats = c.categories || [];
  if (c.variableName && series[c.boundSeries || 0]) series[c.boundSeries || 0].values[c.boundCategory || 0] = num(getVar(c.variableName));
  var type = String(c.type || 'column').toLowerCase(), pie = type === 'pie' || type === 'doughnut';
  if (c.legend) {
    var sides = chartLegend(c, svg, pie ? cats.map(function (cat, i) { return { name: cat, color: CHART_COLORS[i % CHART_COLORS.length] }; })
      : series.map(function (s, si) { return { name: s.name, color: s.color ? color(s.color) : CHART_COLORS[si % CHART_COLORS.length] }; }), w, h, fs, top);
    top = sides.top; bottom = sides.bottom; right = sides.right;
  }
  if (pie) {
    var vals = (series[0] && series[0].values) || [], total = vals.reduce(function (a, b) { return a + Math.max(0, num(b)); }, 0) || 1;
    var cx = (w - right + fs) / 2, cy = (h - bottom + top) / 2, r = Math.min(w - right, h - bottom - top) / 2 - fs, a0 = -Math.PI / 2;
    var r0 = type === 'doughnut' ? r * 0.55 : 0, pt = function (rad, a) { return (cx + rad * Math.cos(a)) + ',' + (cy + rad * Math.sin(a)); };
    each(vals, function (v, i) {
      var a1 = a0 + 2 * Math.PI * Math.max(0, num(v)) / total;
      if (a1 - a0 >= 2 * Math.PI - 1e-6) a1 = a0 + 2 * Math.PI - 1e-4;
      var large = a1 - a0 > Math.PI ? 1 : 0;
      var d = r0 > 0 ? 'M' + pt(r, a0) + 'A' + r + ',' + r + ' 0 ' + large + ' 1 ' + pt(r, a1) + 'L' + pt(r0, a1) + 'A' + r0 + ',' + r0 + ' 0 ' + large + ' 0 ' + pt(r0, a0) + 'Z'
        : 'M' + cx + ',' + cy + 'L' + pt(r, a0) + 'A' + r + ',' + r + ' 0 ' + large + ' 1 ' + pt(r, a1) + 'Z';
      chartNode('path', { d: d, 'class': 'cf-chart-slice', fill: CHART_COLORS[i % CHART_COLORS.length] }, svg)
        .appendChild(chartNode('title', {}, null)).textContent = (cats[i] || '') + ': ' + chartFormat(v, c.format);
      a0 = a1;
    });
    return;
  }
  var stacked = type.indexOf('stacked') === 0, horizontal = type === 'bar' || type === 'stackedbar', scatter = type === 'scatter';
  var all = [], pos = [], neg = [];
  each(series, function (s) { each(s.values, function (v, i) { v = num(v); all.push(v); if (v >= 0) pos[i] = (pos[i] || 0) + v; else neg[i] = (neg[i] || 0) + v; }); });
  if (stacked) all = pos.concat(neg).filter(function (v) { return v != null; });
  var axis = chartAxis(all, c.axisMin, c.axisMax), min = axis.min, max = axis.max;
  if (c.valueAxisTitle || c.categoryAxisTitle) {
    var valueLeft = !horizontal && c.valueAxisTitle, catLeft = horizontal && c.categoryAxisTitle;
    var leftTitle = valueLeft ? c.valueAxisTitle : catLeft ? c.categoryAxisTitle : null, lowTitle = horizontal ? c.valueAxisTitle : c.categoryAxisTitle;
    if (leftTitle) { chartNode('text', { 'class': 'cf-chart-axis-title', x: fs, y: (top + h - bottom) / 2, 'text-anchor': 'middle', 'font-size': fs, 'font-weight': 'bold', transform: 'rotate(-90 ' + fs + ' ' + (top + h - bottom) / 2 + ')' }, svg).textContent = leftTitle; left += fs * 1.4; }
    if (lowTitle) { chartNode('text', { 'class': 'cf-chart-axis-title', x: (left + w - right) / 2, y: h - bottom - fs * 0.3, 'text-anchor': 'middle', 'font-size': fs, 'font-weight': 'bold' }, svg).textContent = lowTitle; bottom += fs * 1.4; }
  }
  bottom += fs * 2.5;
  var tickW = chartTicksWidth(axis.ticks, c.format, fs * 0.85);
  if (horizontal) right = Math.max(right, tickW / 2); else left += Math.max(0, tickW + fs * 0.9 - fs * 3);
  var pw = w - left - right, ph = h - top - bottom;
  var y = function (v) { return top + ph - (Math.min(max, Math.max(min, num(v))) - min) / (max - min) * ph; };
  var x = function (v) { return left + (Math.min(max, Math.max(min, num(v))) - min) / (max - min) * pw; };
  if (horizontal) chartNode('line', { x1: x(Math.max(min, 0)), y1: top, x2: x(Math.max(min, 0)), y2: top + ph, stroke: '#888' }, svg);
  else chartNode('line', { x1: left, y1: y(Math.max(min, 0)), x2: left + pw, y2: y(Math.max(min, 0)), stroke: '#888' }, svg);
  chartValueTicks(c, svg, axis.ticks, horizontal, horizontal ? x : y, { left: left, top: top, right: left + pw, bottom: top + ph }, fs);
  var band = (horizontal ? ph : pw) / Math.max(1, cats.length), n = Math.max(1, series.length);
  var sx = cats.map(function (cat, i) { return /^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$/.test(cat) ? num(cat) : i + 1; });
  var sxAxis = scatter ? chartAxis(sx) : { min: 0, max: 1, ticks: [] }, sxMin = sxAxis.min, sxMax = sxAxis.max;
  var sxAt = function (v) { return left + (v - sxMin) / ((sxMax - sxMin) || 1) * pw; };
  var at = function (i) { return scatter ? sxAt(sx[i]) : left + band * (i + 0.5); };
  each(sxAxis.ticks, function (t) {
    if (c.gridlines !== false) chartNode('line', { x1: sxAt(t), x2: sxAt(t), y1: top, y2: top + ph, stroke: '#ddd' }, svg);
    chartNode('text', { 'class': 'cf-chart-tick', x: sxAt(t), y: h - bottom + fs * 1.5, 'text-anchor': 'middle', 'font-size': fs }, svg).textContent = chartFormat(t);
  });
  each(scatter ? [] : cats, function (cat, i) {
    if (horizontal) chartNode('text', { x: left - fs * 0.4, y: top + band * (i + 0.5), 'text-anchor': 'end', 'dominant-baseline': 'middle', 'font-size': fs }, svg).textContent = cat;
    else chartNode('text', { x: at(i), y: h - bottom + fs * 1.5, 'text-anchor': 'middle', 'font-size': fs }, svg).textContent = cat;
  });
  var base = { p: [], n: [] };
  each(series, function (s, si) {
    var col = s.color ? color(s.color) : CHART_COLORS[si % CHART_COLORS.length];
    if (scatter) {
      each(s.values, function (v, i) { chartNode('circle', { 'class': 'cf-chart-point', cx: at(i), cy: y(v), r: Math.max(3.5, fs * 0.28), fill: col, stroke: '#fff', 'stroke-width': 1.5 }, svg); });
    } else if (type.indexOf('line') >= 0 || type.indexOf('area') >= 0) {
      var lo = s.values.map(function (v, i) { return stacked ? (base.p[i] || 0) : 0; });
      var hi = s.values.map(function (v, i) { return lo[i] + num(v); });
      var pts = hi.map(function (v, i) { return at(i) + ',' + y(v); });
      if (type.indexOf('area') >= 0) {
        var back = lo.map(function (v, i) { return at(i) + ',' + y(v); }).reverse();
        chartNode('polygon', { 'class': 'cf-chart-area', points: pts.concat(back).join(' '), fill: col, 'fill-opacity': stacked ? 0.85 : 0.55, stroke: col }, svg);
        if (stacked) base.p = hi;
      } else chartNode('polyline', { points: pts.join(' '), fill: 'none', stroke: col, 'stroke-width': 2 }, svg);
    } else {
      each(s.values, function (v, i) {
        v = num(v);
        var from = 0;
        if (stacked) { var key = v >= 0 ? 'p' : 'n'; from = base[key][i] || 0; base[key][i] = from + v; }
        var bw = band * 0.8 / (stacked ? 1 : n), off = band * i + band * 0.1 + (stacked ? 0 : bw * si);
        var rect = horizontal
          ? chartNode('rect', { x: Math.min(x(from), x(from + v)), y: top + off, width: Math.abs(x(from + v) - x(from)), height: bw, fill: col }, svg)
          : chartNode('rect', { x: left + off, y: Math.min(y(from + v), y(from)), width: bw, height: Math.abs(y(from + v) - y(from)), fill: col }, svg);
        rect.setAttribute('class', 'cf-chart-bar');
        chartNode('title', {}, rect).textContent = (s.name || '') + ' ' + (cats[i] || '') + ': ' + chartFormat(v, c.format);
        if (c.showValues) {
          if (horizontal) chartNode('text', { x: x(from + v) + 3, y: top + off + bw / 2, 'dominant-baseline': 'middle', 'font-size': fs * 0.9 }, svg).textContent = chartFormat(v, c.format);
          else chartNode('text', { x: left + off + bw / 2, y: y(from + v) - 3, 'text-anchor': 'middle', 'font-size': fs * 0.9 }, svg).textContent = chartFormat(v, c.format);
        }
      });
    }
  });
}

/** The legend: a swatch and name per series (per category for a pie), in a row above or below the plot or in a
    column on its right. Returns the space the plot keeps to (top offset, bottom and right margins). */
function chartLegend(c, svg, entries, w, h, fs, top) {
  var g = chartNode('g', { 'class': 'cf-chart-legend', 'data-position': c.legendPosition || 'bottom' }, svg), sw = fs * 0.8, rowH = fs * 1.5;
  var width = function (t) { return sw + fs * 0.4 + String(t || '').length * fs * 0.55; };
  if (c.legendPosition === 'right') {
    var colW = Math.min(w * 0.4, Math.max.apply(null, entries.map(function (e) { return width(e.name); }).concat([0])));
    var y0 = (top + h) / 2 - entries.length * rowH / 2;
    each(entries, function (e, i) {
      chartNode('rect', { x: w - colW, y: y0 + i * rowH + (rowH - sw) / 2, width: sw, height: sw, fill: e.color }, g);
      chartNode('text', { x: w - colW + sw + fs * 0.4, y: y0 + i * rowH + rowH / 2, 'dominant-baseline': 'middle', 'font-size': fs }, g).textContent = e.name || '';
    });
    return { top: top, bottom: 0, right: colW + fs * 0.6 };
  }
  var total = entries.reduce(function (a, e) { return a + width(e.name) + fs; }, -fs), x = Math.max(0, (w - total) / 2);
  var yRow = c.legendPosition === 'top' ? top : h - rowH;
  each(entries, function (e) {
    chartNode('rect', { x: x, y: yRow + (rowH - sw) / 2, width: sw, height: sw, fill: e.color }, g);
    chartNode('text', { x: x + sw + fs * 0.4, y: yRow + rowH / 2, 'dominant-baseline': 'middle', 'font-size': fs }, g).textContent = e.name || '';
    x += width(e.name) + fs;
  });
  return c.legendPosition === 'top' ? { top: top + rowH + fs * 0.3, bottom: 0, right: fs } : { top: top, bottom: rowH + fs * 0.3, right: fs };
}

registerKind('chart', function (o, e) {
  if (!o.chart) return;
  drawChart(o, e);
  if (o.chart.variableName) P.varWatchers.push(function () { if (doc.body.contains(e)) drawChart(o, e); });
});
