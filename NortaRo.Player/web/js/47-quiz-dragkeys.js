/* Drag and drop without a pointer drag: matching, sequence and word bank questions drawn without answer objects get
   the drag items and targets Core's native layouts make (AnswerObjects.MatchOptions, WordItems, BlanksFor), and every
   question drag item can be placed by keyboard (Space/Enter picks it up, the arrow keys or Tab go over the targets,
   Space/Enter drops it, Escape puts it back) or by tapping it and then a target, announced with the course's labels. */

var quizDragHeld = null, quizDragListening = false;

/** A matching, sequence or word bank drag-and-drop question without a drag block gets the one Core's native game
   would have: snapped items, one a target, items back when dropped outside. */
function quizDragFromSpec(q) {
  var s = q.spec, t = q.questionType || '', items = [], targets = [];
  if (!s || s.drag) return;
  if (/^matchingDragDrop$/i.test(t) && s.pairs) {
    each(s.pairs.map(function (p) { return { id: p.id, text: p.answer }; }).concat((s.distractors || []).map(function (x) { return { id: x.id, text: x.text }; })), function (o) {
      items.push({ id: o.id, text: o.text, targets: s.pairs.filter(function (p) { return p.answer === o.text; }).map(function (p) { return p.id; }) });
    });
    each(s.pairs, function (p) { targets.push({ id: p.id, label: p.prompt }); });
  } else if (/^sequenceDragDrop$/i.test(t) && s.items) {
    each(s.items, function (x, i) { items.push({ id: x.id, text: x.text, targets: [x.id] }); targets.push({ id: x.id, label: String(i + 1) }); });
  } else if (/^wordBank$/i.test(t) && s.template != null) {
    var blanks = quizTemplate(s.template).filter(function (p) { return p.blank; });
    var same = function (a, b) { a = String(a).trim(); b = String(b).trim(); return s.caseSensitive ? a === b : a.toLowerCase() === b.toLowerCase(); };
    each(blanks.map(function (b, i) { return { id: String(i), text: b.text }; }).concat((s.distractors || []).map(function (x) { return { id: x.id, text: x.text }; })), function (o) {
      var to = [];
      each(blanks, function (b, i) { if (find(b.blank, function (w) { return same(w, o.text); })) to.push(String(i)); });
      items.push({ id: o.id, text: o.text, targets: to });
    });
    each(blanks, function (b, i) { targets.push({ id: String(i), label: 'Blank ' + (i + 1) }); });
  } else return;
  // The items start turned by one (or shuffled), so none starts beside its own target.
  items = s.shuffleItems ? quizShuffle(items) : items.slice(1).concat(items.slice(0, 1));
  s.drag = { snap: true, stack: false, returnIfOutside: true, items: items, targets: targets, template: /^wordBank$/i.test(t) ? s.template : undefined };
}

/** A word bank's sentence, its blanks the drop targets, at the top of the drag stage. */
function quizDragSentence(q, stage) {
  var d = q.spec.drag, n = 0;
  if (stage) { stage.setAttribute('role', 'group'); stage.setAttribute('aria-label', frameLabel('placeObjects', 'Place the objects')); }
  if (!stage || d.template == null) return;
  var line = el('p', 'cf-wordbank', null);
  stage.insertBefore(line, stage.firstChild);
  each(quizTemplate(d.template), function (p) {
    if (!p.blank) { line.appendChild(doc.createTextNode(p.text)); return; }
    var te = q._targetEls[String(n++)];
    if (!te) return;
    te.setAttribute('aria-label', te.textContent);
    te.textContent = '';
    line.appendChild(te);
  });
}

/** What a target is called when the learner is told where an item goes. */
function quizDragName(q, hit) {
  var t = find(q.spec.drag.targets, function (x) { return x.id === hit.id; }) || {};
  return t.label || hit.el.getAttribute('aria-label') || hit.el.textContent.trim() || hit.id;
}

function quizDragSay(q, text) {
  if (!q._dragLive || !q._dragLive.isConnected) {
    q._dragLive = el('div', 'cf-drag-status', q._form);
    q._dragLive.setAttribute('role', 'status');
  }
  q._dragLive.textContent = text;
}

