/* Navigation: next and previous, the menu, jumps, lightboxes, restarting and resuming. */

function goToSlide(id) {
  var i = slideIndexOf(id);
  if (i < 0) { frameSlideMissing(); return; }
  ANIM.cancel = false;
  leaveSlide();
  if (ANIM.cancel) { animSay(frameLabel('jumpCancelled', 'You cannot leave this slide yet.')); return; }
  renderSlide(i);
  if (isResultSlide(P.slide)) submitResults(P.slide.id);
}

function leaveSlide() {
  if (P.slide) fire('slideLeave', null);
}

function next() {
  if (!P.story || quizHoldsNext()) return;
  if (P.slideIndex + 1 < P.story.slides.length) goToSlide(P.story.slides[P.slideIndex + 1].id);
}

function previous() {
  if (P.history.length > 1) { P.history.pop(); goToSlide(P.history.pop()); return; }
  if (P.slideIndex > 0) goToSlide(P.story.slides[P.slideIndex - 1].id);
}

/** A player button: its own triggers replace the built-in behaviour the slide lists in noDefaultNav. */
function playerButton(name) {
  var ran = fire('playerButtonClick', function (ev) { return ev.button === name; });
  var replaced = P.slide && P.slide.noDefaultNav && P.slide.noDefaultNav.indexOf(name) >= 0;
  if (ran || replaced) return;
  if (name === 'next') { if (!animGated()) next(); else animSay(frameLabel('nextLater', 'Next is available once this slide has finished.')); }
  else if (name === 'previous') previous();
  else if (name === 'submit') submitQuestions(null);
}

function updateNav() {
  var s = P.story, i = P.slideIndex;
  if (!P.nextBtn) return;
  var hasQuestion = !!find(Object.keys(P.objects), function (k) { return P.objects[k].kind === 'quiz' && P.objects[k].submitWithPlayer; });
  P.submitBtn.hidden = !hasQuestion;
  P.prevBtn.disabled = !P.navEnabled.previous || (i <= 0 && P.history.length < 2);
  P.nextBtn.disabled = !P.navEnabled.next || animGated() || (i >= s.slides.length - 1 && !(P.slide.noDefaultNav && P.slide.noDefaultNav.indexOf('next') >= 0));
  if (P.history[P.history.length - 1] !== P.slide.id) P.history.push(P.slide.id);
  each(P.menu.querySelectorAll('[data-slide-id]'), function (b) {
    var id = b.getAttribute('data-slide-id');
    b.classList.toggle('cf-current', id === P.slide.id);
    b.classList.toggle('cf-visited', !!P.visited[id]);
    if (id === P.slide.id) b.setAttribute('aria-current', 'page'); else b.removeAttribute('aria-current');
  });
  frameSlideShown();
  refreshTexts();
}

/** The menu: the story's custom menu when it has one, else its scenes and slides. */
function buildMenu() {
  var s = P.story, list = el('ol', 'cf-menu-list', P.menu);
  var add = function (parent, id, title) {
    var li = el('li', null, parent), b = el('button', 'cf-menu-item', li);
    b.type = 'button'; b.textContent = title; b.setAttribute('data-slide-id', id);
    b.onclick = function () {
      if (s.player && s.player.navigation === 'restricted' && !P.visited[id]) return;
      if (s.player && s.player.navigation === 'locked') return;
      goToSlide(id);
      if (global.innerWidth < 700) toggleMenu(false);
    };
    return li;
  };
  if (s.menu && s.menu.length) {
    each(s.menu, function (m) {
      var parent = list;
      if (m.heading != null) { var h = el('li', 'cf-menu-heading', list); el('span', null, h).textContent = m.heading; parent = el('ol', null, h); }
      each(m.slideIds, function (id) { var sl = slideById(id); if (sl) add(parent, id, sl.menuTitle || sl.name || ''); });
    });
    return;
  }
  each(s.slides, function (slide) { if (slide.showInMenu !== false && !slide.hidden) add(list, slide.id, slide.menuTitle || slide.name || ''); });
}

function toggleMenu(open) {
  if (!P.menu) return;
  var show = open === undefined ? P.menu.hidden : open;
  P.menu.hidden = !show;
  var b = P.root.querySelector('.cf-menu-toggle');
  if (b) b.setAttribute('aria-expanded', show ? 'true' : 'false');
  fitStage();
}

