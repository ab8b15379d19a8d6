using System.Net;
using System.Text;

namespace NortaRo.Publish.Preview;

/// <summary>
/// A page that plays a published SCORM package without an LMS: it offers the SCORM 1.2 (<c>API</c>) and SCORM 2004
/// (<c>API_1484_11</c>) runtimes the player looks for in its parent window, keeps the values the course sets, and
/// lists every call beside the course.
/// </summary>
public static class ScormTestHarness
{
    /// <summary>The harness page's file name, written beside the package's entry page.</summary>
    public const string FileName = "scorm-test-harness.html";

    /// <summary>Writes the harness for <paramref name="entryFile"/> and returns its address.</summary>
    public static string Write(string entryFile)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(entryFile);
        var folder = Path.GetDirectoryName(Path.GetFullPath(entryFile))!;
        var path = Path.Combine(folder, FileName);
        File.WriteAllText(path, Page(Path.GetFileName(entryFile)), new UTF8Encoding(false));
        return new Uri(path).AbsoluteUri;
    }

    /// <summary>The harness page that opens <paramref name="entry"/> (relative to the page).</summary>
    public static string Page(string entry) =>
        "<!DOCTYPE html>\n<html lang=\"en\">\n<head>\n<meta charset=\"utf-8\">\n<title>SCORM test harness</title>\n" +
        "<style>body{margin:0;display:flex;height:100vh;font:13px system-ui,sans-serif}" +
        "iframe{flex:1;border:0}#log{width:340px;overflow:auto;background:#111827;color:#d1d5db;margin:0;padding:8px;white-space:pre-wrap}</style>\n" +
        "</head>\n<body>\n<iframe id=\"course\" title=\"Course\"></iframe>\n<pre id=\"log\" aria-live=\"polite\"></pre>\n<script>\n" +
        Script +
        "document.getElementById('course').src = '" + WebUtility.HtmlEncode(entry).Replace("'", "%27") + "';\n" +
        "</script>\n</body>\n</html>\n";

    private const string Script = """
        (function () {
          var data = {}, error = '0', log = document.getElementById('log');
          function note(text) { log.textContent += text + '\n'; }
          function call(name, result) { return function (a, b) {
            var r = result(a, b); note(name + '(' + (a === undefined ? '' : a) + (b === undefined ? '' : ', ' + b) + ') = ' + r); return r; }; }
          function get(k) { error = '0'; return data.hasOwnProperty(k) ? String(data[k]) : ''; }
          function set(k, v) { error = '0'; data[k] = v; return 'true'; }
          window.API = {
            LMSInitialize: call('LMSInitialize', function () { return 'true'; }),
            LMSFinish: call('LMSFinish', function () { return 'true'; }),
            LMSGetValue: call('LMSGetValue', get), LMSSetValue: call('LMSSetValue', set),
            LMSCommit: call('LMSCommit', function () { return 'true'; }),
            LMSGetLastError: function () { return error; }, LMSGetErrorString: function () { return ''; },
            LMSGetDiagnostic: function () { return ''; }
          };
          window.API_1484_11 = {
            Initialize: call('Initialize', function () { return 'true'; }),
            Terminate: call('Terminate', function () { return 'true'; }),
            GetValue: call('GetValue', get), SetValue: call('SetValue', set),
            Commit: call('Commit', function () { return 'true'; }),
            GetLastError: function () { return error; }, GetErrorString: function () { return ''; },
            GetDiagnostic: function () { return ''; }
          };
          data['cmi.core.lesson_status'] = 'not attempted';
          data['cmi.completion_status'] = 'unknown';
          data['cmi.core.student_name'] = data['cmi.learner_name'] = 'Test, Learner';
          data['cmi.core.student_id'] = data['cmi.learner_id'] = 'test-learner';
          note('SCORM test harness ready.');
        })();

        """;
}
