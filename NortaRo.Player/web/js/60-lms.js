/* Reporting to the LMS the package was published for (story.lms.type): none, scorm12, scorm2004, xapi, cmi5, aicc.
   Every adapter reports start, completion, score, suspend data and finish. */

function launchParams() {
  var out = {}, q = (global.location.search || '').replace(/^\?/, '');
  each(q.split('&'), function (kv) {
    if (!kv) return;
    var i = kv.indexOf('='), k = decodeURIComponent(i < 0 ? kv : kv.slice(0, i)), v = i < 0 ? '' : decodeURIComponent(kv.slice(i + 1).replace(/\+/g, ' '));
    out[k.toLowerCase()] = v;
  });
  return out;
}

/** Looks for an LMS API object on the parent frames and the opener. */
function findApi(name) {
  var w = global, tries = 0;
  while (w && tries++ < 12) {
    try { if (w[name]) return w[name]; } catch (e) { /* another origin */ }
    if (w.parent && w.parent !== w) w = w.parent; else break;
  }
  try { for (w = global.opener, tries = 0; w && tries++ < 12; w = w.parent !== w ? w.parent : null) if (w[name]) return w[name]; } catch (e) { /* closed */ }
  return null;
}

/** The status an outcome reports, as the package's reporting choice words it. */
function reportedStatus(outcome) {
  var rep = (P.story.lms && P.story.lms.reporting) || 'completedIncomplete';
  var passedWords = rep.indexOf('passed') === 0;
  if (outcome === 'failed') return /Failed$/.test(rep) ? 'failed' : 'incomplete';
  if (outcome === 'passed') return passedWords ? 'passed' : 'completed';
  return passedWords ? 'passed' : 'completed';
}

function seconds(ms) { return Math.max(0, Math.round(ms / 1000)); }

function scormTime12(ms) {
  var s = seconds(ms), h = Math.floor(s / 3600), m = Math.floor((s % 3600) / 60), r = s % 60;
  var two = function (n) { return (n < 10 ? '0' : '') + n; };
  return (h < 1000 ? (h < 10 ? '000' : h < 100 ? '00' : '0') : '') + h + ':' + two(m) + ':' + two(r);
}

function isoDuration(ms) { return 'PT' + seconds(ms) + 'S'; }

/** The shared bookkeeping: which outcome the course has reached, told to an adapter's report(). */
function lmsBase(adapter) {
  var lms = P.story.lms || {}, tracking = lms.tracking || 0, done = false;
  adapter.state = adapter.state || 'incomplete';
  adapter.slideViewed = function () {
    if (!(tracking & 1)) return;
    var counted = lms.countedSlideIds && lms.countedSlideIds.length ? lms.countedSlideIds : P.story.slides.map(function (s) { return s.id; });
    var seen = counted.filter(function (id) { return P.visited[id]; }).length;
    var need = lms.slidesViewedUnit === 'percent' ? Math.ceil(counted.length * num(lms.slidesViewedThreshold, 100) / 100) : Math.min(counted.length, num(lms.slidesViewedThreshold, counted.length));
    if (seen >= need && !done && adapter.state !== 'passed' && adapter.state !== 'failed') { done = true; adapter.report(reportedStatus('complete')); trigCourseStatus('completed'); }
  };
  adapter.result = function (score) {
    adapter.score(score);
    if (tracking & 2 || tracking === 0) adapter.report(reportedStatus(score.passed ? 'passed' : 'failed'));
  };
  adapter.complete = function (status) {
    adapter.report(status === 'failed' ? reportedStatus('failed') : status === 'passed' ? reportedStatus('passed') : reportedStatus('complete'));
  };
  var report = adapter.report;
  adapter.report = function (status) { adapter.state = status; report(status); };
  adapter.interaction = adapter.interaction || function () {};
  adapter.statement = adapter.statement || function () {};
  return adapter;
}

