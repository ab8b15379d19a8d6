/* The stage and the slides: each slide at story size, scaled to the window, with its layers and objects. */

/** Builds the player frame: title bar, stage, menu and navigation bar. */
function buildFrame() {
  var s = P.story, pl = s.player || {};
  var root = P.root = doc.getElementById('cf-player') || el('div', 'cf-player', doc.body);
  root.innerHTML = '';
  if (pl.darkChrome) root.classList.add('cf-dark');
  if (pl.accentColor) root.style.setProperty('--cf-accent', color(pl.accentColor));
  var top = el('header', 'cf-topbar', root);
  if (pl.showTitle !== false) { var t = el('h1', 'cf-title', top); t.textContent = s.title || ''; }
  if (pl.showSidebarMenu !== false) {
    var mb = el('button', 'cf-menu-toggle', top);
    mb.type = 'button'; mb.textContent = 'Menu'; mb.setAttribute('aria-expanded', 'false');
    mb.onclick = function () { toggleMenu(); };
  }
  if (s.languages && s.languages.length > 1) {
    var pick = el('select', 'cf-language', top);
    pick.setAttribute('aria-label', 'Language');
    each(s.languages, function (l) { var op = el('option', null, pick); op.value = l.code; op.textContent = l.code; });
    pick.value = P.lang || s.language;
    pick.onchange = function () { setLanguage(pick.value); };
  }
  var body = el('div', 'cf-body', root);
  P.menu = el('nav', 'cf-menu', body);
  P.menu.hidden = true;
  P.viewport = el('main', 'cf-viewport', body);
  P.stage = el('div', 'cf-stage', P.viewport);
  P.stage.style.width = px(s.slideWidth);
  P.stage.style.height = px(s.slideHeight);
  var bar = el('footer', 'cf-navbar', root);
  P.prevBtn = el('button', 'cf-prev', bar);
  P.prevBtn.type = 'button'; P.prevBtn.textContent = 'Prev';
  P.prevBtn.onclick = function () { playerButton('previous'); };
  P.counter = el('span', 'cf-counter', bar);
  P.submitBtn = el('button', 'cf-submit', bar);
  P.submitBtn.type = 'button'; P.submitBtn.textContent = 'Submit'; P.submitBtn.hidden = true;
  P.submitBtn.onclick = function () { playerButton('submit'); };
  P.nextBtn = el('button', 'cf-next', bar);
  P.nextBtn.type = 'button'; P.nextBtn.textContent = 'Next';
  P.nextBtn.onclick = function () { playerButton('next'); };
  if (pl.showPrevNext === false) { P.prevBtn.hidden = true; P.nextBtn.hidden = true; }
  buildMenu();
  buildFrameExtras(top, body, bar);
  if (P.listening) return;
  P.listening = true;
  global.addEventListener('resize', fitStage);
  doc.addEventListener('keydown', function (e) {
    var tag = e.target && e.target.tagName;
    if ((P.story.player || {}).enableKeyboardNav !== false && tag !== 'INPUT' && tag !== 'TEXTAREA' && tag !== 'SELECT' && !frameBarLocked()) {
      if (e.key === 'ArrowRight' && e.altKey) playerButton('next');
      if (e.key === 'ArrowLeft' && e.altKey) playerButton('previous');
    }
    fire('keyPress', function (ev) { return sameKey(ev, e); });
  });
}

function sameKey(ev, e) {
  if (!ev.key) return false;
  if (ev.objectId && !(P.objectEls[ev.objectId] && P.objectEls[ev.objectId].contains(e.target))) return false;
  if (ev.key === 'Any') return !e.ctrlKey && !e.altKey && trigAnyKey(e.key);
  if (!!ev.shift !== e.shiftKey || !!ev.ctrl !== e.ctrlKey || !!ev.alt !== e.altKey) return false;
  return String(ev.key).toLowerCase() === String(e.key).toLowerCase() || String(ev.key).toLowerCase() === String(e.code).toLowerCase();
}

