/* The quiz timer (story.quiz.timer) and question time limits. The quiz timer starts at the first question (or with
   the course), shows its time in the title bar as Core's QuizTimerText formats it, and when it runs out submits the
   answers on the slide (time-up "submit") or marks them incorrect, then goes to the result slide. A question with a
   time limit does the same for itself alone when its time runs out. */

/** M:SS of a number of seconds, floored and never negative. */
function quizClock(s) {
  s = Math.floor(Math.max(0, isFinite(s) ? s : 0));
  return Math.floor(s / 60) + ':' + (s % 60 < 10 ? '0' : '') + (s % 60);
}

function quizTimerText(left, total, format) {
  left = Math.min(Math.max(0, left), Math.max(0, total));
  var used = Math.max(0, total - left);
  if (format === 'elapsed') return quizClock(used);
  if (format === 'remainingOfTotal') return quizClock(left) + ' / ' + quizClock(total);
  if (format === 'elapsedOfTotal') return quizClock(used) + ' / ' + quizClock(total);
  return quizClock(left);
}

/** Starts the quiz timer once (again after a retry), when the story has one. */
function quizTimerStart() {
  var t = (P.story && P.story.quiz && P.story.quiz.timer) || {};
  if (!t.enabled || P.quizTimer || P.quiz.submitted) return;
  var total = num(t.seconds, 600), started = Date.now();
  var bar = P.root && P.root.querySelector('.cf-topbar');
  var box = bar && (bar.querySelector('.cf-quiz-timer') || el('div', 'cf-quiz-timer', bar));
  if (box) { box.setAttribute('role', 'timer'); box.setAttribute('aria-label', 'Quiz time'); }
  P.quiz.timedOut = false;
  var tick = function () {
    var left = total - (Date.now() - started) / 1000;
    if (box) box.textContent = quizTimerText(left, total, t.format);
    if (P.quiz.submitted) { quizTimerStop(); return; }
    if (left <= 0) { quizTimerStop(); quizTimeUp(t); }
  };
  P.quizTimer = setInterval(tick, 250);
  tick();
}

function quizTimerStop() {
  if (P.quizTimer) clearInterval(P.quizTimer);
  P.quizTimer = null;
}

/** The quiz's time ran out: the slide's questions are submitted or marked incorrect, then the results show. */
function quizTimeUp(t) {
  P.quiz.timedOut = true;
  each(Object.keys(P.objects), function (id) {
    var q = P.objects[id], r = P.quiz.results[id];
    if (q.kind !== 'quiz' || (r && r.locked)) return;
    if (t.timeUp === 'submit') submitQuestion(q);
    r = P.quiz.results[id];
    if (!r || !r.locked) quizMarkTimedOut(q);
  });
  var quiz = P.story.quiz || {}, first = quiz.results && quiz.results[0];
  var target = quiz.resultSlideId || (first && first.slideId) || P.story.slides[P.story.slides.length - 1].id;
  if (!P.slide || P.slide.id !== target) goToSlide(target);
}

/** Records a question as timed out: incorrect, locked, with its timeout feedback and layer. */
function quizMarkTimedOut(q) {
  var tries = ((P.quiz.results[q.id] || {}).attempts || 0) + 1, max = isSurvey(q) ? 0 : num(q.points, 10);
  var result = { id: q.id, slideId: P.slide.id, question: q, answer: q._form ? readAnswer(q) : [], correct: false,
    points: isSurvey(q) ? 0 : num(q.incorrectPoints), max: max, attempts: tries, survey: isSurvey(q), locked: true, outcome: 'timeout', answered: true };
  P.quiz.results[q.id] = result;
  if (q._feedback) { q._feedback.textContent = expand(q.timeoutFeedback || q.incorrectFeedback || ''); q._feedback.setAttribute('data-outcome', 'timeout'); }
  lockQuestion(q, result);
  if (P.lms) { P.lms.interaction(q, result); P.lms.score(quizScore(null)); }
  refreshTexts();
  var layers = q.feedbackLayers || {};
  if (layers.timeout || layers.incorrect) showLayer(layers.timeout || layers.incorrect);
  saveProgress();
}

registerDecorator(function (o) {
  var t = (P.story && P.story.quiz && P.story.quiz.timer) || {};
  if (t.enabled && (o.kind === 'quiz' || t.start === 'courseStart')) quizTimerStart();
  if (o.kind !== 'quiz' || !(o.timeLimit > 0) || P.reviewing || (P.quiz.results[o.id] && P.quiz.results[o.id].locked)) return;
  later(function () {
    var r = P.quiz.results[o.id];
    if (r && r.locked) return;
    if (o.timeoutAction === 'submit' && !isEmptyAnswer(readAnswer(o))) submitQuestion(o);
    r = P.quiz.results[o.id];
    if (!r || !r.locked) quizMarkTimedOut(o);
  }, o.timeLimit * 1000);
});
