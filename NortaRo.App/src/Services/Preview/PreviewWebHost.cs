using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using NortaRo.App.Services.Graphics;
using Microsoft.Web.WebView2.Core;

namespace NortaRo.App.Services.Preview;

/// <summary>
/// Shared WebView2 infrastructure for the in-app Preview and the standalone LMS dialog.
///
/// One environment, one <c>UserDataFolder</c> and one optional hidden warm-up controller
/// are shared by every preview host, so each open pays mainly for navigation.
///
/// The environment options depend on the GPU preference (<see cref="GraphicsAcceleration"/>);
/// toggling it uses a different profile folder because the folder name encodes it.
/// </summary>
public static class PreviewWebHost
{
    /// <summary>
    /// Cached environment task; a faulted or canceled task is replaced on the next call rather than
    /// returned.
    /// </summary>
    private static Task<CoreWebView2Environment> s_environment;
    /// <summary>
    /// The browser arguments the cached environment was created with, compared against the current
    /// GPU preference to detect a change.
    /// </summary>
    private static string s_arguments;
    /// <summary>
    /// Hidden controller task; null means no warm-up has started or the last one failed or its
    /// browser process exited.
    /// </summary>
    private static Task<CoreWebView2Controller> s_warm;
    /// <summary>
    /// Set once the environment variable disables warm-up; WarmUpAsync then returns immediately for
    /// the rest of the process.
    /// </summary>
    private static bool s_disabled;

    /// <summary>Dedicated profile folder, one per GPU preference.</summary>
    public static string UserDataFolder(bool gpu)
    {
        // The folder name encodes the GPU preference, so environments with different arguments
        // never share one profile folder.
        return System.IO.Path.Combine(App.DataDirectory, gpu ? "WebView2" : "WebView2-nogpu");
    }

    /// <summary>True once an environment exists for the CURRENT GPU preference.</summary>
    public static bool HasEnvironment =>
        s_environment is { IsCompletedSuccessfully: true } && s_arguments == CurrentArguments;

    /// <summary>
    /// A completed task with a null result does not count as warm.
    /// </summary>
    public static bool IsWarm => s_warm is { IsCompletedSuccessfully: true } w && w.Result is not null;

    private static string CurrentArguments =>
        GraphicsAcceleration.BrowserArguments(GraphicsAcceleration.Enabled);

    /// <summary>
    /// Creates (or returns the cached) shared environment. A failed attempt is not cached, so
    /// a later open can retry. The GPU arguments are baked into the environment: changing the
    /// preference discards the cached environment AND any hidden controller created from it.
    /// </summary>
    public static Task<CoreWebView2Environment> GetEnvironmentAsync()
    {
        // Read once so the comparison and the stored value below come from the same preference.
        string arguments = CurrentArguments;
        Task<CoreWebView2Environment> existing = s_environment;
        // A task still running is reused too, so concurrent callers share one CreateAsync.
        if (existing is not null && !existing.IsFaulted && !existing.IsCanceled &&
            s_arguments == arguments)
        {
            return existing;
        }

        // Only a real preference change closes the controller; the first call and a retry after a
        // fault keep it.
        if (s_arguments is not null && s_arguments != arguments)
        {
            CloseWarm();  // warmed from the previous environment
        }

        // Stored before CreateAsync so a second caller in the same turn sees matching arguments
        // and reuses the new task.
        s_arguments = arguments;
        var options = new CoreWebView2EnvironmentOptions { AdditionalBrowserArguments = arguments };
        return s_environment = CoreWebView2Environment.CreateAsync(
            null, UserDataFolder(GraphicsAcceleration.Enabled), options);
    }

