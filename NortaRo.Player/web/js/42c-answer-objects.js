/* Answers made of slide objects: choice objects picked by clicking, text entry fields, drop-downs,
   hotspot objects and drag items that the question names as its answer objects. */

function answerObjectIds(q) {
  var map = q.answerObjects || {}, out = [];
  each(Object.keys(map), function (role) { out.push({ role: role, id: map[role] }); });
  return out;
}

/** The objects of a question's answer roles that start with prefix. */
function quizRoleIds(q, prefix) { return answerObjectIds(q).filter(function (x) { return x.role.indexOf(prefix) === 0; }); }

/** The value picked in the drop-down object of a role. */
function quizSelectOf(q, role) {
  var id = (q.answerObjects || {})[role], sel = id && P.objectEls[id] && P.objectEls[id].querySelector('select');
  return sel ? sel.value : '';
}

/** A likert grid made of radio objects (roles cell:item:scale): the scale point picked per statement, once all are. */
function quizLikertCells(q) {
  var map = {}, items = {};
  each(quizRoleIds(q, 'cell:'), function (x) {
    var parts = x.role.split(':'), input = P.objectEls[x.id] && P.objectEls[x.id].querySelector('input');
    items[parts[1]] = true;
    if (input && input.checked) map[parts[1]] = parts[2];
  });
  return Object.keys(items).every(function (k) { return map[k]; }) ? map : '';
}

registerQuizHook('objects', {
  render: function (q, body) {
    q._picked = [];
    q._pickBody = body;
    var single = !/multipleResponse|pickMany/i.test(q.questionType || '');
    later(function () {
      each(q.choices, function (c) {
        var node = c.objectId && P.objectEls[c.objectId];
        if (!node) return;
        node.classList.remove('cf-picked'); node.removeAttribute('aria-checked');
        if (node._quizPickOf === q) return;
        node._quizPickOf = q;
        node.classList.add('cf-answer-object');
        node.setAttribute('role', single ? 'radio' : 'checkbox');
        node.tabIndex = 0;
        node.addEventListener('click', function (ev) {
          var label = ev.target.closest && ev.target.closest('label');
          if ((label && label.control && ev.target !== label.control) || (q._form && q._form.classList.contains('cf-locked'))) return;
          var i = q._picked.indexOf(c.id);
          if (single) q._picked = i >= 0 && !node.querySelector('input:checked') ? [] : [c.id];
          else if (i >= 0) q._picked.splice(i, 1);
          else q._picked.push(c.id);
          each(q.choices, function (x) {
            var n = x.objectId && P.objectEls[x.objectId], on = q._picked.indexOf(x.id) >= 0;
            if (n) { n.classList.toggle('cf-picked', on); n.setAttribute('aria-checked', on ? 'true' : 'false'); }
          });
          trigChoicesChanged(q, q._pickBody, q._picked);
        });
      });
      if (q.spec && q.spec.regions) each(q.spec.regions, function (r) {
        var n = r.objectId && P.objectEls[r.objectId];
        if (n) n.addEventListener('click', function () { if (!(q._form && q._form.classList.contains('cf-locked'))) q._picked = [r.id]; });
      });
      if (q.spec && q.spec.drag && QUIZ_HOOKS.drag && !quizRoleIds(q, 'seqChoice:').length) QUIZ_HOOKS.drag.render(q, body);
    }, 0);
  },
  read: function (q) {
    if (quizRoleIds(q, 'cell:').length) return quizLikertCells(q);
    if (quizRoleIds(q, 'seqChoice:').length) return q.spec.items.map(function (it) { return quizSelectOf(q, 'seqChoice:' + it.id); });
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
    if (quizRoleIds(q, 'seqChoice:').length) { var sf = quizRatio(q.spec.items, function (it, i) { return answer[i] === it.text; }); return { correct: sf === 1, fraction: sf }; }
    if (q.spec && q.spec.drag && QUIZ_HOOKS.drag) return QUIZ_HOOKS.drag.grade(q, answer);
    if (typeof answer === 'string') {
      var accepted = q.acceptedAnswers || [];
      var norm = function (s) { s = String(s).trim(); return q.caseSensitive ? s : s.toLowerCase(); };
      if (q.spec && q.spec.value != null) return quizNumeric(q, answer);
      return accepted.some(function (a) { return norm(a) === norm(answer); });
    }
    var want = (q.choices || []).filter(function (c) { return c.correct; }).map(function (c) { return c.id; });
    if (q.choices && q.choices.length && !/multipleResponse/i.test(q.questionType || '')) return answer.length === 1 && want.indexOf(answer[0]) >= 0;
    var f = q.spec && q.spec.pairs ? quizRatio(q.spec.pairs, function (p, i) { return answer[i] === p.answer; })
      : q.spec && q.spec.regions ? quizSetFraction(q.spec.regions.filter(function (x) { return x.correct; }).map(function (x) { return x.id; }), answer)
      : quizSetFraction(want, answer);
    return { correct: f === 1, fraction: f };
  }
});
