/* 360° video: a video whose frame is panned the way a 360° image is. */

registerDecorator(function (o, e) {
  if (!o.video360 || !o._media) return;
  var video = o._media;
  video.classList.add('cf-video360');
  video.parentNode.removeChild(video);
  panoramaView(o, e, o.video360, video);
});
