/* Rich text: paragraphs of runs, with %Variable% references expanded and kept up to date. */

var TEXTS = [];

/** Draws an object's text box inside its element. */
function renderText(o, e) {
  var box = el('div', 'cf-textbox', e);
  var t = o.text;
  var pad = t.padding || [0, 0, 0, 0];
  box.style.padding = px(pad[1]) + ' ' + px(pad[2]) + ' ' + px(pad[3]) + ' ' + px(pad[0]);
  box.style.justifyContent = t.valign === 'top' ? 'flex-start' : t.valign === 'bottom' ? 'flex-end' : 'center';
  if (t.dir) box.dir = t.dir;
  if (t.columns > 1) { box.style.columnCount = t.columns; box.style.columnGap = px(t.columnGap); }
  if (o.fontScale) box.style.fontSize = (o.fontScale * 100) + '%';
  if (o.wordWrap === false) box.style.whiteSpace = 'nowrap';
  fmtTextBox(t, box);
  renderRich(t, box, t.talign);
  o._textBox = box;
  return box;
}

/** Draws rich text into box and remembers it, so a variable change redraws it. */
function renderRich(t, box, talign) {
  var entry = { box: box, text: t, talign: talign };
  TEXTS.push(entry);
  drawRich(entry);
}

function drawRich(entry) {
  var box = entry.box, t = entry.text;
  box.innerHTML = '';
  var list = null, listTag = null, counts = { n: {} };
  each(t.paras, function (p) {
    var parent = box;
    if (p.list && p.list !== 'none') {
      var tag = /number|alpha|roman/i.test(p.list) ? 'ol' : 'ul';
      if (!list || listTag !== tag) { list = el(tag, 'cf-list', box); listTag = tag; if (p.listStart != null && tag === 'ol') list.start = p.listStart; }
      parent = list;
    } else { list = null; }
    var para = el(parent === box ? 'p' : 'li', 'cf-para', parent);
    fmtPara(para, p, counts);
    var align = p.align || entry.talign;
    if (align) para.style.textAlign = align === 'justify' ? 'justify' : align;
    if (p.lineExact) para.style.lineHeight = px(p.lineExact);
    else if (p.lineHeight) para.style.lineHeight = p.lineHeight;
    if (p.spaceBefore) para.style.marginTop = px(p.spaceBefore);
    if (p.spaceAfter) para.style.marginBottom = px(p.spaceAfter);
    if (p.indent && !p.level) para.style.marginLeft = px(p.indent);
    if (p.firstIndent) para.style.textIndent = px(p.firstIndent);
    var any = false;
    each(p.runs, function (r) {
      var text = expand(r.text);
      if (!text) return;
      any = true;
      var span = el(r.link || r.linkSlide ? 'a' : 'span', 'cf-run', para);
      if (r.link) { span.href = r.link.url || r.link; if (/^https?:/i.test(span.href)) span.target = '_blank'; }
      span.textContent = r.caps ? text.toUpperCase() : text;
      var s = span.style;
      if (r.fontSize) s.fontSize = px(r.fontSize);
      if (r.fontFamily) s.fontFamily = r.fontFamily;
      if (r.bold) s.fontWeight = 'bold';
      if (r.italic) s.fontStyle = 'italic';
      var deco = [];
      if (r.underline) deco.push('underline');
      if (r.strike) deco.push('line-through');
      if (deco.length) s.textDecoration = deco.join(' ');
      if (r.color) s.color = color(r.color);
      if (r.highlight) s.backgroundColor = color(r.highlight);
      if (r.baseline === 'superscript') s.verticalAlign = 'super';
      if (r.baseline === 'subscript') s.verticalAlign = 'sub';
      if (r.spacing) s.letterSpacing = px(r.spacing);
      if (r.shadow) s.textShadow = '1px 1px 2px rgba(0,0,0,.5)';
      if (r.lang) span.lang = r.lang;
      fmtRun(span, r);
    });
    if (!any) para.innerHTML = '&nbsp;';
    fmtTabs(para, p);
  });
  if (t.shrink) fmtShrink(box);
}

/** Redraws every text that may show a variable. */
function refreshTexts() {
  TEXTS = TEXTS.filter(function (t) { return doc.body.contains(t.box); });
  each(TEXTS, function (t) { if (hasRefs(t.text)) drawRich(t); });
  if (P.counter && P.story) P.counter.textContent = frameFormat('progress', '{0} / {1}', [P.slideIndex + 1, P.story.slides.length]);
}

function hasRefs(t) {
  var found = false;
  each(t.paras, function (p) { each(p.runs, function (r) { if (/%[^%\s]+%/.test(r.text || '')) found = true; }); });
  return found;
}

/** The plain text of a rich text. */
function plainText(t) {
  var out = [];
  if (t) each(t.paras, function (p) { var s = ''; each(p.runs, function (r) { s += r.text || ''; }); out.push(s); });
  return out.join('\n');
}