/** Scales a fixed-size stage to fit the viewport; a responsive slide fills it instead. */
function fitStage() {
  var s = P.story;
  if (!P.stage || !s) return;
  var responsive = P.slide && P.slide.mode === 'responsive';
  P.stage.classList.toggle('cf-responsive', !!responsive);
  if (responsive) { P.stage.style.transform = ''; P.stage.style.width = ''; P.stage.style.height = ''; return; }
  P.stage.style.width = px(s.slideWidth);
  P.stage.style.height = px(s.slideHeight);
  var w = P.viewport.clientWidth || s.slideWidth, h = P.viewport.clientHeight || s.slideHeight;
  var scale = Math.min(w / s.slideWidth, h / s.slideHeight);
  if (!(scale > 0) || !isFinite(scale)) scale = 1;
  scale = frameScale(scale);
  P.stage.style.transform = 'scale(' + scale + ')';
  P.scale = scale;
}

/** Shows the slide at index i: its base layer, objects and timeline. */
function renderSlide(i) {
  var slide = P.story.slides[i];
  clearTimers();
  stopMedia();
  P.slideIndex = i;
  P.slide = slide;
  P.slideStartedAt = Date.now();
  P.objects = indexObjects(slide);
  P.objectEls = {};
  P.layerEls = {};
  P.shownLayers = [];
  P.states = {};
  P.varWatchers = [];
  quizTimerCourseStart();
  var leaving = transitDetach();
  P.stage.innerHTML = '';
  var se = P.slideEl = el('section', 'cf-slide', P.stage);
  se.setAttribute('data-slide-id', slide.id);
  se.setAttribute('aria-label', slide.name || '');
  if (slide.themeId) se.setAttribute('data-cf-theme', String(slide.themeId).replace(/[^A-Za-z0-9_-]/g, ''));   // before its objects: their tints read its theme
  if (slide.background) applyFill(se.style, slide.background);
  if (slide.backgroundUrl) { se.style.backgroundImage = 'url("' + slide.backgroundUrl + '")'; se.style.backgroundSize = 'cover'; }
  var responsive = slide.mode === 'responsive';
  each(slide.layers, function (layer) {
    var le = el('div', 'cf-layer' + (layer.isBase ? ' cf-base' : ''), se);
    le.setAttribute('data-layer-id', layer.id);
    if (!layer.isBase) {
      le.hidden = true;
      if (layer.background) applyFill(le.style, layer.background);
      if (layer.presentation === 'dialog') le.classList.add('cf-dialog');
      if (layer.dim === false) le.classList.add('cf-no-dim');
      if (layer.topMost) le.classList.add('cf-topmost');
    }
    P.layerEls[layer.id] = le;
    each(layer.objects, function (o) {
      var oe = renderObject(o, le, responsive);
      if (responsive && oe && layer.objects.length === 1 && o.kind === 'container') oe.classList.add('cf-root');
    });
    each([['aria-labelledby', layer.labeledById], ['aria-describedby', layer.describedById]], function (a) {
      var by = a[1] && P.objectEls[a[1]];
      if (!by) return;
      by.id = by.id || 'cf-obj-' + a[1];
      le.setAttribute(a[0], by.id);
      if (!le.hasAttribute('role')) le.setAttribute('role', layer.presentation === 'dialog' ? 'dialog' : 'group');
    });
  });
  fitStage();
  transitPlay(leaving, slide);
  P.visited[slide.id] = true;
  P.visitedScenes[slide.sceneId] = true;
  updateNav();
  refreshTexts();
  var base = find(slide.layers, function (l) { return l.isBase; }) || slide.layers[0];
  if (base) startLayer(base);
  trigSlideShown();
  doc.title = (P.story.title || '') + (slide.name ? ' - ' + slide.name : '');
  if (P.lms) P.lms.slideViewed(slide);
  saveProgress();
}

