/* 3D models: the vendored three.js draws the glTF model; its rendered picture stands in until then, or where WebGL is missing. */

var THREE_DIR = 'lib/three/';

registerKind('model3d', function (o, e) {
  var view = o.model3d || {};
  var box = el('div', 'cf-model3d-box', e);
  box.setAttribute('role', 'img');
  box.setAttribute('aria-label', (o.a11y && o.a11y.alt) || o.name || '3D model');
  if (view.poster) { var img = el('img', 'cf-img', box); img.src = view.poster; img.alt = ''; }
  if (!view.src) return;
  var canvasOk = false;
  try { var test = doc.createElement('canvas'); canvasOk = !!(test.getContext('webgl2') || test.getContext('webgl')); } catch (err) { canvasOk = false; }
  if (!canvasOk) return;
  var base = new URL(THREE_DIR, doc.baseURI).href;
  var importer = Function('u', 'return import(u);');
  Promise.all([importer(base + 'three.module.min.js'), importer(base + 'GLTFLoader.js')]).then(function (mods) {
    var THREE = mods[0], GLTFLoader = mods[1].GLTFLoader;
    var w = o.width || box.clientWidth || 300, h = o.height || box.clientHeight || 300;
    var renderer = new THREE.WebGLRenderer({ antialias: true, alpha: true });
    renderer.setSize(w, h);
    var scene = new THREE.Scene();
    var camera = new THREE.PerspectiveCamera(view.fov || 45, w / h, 0.01, 1000);
    model3dRig(THREE, scene, camera, view.lighting, box);
    new GLTFLoader().load(view.src, function (gltf) {
      var model = gltf.scene;
      scene.add(model);
      var bounds = new THREE.Box3().setFromObject(model), size = bounds.getSize(new THREE.Vector3()), center = bounds.getCenter(new THREE.Vector3());
      model.position.sub(center);
      var state = { rx: num(view.rx), ry: num(view.ry), rz: num(view.rz), zoom: num(view.zoom, 1), fov: view.fov, panX: view.panX, panY: view.panY };
      var radius = size.length() / 2;
      var pins = null;
      var draw = function () {
        var c = model3dCamera(state, radius);
        camera.position.set(c.x, c.y, c.z); camera.near = c.near; camera.far = c.far;
        camera.updateProjectionMatrix(); camera.lookAt(0, 0, 0); camera.rotateZ(model3dRadians(state.rz));
        renderer.render(scene, camera);
        if (pins) pins();
      };
      box.innerHTML = '';
      box.appendChild(renderer.domElement);
      if (view.interactive) {
        var last = null;
        renderer.domElement.addEventListener('pointerdown', function (ev) { last = [ev.clientX, ev.clientY]; });
        global.addEventListener('pointerup', function () { last = null; });
        renderer.domElement.addEventListener('pointermove', function (ev) {
          if (!last) return;
          state.ry -= (ev.clientX - last[0]) / 2; state.rx = Math.max(-89, Math.min(89, state.rx + (ev.clientY - last[1]) / 2));
          last = [ev.clientX, ev.clientY]; draw();
        });
      }
      o._model3d = { state: state, draw: draw };
      pins = model3dExtras(THREE, o, view, gltf, model, scene, state, draw, renderer.domElement, box, camera);
      draw();
      model3dAnimTurn(THREE, o, model, camera, draw);
    }, undefined, function (err) { showError('3D model ' + (o.name || '') + ': ' + (err && err.message)); });
  })['catch'](function (err) { showError('3D library: ' + (err && err.message)); });
});

registerAction('rotateModel', function (a) {
  var o = P.objects[a.objectId], m = o && o._model3d;
  if (!m) return;
  var from = { rx: m.state.rx, ry: m.state.ry, rz: num(m.state.rz) };
  if (a.zoom != null) m.state.zoom = num(a.zoom, 1);
  trigTween(m, a.duration, function (k) {
    each(['rx', 'ry', 'rz'], function (n) { if (a[n] != null) m.state[n] = from[n] + (num(a[n]) - from[n]) * k; });
    m.draw();
  });
});
