/* Questions: the learner answers, the player checks and scores, and result slides show the score. */

var SURVEY_TYPES = /survey|likert|essay|ranking|semantic/i;

function isSurvey(q) { return !!q.isSurvey || SURVEY_TYPES.test(q.questionType || ''); }

function qType(q) {
  var t = q.questionType || 'multipleChoice';
  if ((q.choiceObjects || q.answerObjects) && QUIZ_HOOKS.objects) return 'objects';
  quizDragFromSpec(q);
  if (q.spec && q.spec.drag && q.spec.drag.objects && QUIZ_HOOKS.freeform) return 'freeform';
  if (q.spec && q.spec.drag) return 'drag';
  if (QUIZ_HOOKS[quizTypeKind(t, q)]) return quizTypeKind(t, q);
  if (/multipleResponse|pickMany/i.test(t)) return 'many';
  if (/fillIn|shortAnswer|essay/i.test(t)) return 'text';
  if (/numeric/i.test(t)) return 'numeric';
  if (/match/i.test(t) && q.spec && q.spec.pairs) return 'matching';
  if (/sequenc|ranking/i.test(t) && q.spec && q.spec.items) return 'sequence';
  if (/hotspot/i.test(t) && q.spec && q.spec.regions) return 'hotspot';
  return 'one';
}

registerKind('quiz', function (q, e) {
  var form = el('form', 'cf-question', e);
  form.setAttribute('data-question-type', q.questionType || '');
  form.onsubmit = function (ev) { ev.preventDefault(); submitQuestion(q); };
  if (!q.promptOnSlide && q.prompt) { var pr = el('div', 'cf-prompt', form); pr.textContent = expand(q.prompt); pr.id = 'cf-prompt-' + q.id; }
  var body = el('div', 'cf-answers' + (q.answerCols > 1 ? ' cf-cols' : ''), form);
  if (q.answerCols > 1) body.style.gridTemplateColumns = 'repeat(' + q.answerCols + ', 1fr)';
  body.setAttribute('role', 'group');
  body.setAttribute('aria-labelledby', 'cf-prompt-' + q.id);
  var kind = qType(q);
  q._kind = kind;
  q._looks = [];
  if (QUIZ_HOOKS[kind]) QUIZ_HOOKS[kind].render(q, body);
  else if (kind === 'one' || kind === 'many') {
    var choices = (q.choices || []).slice();
    if (q.shuffle) choices.sort(function (a, b) { return a.anchored || b.anchored ? 0 : Math.random() - 0.5; });
    each(choices, function (c) {
      var label = el('label', 'cf-answer', body), input = el('input', null, label);
      input.type = kind === 'many' ? 'checkbox' : 'radio';
      input.name = 'q-' + q.id;
      input.value = c.id;
      var span = el('span', null, label);
      span.textContent = expand(c.text);
      input.onchange = function () { each(q._looks, function (f) { f(); }); trigChoicesChanged(q, body, trigChecked(body)); };
      quizChoiceLook(q, c, label, input);
    });
  } else if (kind === 'text' || kind === 'numeric') {
    var input = el(/essay/i.test(q.questionType) ? 'textarea' : 'input', 'cf-entry', body);
    if (input.tagName === 'INPUT') input.type = kind === 'numeric' ? 'number' : 'text';
    input.name = 'q-' + q.id;
    input.setAttribute('aria-label', 'Answer');
    if (q.spec && q.spec.maxLength) input.maxLength = q.spec.maxLength;
  } else if (kind === 'matching') {
    var answers = q.spec.pairs.map(function (p) { return p.answer; }).concat((q.spec.distractors || []).map(function (d) { return d.text != null ? d.text : d; }));
    if (q.spec.shuffleItems) quizShuffle(answers);
    each(q.spec.pairs, function (p) {
      var row = el('label', 'cf-match', body), span = el('span', null, row);
      span.textContent = expand(p.prompt);
      var sel = el('select', null, row);
      sel.name = 'q-' + q.id + '-' + p.id;
      el('option', null, sel).value = '';
      each(answers, function (a) { var op = el('option', null, sel); op.value = a; op.textContent = a; });
    });
  } else if (kind === 'sequence') {
    var items = q.spec.items;
    each(items, function (it, i) {
      var row = el('label', 'cf-match', body), span = el('span', null, row);
      span.textContent = (i + 1) + '.';
      var sel = el('select', null, row);
      sel.name = 'q-' + q.id + '-' + i;
      el('option', null, sel).value = '';
      each(q.spec.shuffleItems ? quizShuffle(items.slice()) : items.slice().sort(function (a, b) { return String(a.text).localeCompare(String(b.text)); }), function (x) { var op = el('option', null, sel); op.value = x.text; op.textContent = x.text; });
    });
  } else if (kind === 'hotspot') {
    var area = el('div', 'cf-hotspot-image' + (q.spec.overSlide ? ' cf-over-slide' : ''), q.spec.overSlide ? P.slideEl : body);
    if (q.spec.imageUrl) { var img = el('img', null, area); img.src = q.spec.imageUrl; img.alt = ''; }
    each(q.spec.regions, function (r, i) {
      var b = el('button', 'cf-region', area);
      b.type = 'button';
      b.setAttribute('aria-label', r.label || frameFormat('hotspotArea', 'Area {0}', [i + 1]));
      b.style.left = (r.x * 100) + '%'; b.style.top = (r.y * 100) + '%';
      b.style.width = (r.width * 100) + '%'; b.style.height = (r.height * 100) + '%';
      if (r.shape === 'ellipse') b.style.borderRadius = '50%';
      if (r.polygon) b.style.clipPath = 'polygon(' + r.polygon.map(function (pt) { return pt[0] * 100 + '% ' + pt[1] * 100 + '%'; }).join(',') + ')';
      b.onclick = function () {
        if (q._form.classList.contains('cf-locked')) return;
        each(area.querySelectorAll('.cf-region'), function (x) { x.classList.remove('cf-picked'); });
        b.classList.add('cf-picked'); q._picked = r;
        if (q.spec.submitOnClick) submitQuestion(q);
      };
    });
  }
  var actions = el('div', 'cf-question-actions', form);
  quizHintButton(q, actions);
  if (!q.submitWithPlayer && kind !== 'objects' && !q.drawnOnSlide) {
    var submit = el('button', 'cf-submit-answer', actions);
    submit.type = 'submit';
    submit.textContent = frameLabel('submit', 'Submit');
  }
  q._feedback = el('div', 'cf-feedback', form);
  q._feedback.setAttribute('role', 'status');
  q._form = form;
  var prior = P.quiz.results[q.id];
  if (prior && prior.locked) lockQuestion(q, prior);
});

