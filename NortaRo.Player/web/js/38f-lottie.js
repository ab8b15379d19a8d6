/* Animated vector pictures: the vendored lottie-web plays the animation data the package registered. */

var LOTTIE_SCRIPT = 'lib/lottie/lottie_light.min.js';
var lottieWaiting = null;

function withLottie(done) {
  if (global.lottie) { done(global.lottie); return; }
  if (lottieWaiting) { lottieWaiting.push(done); return; }
  lottieWaiting = [done];
  loadScript(LOTTIE_SCRIPT, function () {
    var list = lottieWaiting; lottieWaiting = null;
    each(list, function (fn) { fn(global.lottie || null); });
  });
}

registerKind('lottie', function (o, e) {
  var opts = o.lottie || {};
  var box = el('div', 'cf-lottie-box', e);
  box.setAttribute('role', 'img');
  box.setAttribute('aria-label', (o.a11y && o.a11y.alt) || o.name || 'Animation');
  if (!opts.script) return;
  var key = opts.script.replace(/\.js$/, '');
  var play = function () {
    var data = global.CF_LOTTIE && global.CF_LOTTIE[key];
    if (!data) return;
    withLottie(function (lottie) {
      if (!lottie) { showError('The animation library could not be loaded.'); return; }
      var anim = lottie.loadAnimation({ container: box, renderer: 'svg', loop: !!opts.loop, autoplay: !!opts.autoPlay && !opts.hover, animationData: data });
      if (opts.speed) anim.setSpeed(opts.speed);
      if (opts.poster && !opts.autoPlay) anim.goToAndStop(opts.poster, true);
      if (opts.hover) { e.addEventListener('mouseenter', function () { anim.play(); }); e.addEventListener('mouseleave', function () { anim.pause(); }); }
      o._lottie = anim;
    });
  };
  if (global.CF_LOTTIE && global.CF_LOTTIE[key]) play();
  else loadScript(opts.script, play);
});
