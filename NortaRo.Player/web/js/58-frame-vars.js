/* The frame's built-in variables (Core's BuiltInVariables): the scene's visits and time, the player's settings (full
   screen, volumes, mute, the learner's display options, caption text size), the quiz time left, the learner's status and
   the date's names. The writable ones set by a trigger change the player's setting; whoever changes a setting (a
   trigger or the learner), texts showing it are drawn again and its change triggers fire. */

var FRAME_VARS = ['Player.FullScreen', 'Player.BackgroundAudioVolume', 'Player.HighContrast', 'Player.TextSize', 'Player.TextSpacing',
  'Player.StopAnimations', 'Player.ZoomToFit', 'Player.Volume', 'Player.Muted'];

/** The learner's display options (64-frame-options.js), loaded once from where the Display panel keeps them. */
function frameVarDisplay() {
  if (!P.frameDisplay) { try { P.frameDisplay = JSON.parse(global.localStorage.getItem('cf-display') || '{}') || {}; } catch (e) { P.frameDisplay = {}; } }
  return P.frameDisplay;
}

/** A frame built-in's value, or undefined for a name that is not one. */
function frameVarValue(name) {
  var d = P.frameDisplay || {}, pl = (P.story && P.story.player) || {}, sc = sceneOf(P.slide), now = new Date();
  var lang = P.lang || (P.story && P.story.language) || undefined;
  switch (name) {
    case 'Scene.SlidesVisited': return sc ? sc.slideIds.filter(function (id) { return P.visited[id]; }).length : 0;
    case 'Scene.Progress': return sc && sc.slideIds.length ? Math.round(100 * frameVarValue('Scene.SlidesVisited') / sc.slideIds.length) : 0;
    case 'Scene.ElapsedTime': return P.frameSceneAt ? Math.round((Date.now() - P.frameSceneAt) / 1000) : 0;
    case 'Player.FullScreen': return !!doc.fullscreenElement;
    case 'Player.BackgroundAudioVolume': return P.frameAudioLevel != null ? P.frameAudioLevel : P.story && P.story.backgroundAudio && P.story.backgroundAudio.volume != null ? num(P.story.backgroundAudio.volume) : 0;
    case 'Player.LanguageIsRTL': return !!(P.story && P.story.dir === 'rtl');
    case 'Player.HighContrast': return d.scheme === 'hc';
    case 'Player.TextSize': return Math.round((frameCcPrefs().size || 1) * 100);
    case 'Player.TextSpacing': return !!d.spacing;
    case 'Player.StopAnimations': return !!d.still;
    case 'Player.JumpTarget': return '';
    case 'Player.ZoomToFit': return pl.playerSize !== 'optimalSize' && d.fit !== false;
    case 'Player.PlaybackSpeed': return 1;
    case 'Player.Volume': return P.frameVolume == null ? 1 : P.frameVolume;
    case 'Player.Muted': return !!P.frameMuted;
    case 'Player.DisplayCaptions': return !frameCcPrefs().off;
    case 'Quiz.TimeLeft': return P.quizTimeLeft == null ? 0 : Math.max(0, Math.ceil(P.quizTimeLeft));
    case 'Learner.Status': return P.lms ? P.lms.state : TRIG.course || 'incomplete';
    case 'DateTime.Weekday': return now.getDay() || 7;
    case 'DateTime.MonthName': try { return now.toLocaleDateString(lang, { month: 'long' }); } catch (e) { return now.toLocaleDateString(undefined, { month: 'long' }); }
    case 'DateTime.DayName': try { return now.toLocaleDateString(lang, { weekday: 'long' }); } catch (e) { return now.toLocaleDateString(undefined, { weekday: 'long' }); }
  }
  return undefined;
}

/** A trigger sets a writable frame built-in: the player's setting changes. False for a name that is not one. */
function frameVarSet(name, value) {
  var on = value === true || value === 'true' || value === 1, n = num(value), d;
  var level = function (x) { return Math.max(0, Math.min(1, isFinite(x) ? x : 1)); };
  switch (name) {
    case 'Player.FullScreen': framePanelAction({ panel: 'fullScreen', op: on ? 'open' : 'close' }); break;
    case 'Player.HighContrast': d = frameVarDisplay(); d.scheme = on ? 'hc' : d.scheme === 'hc' ? '' : d.scheme; break;
    case 'Player.TextSpacing': frameVarDisplay().spacing = on; break;
    case 'Player.StopAnimations': frameVarDisplay().still = on; break;
    case 'Player.ZoomToFit': frameVarDisplay().fit = on; break;
    case 'Player.TextSize': frameCcPrefs().size = n > 0 && n !== 100 ? n / 100 : 0; frameCcSave(); if (P.frameCcRule) frameCcStyle(); break;
    case 'Player.Volume': P.frameVolume = level(n); frameApplyVolume(); break;
    case 'Player.BackgroundAudioVolume': P.frameAudioLevel = level(n); frameAudioVolume(); break;
    case 'Player.Muted': P.frameMuted = on; frameApplyVolume(); break;
    case 'Player.PlaybackSpeed': return true;
    case 'Player.DisplayCaptions': frameCcSet(value === true || value === 'true'); return true;
    default: return false;
  }
  if (P.frameDisplay) {
    try { global.localStorage.setItem('cf-display', JSON.stringify(P.frameDisplay)); } catch (e) { /* storage off */ }
    if (P.root) frameApplyDisplay();
  }
  frameVarControls();
  frameVarCheck();
  return true;
}

/** The frame's controls show the settings as they now are. */
function frameVarControls() {
  if (!P.root) return;
  var d = P.frameDisplay || {}, q = function (s) { return P.root.querySelector(s); };
  if (q('.cf-display-scheme')) q('.cf-display-scheme').value = d.scheme || '';
  each(P.root.querySelectorAll('.cf-panel-display input[data-cf-key]'), function (c) {
    var k = c.getAttribute('data-cf-key');
    if (d[k] != null) c.checked = !!d[k];
  });
  if (q('.cf-volume')) q('.cf-volume').value = String(frameVarValue('Player.Volume'));
  if (q('.cf-caption-size')) q('.cf-caption-size').value = String(frameCcPrefs().size || 1);
}

/** After a setting changed: the texts that show a changed frame built-in are drawn again and its change triggers fire. */
function frameVarCheck() {
  var last = P.frameVarLast || {}, changed = [];
  P.frameVarLast = {};
  each(FRAME_VARS, function (n) {
    var v = P.frameVarLast[n] = frameVarValue(n);
    if (Object.prototype.hasOwnProperty.call(last, n) && last[n] !== v) changed.push(n);
  });
  if (changed.length) varsChanged(changed);
}

registerFrameBuild(function () {
  P.frameVarLast = null;
  frameVarCheck();
  if (!P.frameVarListening) { P.frameVarListening = true; doc.addEventListener('fullscreenchange', frameVarCheck); }
});

registerFrameSlide(function (slide) {
  if (slide.sceneId !== P.frameScene) { P.frameScene = slide.sceneId; P.frameSceneAt = Date.now(); }
});
