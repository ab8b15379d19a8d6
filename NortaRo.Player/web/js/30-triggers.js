/* Triggers: events, conditions and actions, with variables, layers and the slide timeline. */

/** Every trigger of the current slide and of the lightbox's slide, with the layer it belongs to. */
function slideTriggers() {
  var out = [];
  if (P.slide) each(P.slide.layers, function (layer) { each(layer.triggers, function (t) { out.push({ t: t, layer: layer }); }); });
  if (P.lightboxSlide) each(P.lightboxSlide.layers, function (layer) { each(layer.triggers, function (t) { out.push({ t: t, layer: layer }); }); });
  return out;
}

function hasTrigger(objectId, types) {
  return !!find(slideTriggers(), function (x) { return types.indexOf(x.t.event.type) >= 0 && x.t.event.objectId === objectId; });
}

function layerShown(layer) { return layer.isBase || P.shownLayers.indexOf(layer.id) >= 0; }

/** Runs the triggers of one event type whose event matches; a trigger acts only while its layer shows. */
function fire(type, match) {
  var run = [];
  each(slideTriggers(), function (x) {
    var t = x.t;
    if (!t.event || t.event.type !== type) return;
    var enabled = P.triggerOff[t.id] === undefined ? t.enabled !== false : !P.triggerOff[t.id];
    if (!enabled || !layerShown(x.layer)) return;
    if (match && !match(t.event, x.layer)) return;
    run.push(x);
  });
  each(run, function (x) { runTrigger(x.t, x.layer); });
  return run.length;
}

function runTrigger(t, layer, before) {
  var slideBefore = P.slide;
  var actions;
  if (!t.conditions || t.conditions.length === 0 || conditionsHold(t.conditions)) actions = [t.action];
  else {
    var branch = find(t.elseIfs, function (b) { return conditionsHold(b.conditions); });
    actions = branch ? branch.actions : (t.elseActions || []);
  }
  var i = 0, step = function () {
    while (i < actions.length) {
      var a = actions[i++];
      if (a && P.slide === slideBefore) { if (before) before(a, layer); runAction(a, layer); }
      if (a && a.type === 'wait' && a.seconds > 0) { later(step, a.seconds * 1000); return; }
    }
  };
  step();
}

/** Evaluates conditions joined by and/or (and binds tighter), with open/close groups. */
function conditionsHold(list) {
  var tokens = [];
  each(list, function (c, i) {
    if (i > 0) tokens.push(c.logic === 'or' ? 'or' : 'and');
    for (var o = 0; o < (c.open || 0); o++) tokens.push('(');
    tokens.push(condition(c));
    for (var k = 0; k < (c.close || 0); k++) tokens.push(')');
  });
  var pos = 0;
  var expr = function () {
    var v = term();
    while (tokens[pos] === 'or') { pos++; var r = term(); v = v || r; }
    return v;
  };
  var term = function () {
    var v = factor();
    while (tokens[pos] === 'and') { pos++; var r = factor(); v = v && r; }
    return v;
  };
  var factor = function () {
    var tk = tokens[pos++];
    if (tk === '(') { var v = expr(); if (tokens[pos] === ')') pos++; return v; }
    return !!tk;
  };
  return expr();
}

function operand(op) {
  if (!op) return null;
  if (op.randomMin != null) return Math.round(op.randomMin + Math.random() * (op.randomMax - op.randomMin));
  if (op['var'] != null) return getVar(op['var']);
  if (op.expr != null) return evalExpr(op.expr);
  return op.value;
}

