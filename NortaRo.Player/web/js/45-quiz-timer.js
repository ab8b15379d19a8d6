/* The quiz timer (story.quiz.timer), result-slide countdowns (results[].timeLimit) and question time limits. A
   countdown starts at the first question it counts (the quiz timer may start with the course), shows its time in the
   title bar as Core's QuizTimerText formats it, and when it runs out submits the answers on the slide (time-up
   "submit") or marks them incorrect, then goes to its result slide. Near the end it warns and offers extra time
   (quiz.timeExt). A question with a time limit does the same for itself alone when its time runs out. */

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

/** Whether the learner may choose the time limits in the Display panel (quiz.timeExt.learner). */
function quizTimeOffered() { return !!(((P.story && P.story.quiz) || {}).timeExt || {}).learner; }

/** A limit set at `base` seconds and extended to `total`, as the learner chose there: as set, its set part ten times
   longer, or none (Infinity). */
function quizTimeLimit(base, total) {
  var c = quizTimeOffered() && P.frameDisplay ? P.frameDisplay.timeLimits : '';
  return c === 'off' ? Infinity : total + (c === 'longer' ? 9 * base : 0);
}

/** Starts a countdown once (again after a retry): the quiz timer (key 'quiz') or a result slide's own (its entry). */
function quizTimerStart(entry) {
  var quiz = (P.story && P.story.quiz) || {}, t = quiz.timer || {}, key = entry ? entry.slideId : 'quiz';
  P.quizTimers = P.quizTimers || {};
  if (P.quizTimers[key] || (entry ? P.slide.id === entry.slideId : P.quiz.submitted)) return;
  var total = entry ? num(entry.timeLimit) : num(t.seconds, 600), base = total, started = Date.now(), ext = quiz.timeExt || {}, extended = 0;
  var bar = P.root && P.root.querySelector('.cf-topbar');
  var box = bar && el('div', 'cf-quiz-timer', bar), warning = null;
  if (box) { box.setAttribute('role', 'timer'); box.setAttribute('aria-label', /^elapsed/.test(t.format) ? frameLabel('timeElapsed', 'Time used') : frameLabel('timeRemaining', 'Time remaining')); box.setAttribute('data-key', key); }
  // A countdown shows the course's word for the time left beside it (player.css shows data-label).
  if (box && !/^elapsed/.test(t.format)) box.setAttribute('data-label', frameLabel('timeLeft', 'Time left'));
  if (entry) (P.quiz.timedOutOf = P.quiz.timedOutOf || {})[key] = false; else P.quiz.timedOut = false;
  var stop = function () {
    clearInterval(P.quizTimers[key]);
    P.quizTimers[key] = null;
    if (box && box.parentNode) box.parentNode.removeChild(box);
    if (warning && warning.parentNode) warning.parentNode.removeChild(warning);
  };
  var add = function (seconds) { total += seconds; extended++; if (warning) { warning.parentNode.removeChild(warning); warning = null; } };
  var tick = function () {
    var limit = quizTimeLimit(base, total), left = limit - (Date.now() - started) / 1000;
    if (!entry) P.quizTimeLeft = isFinite(left) ? left : null;
    if (box) box.textContent = limit === Infinity ? frameLabel('timeLimitsOffHint', 'No time limit') : quizTimerText(left, limit, t.format);
    if (entry ? P.slide.id === entry.slideId : P.quiz.submitted) { stop(); return; }
    if (left <= 0) { stop(); quizTimeUp(t, entry); return; }
    if (!warning && left <= num(ext.warn, 20)) warning = quizTimeWarning(ext, extended, add, stop, P.root, left);
  };
  P.quizTimers[key] = setInterval(tick, 250);
  tick();
}

/** Near the end of a limit: "Time is almost up", the time left, with Extend time (while extensions are left) and, when
   the learner may choose, Longer (ten extensions at once) and Turn off, and Not now. Null when none of them is offered. */
function quizTimeWarning(ext, extended, add, stop, parent, left) {
  var more = ext.extend && extended < num(ext.max, 10);
  if ((!more && !ext.learner) || !parent) return null;
  var warning = el('div', 'cf-time-warning', parent);
  warning.setAttribute('role', 'alertdialog');
  el('p', null, warning).textContent = frameLabel('timeWarn', 'Time is almost up.');
  el('p', null, warning).textContent = frameFormat('timeWarnLeft', '{0} left. Do you need more time?', [quizClock(Math.ceil(left))]);
  var button = function (text, fn) { var b = el('button', null, warning); b.type = 'button'; b.textContent = text; b.onclick = fn; };
  var extend = function (seconds) { add(seconds); frameNotice(frameFormat('timeExtended', 'Time extended by {0}.', [quizClock(seconds)])); };
  if (more) button(frameLabel('timeExtend', 'Extend time'), function () { extend(num(ext.seconds, 60)); });
  if (ext.learner) {
    button(frameLabel('timeLimitsLonger', 'Ten times longer'), function () { extend(10 * num(ext.seconds, 60)); });
    button(frameLabel('timeLimitsOff', 'Off'), function () { stop(); });
  }
  button(frameLabel('timeDismiss', 'Not now'), function () { warning.parentNode.removeChild(warning); });
  return warning;
}

