using System.IO;
using System.Runtime;
using System.Windows;
using NortaRo.App.Services;
using NortaRo.App.Services.Graphics;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Services.Media;
using NortaRo.App.Tabs;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.Views;
using NortaRo.Core.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;

namespace NortaRo.App;

/// <summary>
/// Application entry point. Configures logging and the dependency-injection host, then starts the UI.
/// </summary>
public partial class App : Application
{
    /// <summary>Gets where settings, recent files, logs and autosaves are stored.</summary>
    /// <remarks>
    /// Overridable with <c>NORTARO_DATA_DIR</c> for isolating installs and tests from each other.
    /// </remarks>
    public static string DataDirectory { get; }

    /// <summary>Gets the live service container. Usable only after startup has completed.</summary>
    public static IServiceProvider Services =>
        ((App)Current)._host?.Services
        ?? throw new InvalidOperationException("The host has not been started.");

    /// <summary>
    /// Null until OnStartup builds the host; the Services property, the error handler and OnExit
    /// all depend on that null check.
    /// </summary>
    private IHost? _host;
    /// <summary>
    /// Guards against re-entry, because the handler awaits a save and shows a modal box, and either
    /// one can pump further dispatcher exceptions.
    /// </summary>
    private bool _inErrorDialog;

    /// <summary>
    /// Set by automated UI tests to build the <see cref="App"/> without running its normal startup.
    /// </summary>
#pragma warning disable CA1707
    public static bool SuppressStartup { get; set; }
#pragma warning restore CA1707

    static App()
    {
        var configured = Environment.GetEnvironmentVariable("NORTARO_DATA_DIR");
        // An empty variable counts as unset, so the folder under the local application data
        // directory is used instead.
        DataDirectory = !string.IsNullOrEmpty(configured)
            ? configured
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NortaRo");
        // Runs once per process, before any window exists.
        WindowFit.Install();
    }

    /// <summary>
    /// Replays JIT, type-load, and generic work from the previous successful launch on this app version.
    /// </summary>
    public App()
    {
        // Tests build App without the splash, the JIT profile or the graphics setup, so nothing
        // here may be needed later by them.
        if (SuppressStartup)
        {
            return;
        }

        StartJitProfile();
        GraphicsAcceleration.Initialize(Path.Combine(DataDirectory, "settings.json"));

        // Visible from the first instant so the window never shows its bare grey frame; the main
        // window covers it.
        StartupSplash.Show();
        StartupProgress.StageStarted += stage => StartupSplash.Report(stage.Label, stage.Fraction);
        StartupProgress.Report("starting", "Loading theme and icons…", 0.1);
    }

