/* Question banks: a slide with a draw becomes the questions drawn for it, by the rules of Core's QuestionDrawing
   (locked questions always in, excluded ones never, the count, shuffled or in bank order) and BankDraws (each drawn
   question is a slide "draw~n" named "draw (n)" in the draw's scene, its question marked with the bank). */

function quizShuffle(list) {
  for (var i = list.length - 1; i > 0; i--) { var j = Math.floor(Math.random() * (i + 1)), t = list[i]; list[i] = list[j]; list[j] = t; }
  return list;
}

/** The question ids one draw picks from a bank's ids. */
function quizDraw(ids, d, already) {
  var locked = d.locked || [], excluded = d.excluded || [], count = Math.max(1, num(d.count, 1));
  var chosen = ids.filter(function (id) { return locked.indexOf(id) >= 0 && excluded.indexOf(id) < 0; }).slice(0, count);
  var pool = quizShuffle(ids.filter(function (id) {
    return chosen.indexOf(id) < 0 && excluded.indexOf(id) < 0 && !(d.excludeAlreadyDrawn !== false && already.indexOf(id) >= 0);
  }));
  each(pool, function (id) { if (chosen.length < count) chosen.push(id); });
  return d.shuffle === false ? ids.filter(function (id) { return chosen.indexOf(id) >= 0; }) : quizShuffle(chosen);
}

function quizMarkBank(list, bankId) {
  each(list, function (o) { if (o.kind === 'quiz') o.bankId = bankId; if (o.children) quizMarkBank(o.children, bankId); });
}

/** One drawn slide: the bank question's own slide, or the draw slide with the question placed at the draw's spot (the
   draw slide's own Submit button submits it). A question drawn a second time gets the id quizId. */
function quizDrawnSlide(drawSlide, q, n, bankId, quizId) {
  var slide, json = JSON.stringify(q.slide || q);
  if (quizId !== q.id) json = json.split('"' + q.id + '"').join('"' + quizId + '"');
  if (q.slide) slide = JSON.parse(json);
  else {
    slide = JSON.parse(JSON.stringify(drawSlide));
    var o = JSON.parse(json), base = find(slide.layers, function (l) { return l.isBase; }) || slide.layers[0];
    o.x = num(drawSlide.draw.x, o.x); o.y = num(drawSlide.draw.y, o.y);
    o.drawnOnSlide = true;
    if (base) base.objects.push(o);
  }
  delete slide.draw;
  slide.id = drawSlide.id + '~' + (n + 1);
  slide.name = (drawSlide.name || '') + ' (' + (n + 1) + ')';
  slide.sceneId = drawSlide.sceneId;
  slide.drawOf = drawSlide.id;
  each(slide.layers, function (l) { quizMarkBank(l.objects, bankId); });
  return slide;
}

/** Replaces every draw slide of the story by the slides of its drawn questions: those picks names (draw slide id to
    question ids, as P.quizDraws keeps them for the saved progress and the other languages), or a fresh draw. A story
    drawn before is drawn again from its own slides. */
function quizExpandDraws(story, picks) {
  if (!story.banks || !story.banks.length) return;
  var src = story._undrawn = story._undrawn || { slides: story.slides, start: story.startSlideId, scenes: (story.scenes || []).map(function (sc) { return [sc.slideIds, sc.startSlideId]; }) };
  story.slides = src.slides; story.startSlideId = src.start;
  each(story.scenes, function (sc, i) { sc.slideIds = src.scenes[i][0]; sc.startSlideId = src.scenes[i][1]; });
  var out = [], drawn = {}, map = {}, used = {};
  P.quizDraws = {};
  each(story.slides, function (slide) {
    var d = slide.draw, bank = d && find(story.banks, function (b) { return b.id === d.bankId; });
    if (!bank) { out.push(slide); return; }
    var already = drawn[bank.id] = drawn[bank.id] || [], ids = bank.questions.map(function (q) { return q.id; });
    var kept = ((picks && picks[slide.id]) || []).filter(function (id) { return ids.indexOf(id) >= 0; });
    var picked = P.quizDraws[slide.id] = kept.length ? kept : quizDraw(ids, d, already);
    map[slide.id] = [];
    each(picked, function (id, n) {
      already.push(id);
      var s = quizDrawnSlide(slide, find(bank.questions, function (q) { return q.id === id; }), n, bank.id, used[id] ? id + '~' + slide.id : id);
      used[id] = true;
      map[slide.id].push(s.id);
      out.push(s);
    });
  });
  story.slides = out;
  each(story.scenes, function (sc) {
    var ids = [];
    each(sc.slideIds, function (id) { ids = ids.concat(map[id] || [id]); });
    sc.slideIds = ids;
    if (map[sc.startSlideId] && map[sc.startSlideId].length) sc.startSlideId = map[sc.startSlideId][0];
  });
  if (map[story.startSlideId] && map[story.startSlideId].length) story.startSlideId = map[story.startSlideId][0];
}
