/* Objects on their layer's timeline as Core's TimelinePlayback plays them: every visibility span, entrance and
   exit reveals, emphasis effects and motion paths. Each layer runs on a clock of its own that its cue points,
   time triggers and the timeline actions (pause, resume, seek) follow. */

var ANIM = { clocks: {}, slide: null, tick: null };
var ANIM_REVEAL_EASE = 'cubic-bezier(0,0,0.58,1)';

/** An easing written by the publisher (CSS: linear or cubic-bezier) at progress t. */
function animEase(css, t) {
  if (t <= 0) return 0;
  if (t >= 1) return 1;
  var m = /cubic-bezier\(([^)]*)\)/.exec(css || ''), c = m ? m[1].split(',').map(Number) : null;
  if (!c && css === 'ease-in') c = [0.42, 0, 1, 1];
  if (!c && css === 'ease-out') c = [0, 0, 0.58, 1];
  if (!c && css === 'ease-in-out') c = [0.42, 0, 0.58, 1];
  if (!c) return t;
  var bz = function (p1, p2, s) { var u = 1 - s; return 3 * u * u * s * p1 + 3 * u * s * s * p2 + s * s * s; };
  var lo = 0, hi = 1, s = t;
  for (var i = 0; i < 40; i++) {
    var x = bz(c[0], c[2], s);
    if (Math.abs(x - t) < 1e-7) break;
    if (x < t) lo = s; else hi = s;
    s = (lo + hi) / 2;
  }
  return bz(c[1], c[3], s);
}

/** Where one play of an animation is at t seconds: its phase in one iteration, or null before/after it. */
function animCycle(t, duration, repeat, loop) {
  if (!(duration > 1e-9) || t < 0) return null;
  var pos = t / duration;
  if (!loop && pos >= Math.max(1, repeat || 1)) return null;
  return pos - Math.floor(pos);
}

function animNeutral() { return { op: 1, sx: 1, sy: 1, rot: 0, x: 0, y: 0, hue: 0, sat: 1, clip: null }; }

/** Eased progress of an entrance or exit at `since` seconds into it, or null outside its window. */
function animRevealing(spec, since) {
  if (!spec || !spec.effect || spec.effect === 'none' || spec.frames) return null;
  var dur = spec.duration > 0 ? spec.duration : 0.5;
  if (since < 0 || since >= dur) return null;
  return Math.min(1.2, Math.max(0, animEase(ANIM_REVEAL_EASE, since / dur)));
}

/** An entrance (or, run backwards, an exit) at progress p: 0 fully hidden, 1 fully shown. */
function animReveal(spec, p, o) {
  p = Math.max(0, Math.min(1, p));
  var f = animNeutral(), d = spec.direction || 'none', sw = num(P.story.slideWidth, 960), sh = num(P.story.slideHeight, 540);
  var x = num(o.x), y = num(o.y), w = num(o.width), h = num(o.height), top = /fromTop/.test(d), lerp = function (a, b) { return a + (b - a) * p; };
  switch (spec.effect) {
    case 'fade': f.op = p; break;
    case 'fly':
      var end = { fromRight: [sw - x, 0], fromTop: [0, -(y + h)], fromBottom: [0, sh - y], fromTopLeft: [-(x + w), -(y + h)],
        fromTopRight: [sw - x, -(y + h)], fromBottomLeft: [-(x + w), sh - y], fromBottomRight: [sw - x, sh - y] }[d] || [-(x + w), 0];
      f.x = end[0] * (1 - p); f.y = end[1] * (1 - p);
      break;
    case 'grow': f.sx = f.sy = lerp(0.3, 1); f.op = p; break;
    case 'zoom': f.sx = f.sy = lerp(1.8, 1); f.op = p; break;
    case 'spin': f.rot = lerp(-180, 0); f.sx = f.sy = lerp(0.4, 1); f.op = p; break;
    case 'wipe':
      var hid = 1 - p, side = { fromRight: 'r', fromTop: 't', fromBottom: 'b', fromTopLeft: 'tl', fromTopRight: 'tr', fromBottomLeft: 'bl', fromBottomRight: 'br' }[d] || 'l';
      f.clip = { l: side.indexOf('l') >= 0 ? hid : 0, r: side.indexOf('r') >= 0 ? hid : 0, t: side.indexOf('t') >= 0 ? hid : 0, b: side.indexOf('b') >= 0 ? hid : 0 };
      break;
    case 'float': f.y = (top ? -40 : 40) * (1 - p); f.op = p; break;
    case 'split':
      var gap = (1 - p) * 0.5;
      f.clip = d === 'fromTop' || d === 'fromBottom' ? { l: 0, r: 0, t: gap, b: gap } : { l: gap, r: gap, t: 0, b: 0 };
      break;
    case 'circle': if (p < 1) f.clip = { circle: 71 * p }; break;
    case 'swivel': f.sx = p < 0.4 ? 0.05 + 0.55 * (p / 0.4) : 0.6 + 0.4 * ((p - 0.4) / 0.6); f.op = Math.min(1, p / 0.4); break;
    case 'bounce':
      var keys = [[0, -60], [0.45, 0], [0.65, -18], [0.8, 0], [0.9, -5], [1, 0]], dy = 0;
      for (var i = 1; i < keys.length; i++) {
        if (p > keys[i][0] && i < keys.length - 1) continue;
        var span = keys[i][0] - keys[i - 1][0];
        dy = keys[i - 1][1] + (keys[i][1] - keys[i - 1][1]) * (span <= 0 ? 1 : Math.max(0, Math.min(1, (p - keys[i - 1][0]) / span)));
        break;
      }
      f.y = dy; f.op = Math.min(1, p / 0.45);
      break;
  }
  return f;
}

