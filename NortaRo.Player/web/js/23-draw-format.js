/* Drawing formats the editor shows: shadow, glow, soft edges and reflection; gradient stop transparency, picture fill
   scale and offset, gradient and picture fills of path shapes; open paths, arrowheads, icons and dashes of path shapes;
   dash-dot and long-dash outlines of boxes; picture washout, tint, black and white, focus and mask; focus order,
   headings, fit-to-text boxes, button sets and tooltips. */

var FMT_SVG = 'http://www.w3.org/2000/svg';
var FMT_DASH = { dash: [4, 2], dot: [1, 1.5], dashDot: [4, 2, 1, 2], longDash: [8, 3] };
var FMT_IDS = 0;

/** A colour at an opacity. */
function fmtAlpha(c, a) { return a >= 1 ? c : 'color-mix(in srgb, ' + c + ' ' + Math.round(a * 100) + '%, transparent)'; }

/** Shadow (or else glow, as the editor draws at most one of the two), soft edges and reflection. The blur radii are
    the editor's: sigma is a third of the shadow blur and of twice the glow size. */
function fmtEffects(st, fx) {
  if (!fx) return;
  if (fx.shadow) {
    var sh = fx.shadow, a = (sh.angle != null ? sh.angle : 45) * Math.PI / 180, d = sh.distance || 0;
    st.filter = 'drop-shadow(' + px(Math.round(Math.cos(a) * d)) + ' ' + px(Math.round(Math.sin(a) * d)) + ' ' + px(2 * (sh.blur || 0) / 3) + ' '
      + fmtAlpha(color(sh.color || '#000'), sh.opacity != null ? sh.opacity : 1) + ')';
  } else if (fx.glow) {
    st.filter = 'drop-shadow(0 0 ' + px(4 * (fx.glow.size || 0) / 3) + ' ' + fmtAlpha(color(fx.glow.color), 0.9) + ')';
  }
  if (fx.softEdges > 0) {
    var w = parseFloat(st.width) || 0, h = parseFloat(st.height) || 0;
    var s = px(w > 0 && h > 0 ? Math.min(fx.softEdges, Math.min(w, h) / 2) : fx.softEdges);
    var ramp = function (to) { return 'linear-gradient(to ' + to + ', transparent, #000 ' + s + ', #000 calc(100% - ' + s + '), transparent)'; };
    st.maskImage = ramp('right') + ', ' + ramp('bottom');
    st.maskComposite = 'intersect';
  }
  if (fx.reflection) st.webkitBoxReflect = 'below 2px linear-gradient(to bottom, rgba(0,0,0,.35), transparent 45%)';
}

/** A path shape as the editor draws it: an open path (line, arc, connector, icon) unfilled and stroked in its
    stroke or else its fill colour, with its arrowheads; dashes; an icon in its 24-unit box with a stroke that
    scales with it. */
