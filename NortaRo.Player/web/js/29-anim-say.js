/* What the player tells the learner about the slide's own timing (the course's labels jumpCancelled, nextLater,
   nextReady), and the base timeline of a lightboxed slide, which runs on a clock of its own beside the slide's. */

/** Shows and announces a short message over the stage, gone after a few seconds. */
function animSay(text) {
  var box = P.animSayEl;
  if (!box || !P.root.contains(box)) {
    box = P.animSayEl = el('div', 'cf-anim-say', P.root);
    box.setAttribute('role', 'status');
    box.setAttribute('aria-live', 'polite');
  }
  box.textContent = text;
  box.hidden = false;
  clearTimeout(P.animSayTimer);
  P.animSayTimer = setTimeout(function () { box.hidden = true; box.textContent = ''; }, 4000);
}

/** Follows the slide's nextGate: while it holds Next, Next says when it comes (nextLater); once it lets go, the learner
    hears that Next is available (nextReady). */
function animGateSay() {
  var held = animGated(), was = ANIM.gateHeld;
  ANIM.gateHeld = held;
  if (!P.nextBtn || held === was) return;
  if (held) { P.nextBtn.title = frameLabel('nextLater', 'Next is available once this slide has finished.'); if (was == null) animSay(P.nextBtn.title); return; }
  P.nextBtn.removeAttribute('title');
  if (was) animSay(frameLabel('nextReady', 'Next is now available.'));
}

/** The slide a layer belongs to: the lightboxed slide's, else the current one. */
function animSlideOf(layer) {
  var lb = P.lightboxSlide;
  return lb && lb.layers.indexOf(layer) >= 0 ? lb : P.slide;
}

/** Stops a layer's clock (a lightbox closing): its media stop, its due times and triggers no longer run. */
function animForget(layer) {
  var c = ANIM.clocks[layer.id];
  if (!c) return;
  animObjects(c, animTime(c), true);
  delete ANIM.clocks[layer.id];
}
