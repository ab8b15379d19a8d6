/* Text formats the editor draws: list markers by style and level, tab stops, run outline, glow and slide links,
   rotated and stacked text, hyphenation and shrink on overflow. */

var FMT_BULLETS = { bullet: '\u2022', circle: '\u25E6', square: '\u25AA', check: '\u2713', arrow: '\u27A4' };

function fmtLetters(n) { var s = ''; for (; n > 0; n = Math.floor((n - 1) / 26)) s = String.fromCharCode(97 + (n - 1) % 26) + s; return s; }

function fmtRoman(n) {
  var vals = [1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1], syms = ['M', 'CM', 'D', 'CD', 'C', 'XC', 'L', 'XL', 'X', 'IX', 'V', 'IV', 'I'], s = '';
  for (var i = 0; i < vals.length; i++) while (n >= vals[i]) { s += syms[i]; n -= vals[i]; }
  return s;
}

/** The marker of the n-th item of a list paragraph, as the editor writes it. */
function fmtListMarker(p, n) {
  var style = String(p.list);
  if (FMT_BULLETS[style]) return p.listSymbol || FMT_BULLETS[style];
  var k = n + Math.max(0, p.listStart != null ? p.listStart : 1) - 1;
  var body = style === 'lowerAlpha' ? fmtLetters(k) : style === 'upperAlpha' ? fmtLetters(k).toUpperCase()
    : style === 'lowerRoman' ? fmtRoman(k).toLowerCase() : style === 'upperRoman' ? fmtRoman(k) : String(k);
  return p.numFormat === 'parentheses' ? '(' + body + ')' : p.numFormat === 'parenthesis' ? body + ')' : body + '.';
}

/** A paragraph's list marker (counted per style and level, restarting after a plain paragraph or another
    style, as the editor does) and level indent. */
function fmtPara(para, p, counts) {
  if (!p.list || p.list === 'none') { counts.n = {}; counts.prev = null; return; }
  if (counts.prev !== p.list) counts.n = {};
  counts.prev = p.list;
  var key = p.list + ':' + (p.level || 0);
  counts.n[key] = (counts.n[key] || 0) + 1;
  para.style.listStyleType = JSON.stringify(fmtListMarker(p, counts.n[key]) + ' ');
  if (p.runs && p.runs[0] && p.runs[0].fontSize) para.style.fontSize = px(p.runs[0].fontSize);
  if (p.listPicture) para.style.listStyleImage = 'url("' + p.listPicture + '")';
  if (p.level) para.style.marginLeft = px((p.indent || 0) + p.level * 24);
  if (p.listColor) para.style.setProperty('--cf-list-color', color(p.listColor));
  if (p.listSize) para.style.setProperty('--cf-list-size', Math.min(400, Math.max(25, p.listSize)) + '%');
}

/** Lays a paragraph's tabs out against its tab stops as the editor does: each tab becomes a spacer that brings the
    text after it (up to the next tab) to the next stop, aligned left, centred, right or on its decimal point; past the
    last stop, tabs go to the next multiple of 48. */
