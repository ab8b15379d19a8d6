/* Trigger events the learner's gestures and the window raise: clicks outside objects, swipes, hovers undone on
   leave, typing pauses, media changes, keys on an object, breakpoint and orientation changes and the course status. */

var TRIG = { slide: null, bp: null, orient: null, course: null, swipe: null };

var TRIG_SWIPE_MIN = 30;

/** The bookkeeping of the current slide, started afresh when the slide changes. */
function trigSlideState() {
  if (TRIG.slide !== P.slide) { TRIG.slide = P.slide; TRIG.undo = {}; TRIG.drag = {}; TRIG.seen = []; TRIG.typing = []; }
  return TRIG;
}

function trigObjectHas(id, target) { var e = P.objectEls[id]; return !!(e && target && e.contains(target)); }

/** A click anywhere on the slide but on the named objects (caught before any object stops it). */
doc.addEventListener('click', function (ev) {
  if (!P.slideEl || !P.slideEl.contains(ev.target)) return;
  fire('clickOutside', function (t) { return !find(t.objectIds || [], function (id) { return trigObjectHas(id, ev.target); }); });
}, true);

/** A drag that a control or a dragged object handles itself is no swipe. */
var TRIG_OWN_DRAGS = 'input, select, textarea, .cf-draggable, .cf-panorama-view, .cf-model3d-box';

function trigSwipeStart(x, y, target) {
  var on = P.slideEl && P.slideEl.contains(target) && !(target.closest && target.closest(TRIG_OWN_DRAGS));
  TRIG.swipe = on ? { x: x, y: y, target: target } : null;
}

/** A swipe: the pointer or finger moves at least TRIG_SWIPE_MIN pixels, mostly along one axis. */
function trigSwipeEnd(x, y) {
  var s = TRIG.swipe;
  TRIG.swipe = null;
  if (!s) return;
  var dx = x - s.x, dy = y - s.y;
  if (Math.max(Math.abs(dx), Math.abs(dy)) < TRIG_SWIPE_MIN) return;
  var dir = Math.abs(dx) >= Math.abs(dy) ? (dx < 0 ? 'left' : 'right') : (dy < 0 ? 'up' : 'down');
  fire('swipe', function (t) { return (t.direction || 'left') === dir && (!t.objectId || trigObjectHas(t.objectId, s.target)); });
}

doc.addEventListener('pointerdown', function (ev) { if (ev.pointerType !== 'touch') trigSwipeStart(ev.clientX, ev.clientY, ev.target); }, true);
doc.addEventListener('pointerup', function (ev) { if (ev.pointerType !== 'touch') trigSwipeEnd(ev.clientX, ev.clientY); }, true);
doc.addEventListener('touchstart', function (ev) { var t = ev.changedTouches[0]; if (t) trigSwipeStart(t.clientX, t.clientY, ev.target); }, { capture: true, passive: true });
doc.addEventListener('touchend', function (ev) { var t = ev.changedTouches[0]; if (t) trigSwipeEnd(t.clientX, t.clientY); }, true);

/** What undoes an action a hover ran, judged before it runs; null when there is nothing to undo. */
function trigReverse(a, layer) {
  switch (a.type) {
    case 'showLayer': return P.shownLayers.indexOf(a.layerId) < 0 ? { type: 'hideLayer', layerId: a.layerId } : null;
    case 'hideLayer':
      var id = a.layerId || (layer && !layer.isBase ? layer.id : null);
      return id && P.shownLayers.indexOf(id) >= 0 ? { type: 'showLayer', layerId: id } : null;
    case 'changeState':
      var prev = P.states[a.objectId];
      return !a.choiceId && prev != null && String(prev).toLowerCase() !== String(a.stateName).toLowerCase() ? { type: 'changeState', objectId: a.objectId, stateName: prev } : null;
    case 'playMedia': return { type: 'pauseMedia', objectId: a.objectId };
    case 'pauseTimeline': return { type: 'resumeTimeline', targetId: a.targetId };
  }
  return null;
}

/** Runs the hover triggers of an object, noting how to undo those that restore on leave. */
function trigHoverEnter(id) {
  var hit = [], st = trigSlideState(), undo = [];
  fire('hover', function (t) { if (t.objectId === id) hit.push(t); return false; });
  each(slideTriggers(), function (x) {
    if (hit.indexOf(x.t.event) < 0) return;
    runTrigger(x.t, x.layer, x.t.event.restoreOnLeave === false ? null : function (a, layer) {
      var r = trigReverse(a, layer);
      if (r) undo.unshift({ a: r, layer: layer });
    });
  });
  if (undo.length) st.undo[id] = undo.concat(st.undo[id] || []);
}

function trigHoverLeave(id) {
  var st = trigSlideState(), undo = st.undo[id];
  delete st.undo[id];
  each(undo, function (u) { runAction(u.a, u.layer); });
}

/** Whether a stateChange event fires as an object changes from `before`: its test (any, all or none of its objects
   in the state, or that ceasing) turns true just now. */