/** The learner's answer as the player reads it off the form. */
function readAnswer(q) {
  var form = q._form, kind = q._kind;
  if (QUIZ_HOOKS[kind]) return QUIZ_HOOKS[kind].read(q);
  if (kind === 'one' || kind === 'many') {
    var picked = [];
    each(form.querySelectorAll('input[name="q-' + q.id + '"]'), function (i) { if (i.checked) picked.push(i.value); });
    return picked;
  }
  if (kind === 'text' || kind === 'numeric') return form.querySelector('[name="q-' + q.id + '"]').value;
  if (kind === 'matching') return q.spec.pairs.map(function (p) { return form.querySelector('[name="q-' + q.id + '-' + p.id + '"]').value; });
  if (kind === 'sequence') return q.spec.items.map(function (x, i) { return form.querySelector('[name="q-' + q.id + '-' + i + '"]').value; });
  if (kind === 'hotspot') return q._picked ? [q._picked.id] : [];
  return [];
}

function isEmptyAnswer(a) { return a == null || a === '' || (Array.isArray(a) && (a.length === 0 || a.every(function (x) { return x === ''; }))); }

/** Grades an answer: whether it is correct and the points it earns. */
function grade(q, answer) {
  var max = num(q.points, 10), kind = q._kind || qType(q), correct = false, points = 0, fraction = 0;
  if (isSurvey(q)) return { correct: true, points: 0, max: 0 };
  if (QUIZ_HOOKS[kind]) { var ev = QUIZ_HOOKS[kind].grade(q, answer); correct = typeof ev === 'object' ? ev.correct : ev; fraction = typeof ev === 'object' ? ev.fraction : 0; }
  else if (kind === 'one' || kind === 'many') {
    var want = (q.choices || []).filter(function (c) { return c.correct; }).map(function (c) { return c.id; });
    correct = kind === 'one' ? answer.length === 1 && want.indexOf(answer[0]) >= 0 : want.length === answer.length && want.every(function (id) { return answer.indexOf(id) >= 0; });
    if (kind === 'many') fraction = quizSetFraction(want, answer);
  } else if (kind === 'text') {
    var accepted = (q.acceptedAnswers && q.acceptedAnswers.length ? q.acceptedAnswers : (q.choices || []).filter(function (c) { return c.correct; }).map(function (c) { return c.text; }));
    var norm = function (s) { s = String(s == null ? '' : s).trim(); return q.caseSensitive ? s : s.toLowerCase(); };
    if (!accepted.length) return { correct: true, points: 0, max: 0 };
    correct = accepted.some(function (x) { return norm(x) === norm(answer); });
  } else if (kind === 'numeric') {
    correct = quizNumeric(q, answer);
  } else if (kind === 'matching') {
    fraction = quizRatio(q.spec.pairs, function (p, i) { return answer[i] === p.answer; });
    correct = fraction === 1;
  } else if (kind === 'sequence') {
    fraction = quizRatio(q.spec.items, function (x, i) { return answer[i] === x.text; });
    correct = fraction === 1;
  } else if (kind === 'hotspot') {
    fraction = quizSetFraction(q.spec.regions.filter(function (r) { return r.correct; }).map(function (r) { return r.id; }), answer);
    correct = fraction === 1;
  }
  if (q.scoreMode === 'choice' && Array.isArray(answer)) {
    each(q.choices, function (c) { if (answer.indexOf(c.id) >= 0) points += num(c.points); });
    return { correct: correct, points: quizWithHint(q, Math.min(max, Math.max(0, points))), max: max };
  }
  points = correct ? max : q.partialCredit ? max * fraction : 0;
  if (!correct && points === 0) points = num(q.incorrectPoints);
  return { correct: correct, points: quizWithHint(q, points), max: max };
}

