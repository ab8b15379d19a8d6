/* Core state and small helpers every other part uses. Top-level names are the core's bindings;
   feature modules receive the ones they use through CORE_EXPORTS. */

var FEATURE_FILES = {};
var CORE_EXPORTS = null;
var KINDS = {};
var FEATURES_LOADED = {};
var P = {
  story: null, stories: {}, lang: null, root: null, stage: null, viewport: null,
  slideIndex: -1, slide: null, slideEl: null, layerEls: {}, shownLayers: [], objects: {}, objectEls: {},
  vars: {}, visited: {}, visitedScenes: {}, states: {}, timers: [], varWatchers: [], history: [],
  quiz: { results: {}, attempts: 0, startedAt: 0, submitted: false }, lms: null, startedAt: 0, slideStartedAt: 0,
  navEnabled: { next: true, previous: true }, triggerOff: {}, lightbox: null, partsLoading: {}
};
var doc = global.document;

/** Creates an element with an optional class, appended to an optional parent. */
function el(tag, cls, parent) {
  var e = doc.createElement(tag);
  if (cls) e.className = cls;
  if (parent) parent.appendChild(e);
  return e;
}

function px(n) { return (+n || 0) + 'px'; }

function num(v, d) { var n = parseFloat(v); return isNaN(n) ? (d === undefined ? 0 : d) : n; }

function each(list, fn) { if (list) for (var i = 0; i < list.length; i++) fn(list[i], i); }

function find(list, fn) { if (list) for (var i = 0; i < list.length; i++) if (fn(list[i])) return list[i]; return null; }

/** Runs fn after ms; while the seekbar replays a slide from a point (P.seekOffset), that much sooner. */
function later(fn, ms) { var t = setTimeout(fn, Math.max(0, (ms || 0) - (P.seekOffset || 0))); P.timers.push(t); return t; }

function clearTimers() { each(P.timers, function (t) { clearTimeout(t); clearInterval(t); }); P.timers = []; }

/** Registers the renderer of an object kind; feature parts call it when they load. */
function registerKind(kind, render) { KINDS[kind] = render; }

var DECORATORS = [];

/** Registers a function that adds to any object after its kind drew it (chroma key, sign language, ...). */
function registerDecorator(fn) { DECORATORS.push(fn); }

var QUIZ_HOOKS = {};

/** Registers how a question mode (answer objects, drag and drop) is drawn, read and graded. */
function registerQuizHook(mode, hook) { QUIZ_HOOKS[mode] = hook; }

/** A theme colour reference ("@accent1", "@accent1/lighter80") resolved through the story's theme; other values pass
    through. */
function color(value) {
  if (value == null) return null;
  var v = String(value);
  if (v.charAt(0) === '@' && P.story && P.story.theme) {
    var ops = v.slice(1).split('/'), name = ops.shift(), t = P.story.theme;
    if (ops.length) return themeTransform(name, ops);
    return (t.colors && t.colors[name]) || (t.roles && t.roles[name]) || 'var(--cf-color-' + name.toLowerCase() + ')';
  }
  return v;
}

/** A theme colour with its transforms (lighter80, darker25, a50, lumMod(0.75), lumOff(0.2), lum(m,o), satMod(1.2),
    tint(40), shade(60), alpha(50)) applied by Core's rule (ThemeColorMath), starting from the colour the page's theme
    gives the role (its --cf-color-* variable), so that a theme variant or the dark scheme changes it too. */
