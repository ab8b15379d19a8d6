/* Reviewing a quiz: reviewQuiz goes through the questions a result slide counts (only the incorrect ones when the
   quiz's review mode says so, or those of one bank or tag), each locked with the learner's answer picked and, when
   the quiz shows the answer key, the correct answer marked. The note under a question says both, and each try. */

/** The questions ({q, slide}) a review or retry acts on: those the result slide counts, of the bank and tag named. */
function quizScope(a) {
  var entry = find((P.story.quiz || {}).results, function (r) { return r.slideId === (a.resultSlideId || (P.slide && P.slide.id)); });
  return allQuestions().filter(function (x) {
    return quizCounts(entry, x) && (!a.bankId || x.q.bankId === a.bankId) && (!a.tag || quizHasTag(x.q, a.tag));
  });
}

function quizChoiceTexts(q, ids) {
  return (q.choices || []).filter(function (c) { return ids.indexOf(c.id) >= 0; }).map(function (c) { return expand(c.text); });
}

/** An answer (or the key, when key is true) in words. */
function quizAnswerText(q, answer, key) {
  var s = q.spec || {}, d = s.drag;
  if (key) {
    if (q.acceptedAnswers && q.acceptedAnswers.length) return q.acceptedAnswers[0];
    if (s.pairs) return s.pairs.map(function (p) { return p.prompt + ' = ' + p.answer; }).join(', ');
    if (s.items && !d) return s.items.map(function (x) { return x.text; }).join(', ');
    if (s.regions) return s.regions.filter(function (r) { return r.correct; }).map(function (r) { return r.label; }).join(', ');
    if (s.markers) return s.markers.map(function (m) { return m.label; }).join(', ');
    if (s.template != null) return quizTemplate(s.template).filter(function (p) { return p.blank; }).map(function (p) { return p.text; }).join(', ');
    if (d) return (d.items || []).filter(function (it) { return it.targets && it.targets.length; }).map(function (it) {
      var t = find(d.targets, function (x) { return x.id === it.targets[0]; });
      return it.text + ' = ' + (t ? t.label : '');
    }).join(', ');
    if (s.value != null) return String(s.value);
    return quizChoiceTexts(q, (q.choices || []).filter(function (c) { return c.correct; }).map(function (c) { return c.id; })).join(', ');
  }
  if (answer == null || answer === '') return '';
  if (typeof answer === 'string') return answer;
  if (Array.isArray(answer)) {
    var named = quizChoiceTexts(q, answer);
    if (named.length) return named.join(', ');
    if (s.regions) return s.regions.filter(function (r) { return answer.indexOf(r.id) >= 0; }).map(function (r) { return r.label; }).join(', ');
    if (s.markers) return s.markers.filter(function (m) { return answer.indexOf(m.id) >= 0; }).map(function (m) { return m.label; }).join(', ');
    return answer.join(', ');
  }
  return Object.keys(answer).map(function (k) {
    var it = d && find(d.items, function (x) { return x.id === k; }), t = d && find(d.targets, function (x) { return x.id === answer[k]; });
    var row = s.items && find(s.items, function (x) { return x.id === k; }), pt = s.scale && find(s.scale, function (x) { return x.id === answer[k]; });
    return (it ? it.text : row ? row.text : k) + ' = ' + (t ? t.label : pt ? pt.text : answer[k]);
  }).join(', ');
}

function quizReview(a) {
  var quiz = P.story.quiz || {};
  var list = quizScope(a || {}).filter(function (x) {
    var r = P.quiz.results[x.q.id];
    return quiz.reviewMode !== 'incorrectOnly' || !(r && (r.correct || r.survey));
  });
  P.reviewing = true;
  P.quizReviewSlides = list.map(function (x) { return x.slide.id; });
  if (list.length) goToSlide(list[0].slide.id);
}

/** Shows a reviewed question: locked, the learner's picks marked, and the note with the answer and the key. */
function quizShowReview(q) {
  var r = P.quiz.results[q.id] || {}, quiz = P.story.quiz || {}, answer = r.answer || [];
  var entry = find(quiz.results, function (x) { return x.showKey != null; });
  var showKey = entry ? entry.showKey : quiz.showKey !== false;
  lockQuestion(q, r.outcome ? r : { outcome: 'unanswered' });
  if (Array.isArray(answer)) each(q.choices, function (c) {
    var n = c.objectId && P.objectEls[c.objectId], inputs = q._form ? q._form.querySelectorAll('input[value="' + c.id + '"]') : [];
    var picked = answer.indexOf(c.id) >= 0;
    each(inputs, function (i) { i.checked = picked; });
    if (n) {
      n.classList.toggle('cf-picked', picked);
      var input = n.querySelector('input');
      if (input) input.checked = picked;
      if (showKey && c.correct) n.classList.add('cf-key');
    }
  });
  var note = (q._el && q._el.querySelector('.cf-review')) || el('div', 'cf-review', q._el || P.slideEl);
  note.textContent = '';
  var line = function (text) { el('p', null, note).textContent = text; };
  line(quizOutcomeLabel(r));
  line(frameLabel('resultsAnswer', 'Your answer') + ': ' + (quizAnswerText(q, answer, false) || frameLabel('reviewNoAnswer', '(no answer)')));
  if (showKey && !isSurvey(q)) line(frameLabel('resultsCorrectAnswer', 'Correct answer') + ': ' + quizAnswerText(q, null, true));
  if (q.reviewFeedback) line(expand(q.reviewFeedback));
  var tries = (P.quiz.tries || {})[q.id];
  if (quiz.reviewAttempts !== false && tries) {
    line(frameLabel('reviewAttempts', 'Your attempts'));
    each(tries, function (t) {
      line((P.quiz.attempts ? frameFormat('reviewQuizTry', 'Quiz attempt {0}, try {1}', [t.n + 1, t.t]) : frameFormat('reviewTry', 'Attempt {0}', [t.t]))
        + ': ' + (quizAnswerText(q, t.a, false) || frameLabel('reviewNoAnswer', '(no answer)')));
    });
  }
  note.setAttribute('data-outcome', r.outcome || 'unanswered');
}

