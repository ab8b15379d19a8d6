/* Finding the story: inline (single file), story.js data scripts with one part per slide, or story.json. */

/** Reads the story the page carries, then calls done(story). Each language variant is kept by its code. */
function loadStory(done) {
  var inline = doc.getElementById('cf-story');
  if (inline) {
    var story = JSON.parse(inline.textContent);
    each(doc.querySelectorAll('script[id^="cf-story-"]'), function (s) {
      P.stories[s.id.slice('cf-story-'.length)] = JSON.parse(s.textContent);
    });
    done(story);
    return;
  }
  var parts = global.CF_PARTS;
  if (parts && parts['story.js']) {
    var root = parts['story.js'];
    completeParts(root, null, function () { done(root); });
    return;
  }
  fetchJson('story.json', function (json) {
    if (json) done(json);
    else showError(frameLabel('loadError', frameLoadErrorText()));
  });
}

/** Loads one language's story (story.CODE.js beside the page, or its inline copy). */
function loadLanguage(code, done) {
  if (P.stories[code]) { done(P.stories[code]); return; }
  var key = 'story.' + code.replace(/[^A-Za-z0-9-]/g, '') + '.js';
  var have = function () {
    var s = global.CF_PARTS && global.CF_PARTS[key];
    if (!s) { fetchJson(key.replace(/\.js$/, '.json'), function (json) { if (json) P.stories[code] = json; done(json); }); return; }
    completeParts(s, code, function () { P.stories[code] = s; done(s); });
  };
  if (global.CF_PARTS && global.CF_PARTS[key]) have();
  else loadScript(key, have);
}

/** Puts each slide's part (layers and events) back on the slide, loading the part scripts not yet on the page. */
function completeParts(story, code, done) {
  var pending = 0, finished = false;
  var finish = function () { if (!finished && pending === 0) { finished = true; done(); } };
  each(story.slides, function (slide) {
    if (!slide.part || slide.layers) return;
    var attach = function () {
      var data = global.CF_PARTS && global.CF_PARTS[slide.part];
      if (data) { slide.layers = data.layers; slide.events = data.events; }
      else { slide.layers = []; slide.unavailable = true; showError(((story.labels && story.labels.pageUnavailable) || 'This page is not available.') + ' (' + slide.part + ')'); }
    };
    if (global.CF_PARTS && global.CF_PARTS[slide.part]) { attach(); return; }
    pending++;
    loadScript(slide.part + (slide.partHash ? '?v=' + slide.partHash : ''), function () { attach(); pending--; finish(); });
  });
  finish();
}

function fetchJson(url, done) {
  try {
    var xhr = new XMLHttpRequest();
    xhr.open('GET', url, true);
    xhr.onload = function () {
      var json = null;
      try { if (xhr.status === 200 || xhr.status === 0) json = JSON.parse(xhr.responseText); } catch (e) { json = null; }
      done(json);
    };
    xhr.onerror = function () { done(null); };
    xhr.send();
  } catch (e) { done(null); }
}

/** Loads the feature modules a split player names, then calls done. */
function loadFeatures(done) {
  var ids = Object.keys(FEATURE_FILES), left = ids.length;
  if (!left) { done(); return; }
  each(ids, function (id) {
    if (FEATURES_LOADED[id]) { if (--left === 0) done(); return; }
    loadScript(FEATURE_FILES[id], function (ok) {
      if (!ok) showError('The player part ' + FEATURE_FILES[id] + ' could not be loaded.');
      if (--left === 0) done();
    });
  });
}

/** Called by a feature module script: runs its body with the core bindings it imports. */
function featureLoaded(id, body) {
  FEATURES_LOADED[id] = true;
  body(CORE_EXPORTS ? CORE_EXPORTS() : {});
}

/** Every object of a slide, nested children included, by id. */
function indexObjects(slide) {
  var map = {};
  var walk = function (list, layer) {
    each(list, function (o) { map[o.id] = o; o._layer = layer; if (o.children) walk(o.children, layer); });
  };
  each(slide.layers, function (layer) { walk(layer.objects, layer); });
  return map;
}

function slideById(id) { return find(P.story.slides, function (s) { return s.id === id; }); }

function slideIndexOf(id) {
  for (var i = 0; i < P.story.slides.length; i++) if (P.story.slides[i].id === id || P.story.slides[i].drawOf === id) return i;
  return -1;
}
