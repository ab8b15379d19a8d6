/* What a state brings beyond its look (24-controls.js setState): the objects that are members of one state show
   only while their owner is in it (Core's StateObjects), the state's entrance transition (StateTransition.For),
   its alt text, cursor, text size, picture adjustments and crop. */

function stateName(s) { return String(s || 'Normal').toLowerCase(); }

function stateFind(o, name) { return find(o.states, function (s) { return stateName(s.name) === stateName(name); }); }

/** A built-in state's own name, whatever its case (Core matches state names ignoring case). */
function stateBuiltIn(name) {
  return find(['Normal', 'Hover', 'Down', 'Selected', 'Visited', 'Disabled', 'Hidden'], function (b) { return stateName(b) === stateName(name); }) || name;
}

/** Shows a state member only while its owner is in the member's state. */
function stateMemberSync(m) {
  var e = P.objectEls[m.id], owner = m.stateOf && P.objects[m.stateOf.id];
  if (!e || !owner) return;
  var now = P.states[owner.id] || owner.initialState || 'Normal';
  e.classList.toggle('cf-state-off', stateName(now) !== stateName(m.stateOf.state));
}

registerDecorator(function (o) { if (o.stateOf) stateMemberSync(o); });

/** A picture's filters from its adjustments (brightness, contrast, recolour, blur, saturation). */
function stateImgFilter(p) {
  var f = [];
  if (p.brightness) f.push('brightness(' + (1 + p.brightness / 100) + ')');
  if (p.contrast) f.push('contrast(' + (1 + p.contrast / 100) + ')');
  if (p.recolor === 'grayscale' || p.recolor === 'blackAndWhite') f.push('grayscale(1)');
  if (p.recolor === 'sepia') f.push('sepia(1)');
  if (p.blur) f.push('blur(' + p.blur + 'px)');
  if (p.saturation != null) f.push('saturate(' + p.saturation / 100 + ')');
  return f.join(' ');
}

function stateCrop(c) { return c ? 'inset(' + c[1] + '% ' + c[2] + '% ' + c[3] + '% ' + c[0] + '%)' : ''; }

/** After an object changed from state `prev` to `name`: members, alt, cursor, picture, crop and the transition. */
function stateAfter(o, e, prev, name, quiet) {
  var st = stateFind(o, name), props = (st && st.props) || {};
  o._animKey = null;
  each(Object.keys(P.objects), function (k) { var m = P.objects[k]; if (m.stateOf && m.stateOf.id === o.id) stateMemberSync(m); });
  var alt = (st && st.alt) || (o.a11y && o.a11y.alt), hasAlt = !!find(o.states, function (x) { return x.alt; });
  if (hasAlt) { if (alt) e.setAttribute('aria-label', alt); else e.removeAttribute('aria-label'); }
  e.style.cursor = (st && st.cursor) || o.cursor || '';
  var scale = props.fontScale || o.fontScale;
  if (o._textBox) o._textBox.style.fontSize = scale ? (scale * 100) + '%' : '';
  if (o._img) {
    if (hasAlt) o._img.alt = alt || '';
    o._img.style.filter = stateImgFilter(props.picture || o);
    o._img.style.clipPath = stateCrop(props.crop || o.crop);
  }
  if (quiet || stateName(prev) === stateName(name) || !e.animate) return;
  var tr = stateFind(o, name) ? st.transition : (stateFind(o, prev) || {}).transition;
  if (!tr || !tr.type || tr.type === 'none' || tr.type === 'cut') return;
  var k = tr.type === 'pop' ? 'zoom' : tr.type === 'float' || tr.type === 'slide' ? 'rise' : tr.type, opt = { duration: num(tr.ms, 400), easing: 'ease-out' };
  if (k === 'wipe') { e.animate([{ clipPath: 'inset(0 100% 0 0)' }, { clipPath: 'inset(0 0 0 0)' }], opt); return; }
  if (k !== 'fade' && k !== 'zoom' && k !== 'rise') return;
  e.animate([{ opacity: 0 }, { opacity: e.style.opacity || 1 }], opt);
  if (k !== 'fade') e.animate([{ transform: k === 'zoom' ? 'scale(0.8)' : 'translateY(12px)' }, { transform: k === 'zoom' ? 'scale(1)' : 'translateY(0)' }], { duration: opt.duration, easing: opt.easing, composite: 'add' });
}
