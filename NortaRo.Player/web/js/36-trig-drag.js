/* Trigger events of dragged and moving objects: drag start, dragged over and out of targets, drops on and outside
   targets, objects meeting and objects entering or leaving the slide. */

var TRIG_DRAG_EVENTS = ['dragStart', 'dragOver', 'drop', 'intersect'];

function trigRect(e) { return e && e.getClientRects().length ? e.getBoundingClientRect() : null; }

function trigOverlap(a, b) { return !!(a && b) && a.left < b.right && b.left < a.right && a.top < b.bottom && b.top < a.bottom; }

function trigAt(e, ev) { var r = trigRect(e); return !!r && ev.clientX >= r.left && ev.clientX <= r.right && ev.clientY >= r.top && ev.clientY <= r.bottom; }

/** Where a dragged object can land: the targets its drop and dragOver triggers name, and the question's own. */
function trigDropTargets(id, extra) {
  var out = [];
  each(slideTriggers(), function (x) {
    var ev = x.t.event;
    if ((ev.type === 'drop' || ev.type === 'dragOver') && ev.objectId === id) each(ev.targetIds, function (tid) { if (P.objectEls[tid]) out.push({ id: tid, el: P.objectEls[tid] }); });
  });
  each(extra ? extra() : null, function (t) { out.push({ id: t.el.getAttribute('data-id') || t.id, alias: t.id, el: t.el }); });
  return out;
}

/** The drop target under the pointer; without named targets, any other object there. */
function trigTargetUnder(id, ev, targets) {
  var hit = find(targets, function (t) { return trigAt(t.el, ev); });
  if (hit) return hit.id;
  if (targets.length) return null;
  var me = P.objectEls[id], other = find(Object.keys(P.objectEls), function (k) {
    var e = P.objectEls[k];
    return k !== id && me && !me.contains(e) && !e.contains(me) && trigAt(e, ev);
  });
  return other || null;
}

/** Moves the dragged object's "over" target, firing dragOver: dragged out of the old one, then over the new one. */
function trigDragTo(id, now) {
  var st = trigSlideState(), was = st.drag[id] || null;
  if (was === now) return;
  if (now) st.drag[id] = now; else delete st.drag[id];
  var fits = function (t, target, kind) { return t.objectId === id && (t.kind || 'draggedOver') === kind && (!t.targetIds || !t.targetIds.length || t.targetIds.indexOf(target) >= 0); };
  if (was) fire('dragOver', function (t) { return fits(t, was, 'draggedOut'); });
  if (now) fire('dragOver', function (t) { return fits(t, now, 'draggedOver'); });
}

/** The trigger side of dragging object (or question item) `id`: dragEnable calls move and end. */
function trigDragHooks(id, extra) {
  var moving = false;
  return {
    move: function (ev) {
      if (!moving) { moving = true; fire('dragStart', function (t) { return !!t.objectId && t.objectId === id; }); }
      trigDragTo(id, trigTargetUnder(id, ev, trigDropTargets(id, extra)));
      trigWatch();
    },
    end: function (ev) {
      if (!moving) return;
      moving = false;
      var targets = trigDropTargets(id, extra);
      trigDragTo(id, null);
      fire('drop', function (t) {
        if (t.objectId !== id) return false;
        var on = !!find(targets, function (x) { return ((t.targetIds || []).indexOf(x.id) >= 0 || (t.targetIds || []).indexOf(x.alias) >= 0) && trigAt(x.el, ev); });
        return t.kind === 'droppedOutside' ? !on : on;
      });
      trigWatch();
    }
  };
}

function trigQuestionItem(id) {
  return !!find(Object.keys(P.objects), function (k) {
    var d = P.objects[k].spec && P.objects[k].spec.drag;
    return !!(d && find(d.items, function (it) { return it.objectId === id; }));
  });
}

/** A slide object that a drag trigger names can be dragged, and stays where it is dropped; by keyboard or tap it is
   placed on the targets its triggers name, as a question's drag items are. */
registerDecorator(function (o, e) {
  if (!find(slideTriggers(), function (x) { return TRIG_DRAG_EVENTS.indexOf(x.t.event.type) >= 0 && x.t.event.objectId === o.id; })) return;
  if (P.objects[o.id] !== o || trigQuestionItem(o.id)) return;
  var keys = { id: o.id, spec: { drag: { targets: [] } }, _form: P.slideEl, _dragLive: P.frameLive, _placed: {} }, it = { id: o.id };
  var drop = dragEnable(e, function () { return []; }, function (hit) { dragPlace(keys, it, hit && hit.id); }, trigDragHooks(o.id, null));
  quizDragKeys(keys, it, e, function () { return trigDropTargets(o.id, null); }, drop);
});

/** Checks what no single browser event reports: intersect and objectOnSlide triggers whose test turned. The first
   look on a slide only notes where things are. */
function trigWatch() {
  if (!P.slideEl) return;
  var st = trigSlideState(), turned = [], slideRect = P.slideEl.getBoundingClientRect();
  each(slideTriggers(), function (x) {
    var ev = x.t.event, now;
    if (ev.type === 'intersect') {
      var mine = trigRect(P.objectEls[ev.objectId]);
      now = !!find(ev.otherObjectIds, function (id) { return trigOverlap(mine, trigRect(P.objectEls[id])); });
    } else if (ev.type === 'objectOnSlide') now = trigOverlap(trigRect(P.objectEls[ev.objectId]), slideRect);
    else return;
    var seen = find(st.seen, function (s) { return s.ev === ev; });
    if (!seen) { st.seen.push({ ev: ev, now: now }); return; }
    if (seen.now !== now) { seen.now = now; turned.push(seen); }
  });
  each(turned, function (s) {
    var want = s.ev.type === 'intersect' ? (s.ev.kind === 'ends' ? !s.now : s.now) : (s.ev.kind === 'enters' ? s.now : !s.now);
    if (want) fire(s.ev.type, function (t) { return t === s.ev; });
  });
}

/** A new slide: the window's breakpoint and orientation as they are now, and a watch on objects meeting or entering
   while its triggers ask for one. */
function trigSlideShown() {
  trigWindowChanged();
  if (!find(slideTriggers(), function (x) { return x.t.event.type === 'intersect' || x.t.event.type === 'objectOnSlide'; })) return;
  trigWatch();
  P.timers.push(setInterval(trigWatch, 100));
}
