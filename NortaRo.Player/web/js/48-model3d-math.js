/* 3D model maths: the camera orbit a model's rotation, zoom and pan give. */

function model3dRadians(deg) { return num(deg) * Math.PI / 180; }

/** The camera position for a model of the given radius, turned by rx/ry and moved by zoom and pan. */
function model3dCamera(view, radius) {
  var rx = model3dRadians(view.rx), ry = model3dRadians(view.ry), zoom = num(view.zoom, 1) || 1;
  var fov = model3dRadians(view.fov || 45);
  var dist = (radius || 1) / Math.sin(fov / 2) / zoom;
  return {
    x: dist * Math.sin(ry) * Math.cos(rx) + num(view.panX),
    y: dist * Math.sin(rx) + num(view.panY),
    z: dist * Math.cos(ry) * Math.cos(rx),
    near: dist / 100, far: dist * 100
  };
}