/** An emphasis's keyframes at eased progress, blended between the two frames around it. */
function animEmphasisPose(e, since, o) {
  var phase = animCycle(since, e.duration, e.repeat, e.loop), f = animNeutral();
  if (phase === null) return f;
  var fr = e.frames || [], pr = animEase(e.easing, phase);
  if (!fr.length) return f;
  var k = 0;
  while (k < fr.length - 2 && fr[k + 1].offset < pr) k++;
  var a = fr[k], b = fr[Math.min(k + 1, fr.length - 1)], sp = b.offset - a.offset;
  var q = sp <= 1e-9 ? 1 : Math.max(0, Math.min(1, (pr - a.offset) / sp));
  var mix = function (key, neutral) { var x = a[key] == null ? neutral : a[key], y = b[key] == null ? neutral : b[key]; return x + (y - x) * q; };
  f.op = mix('opacity', 1); f.sx = f.sy = mix('scale', 1); f.rot = mix('rotate', 0);
  f.x = mix('tx', 0) / 100 * num(o.width); f.y = mix('ty', 0) / 100 * num(o.height);
  f.hue = mix('hue', 0); f.sat = mix('sat', 1);
  return f;
}

/** A motion path's offset (and turn, when it orients to the path) at `since` seconds; held at its end once done. */
function animPathPose(path, since, o) {
  var s = path.samples || [], f = animNeutral();
  if (!s.length || since < 0) return f;
  var phase = animCycle(since, path.duration, path.repeat, path.loop);
  var du = phase === null ? 1 : animEase(path.easing, phase);
  var sc = Math.max(0, Math.min(1, du)) * (s.length - 1), i = Math.floor(sc), pt;
  if (i >= s.length - 1) pt = s[s.length - 1];
  else {
    var a = s[i], b = s[i + 1], q = sc - i, turn = ((b[2] - a[2]) % 360 + 540) % 360 - 180;
    pt = [a[0] + (b[0] - a[0]) * q, a[1] + (b[1] - a[1]) * q, a[2] + turn * q];
  }
  var sw = num(P.story.slideWidth, 960), sh = num(P.story.slideHeight, 540);
  f.x = (path.absolute ? pt[0] : pt[0] - s[0][0]) * sw / 100 - (path.absolute ? num(o.x) : 0);
  f.y = (path.absolute ? pt[1] : pt[1] - s[0][1]) * sh / 100 - (path.absolute ? num(o.y) : 0);
  if (path.orient) f.rot = pt[2];
  return f;
}

/** A 3D model's depth frames (published from Core's Model3DEffects) at progress pr, blended as Model3DEffects.Sample does. */
function animDepthSample(fr, pr) {
  if (!fr || !fr.length) return null;
  pr = Math.max(0, Math.min(1, pr));
  var k = 0;
  while (k < fr.length - 2 && fr[k + 1].offset < pr) k++;
  var a = fr[k], b = fr[Math.min(k + 1, fr.length - 1)], sp = b.offset - a.offset;
  var q = sp <= 1e-9 ? 1 : Math.max(0, Math.min(1, (pr - a.offset) / sp));
  var mix = function (key, neutral) { var x = a[key] == null ? neutral : a[key], y = b[key] == null ? neutral : b[key]; return x + (y - x) * q; };
  return { rx: mix('rx', 0), ry: mix('ry', 0), rz: mix('rz', 0), tx: mix('tx', 0), ty: mix('ty', 0), op: mix('opacity', 1), sc: mix('scale', 1) };
}