function fmtShape(o, svg, path) {
  var g = o.geom, open = g.closed === false, sw = o.strokeWidth || 0;
  var paint = !open && fmtSvgFill(svg, o.fill);
  if (paint) path.setAttribute('fill', paint);
  var stroke = o.stroke ? color(o.stroke) : open && o.fill && !/^(linear|radial|picture)\(/i.test(o.fill) ? color(o.fill) : null;
  path.setAttribute('stroke-linejoin', 'round');
  if (open && stroke) { path.setAttribute('stroke', stroke); path.setAttribute('stroke-width', Math.max(1, sw)); }
  if (FMT_DASH[o.strokeDash]) path.setAttribute('stroke-dasharray', FMT_DASH[o.strokeDash].map(function (v) { return v * Math.max(1, sw); }).join(' '));
  if (g.icon) {
    svg.setAttribute('preserveAspectRatio', 'xMidYMid meet');
    path.removeAttribute('vector-effect');
    path.setAttribute('stroke-width', sw * (g.swScale || 0.375));
    path.setAttribute('stroke-linecap', 'round');
  }
  var heads = g.heads || [];
  if (o.shape === 'arrow') {
    var k = Math.max(8, Math.max(1, sw) * 4), w = g.w || o.width, mid = (g.h || o.height) / 2;
    heads = [{ d: 'M' + w + ',' + mid + 'L' + (w - k) + ',' + (mid - k / 2) + 'L' + (w - k) + ',' + (mid + k / 2) + 'Z', filled: true }];
  }
  each(heads, function (hd) {
    if (!stroke) return;
    var head = doc.createElementNS(FMT_SVG, 'path');
    head.setAttribute('d', hd.d);
    head.setAttribute('class', 'cf-arrowhead');
    head.setAttribute('fill', hd.filled ? stroke : 'none');
    head.setAttribute('stroke', stroke);
    head.setAttribute('stroke-width', Math.max(1, sw));
    head.setAttribute('stroke-linejoin', 'round');
    head.setAttribute('vector-effect', 'non-scaling-stroke');
    svg.appendChild(head);
  });
}

/** Shapes the editor draws without an outline path: a line across the middle, in its stroke or else its fill colour;
    the dashes of a box's outline. */
function fmtBoxShape(o, e) {
  if (o.shape === 'line') {
    e.style.background = 'none'; e.style.border = '0';
    var svg = doc.createElementNS(FMT_SVG, 'svg'), line = doc.createElementNS(FMT_SVG, 'path');
    svg.setAttribute('class', 'cf-shape-svg');
    svg.setAttribute('viewBox', '0 0 ' + (o.width || 100) + ' ' + (o.height || 10));
    svg.setAttribute('preserveAspectRatio', 'none');
    line.setAttribute('d', 'M0,' + (o.height || 10) / 2 + 'L' + (o.width || 100) + ',' + (o.height || 10) / 2);
    line.setAttribute('fill', 'none');
    line.setAttribute('stroke', color(o.stroke || o.fill) || '#000');
    line.setAttribute('stroke-width', Math.max(1, o.strokeWidth || 0));
    line.setAttribute('vector-effect', 'non-scaling-stroke');
    if (FMT_DASH[o.strokeDash]) line.setAttribute('stroke-dasharray', FMT_DASH[o.strokeDash].map(function (v) { return v * Math.max(1, o.strokeWidth || 0); }).join(' '));
    svg.appendChild(line);
    e.appendChild(svg);
  }
  if (FMT_DASH[o.strokeDash] && o.stroke && o.shape !== 'line') e.style.borderStyle = o.strokeDash === 'dot' ? 'dotted' : 'dashed';
  if (o.shape !== 'line') fmtBoxDash(o, e, o, o.shape === 'ellipse' || o.shape === 'oval');
}

/** An outline dashed in a pattern CSS borders lack (dash-dot, long dash), drawn as the path shapes' dashes are over the
    box's border, which turns transparent: a rectangle with the box's corners, or an ellipse. Takes away the one an
    earlier look drew. */
function fmtBoxDash(o, e, look, round) {
  var old = e.querySelector(':scope > .cf-dash-svg');
  if (old) e.removeChild(old);
  if (!look.stroke || (look.strokeDash !== 'dashDot' && look.strokeDash !== 'longDash')) return;
  var sw = look.strokeWidth || 1, svg = doc.createElementNS(FMT_SVG, 'svg'), line = doc.createElementNS(FMT_SVG, round ? 'ellipse' : 'rect');
  svg.setAttribute('class', 'cf-dash-svg');
  svg.style.left = svg.style.top = px(-sw / 2);
  svg.style.width = svg.style.height = 'calc(100% + ' + px(sw) + ')';
  if (round) each(['cx', 'cy', 'rx', 'ry'], function (a) { line.setAttribute(a, '50%'); });
  else {
    line.setAttribute('width', '100%'); line.setAttribute('height', '100%');
    line.setAttribute('rx', Math.max(0, (look.cornerRadius || o.cornerRadius || 0) - sw / 2));
  }
  line.setAttribute('fill', 'none');
  line.setAttribute('stroke', color(look.stroke));
  line.setAttribute('stroke-width', sw);
  line.setAttribute('stroke-dasharray', FMT_DASH[look.strokeDash].map(function (v) { return v * Math.max(1, sw); }).join(' '));
  svg.appendChild(line);
  e.appendChild(svg);
  e.style.borderStyle = 'solid';
  e.style.borderColor = 'transparent';
}

/** A gradient stop's colour with its transparency ("color offset tNN"). */
function fmtStopColor(bits) {
  var t = bits[2] && /^t/i.test(bits[2]) ? num(bits[2].slice(1)) : 0;
  return fmtAlpha(color(bits[0]), 1 - Math.max(0, Math.min(100, t)) / 100);
}

/** A picture fill's scale, offset and natural size: a tile repeats at its natural size times the scale, moved by the
    offset. */
function fmtPictureFill(style, fill) {
  var m = /^picture\([^,]*,\s*(tile|stretch),\s*([-\d.]+),\s*([-\d.]+),\s*([-\d.]+),\s*([\d.]+),\s*([\d.]+)\)$/i.exec(fill);
  if (!m || m[1] !== 'tile') return;
  var k = num(m[2], 100) / 100;
  if (num(m[5]) > 0 && num(m[6]) > 0) style.backgroundSize = px(num(m[5]) * k) + ' ' + px(num(m[6]) * k);
  style.backgroundPosition = px(num(m[3])) + ' ' + px(num(m[4]));
}

/** A gradient or stretched picture fill of a path shape, as an SVG paint server; null for other fills. */
function fmtSvgFill(svg, fill) {
  var f = String(fill || ''), m, id = 'cf-fill-' + (++FMT_IDS), defs = doc.createElementNS(FMT_SVG, 'defs'), paint;
  if ((m = /^(linear|radial)\((.*)\)$/i.exec(f))) {
    var parts = m[2].split(','), radial = m[1].toLowerCase() === 'radial';
    paint = doc.createElementNS(FMT_SVG, radial ? 'radialGradient' : 'linearGradient');
    if (!radial) {
      var a = num(parts.shift(), 180) * Math.PI / 180, sx = Math.sin(a) / 2, sy = Math.cos(a) / 2;
      paint.setAttribute('x1', 0.5 - sx); paint.setAttribute('y1', 0.5 + sy); paint.setAttribute('x2', 0.5 + sx); paint.setAttribute('y2', 0.5 - sy);
    }
    each(parts, function (p, i) {
      var bits = p.trim().split(/\s+/), stop = doc.createElementNS(FMT_SVG, 'stop');
      stop.setAttribute('offset', (bits[1] ? num(bits[1]) : i * 100 / Math.max(1, parts.length - 1)) + '%');
      stop.setAttribute('stop-color', color(bits[0]));
      if (bits[2] && /^t/i.test(bits[2])) stop.setAttribute('stop-opacity', 1 - num(bits[2].slice(1)) / 100);
      paint.appendChild(stop);
    });
  } else if ((m = /^picture\(([^,]*),/i.exec(f))) {
    paint = doc.createElementNS(FMT_SVG, 'pattern');
    paint.setAttribute('patternContentUnits', 'objectBoundingBox');
    paint.setAttribute('width', 1); paint.setAttribute('height', 1);
    var img = doc.createElementNS(FMT_SVG, 'image');
    img.setAttribute('href', decodeURIComponent(m[1])); img.setAttribute('width', 1); img.setAttribute('height', 1);
    img.setAttribute('preserveAspectRatio', 'none');
    paint.appendChild(img);
  } else return null;
  paint.setAttribute('id', id);
  defs.appendChild(paint);
  svg.insertBefore(defs, svg.firstChild);
  return 'url(#' + id + ')';
}

function fmtHex(c) {
  var rgba = hexRgba(color(c));
  return rgba ? [rgba[0] / 255, rgba[1] / 255, rgba[2] / 255] : null;
}

/** Tint and black and white, when the publisher did not bake them into the picture: the picture's luma mapped
    through black, the tint colour and white, or cut at one half. Returns the CSS filter that draws it. */
function fmtRecolor(o, e) {
  if (o.recolor !== 'tint' && o.recolor !== 'blackAndWhite') return null;
  var id = 'cf-recolor-' + (++FMT_IDS), t = fmtHex(o.tintColor) || fmtHex('#4472C4');
  var svg = doc.createElementNS(FMT_SVG, 'svg');
  svg.setAttribute('class', 'cf-filter-defs');
  var f = doc.createElementNS(FMT_SVG, 'filter');
  f.setAttribute('id', id);
  f.setAttribute('color-interpolation-filters', 'sRGB');
  var luma = doc.createElementNS(FMT_SVG, 'feColorMatrix'), row = '.2126 .7152 .0722 0 0 ';
  luma.setAttribute('type', 'matrix');
  luma.setAttribute('values', row + row + row + '0 0 0 1 0');
  f.appendChild(luma);
  var ct = doc.createElementNS(FMT_SVG, 'feComponentTransfer');
  each(['R', 'G', 'B'], function (ch, i) {
    var fn = doc.createElementNS(FMT_SVG, 'feFunc' + ch);
    fn.setAttribute('type', o.recolor === 'tint' ? 'table' : 'discrete');
    fn.setAttribute('tableValues', o.recolor === 'tint' ? '0 ' + t[i] + ' 1' : '0 1');
    ct.appendChild(fn);
  });
  f.appendChild(ct);
  svg.appendChild(f);
  e.appendChild(svg);
  return 'url(#' + id + ')';
}

/** Washout (the picture at 45% opacity), the focal point that stays in view, and the outline mask. */
function fmtImage(o, img) {
  if (o.recolor === 'washout') img.style.opacity = 0.45;
  if (o.focus) img.style.objectPosition = o.focus[0] + '% ' + o.focus[1] + '%';
  if (o.mask && o.mask.d) {
    var m = '<svg xmlns="' + FMT_SVG + '" viewBox="0 0 ' + o.mask.w + ' ' + o.mask.h + '" preserveAspectRatio="none"><path d="' + o.mask.d + '"/></svg>';
    img.style.maskImage = 'url("data:image/svg+xml,' + encodeURIComponent(m) + '")';
    img.style.maskSize = '100% 100%';
    img.style.maskRepeat = 'no-repeat';
  }
}

/** The author's focus order (positive tab indexes come first, in order) and heading levels. */
registerDecorator(function (o, e) {
  var a = o.a11y;
  if (!a) return;
  if (a.tabIndex > 0) e.tabIndex = a.tabIndex;
  if (a.heading > 0) { e.setAttribute('role', 'heading'); e.setAttribute('aria-level', a.heading); }
});

/** A box that resizes to fit its text grows with it; a member of a button set stays selected when clicked and
    deselects the other members; a tooltip shows after its delay on its side of the object. */
registerDecorator(function (o, e) {
  if (o.fitText && !e.classList.contains('cf-node')) e.style.height = 'auto';
  if (o.buttonSet) {
    e.setAttribute('data-button-set', o.buttonSet);
    e.addEventListener('click', function () {
      later(function () {
        each(P.slideEl.querySelectorAll('[data-button-set]'), function (m) {
          if (m.getAttribute('data-button-set') !== o.buttonSet) return;
          var id = m.getAttribute('data-id');
          setState(id, id === o.id ? 'Selected' : 'Normal');
        });
      }, 0);
    });
  }
  if (o.tooltip && o.tooltip.text) fmtTooltip(o.tooltip, e);
});

function fmtTooltip(tip, e) {
  var box = null, timer = null;
  e.addEventListener('mouseenter', function () {
    e.removeAttribute('title');
    timer = later(function () {
      var side = tip.placement && tip.placement !== 'auto' ? tip.placement : (e.offsetTop > 40 ? 'top' : 'bottom');
      box = el('div', 'cf-tooltip cf-tooltip-' + side, e);
      box.setAttribute('role', 'tooltip');
      box.textContent = tip.text;
    }, tip.delay || 0);
  });
  e.addEventListener('mouseleave', function () {
    clearTimeout(timer);
    if (box && box.parentNode) box.parentNode.removeChild(box);
    box = null;
    e.title = tip.text;
  });
}
