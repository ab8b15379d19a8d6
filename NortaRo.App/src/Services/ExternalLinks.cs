using System.Diagnostics;

namespace NortaRo.App.Services;

/// Opens the browser for the handful of off-app destinations the editor links to. One place does the scheme vetting and the logging.
public static class ExternalLinks
{
    // What someone reaching for this link wants to do is report a problem; the site carries the report form.
    public const string ReportBugUrl = "https://editor-home.example/contact/";
    public const string SponsorUrl   = "https://editor-home.example/sponsor/";

    public static bool Open(string url)
    {
        // The scheme is checked rather than trusted - a browser will follow a javascript: one as readily as a web address.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            return false;
        // AbsoluteUri passes on the parsed, normalized form, not the raw string that was checked.
        return Opener(uri.AbsoluteUri);
    }

    /// How a link reaches the browser: the shell verb hands the address to the system's registered handler.
    public static bool ShellOpen(string url)
    {
        try
        {
            // The returned process is disposed at once; only the handle is released, and the
            // browser keeps running.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
            return true;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            Serilog.Log.Warning(ex, "Could not open {Url}", url);
            return false;
        }
    }

    // Settable so the check above can be tested - the shell verb itself cannot run under a test runner.
    public static Func<string, bool> Opener { get; set; } = ShellOpen;
}
