/* The frame's side panels: glossary, resources, notes, transcript and search, opened from the title bar or pinned
   in the sidebar (player.sidebarPanels), in player.panelOrder; and the actions that open them or fetch files. */

var FRAME_PANELS = {};

/** The panels the course has, each with a title-bar button unless it is pinned in the sidebar. */
function frameBuildPanels(top, body) {
  var s = P.story, pl = s.player || {};
  FRAME_PANELS = {};
  var has = {
    glossary: !!(s.glossary && s.glossary.length),
    resources: pl.showResources !== false && !!(s.resources && s.resources.length),
    notes: !!pl.showNotes,
    transcript: !!find(s.slides, function (x) { return x.transcript; }),
    search: !!pl.showSearch
  };
  var names = { glossary: 'Glossary', resources: 'Resources', notes: 'Notes', transcript: 'Transcript', search: 'Search' };
  var order = (pl.panelOrder || ['glossary', 'resources', 'notes']).concat(['transcript', 'search']);
  var pinned = pl.sidebarPanels || [];
  each(order, function (id) {
    if (!has[id] || FRAME_PANELS[id]) return;
    var side = pinned.indexOf(id) >= 0;
    var box = el(side ? 'section' : 'aside', 'cf-panel cf-panel-' + id, side ? P.menu : body);
    box.setAttribute('data-panel', id);
    var head = el('h2', 'cf-panel-title', box);
    head.textContent = frameLabel(id, names[id]);
    var panel = FRAME_PANELS[id] = { box: box, body: el('div', 'cf-panel-body', box) };
    if (!side) {
      box.hidden = true;
      box.setAttribute('role', 'dialog');
      box.setAttribute('aria-label', head.textContent);
      var close = el('button', 'cf-panel-close', box);
      close.type = 'button'; close.textContent = frameLabel('close', 'Close');
      close.onclick = function () { frameShowPanel(id, 'close'); };
      var b = panel.button = el('button', 'cf-panel-toggle', top);
      b.type = 'button'; b.textContent = head.textContent;
      b.setAttribute('data-panel', id); b.setAttribute('aria-expanded', 'false');
      b.onclick = function () { frameShowPanel(id, 'toggle'); };
    }
    if (id === 'glossary') frameGlossary(panel.body);
    if (id === 'resources') frameResources(panel.body);
    if (id === 'search') frameSearch(panel.body);
  });
}

/** Opens, closes or toggles a panel; one title-bar panel shows at a time. */
function frameShowPanel(id, op) {
  var panel = FRAME_PANELS[id];
  if (!panel || !panel.button) return;
  var show = op === 'open' ? true : op === 'close' ? false : panel.box.hidden;
  if (show) each(Object.keys(FRAME_PANELS), function (k) { if (k !== id && FRAME_PANELS[k].button) frameShowPanel(k, 'close'); });
  panel.box.hidden = !show;
  panel.button.setAttribute('aria-expanded', show ? 'true' : 'false');
}

/** The glossary: every term with its definition, filtered as the learner types. */
function frameGlossary(box) {
  var find1 = el('input', 'cf-glossary-search', box);
  find1.type = 'search'; find1.setAttribute('aria-label', frameLabel('glossarySearch', 'Search the glossary'));
  find1.placeholder = find1.getAttribute('aria-label');
  var list = el('dl', 'cf-glossary-list', box);
  var none = el('p', 'cf-panel-empty', box);
  none.textContent = frameLabel('glossaryEmpty', 'No matching terms.');
  var terms = P.story.glossary.slice().sort(function (a, b) { return String(a.term).localeCompare(String(b.term)); });
  var fill = function () {
    var q = find1.value.trim().toLowerCase(), shown = 0;
    list.innerHTML = '';
    each(terms, function (t) {
      if (q && (String(t.term) + ' ' + (t.short || '') + ' ' + (t.definition || '')).toLowerCase().indexOf(q) < 0) return;
      shown++;
      var dt = el('dt', 'cf-glossary-term', list);
      dt.setAttribute('data-term-id', t.id);
      dt.textContent = t.term + (t.short ? ' (' + t.short + ')' : '');
      var dd = el('dd', 'cf-glossary-definition', list);
      dd.textContent = t.definition || '';
      if (t.link) {
        var a = el('a', 'cf-glossary-link', dd);
        a.href = t.link; a.target = '_blank'; a.rel = 'noopener';
        a.textContent = ' ' + frameLabel('glossaryMore', 'More information');
      }
    });
    none.hidden = shown > 0;
  };
  find1.oninput = fill;
  fill();
}

/** The resources: files to download and links to open. */
function frameResources(box) {
  var intro = frameLabel('resourcesIntro', '');
  if (intro) el('p', 'cf-resources-intro', box).textContent = intro;
  var list = el('ul', 'cf-resources-list', box);
  each(P.story.resources, function (r) {
    var a = el('a', 'cf-resource', el('li', null, list));
    a.href = r.url; a.setAttribute('data-resource-id', r.id);
    a.textContent = r.title || r.url;
    if (r.kind === 'file') { a.setAttribute('download', ''); a.title = frameLabel('resourceDownload', 'Download'); }
    else { a.target = '_blank'; a.rel = 'noopener'; a.title = frameLabel('resourceOpen', 'Open'); }
  });
}

