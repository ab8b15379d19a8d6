/* Trigger actions and conditions beyond the basic ones: a question choice's state, a list's count or item in a
   variable condition, and the eased turn that 3D model and 360° view actions animate with. */

/** The left side of a variable condition: the whole value, a list's item count, or its item at a 1-based index
   (empty when out of range). */
function trigVarLeft(c) {
  var v = getVar(c.variableName);
  if (!c.part || c.part === 'whole') return v;
  var list = Array.isArray(v) ? v : (v == null || v === '' ? [] : [v]);
  if (c.part === 'count') return list.length;
  var i = Math.floor(num(c.index == null ? 1 : operand(c.index)));
  return i >= 1 && i <= list.length ? String(list[i - 1]) : '';
}

/** changeState on one choice of a question: selected or normal picks or clears it, disabled locks it, hidden hides
   it; any state is shown as the choice's data-state. */
function trigChoiceState(a) {
  var q = P.objects[a.objectId], c = q && find(q.choices, function (x) { return x.id === a.choiceId; });
  var qe = P.objectEls[a.objectId];
  if (!c || !qe) return;
  var state = String(a.stateName || 'normal').toLowerCase(), input = null, node = c.objectId ? P.objectEls[c.objectId] : null;
  if (!node) {
    input = find(qe.querySelectorAll('input'), function (i) { return i.value === c.id; });
    node = input && input.closest('label');
  }
  if (!node) return;
  if (state === 'selected' || state === 'normal') {
    var on = state === 'selected';
    if (input) input.checked = on;
    else if (q._picked) {
      var at = q._picked.indexOf(c.id);
      if (on && at < 0) {
        if (!/multipleResponse|pickMany/i.test(q.questionType || '')) { each(q._picked, function (id) { var x = find(q.choices, function (y) { return y.id === id; }); if (x && P.objectEls[x.objectId]) P.objectEls[x.objectId].classList.remove('cf-picked'); }); q._picked = []; }
        q._picked.push(c.id);
      } else if (!on && at >= 0) q._picked.splice(at, 1);
      node.classList.toggle('cf-picked', on);
      node.setAttribute('aria-checked', on ? 'true' : 'false');
    }
  }
  if (input) input.disabled = state === 'disabled';
  node.classList.toggle('cf-disabled', state === 'disabled');
  node.hidden = state === 'hidden';
  node.setAttribute('data-state', state);
}

/** Eases `step(k)` with k from 0 to 1 over `seconds`; a newer turn of the same owner stops an older one. */
function trigTween(owner, seconds, step) {
  var ms = Math.max(0, num(seconds)) * 1000, t0 = Date.now(), me = owner._trigTween = {};
  var tick = function () {
    if (owner._trigTween !== me) return;
    var k = ms ? Math.min(1, (Date.now() - t0) / ms) : 1;
    step(k < 1 ? 0.5 - Math.cos(k * Math.PI) / 2 : 1);
    if (k < 1) later(tick, 16);
  };
  tick();
}
