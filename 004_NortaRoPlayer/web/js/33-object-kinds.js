/* What object kinds draw beyond their basics: inline media captions, timer and meter styles, drop-down
   placeholder and position, button icon placement, hotspot polygons, table cells, scroll panels and zoom regions. */

/** A caption track written inline as cues; the first one shows. */
function fmtCaptions(m, c, i) {
  if (!m.addTextTrack || !global.VTTCue) return;
  var track = m.addTextTrack('captions', c.label || c.lang || '', c.lang || '');
  each(c.cues, function (q) { track.addCue(new global.VTTCue(q.s, q.e, q.sp ? q.sp + ': ' + q.t : q.t)); });
  track.mode = i === 0 ? 'showing' : 'hidden';
}

/** Whole seconds in the timer's format: m:ss, seconds, or h:mm:ss. */
function fmtTime(sec, format) {
  var s = Math.max(0, sec), two = function (v) { return (v < 10 ? '0' : '') + v; };
  if (format === 'seconds') return String(s);
  if (format === 'hoursMinutesSeconds') return Math.floor(s / 3600) + ':' + two(Math.floor(s / 60) % 60) + ':' + two(s % 60);
  return Math.floor(s / 60) + ':' + two(s % 60);
}

/** Draws a meter as the editor does: a ring (stroke capped at 45% of its diameter) or a pill-shaped bar, with its
    label in the middle. shape null draws no meter (a timer shown as text). */
function fmtMeter(e, shape, f, label, thickness, track, value) {
  f = Math.max(0, Math.min(1, f));
  e.classList.toggle('cf-meter-ring', shape === 'ring');
  e.classList.toggle('cf-meter-text', !shape);
  if (shape === 'ring') {
    var w = e.clientWidth || parseFloat(e.style.width) || 100, h = e.clientHeight || parseFloat(e.style.height) || 100;
    var dia = Math.max(1, Math.min(w, h)), sw = Math.min(dia * 0.45, Math.max(1, thickness || 8)), r = dia / 2 - sw / 2, len = 2 * Math.PI * r;
    if (!e._fmtRing) {
      var svg = e._fmtRing = doc.createElementNS(FMT_SVG, 'svg');
      svg.setAttribute('class', 'cf-meter-svg');
      svg.setAttribute('viewBox', '0 0 ' + dia + ' ' + dia);
      each(['cf-meter-track', 'cf-meter-value'], function (cls) {
        var ci = doc.createElementNS(FMT_SVG, 'circle');
        ci.setAttribute('class', cls); ci.setAttribute('cx', dia / 2); ci.setAttribute('cy', dia / 2); ci.setAttribute('r', r);
        ci.setAttribute('fill', 'none'); ci.setAttribute('stroke-width', sw);
        ci.setAttribute('stroke', cls === 'cf-meter-track' ? (color(track) || 'lightgray') : (color(value) || 'steelblue'));
        if (cls === 'cf-meter-value') ci.setAttribute('transform', 'rotate(-90 ' + dia / 2 + ' ' + dia / 2 + ')');
        svg.appendChild(ci);
      });
      e.insertBefore(svg, e.firstChild);
    }
    var arc = e._fmtRing.lastChild;
    arc.setAttribute('stroke-dasharray', (len * f) + ' ' + len);
  } else if (shape === 'bar') {
    var bar = e.querySelector('.cf-progress-bar') || el('div', 'cf-progress-bar', e);
    e.style.backgroundColor = color(track) || 'lightgray';
    if (value) bar.style.backgroundColor = color(value);
    bar.style.width = (100 * f) + '%';
    e.classList.add('cf-meter-bar');
  }
  if (label != null) {
    var lab = e.querySelector('.cf-meter-label') || el('span', 'cf-meter-label', e);
    lab.textContent = label;
  }
}

/** A progress meter's label: the whole percentage, or the value over the maximum. */
function fmtMeterLabel(m, v, f) {
  if (m.label === 'percent') return Math.round(f * 100) + '%';
  if (m.label === 'value') return Math.round(v * 100) / 100 + ' / ' + num(m.maximum, 100);
  return null;
}

/** A drop-down's placeholder, shown while nothing is picked, and the value it writes (text or 1-based position). */
function fmtDropdown(o, d, sel) {
  if (d.placeholder != null && !(d.selected >= 0)) {
    var op = doc.createElement('option');
    op.textContent = d.placeholder; op.value = ''; op.disabled = true; op.hidden = true;
    sel.insertBefore(op, sel.firstChild);
    sel.selectedIndex = 0;
  }
  if (d.writes === 'position') {
    sel.onchange = function () {
      var i = d.placeholder != null && !(d.selected >= 0) ? sel.selectedIndex : sel.selectedIndex + 1;
      if (o.variableName) setVar(o.variableName, i);
    };
  }
}

/** A table cell's alignment and borders, and the table's column widths and row heights. */
function fmtCell(td, c) {
  if (c.align) td.style.textAlign = c.align;
  if (c.valign) td.style.verticalAlign = c.valign === 'center' ? 'middle' : c.valign;
  if (c.borders) each(['t', 'r', 'b', 'l'], function (k, i) {
    var b = c.borders[k], side = ['Top', 'Right', 'Bottom', 'Left'][i];
    td.style['border' + side] = b ? px(b.width) + ' solid ' + color(b.color) : 'none';
  });
}

function fmtTable(t, tb) {
  if (tb.columns && tb.columns.length) {
    var cg = el('colgroup', null, null);
    each(tb.columns, function (w) { el('col', null, cg).style.width = px(w); });
    t.insertBefore(cg, t.firstChild);
    t.style.tableLayout = 'fixed';
  }
  each(t.rows, function (tr, i) { var r = (tb.rows || [])[i]; if (r && r.height) tr.style.height = px(r.height); });
}

/** Zooms the slide into a zoom region's rectangle while the region shows, over its zoom time. */
function fmtZoom(o, e) {
  var r = o.region, se = P.slideEl, s = P.story;
  if (!r || !se || !r.w || !r.h) return;
  var apply = function () {
    se.style.transformOrigin = '0 0';
    se.style.transition = 'transform ' + (o.zoomSeconds != null ? o.zoomSeconds : 1) + 's ease';
    if (e.hidden) { se.style.transform = ''; return; }
    var k = Math.min(s.slideWidth / r.w, s.slideHeight / r.h);
    se.style.transform = 'translate(' + px(s.slideWidth / 2 - k * (r.x + r.w / 2)) + ',' + px(s.slideHeight / 2 - k * (r.y + r.h / 2)) + ') scale(' + k + ')';
    se.setAttribute('data-zoom', o.id);
  };
  if (global.MutationObserver) new global.MutationObserver(apply).observe(e, { attributes: true, attributeFilter: ['hidden'] });
  later(apply, 0);
}

registerDecorator(function (o, e) {
  if (o.kind === 'button' && o.icon && o.icon.place) {
    e.classList.add('cf-icon-' + o.icon.place);
    if (o.icon.place === 'iconOnly' && o.text && !e.getAttribute('aria-label')) e.setAttribute('aria-label', plainText(o.text));
  }
  if (o.kind === 'hotspot' && o.polygon) {
    e.style.clipPath = 'polygon(' + o.polygon.map(function (p) { return (p[0] * 100) + '% ' + (p[1] * 100) + '%'; }).join(', ') + ')';
  }
  if (o.kind === 'container' && o.scroll) {
    e.classList.add('cf-scroll-panel');
    if (o.scroll.scrollbar === false) e.classList.add('cf-scroll-nobar');
  }
  if (o.kind === 'zoomRegion') fmtZoom(o, e);
});