/** Submits every question on the slide (or the one named); quiet grades without feedback. */
function submitQuestions(objectId, quiet) {
  each(Object.keys(P.objects), function (id) {
    var q = P.objects[id];
    if (q.kind === 'quiz' && (!objectId || objectId === id)) submitQuestion(q, quiet);
  });
}

function submitQuestion(q, quiet) {
  var prior = P.quiz.results[q.id];
  if (prior && prior.locked) return;
  var answer = readAnswer(q);
  if (isEmptyAnswer(answer) && !q.maySkip) {
    q._feedback.textContent = frameLabel(q._kind === 'text' || q._kind === 'numeric' ? 'typeAnswer' : 'selectAnswer', 'Please answer the question before you submit.');
    return;
  }
  if (!P.quiz.startedAt) P.quiz.startedAt = Date.now();
  var g = grade(q, answer);
  var tries = (prior ? prior.attempts : 0) + 1;
  var allowed = num(q.attempts, 1);
  var outcome = isSurvey(q) ? 'correct' : g.correct ? 'correct' : (allowed <= 0 || tries < allowed) ? 'tryAgain' : 'incorrect';
  var result = { id: q.id, slideId: P.slide.id, question: q, answer: answer, correct: g.correct, points: g.points, max: g.max,
    attempts: tries, survey: isSurvey(q), locked: outcome !== 'tryAgain', outcome: outcome, answered: true };
  P.quiz.results[q.id] = result;
  quizKeepTry(result);
  var text = outcome === 'correct' ? (isSurvey(q) ? (q.surveyFeedback ? q.correctFeedback : 'Thank you.') : q.correctFeedback)
    : outcome === 'tryAgain' ? (q.tryAgainFeedback || frameLabel('tryAgain', 'Try again.')) : q.incorrectFeedback;
  q._feedback.textContent = quiet || q.feedbackMode === 'none' ? '' : expand(text || '');
  q._feedback.setAttribute('data-outcome', outcome);
  if (q._form) q._form.setAttribute('data-outcome', outcome);
  if (result.locked) lockQuestion(q, result);
  if (P.lms) { P.lms.interaction(q, result); P.lms.score(quizScore(null)); }
  refreshTexts();
  fire('interactionSubmitted', function (ev) { return !ev.objectId || ev.objectId === q.id; });
  var layer = quiet || q.feedbackMode === 'none' ? null : quizChoiceLayer(q, answer) || (q.feedbackLayers && q.feedbackLayers[outcome]);
  if (layer) showLayer(layer);
  var pickedGo = null;
  if (Array.isArray(answer) && q.branchMode === 'byChoice') each(q.choices, function (c) { if (answer.indexOf(c.id) >= 0 && c.goTo) pickedGo = c.goTo; });
  var go = pickedGo || (q.goTo && q.goTo[outcome]);
  if (go) later(function () { goToSlide(go); }, 1200);
  saveProgress();
}