    /// <summary>Records JIT work into a profile kept per app version, so later launches can replay it.</summary>
    public static void StartJitProfile()
    {
        try
        {
            // The profile root has to be set before StartProfile, and CreateDirectory also
            // succeeds when the folder already exists.
            ProfileOptimization.SetProfileRoot(
                Directory.CreateDirectory(Path.Combine(DataDirectory, "startup")).FullName);
            // The name includes the assembly version, so a profile recorded by another build is
            // never replayed. A null version gives a name without a version part.
            ProfileOptimization.StartProfile(
                "nortaro-" + typeof(App).Assembly.GetName().Version?.ToString() + ".jitprofile");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Loads the host, services, settings, first visible frame, and deferred warm-up work.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        if (SuppressStartup)
        {
            return;
        }

        StartupProgress.Report("services", "Starting services…", 0.3);

        // Rolls daily and keeps 7 files, each capped at 1024*1024*1024 bytes (1 GiB).
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .Enrich.FromLogContext()
            .WriteTo.File(
                Path.Combine(DataDirectory, "logs", "nortaro-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 7,
                fileSizeLimitBytes: 1024 * 1024 * 1024,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        // Hooked before the host starts, so failures during the rest of startup are logged as
        // well.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException +=
            (_, args) => Log.Fatal(args.ExceptionObject as Exception, "Unhandled exception");
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            Log.Error(args.Exception, "Unobserved task exception");
            // Marking the exception as observed stops the runtime's escalation policy from acting
            // on it.
            args.SetObserved();
        };

        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
        {
            Args = e.Args,
            ContentRootPath = AppContext.BaseDirectory,
        });
        // Serilog becomes the only logging provider, so the host's log output goes to the same
        // file.
        builder.Logging.ClearProviders();
        builder.Services.AddSerilog();
        ConfigureServices(builder.Services);

        // From this point on the Services property resolves instead of throwing.
        _host = builder.Build();
        await _host.StartAsync();
        StartupProgress.Mark("app:host");

        // Video frames reach the renderers as delegates supplied by the media services.
        ImagingServices.Current = _host.Services.GetRequiredService<ImagingServices>();
        NortaRo.Wpf.Rendering.VideoFrames.Provider = MediaThumbnails.CanvasFrame;
        NortaRo.Wpf.Rendering.VideoFrames.SphereProvider = MediaThumbnails.SphereFrame;

        StartupProgress.Mark("app:imaging");

        Log.Information("NortaRo starting (args: {Args})", e.Args);
        StartupProgress.Report("settings", "Loading settings…", 0.45);

        var settingsService = _host.Services.GetRequiredService<SettingsService>();

        // The panel's section memory outlives the window, so it is kept with the settings.
        SectionMemory.Attach(settingsService.Current.PanelSections, settingsService.SaveInBackground);
        // Skipped for the light theme unless high contrast is on, in which case the light skin is
        // still applied.
        if (settingsService.Current.DarkTheme || EditorSkinService.IsHighContrast())
        {
            EditorSkinService.Apply(settingsService.Current.DarkTheme);
        }

        StartupProgress.Report("window", "Building the editor…", 0.55);
        // Resolved here only so that the view model's construction cost counts under its own
        // progress stage, ahead of the window.
        _host.Services.GetRequiredService<MainViewModel>();

        StartupProgress.Mark("app:viewmodel");

        // Ribbon tabs are built lazily wherever the environment allows it.
        LazyRibbonTabs.Enabled = LazyRibbonTabs.AllowedByEnvironment;
        // The canvas's edit pencils (diagram, chart data, equation, HTML ...) and the window
        // binding that runs them.
        CanvasEditActions.Register();

        var window = _host.Services.GetRequiredService<MainWindow>();
        // Assigned before Show so that MessageBox.Show in the error handler has an owner.
        MainWindow = window;

        // Background warm-up starts on the window's first rendered frame; the splash closes once
        // the window has rendered.
        window.ContentRendered += OnFirstFrame;
        StartupProgress.Report("shown", "Opening the window…", 0.9);
        window.Show();
        // The splash stays open until the window has rendered, so there is never a blank frame in
        // between.
        await StartupSplash.CloseWhenRenderedAsync(window);

        var viewModel = _host.Services.GetRequiredService<MainViewModel>();

        // The slide renderers live in the UI assembly and know nothing about caching, so they
        // reach the panorama preview cache through this seam rather than a static of their own.
        NortaRo.Wpf.Rendering.SlideRenderer.PanoramaPreviewResolver =
            new PanoramaPreviewCache(viewModel.Imaging.Panoramas).TryGet;

        // Drag a picture or a sphere straight onto the editor.
        if (window.FindName("Canvas") is UIElement canvasHost)
        {
            PictureDropTarget.Attach(canvasHost, viewModel);
        }

        var autosave = _host.Services.GetRequiredService<AutosaveService>();
        viewModel.Autosave = autosave;
        // Both handlers only set status text, so a failing autosave never interrupts the user.
        autosave.Failed += message => viewModel.StatusText = message;
        autosave.Recovered += () => viewModel.StatusText = "Autosave works again";

        var launch = LaunchArguments.Parse(e.Args, null);
        // Only a project file is opened directly; the other kinds go through OpenLaunchFileAsync
        // below.
        var path = launch.Kind == LaunchFileKind.Project ? launch.Path : null;
        var openedByDialog = false;

        if (launch.Path != null)
        {
            StartupProgress.Report("project", $"Opening {System.IO.Path.GetFileName(launch.Path)}…", 0.95);
        }

        // Recovery is offered only when no file was given at launch. Only the newest entry is
        // handled, and the list pattern makes an empty list skip the prompt.
        if (launch.Path is null &&
            autosave.FindRecoverable() is [var recovery, ..] recoverable)
        {
            var offer = _host.Services.GetRequiredService<IDialogService>();
            var answer = offer.AskYesNoCancel(
                "NortaRo did not close normally last time.\n\n" +
                $"Recover the unsaved changes to \"{recovery.Title}\" (autosaved {recovery.SavedAt.ToLocalTime():g})?" +
                (recoverable.Count > 1
                    ? $"\n\n{recoverable.Count - 1} older autosave(s) will be kept for later."
                    : string.Empty) +
                "\n\nYes = recover, No = discard, Cancel = decide later.",
                "Recover Unsaved Work");

            // A null answer (Cancel) keeps the autosave, so the prompt appears again on the next
            // launch.
            if (answer == true)
            {
                openedByDialog = await viewModel.OpenRecoveredAsync(recovery);
            }
            else if (answer == false)
            {
                // Only the entry that was offered is deleted; older autosaves remain.
                AutosaveService.Delete(recovery);
            }
        }

        if (path is not null)
        {
            // When the run exits as soon as the editor is ready, a missing-font question would
            // block it, so it is answered up front.
            if (StartupProgress.ExitWhenReady)
            {
                viewModel.ConfirmMissingFonts = _ => false;
            }

            await viewModel.OpenPathAsync(path);
            StartupProgress.Mark("open:document");
        }
        else if (launch.Kind != LaunchFileKind.None)
        {
            // A launched image or sphere imports into a fresh project rather than being
            // treated as one to open.
            await viewModel.OpenLaunchFileAsync(launch);
            // When the import produced no document, the start page is shown so the window is not
            // left empty.
            if (viewModel.Document is null)
            {
                viewModel.IsStartPageVisible = true;
            }
        }
        else if (!openedByDialog)
        {
            viewModel.IsStartPageVisible = true;
        }

        // Started after any recovery or open, so the first tick captures the loaded document. The
        // lambda reads the current document on each tick.
        autosave.Start(() => viewModel.Document?.Document, TimeSpan.FromSeconds(60));

        // The preview engine and its WebView2 environment are comparatively expensive on a cold
        // start. Starting that work after the editor is interactive prevents it from competing
        // with the window's first layout.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
        {
            // The open:idle and open:thumbnails marks are recorded only when a project was opened
            // at launch.
            if (path != null)
            {
                StartupProgress.Mark("open:idle");
            }

            WhenFirstThumbnails(path != null ? viewModel.Document?.Thumbnails : null, () =>
            {
                StartupProgress.Complete();
                if (StartupProgress.ExitWhenReady)
                {
                    // In an exit-when-ready run the process quits before any warm-up work is
                    // scheduled.
                    Shutdown();
                    return;
                }
                if (window.FindName("Ribbon") is Fluent.Ribbon ribbon)
                {
                    LazyRibbonTabs.LoadWhenIdle(ribbon);
                }

                RibbonAdaptive.WarmIconKeysWhenIdle(Dispatcher);
                NortaRo.App.Services.Preview.PreviewWebHost.WarmUpWhenIdle(
                    window,
                    TimeSpan.FromSeconds(3),
                    viewModel.PreviewBuilder.WarmUpAsync);
            });
        }));
    }

    /// <summary>
    /// Runs <paramref name="then"/> once thumbnail work has started — at once if there is no
    /// thumbnail service or work is already queued, and after ten seconds at the latest.
    /// </summary>
    private void WhenFirstThumbnails(ThumbnailService? thumbnails, Action then)
    {
        // Zero batches means no work is queued yet, so only that case waits.
        if (thumbnails is null || thumbnails.BatchCount != 0)
        {
            then();
            return;
        }

        // ThumbnailService raises no notification on its own, so poll until a batch starts; the
        // limit covers a document that never queues one.
        var started = System.Diagnostics.Stopwatch.StartNew();
        // Background priority keeps the polling below input and rendering.
        var timer = new System.Windows.Threading.DispatcherTimer(
            System.Windows.Threading.DispatcherPriority.Background, Dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(15),
        };
        timer.Tick += (_, _) =>
        {
            // Waits at most ten seconds, so then always runs exactly once.
            if (thumbnails.BatchCount == 0 && started.Elapsed < TimeSpan.FromSeconds(10))
            {
                return;
            }
            timer.Stop();
            // Recorded only when thumbnails really started, not when the wait timed out.
            if (thumbnails.BatchCount > 0)
            {
                StartupProgress.Mark("open:thumbnails");
            }

            then();
        };
        timer.Start();
    }

    private static void OnFirstFrame(object? sender, EventArgs e)
    {
        if (sender is Window window)
        {
            // Unsubscribes so that warm-up runs only on the first rendered frame.
            window.ContentRendered -= OnFirstFrame;
        }

        // Warm up serialization and the imaging pipeline in the background.
        NortaRo.Core.IO.SerializerWarmUp.Start();
        NortaRo.Wpf.Rendering.ImagingWarmUp.Start();
        StartupProgress.Report("first-frame", "Ready", 0.97);
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        // Dialog abstraction; tests substitute a fake so the VM can be exercised headlessly.
        services.AddSingleton<IDialogService, DialogService>();
        // Registers the shared instance, so code that uses BusyService.Shared directly and code
        // resolved from the container see the same object.
        services.AddSingleton<NortaRo.App.Services.Busy.IBusyService>(NortaRo.App.Services.Busy.BusyService.Shared);
        services.AddSingleton<SettingsService>();
        services.AddSingleton(sp => new AutosaveService(
            Path.Combine(DataDirectory, "autosave"),
            sp.GetRequiredService<ILogger<AutosaveService>>()));
        services.AddSingleton<NortaRo.Publish.IPublisher, NortaRo.Publish.HtmlPublisher>();
        // One image pipeline for every screen.
        services.AddSingleton<NortaRo.Core.Media.Imaging.IImageProcessor, NortaRo.Imaging.Magick.MagickImageProcessor>();
        services.AddSingleton<NortaRo.Core.Media.Imaging.IPanoramaVariantService>(sp =>
            new NortaRo.Core.Media.Imaging.PanoramaVariantService(
                sp.GetRequiredService<NortaRo.Core.Media.Imaging.IImageProcessor>(),
                Path.Combine(NortaRo.App.Services.Imaging.ImagingServices.CacheDirectory, "panorama-previews"),
                null));
        services.AddSingleton(sp => new ImagingServices(
            sp.GetRequiredService<NortaRo.Core.Media.Imaging.IImageProcessor>(),
            sp.GetRequiredService<NortaRo.Core.Media.Imaging.IPanoramaVariantService>(),
            null));
        // Wraps the static MediaServices.Current, so the container does not own a separate
        // instance.
        services.AddSingleton<MediaServices>(_ => MediaServices.Current);
        // The ffmpeg pipeline the media services were built on: its locator, runner and probe.
        services.AddSingleton(sp => sp.GetRequiredService<MediaServices>().Locator);
        services.AddSingleton(sp => sp.GetRequiredService<MediaServices>().Runner);
        services.AddSingleton(sp => sp.GetRequiredService<MediaServices>().Probe);
        // Export targets: slide images, PDF handout (printed by Chromium), transcript, course video.
        services.AddSingleton<NortaRo.Core.Export.IExportTarget<NortaRo.Core.Export.SlideImageOptions>, NortaRo.Wpf.Export.SlideImageExporter>();
        services.AddSingleton<NortaRo.Core.Export.Pdf.IPdfExporter>(_ => new NortaRo.Core.Export.Pdf.ChromiumPdfExporter());
        services.AddSingleton<NortaRo.Core.Export.IExportTarget<NortaRo.Core.Export.Pdf.PdfHandoutOptions>, NortaRo.Wpf.Export.PdfHandoutExporter>();
        services.AddSingleton<NortaRo.Core.Export.IExportTarget<NortaRo.Core.Export.TranscriptExportOptions>, NortaRo.Core.Export.TranscriptExporter>();
        services.AddSingleton<NortaRo.Core.Export.IExportTarget<NortaRo.Core.Export.CourseVideoOptions>, NortaRo.Wpf.Export.CourseVideoExporter>();
        services.AddSingleton<MainViewModel>();
        services.AddSingleton<MainWindow>();
    }

    private async void OnDispatcherUnhandledException(
        object sender,
        System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // A stray exception in one handler must not kill the whole session — the document that
        // was being edited would be lost. Log it, offer a recovery save, and keep the app alive.
        e.Handled = true;
        Log.Error(e.Exception, "Unhandled UI exception");
        // Closes the splash in case the failure happened during startup, so it does not hide the
        // message box.
        StartupSplash.Close();

        if (_inErrorDialog)
        {
            return;
        }

        _inErrorDialog = true;
        try
        {
            var saved = false;
            // GetService rather than GetRequiredService, because the host or these services may
            // not exist when the failure happened early.
            var autosave = _host?.Services.GetService<AutosaveService>();
            var viewModel = _host?.Services.GetService<MainViewModel>();
            if (autosave != null && viewModel != null)
            {
                try
                {
                    saved = await autosave.SaveNowAsync(viewModel.Document?.Document);
                }
                catch (Exception saveEx)
                {
                    Log.Error(saveEx, "Emergency autosave failed");
                }
            }

            MessageBox.Show(
                MainWindow,
                "Something went wrong, but NortaRo is still running.\n\n" +
                e.Exception.Message +
                (saved ? "\n\nA safety copy of your project was autosaved." : string.Empty) +
                "\n\nIf this keeps happening, save your work and restart. Technical details are in the log folder:\n" +
                Path.Combine(DataDirectory, "logs"),
                "NortaRo - Unexpected Problem",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        finally
        {
            // Cleared in finally, so one failed dialog cannot block every later report.
            _inErrorDialog = false;
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        try
        {
            if (_host is not null)
            {
                // A clean shutdown means the work is saved — leaving this behind would resurrect a
                // "recovery" prompt for a project that never lost anything.
                _host.Services.GetService<AutosaveService>()?.Discard();
                _host.Services.GetService<AutosaveService>()?.Dispose();
                _host.Services.GetService<MainViewModel>()?.Dispose();
                // Waits at most two seconds for the host to stop before disposing it.
                var host = _host;
                Task.Run(() => host.StopAsync(TimeSpan.FromSeconds(2))).GetAwaiter().GetResult();
                _host.Dispose();
            }
        }
        finally
        {
            // Runs even when shutdown throws, so the last log entries are written out.
            Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
