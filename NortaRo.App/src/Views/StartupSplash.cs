using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using Serilog;

namespace NortaRo.App.Views;

/// <summary>
/// The startup splash, shown before any document loads and while the shell builds behind
/// it. Fadeout begins once the main window has rendered.
///
/// Progress is fed through <see cref="Report"/>, which takes the stage name and a 0..1
/// fraction. Fractions are clamped to never decrease, so a late report can't make the bar
/// jump backwards.
/// </summary>
public static class StartupSplash
{
    /// <summary>
    /// Hard ceiling on how long the splash may stay up. If the app wedges before the main
    /// window renders there is little worse than a splash covering the only window; after
    /// this it closes itself and the app carries on.
    /// </summary>
    public static readonly TimeSpan MaxLifetime = TimeSpan.FromSeconds(90);

    /// <summary>True while the splash window exists on its own UI thread.</summary>
    public static bool IsOpen
    {
        // The thread counts as open only while alive; once it has run past its finally block, this
        // is false.
        get { lock (Gate) return s_thread is { IsAlive: true }; }
    }

    /// <summary>
    /// Every stage name reported so far, in the order it was reported.
    /// </summary>
    public static IReadOnlyList<string> Stages
    {
        // A copy, so callers can enumerate it while Report keeps adding under the lock.
        get { lock (Gate) return s_stages.ToList(); }
    }

    /// <summary>
    /// The thread running the splash window — so its own dispatcher can be waited on, or
    /// checked for having gone away, without reaching into private state.
    /// </summary>
    public static Thread? Thread
    {
        get { lock (Gate) return s_thread; }
    }

    /// <summary>
    /// Set to skip the splash for one launch.
    /// </summary>
    public static bool IsDisabled
        => Environment.GetEnvironmentVariable("NORTARO_NO_SPLASH") is "1" or "true";

    /// <summary>
    /// Shows the splash on its own STA thread, on a fresh message pump.
    ///
    /// A fresh thread rather than Dispatcher.Run on the UI thread: Run must not be called
    /// there, and a window owned by the process's Application object belongs to that
    /// dispatcher for its whole life — closing it would end the only message loop. This
    /// window is owned by its own dispatcher and is shut down with it.
    /// </summary>
    public static void Show()
    {
        if (IsDisabled)
            return;

        lock (Gate)
        {
            // Only one splash at a time; a Show while the thread is still alive is ignored.
            if (s_thread is { IsAlive: true })
                return;

            // Resets every field a previous run left behind, including the close flag, so a new
            // splash is not closed at once.
            s_stages.Clear();
            s_stage = "Starting…";
            s_fraction = 0;
            s_closeRequested = false;

            // Background, so a splash thread still pumping does not keep the process alive once
            // the app exits.
            var thread = new Thread(RunSplashThread)
            {
                Name = "NortaRo splash",
                IsBackground = true,
            };
            // WPF windows need an STA thread, and the apartment can only be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            s_thread = thread;
            thread.Start();
        }
    }

    /// <summary>
    /// Reports a stage and 0..1 fraction. Safe from any thread; a no-op on screen while the
    /// splash isn't up.
    /// </summary>
    public static void Report(string stage, double fraction)
    {
        Dispatcher? dispatcher;
        lock (Gate)
        {
            s_stage = stage;
            // Clamped into 0..1 and never below the last value. For example, 0.6 then 0.4 stays
            // 0.6, and 1.5 becomes 1.
            s_fraction = Math.Max(s_fraction, Math.Clamp(fraction, 0, 1));
            s_stages.Add(stage);
            dispatcher = s_dispatcher;
        }

        // The log shows the fraction as reported, not the clamped one.
        Log.Debug("Startup: {Stage} ({Fraction:P0})", stage, fraction);
        // No dispatcher before the window is published or after teardown. The state is still
        // stored, and the window picks it up from Snapshot when it first shows.
        dispatcher?.BeginInvoke(() => s_window?.Show(Snapshot()));
    }

