/* A 3D model turned by its timeline: the arrive/leave entrance and exit and the turntable, swing and jump-and-turn
   emphasis (25-anim.js works out the turns from the published depth frames, as Core's TimelinePlayback does). */

/** Puts the model in a group of its own that takes the turns; a turn is about the view's axes, over the model's view,
    as Core's Model3DPreview.Rotation composes it. */
function model3dAnimTurn(THREE, o, model, camera, draw) {
  var spin = new THREE.Group(), parent = model.parent;
  parent.add(spin); spin.add(model);
  var euler = new THREE.Euler(), step = new THREE.Quaternion(), view = new THREE.Quaternion(), under = new THREE.Quaternion();
  o._model3d.turn = function (turns) {
    var eff = new THREE.Quaternion();
    each(turns, function (r) { eff.premultiply(step.setFromEuler(euler.set(model3dRadians(r[0]), model3dRadians(r[1]), model3dRadians(r[2]), 'XYZ'))); });
    camera.getWorldQuaternion(view);
    parent.getWorldQuaternion(under);
    spin.quaternion.copy(under.invert().multiply(view).multiply(eff).multiply(view.invert()));
    draw();
  };
  if (o._animTurn) o._model3d.turn(o._animTurn);
}
