/* Form controls bound to variables, object states, object events and the object timeline. */

registerKind('checkbox', function (o, e) {
  var label = el('label', 'cf-choice', e), input = el('input', null, label);
  input.type = 'checkbox';
  input.checked = !!(o.variableName ? getVar(o.variableName) : o.checked);
  var span = el('span', null, label);
  span.textContent = plainText(o.text);
  input.onchange = function () {
    if (o.variableName) setVar(o.variableName, input.checked);
    setState(o.id, input.checked ? 'Selected' : 'Normal');
  };
});

registerKind('radio', function (o, e) {
  var label = el('label', 'cf-choice', e), input = el('input', null, label);
  input.type = 'radio';
  input.name = 'cf-' + (P.slide ? P.slide.id : '') + '-' + (o.groupName || 'group1');
  input.checked = !!o.checked;
  var span = el('span', null, label);
  span.textContent = plainText(o.text);
  input.onchange = function () {
    if (o.variableName) setVar(o.variableName, o.value != null ? o.value : plainText(o.text));
    each(doc.querySelectorAll('input[name="' + input.name + '"]'), function (other) {
      var holder = other.closest('.cf-obj');
      if (holder) setState(holder.getAttribute('data-id'), other.checked ? 'Selected' : 'Normal');
    });
  };
});

registerKind('textEntry', function (o, e) {
  var input = el(o.multiline ? 'textarea' : 'input', 'cf-entry', e);
  if (!o.multiline) input.type = 'text';
  input.placeholder = o.placeholder || '';
  input.setAttribute('aria-label', o.name || 'Text entry');
  if (o.variableName) input.value = getVar(o.variableName) || '';
  input.oninput = function () { if (o.variableName) setVar(o.variableName, input.value); trigTyped(o); };
  input.onchange = function () { fire('textEntered', function (ev) { return ev.objectId === o.id && ev.timing !== 'onInput'; }); };
  o._input = input;
});

registerKind('slider', function (o, e) {
  var input = el('input', 'cf-slider-input', e);
  input.type = 'range';
  input.min = o.minimum; input.max = o.maximum; input.step = o.step || 1;
  input.value = o.variableName && getVar(o.variableName) != null ? getVar(o.variableName) : o.value;
  input.setAttribute('aria-label', o.name || 'Slider');
  input.oninput = function () {
    if (o.variableName) setVar(o.variableName, num(input.value));
    fire('sliderChanged', function (ev) { return ev.objectId === o.id; });
  };
});

registerKind('dropdown', function (o, e) {
  var d = o.dropdown || o, sel = el('select', 'cf-dropdown-select', e), items = d.items || [];
  if (d.fontSize) sel.style.fontSize = px(d.fontSize);
  each(items, function (it) { var op = el('option', null, sel); op.textContent = it; op.value = it; });
  if (d.selected != null && d.selected >= 0) sel.selectedIndex = d.selected;
  sel.onchange = function () { if (o.variableName || d.variableName) setVar(o.variableName || d.variableName, sel.value); };
  fmtDropdown(o, d, sel);
});

registerKind('progress', function (o, e) {
  var m = o.meter || {}, bar = el('div', 'cf-progress-bar', e);
  if (m.trackColor) e.style.backgroundColor = color(m.trackColor);
  if (m.valueColor) bar.style.backgroundColor = color(m.valueColor);
  var update = function () {
    var v = o.variableName ? num(getVar(o.variableName)) : m.value != null ? num(m.value) : num(getVar('Project.Progress'));
    var max = m.maximum != null ? m.maximum - num(m.minimum) : 100;
    v -= num(m.minimum);
    bar.style.width = Math.max(0, Math.min(100, 100 * v / max)) + '%';
    fmtMeter(e, m.shape || 'bar', v / max, fmtMeterLabel(m, v + num(m.minimum), v / max), m.thickness, m.trackColor, m.valueColor);
  };
  update();
  P.varWatchers.push(update);
});

registerKind('timer', function (o, e) {
  var t = o.timer || {}, span = el('span', 'cf-timer-text', e), total = num(t.duration, 60), used = 0, from = null, iv = null;
  var up = /up/i.test(t.mode || '');
  var show = function () {
    var spent = used + (from ? (Date.now() - from) / 1000 : 0), left = Math.max(0, total - spent), v = up ? Math.floor(Math.min(total, spent) + 1e-9) : Math.ceil(left - 1e-9);
    span.textContent = fmtTime(v, t.format);
    fmtMeter(e, t.display === 'text' ? null : t.display === 'progressBar' ? 'bar' : 'ring', total > 0 ? (up ? Math.min(1, spent / total) : left / total) : 0, null,
      Math.max(4, Math.min(o.width || 100, o.height || 100) * 0.08), t.trackColor, t.valueColor);
    if (o.variableName) setVar(o.variableName, Math.round(v), true);
    if (left <= 0 && iv) { clearInterval(iv); iv = null; from = null; used = total; fire('timerEnds', function (ev) { return ev.objectId === o.id; }); }
  };
  o._timer = {
    start: function () { if (!iv) { from = Date.now(); iv = setInterval(show, 250); P.timers.push(iv); } },
    pause: function () { if (iv) { used += (Date.now() - from) / 1000; from = null; clearInterval(iv); iv = null; } },
    reset: function () { this.pause(); used = 0; show(); }
  };
  if (t.autoStart !== false) o._timer.start();
  fmtTimerRun(t, o._timer);
  show();
});

