/* Question types drawn inside the question (likert, labeled graphic, shortcut keys) and the grading rules
   they share with the other types, after Core's InteractionScoring: the share of a set answered right, the share of
   slots filled right, the numeric comparisons, and which questions a result slide counts. */

/** The question kind of a type drawn by this part, or ''. */
function quizTypeKind(t, q) {
  var s = q.spec || {};
  if (/likert/i.test(t) && s.items && s.scale) return 'likert';
  if (/labeledGraphic/i.test(t) && s.markers) return 'labeled';
  if (/shortcutKeys/i.test(t)) return 'shortcut';
  return '';
}

/** A set answer (multiple response, hotspot): 1 when exactly the good ids are picked, else (hits - mistakes) / good. */
function quizSetFraction(good, picked) {
  var sel = [];
  each(picked, function (id) { if (sel.indexOf(id) < 0) sel.push(id); });
  var hits = sel.filter(function (id) { return good.indexOf(id) >= 0; }).length;
  if (!good.length) return 0;
  if (hits === good.length && sel.length === hits) return 1;
  return Math.max(0, hits - (sel.length - hits)) / good.length;
}

/** The share of a list's slots that pass a test. */
function quizRatio(list, test) {
  var hits = 0;
  each(list, function (x, i) { if (test(x, i)) hits++; });
  return list && list.length ? hits / list.length : 0;
}

/** One numeric comparison as Core makes it: between accepts its bounds in either order. */
function quizNumericTest(cmp, value, max, tol, v) {
  var eps = 1e-9, lo = Math.min(value, num(max)), hi = Math.max(value, num(max));
  switch (cmp) {
    case 'notEqual': return Math.abs(v - value) > num(tol) + eps;
    case 'between': return v >= lo - eps && v <= hi + eps;
    case 'notBetween': return v < lo - eps || v > hi + eps;
    case 'greater': return v > value + eps;
    case 'greaterOrEqual': return v >= value - eps;
    case 'less': return v < value - eps;
    case 'lessOrEqual': return v <= value + eps;
    default: return Math.abs(v - value) <= num(tol) + eps;
  }
}

