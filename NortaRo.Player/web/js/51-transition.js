/* Slide transitions, as Core's TransitionFrames composes them: the leaving slide stays on the stage while the
   incoming one moves, fades or shows through a window over it. Fade is the kind a slide without `transition` has. */

var TRANSIT = { from: -1 };

/** Takes the slide being left off the stage (kept to play the transition over); drops one still leaving. */
function transitDetach() {
  each(P.stage.querySelectorAll('.cf-slide-leaving'), function (s) { s.parentNode.removeChild(s); });
  TRANSIT.from = P.slideIndex;
  var old = P.slideEl;
  if (!old || old.parentNode !== P.stage) return null;
  P.stage.removeChild(old);
  old.classList.add('cf-slide-leaving');
  old.setAttribute('aria-hidden', 'true');
  return old;
}

/** The deceleration a transition settles with. */
function transitEase(t) { t = Math.max(0, Math.min(1, t)); return 1 - (1 - t) * (1 - t) * (1 - t); }

/** A number that looks random but is the same every time (TransitionFrames.Hash). */
function transitHash(k) {
  var a = Math.imul(k, -1640531535), mix = Math.imul(a ^ (a >>> 15), -2048144777);
  return ((mix ^ (mix >>> 13)) >>> 0) % 10007 / 10007;
}

function transitRect(x0, y0, x1, y1) { return [[x0, y0], [x1, y0], [x1, y1], [x0, y1]]; }

/** The windows (rings in slide fractions) the incoming slide shows through at progress u, or null for the whole slide. */
function transitClip(kind, vx, vy, u) {
  if (u >= 1) return null;
  var rings = [], vertical = vy === 0, r, c, i;
  switch (kind) {
    case 'wipe': return [vx > 0 ? transitRect(1 - u, 0, 1, 1) : vx < 0 ? transitRect(0, 0, u, 1) : vy > 0 ? transitRect(0, 1 - u, 1, 1) : transitRect(0, 0, 1, u)];
    case 'split': return [vy !== 0 ? transitRect(0, 0.5 - u / 2, 1, 0.5 + u / 2) : transitRect(0.5 - u / 2, 0, 0.5 + u / 2, 1)];
    case 'circle':
      var aspect = num(P.story.slideWidth, 16) / num(P.story.slideHeight, 9), rad = 0.75 * u * Math.sqrt(aspect * aspect + 1) / Math.sqrt(2), ring = [];
      for (i = 0; i < 48; i++) ring.push([0.5 + rad / aspect * Math.cos(2 * Math.PI * i / 48), 0.5 + rad * Math.sin(2 * Math.PI * i / 48)]);
      return [ring];
    case 'dissolve':
      for (r = 0; r < 9; r++) for (c = 0; c < 16; c++) if (transitHash(r * 16 + c) < u) rings.push(transitRect(c / 16, r / 9, (c + 1) / 16, (r + 1) / 9));
      return rings;
    case 'randomBars':
      for (i = 0; i < 64; i++) if (transitHash(i + 1000) < u) rings.push(vertical ? transitRect(i / 64, 0, (i + 1) / 64, 1) : transitRect(0, i / 64, 1, (i + 1) / 64));
      return rings;
    case 'blinds':
      var th = u / 6, toEnd = (vertical ? vx : vy) > 0;
      for (i = 0; i < 6; i++) {
        var lo = toEnd ? (i + 1) / 6 - th : i / 6, hi = toEnd ? (i + 1) / 6 : i / 6 + th;
        rings.push(vertical ? transitRect(lo, 0, hi, 1) : transitRect(0, lo, 1, hi));
      }
      return rings;
    case 'checkerboard':
      for (r = 0; r < 6; r++) for (c = 0; c < 8; c++) {
        var rv = Math.max(0, Math.min(1, 2 * u - ((r + c) % 2)));
        if (rv <= 0) continue;
        var x0 = c / 8, x1 = (c + 1) / 8, y0 = r / 6, y1 = (r + 1) / 6;
        if (vertical) rings.push(vx > 0 ? transitRect(x1 - rv * (x1 - x0), y0, x1, y1) : transitRect(x0, y0, x0 + rv * (x1 - x0), y1));
        else rings.push(vy > 0 ? transitRect(x0, y1 - rv * (y1 - y0), x1, y1) : transitRect(x0, y0, x1, y0 + rv * (y1 - y0)));
      }
      return rings;
    case 'clock':
      if (u > 0) {
        var sweep = 360 * u, steps = Math.max(1, Math.ceil(sweep / 7.5)), wedge = [[0.5, 0.5]];
        for (i = 0; i <= steps; i++) { var an = (-90 + sweep * i / steps) * Math.PI / 180; wedge.push([0.5 + 1.5 * Math.cos(an), 0.5 + 1.5 * Math.sin(an)]); }
        rings.push(wedge);
      }
      return rings;
    case 'diamond':
      if (u > 0) rings.push([[0.5, 0.5 - u], [0.5 + u, 0.5], [0.5, 0.5 + u], [0.5 - u, 0.5]]);
      return rings;
  }
  return null;
}

/** Puts the slides at transition progress u (0 the old slide, 1 the new). */
function transitFrame(kind, vx, vy, u, se, old) {
  var n = se.style, o = old.style, w = se.offsetWidth || num(P.story.slideWidth), h = se.offsetHeight || num(P.story.slideHeight);
  var at = function (x, y) { return x || y ? (x * 100) + '% ' + (y * 100) + '%' : ''; };
  n.opacity = kind === 'fade' || kind === 'zoom' ? u : '';
  n.scale = kind === 'zoom' ? String(0.8 + 0.2 * u) : '';
  n.translate = kind === 'push' || kind === 'cover' ? at(vx * (1 - u), vy * (1 - u)) : '';
  o.translate = kind === 'push' || kind === 'uncover' ? at(-vx * u, -vy * u) : '';
  old.classList.toggle('cf-slide-over', kind === 'uncover');
  var rings = transitClip(kind, vx, vy, u);
  n.clipPath = !rings ? '' : 'path("' + (rings.length ? rings.map(function (ring) {
    return 'M' + ring.map(function (p) { return Math.round(p[0] * w * 10) / 10 + ' ' + Math.round(p[1] * h * 10) / 10; }).join('L') + 'Z';
  }).join('') : 'M0 0Z') + '")';
}

/** Plays the incoming slide's transition over the slide being left. */
function transitPlay(old, slide) {
  if (!old) return;
  var tr = slide.transition || { kind: 'fade', duration: 0.5 }, kind = tr.kind || 'fade', dur = num(tr.duration, 0.5) * 1000, se = P.slideEl;
  if (kind === 'none' || !(dur > 0)) return;
  var d = tr.direction, fwd = P.slideIndex >= TRANSIT.from;
  var v = d === 'fromLeft' ? [-1, 0] : d === 'fromTop' ? [0, -1] : d === 'fromBottom' ? [0, 1] : [1, 0];
  if (!fwd) v = [-v[0], -v[1]];
  P.stage.appendChild(old);
  var started = Date.now();
  var step = function () {
    if (P.slideEl !== se) return;
    var t = (Date.now() - started) / dur;
    if (t >= 1) {
      if (old.parentNode) old.parentNode.removeChild(old);
      se.style.opacity = se.style.scale = se.style.translate = se.style.clipPath = '';
      return;
    }
    transitFrame(kind, v[0], v[1], transitEase(t), se, old);
    later(step, 16);
  };
  transitFrame(kind, v[0], v[1], 0, se, old);
  later(step, 16);
}