/** Changes an object's state: the state's look, text and picture replace the object's own. */
function setState(id, name, quiet) {
  var o = P.objects[id], e = P.objectEls[id];
  if (!o || !e) return;
  var prev = P.states[id], named = stateFind(o, name);
  name = named ? named.name : stateBuiltIn(name);
  if (name === 'Hidden') { e.hidden = true; P.states[id] = name; }
  else {
    var st = find(o.states, function (s) { return s.name === name; });
    if (!st && name !== 'Normal' && name !== 'Selected' && name !== 'Visited' && name !== 'Disabled' && name !== 'Hover' && name !== 'Down') return;
    P.states[id] = name;
    e.hidden = !!(st && st.props && st.props.hidden);
    e.setAttribute('data-state', name);
    e.style.cssText = e.style.cssText.replace(/(background[^;]*|border[^;]*|opacity[^;]*|box-shadow[^;]*|filter[^;]*|mask[^;]*|-webkit-box-reflect[^;]*);/g, '');
    applyLook(o, e, o);
    if (st && st.props) {
      var p = st.props;
      applyLook(o, e, p);
      if (p.x != null && !e.classList.contains('cf-node')) e.style.left = px(p.x);
      if (p.y != null && !e.classList.contains('cf-node')) e.style.top = px(p.y);
      if (p.width != null && !e.classList.contains('cf-node')) e.style.width = px(p.width);
      if (p.height != null && !e.classList.contains('cf-node')) e.style.height = px(p.height);
      if (o._path && p.fill && o.geom.closed !== false) o._path.setAttribute('fill', color(p.fill));
    } else if (o._path && o.geom.closed !== false) { o._path.setAttribute('fill', o.fill ? color(o.fill) : 'transparent'); }
    if (o._img) o._img.src = (st && st.imageUrl) || o.imageUrl || '';
    if (o._textBox) {
      var t = (st && st.text) || o.text;
      o._textBox.innerHTML = '';
      renderRich(t, o._textBox, t.talign);
    }
    if (name === 'Disabled') e.classList.add('cf-disabled'); else e.classList.remove('cf-disabled');
  }
  stateAfter(o, e, prev, name, quiet);
  if (!quiet && prev !== name) fire('stateChange', function (ev) { return trigStateFires(ev, id, prev); });
}

/** Clicks, hovers and focus of an object reach the triggers. */
function bindObjectEvents(o, e) {
  var hasState = function (n) { return !!find(o.states, function (s) { return s.name === n; }); };
  var clickable = hasTrigger(o.id, ['click', 'doubleClick', 'rightClick', 'mouseDown', 'mouseUp']);
  // Hover, Down and Selected Hover pass: the object goes back to the state it was in before them.
  var passing = function () { return P.states[o.id] === 'Hover' || P.states[o.id] === 'Down' || P.states[o.id] === 'Selected Hover'; };
  var back = 'Normal', visit = function (n) { if (!passing()) back = P.states[o.id]; setState(o.id, n); };
  var hoverOf = function (s) { var h = s === 'Normal' ? 'Hover' : s === 'Selected' ? 'Selected Hover' : null; return h && hasState(h) ? h : null; };
  if (clickable) { e.classList.add('cf-clickable'); if (!e.hasAttribute('tabindex')) e.tabIndex = 0; }
  e.addEventListener('click', function (ev) {
    if (P.states[o.id] === 'Disabled') return;
    if (clickable) ev.stopPropagation();
    var label = ev.target.closest && ev.target.closest('label');
    if (label && label.control && ev.target !== label.control) return;   // the click reaches the object again from the label's input
    if (hasState('Visited')) later(function () { setState(o.id, 'Visited'); }, 0);
    var was = passing() ? back : P.states[o.id];
    if (hasState('Selected') && o.kind !== 'checkbox' && o.kind !== 'radio') setState(o.id, was === 'Selected' ? 'Normal' : 'Selected');
    fire('click', function (t) { return t.objectId === o.id; });
  });
  e.addEventListener('dblclick', function () { fire('doubleClick', function (t) { return t.objectId === o.id; }); });
  e.addEventListener('contextmenu', function (ev) {
    if (hasTrigger(o.id, ['rightClick'])) { ev.preventDefault(); fire('rightClick', function (t) { return t.objectId === o.id; }); }
  });
  e.addEventListener('mouseenter', function () {
    if (hoverOf(P.states[o.id])) visit(hoverOf(P.states[o.id]));
    trigHoverEnter(o.id);
  });
  e.addEventListener('mouseleave', function () { if (passing()) setState(o.id, back); trigHoverLeave(o.id); });
  e.addEventListener('mousedown', function () {
    if (hasState('Down')) visit('Down');
    fire('mouseDown', function (t) { return t.objectId === o.id; });
  });
  e.addEventListener('mouseup', function () {
    if (P.states[o.id] === 'Down') setState(o.id, hoverOf(back) || back);   // the pointer is still over it
    fire('mouseUp', function (t) { return t.objectId === o.id; });
  });
  e.addEventListener('focusin', function () { fire('focusGained', function (t) { return t.objectId === o.id; }); });
  e.addEventListener('focusout', function () { fire('focusLost', function (t) { return t.objectId === o.id; }); });
  e.addEventListener('keydown', function (ev) {
    if ((ev.key === 'Enter' || ev.key === ' ') && clickable && ev.target === e) { ev.preventDefault(); e.click(); }
  });
}

/** The object's look at the start of its layer's timeline; its layer's clock (25-anim.js) plays the rest. */
function scheduleObject(o, e) {
  o._animKey = o._animPlays = o._animDone = null;
  if (o.timeline && P.objects[o.id] === o) animApply(o, e, animFrame(o, 0, num(o._layer.duration)));
}