    /// <summary>
    /// Creates the environment and a hidden controller so the edge runtime starts
    /// before the user asks for a preview. Disabled via NORTARO_PREVIEW_WARMUP=0
    /// (see <see cref="WarmUpWhenIdle"/>). This never throws at the host - a failed warm-up
    /// simply leaves the usual first-use cost.
    /// </summary>
    public static async Task WarmUpAsync(Window owner)
    {
        if (s_disabled)
        {
            return;
        }

        try
        {
            CoreWebView2Environment env = await GetEnvironmentAsync();
            Task<CoreWebView2Controller> existing = s_warm;
            if (existing is { IsFaulted: false, IsCanceled: false })
            {
                // Waits on an in-flight warm-up started by another caller instead of creating a
                // second controller.
                await s_warm;
                return;
            }

            nint hwnd = new WindowInteropHelper(owner).Handle;
            // The owner has no window handle yet before it is shown; skip rather than fail,
            // leaving s_warm unset so a later call can try again.
            if (hwnd == IntPtr.Zero)
            {
                return;
            }

            s_warm = CreateWarmAsync(env, hwnd);  // synchronous latch first, so a second
            await s_warm;                         // caller waits here instead of racing
        }
        catch (Exception ex) when (ex is Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException
            or InvalidOperationException or System.Runtime.InteropServices.COMException
            or UnauthorizedAccessException or ArgumentException or System.IO.IOException)
        {
            Serilog.Log.Debug(ex, "Preview warm-up skipped");
            // Clearing the task lets the next warm-up attempt start fresh instead of awaiting a
            // faulted one.
            s_warm = null;
        }
    }

    private static async Task<CoreWebView2Controller> CreateWarmAsync(CoreWebView2Environment env, nint hwnd)
    {
        CoreWebView2Controller ctrl = await env.CreateCoreWebView2ControllerAsync(hwnd);
        // Kept hidden and 1x1 so the controller starts the browser process without drawing into
        // the owner window.
        ctrl.IsVisible = false;
        ctrl.Bounds = new System.Drawing.Rectangle(0, 0, 1, 1);
        ctrl.CoreWebView2.ProcessFailed += (_, e) =>
        {
            // Only the browser process exiting invalidates the environment; renderer or other
            // failures leave it in place.
            if (e.ProcessFailedKind != CoreWebView2ProcessFailedKind.BrowserProcessExited)
            {
                return;
            }

            // Hidden controller: an unexpected edge exit must force a clean
            // re-create on the next open or warm-up instead of reusing a dead host.
            Serilog.Log.Information("Preview browser process exited; the next Preview starts a new one");
            // Clearing both caches makes the next GetEnvironmentAsync create a new environment and
            // the next warm-up a new controller.
            s_environment = null;
            s_warm = null;
        };
        return ctrl;
    }

    /// <summary>
    /// Closes the hidden warm-up controller. Call on application exit: a controller that
    /// is never closed leaves its edge process running, which then holds the WebView2
    /// profile folder. Reads a completed result directly instead of awaiting the task.
    /// </summary>
    public static void CloseWarm()
    {
        // A running or faulted task is only dropped, not awaited, so this stays synchronous and
        // safe to call from Closed.
        if (s_warm is { IsCompletedSuccessfully: true } w && w.Result is { } ctrl)
        {
            // A detached host can already be gone; there is nothing left to close.
            try
            {
                ctrl.Close();
            }
            catch (InvalidOperationException)
            {
            }
        }

        s_warm = null;
    }

    /// <summary>
    /// Warms the shared runtime after the given delay once the application is idle, on the UI
    /// thread, optionally following with a caller step. The warm-up controller is closed
    /// when the owner window closes.
    /// </summary>
    public static void WarmUpWhenIdle(Window owner, TimeSpan delay, Func<Task> then = null)
    {
        // Only the exact value "0" disables warm-up; any other value, or none, leaves it on.
        if (Environment.GetEnvironmentVariable("NORTARO_PREVIEW_WARMUP") == "0")
        {
            s_disabled = true;
            return;
        }

        var timer = new System.Windows.Threading.DispatcherTimer(
            System.Windows.Threading.DispatcherPriority.ApplicationIdle, owner.Dispatcher)
        { Interval = delay };
        timer.Tick += async (_, _) =>
        {
            // Stopped first so a slow warm-up cannot be re-entered by a second tick.
            timer.Stop();
            await WarmUpAsync(owner);
            if (then is not null)
            {
                await then();
            }
        };
        timer.Start();
        // Closing the owner also stops a timer that has not fired yet, so warm-up never runs after
        // the window is gone.
        owner.Closed += (_, _) => { timer.Stop(); CloseWarm(); };
    }
}
