/* The frame's captions: a button that turns the captions of the slide's media on and off for the learner (on, as the
   media's first caption track shows, until the learner turns them off), and the caption settings where the learner
   makes them bigger or sets a high-contrast background over the course's caption style (player.captions); both are
   kept between visits. */

var FRAME_CC = null;

/** The learner's caption choices: off, size (a factor on the course's size) and contrast. */
function frameCcPrefs() {
  if (!FRAME_CC) { try { FRAME_CC = JSON.parse(global.localStorage.getItem('cf-captions') || '{}') || {}; } catch (e) { FRAME_CC = {}; } }
  return FRAME_CC;
}

function frameCcSave() {
  try { global.localStorage.setItem('cf-captions', JSON.stringify(FRAME_CC)); } catch (e) { /* storage off */ }
}

/** True when some slide of the course has media with captions. */
function frameCcInCourse() {
  var found = false;
  var walk = function (list) { each(list, function (o) { if (o.captions && o.captions.length) found = true; if (o.children) walk(o.children); }); };
  each(P.story.slides, function (s) { each(s.layers, function (l) { walk(l.objects); }); });
  return found;
}

/** A medium's caption tracks (not its description track). */
function frameCcTracks(m) {
  var list = [];
  each(m.textTracks, function (t) { if (t.kind === 'captions' || t.kind === 'subtitles') list.push(t); });
  return list;
}

/** Shows or hides a medium's captions as the learner chose; turned back on, the track that showed shows again. */
function frameCcMedia(m) {
  var tracks = frameCcTracks(m);
  if (!tracks.length) return;
  if (frameCcPrefs().off) { each(tracks, function (t, i) { if (t.mode === 'showing') { m.cfCcTrack = i; t.mode = 'hidden'; } }); return; }
  if (find(tracks, function (t) { return t.mode === 'showing'; })) return;
  tracks[m.cfCcTrack || 0].mode = 'showing';
}

/** Turns the captions on or off (the button, a playerPanel action on the captions, or Player.DisplayCaptions set); what
    shows or watches Player.DisplayCaptions follows. */
function frameCcSet(on) {
  var was = !frameCcPrefs().off;
  frameCcPrefs().off = !on;
  frameCcSave();
  each(P.root ? P.root.querySelectorAll('video, audio') : [], frameCcMedia);
  frameCcState();
  frameAnnounce(on ? frameLabel('captionsOn', 'Captions on') : frameLabel('captionsOff', 'Captions off'));
  if (was !== on) varsChanged(['Player.DisplayCaptions']);
}

/** The button: shown while the slide (or its lightbox) has captioned media, pressed while the captions are on. */
function frameCcState() {
  var b = P.frameCcButton;
  if (!b) return;
  var on = !frameCcPrefs().off;
  b.hidden = !find(P.root.querySelectorAll('video, audio'), function (m) { return frameCcTracks(m).length > 0; });
  b.setAttribute('aria-pressed', on ? 'true' : 'false');
  b.title = on ? frameLabel('captionsOn', 'Captions on') : frameLabel('captionsOff', 'Captions off');
}

/** The learner's size and contrast over the course's caption style. */
function frameCcStyle() {
  var p = frameCcPrefs(), c = (P.story.player && P.story.player.captions) || {};
  if (!P.frameCcRule) P.frameCcRule = el('style', 'cf-captions-style', P.root);
  P.frameCcRule.textContent = '.cf-player video::cue {' + (p.size ? 'font-size:' + Math.round((c.scale || 1) * p.size * 100) + '%;' : '') +
    (p.contrast ? 'color:#fff;background:#000;' : '') + '}';
}

/** The caption settings: in the Display panel when the course has one, else in a panel of their own. */
function frameCcSettings(top, body) {
  var p = frameCcPrefs(), disp = FRAME_PANELS.display, box;
  if (disp) box = el('fieldset', 'cf-caption-settings', disp.box);
  else {
    var panel = el('aside', 'cf-panel cf-panel-captionSettings', body);
    panel.hidden = true; panel.setAttribute('role', 'dialog'); panel.setAttribute('aria-label', frameLabel('captionSettings', 'Caption settings'));
    var b = el('button', 'cf-panel-toggle', top);
    b.type = 'button'; b.textContent = frameLabel('captionSettings', 'Caption settings');
    b.setAttribute('data-panel', 'captionSettings'); b.setAttribute('aria-expanded', 'false');
    b.onclick = function () { frameShowPanel('captionSettings', 'toggle'); };
    FRAME_PANELS.captionSettings = { box: panel, body: panel, button: b };
    var close = el('button', 'cf-panel-close', panel);
    close.type = 'button'; close.textContent = frameLabel('close', 'Close');
    close.onclick = function () { frameShowPanel('captionSettings', 'close'); };
    box = el('fieldset', 'cf-caption-settings', panel);
  }
  el('legend', null, box).textContent = frameLabel('captionSettings', 'Caption settings');
  var sizeLabel = el('label', null, box);
  el('span', null, sizeLabel).textContent = frameLabel('textSize', 'Text size');
  var size = el('select', 'cf-caption-size', sizeLabel);
  each([0.75, 1, 1.5, 2], function (f) { var op = el('option', null, size); op.value = String(f); op.textContent = Math.round(f * 100) + '%'; });
  size.value = String(p.size || 1);
  size.onchange = function () { p.size = num(size.value, 1) === 1 ? 0 : num(size.value, 1); frameCcSave(); frameCcStyle(); frameVarCheck(); };
  var cl = el('label', null, box), contrast = el('input', 'cf-caption-contrast', cl);
  contrast.type = 'checkbox'; contrast.checked = !!p.contrast;
  el('span', null, cl).textContent = frameLabel('highContrast', 'High contrast');
  contrast.onchange = function () { p.contrast = contrast.checked; frameCcSave(); frameCcStyle(); };
}

registerFrameBuild(function (top, body, bar) {
  P.frameCcButton = P.frameCcRule = null;
  if (!frameCcInCourse()) return;
  var b = P.frameCcButton = el('button', 'cf-captions', bar);
  b.type = 'button'; b.textContent = frameLabel('closedCaptions', 'Closed captions');
  bar.insertBefore(b, P.prevBtn);
  b.onclick = function () { frameCcSet(!!frameCcPrefs().off); };
  frameCcSettings(top, body);
  frameCcStyle();
});

registerFrameSlide(frameCcState);

registerDecorator(function (o, e) {
  if (!P.frameCcButton) return;
  each(e.querySelectorAll('video, audio'), function (m) {
    frameCcMedia(m);
    frameCcState();
    if (m.textTracks.addEventListener) m.textTracks.addEventListener('addtrack', function () { frameCcMedia(m); frameCcState(); });
  });
});