/** A 3D model's arrive/leave entrance (or, backwards, exit) at `since` seconds into it, or null outside its window. */
function animDepthReveal(spec, since, exit) {
  if (!spec || !spec.frames || since < 0) return null;
  var dur = spec.duration > 0 ? spec.duration : 0.5;
  if (since > dur) return null;
  var p = animEase(ANIM_REVEAL_EASE, since / dur);
  return animDepthSample(spec.frames, exit ? 1 - p : p);
}

/** A 3D model's turntable, swing or jump-and-turn at `since` seconds into it, or null outside an active cycle. */
function animDepthEmphasis(e, since) {
  var phase = animCycle(since, e.duration, e.repeat, e.loop);
  return phase === null ? null : animDepthSample(e.depth, animEase(e.easing, phase));
}

/** Puts a depth frame over f as Core's TimelinePlayback.Depth does: fade, scale and shift on the box, the turn (rx, ry,
    rz) on the model, later turns after earlier ones. */
function animDepth(f, d, o) {
  if (!d) return f;
  f.op *= d.op; f.sx *= d.sc; f.sy *= d.sc;
  f.x += d.tx / 100 * num(o.width); f.y += d.ty / 100 * num(o.height);
  f.turn = (f.turn || []).concat([[d.rx, d.ry, d.rz]]);
  return f;
}

function animCombine(f, p) {
  f.op *= p.op; f.sx *= p.sx; f.sy *= p.sy; f.rot += p.rot; f.x += p.x; f.y += p.y; f.hue += p.hue; f.sat *= p.sat;
  return f;
}

/** When an emphasis or path plays: a trigger's playAnimation, else (auto-play) at its start once the object shows. */
function animStartOf(o, a, visibleSince) {
  var played = o._animPlays && o._animPlays[a.id];
  if (played != null) return played;
  return a.auto === false || visibleSince == null ? null : Math.max(num(a.start), visibleSince);
}

/** The object's look at time t of its layer's timeline (tEnd: t held at the layer's end), or null when it is off. */
function animFrame(o, t, hold) {
  var tl = o.timeline || {}, spans = tl.spans || [{ start: 0, untilEnd: true }], tc = Math.min(t, hold);
  var live = find(spans, function (s) { return tc >= num(s.start) && (s.untilEnd ? tc <= hold : tc < num(s.start) + num(s.duration)); });
  var f = null;
  if (live) {
    var p = animRevealing(tl.entrance, tc - num(live.start));
    f = p !== null ? animReveal(tl.entrance, p, o) : animNeutral();
    if (p === null && o.kind === 'model3d') animDepth(f, animDepthReveal(tl.entrance, tc - num(live.start), false), o);
  } else {
    each(spans, function (s) {
      var end = num(s.start) + num(s.duration);
      if (f || s.untilEnd || end >= hold - 1e-9) return;
      var q = animRevealing(tl.exit, tc - end);
      if (q !== null) f = animReveal(tl.exit, 1 - q, o);
      else if (o.kind === 'model3d' && tc >= end) { var d = animDepthReveal(tl.exit, tc - end, true); if (d) f = animDepth(animNeutral(), d, o); }
    });
  }
  var since = live ? num(live.start) : null;
  each(tl.emphasis, function (e) {
    var at = animStartOf(o, e, since);
    if (at === null || t < at) return;
    if (f && !e.depth) animCombine(f, animEmphasisPose(e, t - at, o));
    else if (f && o.kind === 'model3d') animDepth(f, animDepthEmphasis(e, t - at), o);
    animDone(o, e, at, t);
  });
  each(tl.paths, function (path) {
    var at = animStartOf(o, path, since);
    if (at !== null && t >= at) { if (f) animCombine(f, animPathPose(path, t - at, o)); animDone(o, path, at, t); }
  });
  return f;
}

/** Fires animationCompleted once per play of an emphasis or path that does not loop. */
function animDone(o, a, at, t) {
  if (a.loop || t - at < num(a.duration) * Math.max(1, a.repeat || 1)) return;
  o._animDone = o._animDone || {};
  if (o._animDone[a.id] === at) return;
  o._animDone[a.id] = at;
  fire('animationCompleted', function (ev) { return ev.objectId === o.id && (!ev.animationId || ev.animationId === a.id); });
}