/** SCORM 1.2: the API object of the LMS frame. */
function scorm12() {
  var api = findApi('API');
  if (!api) { warn('No SCORM 1.2 LMS was found; progress is not reported.'); return null; }
  var get = function (k) { try { return String(api.LMSGetValue(k) || ''); } catch (e) { return ''; } };
  var set = function (k, v) { try { api.LMSSetValue(k, String(v)); } catch (e) { /* refused */ } };
  var commit = function () { try { api.LMSCommit(''); } catch (e) { /* refused */ } };
  api.LMSInitialize('');
  var interactions = 0;
  var a = {
    resumeData: function () { return get('cmi.core.entry') === 'resume' || get('cmi.suspend_data') ? get('cmi.suspend_data') : ''; },
    learnerName: function () { return get('cmi.core.student_name'); },
    learnerId: function () { return get('cmi.core.student_id'); },
    score: function (s) { set('cmi.core.score.min', 0); set('cmi.core.score.max', 100); set('cmi.core.score.raw', s.percent); commit(); },
    report: function (status) { set('cmi.core.lesson_status', status); commit(); },
    suspend: function (data, location) { set('cmi.suspend_data', data.length > 4096 ? data.slice(0, 4096) : data); set('cmi.core.lesson_location', location); commit(); },
    setValue: function (k, v) { set(k, v); commit(); },
    interaction: function (q, r) {
      var n = interactions++, p = 'cmi.interactions.' + n + '.';
      set(p + 'id', q.reportId || q.id); set(p + 'type', r.answer && Array.isArray(r.answer) ? 'choice' : 'fill-in');
      set(p + 'student_response', quizResponse(r.answer, ','));
      set(p + 'result', r.survey ? 'neutral' : r.correct ? 'correct' : 'wrong');
    },
    finish: function () { set('cmi.core.session_time', scormTime12(Date.now() - P.startedAt)); set('cmi.core.exit', a.state === 'passed' || a.state === 'completed' ? '' : 'suspend'); commit(); try { api.LMSFinish(''); } catch (e) { /* gone */ } }
  };
  if (!get('cmi.core.lesson_status') || get('cmi.core.lesson_status') === 'not attempted') { set('cmi.core.lesson_status', 'incomplete'); commit(); }
  return lmsBase(a);
}

/** SCORM 2004: API_1484_11. */
function scorm2004() {
  var api = findApi('API_1484_11');
  if (!api) { warn('No SCORM 2004 LMS was found; progress is not reported.'); return null; }
  var get = function (k) { try { return String(api.GetValue(k) || ''); } catch (e) { return ''; } };
  var set = function (k, v) { try { api.SetValue(k, String(v)); } catch (e) { /* refused */ } };
  var commit = function () { try { api.Commit(''); } catch (e) { /* refused */ } };
  api.Initialize('');
  var interactions = 0;
  var a = {
    resumeData: function () { return get('cmi.suspend_data'); },
    learnerName: function () { return get('cmi.learner_name'); },
    learnerId: function () { return get('cmi.learner_id'); },
    score: function (s) { set('cmi.score.min', 0); set('cmi.score.max', 100); set('cmi.score.raw', s.percent); set('cmi.score.scaled', Math.round(s.percent) / 100); commit(); },
    report: function (status) {
      if (status === 'passed' || status === 'failed') set('cmi.success_status', status);
      set('cmi.completion_status', status === 'incomplete' ? 'incomplete' : status === 'failed' && !/Failed$/.test(P.story.lms.reporting || '') ? 'incomplete' : 'completed');
      commit();
    },
    suspend: function (data, location) { set('cmi.suspend_data', data); set('cmi.location', location); commit(); },
    setValue: function (k, v) { set(k, v); commit(); },
    interaction: function (q, r) {
      var p = 'cmi.interactions.' + (interactions++) + '.';
      set(p + 'id', q.reportId || q.id); set(p + 'type', 'other');
      set(p + 'learner_response', quizResponse(r.answer, '[,]'));
      set(p + 'result', r.survey ? 'neutral' : r.correct ? 'correct' : 'incorrect');
    },
    finish: function () { set('cmi.session_time', isoDuration(Date.now() - P.startedAt)); set('cmi.exit', a.state === 'incomplete' ? 'suspend' : 'normal'); commit(); try { api.Terminate(''); } catch (e) { /* gone */ } }
  };
  if (get('cmi.completion_status') === 'not attempted' || !get('cmi.completion_status')) { set('cmi.completion_status', 'incomplete'); commit(); }
  return lmsBase(a);
}

