/* 3D model looks the editor gives: the named lighting rigs (lights that turn with the camera), the turn about the view
   axis, the chosen animation clip, the learner's pan and zoom, and the pins drawn over the model. */

/** The lighting rigs of Core's ModelLightingPresets: ambient tint and level, then lights as direction (x right, y up,
    z toward the camera), colour and level. */
var MODEL3D_RIGS = {
  neutral: ['#FFFFFF', 0.45, [[0.5, 0.8, 1, '#FFFFFF', 0.75], [-0.8, 0.2, 0.6, '#FFFFFF', 0.3], [0, 0.5, -1, '#FFFFFF', 0.25]]],
  bright: ['#FFFFFF', 0.6, [[0.4, 0.8, 1, '#FFFFFF', 0.8], [-0.8, 0.3, 0.7, '#FFFFFF', 0.45]]],
  soft: ['#FFFFFF', 0.7, [[0.3, 1, 0.8, '#FFFFFF', 0.4], [-0.6, -0.2, 0.8, '#FFFFFF', 0.2]]],
  studio: ['#FFFFFF', 0.3, [[0.7, 0.7, 0.8, '#FFFFFF', 0.9], [-1, 0, 0.4, '#FFFFFF', 0.4], [0, 1, -1, '#FFFFFF', 0.6]]],
  warm: ['#FFE8CC', 0.4, [[0.6, 0.7, 0.9, '#FFD49E', 0.85], [-0.8, 0.1, 0.6, '#FFF1E0', 0.3]]],
  cool: ['#DDE8FF', 0.4, [[0.6, 0.7, 0.9, '#CFE0FF', 0.85], [-0.8, 0.1, 0.6, '#EEF4FF', 0.3]]],
  dramatic: ['#FFFFFF', 0.12, [[1, 0.6, 0.4, '#FFFFFF', 1.1], [-0.6, 0.4, -1, '#FFFFFF', 0.6]]],
  flat: ['#FFFFFF', 1, []],
  environment: ['#FFFFFF', 0.4, [[0.5, 0.8, 1, '#FFFFFF', 0.8], [-0.9, 0.3, 0.5, '#FFFFFF', 0.35], [0, 1, -0.8, '#FFFFFF', 0.4]]]
};

/** Lights the scene with the model's rig, the lights riding on the camera. */
function model3dRig(THREE, scene, camera, lighting, box) {
  var rig = MODEL3D_RIGS[lighting] || MODEL3D_RIGS.neutral;
  box.setAttribute('data-lighting', MODEL3D_RIGS[lighting] ? lighting : 'neutral');
  scene.add(camera);
  scene.add(new THREE.AmbientLight(new THREE.Color(rig[0]), rig[1] * Math.PI));
  each(rig[2], function (l) {
    var light = new THREE.DirectionalLight(new THREE.Color(l[3]), l[4] * Math.PI);
    light.position.set(l[0], l[1], l[2]);
    camera.add(light);
    camera.add(light.target);
  });
}

/** The turn about the view axis, the animation clip, pan and zoom by the learner, and the pins. Returns the function
    that redraws the pins after the camera moved. */
function model3dExtras(THREE, o, view, gltf, model, scene, state, draw, canvas, box, camera) {
  if (view.rz) {
    var pivot = new THREE.Group();
    scene.add(pivot); pivot.add(model);
    pivot.rotation.z = model3dRadians(view.rz);
  }
  var clip = view.clip && THREE.AnimationClip.findByName(gltf.animations || [], view.clip);
  if (clip) {
    var mixer = new THREE.AnimationMixer(model), action = mixer.clipAction(clip), clock = new THREE.Clock();
    if (view.clipPlayback === 'once') { action.setLoop(THREE.LoopOnce, 1); action.clampWhenFinished = true; }
    var tick = function () { if (!doc.body.contains(canvas)) return; mixer.update(clock.getDelta()); draw(); global.requestAnimationFrame(tick); };
    o._model3d.action = action; o._model3d.play = function () { action.reset().play(); };
    if (view.clipPlayback !== 'onRequest') action.play(); else canvas.addEventListener('click', o._model3d.play);
    global.requestAnimationFrame(tick);
  }
  if (view.panZoom) {
    canvas.addEventListener('wheel', function (ev) {
      ev.preventDefault();
      state.zoom = Math.max(0.2, Math.min(10, state.zoom * (ev.deltaY > 0 ? 0.9 : 1.1)));
      draw();
    });
    var pan = null;
    canvas.addEventListener('pointerdown', function (ev) { if (ev.shiftKey || ev.button === 2 || !view.interactive) pan = [ev.clientX, ev.clientY]; });
    global.addEventListener('pointerup', function () { pan = null; });
    canvas.addEventListener('pointermove', function (ev) {
      if (!pan) return;
      var k = 0.01 / (state.zoom || 1);
      state.panX = num(state.panX) - (ev.clientX - pan[0]) * k; state.panY = num(state.panY) + (ev.clientY - pan[1]) * k;
      pan = [ev.clientX, ev.clientY]; draw();
    });
    canvas.addEventListener('contextmenu', function (ev) { ev.preventDefault(); });
  }
  var pins = [];
  each(view.hotspots, function (h) {
    var b = el('button', 'cf-model3d-pin', box);
    b.type = 'button'; b.setAttribute('aria-label', h.label || 'Pin'); b.title = h.label || '';
    if (h.marker) b.style.background = color(h.marker.color) || '';
    pinLabel(b, h.marker, h.label);
    b.onclick = function (ev) { ev.stopPropagation(); fire('panoramaHotspot', function (t) { return t.objectId === o.id && (!t.hotspotId || t.hotspotId === h.id); }); };
    pins.push({ el: b, p: new THREE.Vector3(num(h.p[0]), num(h.p[1]), num(h.p[2])), n: new THREE.Vector3(num(h.n[0]), num(h.n[1]), num(h.n[2])) });
  });
  return function () {
    model.updateMatrixWorld(true);
    var w = canvas.clientWidth || o.width || 300, hgt = canvas.clientHeight || o.height || 300;
    each(pins, function (pin) {
      var at = model.localToWorld(pin.p.clone()), toCam = camera.position.clone().sub(at);
      var facing = pin.n.lengthSq() === 0 || pin.n.clone().transformDirection(model.matrixWorld).dot(toCam) >= 0;
      var s = at.project(camera);
      pin.el.hidden = !facing || s.z > 1;
      pin.el.style.left = px((s.x + 1) / 2 * w); pin.el.style.top = px((1 - s.y) / 2 * hgt);
    });
  };
}
