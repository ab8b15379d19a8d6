/* Dials: a round control that sets a number variable by dragging around its arc. */

function dialPath(cx, cy, r, a0, a1) {
  var rad = function (a) { return (a - 90) * Math.PI / 180; };
  var large = Math.abs(a1 - a0) > 180 ? 1 : 0;
  return 'M' + (cx + r * Math.cos(rad(a0))) + ',' + (cy + r * Math.sin(rad(a0))) + 'A' + r + ',' + r + ' 0 ' + large + ' 1 ' + (cx + r * Math.cos(rad(a1))) + ',' + (cy + r * Math.sin(rad(a1)));
}

registerKind('dial', function (o, e) {
  var ns = 'http://www.w3.org/2000/svg', size = 100, min = num(o.minimum), max = num(o.maximum, 100), step = num(o.step, 1);
  var start = num(o.startAngle, -135), sweep = num(o.sweepAngle, 270);
  var value = o.variableName && getVar(o.variableName) != null ? num(getVar(o.variableName)) : num(o.value);
  var svg = doc.createElementNS(ns, 'svg');
  svg.setAttribute('viewBox', '0 0 ' + size + ' ' + size);
  svg.setAttribute('class', 'cf-dial-svg');
  svg.setAttribute('role', 'slider');
  svg.setAttribute('tabindex', '0');
  svg.setAttribute('aria-valuemin', min); svg.setAttribute('aria-valuemax', max);
  var track = doc.createElementNS(ns, 'path'), arc = doc.createElementNS(ns, 'path'), label = doc.createElementNS(ns, 'text');
  track.setAttribute('fill', 'none'); track.setAttribute('stroke', color(o.trackColor) || '#ddd'); track.setAttribute('stroke-width', 8);
  arc.setAttribute('fill', 'none'); arc.setAttribute('stroke', color(o.valueColor) || '#2563eb'); arc.setAttribute('stroke-width', 8);
  label.setAttribute('x', 50); label.setAttribute('y', 56); label.setAttribute('text-anchor', 'middle'); label.setAttribute('font-size', 16);
  track.setAttribute('d', dialPath(50, 50, 40, start, start + sweep));
  svg.appendChild(track); svg.appendChild(arc); svg.appendChild(label);
  e.appendChild(svg);
  var show = function () {
    var f = (value - min) / ((max - min) || 1);
    arc.setAttribute('d', dialPath(50, 50, 40, start, start + Math.max(0.01, sweep * f)));
    label.textContent = o.showValue === false ? '' : String(value);
    svg.setAttribute('aria-valuenow', value);
  };
  var set = function (v) {
    v = Math.min(max, Math.max(min, Math.round((v - min) / step) * step + min));
    if (v === value) return;
    value = v; show();
    if (o.variableName) setVar(o.variableName, value);
  };
  var drag = function (ev) {
    var r = svg.getBoundingClientRect();
    var a = Math.atan2(ev.clientY - (r.top + r.height / 2), ev.clientX - (r.left + r.width / 2)) * 180 / Math.PI + 90;
    var rel = ((a - start) % 360 + 360) % 360;
    if (rel > sweep) return;
    set(min + (max - min) * rel / sweep);
  };
  svg.addEventListener('pointerdown', function (ev) { svg.setPointerCapture(ev.pointerId); drag(ev); svg.onpointermove = drag; });
  svg.addEventListener('pointerup', function () { svg.onpointermove = null; });
  svg.addEventListener('keydown', function (ev) { if (ev.key === 'ArrowUp' || ev.key === 'ArrowRight') set(value + step); if (ev.key === 'ArrowDown' || ev.key === 'ArrowLeft') set(value - step); });
  show();
});