/** Puts a frame on the object's element: off hides it; offsets, turn and scale as transforms; fades as a filter. */
function animApply(o, e, f) {
  var key = f ? [f.op, f.sx, f.sy, f.rot, f.x, f.y, f.hue, f.sat, JSON.stringify(f.clip), JSON.stringify(f.turn)].join() : 'off';
  if (o._animKey === key) return;
  o._animKey = key;
  e.classList.toggle('cf-anim-off', !f);
  if (!f) return;
  var s = e.style, fl = [];
  s.translate = f.x || f.y ? px(Math.round(f.x * 100) / 100) + ' ' + px(Math.round(f.y * 100) / 100) : '';
  s.rotate = f.rot ? f.rot + 'deg' : '';
  s.scale = f.sx !== 1 || f.sy !== 1 ? f.sx + ' ' + f.sy : '';
  if (f.op < 1) fl.push('opacity(' + Math.max(0, f.op) + ')');
  if (f.hue) fl.push('hue-rotate(' + f.hue + 'deg)');
  if (f.sat !== 1) fl.push('saturate(' + f.sat + ')');
  s.filter = fl.join(' ');
  if (o.kind === 'model3d') { o._animTurn = f.turn; if (o._model3d && o._model3d.turn) o._model3d.turn(f.turn); }
  var c = f.clip;
  s.clipPath = !c ? '' : c.circle != null ? 'circle(' + c.circle + '% at 50% 50%)'
    : 'inset(' + c.t * 100 + '% ' + c.r * 100 + '% ' + c.b * 100 + '% ' + c.l * 100 + '%)';
}

/** Starts (or, as its revisit setting says, resumes) a layer's clock; true when it resumed where it stopped. */
function animStartLayer(layer) {
  if ((layer.isBase && animSlideOf(layer) === P.slide) || ANIM.slide !== P.slide) {
    ANIM.slide = P.slide; ANIM.clocks = {}; ANIM.gateHeld = null;
    ANIM.tick = setInterval(animTick, 20);
    P.timers.push(ANIM.tick);
    if (!ACTIONS.playAnimation) animActions();
  }
  var old = ANIM.clocks[layer.id];
  var resume = old && !layer.isBase && (layer.revisit === 'resume' || (layer.revisit === 'auto' && !old.ended));
  if (resume) { animRun(old); animObjects(old, animTime(old)); return true; }
  var c = ANIM.clocks[layer.id] = { layer: layer, start: Date.now(), paused: null, user: false, at: [], ended: false };
  if (P.framePaused) { c.user = c.frameHeld = true; animHold(c); }
  each(layer.cuePoints, function (cp) {
    animAt(layer, num(cp.time), function () { fire('cuePointReached', function (ev) { return ev.cuePointId === cp.id; }); });
  });
  animAt(layer, num(layer.duration), function () { c.ended = true; if (P.slide.nextGate) { updateNav(); animGateSay(); } });
  animObjects(c, 0);
  if (P.slide.nextGate === 'layers') updateNav();
  if (P.slide.nextGate || layer.isBase) animGateSay();
  return false;
}

/** Whether the slide's nextGate still holds Next: until its base timeline ended (and, for "layers", every layer showed). */
function animGated() {
  var s = P.slide, base = s && find(s.layers, function (l) { return l.isBase; });
  if (!s || !s.nextGate || !base) return false;
  if (ANIM.slide !== s || !ANIM.clocks[base.id] || !ANIM.clocks[base.id].ended) return true;
  return s.nextGate === 'layers' && !!find(s.layers, function (l) { return !ANIM.clocks[l.id]; });
}

/** Runs fn when the layer's clock reaches t seconds (again after a seek back). */
function animAt(layer, t, fn) {
  var c = ANIM.clocks[layer.id];
  if (c) c.at.push({ t: t, fn: fn, done: false });
}

function animTime(c) { return ((c.paused != null ? c.paused : Date.now()) - c.start) / 1000; }

function animHold(c) { if (c.paused == null) c.paused = Date.now(); }

function animRun(c) { if (c.paused != null) { c.start += Date.now() - c.paused; c.paused = null; } }

