/* The frame's options: navigation limits (player.navigation, lockedPrevNext), a slide's own controls (slide.ui), the
   menu's numbers, wrapping, tooltips, collapsing and results, replay, volume, play/pause, swipes, browser history,
   the phone orientation, launching in a new window, the player's size and the learner's display options. */

/** Locked navigation without lockedPrevNext: Prev, Next, swipes and keys are off; only triggers move on. */
function frameBarLocked() {
  var pl = (P.story && P.story.player) || {};
  return pl.navigation === 'locked' && !pl.lockedPrevNext;
}

/** A control's setting on the slide shown: slide.ui overrides the course's. */
function frameUi(key, course) {
  var ui = P.slide && P.slide.ui;
  return ui && ui[key] != null ? !!ui[key] : course;
}

/** Built once with the frame: the menu's look and the extra controls. */
function frameBuildOptions(top, body, bar) {
  var pl = P.story.player || {};
  var n = 0;
  each(P.menu.querySelectorAll('[data-slide-id]'), function (b) {
    n++;
    if (pl.menuTooltips) b.title = b.textContent;
    if (pl.menuNumbers) b.textContent = n + '. ' + b.textContent;
  });
  if (pl.menuWrap === false) P.menu.classList.add('cf-menu-nowrap');
  if (pl.menuAutoCollapse) each(P.menu.querySelectorAll('.cf-menu-heading > span'), function (h) {
    h.classList.add('cf-clickable');
    h.onclick = function () { var ol = h.parentNode.querySelector('ol'); if (ol) ol.hidden = !ol.hidden; };
  });
  if (pl.showReplay) {
    var replay = el('button', 'cf-replay', bar);
    replay.type = 'button'; replay.textContent = frameLabel('replaySlide', 'Replay slide');
    replay.onclick = function () { if (P.slide) goToSlide(P.slide.id); };
    bar.insertBefore(replay, P.prevBtn);
  }
  if (pl.showPlayPause) {
    var pp = P.framePlayPause = el('button', 'cf-playpause', bar);
    pp.type = 'button';
    bar.insertBefore(pp, P.prevBtn);
    pp.onclick = function () { frameSetPaused(!P.framePaused); };
    frameSetPaused(!!P.framePaused);
  }
  if (pl.showVolume) {
    var vol = el('input', 'cf-volume', bar);
    vol.type = 'range'; vol.min = '0'; vol.max = '1'; vol.step = '0.05';
    vol.value = String(P.frameVolume == null ? 1 : P.frameVolume);
    vol.setAttribute('aria-label', frameLabel('courseVolume', 'Course volume'));
    bar.insertBefore(vol, P.prevBtn);
    vol.oninput = function () { P.frameVolume = num(vol.value, 1); frameApplyVolume(); frameVarCheck(); };
  }
  var startX = null;
  P.viewport.addEventListener('touchstart', function (e) { startX = e.touches.length === 1 ? e.touches[0].clientX : null; }, { passive: true });
  P.viewport.addEventListener('touchend', function (e) {
    if (startX == null || !frameUi('swipe', pl.swipe !== false) || frameBarLocked()) return;
    var dx = e.changedTouches[0].clientX - startX;
    startX = null;
    if (dx < -60) playerButton('next');
    else if (dx > 60) playerButton('previous');
  });
  if (pl.pinchZoom === false) {
    var meta = doc.querySelector('meta[name="viewport"]');
    if (meta && meta.content.indexOf('user-scalable') < 0) meta.content += ', maximum-scale=1, user-scalable=no';
  }
  if (pl.browserHistory && !P.frameHistory) {
    P.frameHistory = true;
    global.addEventListener('popstate', function (e) {
      var id = e.state && e.state.cfSlide;
      if (id && P.slide && id !== P.slide.id && slideIndexOf(id) >= 0) { P.framePopping = true; goToSlide(id); P.framePopping = false; }
    });
  }
  if (pl.phoneOrientation === 'landscape' || pl.phoneOrientation === 'portrait') {
    var turn = P.frameTurn = el('div', 'cf-turn', P.root);
    turn.setAttribute('role', 'alert');
    turn.textContent = frameLabel(pl.phoneOrientation === 'landscape' ? 'rotateToLandscape' : 'rotateToPortrait',
      pl.phoneOrientation === 'landscape' ? 'Turn your device to landscape to continue.' : 'Turn your device to portrait to continue.');
    if (!P.frameTurnListening) { P.frameTurnListening = true; global.addEventListener('resize', frameCheckOrientation); }
    frameCheckOrientation();
  }
  if (pl.showDisplayOptions || quizTimeOffered()) frameDisplayOptions(top, body);
}

