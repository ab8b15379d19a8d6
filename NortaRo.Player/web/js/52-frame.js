/* The player's frame around the stage: its strings (story.labels), logo, title text, colours and font, title-bar
   links, cover, captions style and the per-slide theme; feature parts add to it through registerFrameBuild/registerFrameSlide. */

var FRAME_HOOKS = { build: [], slide: [] };

/** A feature part's addition to the frame, run each time the frame is built (top bar, body, navigation bar). */
function registerFrameBuild(fn) { FRAME_HOOKS.build.push(fn); }

/** A feature part's addition run each time a slide shows. */
function registerFrameSlide(fn) { FRAME_HOOKS.slide.push(fn); }

/** A player string in the course's words (story.labels), else its English default. */
function frameLabel(key, fallback) {
  var l = P.story && P.story.labels;
  return (l && l[key]) || fallback;
}

/** A label with its {0}, {1} ... filled in. */
function frameFormat(key, fallback, args) {
  return frameLabel(key, fallback).replace(/\{(\d)\}/g, function (all, i) { return args[i] == null ? '' : String(args[i]); });
}

/** What the frame adds once buildFrame has made the bars, the menu and the stage. */
function buildFrameExtras(top, body, bar) {
  var s = P.story, pl = s.player || {}, root = P.root;
  if (s.dir) doc.documentElement.dir = s.dir;
  var mb = top.querySelector('.cf-menu-toggle');
  if (mb) { mb.textContent = frameLabel('menuTab', mb.textContent); mb.setAttribute('aria-label', frameLabel('menuToggle', 'Toggle menu')); }
  P.prevBtn.textContent = frameLabel('previous', P.prevBtn.textContent);
  P.nextBtn.textContent = frameLabel('next', P.nextBtn.textContent);
  P.submitBtn.textContent = frameLabel('submit', P.submitBtn.textContent);
  P.menu.setAttribute('aria-label', frameLabel('menu', 'Course menu'));
  var lang = top.querySelector('.cf-language');
  if (lang) lang.setAttribute('aria-label', frameLabel('language', 'Language'));
  if (pl.chrome && pl.chrome.background) root.style.setProperty('--cf-chrome', color(pl.chrome.background));
  if (pl.chrome && pl.chrome.text) root.style.setProperty('--cf-ink', color(pl.chrome.text));
  if (pl.accentText) root.style.setProperty('--cf-accent-text', color(pl.accentText));
  if (pl.focusRing) { root.style.setProperty('--cf-focus', color(pl.focusRing)); root.classList.add('cf-focus-ring'); }
  if (pl.font) root.style.fontFamily = pl.font;
  var title = top.querySelector('.cf-title');
  if (title && pl.titleText) title.textContent = pl.titleText;
  if (pl.logo && pl.logo.url) {
    var logo = el('img', 'cf-logo');
    logo.src = pl.logo.url; logo.alt = pl.logo.alt || '';
    top.insertBefore(logo, top.firstChild);
  }
  if (pl.sidebarPosition === 'right') body.classList.add('cf-sidebar-right');
  if (pl.showSidebarMenu !== false && pl.sidebarCollapsed === false && global.innerWidth >= 700) P.menu.hidden = false;
  if (mb) mb.setAttribute('aria-expanded', P.menu.hidden ? 'false' : 'true');
  if (pl.links && pl.links.length) frameLinks(top, pl.links);
  if (pl.cover && pl.cover.url) frameCover(pl.cover);
  if (pl.captions) frameCaptionStyle(pl.captions);
  frameBuildPanels(top, body);
  frameBuildSeekbar(bar);
  frameBuildBackgroundAudio(top);
  frameBuildOptions(top, body, bar);
  frameImageVariants();
  each(FRAME_HOOKS.build, function (fn) { fn(top, body, bar); });
}

/** The title bar's links: a slide of the course, or an address in a new tab. */
function frameLinks(top, links) {
  var nav = el('nav', 'cf-links');
  nav.setAttribute('aria-label', frameLabel('titleLinks', 'Course links'));
  top.insertBefore(nav, top.querySelector('.cf-menu-toggle'));
  each(links, function (link) {
    if (link.slideId) {
      var b = el('button', 'cf-link', nav);
      b.type = 'button'; b.textContent = link.title || '';
      b.onclick = function () { goToSlide(link.slideId); };
    } else if (link.url) {
      var a = el('a', 'cf-link', nav);
      a.href = link.url; a.target = '_blank'; a.rel = 'noopener';
      a.textContent = link.title || link.url;
      a.title = frameLabel('opensNewTab', 'opens in a new tab');
    }
  });
}

