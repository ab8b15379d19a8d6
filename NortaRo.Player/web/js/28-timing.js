/* Media on the timeline, as Core's TimelineMedia and MediaTrim play it: an auto-play medium plays while its object
   is on its layer's running timeline (from its span's start), within its trim, with its fades; its cue points fire
   triggers; audio description (a described video, a description track, description-only audio) plays only while
   the learner has turned it on. */

var TIMING = { ad: false };

/** The trimmed part of a medium's file: [start, end] in seconds (end Infinity while the length is unknown). */
function timingRange(o, m) {
  var len = isFinite(m.duration) && m.duration > 0 ? m.duration : Infinity;
  var start = Math.min(Math.max(0, num(o.trimStart)), len), end = Math.min(o.trimEnd != null ? num(o.trimEnd) : len, len);
  if (end < start + 0.1) end = start + 0.1;
  return [start, end];
}

/** Called by each tick of the layer clock (25-anim.js) with whether the object is on and its clock is running. */
function timingMedia(o, live, running) {
  var m = o._media;
  if (!m) return;
  var r = timingRange(o, m), want = !!o.autoPlay && live && running && !o._timingEnded && (!o.adOnly || TIMING.ad);
  if (o.adOnly && !TIMING.ad && !m.paused) m.pause();
  if (want && !o._timingOn) { o._timingOn = true; timingPlay(o, m); }
  else if (!want && o._timingOn) { o._timingOn = false; m.pause(); }
  var t = m.currentTime;
  if (!m.paused && t < r[0] - 0.05) { m.currentTime = t = r[0]; trigMediaOwn(m, true); }
  var last = o._timingLast == null ? -1 : o._timingLast;
  if (!m.paused && t > last) each(o.cuePoints, function (cp) {
    if (cp.time > last && cp.time <= t) fire('mediaCuePointReached', function (ev) { return ev.objectId === o.id && ev.cuePointId === cp.id; });
  });
  o._timingLast = t;
  if (t >= r[1] && o.loop && (o.trimStart > 0 || o.trimEnd != null)) { m.currentTime = t = r[0]; o._timingLast = -1; trigMediaOwn(m, true); }
  else if (t >= r[1] && o.trimEnd != null && !m.paused) {
    m.pause(); o._timingEnded = true;
    fire('mediaCompletes', function (ev) { return ev.objectId === o.id; });
  }
  if (o.fadeIn > 0 || o.fadeOut > 0) {
    var g = 1;
    if (o.fadeIn > 0) g = Math.min(g, Math.max(0, Math.min(1, (t - r[0]) / o.fadeIn)));
    if (o.fadeOut > 0 && isFinite(r[1])) g = Math.min(g, Math.max(0, Math.min(1, (r[1] - t) / o.fadeOut)));
    m.volume = Math.max(0, Math.min(1, (o.volume != null ? o.volume : 1) * g));
    trigMediaOwn(m, false);
  }
  if (o._timingAd) timingSyncAd(o, m);
}

/** Plays a medium from where it stands, moved into its trimmed part first. */
function timingPlay(o, m) {
  var r = timingRange(o, m);
  if (m.currentTime < r[0] || m.currentTime >= r[1]) { try { m.currentTime = r[0]; trigMediaOwn(m, true); } catch (e) { /* not loaded yet */ } }
  var p = m.play();
  if (p && p.catch) p.catch(function () {});
}

/** A video's description track follows the video: playing, pausing and seeking with it. */
function timingSyncAd(o, m) {
  var a = o._timingAd;
  if (!TIMING.ad || m.paused) { if (!a.paused) a.pause(); return; }
  if (Math.abs(a.currentTime - m.currentTime) > 0.3) { try { a.currentTime = m.currentTime; } catch (e) { /* not loaded yet */ } }
  if (a.paused) { var p = a.play(); if (p && p.catch) p.catch(function () {}); }
}

/** Turns audio description on or off for every medium of the slide. */
function timingSetAd(on) {
  TIMING.ad = !!on;
  var b = P.root && P.root.querySelector('.cf-ad-toggle');
  if (b) b.setAttribute('aria-pressed', TIMING.ad ? 'true' : 'false');
  each(Object.keys(P.objects), function (k) { var o = P.objects[k]; if (o._media && o.ad && P.objectEls[o.id]) timingAdSetup(o, P.objectEls[o.id]); });
}

/** A video's description as the setting stands: the described version in place of the video, or a track beside it. */
function timingAdSetup(o, e) {
  var m = o._media;
  if (o.ad.video && (m.getAttribute('src') === o.ad.video) !== TIMING.ad) {
    var at = m.currentTime, playing = !m.paused;
    m.src = TIMING.ad ? o.ad.video : o.mediaUrl;
    m.addEventListener('loadedmetadata', function go() {
      m.removeEventListener('loadedmetadata', go);
      try { m.currentTime = at; trigMediaOwn(m, true); } catch (err) { /* gone */ }
      if (playing) timingPlay(o, m);
    });
  } else if (!o.ad.video && o.ad.audio && TIMING.ad && !o._timingAd) {
    o._timingAd = el('audio', null, e);
    o._timingAd.src = o.ad.audio;
    o._timingAd.preload = 'auto';
    MEDIA.push(o._timingAd);
  }
}

/** The media decorator: a fresh start on the timeline, and the audio description button once a medium with a description is on a slide. */
registerDecorator(function (o, e) {
  if (!o._media) return;
  o._timingOn = o._timingEnded = false;
  o._timingLast = o._timingAd = null;
  o._media.addEventListener('ended', function () { o._timingEnded = true; });
  if (!(o.ad || o.adOnly)) return;
  if (o.ad) timingAdSetup(o, e);
  var bar = P.root && P.root.querySelector('.cf-navbar');
  if (!bar || bar.querySelector('.cf-ad-toggle')) return;
  var b = el('button', 'cf-ad-toggle', null);
  b.type = 'button';
  b.textContent = (P.story.labels && P.story.labels.audioDescription) || 'Audio description';
  b.setAttribute('aria-pressed', TIMING.ad ? 'true' : 'false');
  b.onclick = function () { timingSetAd(!TIMING.ad); };
  bar.insertBefore(b, P.nextBtn);
});

/** Seeks a medium: to a time, a cue point, by an amount, to its start or end; then plays, pauses or keeps on. */
function timingSeek(a) {
  var o = P.objects[a.objectId], m = o && o._media;
  if (!m) return;
  var r = timingRange(o, m), cp = find(o.cuePoints, function (c) { return c.id === a.cuePointId; });
  var t = a.mode === 'start' ? r[0] : a.mode === 'end' ? r[1] : a.mode === 'relative' ? m.currentTime + num(a.time)
    : a.mode === 'cuePoint' ? (cp ? num(cp.time) : m.currentTime) : num(a.time);
  t = Math.max(r[0], Math.min(isFinite(r[1]) ? r[1] : t, t));
  m.currentTime = t;
  o._timingLast = t;
  trigMediaOwn(m, true);
  if (a.then === 'play') { o._timingEnded = false; var p = m.play(); if (p && p.catch) p.catch(function () {}); }
  if (a.then === 'pause') m.pause();
}
