/* Charts: bar, column, line, area and pie charts drawn as SVG from the story's chart block. */

var CHART_NS = 'http://www.w3.org/2000/svg';
var CHART_COLORS = ['#2563eb', '#f97316', '#16a34a', '#dc2626', '#9333ea', '#0891b2', '#ca8a04'];

function chartNode(tag, attrs, parent) {
  var n = doc.createElementNS(CHART_NS, tag);
  for (var k in attrs) if (Object.prototype.hasOwnProperty.call(attrs, k)) n.setAttribute(k, attrs[k]);
  if (parent) parent.appendChild(n);
  return n;
}

function chartFormat(v, f) {
  if (!f) return String(Math.round(v * 100) / 100);
  var s = Number(v).toFixed(f.decimals || 0);
  if (f.thousands) s = s.replace(/\B(?=(\d{3})+(?!\d))/g, ',');
  return (f.prefix || '') + s + (f.suffix || '');
}

function drawChart(o, e) {
  var c = o.chart, w = o.width || 400, h = o.height || 300;
  e.innerHTML = '';
  var svg = chartNode('svg', { viewBox: '0 0 ' + w + ' ' + h, 'class': 'cf-chart-svg', role: 'img', 'aria-label': c.description || c.title || 'Chart' }, null);
  e.appendChild(svg);
  var fs = c.fontSize || 12, top = c.title ? fs * 2 : fs, left = fs * 3, bottom = fs * 2.5, right = fs;
  if (c.title) chartNode('text', { x: w / 2, y: fs * 1.3, 'text-anchor': 'middle', 'font-size': fs * 1.2 }, svg).textContent = c.title;
  var series = c.series || [], cats = c.categories || [];
  if (c.variableName && series[c.boundSeries || 0]) series[c.boundSeries || 0].values[c.boundCategory || 0] = num(getVar(c.variableName));
  var type = String(c.type || 'column').toLowerCase();
  if (type.indexOf('pie') >= 0 || type.indexOf('doughnut') >= 0) {
    var vals = (series[0] && series[0].values) || [], total = vals.reduce(function (a, b) { return a + Math.max(0, num(b)); }, 0) || 1;
    var cx = w / 2, cy = (h + top) / 2, r = Math.min(w, h - top) / 2 - fs, a0 = -Math.PI / 2;
    each(vals, function (v, i) {
      var a1 = a0 + 2 * Math.PI * Math.max(0, num(v)) / total;
      var large = a1 - a0 > Math.PI ? 1 : 0;
      chartNode('path', { d: 'M' + cx + ',' + cy + 'L' + (cx + r * Math.cos(a0)) + ',' + (cy + r * Math.sin(a0)) + 'A' + r + ',' + r + ' 0 ' + large + ' 1 ' + (cx + r * Math.cos(a1)) + ',' + (cy + r * Math.sin(a1)) + 'Z', fill: CHART_COLORS[i % CHART_COLORS.length] }, svg)
        .appendChild(chartNode('title', {}, null)).textContent = (cats[i] || '') + ': ' + chartFormat(v, c.format);
      a0 = a1;
    });
    return;
  }
  var all = [];
  each(series, function (s) { each(s.values, function (v) { all.push(num(v)); }); });
  var min = c.axisMin != null ? c.axisMin : Math.min(0, Math.min.apply(null, all.concat([0])));
  var max = c.axisMax != null ? c.axisMax : Math.max.apply(null, all.concat([1]));
  if (max === min) max = min + 1;
  var pw = w - left - right, ph = h - top - bottom;
  var y = function (v) { return top + ph - (num(v) - min) / (max - min) * ph; };
  chartNode('line', { x1: left, y1: y(min), x2: left + pw, y2: y(min), stroke: '#888' }, svg);
  if (c.gridlines !== false) for (var g = 1; g <= 4; g++) chartNode('line', { x1: left, x2: left + pw, y1: top + ph * (1 - g / 4), y2: top + ph * (1 - g / 4), stroke: '#ddd' }, svg);
  var band = pw / Math.max(1, cats.length), n = Math.max(1, series.length);
  each(cats, function (cat, i) {
    chartNode('text', { x: left + band * (i + 0.5), y: h - fs * 0.8, 'text-anchor': 'middle', 'font-size': fs }, svg).textContent = cat;
  });
  each(series, function (s, si) {
    var col = s.color ? color(s.color) : CHART_COLORS[si % CHART_COLORS.length];
    if (type.indexOf('line') >= 0 || type.indexOf('area') >= 0) {
      var pts = s.values.map(function (v, i) { return (left + band * (i + 0.5)) + ',' + y(v); });
      chartNode('polyline', { points: pts.join(' '), fill: 'none', stroke: col, 'stroke-width': 2 }, svg);
    } else {
      each(s.values, function (v, i) {
        var bw = band * 0.8 / n, x = left + band * i + band * 0.1 + bw * si;
        var rect = chartNode('rect', { x: x, y: Math.min(y(v), y(0)), width: bw, height: Math.abs(y(v) - y(0)), fill: col }, svg);
        chartNode('title', {}, rect).textContent = (s.name || '') + ' ' + (cats[i] || '') + ': ' + chartFormat(v, c.format);
        if (c.showValues) chartNode('text', { x: x + bw / 2, y: y(v) - 3, 'text-anchor': 'middle', 'font-size': fs * 0.9 }, svg).textContent = chartFormat(v, c.format);
      });
    }
  });
}

registerKind('chart', function (o, e) {
  if (!o.chart) return;
  drawChart(o, e);
  if (o.chart.variableName) P.varWatchers.push(function () { if (doc.body.contains(e)) drawChart(o, e); });
});
