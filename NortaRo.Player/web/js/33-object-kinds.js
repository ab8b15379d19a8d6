/* What object kinds draw beyond their basics: inline media captions, media control bar, play on click, hiding,
   transcript, new window and audio description; timer and meter styles, drop-down
   placeholder and position, markers, choice glyphs, button icon placement, hotspot polygons, table cells, scroll panels
   and zoom regions. */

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

/** A timer's run variable: true while it runs; setting it starts or pauses the timer. */
function fmtTimerRun(t, timer) {
  if (!t.runVariable) return;
  var start = timer.start, pause = timer.pause;
  timer.start = function () { start.call(timer); setVar(t.runVariable, true); };
  timer.pause = function () { pause.call(timer); setVar(t.runVariable, false); };
  setVar(t.runVariable, t.autoStart !== false, true);
  P.varWatchers.push(function () { if (getVar(t.runVariable) === true || getVar(t.runVariable) === 'true') timer.start(); else timer.pause(); });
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

/** A marker as the editor draws it: a dot in its colour with its icon in white (and, when it pulses, a dashed ring until
    the learner opens it), and a label box placed from the dot's centre, in its fill and outline, with its title, body
    and pointer, opened on click or hover. */
function fmtMarker(o, e, mk) {
  var b = e.querySelector('.cf-marker-button'), pop = e.querySelector('.cf-marker-pop');
  if (!b || !pop) return;
  var size = Math.max(4, Math.min(o.width || 24, o.height || 24)), cx = (o.width || size) / 2, cy = (o.height || size) / 2;
  b.textContent = '';
  e.style.background = 'none';
  b.style.background = color(mk.color) || '#2B7DE9';
  b.style.width = b.style.height = px(size);
  if (mk.pulse) {
    b.classList.add('cf-marker-pulse'); b.style.outlineColor = b.style.background;
    (mk.open === 'hover' ? e : b).addEventListener(mk.open === 'hover' ? 'mouseenter' : 'click', function () { b.classList.remove('cf-marker-pulse'); });
  }
  var svg = doc.createElementNS(FMT_SVG, 'svg'), path = doc.createElementNS(FMT_SVG, 'path');
  svg.setAttribute('viewBox', '-2 -2 28 28'); svg.setAttribute('class', 'cf-marker-icon');
  path.setAttribute('d', mk.iconPath || ''); path.setAttribute('fill', 'none'); path.setAttribute('stroke', '#fff');
  path.setAttribute('stroke-width', 2.2); path.setAttribute('stroke-linecap', 'round'); path.setAttribute('stroke-linejoin', 'round');
  svg.appendChild(path); b.appendChild(svg);
  var lb = mk.label || [size, -size, 200, 120], ps = pop.style;
  ps.left = px(cx + lb[0]); ps.top = px(cy + lb[1]); ps.width = px(lb[2]); ps.minHeight = px(lb[3]); ps.minWidth = '0';
  ps.background = color(mk.fill) || '#fff';
  ps.border = px(mk.outlineWidth != null ? mk.outlineWidth : 1) + ' solid ' + (color(mk.outline) || '#5B6472');
  if (mk.textColor) ps.color = color(mk.textColor);
  var title = pop.querySelector('strong');
  if (title) {
    if (mk.titleSize) title.style.fontSize = px(mk.titleSize);
    if (mk.titleFont) title.style.fontFamily = mk.titleFont;
    if (mk.titleColor) title.style.color = color(mk.titleColor);
  }
  if (mk.body && !o.content) renderRich(mk.body, el('div', null, pop));
  if (mk.pointer) fmtPointer(pop, mk.pointer, lb, ps.background);
  if (mk.open === 'hover') {
    e.addEventListener('mouseenter', function () { pop.hidden = false; });
    e.addEventListener('mouseleave', function () { pop.hidden = true; });
  }
}

/** A marker pop-up's pointer: the triangle p (three x, y pairs from the dot's centre) in the box's fill. */
function fmtPointer(pop, p, lb, fill) {
  var ptr = doc.createElementNS(FMT_SVG, 'svg'), tri = doc.createElementNS(FMT_SVG, 'polygon');
  ptr.setAttribute('class', 'cf-marker-pointer');
  tri.setAttribute('points', [0, 2, 4].map(function (i) { return (p[i] - lb[0]) + ',' + (p[i + 1] - lb[1]); }).join(' '));
  tri.setAttribute('fill', fill);
  ptr.appendChild(tri); pop.appendChild(ptr);
}

/** A check box's or radio button's glyph at the editor's size (the label font's, within its box) and label size. */
function fmtChoice(o, e) {
  var input = e.querySelector('input'), label = e.querySelector('.cf-choice span');
  if (!input || !o.glyphFont) return;
  var side = Math.min(Math.max(10, Math.min(64, o.glyphFont * 20 / 22)), o.glyphBox != null ? o.glyphBox : Infinity);
  input.style.width = input.style.height = px(side);
  input.style.margin = '0 0 0 6px';
  input.style.accentColor = color('@accent1');
  if (label) label.style.fontSize = px(o.glyphFont);
}

/** A medium's own control bar (without the parts the author hid), play on click, hiding while it does not play, a
    transcript, a video that opens in a window of its own, and its audio description (a described version or track, or
    description-only audio) while the learner has it on. */
function fmtMedia(o, e) {
  var m = o._media;
  if (!m) return;
  var hide = o.controlsHide || [];
  if (o.controlsStyle === 'custom') {
    m.controls = false;
    var bar = el('div', 'cf-media-bar', e), play = el('button', 'cf-media-play', bar);
    play.type = 'button'; play.textContent = frameLabel('play', 'Play');
    play.onclick = function () { if (m.paused) { var p = m.play(); if (p && p.catch) p.catch(function () {}); } else m.pause(); };
    m.addEventListener('play', function () { play.textContent = frameLabel('pause', 'Pause'); });
    m.addEventListener('pause', function () { play.textContent = frameLabel('play', 'Play'); });
    var range = function (cls, label, max, step, get, set, evt) {
      var r = el('input', cls, bar);
      r.type = 'range'; r.min = 0; r.max = max; r.step = step; r.value = get(); r.setAttribute('aria-label', label);
      r.oninput = function () { set(num(r.value)); };
      m.addEventListener(evt, function () { r.value = get(); if (cls === 'cf-media-seek') r.max = m.duration || 0; });
    };
    if (hide.indexOf('seek') < 0) range('cf-media-seek', 'Seek', m.duration || 0, 0.1, function () { return m.currentTime; }, function (v) { m.currentTime = v; }, 'timeupdate');
    if (hide.indexOf('volume') < 0) range('cf-media-volume', 'Volume', 1, 0.05, function () { return m.muted ? 0 : m.volume; }, function (v) { m.volume = v; m.muted = v === 0; }, 'volumechange');
    if (hide.indexOf('speed') < 0) {
      var sp = el('select', 'cf-media-speed', bar);
      sp.setAttribute('aria-label', frameLabel('playbackSpeed', 'Playback speed'));
      each([0.5, 1, 1.25, 1.5, 2], function (v) { var op = el('option', null, sp); op.value = v; op.textContent = v + '\u00d7'; });
      sp.value = '1'; sp.onchange = function () { m.playbackRate = num(sp.value, 1); };
    }
    if (hide.indexOf('fullscreen') < 0) {
      var fs = el('button', 'cf-media-fullscreen', bar);
      fs.type = 'button'; fs.textContent = 'Full screen';
      fs.onclick = function () { if (m.requestFullscreen) m.requestFullscreen(); };
    }
  }
  if (o.playOnClick) m.addEventListener('click', function () { if (m.paused) { var p = m.play(); if (p && p.catch) p.catch(function () {}); } else m.pause(); });
  if (o.hideWhenNotPlaying) {
    var show = function () { e.style.visibility = m.paused || m.ended ? 'hidden' : ''; };
    each(['play', 'pause', 'ended'], function (ev) { m.addEventListener(ev, show); });
    if (!o.autoPlay) e.style.visibility = 'hidden';
  }
  if (o.transcript) {
    var det = el('details', 'cf-transcript', e), sum = el('summary', null, det);
    sum.textContent = frameLabel('transcript', 'Transcript');
    el('div', 'cf-transcript-text', det).textContent = o.transcript;
  }
  if (o.newWindow) {
    m.style.display = 'none';
    var open = el('button', 'cf-media-window', e);
    open.type = 'button'; open.textContent = 'Play video';
    open.onclick = function () { global.open(o.mediaUrl, '_blank', o.newWindow.w ? 'width=' + o.newWindow.w + ',height=' + o.newWindow.h : undefined); };
  }
}

registerDecorator(function (o, e) {
  if (o.kind === 'video' || o.kind === 'audio') fmtMedia(o, e);
  if (o.kind === 'marker' && o.marker) fmtMarker(o, e, o.marker);
  if (o.kind === 'checkbox' || o.kind === 'radio') fmtChoice(o, e);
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
