/* Sign language: a second video in a corner of the main one, playing, pausing and seeking with it. */

registerDecorator(function (o, e) {
  if (!o.sign || !o._media) return;
  var main = o._media, inset = el('video', 'cf-sign cf-sign-' + (o.sign.corner || 'bottomRight'), e);
  inset.src = o.sign.url;
  inset.muted = true;
  inset.setAttribute('playsinline', '');
  inset.style.width = (num(o.sign.size, 25)) + '%';
  inset.setAttribute('aria-label', 'Sign language');
  main.addEventListener('play', function () { inset.currentTime = main.currentTime; var p = inset.play(); if (p && p.catch) p.catch(function () {}); });
  main.addEventListener('pause', function () { inset.pause(); });
  main.addEventListener('seeked', function () { inset.currentTime = main.currentTime; });
  main.addEventListener('ratechange', function () { inset.playbackRate = main.playbackRate; });
});