function trigStateFires(ev, id, before) {
  var ids = [ev.objectId].concat(ev.otherObjectIds || []);
  if (ids.indexOf(id) < 0) return false;
  var holds = function (stateOf) {
    var n = ids.filter(function (x) { return String(stateOf(x) || '').toLowerCase() === String(ev.stateName).toLowerCase(); }).length;
    var r = ev.match === 'all' ? n === ids.length : ev.match === 'none' ? n === 0 : n > 0;
    return ev.becomes === false ? !r : r;
  };
  return !holds(function (x) { return x === id ? before : P.states[x]; }) && holds(function (x) { return P.states[x]; });
}

function trigChecked(body) {
  var out = [];
  each(body.querySelectorAll('input'), function (i) { if (i.checked) out.push(i.value); });
  return out;
}

/** Fires choiceSelection for each choice of q selected or deselected since the last time (kept on `holder`). */
function trigChoicesChanged(q, holder, now) {
  var was = holder._trigPicked || [];
  holder._trigPicked = now.slice();
  each(q.choices, function (c) {
    var on = now.indexOf(c.id) >= 0;
    if (on === (was.indexOf(c.id) >= 0)) return;
    fire('choiceSelection', function (ev) { return ev.objectId === q.id && (!ev.choiceId || ev.choiceId === c.id) && (ev.selected !== false) === on; });
  });
}

/** Typing in a text entry: each onInput textEntered trigger fires once the learner pauses for its debounce. */
function trigTyped(o) {
  var st = trigSlideState();
  each(slideTriggers(), function (x) {
    var ev = x.t.event;
    if (ev.type !== 'textEntered' || ev.objectId !== o.id || ev.timing !== 'onInput') return;
    var pending = find(st.typing, function (p) { return p.ev === ev; });
    if (pending) clearTimeout(pending.timer);
    else st.typing.push(pending = { ev: ev });
    pending.timer = later(function () { fire('textEntered', function (t) { return t === ev; }); }, num(ev.debounce, 400));
  });
}

/** A key that "any key" takes: not a modifier, Tab or a function key. */
function trigAnyKey(key) {
  return !!key && !/^(Tab|Alt|Shift|Control|Meta|Dead|AltGraph|CapsLock|Unidentified)$/.test(key) && !/^F\d\d?$/.test(key);
}

/** Media objects: the learner seeks or changes the speed or volume (changes the player makes itself are told by
    trigMediaOwn and fire nothing). */
registerDecorator(function (o, e) {
  var m = o._media;
  if (!m || !e.contains(m)) return;
  trigMediaOwn(m, false);
  var last = m._trigLast;
  var changed = function (change) { fire('mediaChanged', function (t) { return t.objectId === o.id && (!t.change || t.change === change); }); };
  m.addEventListener('seeked', function () { var own = m._trigOwnSeek; m._trigOwnSeek = false; if (!own && !(m.loop && m.currentTime < 0.05)) changed('seek'); });
  m.addEventListener('ratechange', function () { last = m._trigLast; if (m.playbackRate !== last.rate) { last.rate = m.playbackRate; changed('speed'); } });
  m.addEventListener('volumechange', function () {
    last = m._trigLast;
    if (m.volume !== last.volume || m.muted !== last.muted) { last.volume = m.volume; last.muted = m.muted; changed('volume'); }
  });
});

/** The player itself has just changed medium m (sought it when seek, or set its speed or volume): no mediaChanged.
    (A seek before the medium has loaded sets where it starts, and no seeked follows.) */
function trigMediaOwn(m, seek) {
  if (seek && m.readyState) m._trigOwnSeek = true;
  m._trigLast = { volume: m.volume, muted: m.muted, rate: m.playbackRate };
}

/** An object a key press trigger names can take the focus the key press needs. */
registerDecorator(function (o, e) {
  if (!e.hasAttribute('tabindex') && find(slideTriggers(), function (x) { return x.t.event.type === 'keyPress' && x.t.event.objectId === o.id; })) e.tabIndex = 0;
});

/** The breakpoint and orientation of the window; a change fires their triggers. */
function trigWindowChanged() {
  if (!P.story || !P.slide) return;
  var bp = currentBreakpoint(), ori = global.innerHeight > global.innerWidth ? 'portrait' : 'landscape';
  var bpWas = TRIG.bp, oriWas = TRIG.orient;
  TRIG.bp = bp; TRIG.orient = ori;
  if (bpWas && bp !== bpWas) fire('breakpointChanged', function (t) { return !t.breakpoint || t.breakpoint === bp; });
  if (oriWas && ori !== oriWas) fire('orientationChanged', function (t) { return !t.orientation || t.orientation === ori; });
}

global.addEventListener('resize', trigWindowChanged);
global.addEventListener('orientationchange', trigWindowChanged);

/** The course becomes completed, passed or failed; a change fires courseCompletionChanged. */
function trigCourseStatus(status) {
  if (!status || status === TRIG.course) return;
  TRIG.course = status;
  fire('courseCompletionChanged', function (t) { return !t.status || t.status === 'any' || t.status === status; });
}