/** Renders one object (and its children) into parent; returns its element. */
function renderObject(o, parent, responsive) {
  var e = el('div', 'cf-obj cf-' + o.kind, parent);
  e.setAttribute('data-id', o.id);
  e.setAttribute('data-kind', o.kind);
  if (responsive) e.classList.add('cf-node', 'cf-o-' + o.id);
  else {
    e.style.left = px(o.x); e.style.top = px(o.y);
    e.style.width = px(o.width); e.style.height = px(o.height);
  }
  P.objectEls[o.id] = e;
  o._el = e;
  applyLook(o, e, o);
  if (o.a11y && o.a11y.alt) e.setAttribute('aria-label', o.a11y.alt);
  if (o.a11y && o.a11y.hidden) e.setAttribute('aria-hidden', 'true');
  if (o.tooltip && o.tooltip.text) e.title = o.tooltip.text;
  var render = KINDS[o.kind];
  if (render) {
    try { render(o, e, responsive); } catch (err) { showError('Object ' + (o.name || o.id) + ': ' + err.message); }
  } else if (o.text) {
    renderText(o, e);
  }
  each(DECORATORS, function (d) { try { d(o, e); } catch (err) { showError(err.message); } });
  if (o.children) each(o.children, function (c) { renderObject(c, e, responsive); });
  if (o.hidden) e.hidden = true;
  bindObjectEvents(o, e);
  var initial = o.initialState;
  P.states[o.id] = 'Normal';
  if (initial && initial !== 'Normal') setState(o.id, initial, true);
  scheduleObject(o, e);
  return e;
}

/** Fill, stroke, corner, opacity, rotation and effects of an object (or of one of its states). */
function applyLook(o, e, look) {
  var st = e.style;
  if (look.fill && o.kind !== 'shape') applyFill(st, look.fill);
  if (look.stroke && o.kind !== 'shape') {
    st.border = px(look.strokeWidth || 1) + ' ' + (look.strokeDash && look.strokeDash !== 'solid' ? (look.strokeDash === 'dot' ? 'dotted' : 'dashed') : 'solid') + ' ' + color(look.stroke);
    fmtBoxDash(o, e, look, false);
  }
  if (look.cornerRadius) st.borderRadius = px(look.cornerRadius);
  if (look.opacity != null) st.opacity = look.opacity;
  var tf = [];
  if (look.rotation) tf.push('rotate(' + look.rotation + 'deg)');
  if (o.flipH) tf.push('scaleX(-1)');
  if (o.flipV) tf.push('scaleY(-1)');
  if (tf.length) st.transform = tf.join(' ');
  fmtEffects(st, look.effects);
  if (look.cursor) st.cursor = look.cursor;
}

