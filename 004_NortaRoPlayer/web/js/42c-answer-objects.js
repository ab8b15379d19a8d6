/* Answers made of slide objects: choice objects picked by clicking, text entry fields, drop-downs,
   hotspot objects and drag items that the question names as its answer objects. */

function answerObjectIds(q) {
  var map = q.answerObjects || {}, out = [];
  each(Object.keys(map), function (role) { out.push({ role: role, id: map[role] }); });
  return out;
}

registerQuizHook('objects', {
  render: function (q, body) {
    q._picked = [];
    var single = !/multipleResponse|pickMany/i.test(q.questionType || '');
    later(function () {
      each(q.choices, function (c) {
        var node = c.objectId && P.objectEls[c.objectId];
        if (!node) return;
        node.classList.add('cf-answer-object');
        node.setAttribute('role', single ? 'radio' : 'checkbox');
        node.tabIndex = 0;
        node.addEventListener('click', function () {
          if (q._form && q._form.classList.contains('cf-locked')) return;
          var i = q._picked.indexOf(c.id);
          if (single) {
            each(q.choices, function (x) { if (x.objectId && P.objectEls[x.objectId]) { P.objectEls[x.objectId].classList.remove('cf-picked'); P.objectEls[x.objectId].setAttribute('aria-checked', 'false'); } });
            q._picked = i >= 0 ? [] : [c.id];
          } else if (i >= 0) q._picked.splice(i, 1);
          else q._picked.push(c.id);
          each(q.choices, function (x) {
            var n = x.objectId && P.objectEls[x.objectId];
            if (n && q._picked.indexOf(x.id) >= 0) { n.classList.add('cf-picked'); n.setAttribute('aria-checked', 'true'); }
          });
          trigChoicesChanged(q, body, q._picked);
        });
      });
      if (q.spec && q.spec.regions) each(q.spec.regions, function (r) {
        var n = r.objectId && P.objectEls[r.objectId];
        if (n) n.addEventListener('click', function () { q._picked = [r.id]; });
      });
      if (q.spec && q.spec.drag && QUIZ_HOOKS.drag) QUIZ_HOOKS.drag.render(q, body);
    }, 0);
  },
  read: function (q) {
    if (q.spec && q.spec.drag && QUIZ_HOOKS.drag) return QUIZ_HOOKS.drag.read(q);
    var inputId = q.inputObjectId || (find(answerObjectIds(q), function (x) { var o = P.objects[x.id]; return o && o.kind === 'textEntry'; }) || {}).id;
    if (inputId && P.objects[inputId] && P.objects[inputId]._input) return P.objects[inputId]._input.value;
    if (q.spec && q.spec.pairs) return q.spec.pairs.map(function (p) {
      var x = find(answerObjectIds(q), function (a) { return a.role.indexOf(p.id) >= 0 && P.objects[a.id] && P.objects[a.id].kind === 'dropdown'; });
      var sel = x && P.objectEls[x.id] && P.objectEls[x.id].querySelector('select');
      return sel ? sel.value : '';
    });
    return q._picked || [];
  },
  grade: function (q, answer) {
    if (q.spec && q.spec.drag && QUIZ_HOOKS.drag) return QUIZ_HOOKS.drag.grade(q, answer);
    if (typeof answer === 'string') {
      var accepted = q.acceptedAnswers || [];
      var norm = function (s) { s = String(s).trim(); return q.caseSensitive ? s : s.toLowerCase(); };
      if (q.spec && q.spec.value != null) return Math.abs(num(answer, NaN) - q.spec.value) <= num(q.spec.tolerance);
      return accepted.some(function (a) { return norm(a) === norm(answer); });
    }
    if (q.spec && q.spec.pairs) return q.spec.pairs.every(function (p, i) { return answer[i] === p.answer; });
    if (q.spec && q.spec.regions && answer.length) { var r = find(q.spec.regions, function (x) { return x.id === answer[0]; }); return !!(r && r.correct); }
    var want = (q.choices || []).filter(function (c) { return c.correct; }).map(function (c) { return c.id; });
    return want.length === answer.length && want.every(function (id) { return answer.indexOf(id) >= 0; });
  }
});