/** What changes with each slide: the controls it shows, what the menu lets the learner open, the history entry. */
function frameApplyOptions(slide) {
  var pl = P.story.player || {}, top = P.root.querySelector('.cf-topbar');
  P.prevBtn.hidden = !frameUi('prev', pl.showPrevNext !== false);
  P.nextBtn.hidden = !frameUi('next', pl.showPrevNext !== false);
  if (frameBarLocked()) { P.prevBtn.disabled = true; P.nextBtn.disabled = true; }
  if (slide.ui && slide.ui.submit === false) P.submitBtn.hidden = true;
  var mb = top.querySelector('.cf-menu-toggle');
  if (mb) mb.hidden = !frameUi('menu', true);
  var title = top.querySelector('.cf-title');
  if (title) title.hidden = !frameUi('title', true);
  var res = top.querySelector('.cf-panel-toggle[data-panel="resources"]');
  if (res) res.hidden = !frameUi('resources', true);
  if (P.frameSeek) { P.frameSeek.hidden = !frameUi('seekbar', !!pl.showSeekbar); P.frameSeek.disabled = !frameUi('allowSeeking', !!pl.allowSeeking); }
  var nav = pl.navigation || 'free', after = P.story.slides[P.slideIndex + 1];
  each(P.menu.querySelectorAll('[data-slide-id]'), function (b) {
    var id = b.getAttribute('data-slide-id'), notes = [];
    var open = nav === 'free' || (nav === 'restricted' && (P.visited[id] || (after && after.id === id)));
    b.disabled = !open;
    if (P.visited[id]) notes.push(frameLabel('menuVisited', 'visited'));
    if (!open) notes.push(frameLabel('menuLocked', 'not available yet'));
    if (pl.menuResults) {
      var r = find(Object.keys(P.quiz.results), function (k) { return P.quiz.results[k].slideId === id && !P.quiz.results[k].survey; });
      r = r && P.quiz.results[r];
      if (r) { b.setAttribute('data-result', r.correct ? 'correct' : 'incorrect'); notes.push(r.correct ? frameLabel('menuCorrect', 'answered correctly') : frameLabel('menuIncorrect', 'answered incorrectly')); }
    }
    if (notes.length) b.setAttribute('aria-description', notes.join(', ')); else b.removeAttribute('aria-description');
  });
  if (pl.menuAutoCollapse) each(P.menu.querySelectorAll('.cf-menu-heading > ol'), function (ol) {
    ol.hidden = !ol.querySelector('[data-slide-id="' + slide.id + '"]');
  });
  if (pl.browserHistory && !P.framePopping) {
    try {
      var state = { cfSlide: slide.id };
      if (!global.history.state || !global.history.state.cfSlide) global.history.replaceState(state, '');
      else if (global.history.state.cfSlide !== slide.id) global.history.pushState(state, '');
    } catch (e) { /* a page that may not change its history */ }
  }
  frameApplyVolume();
  if (P.framePaused) frameSetPaused(true);
}