function themeTransform(name, ops) {
  var t = P.story.theme, base = global.getComputedStyle(P.slideEl || doc.documentElement).getPropertyValue('--cf-color-' + name.toLowerCase()).trim()
    || (t.colors && t.colors[name]) || (t.roles && t.roles[name]) || '';
  var c = hexRgba(base);
  if (!c) return base || null;
  each(ops, function (op) {
    var o = /^([a-z]+)\(?([-\d.,\s]*)\)?$/i.exec(op.trim()) || [], a = String(o[2]).split(',').map(Number), p = Math.min(100, Math.max(0, a[0])) / 100;
    switch ((o[1] || '').toLowerCase()) {
      case 'lighter': c = hslScale(hslScale(c, 2, 1 - p, 0), 2, 1, p); break;
      case 'darker': c = hslScale(c, 2, 1 - p, 0); break;
      case 'lummod': c = hslScale(c, 2, a[0], 0); break;
      case 'lumoff': c = hslScale(c, 2, 1, a[0]); break;
      case 'lum': c = hslScale(hslScale(c, 2, a[0], 0), 2, 1, a[1]); break;
      case 'satmod': c = hslScale(c, 1, a[0], 0); break;
      case 'tint': case 'shade':
        var to = o[1].toLowerCase() === 'tint' ? 255 : 0;
        c = [0, 1, 2].map(function (j) { return Math.round(c[j] + (to - c[j]) * (1 - p)); }).concat(c[3]); break;
      case 'a': case 'alpha': c[3] = Math.round(c[3] * p); break;
    }
  });
  return '#' + c.slice(0, c[3] === 255 ? 3 : 4).map(function (v) { return (v < 16 ? '0' : '') + v.toString(16).toUpperCase(); }).join('');
}

/** A "#rgb", "#rrggbb" or "#rrggbbaa" colour (Core's hex forms) as [r, g, b, a], 0-255; null for any other value. */
function hexRgba(value) {
  var m = /^#([0-9a-f]{3}|[0-9a-f]{6}|[0-9a-f]{8})$/i.exec(String(value || '').trim()), c = [];
  if (!m) return null;
  var hex = m[1].length === 3 ? m[1].replace(/./g, '$&$&') : m[1];
  for (var i = 0; i < 8; i += 2) c.push(i < hex.length ? parseInt(hex.substr(i, 2), 16) : 255);
  return c;
}

/** An [r, g, b, a] colour with its HSL saturation (k 1) or lightness (k 2) times f plus d, clamped to 0..1, through
    HSL and back as Core's ColorMath does. */
function hslScale(c, k, f, d) {
  if (f === 1 && !d) return c;
  var r = c[0] / 255, g = c[1] / 255, b = c[2] / 255, max = Math.max(r, g, b), min = Math.min(r, g, b), dd = max - min;
  var l = (max + min) / 2, hh = dd <= 0 ? 0 : (max === r ? (g - b) / dd % 6 : max === g ? (b - r) / dd + 2 : (r - g) / dd + 4) * 60;
  var hsl = [hh < 0 ? hh + 360 : hh, dd <= 0 ? 0 : dd / (1 - Math.abs(2 * l - 1)), l];
  hsl[k] = Math.min(1, Math.max(0, hsl[k] * f + d));
  var h = (hsl[0] % 360 + 360) % 360, s = hsl[1], L = hsl[2], v = L + s * Math.min(L, 1 - L), ch = v * (v <= 0 ? 0 : 2 * (1 - L / v));
  var x = ch * (1 - Math.abs(h / 60 % 2 - 1)), rgb = [[ch, x, 0], [x, ch, 0], [0, ch, x], [0, x, ch], [x, 0, ch]][Math.floor(h / 60)] || [ch, 0, x];
  return rgb.map(function (u) {
    var n = (u + (v - ch)) * 255, q = Math.round(n);
    return Math.min(255, Math.max(0, q - n === 0.5 && q % 2 ? q - 1 : q));   // halves to even, as .NET's Math.Round
  }).concat(c[3]);
}

