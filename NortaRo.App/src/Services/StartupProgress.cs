using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Serilog;

namespace NortaRo.App.Services;

/// A named startup milestone.
/// <param name="Name">Stable identifier, e.g. <c>"window"</c> — the trace keys off this.</param>
/// <param name="Label">The text shown under the bar; what the user reads.</param>
/// <param name="Fraction">0..1, how far the bar is filled.</param>
/// <param name="SinceProcessStart">Time from OS process start.</param>
public sealed record StartupStage(string Name, string Label, double Fraction, TimeSpan SinceProcessStart);

/// <summary>
/// The startup contract the progress bar reads its label and percentage from: an ordered list of
/// named stages, each carrying a fraction and a timestamp.
/// </summary>
public static class StartupProgress
{
    /// Fired for every stage <see cref="Report"/> records.
    public static event Action<StartupStage>? StageStarted;

    /// Fired once, when <see cref="Complete"/> runs.
    public static event Action? Completed;

    /// Every stage reported so far, in order.
    public static IReadOnlyList<StartupStage> Stages => s_stages;

    /// True once <see cref="Complete"/> has run.
    public static bool IsComplete { get; private set; }

    /// When non-null, every stage and mark appends a line here; null means no file.
    public static string? TraceFile { get; set; }

    /// <summary>
    /// Has no setter and no initializer, so it is always false in the code shown.
    /// </summary>
    public static bool ExitWhenReady { get; }

    /// <summary>
    /// Measured from the OS process start, not from when this class loaded, so time spent before
    /// the first report is included.
    /// </summary>
    public static TimeSpan SinceProcessStart => DateTime.UtcNow - s_processStart;

    /// The startup stage names, in order.
    public const string Starting = "starting";
    public const string Services = "services";
    public const string Settings = "settings";
    public const string Window = "window";
    public const string Shown = "shown";
    public const string FirstFrame = "first-frame";
    public const string Project = "project";
    public const string Ready = "ready";

    /// <summary>
    /// Not synchronized: Report, Mark and Reset are expected to be called from one thread.
    /// </summary>
    private static readonly List<StartupStage> s_stages = [];
    private static readonly DateTime s_processStart = ProcessStart();

    /// Records a stage. <paramref name="fraction"/> is clamped into 0..1.
    public static StartupStage Report(string name, string label, double fraction)
    {
        // A fraction of 1.7 is stored as 1.0 and -0.2 as 0.0, so the bar never over- or
        // under-fills.
        var stage = new StartupStage(name, label, Math.Clamp(fraction, 0.0, 1.0), SinceProcessStart);
        s_stages.Add(stage);
        // Trace and log run before subscribers are raised, so the file line is written even if a
        // handler throws.
        Trace(stage);
        Log.Debug("Startup {Stage} at {Ms:0} ms", name, stage.SinceProcessStart.TotalMilliseconds);
        StageStarted?.Invoke(stage);
        return stage;
    }

    /// Records a named point in the trace and the log without adding a stage: it neither moves the
    /// bar nor raises <see cref="StageStarted"/>, and carries the most recent stage's fraction.
    public static void Mark(string name)
    {
        // Once startup has completed, later marks are ignored.
        if (IsComplete)
        {
            return;
        }

        // A mark before any stage carries 0; otherwise it repeats the last stage's fraction, e.g.
        // 0.6 after a stage at 0.6.
        var fraction = s_stages.Count > 0 ? s_stages[s_stages.Count - 1].Fraction : 0.0;
        // The name doubles as the label because a mark is never shown on the bar.
        var mark = new StartupStage(name, name, fraction, SinceProcessStart);
        Trace(mark);
        Log.Debug("Startup mark {Mark} at {Ms:0} ms", name, mark.SinceProcessStart.TotalMilliseconds);
    }

    /// Finishes the bar: the clean end of the startup.
    public static void Complete()
    {
        // Complete runs once, so Ready is recorded and Completed fires at most once per run.
        if (IsComplete)
        {
            return;
        }

        // Ready is reported before IsComplete is set; Report does not check the flag, so the final
        // stage is always recorded.
        Report(Ready, "Ready", 1.0);
        IsComplete = true;
        Completed?.Invoke();
    }

    /// Test seam: clears the stages, the subscribers and the completed flag.
    public static void Reset()
    {
        // Subscribers are dropped as well, so a test cannot receive events from an earlier test.
        s_stages.Clear();
        StageStarted = null;
        Completed = null;
        IsComplete = false;
    }

    private static void Trace(StartupStage stage)
    {
        if (TraceFile is null)
            return;

        try
        {
            // Each line is "name<TAB>ms" with one decimal and an invariant culture, e.g.
            // "window\t812.5", so the file parses the same on any locale.
            File.AppendAllText(TraceFile,
                $"{stage.Name}\t{stage.SinceProcessStart.TotalMilliseconds.ToString("0.0", CultureInfo.InvariantCulture)}{Environment.NewLine}",
                Encoding.UTF8);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A trace that cannot be written must not stop the boot: say so once and stop tracing.
            Log.Warning(ex, "Startup trace file {Path} is not writable — startup tracing disabled this run", TraceFile);
            // Clearing the path makes every later Trace return early, so the warning is logged
            // only once.
            TraceFile = null;
        }
    }

    private static DateTime ProcessStart()
    {
        try
        {
            return Process.GetCurrentProcess().StartTime.ToUniversalTime();
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception
            or NotSupportedException)
        {
            // No access to our own start time — fall back to now, which makes SinceProcessStart ~0.
            return DateTime.UtcNow;
        }
    }
}