function lockQuestion(q, result) {
  if (!q._form) return;
  each(q._form.querySelectorAll('input,select,textarea,button'), function (x) { x.disabled = true; });
  q._form.classList.add('cf-locked');
  each(q._looks, function (f) { f(); });
  if (result) q._form.setAttribute('data-outcome', result.outcome || (result.correct ? 'correct' : 'incorrect'));
}

function resetQuestion(id) {
  each(Object.keys(P.objects), function (k) {
    var q = P.objects[k];
    if (q.kind !== 'quiz' || (id && id !== k)) return;
    delete P.quiz.results[k];
    if (q._el) { var holder = q._el; holder.innerHTML = ''; KINDS.quiz(q, holder); }
    quizUntick(q);
  });
}

/** Every question of the story, with the slide it sits on. */
function allQuestions() {
  var out = [];
  var walk = function (list, slide) { each(list, function (o) { if (o.kind === 'quiz') out.push({ q: o, slide: slide }); if (o.children) walk(o.children, slide); }); };
  each(P.story.slides, function (s) { each(s.layers, function (l) { walk(l.objects, s); }); });
  return out;
}

/** The score of the whole quiz, or of one result slide's questions. */
function quizScore(entry) {
  var story = P.story, quiz = (story && story.quiz) || {};
  var out = { points: 0, max: 0, percent: 0, pass: num(entry && entry.passingPercent != null ? entry.passingPercent : quiz.passingPercent, 80), passed: false, answered: 0, correct: 0 };
  if (!story) return out;
  each(allQuestions(), function (x) {
    if (!quizCounts(entry, x)) return;
    if (quiz.onlyScoreViewed && !P.visited[x.slide.id]) return;
    var r = P.quiz.results[x.q.id];
    if (isSurvey(x.q)) { if (r) out.answered++; return; }
    out.max += num(x.q.points, 10);
    if (r) { out.answered++; out.points += r.points; if (r.correct) out.correct++; }
  });
  var pct = out.max > 0 ? 100 * out.points / out.max : 0;
  out.percent = quiz.roundUp ? Math.ceil(pct - 1e-9) : (pct < 0 ? -1 : 1) * Math.round(Math.abs(pct) * 100) / 100;
  out.passed = out.max > 0 ? out.percent >= out.pass : out.answered > 0;
  return out;
}

function isResultSlide(slide) {
  var quiz = P.story.quiz || {};
  return quiz.resultSlideId === slide.id || !!find(quiz.results, function (r) { return r.slideId === slide.id; });
}

/** Reports the quiz result to the LMS (a result slide does this when it shows). */
function submitResults(resultSlideId) {
  var entry = find((P.story.quiz || {}).results, function (r) { return r.slideId === (resultSlideId || (P.slide && P.slide.id)); });
  var score = quizScore(entry);
  P.quiz.submitted = true;
  if (P.lms) P.lms.result(score);
  trigCourseStatus(score.passed ? 'passed' : 'failed');
  refreshTexts();
  return score;
}

function retryQuiz(a) {
  var quiz = P.story.quiz || {}, entry = find(quiz.results, function (r) { return r.slideId === (a.resultSlideId || P.slide.id); });
  var first = null, allowed = num(entry && entry.attempts != null ? entry.attempts : quiz.attempts);
  if (allowed > 0 && P.quiz.attempts + 1 >= allowed) { frameNotice(frameLabel('noAttemptsLeft', 'No attempts left.')); return; }
  each(quizScope(a), function (x) {
    var r = P.quiz.results[x.q.id];
    if ((a.incorrectOnly != null ? a.incorrectOnly : quiz.resetMode === 'incorrectOnly') && r && r.correct) return;
    delete P.quiz.results[x.q.id];
    if (!first) first = x.slide.id;
  });
  P.quiz.attempts++;
  P.quiz.submitted = false;
  P.reviewing = false;
  if (first) goToSlide(first);
}

function reviewQuiz(a) {
  quizReview(a || {});
}