/** A story fill as CSS background declarations: colours, linear/radial gradients and pictures. */
function applyFill(style, fill) {
  if (!fill) return;
  var f = String(fill), m;
  if ((m = /^(linear|radial)\((.*)\)$/i.exec(f))) {
    var parts = m[2].split(','), radial = m[1].toLowerCase() === 'radial', angle = 180, stops = [];
    if (!radial) angle = num(parts.shift(), 180);
    each(parts, function (p) {
      var bits = p.trim().split(/\s+/);
      stops.push(fmtStopColor(bits) + (bits[1] ? ' ' + num(bits[1]) + '%' : ''));
    });
    style.backgroundImage = radial ? 'radial-gradient(' + stops.join(',') + ')' : 'linear-gradient(' + angle + 'deg,' + stops.join(',') + ')';
  } else if ((m = /^picture\(([^,]*),\s*(tile|stretch)/i.exec(f))) {
    style.backgroundImage = 'url("' + decodeURIComponent(m[1]) + '")';
    style.backgroundSize = m[2] === 'tile' ? 'auto' : '100% 100%';
    style.backgroundRepeat = m[2] === 'tile' ? 'repeat' : 'no-repeat';
    fmtPictureFill(style, f);
  } else {
    style.backgroundColor = color(f);
  }
}

/** The value of a variable, built-in ones included. */
function getVar(name) {
  if (Object.prototype.hasOwnProperty.call(P.vars, name)) return P.vars[name].value;
  return builtIn(name);
}

function varType(name) { return P.vars[name] ? P.vars[name].type : (typeof builtIn(name) === 'number' ? 'number' : 'text'); }

/** Sets a variable and tells everything that shows or watches it. */
function setVar(name, value, quiet) {
  var v = P.vars[name];
  if (!v && frameVarSet(name, value)) return;
  if (!v) v = P.vars[name] = { name: name, type: typeof value === 'number' ? 'number' : typeof value === 'boolean' ? 'trueFalse' : 'text', value: value };
  if (v.access === 'readOnly' && !quiet) return;
  if (v.type === 'number') value = num(value);
  else if (v.type === 'trueFalse') value = value === true || value === 'true' || value === 1;
  else if (v.type === 'list') value = Array.isArray(value) ? value : (value == null || value === '' ? [] : [value]);
  else value = value == null ? '' : String(value);
  var changed = JSON.stringify(v.value) !== JSON.stringify(value);
  v.value = value;
  if (changed && !quiet) {
    varsChanged([name]);
    saveProgress();
  }
}

/** Variables that changed: the texts showing them are drawn again, the watchers hear it and their change triggers fire. */
function varsChanged(names) {
  refreshTexts();
  each(P.varWatchers, function (w) { w(); });
  each(names, function (n) { fire('variableChange', function (e) { return e.variableName === n; }); });
}

/** Built-in variables the player computes. */
function builtIn(name) {
  var s = P.story, slide = P.slide, q = quizScore(null);
  var slides = s ? s.slides : [];
  var now = new Date();
  switch (name) {
    case 'Project.Title': return s ? s.title : '';
    case 'Project.SlideNumber': case 'Menu.SlideNumber': return P.slideIndex + 1;
    case 'Project.TotalSlides': case 'Menu.TotalSlides': return slides.length;
    case 'Project.SlidesVisited': return Object.keys(P.visited).length;
    case 'Project.Progress': return slides.length ? Math.round(100 * Object.keys(P.visited).length / slides.length) : 0;
    case 'Project.ElapsedTime': return Math.round((Date.now() - P.startedAt) / 1000);
    case 'Slide.Title': return slide ? slide.name : '';
    case 'Slide.Elapsed': return Math.round((Date.now() - P.slideStartedAt) / 1000);
    case 'Scene.Title': var sc = sceneOf(slide); return sc ? sc.name : '';
    case 'Scene.SlideNumber': var sc2 = sceneOf(slide); return sc2 ? sc2.slideIds.indexOf(slide.id) + 1 : 0;
    case 'Scene.TotalSlides': var sc3 = sceneOf(slide); return sc3 ? sc3.slideIds.length : 0;
    case 'Quiz.ScorePoints': case 'Learner.Score': return q.points;
    case 'Quiz.ScoreMax': return q.max;
    case 'Quiz.ScorePercent': return q.percent;
    case 'Quiz.PassPercent': return q.pass;
    case 'Quiz.Passed': return q.passed;
    case 'Quiz.Attempts': return P.quiz.attempts;
    case 'Quiz.QuestionsAnswered': return q.answered;
    case 'Quiz.QuestionsCorrect': return q.correct;
    case 'Quiz.TimedOut': return !!P.quiz.timedOut;
    case 'Quiz.TimeUsed': return P.quiz.startedAt ? Math.round((Date.now() - P.quiz.startedAt) / 1000) : 0;
    case 'Learner.Name': return P.lms && P.lms.learnerName ? P.lms.learnerName() : '';
    case 'Learner.Id': return P.lms && P.lms.learnerId ? P.lms.learnerId() : '';
    case 'Player.LanguageCode': return P.lang || (s && s.language) || 'en';
    case 'DateTime.Date': return now.toLocaleDateString();
    case 'DateTime.Time': return now.toLocaleTimeString();
    case 'DateTime.Year': return now.getFullYear();
    case 'DateTime.Month': return now.getMonth() + 1;
    case 'DateTime.Day': return now.getDate();
    case 'DateTime.Hour': return now.getHours();
    case 'DateTime.Minute': return now.getMinutes();
  }
  var fv = frameVarValue(name);
  if (fv !== undefined) return fv;
  if (/^Results\.[^.]+\.(Bank|Tag)\./.test(name)) return quizRowVar(name);
  var m = /^Results\.([^.]+)\.(\w+)$/.exec(name);
  if (m && s && s.quiz && s.quiz.results) {
    var entry = find(s.quiz.results, function (r) { return r.key === m[1]; });
    if (entry) {
      var r = quizScore(entry);
      var map = { ScorePoints: r.points, ScoreMax: r.max, ScorePercent: r.percent, PassPercent: r.pass, Passed: r.passed,
        QuestionsAnswered: r.answered, QuestionsCorrect: r.correct, Attempts: P.quiz.attempts, TimeUsed: builtIn('Quiz.TimeUsed'), TimedOut: !!(P.quiz.timedOut || (P.quiz.timedOutOf || {})[entry.slideId]) };
      return map[m[2]];
    }
  }
  var b = /^Bank\.([^.]+)\.(\w+)$/.exec(name);
  var ids = b && s ? (s.banks || []).filter(function (k) { return k.key === b[1]; }).map(function (k) { return k.id; }) : [];
  if (ids.length) {
    var bs = quizScore({ calc: 'banks', banks: ids });
    return { ScorePoints: bs.points, ScoreMax: bs.max, ScorePercent: bs.percent, QuestionsAnswered: bs.answered, QuestionsCorrect: bs.correct }[b[2]];
  }
  return undefined;
}

/** Expands the %Name% references in a text. */
function expand(text) {
  return String(text == null ? '' : text).replace(/%([^%\s]+)%/g, function (all, ref) {
    var name = ref.split(':')[0];
    var v = getVar(name);
    if (v === undefined) return all;
    if (typeof v === 'number') return v === 0 && P.vars[name] && P.vars[name].emptyIfZero ? '' : String(Math.round(v * 100) / 100);
    if (Array.isArray(v)) return v.join(', ');
    return String(v);
  });
}

function sceneOf(slide) {
  if (!slide || !P.story) return null;
  return find(P.story.scenes, function (s) { return s.id === slide.sceneId; });
}

/** Loads a script file, calling back when it has run (or failed). */
function loadScript(src, done) {
  var s = el('script');
  s.src = src;
  s.onload = function () { done && done(true); };
  s.onerror = function () { done && done(false); };
  doc.head.appendChild(s);
}

/** Notes a problem the learner need not see (no LMS found, say) on the console only. */
function warn(message) {
  if (global.console) global.console.warn('NortaRo player: ' + message);
}

function showError(message) {
  var box = doc.getElementById('cf-errors');
  if (box) { box.hidden = false; box.textContent += message + '\n'; }
  if (global.console) global.console.error('NortaRo player: ' + message);
}
