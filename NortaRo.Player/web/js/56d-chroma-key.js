/* Chroma key: a green-screen video drawn to a canvas with its key colour made transparent. */

function chromaRgb(hex) {
  var h = String(color(hex) || '#00ff00').replace('#', '');
  if (h.length === 3) h = h.replace(/(.)/g, '$1$1');
  return [parseInt(h.slice(0, 2), 16), parseInt(h.slice(2, 4), 16), parseInt(h.slice(4, 6), 16)];
}

registerDecorator(function (o, e) {
  if (!o.chroma || !o._media) return;
  var video = o._media, canvas = el('canvas', 'cf-chroma', e), ctx = canvas.getContext('2d');
  if (!ctx) return;
  video.classList.add('cf-chroma-source');
  var key = chromaRgb(o.chroma.color), tol = num(o.chroma.tolerance, 30) * 4.41, soft = num(o.chroma.softness, 10) * 4.41;
  var frame = function () {
    if (!doc.body.contains(canvas)) return;
    if (video.readyState >= 2 && video.videoWidth) {
      canvas.width = video.videoWidth; canvas.height = video.videoHeight;
      ctx.drawImage(video, 0, 0);
      var img = ctx.getImageData(0, 0, canvas.width, canvas.height), d = img.data;
      for (var i = 0; i < d.length; i += 4) {
        var dr = d[i] - key[0], dg = d[i + 1] - key[1], db = d[i + 2] - key[2];
        var dist = Math.sqrt(dr * dr + dg * dg + db * db);
        if (dist < tol) d[i + 3] = 0;
        else if (dist < tol + soft) d[i + 3] = Math.round(255 * (dist - tol) / (soft || 1));
      }
      ctx.putImageData(img, 0, 0);
    }
    global.requestAnimationFrame(frame);
  };
  global.requestAnimationFrame(frame);
});
