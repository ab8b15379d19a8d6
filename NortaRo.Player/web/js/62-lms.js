/* More of the LMS: one SCO per scene (?sco=<scene> with lms.multiSco), the mastery mark, the lmsSetValue action's
   fields, the learner's name and email for an LRS (lrs.learner) and xAPI beside the LMS (lrs.withLms). */

/** In a package with one SCO per scene, the launch's ?sco=<scene id> keeps that scene's slides alone. */
function lmsScoScene(story) {
  var lms = story.lms || {}, id = launchParams().sco;
  if (!lms.multiSco || !id) return;
  var scene = find(story.scenes, function (s) { return s.id === id; });
  if (!scene) return;
  var keep = {};
  story.slides = story.slides.filter(function (s) { if (s.sceneId === scene.id) keep[s.id] = true; return keep[s.id]; });
  if (!story.slides.length) return;
  story.scenes = [scene];
  story.startSlideId = keep[scene.startSlideId] ? scene.startSlideId : story.slides[0].id;
  if (story.menu) story.menu = story.menu.filter(function (m) {
    m.slideIds = (m.slideIds || []).filter(function (x) { return keep[x]; });
    return m.slideIds.length || m.sceneId === scene.id;
  });
  if (lms.countedSlideIds) lms.countedSlideIds = lms.countedSlideIds.filter(function (x) { return keep[x]; });
}

/** The adapter startLms made, with the mastery mark and, where the LRS goes with the LMS, xAPI beside it. */
function lmsExtend(a) {
  var lms = P.story.lms || {}, lrs = lms.lrs, type = lms.type;
  if (!a) return a;
  var result = a.result;
  a.result = function (score) {
    // The package's mastery mark decides passing where the quiz sets no pass mark of its own.
    if (lms.masteryPercent != null && !(P.story.quiz && P.story.quiz.passingPercent != null) && score.max > 0) score.passed = score.percent >= num(lms.masteryPercent);
    result(score);
  };
  if (lrs && lrs.withLms && type !== 'xapi' && type !== 'tincan' && type !== 'cmi5') {
    var x = xapiAdapter(false);
    each(['score', 'report', 'interaction', 'statement', 'finish'], function (k) {
      var own = a[k];
      a[k] = function (p, q) { if (own) own(p, q); x[k](p, q); };
    });
  }
  return a;
}

/** The lmsSetValue action: the score, the status, the location, or a data element named by the author. */
function lmsSetField(a) {
  var lm = P.lms;
  if (!lm) return;
  var v = expand(a.value == null ? '' : String(a.value));
  var v12 = (P.story.lms || {}).type === 'scorm12' || !findApi('API_1484_11');
  if (a.field === 'score') { var n = num(v); lm.score({ percent: n, points: n, max: 100, passed: false }); }
  else if (a.field === 'status') lm.report(v);
  else if (a.field === 'location') { if (lm.setValue) lm.setValue(v12 ? 'cmi.core.lesson_location' : 'cmi.location', v); }
  else if (a.element && lm.setValue) lm.setValue(a.element, v);
}

/** Asks the learner's name and email for the LRS (lrs.learner "askNameAndEmail"), then done(actor). */
function lmsAskLearner(done) {
  var box = el('form', 'cf-signin', P.root);
  box.setAttribute('role', 'dialog'); box.setAttribute('aria-modal', 'true');
  var inner = el('div', 'cf-resume-box', box);
  el('h2', null, inner).textContent = frameLabel('signInTitle', 'Sign in');
  el('p', null, inner).textContent = frameLabel('signInText', 'Enter your name and email so your progress can be recorded.');
  var field = function (key, fallback, type) {
    var l = el('label', null, inner);
    el('span', null, l).textContent = frameLabel(key, fallback);
    var i = el('input', null, l); i.type = type; i.required = true;
    return i;
  };
  var name = field('yourName', 'Name', 'text'), mail = field('yourEmail', 'Email', 'email');
  var bad = el('p', 'cf-signin-error', inner);
  var go = el('button', null, inner);
  go.type = 'submit'; go.textContent = frameLabel('startCourse', 'Start');
  box.onsubmit = function (e) {
    e.preventDefault();
    if (!/^[^@\s]+@[^@\s]+\.[^@\s]+$/.test(mail.value.trim())) { bad.textContent = frameLabel('invalidEmail', 'Enter a valid email address.'); return; }
    box.parentNode.removeChild(box);
    done({ objectType: 'Agent', name: name.value.trim(), mbox: 'mailto:' + mail.value.trim() });
  };
}