/** xAPI statements to an LRS: from the launch link (endpoint, auth, actor) or the package's LRS settings. */
function xapiSender(endpoint, auth, actor, activityId, registration, category) {
  endpoint = String(endpoint || '').replace(/\/?$/, '/');
  var verb = function (id, name) { return { id: id.indexOf(':') > 0 ? id : 'http://adlnet.gov/expapi/verbs/' + id, display: { 'en-US': name || id } }; };
  var send = function (verbId, extra) {
    if (!endpoint || endpoint === '/') return;
    var st = { actor: actor, verb: verb(verbId), object: { id: activityId, objectType: 'Activity', definition: { name: { 'en-US': P.story.title || '' } } }, timestamp: new Date().toISOString() };
    if (registration || category) {
      st.context = {};
      if (registration) st.context.registration = registration;
      if (category) st.context.contextActivities = { category: [{ id: category }] };
    }
    each(Object.keys(extra || {}), function (k) { st[k] = extra[k]; });
    try {
      global.fetch(endpoint + 'statements', { method: 'POST', keepalive: true, headers: { 'Content-Type': 'application/json', 'Authorization': auth, 'X-Experience-API-Version': '1.0.3' }, body: JSON.stringify(st) })['catch'](function () {});
    } catch (e) { /* offline */ }
  };
  return { send: send, verb: verb };
}

function xapiAdapter(cmi5) {
  var lms = P.story.lms || {}, lp = launchParams(), lrs = lms.lrs || {};
  var actor = null;
  try { actor = lp.actor ? JSON.parse(lp.actor) : null; } catch (e) { actor = null; }
  if (!actor) actor = { objectType: 'Agent', name: 'Learner', account: { homePage: global.location.origin || 'urn:nortaro', name: 'anonymous' } };
  var activity = lp.activityid || lp.activity_id || lms.activityId || lrs.activityId || lms.courseId || 'urn:nortaro:' + P.story.id;
  var category = cmi5 ? 'https://w3id.org/xapi/cmi5/context/categories/cmi5' : null;
  var sender = null, queue = [];
  var ready = function (auth) {
    sender = xapiSender(lp.endpoint || lrs.endpoint, auth, actor, activity, lp.registration, category);
    each(queue, function (q) { sender.send(q[0], q[1]); });
    queue = [];
  };
  var send = function (v, extra) { if (sender) sender.send(v, extra); else queue.push([v, extra]); };
  if (cmi5 && lp.fetch) {
    try {
      global.fetch(lp.fetch, { method: 'POST' }).then(function (r) { return r.json(); })
        .then(function (j) { ready('Basic ' + j['auth-token']); })['catch'](function () { showError('The cmi5 launch token could not be fetched.'); });
    } catch (e) { showError('The cmi5 launch token could not be fetched.'); }
  } else if (!lp.actor && lrs.learner === 'askNameAndEmail') lmsAskLearner(function (who) { actor = who; ready(lp.auth || lrs.auth || ''); });
  else ready(lp.auth || lrs.auth || '');
  send(cmi5 ? 'initialized' : 'launched');
  var scoreOf = function (s) { return { score: { scaled: Math.round(s.percent) / 100, raw: s.points, min: 0, max: s.max } }; };
  var last = null;
  var a = {
    resumeData: function () { try { return global.localStorage.getItem('cf-progress-' + P.story.id) || ''; } catch (e) { return ''; } },
    learnerName: function () { return actor.name || ''; },
    learnerId: function () { return actor.mbox || (actor.account && actor.account.name) || ''; },
    score: function (s) { last = s; },
    report: function (status) {
      if (status === 'passed' || status === 'failed') send(status, { result: { success: status === 'passed', completion: true, score: last ? scoreOf(last).score : undefined } });
      else if (status === 'completed') send('completed', { result: { completion: true } });
    },
    suspend: function (data) { try { global.localStorage.setItem('cf-progress-' + P.story.id, data); } catch (e) { /* storage off */ } },
    interaction: function (q, r) {
      if (cmi5) return;
      send('answered', { object: { id: activity + '/' + (q.reportId || q.id), objectType: 'Activity', definition: { type: 'http://adlnet.gov/expapi/activities/cmi.interaction', name: { 'en-US': q.prompt || q.name || '' } } },
        result: { success: !!r.correct, response: String(quizResponse(r.answer, '[,]')) } });
    },
    statement: function (x) {
      var extra = {};
      if (x.activityId) extra.object = { id: x.activityId, objectType: 'Activity', definition: { name: { 'en-US': x.activityName || x.activityId } } };
      if (x.score || x.success != null || x.completion || x.response) extra.result = { success: x.success, completion: x.completion, response: x.response, score: x.score ? { raw: num(expand(x.score)) } : undefined };
      if (x.verbDisplay) extra.verb = { id: x.verb.indexOf(':') > 0 ? x.verb : 'http://adlnet.gov/expapi/verbs/' + x.verb, display: { 'en-US': x.verbDisplay } };
      if (x.extensions) try { (extra.result = extra.result || {}).extensions = JSON.parse(expand(x.extensions)); } catch (e) { warn('The xAPI extensions are not JSON.'); }
      send(x.verb, extra);
    },
    finish: function () { send(cmi5 ? 'terminated' : 'exited', { result: { duration: isoDuration(Date.now() - P.startedAt) } }); }
  };
  return lmsBase(a);
}

