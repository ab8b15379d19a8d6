/* Equations: the MathML the publisher wrote, with its spoken form for screen readers. */

registerKind('equation', function (o, e) {
  var box = el('div', 'cf-equation-box', e);
  if (o.fontSize) box.style.fontSize = px(o.fontSize);
  if (o.color) box.style.color = color(o.color);
  if (o.inline) box.classList.add('cf-equation-inline');
  if (o.mathml) box.innerHTML = o.mathml;
  else box.textContent = o.latex || '';
  if (o.spoken) { box.setAttribute('role', 'math'); box.setAttribute('aria-label', o.spoken); }
});
