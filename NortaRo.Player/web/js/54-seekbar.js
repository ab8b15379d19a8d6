/* The frame's seekbar over the slide's timeline, the resume question, and the course's background audio. */

/** The seekbar (player.showSeekbar): follows the base layer's timeline, or an open layer's that seeks; with
    allowSeeking the learner drags it, only up to the furthest point seen on that timeline when seekViewedOnly is set. */
function frameBuildSeekbar(bar) {
  var pl = P.story.player || {};
  P.frameSeek = null;
  if (!pl.showSeekbar && !find(P.story.slides, function (x) { return x.ui && x.ui.seekbar; })) return;
  var r = P.frameSeek = el('input', 'cf-seekbar');
  bar.insertBefore(r, P.counter.nextSibling);
  r.type = 'range'; r.min = '0'; r.step = '0.1'; r.value = '0';
  r.setAttribute('aria-label', frameLabel('seek', 'Slide timeline'));
  r.disabled = !pl.allowSeeking;
  P.frameSeen = P.frameSeen || {};
  r.onpointerdown = function () { P.frameSeeking = true; };
  r.onpointerup = function () { P.frameSeeking = false; };
  r.onchange = function () { P.frameSeeking = false; frameSeekTo(num(r.value)); };
  if (!P.frameSeekTimer) P.frameSeekTimer = setInterval(frameSeekTick, 250);
}

/** The layer the seekbar follows: the last opened layer that seeks (a layer with seek false leaves it), else the base. */
function frameSeekLayer() {
  if (!P.slide) return null;
  for (var i = P.shownLayers.length - 1; i >= 0; i--) {
    var id = P.shownLayers[i], l = find(P.slide.layers, function (x) { return x.id === id; });
    if (l && l.seek !== false) return l;
  }
  return find(P.slide.layers, function (l) { return l.isBase; });
}

function frameSeekDuration() {
  var l = frameSeekLayer();
  return l ? num(l.duration) : 0;
}

/** That layer's clock (25-anim.js); the base layer's is the slide's timeline. */
function frameSeekClock() {
  var l = frameSeekLayer();
  return l && ANIM.slide === P.slide ? ANIM.clocks[l.id] : null;
}

/** What the furthest point seen is kept under: the slide for its base layer, else the layer. */
function frameSeenKey() {
  var l = frameSeekLayer();
  return l && !l.isBase ? l.id : P.slide.id;
}

/** Moves the seekbar with the slide's time and remembers how far the learner has seen. */
function frameSeekTick() {
  var r = P.frameSeek;
  if (!r || !P.slide || P.frameSeeking) return;
  var c = frameSeekClock(), d = frameSeekDuration(), t = Math.min(d, c ? animTime(c) : (Date.now() - P.slideStartedAt) / 1000);
  var key = frameSeenKey();
  P.frameSeen[key] = Math.max(P.frameSeen[key] || 0, t);
  r.max = String(d);
  r.value = String(t);
  r.setAttribute('aria-valuetext', frameFormat('seekPosition', '{0} of {1}', [Math.round(t) + 's', Math.round(d) + 's']));
}

function frameSeekReset() { if (P.frameSeek && !P.frameSeekShowing) { P.frameSeek.max = String(frameSeekDuration()); P.frameSeek.value = '0'; } }

/** Plays the slide again from t seconds: what its timeline does before t happens at once. An open layer that seeks
    moves its own clock to t instead, as the seekTimeline action does. */
function frameSeekTo(t) {
  var pl = P.story.player || {};
  if (!P.slide || !frameUi('allowSeeking', !!pl.allowSeeking)) return;
  if (pl.seekViewedOnly) t = Math.min(t, P.frameSeen[frameSeenKey()] || 0);
  t = Math.max(0, Math.min(t, frameSeekDuration()));
  var l = frameSeekLayer();
  if (l && !l.isBase) {
    if (frameSeekClock()) animSeek(frameSeekClock(), t);
    each(P.layerEls[l.id].querySelectorAll('video, audio'), function (m) { try { m.currentTime = t; } catch (e) { /* not seekable yet */ } });
    frameSeekTick();
    return;
  }
  P.seekOffset = t * 1000;
  P.frameSeekShowing = true;
  try { renderSlide(P.slideIndex); } finally { P.seekOffset = 0; P.frameSeekShowing = false; }
  P.slideStartedAt = Date.now() - t * 1000;
  var c = frameSeekClock();
  if (c) { c.start = Date.now() - t * 1000; animTick(); }
  each(P.slideEl.querySelectorAll('video, audio'), function (m) { try { m.currentTime = t; } catch (e) { /* not seekable yet */ } });
  frameSeekTick();
}