/** AICC HACP: GetParam, PutParam and ExitAU posted to the aicc_url with the session id. */
function aiccAdapter() {
  var lp = launchParams(), url = lp.aicc_url, sid = lp.aicc_sid;
  if (!url || !sid) { warn('No AICC session was given; progress is not reported.'); return null; }
  var post = function (command, data, done) {
    try {
      var xhr = new XMLHttpRequest();
      xhr.open('POST', url, !!done);
      xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
      if (done) xhr.onload = function () { done(xhr.responseText); };
      xhr.send('command=' + command + '&version=4.0&session_id=' + encodeURIComponent(sid) + '&aicc_data=' + encodeURIComponent(data || ''));
    } catch (e) { /* unreachable */ }
  };
  var status = 'incomplete', score = null, lesson = '', location = '', resume = '', name = '', id = '';
  post('GetParam', '', function (text) {
    var section = '';
    each(String(text).split(/\r?\n/), function (line) {
      var m = /^\s*\[(.+)\]\s*$/.exec(line);
      if (m) { section = m[1].toLowerCase(); return; }
      if (section === 'core_lesson') { resume += (resume ? '\n' : '') + line; return; }
      var kv = /^\s*([^=]+?)\s*=\s*(.*)$/.exec(line);
      if (!kv) return;
      var k = kv[1].toLowerCase();
      if (k === 'student_name') name = kv[2];
      if (k === 'student_id') id = kv[2];
    });
  });
  var put = function () {
    var data = '[Core]\r\nLesson_Location=' + location + '\r\nLesson_Status=' + status + '\r\nScore=' + (score == null ? '' : score) +
      '\r\nTime=' + scormTime12(Date.now() - P.startedAt) + '\r\n[Core_Lesson]\r\n' + lesson + '\r\n';
    post('PutParam', data);
  };
  var a = {
    resumeData: function () { return resume.trim(); },
    learnerName: function () { return name; },
    learnerId: function () { return id; },
    score: function (s) { score = s.percent; put(); },
    report: function (st) { status = st; put(); },
    suspend: function (data, loc) { lesson = data; location = loc; put(); },
    finish: function () { put(); post('ExitAU', ''); }
  };
  return lmsBase(a);
}

/** The adapter for the story's LMS type, started. */
function startLms() {
  var type = (P.story.lms && P.story.lms.type) || 'none';
  var a = null;
  if (type === 'scorm12') a = scorm12();
  else if (type === 'scorm2004') a = findApi('API_1484_11') || !P.story.lms.dualScorm ? scorm2004() : scorm12();
  else if (type === 'xapi' || type === 'tincan') a = xapiAdapter(false);
  else if (type === 'cmi5') a = xapiAdapter(true);
  else if (type === 'aicc') a = aiccAdapter();
  else if (P.story.lms && P.story.lms.lrs) a = xapiAdapter(false);
  P.lms = a = lmsExtend(a);
  if (a) {
    var leave = function () { if (!P.finished) { P.finished = true; saveProgress(); a.finish(); } };
    global.addEventListener('pagehide', leave);
    global.addEventListener('beforeunload', leave);
  }
  return a;
}