/** Keyboard and tap placing for a drag item; drop(hit) moves it onto a target as a pointer drop would. */
function quizDragKeys(q, it, node, targets, drop) {
  var hint = q._form && q._form.querySelector('.cf-drag-hint'), at = -1;
  if (!hint && q._form) {
    hint = el('div', 'cf-drag-hint', q._form);
    hint.id = 'cf-drag-hint-' + q.id;
    hint.textContent = frameLabel('dragHint', 'Space or Enter picks it up, the arrow keys move it to each drop target, Space or Enter drops it, Escape cancels.');
  }
  if (node.tabIndex < 0) node.tabIndex = 0;
  if (!node.getAttribute('role')) node.setAttribute('role', 'button');
  node.setAttribute('aria-roledescription', frameLabel('draggable', 'draggable'));
  if (hint) node.setAttribute('aria-describedby', hint.id);
  var name = it.text || node.getAttribute('aria-label') || node.textContent.trim();
  var mark = function (i) {
    each(targets(), function (t, k) { t.el.classList.toggle('cf-drop-over', k === i); });
    at = i;
  };
  var held = {
    q: q, node: node, targets: targets,
    cancel: function (quiet) {
      mark(-1);
      node.classList.remove('cf-drag-held'); node.setAttribute('aria-pressed', 'false');
      if (quizDragHeld === held) quizDragHeld = null;
      if (!quiet) quizDragSay(q, frameLabel('dragCancelled', 'Put back') + ': ' + name);
    },
    drop: function (hit) {
      held.cancel(true);
      quizDragSay(q, '');
      drop(hit);
      if (node.isConnected && doc.activeElement !== node) node.focus();
      if (q._placed && q._placed[it.id] === hit.id) quizDragSay(q, frameLabel('dragDropped', 'Dropped on') + ' ' + quizDragName(q, hit));
      else if (!q._dragLive.textContent) quizDragSay(q, frameLabel('dragCancelled', 'Put back') + ': ' + name);
    }
  };
  var pick = function (tap) {
    if ((q._form && q._form.classList.contains('cf-locked')) || !targets().length) return;
    if (quizDragHeld) quizDragHeld.cancel(true);
    quizDragHeld = held;
    node.classList.add('cf-drag-held'); node.setAttribute('aria-pressed', 'true');
    at = -1;
    quizDragSay(q, frameLabel('dragPicked', 'Picked up') + ': ' + name + (tap ? '. ' + frameLabel('dragTapHint', 'Tap a drop target to drop it there.') : ''));
  };
  node._quizTap = function () { if (quizDragHeld === held) held.cancel(); else pick(true); };
  if (node._quizKeys) node.removeEventListener('keydown', node._quizKeys);
  node.addEventListener('keydown', node._quizKeys = function (ev) {
    var list = targets(), k = ev.key;
    if (quizDragHeld !== held) {
      if (k !== ' ' && k !== 'Enter') return;
      ev.preventDefault(); ev.stopPropagation();
      pick(false);
      return;
    }
    ev.preventDefault(); ev.stopPropagation();
    if (k === 'Escape') held.cancel();
    else if (k === ' ' || k === 'Enter') { if (list[at]) held.drop(list[at]); else held.cancel(); }
    else if (/^Arrow(Right|Down|Left|Up)$/.test(k) || k === 'Tab') {
      var back = k === 'ArrowLeft' || k === 'ArrowUp' || (k === 'Tab' && ev.shiftKey);
      mark(((at < 0 ? (back ? 0 : -1) : at) + (back ? -1 : 1) + list.length) % list.length);
      quizDragSay(q, frameLabel('dragOver', 'Over') + ' ' + quizDragName(q, list[at]));
    }
  });
  if (!quizDragListening) {
    quizDragListening = true;
    // With an item picked up, a tap on a target drops it there; a tap anywhere else puts it back.
    doc.addEventListener('click', function (ev) {
      var h = quizDragHeld;
      if (!h || h.node.contains(ev.target)) return;
      var hit = find(h.targets(), function (t) { return t.el.contains(ev.target); });
      if (hit) { ev.preventDefault(); ev.stopPropagation(); h.drop(hit); } else h.cancel();
    }, true);
  }
}

/** The slide objects that answer a question start again when the question is reset: radio and check box objects
   unticked, text entry fields emptied, drop-downs back on their first pick, dragged objects back where they started. */
function quizUntick(q) {
  var ids = quizAnswerObjectIds(q);
  if (q.inputObjectId) ids.push(q.inputObjectId);
  each(q.spec && q.spec.drag && q.spec.drag.items, function (it) { if (it.objectId) ids.push(it.objectId); });
  each(ids, function (id) {
    var o = P.objects[id] || {}, e = P.objectEls[id], d = o.dropdown || o, sel = e && e.querySelector('select');
    if (o._input && o._input.value) { o._input.value = ''; if (o.variableName) setVar(o.variableName, ''); }
    if (o.kind === 'dropdown' && sel) { sel.selectedIndex = d.selected != null && d.selected >= 0 ? d.selected : 0; if (o.variableName || d.variableName) setVar(o.variableName || d.variableName, sel.value); }
    if (e && e.classList.contains('cf-draggable')) { e.style.transform = ''; e.classList.remove('cf-drop-correct', 'cf-drop-incorrect'); }
    var input = e && e.querySelector('input[type=radio],input[type=checkbox]');
    if (!input || !input.checked) return;
    input.checked = false;
    setState(id, 'Normal');
  });
}

function quizAnswerObjectIds(q) {
  var ids = (q.choices || []).map(function (c) { return c.objectId; }).filter(Boolean);
  each(Object.keys(q.answerObjects || {}), function (role) { ids.push(q.answerObjects[role]); });
  return ids;
}

/** An answer as the LMS records it: a list joined by sep, a map (drag item on target, statement on scale point) as
   its key.value pairs. */
function quizResponse(answer, sep) {
  if (Array.isArray(answer)) return answer.join(sep);
  if (answer && typeof answer === 'object') return Object.keys(answer).map(function (k) { return k + '.' + answer[k]; }).join(sep);
  return answer;
}