    /// <summary>
    /// Fades the splash out and tears it down. The fade runs on the splash's own thread, so
    /// calling this from the shell's UI thread never blocks it. Safe when the splash isn't
    /// up, and safe to call more than once.
    /// </summary>
    public static void Close()
    {
        Dispatcher? dispatcher;
        lock (Gate)
        {
            dispatcher = s_dispatcher;
            // Set even when there is no dispatcher yet, so a thread still building the window sees
            // it and returns without showing.
            s_closeRequested = true;
        }

        // Shutting the dispatcher down ends Dispatcher.Run, which lets the thread exit and clear
        // its state.
        dispatcher?.BeginInvoke(() =>
        {
            if (s_window is { } window)
                window.FadeOutAndClose(() => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal));
            else
                Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        });
    }

    /// <summary>
    /// Closes the splash once a window has painted — the handoff onto the shell's first
    /// real frame. Bounded by a ceiling so a wedged render can't trap the user behind it.
    /// Returns immediately when no splash is up.
    /// </summary>
    public static async System.Threading.Tasks.Task CloseWhenRenderedAsync(Window main)
    {
        // Nothing to hand off when no splash thread is alive.
        if (!IsOpen)
            return;

        // Fills the ring to 1 so the splash does not fade out part-way.
        Report("Ready", 1);

        var rendered = new System.Threading.Tasks.TaskCompletionSource();

        void OnRendered(object? sender, EventArgs e) => rendered.TrySetResult();
        main.ContentRendered += OnRendered;
        try
        {
            // A hidden window may never raise ContentRendered, so the wait is skipped for it.
            // Otherwise the wait is capped at 10 seconds.
            if (main.IsVisible)
                await System.Threading.Tasks.Task.WhenAny(rendered.Task, System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(10)));

            // One more pass through the queue so the frame behind the splash is complete.
            await main.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ContextIdle);
        }
        finally
        {
            // Unhooked on every path so the window does not keep this handler.
            main.ContentRendered -= OnRendered;
        }

        Close();
    }

    private static (string Stage, double Fraction) Snapshot()
    {
        lock (Gate)
            return (s_stage, s_fraction);
    }

    private static void RunSplashThread()
    {
        try
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            // Continuations on this thread return to the splash dispatcher instead of the thread
            // pool.
            System.Threading.SynchronizationContext.SetSynchronizationContext(
                new DispatcherSynchronizationContext(dispatcher));

            var window = new SplashWindow(ReadDarkTheme(), Version());
            lock (Gate)
            {
                // A close that arrived while the window was being built must win over
                // showing it — there is nothing to close otherwise, and the thread would
                // sit in its message pump until the lifetime ceiling.
                if (s_closeRequested)
                    return;

                s_dispatcher = dispatcher;
                s_window = window;
            }

            // Applies any reports that came in before the dispatcher was published.
            window.Show(Snapshot());
            window.Show();

            // A wedged render must not leave the user behind the splash with no way out.
            var watchdog = new DispatcherTimer(DispatcherPriority.Background, dispatcher) { Interval = MaxLifetime };
            // Stopped first so the ceiling fires once. It takes the same Close path as a normal
            // handoff.
            watchdog.Tick += (_, _) => { watchdog.Stop(); Close(); };
            watchdog.Start();

            // Blocks until a shutdown is begun by Close.
            Dispatcher.Run();
        }
        catch (Exception ex)
        {
            // The splash is cosmetic — if it can't come up, the app still must.
            Log.Warning(ex, "Startup splash failed");
        }
        finally
        {
            lock (Gate)
            {
                // Cleared so later Report and Close calls find no dispatcher and do nothing on
                // screen.
                s_dispatcher = null;
                s_window = null;
            }
        }
    }

    /// <summary>
    /// The saved theme straight off disk, since settings load later on the shell's UI thread
    /// and the splash needs the colour before that.
    /// </summary>
    public static bool ReadDarkTheme(string? path = null)
    {
        try
        {
            // Reads the same settings file the shell later loads.
            path ??= System.IO.Path.Combine(App.DataDirectory, "settings.json");

            // No settings yet means the light theme.
            if (!System.IO.File.Exists(path))
                return false;

            using var doc = JsonDocument.Parse(System.IO.File.ReadAllBytes(path));
            // Only a JSON true counts as dark. A string "true", 1 or a missing key all give light.
            return doc.RootElement.TryGetProperty("DarkTheme", out var value)
                   && value.ValueKind == JsonValueKind.True;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// The version line, "Version " and the version with any build metadata after "+" left
    /// off; empty when there is no version.
    /// </summary>
    public static string Version()
    {
        var assembly = Assembly.GetEntryAssembly() ?? typeof(StartupSplash).Assembly;
        // The informational version first, then the assembly version cut to three parts, for
        // example 1.4.2.
        var raw = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                      ?.InformationalVersion
                  ?? assembly.GetName().Version?.ToString(3)
                  ?? "";

        // Build metadata after "+" is left off.
        var plus = raw.IndexOf('+');
        // "2.1.0+abc" becomes "2.1.0"; with no "+" the whole string is kept.
        var core = plus >= 0 ? raw[..plus] : raw;
        return core.Length == 0 ? "" : "Version " + core;
    }

    private static Dispatcher? s_dispatcher;
    private static SplashWindow? s_window;
    private static Thread? s_thread;
    private static double s_fraction;
    private static bool s_closeRequested;

    private static readonly object Gate = new();
    private static readonly List<string> s_stages = [];
    private static string s_stage = "Starting…";
}

/// <summary>
/// The splash content itself: frameless, theme-aware, centred. Builds its own brushes
/// rather than reaching into the app's theme resources, so it can open with no shell.
/// </summary>
public sealed class SplashWindow : Window
{
    public const double CardWidth = 500;
    public const double CardHeight = 326;

    private readonly System.Windows.Threading.DispatcherTimer _creep;
    private double _target;

    public SplashWindow(bool dark, string version)
    {
        IsDark = dark;
        Title = "NortaRo";
        WindowStyle = WindowStyle.None;
        // A transparent window must have WindowStyle.None, and both must be set before the window
        // is shown.
        AllowsTransparency = true;
        Background = System.Windows.Media.Brushes.Transparent;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        Topmost = true;
        // Not activated, so the splash does not take focus from whatever the user is in.
        ShowActivated = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // The window wraps the fixed-size card plus its 24 margin, which leaves room for the
        // shadow.
        SizeToContent = SizeToContent.WidthAndHeight;
        UseLayoutRounding = true;
        System.Windows.Media.TextOptions.SetTextFormattingMode(this, System.Windows.Media.TextFormattingMode.Display);

        var onLight = Solid(dark ? "#E5E7EB" : "#1F2937");
        var secondary = Solid(dark ? "#9CA3AF" : "#6B7280");
        var accent = Solid(dark ? "#4F86F7" : "#0F6CBD");
        var track = Solid(dark ? "#3A3A3A" : "#E1E1E1");

        var indicator = new NortaRo.Wpf.Controls.BusyIndicator
        {
            Width = 116,
            Height = 116,
            IsIndeterminate = false,
            ArcBrush = accent,
            TrackBrush = track,
            RingThickness = 7,
            LogoBackground = Solid(dark ? "#2C2E33" : "#FFFFFF"),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        };
        Indicator = indicator;

        var title = new System.Windows.Controls.TextBlock
        {
            Text = "NortaRo",
            FontSize = 28,
            FontWeight = FontWeights.SemiBold,
            Foreground = onLight,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new Thickness(0, 16, 0, 0)
        };

        var tagline = new System.Windows.Controls.TextBlock
        {
            Text = "Responsive e-learning authoring",
            FontSize = 13,
            Foreground = secondary,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0)
        };

        // The credit line's heart, drawn in #E0245E.
        var heart = new System.Windows.Shapes.Path
        {
            Data = HeartGeometry,
            Fill = Solid("#E0245E"),
            Width = 12,
            Height = 11,
            Stretch = System.Windows.Media.Stretch.Uniform,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(4, 1, 4, 0),
        };
        Heart = heart;

        var creditLine = new System.Windows.Controls.StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new Thickness(0, 12, 0, 0),
            Children =
            {
                new System.Windows.Controls.TextBlock
                {
                    Text = "Designed and developed with",
                    FontSize = 12,
                    Foreground = secondary,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                },
                heart,
                new System.Windows.Controls.TextBlock
                {
                    Text = "by Sam Rivers",
                    FontSize = 12,
                    Foreground = secondary,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                },
            },
        };
        CreditLine = creditLine;

        var stageText = new System.Windows.Controls.TextBlock
        {
            FontSize = 12,
            Foreground = secondary,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = System.Windows.VerticalAlignment.Bottom
        };
        StageText = stageText;

        var versionText = new System.Windows.Controls.TextBlock
        {
            Text = version,
            FontSize = 12,
            Foreground = secondary,
            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
            Margin = new Thickness(12, 0, 0, 0)
        };
        VersionText = versionText;

        // Stage on the left, version right-aligned, so a long stage name trims instead of
        // being clipped at a fixed split.
        var footer = new System.Windows.Controls.DockPanel { LastChildFill = true, Margin = new Thickness(0) };
        // The docked child must be added before the filling one; the last child takes the
        // remaining width.
        System.Windows.Controls.DockPanel.SetDock(versionText, System.Windows.Controls.Dock.Right);
        footer.Children.Add(versionText);
        footer.Children.Add(stageText);

        var rootGrid = new System.Windows.Controls.Grid { Margin = new Thickness(28, 30, 22, 16) };
        rootGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
        rootGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var center = new System.Windows.Controls.StackPanel
        {
            Children = { indicator, title, tagline, creditLine }
        };
        rootGrid.Children.Add(center);

        System.Windows.Controls.Grid.SetRow(footer, 1);
        rootGrid.Children.Add(footer);

        // A soft vertical gradient, frozen like the other brushes.
        var cardFill = new System.Windows.Media.LinearGradientBrush(
            C(dark ? "#26282E" : "#FFFFFF"),
            C(dark ? "#1B1C1F" : "#EEF3FB"),
            new System.Windows.Point(0, 0), new System.Windows.Point(0, 1));
        cardFill.Freeze();

        var card = new System.Windows.Controls.Border
        {
            Width = CardWidth,
            Height = CardHeight,
            CornerRadius = new CornerRadius(14),
            Background = cardFill,
            BorderBrush = Solid(dark ? "#3A3D44" : "#D7DBE2"),
            BorderThickness = new Thickness(1),
            Child = rootGrid,
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 24,
                ShadowDepth = 4,
                Opacity = dark ? 0.6 : 0.28,
                Color = System.Windows.Media.Colors.Black,
            },
            Margin = new Thickness(24),
        };
        Card = card;
        Content = Card;

        // The bar only moves when reported; a slow step would read as a hang, so it also
        // creeps forward, covering at most 18% of the remaining way past the last report.
        _creep = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(120),
        };
        _creep.Tick += (_, _) =>
        {
            // For example, a target of 0.5 gives a ceiling of 0.59. At 0.006 per 120 ms tick that
            // takes about 15 ticks, close to 1.8 s. The 0.002 slack stops it from nudging at the
            // ceiling.
            var ceiling = _target + (1 - _target) * 0.18;
            if (Indicator.Progress < ceiling - 0.002)
                Indicator.Progress = Math.Min(ceiling, Indicator.Progress + 0.006);
        };
        // Runs only while the window exists; Closed stops it so ticks do not touch a closed
        // window.
        Loaded += (_, _) => _creep.Start();
        Closed += (_, _) => _creep.Stop();
    }

    public bool IsDark { get; }

    public System.Windows.Controls.Border Card { get; }

    public NortaRo.Wpf.Controls.BusyIndicator Indicator { get; }

    public System.Windows.Controls.TextBlock StageText { get; }

    public System.Windows.Controls.TextBlock VersionText { get; }

    public System.Windows.Controls.StackPanel CreditLine { get; }

    /// <summary>
    /// The red heart in the credit line.
    /// </summary>
    public System.Windows.Shapes.Path Heart { get; }

    /// <summary>The whole credit, heart included (the heart is a shape, so it appears as a slot).</summary>
    public string CreditText => string.Join(" ", CreditLine.Children.OfType<object>()
        .Select(c => c is System.Windows.Controls.TextBlock t ? t.Text : "❤"));

    /// <summary>
    /// The heart outline, parsed once and frozen.
    /// </summary>
    public static readonly System.Windows.Media.Geometry HeartGeometry = MakeHeart();

    private static System.Windows.Media.Geometry MakeHeart()
    {
        var geometry = System.Windows.Media.Geometry.Parse(
            "M12,21.5 C12,21.5 1,14.6 1,7.2 C1,3.6 3.8,1 7,1 C9.2,1 11,2.3 12,4.1 C13,2.3 14.8,1 17,1 C20.2,1 23,3.6 23,7.2 C23,14.6 12,21.5 12,21.5 Z");
        geometry.Freeze();
        return geometry;
    }

    public void Show((string Stage, double Fraction) state)
    {
        StageText.Text = state.Stage;
        // The target only rises, so the creep ceiling never falls back either.
        _target = Math.Max(_target, state.Fraction);
        // Monotonic, like the fraction feeding it: a late report mustn't send the ring
        // backwards.
        if (_target > Indicator.Progress)
            Indicator.Progress = _target;
    }

    /// <summary>
    /// One quick fade, then close — run after the main window has painted, never before.
    /// </summary>
    public void FadeOutAndClose(Action after)
    {
        _creep.Stop();
        // Animates from the current opacity down to 0 over 140 ms.
        var fade = new System.Windows.Media.Animation.DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(140)));
        fade.Completed += (_, _) =>
        {
            // Closes before the callback, so the dispatcher shuts down only after the window is
            // gone.
            Close();
            after();
        };
        BeginAnimation(OpacityProperty, fade);
    }

    private static System.Windows.Media.Color C(string hex)
        => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);

    private static System.Windows.Media.SolidColorBrush Solid(string hex)
    {
        var brush = new System.Windows.Media.SolidColorBrush(C(hex));
        // Frozen brushes are read-only and can be used off the thread that created them.
        brush.Freeze();
        return brush;
    }
}