/** Shows a slide in a box over the current one. */
function lightbox(id) {
  var slide = slideById(id);
  if (!slide) { frameSlideMissing(); return; }
  closeLightbox();
  var box = P.lightbox = el('div', 'cf-lightbox', P.root);
  P.lightboxSlide = slide;
  box.setAttribute('role', 'dialog');
  box.setAttribute('aria-label', frameLabel('lightbox', 'Dialog'));
  box.setAttribute('data-slide-id', id);
  var close = el('button', 'cf-lightbox-close', box);
  close.type = 'button'; close.textContent = frameLabel('close', 'Close');
  close.onclick = closeLightbox;
  var inner = el('div', 'cf-lightbox-slide', box);
  inner.style.width = px(P.story.slideWidth); inner.style.height = px(P.story.slideHeight);
  inner.style.transform = 'scale(' + (P.scale || 1) * 0.8 + ')';
  each(slide.layers, function (layer) {
    var le = el('div', 'cf-layer' + (layer.isBase ? ' cf-base' : ''), inner);
    le.setAttribute('data-layer-id', layer.id);
    if (!layer.isBase) {
      le.hidden = true;
      if (layer.background) applyFill(le.style, layer.background);
      if (layer.presentation === 'dialog') le.classList.add('cf-dialog');
      P.layerEls[layer.id] = le;
    }
    each(layer.objects, function (o) { renderObject(o, le, slide.mode === 'responsive'); });
  });
  var base = find(slide.layers, function (l) { return l.isBase; });
  if (base) startLayer(base);
}

function closeLightbox() {
  if (!P.lightbox) return;
  var shut = P.lightbox.getAttribute('data-slide-id');
  each(P.lightboxSlide.layers, function (l) { var i = P.shownLayers.indexOf(l.id); if (i >= 0) P.shownLayers.splice(i, 1); delete P.layerEls[l.id]; animForget(l); });
  P.lightbox.parentNode.removeChild(P.lightbox);
  P.lightbox = null;
  P.lightboxSlide = null;
  frameCcState();
  fire('lightboxClosed', function (ev) { return !ev.slideId || ev.slideId === shut; });
}

function restartCourse() {
  P.quiz = { results: {}, attempts: 0, startedAt: 0, submitted: false };
  quizRestart();
  P.visited = {}; P.visitedScenes = {}; P.history = [];
  resetVariables(null);
  goToSlide(P.story.startSlideId || P.story.slides[0].id);
}

function exitCourse() {
  if (P.lms) P.lms.finish();
  try { global.close(); } catch (e) { /* a window the player did not open */ }
  frameCourseEnded();
}

/** Switches to another language of the package, keeping the learner's place. */
function setLanguage(code) {
  if (!code || code === (P.lang || P.story.language)) return;
  var keep = P.slide ? P.slide.id : null;
  var apply = function (story) {
    if (!story) { showError('The language ' + code + ' is not in this course.'); return; }
    quizExpandDraws(story, P.quizDraws);
    P.story = story; P.lang = code;
    doc.documentElement.lang = story.language || code;
    doc.documentElement.dir = story.dir || 'ltr';
    buildFrame();
    goToSlide(keep && slideIndexOf(keep) >= 0 ? keep : (story.startSlideId || story.slides[0].id));
  };
  if (!P.stories[P.story.language]) P.stories[P.story.language] = P.story;
  if (P.stories[code]) apply(P.stories[code]);
  else loadLanguage(code, apply);
}

/** The learner's place and answers, for the LMS's suspend data (or local storage without an LMS). */
function progressData() {
  var vars = {};
  each(Object.keys(P.vars), function (k) { if (P.vars[k].persist !== false) vars[k] = P.vars[k].value; });
  var answers = {};
  each(Object.keys(P.quiz.results), function (k) { var r = P.quiz.results[k]; answers[k] = { a: r.answer, c: r.correct, p: r.points, m: r.max, t: r.attempts, l: r.locked, o: r.outcome, s: r.slideId, v: r.survey }; });
  return { s: P.slide ? P.slide.id : null, v: Object.keys(P.visited), x: vars, q: answers, n: P.quiz.attempts, h: P.quiz.tries, d: P.quizDraws };
}

function saveProgress() {
  if (!P.story || !P.slide) return;
  var data = JSON.stringify(progressData());
  if (P.lms && P.lms.suspend) P.lms.suspend(data, P.slide.id);
  else try { global.localStorage.setItem('cf-progress-' + P.story.id, data); } catch (e) { /* storage off */ }
}

function restoreProgress(text) {
  var d;
  try { d = JSON.parse(text); } catch (e) { return null; }
  if (!d) return null;
  if (d.d) quizExpandDraws(P.story, d.d);
  each(d.v, function (id) { P.visited[id] = true; });
  each(Object.keys(d.x || {}), function (k) { if (P.vars[k]) P.vars[k].value = d.x[k]; });
  each(Object.keys(d.q || {}), function (k) {
    var r = d.q[k];
    P.quiz.results[k] = { id: k, answer: r.a, correct: r.c, points: r.p, max: r.m, attempts: r.t, locked: r.l, outcome: r.o, slideId: r.s, survey: r.v, answered: true };
  });
  P.quiz.attempts = d.n || 0;
  P.quiz.tries = d.h;
  return d.s;
}