function frameApplyVolume() {
  if (P.frameVolume == null && P.frameMuted == null) return;
  // Player.Muted mutes the slide's media and the background audio; unmuted, only what it muted plays again.
  if (P.slideEl) each(P.slideEl.querySelectorAll('video, audio'), function (m) {
    if (P.frameVolume != null) m.volume = P.frameVolume;
    if (P.frameMuted && !m.muted) { m.muted = true; m.setAttribute('data-cf-muted', '1'); }
    else if (!P.frameMuted && m.getAttribute('data-cf-muted')) { m.muted = false; m.removeAttribute('data-cf-muted'); }
  });
  if (P.frameAudio && P.frameMuted != null) P.frameAudio.muted = P.frameMuted;
  frameAudioVolume();
}

/** Play/pause: holds the slide's timeline (each layer's clock, as pauseTimeline does), its media and the background
    audio, and plays them again; a clock that a trigger paused stays paused. */
function frameSetPaused(paused) {
  P.framePaused = paused;
  if (ANIM.slide === P.slide) each(Object.keys(ANIM.clocks), function (id) {
    var c = ANIM.clocks[id];
    if (paused && !c.user) { c.user = c.frameHeld = true; animHold(c); }
    else if (!paused && c.frameHeld) { c.user = c.frameHeld = false; animRun(c); }
  });
  var media = P.slideEl ? Array.prototype.slice.call(P.slideEl.querySelectorAll('video, audio')) : [];
  if (P.frameAudio) media.push(P.frameAudio);
  each(media, function (m) {
    if (paused) { if (!m.paused) { m.pause(); m.setAttribute('data-cf-paused', '1'); } }
    else if (m.getAttribute('data-cf-paused') || m === P.frameAudio) { m.removeAttribute('data-cf-paused'); var pr = m.play(); if (pr && pr.catch) pr.catch(function () {}); }
  });
  if (P.framePlayPause) P.framePlayPause.textContent = paused ? frameLabel('play', 'Play') : frameLabel('pause', 'Pause');
}

/** On a phone held the wrong way, the course asks to be turned. */
function frameCheckOrientation() {
  if (!P.frameTurn) return;
  var pl = P.story.player || {}, phone = Math.min(global.screen.width, global.screen.height) < 600 && 'ontouchstart' in global;
  var landscape = global.innerWidth > global.innerHeight;
  P.frameTurn.hidden = !phone || (pl.phoneOrientation === 'landscape') === landscape;
}

/** The player's scale: at most life size for playerSize "optimalSize", or when the learner turns zoom to fit off. */
function frameScale(scale) {
  var pl = (P.story && P.story.player) || {};
  return pl.playerSize === 'optimalSize' || (P.frameDisplay && P.frameDisplay.fit === false) ? Math.min(scale, 1) : scale;
}

/** player.launch: the page offers to open the course in a window of its own; true when the course waits there. */
function frameLaunch(story) {
  var l = story.player && story.player.launch;
  if (!l || story.preview || global.name === 'cf-course-window') return false;
  var box = el('div', 'cf-launch', doc.getElementById('cf-player') || doc.body);
  var text = el('p', null, box);
  text.textContent = (story.labels && story.labels.launchText) || 'The course opens in a new window.';
  var go = el('button', 'cf-launch-go', box);
  go.type = 'button'; go.textContent = (story.labels && story.labels.launchCourse) || 'Launch course';
  var win = null;
  go.onclick = function () {
    var f = l.size === 'fullScreen' ? 'width=' + global.screen.availWidth + ',height=' + global.screen.availHeight
      : l.size === 'custom' ? 'width=' + Math.round(l.width) + ',height=' + Math.round(l.height) : '';
    if (win && !win.closed) { win.focus(); return; }
    win = global.open(global.location.href, 'cf-course-window', f);
    text.textContent = (story.labels && story.labels.launchOpened) || 'The course is open in another window.';
    go.textContent = (story.labels && story.labels.launchAgain) || 'Show the course window';
  };
  return true;
}

