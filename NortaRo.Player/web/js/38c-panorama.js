/* 360° images: the equirectangular picture panned by dragging, with hotspots that fire panoramaHotspot. */

var PANORAMAS = {};

/** Makes a box pannable over a 360° source; view.yaw/pitch in degrees. */
function panoramaView(o, e, view, sourceEl) {
  var box = el('div', 'cf-panorama-view', e);
  box.appendChild(sourceEl);
  var state = { yaw: num(view.yaw), pitch: num(view.pitch), fov: num(view.fov, 90), box: box, src: sourceEl, hotspots: [] };
  var place = function () {
    var x = ((state.yaw % 360) + 360) % 360 / 360 * 100, y = 50 - state.pitch / 180 * 100;
    sourceEl.style.objectPosition = x + '% ' + y + '%';
    sourceEl.style.backgroundPosition = x + '% ' + y + '%';
    each(state.hotspots, function (h) {
      var d = ((h.yaw - state.yaw + 540) % 360) - 180;
      h.el.hidden = Math.abs(d) > state.fov / 2 || Math.abs(h.pitch - state.pitch) > state.fov / 2;
      h.el.style.left = (50 + d / state.fov * 100) + '%';
      h.el.style.top = (50 - (h.pitch - state.pitch) / state.fov * 100) + '%';
    });
  };
  each(view.hotspots, function (h) {
    var b = el('button', 'cf-panorama-hotspot', e); // beside the view, not in it, so its label pop-up is not clipped
    b.type = 'button'; b.textContent = h.label || ''; b.setAttribute('aria-label', h.label || 'Hotspot');
    b.onclick = function (ev) {
      ev.stopPropagation();
      fire('panoramaHotspot', function (t) { return t.objectId === o.id && (!t.hotspotId || t.hotspotId === h.id); });
    };
    state.hotspots.push({ yaw: num(h.yaw), pitch: num(h.pitch), el: b });
  });
  var last = null;
  box.addEventListener('pointerdown', function (ev) { last = [ev.clientX, ev.clientY]; });
  box.addEventListener('pointermove', function (ev) {
    if (!last) return;
    state.yaw -= (ev.clientX - last[0]) * state.fov / (box.clientWidth || 400);
    state.pitch = Math.max(-85, Math.min(85, state.pitch + (ev.clientY - last[1]) * state.fov / (box.clientHeight || 300)));
    last = [ev.clientX, ev.clientY];
    place();
  });
  global.addEventListener('pointerup', function () { last = null; });
  if (view.autoRotate) { var iv = setInterval(function () { if (!last && !state.still && !view360Still()) { state.yaw += num(view.rotateSpeed, 2) / 10; place(); } }, 100); P.timers.push(iv); }
  state.place = place;
  PANORAMAS[o.id] = state;
  view360Settings(o, state, view);
  place();
  return state;
}

registerKind('panorama', function (o, e) {
  var view = o.panorama || {};
  var img = el('div', 'cf-panorama-image');
  if (view.imageUrl) img.style.backgroundImage = 'url("' + view.imageUrl + '")';
  img.setAttribute('role', 'img');
  img.setAttribute('aria-label', (o.a11y && o.a11y.alt) || o.name || '360° image');
  panoramaView(o, e, view, img);
});

registerAction('setPanoramaView', function (a) {
  var s = PANORAMAS[a.objectId];
  if (!s) return;
  var y0 = s.yaw, p0 = s.pitch, f0 = s.fov, f1 = a.fov ? num(a.fov) : f0, turn = ((num(a.yaw) - y0) % 360 + 540) % 360 - 180;
  trigTween(s, a.duration, function (k) {
    s.yaw = k < 1 ? y0 + turn * k : num(a.yaw); s.pitch = p0 + (num(a.pitch) - p0) * k; s.fov = f0 + (f1 - f0) * k;
    s.place();
  });
});