/** The cover picture: a start screen over the course, at the top of the sidebar, or both. */
function frameCover(cover) {
  var place = cover.placement || 'startScreen';
  if (place === 'sidebar' || place === 'both') {
    var side = el('img', 'cf-cover-side');
    side.src = cover.url; side.alt = cover.alt || '';
    P.menu.insertBefore(side, P.menu.firstChild);
  }
  if ((place === 'startScreen' || place === 'both') && !P.frameCoverShown) {
    P.frameCoverShown = true;
    var screen = el('div', 'cf-cover', P.root);
    var img = el('img', null, screen);
    img.src = cover.url; img.alt = cover.alt || '';
    var go = el('button', 'cf-cover-start', screen);
    go.type = 'button'; go.textContent = frameLabel('startCourse', 'Start');
    go.onclick = function () { if (screen.parentNode) screen.parentNode.removeChild(screen); };
  }
}

/** The captions' colours, font and size on every video of the course. */
function frameCaptionStyle(c) {
  var css = '.cf-player video::cue {' + (c.color ? 'color:' + color(c.color) + ';' : '') + (c.background ? 'background:' + color(c.background) + ';' : '') +
    (c.font ? 'font-family:' + c.font + ';' : '') + (c.scale ? 'font-size:' + Math.round(c.scale * 100) + '%;' : '') + '}';
  var st = el('style', null, P.root);
  st.textContent = css;
  P.frameCaptionTop = c.position === 'top';
}

/** What the frame does each time the navigation updates (updateNav calls it), and once for each slide shown. */
function frameSlideShown() {
  var slide = P.slide;
  if (!slide || !P.slideEl) return;
  var mb = P.root.querySelector('.cf-menu-toggle');
  if (mb) mb.disabled = P.navEnabled.menu === false;
  P.submitBtn.disabled = P.navEnabled.submit === false;
  frameApplyOptions(slide);
  if (P.frameSlideEl === P.slideEl) return;
  P.frameSlideEl = P.slideEl;
  if (P.slideEl.style.backgroundImage) frameSwapImages(P.slideEl);
  if (slide.mode === 'responsive' && slide.heightMode) P.slideEl.setAttribute('data-height-mode', slide.heightMode);
  frameUpdatePanels();
  frameSeekReset();
  frameSlideAudio();
  each(FRAME_HOOKS.slide, function (fn) { fn(slide); });
}

/** A playerButton action: turns a player control on or off. */
function frameButtonAction(a) {
  if (a.control === 'navigation') { P.navEnabled.next = !!a.enabled; P.navEnabled.previous = !!a.enabled; }
  else P.navEnabled[a.control] = !!a.enabled;
  var g = P.root.querySelector('.cf-panel-toggle[data-panel="glossary"]');
  if (g) g.disabled = P.navEnabled.glossary === false;
  updateNav();
}

/** story.imageVariants: a picture's mobile copy on a phone, else its AVIF copy where the browser decodes AVIF. */
function frameImageVariants() {
  var iv = P.story.imageVariants;
  P.frameImages = null;
  if (!iv || !iv.images || !iv.images.length) return;
  var phone = Math.min(global.screen.width, global.screen.height) < 600;
  var pick = function (avif) {
    var map = {};
    each(iv.images, function (v) { var to = phone && v.mobile ? v.mobile : avif && v.avif ? v.avif : null; if (to) map[v.src] = to; });
    P.frameImages = map;
  };
  pick(!!P.frameAvif);
  if (iv.probe && iv.probe.avif && P.frameAvif == null) {
    var probe = new global.Image();
    probe.onload = function () { P.frameAvif = probe.width > 0; pick(P.frameAvif); };
    probe.onerror = function () { P.frameAvif = false; };
    probe.src = iv.probe.avif;
  }
}

/** Points an element's pictures (img sources and background images) at their chosen copies. */
function frameSwapImages(e) {
  var map = P.frameImages;
  if (!map || !e) return;
  each([e].concat(Array.prototype.slice.call(e.querySelectorAll('img, [style*="url("]'))), function (x) {
    if (x.tagName === 'IMG' && map[x.getAttribute('src')]) x.setAttribute('src', map[x.getAttribute('src')]);
    var m = x.style && x.style.backgroundImage && /url\("?([^")]*)"?\)/.exec(x.style.backgroundImage);
    if (m && map[m[1]]) x.style.backgroundImage = 'url("' + map[m[1]] + '")';
  });
}

/** Captions at the top (captions.position): every cue of a video, on a slide, a layer or a lightbox, and those a
    caption file or a track added later brings. */
function frameCaptionsTop(v) {
  var top = function () { each(v.textTracks, function (t) { each(t.cues, function (c) { c.line = 0; }); }); };
  top();
  each(v.querySelectorAll('track'), function (tr) { tr.addEventListener('load', top); });
  if (v.textTracks.addEventListener) v.textTracks.addEventListener('addtrack', top);
}

registerDecorator(function (o, e) {
  frameSwapImages(e);
  if (P.frameCaptionTop) each(e.querySelectorAll('video'), frameCaptionsTop);
});