/** A typed number (a lone comma is a decimal point) against the spec's target and extra conditions. */
function quizNumeric(q, answer) {
  var s = q.spec || {}, text = String(answer == null ? '' : answer).trim().replace(/ /g, '');
  if (text.indexOf(',') >= 0 && text.indexOf('.') < 0 && text.split(',').length === 2) text = text.replace(',', '.');
  if (!/^[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?$/.test(text)) return false;
  var v = parseFloat(text), first = quizNumericTest(s.comparison, s.value, s.max, s.tolerance, v);
  if (!s.conditions || !s.conditions.length) return first;
  var rest = s.conditions.map(function (c) { return quizNumericTest(c.comparison, c.value, c.max, c.tolerance, v); });
  return s.match === 'all' ? first && rest.every(Boolean) : first || rest.some(Boolean);
}

/** Whether a slide is one of a list of slide ids; a drawn slide counts as its draw slide. */
function quizSlideIn(list, slide) {
  return !!list && (list.indexOf(slide.id) >= 0 || (!!slide.drawOf && list.indexOf(slide.drawOf) >= 0));
}

function quizHasTag(q, tag) {
  return !!find(q.tags, function (t) { return String(t).toLowerCase() === String(tag).toLowerCase(); });
}

/** Whether a result slide's entry counts a question ({q, slide}): by its calc, as Core's ResultSets resolve it. */
function quizCounts(entry, x, seen) {
  if (!entry) return true;
  if (entry.row && !(entry.row.kind === 'bank' ? x.q.bankId === entry.row.id : quizHasTag(x.q, entry.row.id))) return false;
  var calc = entry.calc || (entry.slides && entry.slides.length ? 'selectedQuestions' : 'allQuestions');
  if (calc === 'selectedQuestions') return quizSlideIn(entry.slides, x.slide);
  if (calc === 'banks') return !!x.q.bankId && (entry.banks || []).indexOf(x.q.bankId) >= 0;
  if (calc === 'tags') return !!find(entry.tags, function (t) { return quizHasTag(x.q, t); });
  if (calc === 'resultSlides') {
    seen = (seen || []).concat([entry.slideId]);
    return !!find(entry.results, function (id) {
      var sub = seen.indexOf(id) < 0 && find((P.story.quiz || {}).results, function (r) { return r.slideId === id; });
      return sub ? quizCounts(sub, x, seen) : false;
    });
  }
  return true;
}

/* Likert: a row of radio buttons per statement, one per point of the scale. */
registerQuizHook('likert', {
  render: function (q, body) {
    var table = el('table', 'cf-likert', body), head = el('tr', null, el('thead', null, table));
    el('th', null, head);
    each(q.spec.scale, function (s) { el('th', null, head).textContent = expand(s.text); });
    var tb = el('tbody', null, table);
    each(q.spec.items, function (it) {
      var tr = el('tr', null, tb);
      el('th', null, tr).textContent = expand(it.text);
      each(q.spec.scale, function (s) {
        var input = el('input', null, el('td', null, tr));
        input.type = 'radio'; input.name = 'q-' + q.id + '-' + it.id; input.value = s.id;
        input.setAttribute('aria-label', it.text + ': ' + s.text);
      });
    });
  },
  read: function (q) {
    var map = {}, all = true;
    each(q.spec.items, function (it) {
      var on = q._form.querySelector('input[name="q-' + q.id + '-' + it.id + '"]:checked');
      if (on) map[it.id] = on.value; else all = false;
    });
    return all ? map : '';
  },
  grade: function () { return { correct: false, fraction: 0 }; }
});

/* Labeled graphic: markers over a picture; each opens its label and information. Scored by the share opened. */
registerQuizHook('labeled', {
  render: function (q, body) {
    var area = el('div', 'cf-labeled', body), info = el('div', 'cf-labeled-info', body);
    info.setAttribute('role', 'status');
    q._opened = [];
    if (q.spec.imageUrl) { var img = el('img', null, area); img.src = q.spec.imageUrl; img.alt = ''; }
    each(q.spec.markers, function (m, i) {
      var b = el('button', 'cf-labeled-marker', area);
      b.type = 'button'; b.textContent = String(i + 1);
      b.setAttribute('aria-label', m.label || 'Marker');
      b.style.left = (m.x * 100) + '%'; b.style.top = (m.y * 100) + '%';
      b.onclick = function () {
        if (q._opened.indexOf(m.id) < 0) q._opened.push(m.id);
        b.classList.add('cf-picked');
        info.textContent = expand((m.label ? m.label + ': ' : '') + (m.info || ''));
      };
    });
  },
  read: function (q) { return (q._opened || []).slice(); },
  grade: function (q, opened) {
    var f = quizRatio(q.spec.markers, function (m) { return opened.indexOf(m.id) >= 0; });
    return { correct: f === 1, fraction: f };
  }
});

/* Shortcut keys: the learner presses the shortcut in a key box; compared with the accepted ones as Core's
   ShortcutKeys normalises them (Ctrl+Alt+Shift+Meta order, "ctrl+s" = "Control + S"). */
var QUIZ_KEY_MODS = { ctrl: 'Ctrl', control: 'Ctrl', alt: 'Alt', option: 'Alt', opt: 'Alt', shift: 'Shift',
  meta: 'Meta', cmd: 'Meta', command: 'Meta', win: 'Meta', windows: 'Meta', 'super': 'Meta' };
var QUIZ_KEY_NAMES = { esc: 'Escape', escape: 'Escape', del: 'Delete', 'delete': 'Delete', ins: 'Insert', insert: 'Insert',
  'return': 'Enter', enter: 'Enter', space: 'Space', spacebar: 'Space', ' ': 'Space', tab: 'Tab', backspace: 'Backspace',
  bksp: 'Backspace', up: 'ArrowUp', arrowup: 'ArrowUp', down: 'ArrowDown', arrowdown: 'ArrowDown', left: 'ArrowLeft',
  arrowleft: 'ArrowLeft', right: 'ArrowRight', arrowright: 'ArrowRight', home: 'Home', end: 'End', pageup: 'PageUp',
  pgup: 'PageUp', pagedown: 'PageDown', pgdn: 'PageDown', plus: '+', minus: '-', comma: ',', period: '.', dot: '.' };

function quizKeyName(raw) {
  var named = QUIZ_KEY_NAMES[raw.toLowerCase()] || (raw === ' ' ? 'Space' : null);
  if (named) return named;
  if (raw.length === 1) return raw.toUpperCase();
  if (/^[Ff]([1-9]|1\d|2[0-4])$/.test(raw)) return 'F' + parseInt(raw.slice(1), 10);
  return raw.charAt(0).toUpperCase() + raw.slice(1);
}

function quizKeyJoin(mods, key) {
  return ['Ctrl', 'Alt', 'Shift', 'Meta'].filter(function (m) { return mods.indexOf(m) >= 0; }).concat([key]).join('+');
}

function quizShortcut(text) {
  var t = String(text == null ? '' : text).trim(), key, mods, chosen = [];
  if (!t) return '';
  if (t === '+') { key = '+'; mods = []; }
  else if (/\+\+$/.test(t)) { key = '+'; mods = t.slice(0, -2).split('+'); }
  else { var parts = t.split('+'); key = parts.pop().trim(); mods = parts; }
  for (var i = 0; i < mods.length; i++) {
    var m = QUIZ_KEY_MODS[mods[i].trim().toLowerCase()];
    if (!m) return '';
    chosen.push(m);
  }
  if (!key || QUIZ_KEY_MODS[key.toLowerCase()]) return '';
  return quizKeyJoin(chosen, quizKeyName(key));
}

registerQuizHook('shortcut', {
  render: function (q, body) {
    var box = el('div', 'cf-shortcut', body);
    box.tabIndex = 0;
    box.setAttribute('role', 'textbox');
    box.setAttribute('aria-label', 'Press the shortcut');
    box.textContent = 'Press the shortcut here';
    q._keys = '';
    box.addEventListener('keydown', function (e) {
      if (/^(Control|NumLock|Shift|Alt|Meta|AltGraph|CapsLock|OS)$/.test(e.key) || box.closest('.cf-locked')) return;
      e.preventDefault(); e.stopPropagation();
      var m = /^Key([A-Z])$/.exec(e.code || '') || /^Digit(\d)$/.exec(e.code || '');
      var mods = [];
      if (e.ctrlKey) mods.push('Ctrl'); if (e.altKey) mods.push('Alt'); if (e.shiftKey) mods.push('Shift'); if (e.metaKey) mods.push('Meta');
      q._keys = quizKeyJoin(mods, m ? m[1] : quizKeyName(e.key));
      box.textContent = q._keys;
    });
  },
  read: function (q) { return q._keys || ''; },
  grade: function (q, keys) {
    var k = quizShortcut(keys);
    return !!k && !!find(q.acceptedAnswers, function (a) { var n = quizShortcut(a); return !!n && n === k; });
  }
});

/* Word bank: the sentence's parts, each blank with its words ([[word|alternative]] in the template). */
function quizTemplate(template) {
  var parts = [], t = String(template || ''), i = 0;
  while (i < t.length) {
    var open = t.indexOf('[[', i), close = open < 0 ? -1 : t.indexOf(']]', open + 2);
    if (open < 0 || close < 0) { parts.push({ text: t.slice(i) }); break; }
    if (open > i) parts.push({ text: t.slice(i, open) });
    var words = t.slice(open + 2, close).split('|').map(function (w) { return w.trim(); }).filter(function (w) { return w.length; });
    parts.push(words.length ? { text: words[0], blank: words } : { text: t.slice(open, close + 2) });
    i = close + 2;
  }
  return parts;
}

/** A result slide's breakdown row variable (Results.Key.Bank.Row.Part, Results.Key.Tag.Row.Part), scored as Core's
   ResultBreakdowns.Score scores a row; undefined for any other name. */
function quizRowVar(name) {
  var quiz = (P.story && P.story.quiz) || {}, out;
  each(quiz.results, function (entry) {
    each(entry.rows, function (row) {
      if (out !== undefined || name.indexOf(row['var']) !== 0) return;
      var part = name.slice(row['var'].length), e = {}, total = 0;
      each(Object.keys(entry), function (k) { e[k] = entry[k]; });
      e.row = row;
      var r = quizScore(e);
      each(allQuestions(), function (x) { if (quizCounts(e, x) && !(quiz.onlyScoreViewed && !P.visited[x.slide.id])) total++; });
      var status = r.answered === 0 ? 'not attempted' : r.answered < total ? 'incomplete' : r.passed ? 'passed' : 'failed';
      out = { ScorePoints: r.points, ScoreMax: r.max, ScorePercent: r.percent, Passed: r.passed, Status: status,
        QuestionsAnswered: r.answered, QuestionsCorrect: r.correct }[part];
    });
  });
  return out;
}

/** A Hint button for a question with a hint: it shows the hint, and the question then earns its hint penalty less
   (Core's Scoring.WithHintPenalty). */
function quizHintButton(q, actions) {
  if (!q.hint) return;
  var b = el('button', 'cf-hint', actions);
  b.type = 'button';
  b.textContent = frameLabel('hint', 'Hint');
  b.onclick = function () { q._hintUsed = true; q._feedback.textContent = expand(q.hint); q._feedback.setAttribute('data-outcome', 'hint'); };
}

function quizWithHint(q, points) {
  return q._hintUsed && num(q.hintPenalty) > 0 && points > 0 && !isSurvey(q) ? Math.max(0, points - num(q.hintPenalty)) : points;
}

/** The feedback layer of the picked choice, when the question gives feedback by choice. */
function quizChoiceLayer(q, answer) {
  if (q.feedbackMode !== 'byChoice' || !Array.isArray(answer)) return null;
  var c = find(q.choices, function (x) { return answer.indexOf(x.id) >= 0 && x.feedback; });
  return c ? c.feedback : null;
}

/** Whether a required question on the slide is still unanswered, which keeps the learner from going on. */
function quizHoldsNext() {
  var held = false;
  each(Object.keys(P.objects), function (id) {
    var q = P.objects[id];
    if (q.kind !== 'quiz' || !q.required || P.quiz.results[id] || P.reviewing) return;
    held = true;
    if (q._feedback) q._feedback.textContent = frameLabel(q._kind === 'text' || q._kind === 'numeric' ? 'typeAnswer' : 'selectAnswer', 'Please answer the question before you continue.');
  });
  return held;
}

/** A choice row's own looks (choices[].states: normal, hover, selected, disabled): the state's fill, text colour,
   border and weight over the normal ones, following the row as it is pointed at, picked and locked. */
function quizChoiceLook(q, c, label, input) {
  var st = c.states;
  if (!st) return;
  var hover = false;
  var apply = function () {
    var name = input.disabled ? 'disabled' : input.checked ? 'selected' : hover ? 'hover' : 'normal';
    var look = {}, put = function (s) { each(Object.keys(s || {}), function (k) { look[k] = s[k]; }); };
    put(st.normal);
    if (name !== 'normal') put(st[name]);
    label.style.background = look.fill ? color(look.fill) : '';
    label.style.color = look.text ? color(look.text) : '';
    label.style.border = look.border ? '1px solid ' + color(look.border) : '';
    label.style.fontWeight = look.bold == null ? '' : look.bold ? 'bold' : 'normal';
  };
  label.addEventListener('mouseenter', function () { hover = true; apply(); });
  label.addEventListener('mouseleave', function () { hover = false; apply(); });
  q._looks = (q._looks || []).concat([apply]);
  apply();
}

/* Drag-and-drop settings (spec.drag): the authored stage size, item and target places, target capacity (one item, or
   any number when items stack), items returned from a wrong target, right/wrong marks on drop, the tiling of the items
   a target holds, and items revealed one at a time. */
function quizDragStage(q, stage) {
  var d = q.spec.drag;
  if (!stage || !d.width) return;
  stage.classList.add('cf-drag-placed');
  stage.style.width = px(d.width); stage.style.height = px(d.height);
  each(d.targets, function (t) {
    var te = q._targetEls[t.id];
    if (!te || t.x == null) return;
    te.style.left = px(t.x); te.style.top = px(t.y); te.style.width = px(t.width); te.style.height = px(t.height);
    te.classList.add('cf-tiling-' + (d.tiling || 'stack'));
  });
}

function quizDragItem(q, it, node) {
  var d = q.spec.drag;
  if (d.width && it.x != null && !it.objectId) {
    node.classList.add('cf-drag-at');
    node.style.left = px(it.x); node.style.top = px(it.y);
    if (d.itemWidth) node.style.width = px(d.itemWidth);
    if (d.itemHeight) node.style.height = px(d.itemHeight);
  }
  (q._dragNodes = q._dragNodes || {})[it.id] = node;
  quizRevealNext(q);
}

/** The target a drop lands on, or null when the target is full or (returnIfIncorrect) wrong; marks the item. */
function quizDropCheck(q, it, node, hit, back) {
  var d = q.spec.drag;
  if (!hit) return null;
  var t = find(d.targets, function (x) { return x.id === hit.id; }) || {};
  var cap = t.capacity > 0 ? t.capacity : d.stack ? Infinity : 1;
  var held = Object.keys(q._placed || {}).filter(function (k) { return k !== it.id && q._placed[k] === hit.id; }).length;
  var right = (it.targets || []).indexOf(hit.id) >= 0;
  if (held >= cap) quizDragSay(q, frameLabel('targetTaken', 'That target is already taken.'));
  if (held >= cap || (d.returnIfIncorrect && !right)) { back(); return null; }
  if (d.markOnDrop) { node.classList.toggle('cf-drop-correct', right); node.classList.toggle('cf-drop-incorrect', !right); }
  return hit;
}

/** With revealOne, only the first item not yet placed shows. */
function quizRevealNext(q) {
  var d = q.spec.drag;
  if (!d.revealOne || !q._dragNodes) return;
  var shown = false;
  each(d.items, function (it) {
    var n = q._dragNodes[it.id];
    if (!n) return;
    var placed = !!(q._placed && q._placed[it.id]);
    n.hidden = !placed && shown;
    if (!placed) shown = true;
  });
}
