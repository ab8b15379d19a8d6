using System.Diagnostics;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Publish;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Publishes a course as a user would and plays it in headless Chromium (Debian's chromium, which .ci/run
/// installs).</summary>
internal static class PlayerBrowser
{
    /// <summary>Publishes <paramref name="project"/> into <paramref name="dir"/>/<paramref name="target"/> with the real
    /// publisher; <paramref name="configure"/> sets further options. Returns the output folder.</summary>
    public static string Publish(Project project, string dir, PublishTarget target = PublishTarget.Web,
        Action<PublishOptions>? configure = null)
    {
        var output = Path.Combine(dir, target.ToString());
        using var store = new FileAssetStore(Path.Combine(dir, "assets-" + target));
        var options = new PublishOptions { OutputDirectory = output, Target = target };
        configure?.Invoke(options);
        new HtmlPublisher().PublishAsync(project, store, options).GetAwaiter().GetResult();
        Assert.True(File.Exists(Path.Combine(output, "index.html")));
        return output;
    }

    /// <summary>The DOM of <paramref name="file"/> after its scripts ran for <paramref name="budgetMs"/> of virtual time.</summary>
    public static string DumpDom(string file, int budgetMs = 10_000)
    {
        var start = new ProcessStartInfo("chromium")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        foreach (var arg in new[] { "--headless", "--no-sandbox", "--disable-gpu", "--allow-file-access-from-files",
                     "--autoplay-policy=no-user-gesture-required", "--virtual-time-budget=" + budgetMs, "--dump-dom",
                     file.StartsWith("http://", StringComparison.Ordinal) ? file : new Uri(file).AbsoluteUri })
            start.ArgumentList.Add(arg);
        using var chromium = Process.Start(start)!;
        chromium.ErrorDataReceived += (_, _) => { };
        chromium.BeginErrorReadLine();
        var dom = chromium.StandardOutput.ReadToEnd();
        Assert.True(chromium.WaitForExit(60_000), "Chromium did not finish.");
        return dom;
    }

    /// <summary>Plays the course in <paramref name="folder"/> inside a frame of a harness page and runs
    /// <paramref name="scenario"/> there once the course has loaded. The scenario sees <c>d()</c> (the course's
    /// document), <c>w()</c> (its window), <c>log(text)</c> and <c>after(ms, fn)</c> (a promise that runs fn after ms).
    /// <paramref name="parentScript"/> runs first in the harness page (an LMS API object, for one); <paramref name="query"/>
    /// is added to the course's address; <paramref name="server"/>, when given, is the http address the folder is served at
    /// (ES modules and fetches do not load from file addresses). Returns what the scenario logged, a line each.</summary>
    public static string Run(string folder, string scenario, string parentScript = "", string query = "",
        int width = 1280, int height = 800, int budgetMs = 10_000, string? server = null)
    {
        var page = Path.Combine(folder, "harness-" + Guid.NewGuid().ToString("N")[..8] + ".html");
        File.WriteAllText(page, $$"""
            <!DOCTYPE html><html><head><meta charset="utf-8"></head><body style="margin:0"><pre id="log"></pre>
            <script>
            {{parentScript}}
            function log(s) { document.getElementById('log').textContent += s + '\n'; }
            function after(ms, fn) { return new Promise(function (r) { setTimeout(function () { if (fn) fn(); r(); }, ms); }); }
            var frame = document.createElement('iframe');
            frame.style.width = '{{width}}px'; frame.style.height = '{{height}}px'; frame.style.border = '0';
            frame.src = 'index.html{{query}}';
            document.body.appendChild(frame);
            var d = function () { return frame.contentDocument; };
            var w = function () { return frame.contentWindow; };
            frame.onload = function () {
              after(500).then(function () {
            {{scenario}}
              }).catch(function (e) { log('error: ' + e); });
            };
            </script></body></html>
            """);
        var dom = DumpDom(server is null ? page : server + Path.GetFileName(page), budgetMs);
        var start = dom.IndexOf("<pre id=\"log\">", StringComparison.Ordinal);
        var end = dom.IndexOf("</pre>", start < 0 ? 0 : start, StringComparison.Ordinal);
        return start < 0 || end < 0 ? "" : System.Net.WebUtility.HtmlDecode(dom[(start + 14)..end]);
    }

    /// <summary>A silent mono 8 kHz WAV file of <paramref name="seconds"/>.</summary>
    public static byte[] Wav(int seconds)
    {
        var data = 8000 * 2 * seconds;
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write("RIFF"u8); w.Write(36 + data); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8); w.Write(data); w.Write(new byte[data]);
        w.Flush();
        return ms.ToArray();
    }
}