/** The course's word for a question's result: not answered, answered (a survey), correct or incorrect. */
function quizOutcomeLabel(r) {
  return !r.outcome ? frameLabel('resultsUnanswered', 'Not answered') : r.survey ? frameLabel('resultsSurvey', 'Answered')
    : r.correct ? frameLabel('resultsCorrect', 'Correct') : frameLabel('resultsIncorrect', 'Incorrect');
}

/** Keeps each try's answer for the review of attempts, with the quiz attempt it was in (a retry keeps the earlier ones). */
function quizKeepTry(r) {
  var tries = P.quiz.tries = P.quiz.tries || {};
  (tries[r.id] = tries[r.id] || []).push({ n: P.quiz.attempts, t: r.attempts, a: r.answer });
}

registerDecorator(function (o) {
  if (o.kind !== 'quiz' || !P.reviewing) return;
  if (P.quizReviewSlides && P.quizReviewSlides.indexOf(P.slide.id) < 0) return;
  later(function () { quizShowReview(o); }, 0);
});

/** Print Results and Print Certificate: a page of its own (shown only in print) with the learner, date, score,
   passing score and result, and the questions with the learner's answers (and the key), or the certificate's learner
   and message. */
function quizPrint(a) {
  var s = quizScore(null);
  if (a.type === 'printCertificate' && a.onlyPassed && !s.passed) { frameNotice(frameLabel('certificateNeedsPass', 'Pass the quiz to get your certificate.')); return; }
  var old = doc.querySelector('.cf-print');
  if (old) old.parentNode.removeChild(old);
  var page = el('div', 'cf-print', doc.body), line = function (tag, text) { el(tag, null, page).textContent = text; };
  if (a.type === 'printCertificate') {
    line('h1', expand(a.title || frameLabel('certificateTitle', 'Certificate of Completion')));
    line('p', frameLabel('certificateIntro', 'This certifies that'));
    line('p', expand(a.learner || getVar('Learner.Name') || ''));
    line('p', a.message ? expand(a.message) : frameLabel('certificateMessage', 'has successfully completed') + ' ' + (P.story.title || ''));
    if (a.score) line('p', frameLabel('resultsScore', 'Score') + ': ' + s.percent + '%');
    line('p', new Date().toLocaleDateString());
  } else {
    line('h1', expand(a.title || frameLabel('resultsTitle', 'Quiz results')));
    if (getVar('Learner.Name')) line('p', frameLabel('resultsLearner', 'Learner') + ': ' + getVar('Learner.Name'));
    line('p', frameLabel('resultsDate', 'Date') + ': ' + new Date().toLocaleDateString());
    line('p', frameLabel('resultsScore', 'Score') + ': ' + frameFormat('resultsPoints', '{0} of {1} points', [s.points, s.max]) + ' (' + s.percent + '%)');
    line('p', frameLabel('resultsPassMark', 'Passing score') + ': ' + s.pass + '%');
    line('p', frameLabel('resultsStatus', 'Result') + ': ' + (!P.quiz.submitted ? frameLabel('resultsInProgress', 'Not finished yet')
      : s.passed ? frameLabel('resultsPassed', 'Passed') : frameLabel('resultsFailed', 'Not passed')));
    // The questions as a table: question, the learner's answer, the key when shown, and the result.
    if (a.questions) {
      var table = el('table', null, page), row = function (tag, cells) {
        var tr = el('tr', null, table);
        each(cells, function (c) { el(tag, null, tr).textContent = c; });
      };
      row('th', [frameLabel('resultsQuestion', 'Question'), frameLabel('resultsAnswer', 'Your answer')]
        .concat(a.correctAnswers ? [frameLabel('resultsCorrectAnswer', 'Correct answer')] : [], [frameLabel('resultsOutcome', 'Result')]));
      each(allQuestions(), function (x) {
        var r = P.quiz.results[x.q.id] || {};
        row('td', [expand(x.q.prompt || x.q.name || ''), quizAnswerText(x.q, r.answer, false) || '-']
          .concat(a.correctAnswers ? [isSurvey(x.q) ? '' : quizAnswerText(x.q, null, true)] : [],
            [quizOutcomeLabel(r)]));
      });
    }
  }
  doc.body.classList.add('cf-printing');
  global.print();
  doc.body.classList.remove('cf-printing');
}
