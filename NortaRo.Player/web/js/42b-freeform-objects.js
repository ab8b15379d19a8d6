/* Freeform drag and drop with slide objects: the question's items and targets are objects on the slide, and an
   item released anywhere on the slide stays where it was dropped. Grading is the drag question's. */

registerQuizHook('freeform', {
  render: function (q, body) { QUIZ_HOOKS.drag.render(q, body, true); },
  read: function (q) { return QUIZ_HOOKS.drag.read(q); },
  grade: function (q, placed) { return QUIZ_HOOKS.drag.grade(q, placed); }
});