/** Asks whether to go on where the learner left off (player.resume "prompt"); done(true) resumes. */
function frameAskResume(done) {
  var box = el('div', 'cf-resume', P.root);
  box.setAttribute('role', 'dialog'); box.setAttribute('aria-modal', 'true');
  var inner = el('div', 'cf-resume-box', box);
  var h = el('h2', null, inner);
  h.textContent = frameLabel('resumeTitle', 'Resume');
  box.setAttribute('aria-label', h.textContent);
  el('p', null, inner).textContent = frameLabel('resumeText', 'Do you want to resume where you left off?');
  var answer = function (yes) { if (box.parentNode) box.parentNode.removeChild(box); done(yes); };
  var yes = el('button', 'cf-resume-yes', inner);
  yes.type = 'button'; yes.textContent = frameLabel('resume', 'Resume'); yes.onclick = function () { answer(true); };
  var no = el('button', 'cf-resume-no', inner);
  no.type = 'button'; no.textContent = frameLabel('startOver', 'Start over'); no.onclick = function () { answer(false); };
  yes.focus();
}

/** The course's background audio (story.backgroundAudio): its tracks in turn, faded in, quieter while the slide's
    own media plays (duck), paused on slides that turn it off. */
function frameBuildBackgroundAudio(top) {
  var bg = P.story.backgroundAudio;
  if (!bg || !bg.tracks || !bg.tracks.length) return;
  if (!P.frameAudio) {
    var au = P.frameAudio = new global.Audio();
    P.frameTrack = 0;
    au.src = bg.tracks[0];
    P.frameAudioLevel = bg.volume != null ? Math.max(0, Math.min(1, bg.volume)) : 1;
    frameAudioVolume();
    au.onended = function () {
      if (P.frameTrack + 1 < bg.tracks.length || bg.loop) frameAudioTrack((P.frameTrack + 1) % bg.tracks.length, true);
    };
  }
  if (bg.toggle) {
    var b = el('button', 'cf-bg-audio', top);
    b.type = 'button'; b.textContent = frameLabel('courseMute', 'Mute');
    b.setAttribute('aria-pressed', P.frameAudio.muted ? 'true' : 'false');
    b.onclick = function () { P.frameAudio.muted = !P.frameAudio.muted; b.setAttribute('aria-pressed', P.frameAudio.muted ? 'true' : 'false'); };
  }
}

function frameAudioTrack(i, play) {
  var bg = P.story.backgroundAudio, au = P.frameAudio;
  if (!au || !bg.tracks[i]) return;
  P.frameTrack = i;
  au.src = bg.tracks[i];
  if (play) frameAudioPlay();
}

/** The background audio's volume: its level, the learner's volume, the duck while media plays and the fade-in. */
function frameAudioVolume() {
  var au = P.frameAudio, bg = P.story.backgroundAudio;
  if (!au) return;
  var v = P.frameAudioLevel * (P.frameVolume == null ? 1 : P.frameVolume) * (P.frameDucked ? num(bg.duckLevel, 0.3) : 1) * (P.frameFade == null ? 1 : P.frameFade);
  au.volume = Math.max(0, Math.min(1, v));
}

function frameAudioPlay() {
  if (!P.frameAudio || P.frameAudioStopped) return;
  var fade = num(P.story.backgroundAudio.fade);
  if (P.frameAudio.paused && fade > 0) {
    P.frameFade = 0;
    clearInterval(P.frameFadeTimer);
    P.frameFadeTimer = setInterval(function () {
      P.frameFade = Math.min(1, P.frameFade + 0.1);
      frameAudioVolume();
      if (P.frameFade >= 1) clearInterval(P.frameFadeTimer);
    }, fade * 100);
  }
  frameAudioVolume();
  var pr = P.frameAudio.play();
  if (pr && pr.catch) pr.catch(function () {});
}

/** Plays or pauses the background audio as the slide asks (slide.bgAudio false pauses it). */
function frameSlideAudio() {
  if (!P.frameAudio) return;
  P.frameDucked = false;
  if (P.story.backgroundAudio.duck) each(P.slideEl.querySelectorAll('video, audio'), function (m) {
    var duck = function (on) { return function () { P.frameDucked = on; frameAudioVolume(); }; };
    m.addEventListener('play', duck(true));
    m.addEventListener('pause', duck(false));
    m.addEventListener('ended', duck(false));
  });
  if (P.slide.bgAudio === false) P.frameAudio.pause();
  else frameAudioPlay();
}

registerAction('backgroundAudio', function (a) {
  var au = P.frameAudio;
  if (!au) return;
  if (a.op === 'play') { P.frameAudioStopped = false; frameAudioPlay(); }
  else if (a.op === 'pause') au.pause();
  else if (a.op === 'stop') { P.frameAudioStopped = true; au.pause(); au.currentTime = 0; }
  else if (a.op === 'nextTrack') frameAudioTrack((P.frameTrack + 1) % P.story.backgroundAudio.tracks.length, !au.paused);
  else if (a.op === 'setTrack') frameAudioTrack(num(a.track, 1) - 1, !au.paused);
  else if (a.op === 'setVolume' && a.volume != null) { P.frameAudioLevel = Math.max(0, Math.min(1, a.volume)); frameAudioVolume(); }
});
