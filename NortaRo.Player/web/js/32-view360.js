/* 360° view settings: zoom within the view's field-of-view limits (Ctrl and the mouse wheel), the view controls, the
   gyroscope, one eye of a stereo video, hotspot icons in their marker colour, and hotspots of a 360° video shown only in
   their time span. */

/** Applies a 360° object's settings to its pannable view (see panoramaView). */
function view360Settings(o, state, view) {
  var minFov = num(view.minFov, 30), maxFov = num(view.maxFov, 110), zoomable = view.allowZoom !== false, src = state.src;
  var zoom = function (fov) {
    state.fov = Math.max(minFov, Math.min(maxFov, fov));
    if (src.tagName === 'VIDEO') src.style.transform = 'scale(' + 90 / state.fov + ')';
    else src.style.backgroundSize = (36000 / state.fov) + '% ' + (9000 / state.fov) + '%';
    state.place();
  };
  state.zoom = zoom;
  zoom(state.fov);
  if (zoomable) state.box.addEventListener('wheel', function (ev) { if (!ev.ctrlKey) return; ev.preventDefault(); zoom(state.fov + (ev.deltaY > 0 ? 5 : -5)); });
  if (view.controls !== false) {
    var bar = el('div', 'cf-view360-controls', state.box);
    bar.setAttribute('role', 'group'); bar.setAttribute('aria-label', frameLabel('viewControls', 'View controls'));
    var add = function (label, text, fn) {
      var b = el('button', null, bar);
      b.type = 'button'; b.textContent = text; b.setAttribute('aria-label', label);
      b.onclick = function (ev) { ev.stopPropagation(); fn(); state.place(); };
    };
    add(frameLabel('lookLeft', 'Look left'), '\u2190', function () { state.yaw -= 15; });
    add(frameLabel('lookRight', 'Look right'), '\u2192', function () { state.yaw += 15; });
    add(frameLabel('lookUp', 'Look up'), '\u2191', function () { state.pitch = Math.min(85, state.pitch + 10); });
    add(frameLabel('lookDown', 'Look down'), '\u2193', function () { state.pitch = Math.max(-85, state.pitch - 10); });
    if (zoomable) { add(frameLabel('zoomIn', 'Zoom in'), '+', function () { zoom(state.fov - 10); }); add(frameLabel('zoomOut', 'Zoom out'), '\u2212', function () { zoom(state.fov + 10); }); }
  }
  if (src.tagName === 'VIDEO') {
    if (view.stereo === 'tb') src.classList.add('cf-stereo-tb');
    if (view.stereo === 'sbs') src.classList.add('cf-stereo-sbs');
    if (view.gyro !== false && global.DeviceOrientationEvent) global.addEventListener('deviceorientation', function (ev) {
      if (ev.alpha == null || state.motion === false || !doc.body.contains(state.box)) return;
      state.yaw = -ev.alpha; state.pitch = Math.max(-85, Math.min(85, num(ev.beta) - 90)); state.place();
    });
  }
  each(view.hotspots, function (h, i) {
    var hs = state.hotspots[i], b = hs && hs.el;
    if (!b) return;
    b.setAttribute('data-icon', h.icon || 'info');
    if (h.marker) {
      b.style.background = color(h.marker.color) || '';
      if (h.marker.iconPath) {
        var svg = doc.createElementNS('http://www.w3.org/2000/svg', 'svg'), p = doc.createElementNS('http://www.w3.org/2000/svg', 'path');
        svg.setAttribute('viewBox', '-2 -2 28 28'); svg.setAttribute('class', 'cf-view360-icon');
        p.setAttribute('d', h.marker.iconPath); p.setAttribute('fill', 'none'); p.setAttribute('stroke', '#fff'); p.setAttribute('stroke-width', 2.2);
        p.setAttribute('stroke-linecap', 'round'); p.setAttribute('stroke-linejoin', 'round');
        svg.appendChild(p); b.insertBefore(svg, b.firstChild);
      }
    }
    pinLabel(b, h.marker, h.label);
    if ((h.from != null || h.until != null) && src.tagName === 'VIDEO') {
      var timed = function () {
        var t = src.currentTime, out = (h.from != null && t < h.from) || (h.until != null && t > h.until);
        b.classList.toggle('cf-view360-off', out);
      };
      src.addEventListener('timeupdate', timed);
      timed();
    }
  });
  view360Extras(o, state, view, bar, zoomable);
}