function fmtTabs(para, p) {
  if (para.textContent.indexOf('\t') < 0) return;
  each(para.querySelectorAll('.cf-run'), function (run) {
    var parts = run.textContent.split('\t');
    if (parts.length < 2) return;
    run.textContent = '';
    each(parts, function (t, i) {
      if (i > 0) el('span', 'cf-tab', run);
      if (t) run.appendChild(doc.createTextNode(t));
    });
  });
  var stops = (p.tabs || []).slice().sort(function (a, b) { return a.pos - b.pos; });
  var pr = para.getBoundingClientRect(), k = para.offsetWidth ? pr.width / para.offsetWidth : 1;
  var tabs = para.querySelectorAll('.cf-tab');
  each(tabs, function (tab, i) {
    var x = (tab.getBoundingClientRect().left - para.getBoundingClientRect().left) / (k || 1);
    var r = doc.createRange(), next = tabs[i + 1], dot = null;
    r.setStartAfter(tab);
    if (next) r.setEndBefore(next); else r.setEndAfter(para.lastChild);
    var walk = doc.createTreeWalker(para, 4), n;
    while ((n = walk.nextNode())) {
      if (!r.intersectsNode(n) || dot) continue;
      var at = n.data.indexOf('.');
      if (at >= 0) { dot = doc.createRange(); dot.setStartAfter(tab); dot.setEnd(n, at); }
    }
    var following = r.getBoundingClientRect().width / (k || 1), before = dot ? dot.getBoundingClientRect().width / (k || 1) : following;
    var stop = find(stops, function (s) { return s.pos > x + 0.5; }) || { pos: (Math.floor((x + 0.5) / 48) + 1) * 48, align: 'left' };
    var target = stop.align === 'right' ? stop.pos - following : stop.align === 'center' ? stop.pos - following / 2 : stop.align === 'decimal' ? stop.pos - before : stop.pos;
    tab.style.width = px(Math.max(0, target - x));
  });
}

/** A run's outline, glow and link to a slide (or link tip and same-window link). */
function fmtRun(span, r) {
  var s = span.style;
  if (r.outline) {
    var ow = px(r.outlineWidth || 1);
    s.webkitTextStroke = ow + ' ' + color(r.outline);
    s.paintOrder = 'stroke fill';
  }
  if (r.glow) s.textShadow = (s.textShadow ? s.textShadow + ', ' : '') + '0 0 ' + px(2 * (r.glowSize || 8)) + ' ' + color(r.glow);
  if (r.linkTip) span.title = r.linkTip;
  if (r.linkSame && span.target) span.removeAttribute('target');
  if (r.linkSlide) {
    span.href = '#';
    span.setAttribute('data-slide', r.linkSlide);
    span.addEventListener('click', function (ev) { ev.preventDefault(); ev.stopPropagation(); goToSlide(r.linkSlide); });
  }
}

/** Rotated and stacked text and hyphenation (text that shrinks until it fits its box is sized each time drawRich
    draws it). */
function fmtTextBox(t, box) {
  if (t.direction === 'rotate90' || t.direction === 'rotate270' || t.direction === 'stacked') {
    box.style.writingMode = 'vertical-rl';
    box.classList.add('cf-text-' + t.direction);
  }
  if (t.hyphens) box.style.hyphens = 'auto';
}

/** Shrinks the runs until the text fits its box; a box not drawn yet (on a hidden layer) is sized when it shows, and a
    box whose size changes (a responsive slide laid out again) is sized again from the runs' own sizes. */
function fmtShrink(box) {
  if (!box.getClientRects().length && global.ResizeObserver) {
    var seen = new global.ResizeObserver(function () { if (box.getClientRects().length) { seen.disconnect(); fmtShrink(box); } });
    return seen.observe(box);
  }
  var runs = box.querySelectorAll('.cf-run');
  if (!box.fmtFit && global.ResizeObserver) {
    var w0 = box.clientWidth, h0 = box.clientHeight;
    box.fmtFit = new global.ResizeObserver(function () {
      if (!box.getClientRects().length || (box.clientWidth === w0 && box.clientHeight === h0)) return;
      w0 = box.clientWidth; h0 = box.clientHeight;
      each(box.querySelectorAll('.cf-run'), function (r) { if (r.dataset.size) r.style.fontSize = px(+r.dataset.size); });
      fmtShrink(box);
    });
    box.fmtFit.observe(box);
  }
  for (var scale = 1; scale > 0.3 && box.scrollHeight > box.clientHeight + 1; ) {
    scale -= 0.05;
    each(runs, function (r) {
      if (!r.dataset.size) r.dataset.size = parseFloat(global.getComputedStyle(r).fontSize) || 16;
      r.style.fontSize = px(r.dataset.size * scale);
    });
  }
}