/** Time ran out: the questions on the slide are submitted or marked incorrect, then the results show. */
function quizTimeUp(t, entry) {
  if (entry) P.quiz.timedOutOf[entry.slideId] = true; else P.quiz.timedOut = true;
  each(Object.keys(P.objects), function (id) {
    var q = P.objects[id], r = P.quiz.results[id];
    if (q.kind !== 'quiz' || (r && r.locked) || (entry && !quizCounts(entry, { q: q, slide: P.slide }))) return;
    if (t.timeUp === 'submit') submitQuestion(q);
    r = P.quiz.results[id];
    if (!r || !r.locked) quizMarkTimedOut(q);
  });
  var quiz = P.story.quiz || {}, first = quiz.results && quiz.results[0];
  var target = entry ? entry.slideId : quiz.resultSlideId || (first && first.slideId) || P.story.slides[P.story.slides.length - 1].id;
  if (!P.slide || P.slide.id !== target) goToSlide(target);
}

/** Records a question as timed out: incorrect, locked, with its timeout feedback and layer. */
function quizMarkTimedOut(q) {
  var tries = ((P.quiz.results[q.id] || {}).attempts || 0) + 1, max = isSurvey(q) ? 0 : num(q.points, 10);
  var result = { id: q.id, slideId: P.slide.id, question: q, answer: q._form ? readAnswer(q) : [], correct: false,
    points: isSurvey(q) ? 0 : num(q.incorrectPoints), max: max, attempts: tries, survey: isSurvey(q), locked: true, outcome: 'timeout', answered: true };
  P.quiz.results[q.id] = result;
  quizKeepTry(result);
  if (q._feedback) { q._feedback.textContent = expand(q.timeoutFeedback || q.incorrectFeedback || frameLabel('timeUp', 'Time is up.')); q._feedback.setAttribute('data-outcome', 'timeout'); }
  lockQuestion(q, result);
  if (P.lms) { P.lms.interaction(q, result); P.lms.score(quizScore(null)); }
  refreshTexts();
  var layers = q.feedbackLayers || {};
  if (layers.timeout || layers.incorrect) showLayer(layers.timeout || layers.incorrect);
  saveProgress();
}

/** A quiz timer set to start with the course starts as its first slide shows (again after a restart). */
function quizTimerCourseStart() {
  var t = ((P.story && P.story.quiz) || {}).timer || {};
  if (t.enabled && t.start === 'courseStart') quizTimerStart(null);
}

registerDecorator(function (o) {
  var quiz = (P.story && P.story.quiz) || {}, t = quiz.timer || {};
  if (t.enabled && o.kind === 'quiz') quizTimerStart(null);
  if (o.kind === 'quiz') each(quiz.results, function (entry) { if (entry.timeLimit > 0 && quizCounts(entry, { q: o, slide: P.slide })) quizTimerStart(entry); });
  if (o.kind !== 'quiz' || !(o.timeLimit > 0) || P.reviewing || (P.quiz.results[o.id] && P.quiz.results[o.id].locked)) return;
  var ext = quiz.timeExt || {}, total = o.timeLimit, started = Date.now(), extended = 0, warning = null, iv;
  var shown = o._form && el('p', 'cf-time-limit', o._form), clock = shown && el('span', null, shown);
  if (shown) { shown.insertBefore(doc.createTextNode(frameFormat('timeLimitHint', 'Time limit: {0}', [quizClock(o.timeLimit)]) + ' · '), clock); clock.setAttribute('role', 'timer'); }
  var stop = function () {
    clearInterval(iv);
    if (warning && warning.parentNode) warning.parentNode.removeChild(warning);
    warning = null;
  };
  var add = function (seconds) { total += seconds; extended++; stop(); iv = setInterval(tick, 250); P.timers.push(iv); };
  var tick = function () {
    var r = P.quiz.results[o.id], left = quizTimeLimit(o.timeLimit, total) - (Date.now() - started) / 1000;
    if ((r && r.locked) || !o._el || !o._el.isConnected) { stop(); return; }
    if (clock) clock.textContent = left === Infinity ? frameLabel('timeLimitsOffHint', 'No time limit') : frameFormat('secondsLeft', '{0} seconds left', [Math.max(0, Math.ceil(left))]);
    if (left <= 0) {
      stop();
      if (o.timeoutAction === 'submit' && !isEmptyAnswer(readAnswer(o))) submitQuestion(o);
      r = P.quiz.results[o.id];
      if (!r || !r.locked) quizMarkTimedOut(o);
    } else if (ext.limits && !warning && left <= num(ext.warn, 20)) warning = quizTimeWarning(ext, extended, add, stop, P.slideEl, left);
  };
  iv = setInterval(tick, 250);
  P.timers.push(iv);
});

/** A restarted course: the countdowns and the review end. */
function quizRestart() {
  each(Object.keys(P.quizTimers || {}), function (k) { clearInterval(P.quizTimers[k]); });
  P.quizTimers = {};
  each(doc.querySelectorAll('.cf-quiz-timer, .cf-time-warning'), function (x) { x.parentNode.removeChild(x); });
  P.reviewing = false;
}