/** Every clock moves on: what is due runs, and every timed object of the layer takes its frame. */
function animTick() {
  if (ANIM.slide !== P.slide) return;
  var pausing = find(P.slide.layers, function (l) { return !l.isBase && layerShown(l) && l.pauseBaseTimeline; }), slide = P.slide;
  each(Object.keys(ANIM.clocks), function (id) {
    var c = ANIM.clocks[id], shown = c && layerShown(c.layer);
    if (!c || ANIM.slide !== slide) return;
    if (c.user || !shown || (c.layer.isBase && pausing && animSlideOf(c.layer) === slide)) animHold(c); else animRun(c);
    if (!shown) { animObjects(c, animTime(c), true); return; }
    var t = animTime(c), due = c.at.filter(function (x) { return !x.done && x.t <= t; });
    due.sort(function (a, b) { return a.t - b.t; });
    each(due, function (x) { x.done = true; if (ANIM.slide === P.slide && c === ANIM.clocks[id]) x.fn(); });
    if (ANIM.slide === P.slide) animObjects(c, t);
  });
  if (ANIM.slide === slide) animExtendedTime(slide);
}

/** Hides the base layer's objects while a shown layer with hideBaseDuringExtendedTime runs past the base layer's
    length, until that layer ends or is hidden. */
function animExtendedTime(slide) {
  var base = find(slide.layers, function (l) { return l.isBase; }), be = base && P.layerEls[base.id];
  if (!be) return;
  be.classList.toggle('cf-base-extended', !!find(slide.layers, function (l) {
    var c = l.hideBaseDuringExtendedTime && layerShown(l) && ANIM.clocks[l.id], t = c && animTime(c);
    return c && t > num(base.duration) && t < num(l.duration);
  }));
}

/** Every timed object of a clock's layer takes its frame at t; the media of a hidden layer stop. */
function animObjects(c, t, hidden) {
  var walk = function (list) {
    each(list, function (o) {
      var e = P.objectEls[o.id];
      if (hidden) { if (o._media) timingMedia(o, false, false); }
      else if (e && (o.timeline || o._media)) {
        var f = animFrame(o, t, num(c.layer.duration));
        animApply(o, e, f);
        if (o._media) timingMedia(o, !!f, c.paused == null);
      }
      if (o.children) walk(o.children);
    });
  };
  walk(c.layer.objects);
}

/** Moves a layer's clock to t seconds: what lies ahead of it may run again, what lies behind does not. */
function animSeek(c, t) {
  var now = Date.now();
  c.start = (c.paused != null ? c.paused : now) - t * 1000;
  each(c.at, function (x) { x.done = x.t < t; });
  animTick();
}

/** The clock a timeline action names: a layer, the slide (its base layer), else the trigger's own layer. */
function animClockFor(a, layer) {
  var id = a.targetId;
  if (!id || (P.slide && id === P.slide.id)) id = !a.targetId && layer ? layer.id : (find(P.slide.layers, function (l) { return l.isBase; }) || {}).id;
  return ANIM.clocks[id];
}


/** Plays an object's emphasis or motion path from now (an object of the slide or of its lightbox). */
function animPlay(a) {
  var o = P.objects[a.objectId] || (P.lightboxSlide && indexObjects(P.lightboxSlide)[a.objectId]), c = o && o._layer && ANIM.clocks[o._layer.id];
  if (!c) return;
  o._animPlays = o._animPlays || {};
  var tl = o.timeline || {}, list = (tl.emphasis || []).concat(tl.paths || []);
  each(list, function (x) { if (!a.animationId || x.id === a.animationId) o._animPlays[x.id] = animTime(c); });
  animTick();
}

/** The timeline actions, registered once the trigger part has loaded. */
function animActions() {
  registerAction('cancelJump', function () { ANIM.cancel = true; });
  registerAction('playAnimation', function (a) { animPlay(a); });
  registerAction('moveAlongPath', function (a) { animPlay(a); });
  registerAction('pauseTimeline', function (a, layer) { var c = animClockFor(a, layer); if (c) { c.user = true; animHold(c); } });
  registerAction('resumeTimeline', function (a, layer) { var c = animClockFor(a, layer); if (c) { c.user = false; animRun(c); } });
  registerAction('seekTimeline', function (a, layer) {
    var c = animClockFor(a, layer);
    if (!c) return;
    var dur = Math.max(0, num(c.layer.duration)), cur = animTime(c), raw = a.variableName && getVar(a.variableName) != null ? num(getVar(a.variableName)) : num(a.time);
    var cp = find(c.layer.cuePoints, function (x) { return x.id === a.cuePointId; });
    var t = a.mode === 'start' ? 0 : a.mode === 'end' ? dur : a.mode === 'relative' ? cur + raw : a.mode === 'cuePoint' ? (cp ? num(cp.time) : cur) : raw;
    if (a.then === 'play') { c.user = false; animRun(c); }
    if (a.then === 'pause') { c.user = true; animHold(c); }
    animSeek(c, Math.max(0, Math.min(dur, t)));
  });
}