/** The learner's display options: colour scheme, wider text spacing, no animations, zoom to fit and, when the learner may
    choose (quiz.timeExt.learner), the time limits, kept between visits. */
function frameDisplayOptions(top, body) {
  var d = frameVarDisplay();
  var box = el('aside', 'cf-panel cf-panel-display', body);
  box.hidden = true; box.setAttribute('role', 'dialog');
  var head = el('h2', 'cf-panel-title', box);
  head.textContent = frameLabel('display', 'Display');
  box.setAttribute('aria-label', head.textContent);
  var b = el('button', 'cf-panel-toggle', top);
  b.type = 'button'; b.textContent = head.textContent; b.setAttribute('data-panel', 'display'); b.setAttribute('aria-expanded', 'false');
  FRAME_PANELS.display = { box: box, body: box, button: b };
  b.onclick = function () { frameShowPanel('display', 'toggle'); };
  var close = el('button', 'cf-panel-close', box);
  close.type = 'button'; close.textContent = frameLabel('close', 'Close');
  close.onclick = function () { frameShowPanel('display', 'close'); };
  var save = function () { try { global.localStorage.setItem('cf-display', JSON.stringify(d)); } catch (e) { /* storage off */ } frameApplyDisplay(); frameVarCheck(); };
  if (quizTimeOffered()) {
    var limitsLabel = el('label', null, box);
    el('span', null, limitsLabel).textContent = frameLabel('timeLimits', 'Time limits');
    var limits = el('select', 'cf-display-time', limitsLabel);
    each([['', 'timeLimitsNormal', 'As set'], ['longer', 'timeLimitsLonger', 'Ten times longer'], ['off', 'timeLimitsOff', 'Off']], function (o) {
      var op = el('option', null, limits); op.value = o[0]; op.textContent = frameLabel(o[1], o[2]);
    });
    limits.value = d.timeLimits || '';
    limits.onchange = function () { d.timeLimits = limits.value; save(); };
  }
  if (!(P.story.player || {}).showDisplayOptions) return;
  var schemeLabel = el('label', null, box);
  el('span', null, schemeLabel).textContent = frameLabel('colorScheme', 'Color scheme');
  var scheme = el('select', 'cf-display-scheme', schemeLabel);
  // A light-only course has no dark scheme to offer (theme.scheme); the others have both.
  var only = P.story.theme && P.story.theme.scheme === 'lightonly';
  each([['', 'schemeSystem', 'Device setting'], ['light', 'schemeLight', 'Light'], ['dark', 'schemeDark', 'Dark'], ['hc', 'highContrast', 'High contrast']], function (o) {
    if (only && o[0] === 'dark') return;
    var op = el('option', null, scheme); op.value = o[0]; op.textContent = frameLabel(o[1], o[2]);
  });
  scheme.value = d.scheme || '';
  scheme.onchange = function () { d.scheme = scheme.value; save(); };
  var check = function (key, label, fallback, initial) {
    var l = el('label', null, box), c = el('input', null, l);
    c.type = 'checkbox'; c.checked = d[key] == null ? initial : !!d[key]; c.setAttribute('data-cf-key', key);
    el('span', null, l).textContent = frameLabel(label, fallback);
    c.onchange = function () { d[key] = c.checked; save(); };
  };
  check('spacing', 'textSpacing', 'Wider text spacing', false);
  check('still', 'stopAnimations', 'Stop animations', false);
  if ((P.story.player || {}).zoomToFitSwitch) check('fit', 'displayZoomToFit', 'Zoom to fit', true);
  frameApplyDisplay();
}

function frameApplyDisplay() {
  var d = P.frameDisplay || {};
  if (d.scheme) doc.documentElement.setAttribute('data-cf-scheme', d.scheme); else doc.documentElement.removeAttribute('data-cf-scheme');
  P.root.classList.toggle('cf-spacing', !!d.spacing);
  P.root.classList.toggle('cf-still', !!d.still);
  fitStage();
}