/** Search: the slides whose name, text or notes hold the words typed; a result goes to its slide. */
function frameSearch(box) {
  var input = el('input', 'cf-search-box', box);
  input.type = 'search'; input.setAttribute('aria-label', frameLabel('searchBox', 'Search the course'));
  input.placeholder = input.getAttribute('aria-label');
  var list = el('ul', 'cf-search-results', box);
  input.oninput = function () {
    var q = input.value.trim().toLowerCase();
    list.innerHTML = '';
    if (!q) return;
    var hits = P.story.slides.filter(function (x) {
      return !x.hidden && [x.name, x.menuTitle, x.search, x.notes].join(' ').toLowerCase().indexOf(q) >= 0;
    });
    if (!hits.length) { el('li', 'cf-panel-empty', list).textContent = frameLabel('searchEmpty', 'No slides match.'); return; }
    each(hits, function (x) {
      var b = el('button', 'cf-search-hit', el('li', null, list));
      b.type = 'button'; b.textContent = x.menuTitle || x.name || '';
      b.onclick = function () { goToSlide(x.id); };
      // A slide found by its notes alone says so (labels.searchNotes).
      if ([x.name, x.menuTitle, x.search].join(' ').toLowerCase().indexOf(q) < 0) el('span', 'cf-search-where', b).textContent = ' (' + frameLabel('searchNotes', 'Notes') + ')';
    });
  };
}

/** The panels that follow the slide: its notes and its transcript. */
function frameUpdatePanels() {
  var slide = P.slide;
  if (FRAME_PANELS.notes) FRAME_PANELS.notes.body.textContent = slide.notes || frameLabel('notesEmpty', 'There are no notes for this slide.');
  if (FRAME_PANELS.transcript) FRAME_PANELS.transcript.body.textContent = slide.transcript || '';
  if (P.story.player && P.story.player.inlineGlossary && P.story.glossary) frameInlineGlossary();
}

/** Marks the glossary's terms in the slide's text; the definition shows on hover and focus. */
function frameInlineGlossary() {
  var terms = P.story.glossary.filter(function (t) { return t.term; });
  if (!terms.length || !P.slideEl) return;
  var words = terms.map(function (t) { return String(t.term).replace(/[.*+?^${}()|[\]\\]/g, '\\$&'); });
  var re = new RegExp('\\b(' + words.join('|') + ')\\b', 'i');
  each(P.slideEl.querySelectorAll('.cf-textbox'), function (box) {
    var walker = doc.createTreeWalker(box, 4, null), nodes = [], n;
    while ((n = walker.nextNode())) nodes.push(n);
    each(nodes, function (t) {
      var m = re.exec(t.nodeValue);
      if (!m || (t.parentNode && t.parentNode.classList && t.parentNode.classList.contains('cf-gloss'))) return;
      var term = find(terms, function (x) { return String(x.term).toLowerCase() === m[1].toLowerCase(); });
      var rest = t.splitText(m.index);
      rest.splitText(m[1].length);
      var mark = el('abbr', 'cf-gloss');
      mark.title = term.definition || ''; mark.tabIndex = 0;
      rest.parentNode.replaceChild(mark, rest);
      mark.appendChild(rest);
    });
  });
}

/** A playerPanel action: the menu, a side panel, full screen or the captions. */
function framePanelAction(a) {
  if (a.panel === 'menu') toggleMenu(a.op === 'open' ? true : a.op === 'close' ? false : undefined);
  else if (a.panel === 'fullScreen') {
    var on = !!doc.fullscreenElement, want = a.op === 'open' ? true : a.op === 'close' ? false : !on;
    try { if (want && !on) P.root.requestFullscreen(); else if (!want && on) doc.exitFullscreen(); } catch (e) { /* not allowed */ }
  } else if (a.panel === 'captions') frameCcSet(a.op === 'open' ? true : a.op === 'close' ? false : !!frameCcPrefs().off);
  else frameShowPanel(a.panel, a.op);
}

registerAction('downloadFile', function (a) {
  var d = P.story.downloads && P.story.downloads[a.resourceId];
  if (!d) return;
  var link = el('a', null, P.root);
  link.href = d.url; link.setAttribute('download', ''); link.hidden = true;
  link.click();
  P.root.removeChild(link);
});

registerAction('scrollToObject', function (a) {
  var e = P.objectEls[a.objectId];
  if (e && e.scrollIntoView) e.scrollIntoView({ block: a.align === 'top' ? 'start' : a.align === 'center' ? 'center' : 'nearest', behavior: a.smooth ? 'smooth' : 'auto' });
});