/** A small arithmetic expression over numbers and variable names. */
function evalExpr(text) {
  var src = String(text).replace(/%([^%\s]+)%|([A-Za-z_][\w.]*)/g, function (all, pct, name) {
    var v = getVar(pct || name);
    return typeof v === 'number' ? String(v) : JSON.stringify(v == null ? '' : v);
  });
  if (!/^[\d\s.+\-*\/()%"'\w,]*$/.test(src)) return 0;
  try { return Function('"use strict";return (' + src + ');')(); } catch (e) { return 0; }
}

function condition(c) {
  var r = false;
  switch (c.type) {
    case 'variable': r = compare(trigVarLeft(c), c.operator, operand(c.value), operand(c.value2), c.matchCase); break;
    case 'objectState': r = String(P.states[c.objectId] || 'Normal').toLowerCase() === String(c.stateName).toLowerCase(); break;
    case 'slideVisited': r = !!P.visited[c.slideId]; break;
    case 'sceneVisited': r = !!P.visitedScenes[c.sceneId]; break;
    case 'attempts': var res = c.objectId ? P.quiz.results[c.objectId] || {} : { attempts: P.quiz.attempts }; r = compare(res.attempts || 0, c.operator, c.count); break;
    case 'breakpoint': r = currentBreakpoint() === c.breakpoint; break;
    case 'timeOnSlide': r = compare((Date.now() - P.slideStartedAt) / 1000, c.operator, c.seconds); break;
  }
  return c.negate ? !r : r;
}

function compare(a, op, b, b2, matchCase) {
  var bothNum = typeof a === 'number' || typeof b === 'number';
  if (typeof a === 'boolean' || typeof b === 'boolean') { a = a === true || a === 'true'; b = b === true || b === 'true'; bothNum = false; }
  var A = a, B = b;
  if (bothNum) { A = num(a); B = num(b); }
  else if (!matchCase && typeof a === 'string' && typeof b === 'string') { A = a.toLowerCase(); B = b.toLowerCase(); }
  switch (op) {
    case 'equal': case 'equals': return A === B || (Array.isArray(A) && JSON.stringify(A) === JSON.stringify(B));
    case 'notEqual': return A !== B;
    case 'lessThan': case 'less': return A < B;
    case 'lessOrEqual': return A <= B;
    case 'greaterThan': case 'greater': return A > B;
    case 'greaterOrEqual': return A >= B;
    case 'contains': return String(A).indexOf(String(B)) >= 0 || (Array.isArray(a) && a.indexOf(b) >= 0);
    case 'notContains': return String(A).indexOf(String(B)) < 0;
    case 'between': return num(a) >= num(b) && num(a) <= num(b2);
    case 'notBetween': return !(num(a) >= num(b) && num(a) <= num(b2));
    case 'isEmpty': return a == null || a === '' || (Array.isArray(a) && !a.length);
    case 'isNotEmpty': return !(a == null || a === '' || (Array.isArray(a) && !a.length));
  }
  return A === B;
}

function currentBreakpoint() {
  var r = (P.story && P.story.responsive) || {}, w = global.innerWidth, h = global.innerHeight;
  if (r.shortLandscapeMax && w > h && h < r.shortLandscapeMax) return 'mobile';
  return w >= (r.desktopMin || 1024) ? 'desktop' : w >= (r.tabletMin || 600) ? 'tablet' : 'mobile';
}

/** Carries out one trigger action. */
function runAction(a, layer) {
  switch (a.type) {
    case 'jumpToSlide': goToSlide(a.slideId); break;
    case 'jumpToScene': var sc = find(P.story.scenes, function (s) { return s.id === a.sceneId; }); if (sc) goToSlide(sc.startSlideId); break;
    case 'nextSlide': next(); break;
    case 'previousSlide': previous(); break;
    case 'showLayer': showLayer(a.layerId); break;
    case 'hideLayer': hideLayer(a.layerId || (layer && !layer.isBase ? layer.id : null)); break;
    case 'changeState': if (a.choiceId) trigChoiceState(a); else setState(a.objectId, a.stateName); break;
    case 'adjustVariable': adjustVariable(a); break;
    case 'resetVariables': resetVariables(a.variableName); break;
    case 'playMedia': var m1 = mediaOf(a.objectId); if (m1) { var pr = m1.play(); if (pr && pr.catch) pr.catch(function () {}); } break;
    case 'pauseMedia': var m2 = mediaOf(a.objectId); if (m2) m2.pause(); break;
    case 'stopMedia': var m3 = mediaOf(a.objectId); if (m3) { m3.pause(); m3.currentTime = 0; trigMediaOwn(m3, true); } break;
    case 'seekMedia': timingSeek(a); break;
    case 'adjustMedia': var m5 = mediaOf(a.objectId); if (m5) { if (a.volume != null) m5.volume = a.volume; if (a.speed) m5.playbackRate = a.speed; if (a.adjust === 'mute') m5.muted = true; if (a.adjust === 'unmute') m5.muted = false; if (a.adjust === 'toggleMute') m5.muted = !m5.muted; trigMediaOwn(m5, false); } break;
    case 'lightboxSlide': lightbox(a.slideId); break;
    case 'closeLightbox': closeLightbox(); break;
    case 'submitInteraction': case 'gradeQuestion': submitQuestions(a.objectId, a.type === 'gradeQuestion' && !a.feedback); break;
    case 'resetQuestion': resetQuestion(a.objectId); break;
    case 'jumpToUrl': if (a.url) { if (a.newWindow) global.open(a.url, '_blank'); else global.location.href = a.url; } break;
    case 'executeJavaScript': try { Function(a.script).call(global); } catch (e) { showError('Script: ' + e.message); } break;
    case 'setFocus': var f = P.objectEls[a.objectId]; if (f) { if (!f.hasAttribute('tabindex')) f.tabIndex = -1; f.focus(); } break;
    case 'retryQuiz': retryQuiz(a); break;
    case 'reviewQuiz': reviewQuiz(a); break;
    case 'restartCourse': restartCourse(); break;
    case 'exitCourse': exitCourse(); break;
    case 'submitResults': submitResults(a.resultSlideId); break;
    case 'printSlide': global.print(); break;
    case 'printResults': case 'printCertificate': quizPrint(a); break;
    case 'wait': break;
    case 'setLanguage': setLanguage(a.language); break;
    case 'completeCourse': if (P.lms) P.lms.complete(a.status || 'completed'); trigCourseStatus(a.status || 'completed'); break;
    case 'sendEmail': global.location.href = 'mailto:' + encodeURIComponent(a.to || '') + '?subject=' + encodeURIComponent(expand(a.subject || '')) + '&body=' + encodeURIComponent(expand(a.body || '')); break;
    case 'showTooltip': var te = P.objectEls[a.objectId]; if (te) { te.classList.add('cf-tip-shown'); later(function () { te.classList.remove('cf-tip-shown'); }, a.duration || 2000); } break;
    case 'highlightObject': var he = P.objectEls[a.objectId]; if (he) { he.style.outline = '3px solid ' + (color(a.color) || '#f59e0b'); later(function () { he.style.outline = ''; }, a.duration || 2000); } break;
    case 'copyToClipboard': if (global.navigator.clipboard) global.navigator.clipboard.writeText(expand(a.text || '')); break;
    case 'xapiStatement': if (P.lms && P.lms.statement) P.lms.statement(a); break;
    case 'lmsSetValue': lmsSetField(a); break;
    case 'toggleTrigger': P.triggerOff[a.triggerId] = a.op === 'disable' ? true : a.op === 'enable' ? false : !P.triggerOff[a.triggerId]; break;
    case 'playerPanel': framePanelAction(a); break;
    case 'playerButton': frameButtonAction(a); break;
    case 'controlTimer': var tm = P.objects[a.objectId] && P.objects[a.objectId]._timer; if (tm) { if (a.op === 'pause' || a.op === 'stop') tm.pause(); else if (a.op === 'reset' || a.op === 'restart') { tm.reset(); if (a.op === 'restart') tm.start(); } else tm.start(); } break;
    default: runFeatureAction(a, layer); break;
  }
}

/** Actions a feature part handles (3D models, panoramas, ...). */
var ACTIONS = {};

function registerAction(type, run) { ACTIONS[type] = run; }

function runFeatureAction(a, layer) { if (ACTIONS[a.type]) ACTIONS[a.type](a, layer); }

function adjustVariable(a) {
  var name = a.variableName, cur = getVar(name), v = operand(a.value), type = varType(name);
  var out = cur;
  switch (a.operation) {
    case 'assign': out = v; break;
    case 'add': out = type === 'text' ? String(cur == null ? '' : cur) + (v == null ? '' : v) : Array.isArray(cur) ? cur.concat([v]) : num(cur) + num(v); break;
    case 'subtract': out = num(cur) - num(v); break;
    case 'multiply': out = num(cur) * num(v); break;
    case 'divide': out = num(v) === 0 ? num(cur) : num(cur) / num(v); break;
    case 'toggle': out = !(cur === true || cur === 'true'); break;
    case 'remove': out = (cur || []).filter(function (x) { return x !== v; }); break;
    case 'removeAt': out = (cur || []).slice(); out.splice(num(operand(a.index)) - 1, 1); break;
    case 'setAt': out = (cur || []).slice(); out[num(operand(a.index)) - 1] = v; break;
    case 'clear': out = type === 'list' ? [] : type === 'number' ? 0 : ''; break;
    case 'shuffle': out = (cur || []).slice().sort(function () { return Math.random() - 0.5; }); break;
  }
  setVar(name, out);
}

/** The story's variables at their starting values. */
function initVariables() {
  each(P.story.variables, function (v) {
    var value = v.value;
    if (v.randomMin != null) value = Math.round(v.randomMin + Math.random() * (v.randomMax - v.randomMin));
    P.vars[v.name] = { name: v.name, type: v.type, value: value, initial: value, access: v.access, persist: v.persist !== false, emptyIfZero: !!v.emptyIfZero };
  });
}

function resetVariables(name) {
  each(Object.keys(P.vars), function (k) { if (!name || k === name) P.vars[k].value = P.vars[k].initial; });
  refreshTexts();
}

/** Starts a layer's timeline: its objects' timing, its timeline-start and time triggers, and the end. */
function startLayer(layer) {
  var resumed = animStartLayer(layer);
  var key = function (ev) { return !ev.targetId || ev.targetId === layer.id || (layer.isBase && ev.targetId === animSlideOf(layer).id); };
  fire('timelineStarts', function (ev, owner) { return ev.targetId ? key(ev) : owner === layer; });
  if (resumed) return;
  each(slideTriggers(), function (x) {
    if (x.layer === layer && x.t.event.type === 'timeReached') animAt(layer, x.t.event.time || 0, function () { if (layerShown(layer)) runTrigger(x.t, layer); });
    if (x.layer === layer && x.t.event.type === 'repeatTimer') {
      var n = 0, iv = setInterval(function () {
        if (x.t.event.repeat && ++n > x.t.event.repeat) { clearInterval(iv); return; }
        if (layerShown(layer)) runTrigger(x.t, layer);
      }, (x.t.event.interval || 1) * 1000);
      P.timers.push(iv);
    }
  });
  var slide = P.slide;
  animAt(layer, layer.duration || 0, function () {
    if (P.slide !== slide) return;
    fire('timelineEnds', function (ev, owner) { return ev.targetId ? key(ev) : owner === layer; });
    if (layer.isBase && animSlideOf(layer) === slide && slide.advance === 'automatically' && P.shownLayers.length === 0) next();
    if (!layer.isBase && layer.hideAtEnd) hideLayer(layer.id);
  });
}

function showLayer(id) {
  var layer = find(P.slide.layers.concat(P.lightboxSlide ? P.lightboxSlide.layers : []), function (l) { return l.id === id; });
  if (!layer || layer.isBase) return;
  if (layer.hideOtherLayers) each(P.shownLayers.slice(), function (other) { if (other !== id) hideLayer(other); });
  var le = P.layerEls[id];
  if (P.shownLayers.indexOf(id) < 0) P.shownLayers.push(id);
  le.hidden = false;
  var base = le.parentNode.querySelector('.cf-base');
  if (base) { base.classList.toggle('cf-base-hidden', !!layer.hideBaseObjects); base.classList.toggle('cf-base-blocked', !!layer.preventBaseClicks); }
  fire('layerVisibility', function (ev) { return (!ev.layerId || ev.layerId === id) && ev.shown !== false; });
  startLayer(layer);
}

function hideLayer(id) {
  if (!id) return;
  var i = P.shownLayers.indexOf(id);
  if (i < 0) return;
  P.shownLayers.splice(i, 1);
  P.layerEls[id].hidden = true;
  var base = P.layerEls[id].parentNode.querySelector('.cf-base');
  if (base && P.shownLayers.length === 0) { base.classList.remove('cf-base-hidden'); base.classList.remove('cf-base-blocked'); }
  fire('layerVisibility', function (ev) { return (!ev.layerId || ev.layerId === id) && ev.shown === false; });
}
