/* Audio and video objects. */

var MEDIA = [];

function renderMedia(o, e, tag) {
  if (o.webVideo) {
    var f = el('iframe', 'cf-web', e);
    f.src = o.webVideo.src; f.title = o.name || ''; f.allow = 'autoplay; fullscreen';
    return;
  }
  var m = el(tag, 'cf-media', e);
  if (o.mediaUrl) m.src = o.mediaUrl;
  if (o.posterUrl) m.poster = o.posterUrl;
  m.controls = o.showControls !== false;
  m.loop = !!o.loop;
  m.muted = !!o.muted;
  m.preload = 'metadata';
  if (o.volume != null) m.volume = o.volume;
  m.setAttribute('playsinline', '');
  each(o.captions, function (c, i) {
    if (!c.src && !c.url) return fmtCaptions(m, c, i);
    var tr = el('track', null, m); tr.kind = 'captions'; tr.src = c.src || c.url; tr.srclang = c.lang || ''; tr.label = c.label || c.lang || '';
  });
  m.addEventListener('ended', function () { fire('mediaCompletes', function (ev) { return ev.objectId === o.id; }); });
  o._media = m;
  MEDIA.push(m);
}

registerKind('video', function (o, e) { renderMedia(o, e, 'video'); });
registerKind('audio', function (o, e) { renderMedia(o, e, 'audio'); if (o.showControls === false) e.classList.add('cf-media-hidden'); });

function mediaOf(id) { var o = P.objects[id]; return o && o._media; }

/** Stops every playing medium, when the slide changes. */
function stopMedia() {
  each(MEDIA, function (m) { try { m.pause(); } catch (e) { /* gone */ } });
  MEDIA = [];
}
