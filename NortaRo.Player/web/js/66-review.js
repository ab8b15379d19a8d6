/* The review package (window.CF_REVIEW from review.js): the comments made so far on each slide, a form that adds a
   reviewer's comment to the slide shown, and the comments file (review-comments.json) the author imports. */

var REVIEW = { data: null, added: [], list: null, save: null, count: null };

function reviewStoreKey() { return 'cf-review-' + (REVIEW.data.projectId || ''); }

/** The comments the reviewer has added: the file the author imports (ReviewExchange.Parse reads it back). */
function reviewFile() {
  var who = REVIEW.added.length ? REVIEW.added[REVIEW.added.length - 1].author : '';
  return JSON.stringify({ projectId: REVIEW.data.projectId || '', title: REVIEW.data.title || '', reviewer: who, comments: REVIEW.added }, null, 2);
}

function reviewRefreshSave() {
  REVIEW.save.href = 'data:application/json;charset=utf-8,' + encodeURIComponent(reviewFile());
  REVIEW.count.textContent = REVIEW.added.length + ' new';
  try { global.localStorage.setItem(reviewStoreKey(), JSON.stringify(REVIEW.added)); } catch (e) { /* storage off */ }
}

/** The review pane beside the stage, opened with the title bar's Comments button. */
function reviewBuild(top, body) {
  var box = el('aside', 'cf-review', body);
  box.setAttribute('aria-label', 'Review comments');
  box.hidden = true;
  var open = el('button', 'cf-review-toggle', top);
  open.type = 'button'; open.textContent = 'Comments'; open.setAttribute('aria-expanded', 'false');
  open.onclick = function () { box.hidden = !box.hidden; open.setAttribute('aria-expanded', box.hidden ? 'false' : 'true'); fitStage(); };
  el('h2', 'cf-panel-title', box).textContent = 'Comments';
  REVIEW.list = el('ul', 'cf-review-list', box);
  var form = el('form', 'cf-review-form', box);
  var nameLabel = el('label', null, form);
  el('span', null, nameLabel).textContent = 'Your name';
  var name = el('input', 'cf-review-author', nameLabel);
  name.type = 'text';
  try { name.value = global.localStorage.getItem('cf-review-name') || ''; } catch (e) { /* storage off */ }
  var textLabel = el('label', null, form);
  el('span', null, textLabel).textContent = 'Comment on this slide';
  var text = el('textarea', 'cf-review-text', textLabel);
  text.rows = 3;
  var add = el('button', 'cf-review-add', form);
  add.type = 'submit'; add.textContent = 'Add comment';
  form.onsubmit = function (e) {
    e.preventDefault();
    var words = text.value.trim();
    if (!words || !P.slide) return;
    var author = name.value.trim() || 'Reviewer';
    try { global.localStorage.setItem('cf-review-name', author); } catch (err) { /* storage off */ }
    REVIEW.added.push({ id: 'r' + Date.now().toString(36) + REVIEW.added.length, slideId: P.slide.id, objectId: null,
      author: author, text: words, createdUtc: new Date().toISOString() });
    text.value = '';
    reviewRefreshSave();
    reviewShow(P.slide);
  };
  var foot = el('p', 'cf-review-foot', box);
  REVIEW.save = el('a', 'cf-review-save', foot);
  REVIEW.save.textContent = 'Save comments';
  REVIEW.save.setAttribute('download', 'review-comments.json');
  REVIEW.count = el('span', 'cf-review-count', foot);
  reviewRefreshSave();
}

/** The comments on the slide shown: the earlier ones from the package, then the reviewer's own. */
function reviewShow(slide) {
  if (!REVIEW.list) return;
  REVIEW.list.innerHTML = '';
  var mine = REVIEW.added.filter(function (c) { return c.slideId === slide.id; });
  each((REVIEW.data.comments || []).filter(function (c) { return c.slideId === slide.id; }).concat(mine), function (c) {
    var li = el('li', 'cf-review-comment' + (c.resolved ? ' cf-resolved' : '') + (mine.indexOf(c) >= 0 ? ' cf-review-new' : ''), REVIEW.list);
    var who = el('p', 'cf-review-meta', li);
    who.textContent = (c.author || '') + (c.createdUtc ? ' · ' + new Date(c.createdUtc).toLocaleString() : '') + (c.resolved ? ' · resolved' : '');
    el('p', 'cf-review-words', li).textContent = c.text || '';
    each(c.replies, function (r) {
      var rp = el('p', 'cf-review-reply', li);
      rp.textContent = (r.author || '') + ': ' + (r.text || '');
    });
  });
  if (!REVIEW.list.firstChild) el('li', 'cf-panel-empty', REVIEW.list).textContent = 'No comments on this slide yet.';
}

if (global.CF_REVIEW) {
  REVIEW.data = global.CF_REVIEW;
  try { REVIEW.added = JSON.parse(global.localStorage.getItem(reviewStoreKey()) || '[]') || []; } catch (e) { REVIEW.added = []; }
  registerFrameBuild(reviewBuild);
  registerFrameSlide(reviewShow);
}
