/* Starting the player: NortaRoPlayer.boot() reads the story the page carries and shows its first slide. */

function boot() {
  if (P.booted) return;
  P.booted = true;
  loadFeatures(function () {
    loadStory(function (story) {
      try { start(story); } catch (e) { showError(frameLabel('loadError', 'This course could not be loaded.')); throw e; }
    });
  });
}

function start(story) {
  lmsScoScene(story);
  P.story = story;
  if (!story.slides || !story.slides.length) { showError(frameLabel('noSlides', 'This course has no slides.')); return; }
  quizExpandDraws(story);
  P.lang = null;
  P.startedAt = Date.now();
  if (story.language) doc.documentElement.lang = story.language;
  if (frameLaunch(story)) return;
  initVariables();
  buildFrame();
  var lms = startLms();
  var resume = null;
  if (!story.preview) {
    var saved = lms ? lms.resumeData() : null;
    if (!lms) try { saved = global.localStorage.getItem('cf-progress-' + story.id); } catch (e) { saved = null; }
    var mode = story.player && story.player.resume;
    if (saved && mode === 'prompt') {
      frameAskResume(function (yes) { var r = yes ? restoreProgress(saved) : null; goToSlide(r && slideIndexOf(r) >= 0 ? r : (story.startSlideId || story.slides[0].id)); });
      fitStage();
      return;
    }
    if (saved && mode !== 'never') resume = restoreProgress(saved);
  }
  var first = resume && slideIndexOf(resume) >= 0 ? resume : (story.startSlideId || story.slides[0].id);
  goToSlide(first);
  fitStage();
}

global.NortaRoPlayer = {
  boot: boot,
  _feature: featureLoaded,
  registerKind: registerKind,
  goToSlide: function (id) { goToSlide(id); },
  next: function () { next(); },
  previous: function () { previous(); },
  getVar: getVar,
  setVar: function (n, v) { setVar(n, v); },
  score: function () { return quizScore(null); },
  state: P
};

(function () {
  var me = doc && doc.currentScript;
  if (me && me.getAttribute('data-cf-boot')) {
    if (doc.readyState === 'loading') doc.addEventListener('DOMContentLoaded', boot);
    else setTimeout(boot, 0);
  }
})();
