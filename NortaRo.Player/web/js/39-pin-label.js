/* The label pop-up of a 3D model pin or a 360° hotspot, as the editor draws a marker's: a box placed from the dot's
   centre (label x, y, width, height), in its fill and outline, with its title, body and pointer, opened on click or
   hover; a pulsing marker's dashed ring until the learner opens it. */

/** Adds the marker's pop-up to a pin or hotspot button b; title is the pin's label. */
function pinLabel(b, mk, title) {
  if (mk && mk.pulse) {
    b.classList.add('cf-marker-pulse'); b.style.outlineColor = color(mk.color) || '#2B7DE9';
    b.addEventListener(mk.open === 'hover' ? 'mouseenter' : 'click', function () { b.classList.remove('cf-marker-pulse'); });
  }
  if (!mk || !mk.label) return;
  var lb = mk.label, pop = el('div', 'cf-marker-pop cf-pin-pop', b), ps = pop.style;
  pop.hidden = true;
  ps.left = 'calc(50% + ' + px(lb[0]) + ')'; ps.top = 'calc(50% + ' + px(lb[1]) + ')';
  ps.width = px(lb[2]); ps.minHeight = px(lb[3]); ps.minWidth = '0';
  ps.background = color(mk.fill) || '#fff';
  ps.border = px(mk.outlineWidth != null ? mk.outlineWidth : 1) + ' solid ' + (color(mk.outline) || '#5B6472');
  ps.color = mk.textColor ? color(mk.textColor) : '#1f2937';
  ps.textAlign = 'left';
  if (mk.title || title) {
    var h = el('strong', null, pop);
    h.textContent = mk.title || title;
    if (mk.titleSize) h.style.fontSize = px(mk.titleSize);
    if (mk.titleFont) h.style.fontFamily = mk.titleFont;
    if (mk.titleColor) h.style.color = color(mk.titleColor);
  }
  if (mk.body) renderRich(mk.body, el('div', null, pop));
  if (mk.pointer) fmtPointer(pop, mk.pointer, lb, ps.background);
  pop.addEventListener('click', function (ev) { ev.stopPropagation(); });
  if (mk.open === 'hover') {
    b.addEventListener('mouseenter', function () { pop.hidden = false; });
    b.addEventListener('mouseleave', function () { pop.hidden = true; });
  } else b.addEventListener('click', function () { pop.hidden = !pop.hidden; });
}
