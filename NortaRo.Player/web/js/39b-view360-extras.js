/* 360° view keys and switches, as the editor describes them: the view takes focus and tells its keys (arrows look,
   plus and minus zoom when zoom is allowed, Home resets the view); a reset button; auto-rotation that turns until the
   learner takes over (never with reduced motion) behind a switch; a 360° video's device-motion switch and play button. */

/** Whether the learner asked for less motion (the browser setting or the player's stop-animations option). */
function view360Still() {
  return !!((global.matchMedia && global.matchMedia('(prefers-reduced-motion: reduce)').matches) || (P.root && P.root.classList.contains('cf-still')));
}

/** Adds the keys, hint and switches to a 360° view; bar is its control bar (none when the author hid the controls). */
function view360Extras(o, state, view, bar, zoomable) {
  var box = state.box, src = state.src, home = { yaw: state.yaw, pitch: state.pitch, fov: state.fov };
  var hint = el('span', 'cf-view360-hint', box);
  hint.id = 'cf-view360-hint-' + o.id;
  hint.textContent = zoomable ? frameLabel('panoramaZoomHint', 'Use the arrow keys to look around, plus and minus to zoom, Home to reset the view.')
    : frameLabel('panoramaHint', 'Use the arrow keys to look around, Home to reset the view.');
  box.tabIndex = 0;
  box.setAttribute('aria-describedby', hint.id);
  var reset = function () { state.yaw = home.yaw; state.pitch = home.pitch; state.zoom(home.fov); };
  var spin = null, takeOver = function () { state.still = true; if (spin) spin.setAttribute('aria-pressed', 'false'); };
  state.still = view360Still();
  box.addEventListener('pointerdown', takeOver);
  box.addEventListener('keydown', function (ev) {
    var k = ev.key, look = { ArrowLeft: [-15, 0], ArrowRight: [15, 0], ArrowUp: [0, 10], ArrowDown: [0, -10] }[k];
    if (ev.altKey || ev.ctrlKey || ev.metaKey || ev.target !== box) return;
    if (look) { state.yaw += look[0]; state.pitch = Math.max(-85, Math.min(85, state.pitch + look[1])); state.place(); }
    else if (zoomable && (k === '+' || k === '=')) state.zoom(state.fov - 10);
    else if (zoomable && (k === '-' || k === '_')) state.zoom(state.fov + 10);
    else if (k === 'Home') reset();
    else return;
    ev.preventDefault();
    takeOver();
  });
  if (!bar) return;
  var add = function (cls, label, text, fn) {
    var b = el('button', cls, bar);
    b.type = 'button'; b.textContent = text; b.setAttribute('aria-label', label);
    b.onclick = function (ev) { ev.stopPropagation(); fn(b); };
    return b;
  };
  add('cf-view360-reset', frameLabel('resetView', 'Reset view'), '\u21ba', reset);
  if (view.autoRotate) {
    spin = add('cf-view360-rotate', frameLabel('rotateAutomatically', 'Rotate automatically'), '\u27f3', function (b) {
      state.still = !state.still; b.setAttribute('aria-pressed', String(!state.still));
    });
    spin.setAttribute('aria-pressed', String(!state.still));
    spin.addEventListener('pointerdown', function (ev) { ev.stopPropagation(); });
  }
  if (src.tagName !== 'VIDEO') return;
  var play = add('cf-view360-play', frameFormat('playItem', 'Play {0}', [o.name || '']), '\u25b6', function () {
    if (src.paused) { var p = src.play(); if (p && p.catch) p.catch(function () {}); } else src.pause();
  });
  src.addEventListener('play', function () { play.textContent = '\u275a\u275a'; play.setAttribute('aria-label', frameLabel('pause', 'Pause')); });
  src.addEventListener('pause', function () { play.textContent = '\u25b6'; play.setAttribute('aria-label', frameFormat('playItem', 'Play {0}', [o.name || ''])); });
  var DOE = global.DeviceOrientationEvent;
  if (view.gyro === false || !DOE) return;
  var ask = typeof DOE.requestPermission === 'function', set = function (on) { state.motion = on; motion.setAttribute('aria-pressed', String(on)); };
  var motion = add('cf-view360-motion', frameLabel('motionControl', 'Look around by moving the device'), '\u2699', function () {
    if (state.motion || !ask) set(!state.motion);
    else DOE.requestPermission().then(function (r) { ask = r !== 'granted'; set(!ask); }, function () { set(false); });
  });
  // On where the browser lets the page read the motion; where it asks first (and asks only on a tap), off until the switch.
  set(!ask);
  if (ask) DOE.requestPermission().then(function (r) { if (r === 'granted') { ask = false; set(true); } }, function () {});
}