/** The basic kinds: shapes, text boxes, pictures, buttons, hotspots, containers, tables, web objects and markers. */
registerKind('shape', function (o, e) {
  if (o.geom && o.geom.d) {
    var ns = 'http://www.w3.org/2000/svg';
    var svg = doc.createElementNS(ns, 'svg');
    svg.setAttribute('viewBox', '0 0 ' + (o.geom.w || o.width || 100) + ' ' + (o.geom.h || o.height || 100));
    svg.setAttribute('preserveAspectRatio', 'none');
    svg.setAttribute('class', 'cf-shape-svg');
    var path = doc.createElementNS(ns, 'path');
    path.setAttribute('d', o.geom.d);
    var solid = o.fill && !/^(linear|radial|picture)\(/i.test(o.fill) ? color(o.fill) : null;
    path.setAttribute('fill', o.geom.closed === false ? 'none' : (solid || 'transparent'));
    if (o.stroke) { path.setAttribute('stroke', color(o.stroke)); path.setAttribute('stroke-width', o.strokeWidth || 1); }
    path.setAttribute('vector-effect', 'non-scaling-stroke');
    svg.appendChild(path);
    fmtShape(o, svg, path);
    e.appendChild(svg);
    o._path = path;
  } else {
    if (o.fill) applyFill(e.style, o.fill);
    if (o.stroke) e.style.border = px(o.strokeWidth || 1) + ' solid ' + color(o.stroke);
    if (o.shape === 'ellipse' || o.shape === 'oval') e.style.borderRadius = '50%';
    fmtBoxShape(o, e);
  }
  if (o.text) renderText(o, e);
});

registerKind('text', function (o, e) { if (o.text) renderText(o, e); });

registerKind('image', function (o, e) {
  var img = el('img', 'cf-img', e);
  img.alt = (o.a11y && o.a11y.alt) || '';
  img.src = o.imageUrl || '';
  img.style.objectFit = o.stretch === 'uniform' ? 'contain' : o.stretch === 'uniformToFill' ? 'cover' : o.stretch === 'none' ? 'none' : 'fill';
  var filters = [];
  if (o.brightness) filters.push('brightness(' + (1 + o.brightness / 100) + ')');
  if (o.contrast) filters.push('contrast(' + (1 + o.contrast / 100) + ')');
  if (o.recolor === 'grayscale') filters.push('grayscale(1)');
  if (o.recolor === 'sepia') filters.push('sepia(1)');
  var recolor = fmtRecolor(o, e);
  if (recolor) filters.push(recolor);
  if (o.blur) filters.push('blur(' + o.blur + 'px)');
  if (filters.length) img.style.filter = filters.join(' ');
  if (o.crop) img.style.clipPath = 'inset(' + o.crop[1] + '% ' + o.crop[2] + '% ' + o.crop[3] + '% ' + o.crop[0] + '%)';
  fmtImage(o, img);
  o._img = img;
  if (o.text) renderText(o, e);
});

registerKind('character', function (o, e) {
  var img = el('img', 'cf-img', e);
  img.alt = (o.a11y && o.a11y.alt) || o.name || '';
  img.src = o.imageUrl || '';
  o._img = img;
});

registerKind('button', function (o, e) {
  e.setAttribute('role', 'button');
  e.tabIndex = 0;
  if (!o.fill && !o.stroke) e.classList.add('cf-button-plain');
  if (o.icon && o.icon.d) {
    var ns = 'http://www.w3.org/2000/svg', svg = doc.createElementNS(ns, 'svg');
    svg.setAttribute('viewBox', '0 0 24 24'); svg.setAttribute('class', 'cf-icon');
    var p = doc.createElementNS(ns, 'path'); p.setAttribute('d', o.icon.d); p.setAttribute('fill', color(o.icon.color) || 'currentColor');
    svg.appendChild(p); e.appendChild(svg);
  }
  if (o.text) renderText(o, e);
  e.addEventListener('keydown', function (ev) { if (ev.key === 'Enter' || ev.key === ' ') { ev.preventDefault(); e.click(); } });
});

registerKind('hotspot', function (o, e) {
  e.classList.add('cf-hotspot-area');
  if (o.shape === 'ellipse') e.style.borderRadius = '50%';
  e.setAttribute('role', 'button');
  e.tabIndex = 0;
});

registerKind('container', function (o, e, responsive) {
  if (o.group) e.classList.add('cf-group');
  if (o.text) renderText(o, e);
});

registerKind('table', function (o, e) {
  var t = el('table', 'cf-table', e), tb = o.table || {};
  each(tb.rows || tb.cells, function (row) {
    var tr = el('tr', null, t);
    each(row.cells || row, function (c) {
      if (!c || c.merged) return;
      var td = el('td', null, tr);
      if (c.colspan) td.colSpan = c.colspan;
      if (c.rowspan) td.rowSpan = c.rowspan;
      if (c.fill) applyFill(td.style, c.fill);
      fmtCell(td, c);
      if (c.text && c.text.paras) { var holder = el('div', 'cf-cell', td); renderRich(c.text, holder); }
      else td.textContent = c.text || '';
    });
  });
  fmtTable(t, tb);
});

registerKind('web', function (o, e) {
  var w = o.web || {};
  var open = function () {
    var f = el('iframe', 'cf-web', e);
    f.src = w.src || '';
    f.title = w.title || o.name || '';
    if (w.sandbox) f.setAttribute('sandbox', w.sandbox);
    if (w.fullscreen) f.allowFullscreen = true;
  };
  if (w.display === 'newWindow' || w.display === 'expand' || w.loadOnClick) {
    var b = el('button', 'cf-web-open', e);
    b.type = 'button'; b.textContent = w.openLabel || 'Open';
    b.onclick = function () {
      if (w.display === 'newWindow') global.open(w.src, '_blank', w.window ? 'width=' + w.window.w + ',height=' + w.window.h : undefined);
      else { e.removeChild(b); open(); }
    };
  } else open();
});

registerKind('marker', function (o, e) {
  var b = el('button', 'cf-marker-button', e);
  b.type = 'button';
  b.textContent = '+';
  b.setAttribute('aria-label', o.title || o.name || '');
  var pop = el('div', 'cf-marker-pop', e);
  pop.hidden = true;
  if (o.title) { var h = el('strong', null, pop); h.textContent = o.title; }
  if (o.content) renderRich(o.content, el('div', null, pop));
  b.onclick = function () { pop.hidden = !pop.hidden; };
});

registerKind('zoomRegion', function (o, e) { e.classList.add('cf-zoom-region'); });
