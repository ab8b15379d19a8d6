/* The frame for screen readers and for a course that cannot go on: the skip link to the slide, each slide announced as
   it shows (labels.slideOf), the panels' region (labels.panels), and the course's words when the course has ended
   (courseEnded), a slide is not available (pageUnavailable), the course has no slides (noSlides) or could not be
   loaded (loadError). */

/** Says a line to screen readers through the frame's live region. */
function frameAnnounce(text) {
  if (P.frameLive && text) P.frameLive.textContent = text;
}

registerFrameBuild(function (top, body) {
  var skip = el('a', 'cf-skip');
  skip.href = '#cf-content'; skip.textContent = frameLabel('skipToContent', 'Skip to content');
  P.root.insertBefore(skip, P.root.firstChild);
  P.viewport.id = 'cf-content'; P.viewport.tabIndex = -1;
  skip.onclick = function (e) { e.preventDefault(); P.viewport.focus(); };
  var live = P.frameLive = el('div', 'cf-live', P.root);
  live.setAttribute('role', 'status'); live.setAttribute('aria-live', 'polite'); live.setAttribute('aria-atomic', 'true');
  var panels = Array.prototype.filter.call(body.children, function (c) { return c.classList.contains('cf-panel'); });
  if (!panels.length) return;
  var region = el('div', 'cf-panels', body);
  region.setAttribute('role', 'region'); region.setAttribute('aria-label', frameLabel('panels', 'Course panels'));
  each(panels, function (p) { region.appendChild(p); });
});

registerFrameSlide(function (slide) {
  frameAnnounce(frameFormat('slideOf', 'Slide {0} of {1}: {2}', [P.slideIndex + 1, P.story.slides.length, slide.menuTitle || slide.name || '']));
  if (slide.unavailable) {
    var m = el('p', 'cf-unavailable', P.slideEl);
    m.setAttribute('role', 'alert'); m.textContent = frameLabel('pageUnavailable', 'This page is not available.');
  }
});

/** A jump to a slide the course does not hold (left out of this package, say): the learner is told and stays put. */
function frameSlideMissing() {
  if (P.root) frameNotice(frameLabel('pageUnavailable', 'This page is not available.'));
}

/** A short message over the stage that goes by itself. */
function frameNotice(text) {
  var n = el('p', 'cf-notice', P.root);
  n.setAttribute('role', 'alert'); n.textContent = text;
  setTimeout(function () { if (n.parentNode) n.parentNode.removeChild(n); }, 4000);
}

/** exitCourse in a window that stays open (one the course did not open, or a frame of the LMS): the course stops and says so. */
function frameCourseEnded() {
  if (global.closed || !P.root || P.root.querySelector('.cf-ended')) return;
  stopMedia();
  if (P.frameAudio) P.frameAudio.pause();
  var box = el('div', 'cf-ended', P.root);
  box.setAttribute('role', 'alert');
  el('p', null, box).textContent = frameLabel('courseEnded', 'The course has ended. You can close this window.');
}

/** The load-error message when the story itself did not load: the course's words the publisher put on the page. */
function frameLoadErrorText() {
  var m = doc.querySelector('meta[name="cf-load-error"]');
  return (m && m.getAttribute('content')) || 'This course could not be loaded.';
}
