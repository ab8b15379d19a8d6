/* Drag-and-drop questions: items (chips in the question, or the slide objects they name) dragged onto targets;
   graded by where they land. */

function dragPlace(q, item, targetId) {
  q._placed = q._placed || {};
  if (targetId) q._placed[item.id] = targetId; else delete q._placed[item.id];
}

/** Lets an element be dragged; on release it reports the target element under the pointer. Optional hooks hear each
   move and the release (the drag triggers, trigDragHooks). */
function dragEnable(node, targets, onDrop, hooks) {
  var start = null, dx = 0, dy = 0, down = null;
  var centre = function (hit) {
    var a = node.getBoundingClientRect(), b = hit.el.getBoundingClientRect();
    dx += (b.left + b.width / 2 - a.left - a.width / 2) / (P.scale || 1); dy += (b.top + b.height / 2 - a.top - a.height / 2) / (P.scale || 1);
    node.style.transform = 'translate(' + dx + 'px,' + dy + 'px)';
  };
  var back = function () { dx = 0; dy = 0; node.style.transform = ''; };
  node.classList.add('cf-draggable');
  node.style.touchAction = 'none';
  // Drawn again (a reset question re-renders over the same slide objects): the old drag lets go first.
  if (node._dragOff) node._dragOff();
  var down_, move_, up_;
  node.addEventListener('pointerdown', down_ = function (ev) {
    if (node.closest('.cf-locked')) return;
    ev.preventDefault(); ev.stopPropagation();
    start = [ev.clientX - dx * (P.scale || 1), ev.clientY - dy * (P.scale || 1)];
    down = [ev.clientX, ev.clientY];
    try { node.setPointerCapture(ev.pointerId); } catch (e) { /* a synthetic pointer */ }
    node.classList.add('cf-dragging');
  });
  node.addEventListener('pointermove', move_ = function (ev) {
    if (!start) return;
    dx = (ev.clientX - start[0]) / (P.scale || 1); dy = (ev.clientY - start[1]) / (P.scale || 1);
    node.style.transform = 'translate(' + dx + 'px,' + dy + 'px)';
    if (hooks) hooks.move(ev);
  });
  node.addEventListener('pointerup', up_ = function (ev) {
    if (!start) return;
    start = null;
    node.classList.remove('cf-dragging');
    if (node._quizTap && Math.abs(ev.clientX - down[0]) < 5 && Math.abs(ev.clientY - down[1]) < 5) { node._quizTap(); return; }
    var hit = find(targets(), function (t) {
      var r = t.el.getBoundingClientRect();
      return ev.clientX >= r.left && ev.clientX <= r.right && ev.clientY >= r.top && ev.clientY <= r.bottom;
    });
    if (hooks) hooks.end(ev);
    onDrop(hit, back, centre);
  });
  node._dragOff = function () { node.removeEventListener('pointerdown', down_); node.removeEventListener('pointermove', move_); node.removeEventListener('pointerup', up_); };
  // A drop by keyboard or tap: the node moves onto the target's centre, as if released there; quiet (an answer put
  // back where it was) tells no trigger.
  return function (hit, quiet) {
    var b = hit.el.getBoundingClientRect(), ev = { clientX: b.left + b.width / 2, clientY: b.top + b.height / 2 };
    centre(hit);
    if (hooks && !quiet) { hooks.move(ev); hooks.end(ev); }
    onDrop(hit, back, centre);
  };
}

registerQuizHook('drag', {
  render: function (q, body, free) {
    var d = q.spec.drag;
    q._placed = {};
    var targetList = function () {
      return (d.targets || []).map(function (t) { return { id: t.id, el: t.objectId ? P.objectEls[t.objectId] : q._targetEls[t.id] }; }).filter(function (t) { return t.el; });
    };
    q._targetEls = {};
    var stage = null;
    if (!d.objects) {
      stage = el('div', 'cf-drag-stage', body);
      if (d.backgroundUrl) stage.style.backgroundImage = 'url("' + d.backgroundUrl + '")';
      each(d.targets, function (t) {
        if (t.objectId) return;
        var te = el('div', 'cf-drop-target', stage);
        te.textContent = t.label || '';
        q._targetEls[t.id] = te;
      });
      quizDragStage(q, stage);
      quizDragSentence(q, stage);
    }
    later(function () {
      var prior = P.quiz.results[q.id];
      each(d.items, function (it) {
        var node = it.objectId ? P.objectEls[it.objectId] : null;
        if (!node) {
          node = el('div', 'cf-drag-item', stage || body);
          if (it.imageUrl) { var im = el('img', null, node); im.src = it.imageUrl; im.alt = it.text || ''; }
          else node.textContent = it.text || '';
        }
        quizDragItem(q, it, node);
        var drop = dragEnable(node, targetList, function (hit, back, centre) {
          hit = quizDropCheck(q, it, node, hit, back);
          dragPlace(q, it, hit ? hit.id : null);
          quizRevealNext(q);
          if (!hit && d.returnIfOutside !== false && !free) back();
          else if (hit && d.snap) {
            if (it.objectId) centre(hit);
            else { back(); hit.el.appendChild(node); node.classList.remove('cf-drag-at'); }
          }
        }, trigDragHooks(it.objectId || it.id, targetList));
        quizDragKeys(q, it, node, targetList, drop);
        // The answer given before (the slide seen again, a resumed course) is on its targets again.
        var was = prior && prior.answer && prior.answer[it.id], hit = was && find(targetList(), function (t) { return t.id === was; });
        if (hit) drop(hit, true);
      });
    }, 0);
  },
  read: function (q) { return q._placed || {}; },
  grade: function (q, placed) {
    var d = q.spec.drag, items = d.items || [], f;
    // Matching, sequence and word bank count their slots filled right (Core's pairs, positions, blanks); freeform its items.
    if (/match|sequenc|wordBank/i.test(q.questionType || '')) f = quizRatio(d.targets, function (t) {
      return !!find(items, function (it) { return placed[it.id] === t.id && (it.targets || []).indexOf(t.id) >= 0; });
    });
    else f = quizRatio(items, function (it) {
      var at = placed[it.id];
      return it.targets && it.targets.length ? it.targets.indexOf(at) >= 0 : !at;
    });
    return { correct: f === 1, fraction: f };
  }
});
