/*
 * Drives a screen recording as a run of ffmpeg capture segments, with a small state machine
 * (Countdown, Starting, Recording, Paused, Stopping) guarded by one lock. Stop, Pause, Resume and
 * Cancel only set flags, complete the resume signal or cancel tokens. The capture loop in
 * CaptureAsync reacts to those, opens a new segment file after each resume and returns the list of
 * kept parts. The segment clock (_startedAt, _accumulated) stamps the clicks, keys and pointer
 * samples that callers report, and it is shared with the computer-sound track. Separate helpers
 * join the parts and run an overlay pass that falls back to the plain join.
 */
using System.Text;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Recording;

public sealed partial class ScreenRecorder : IScreenRecorder
{
    private readonly IFfmpegRunner _runner;
    private readonly IRecorderClock _clock;
    /// <summary>
    /// Per-segment token given to ffmpeg as GracefulStop. Cancelling it ends the current segment
    /// cleanly on pause or stop, and CaptureAsync replaces it for each new segment.
    /// </summary>
    private CancellationTokenSource? _segmentStop;
    /// <summary>
    /// Hard cancel for the running segment, linked to the caller's token. It is set only while a
    /// segment process runs, so Stop during Starting can kill a backend that has produced nothing
    /// yet.
    /// </summary>
    private CancellationTokenSource? _segmentKill;
    /// <summary>
    /// Cancelled by Stop during the countdown and by Cancel; both calls do nothing while it is
    /// null.
    /// </summary>
    private CancellationTokenSource? _discard;
    /// <summary>
    /// Read by the capture loop after a segment process returns, to tell a user stop or pause apart
    /// from a backend that ended on its own; both flags are written under _gate.
    /// </summary>
    private bool _stopRequested;
    private bool _pauseRequested;
    /// <summary>
    /// Clock reading at which the current segment began counting. WatchStartAsync resets it when
    /// the first frame arrives, so startup time is left out.
    /// </summary>
    private TimeSpan _startedAt;
    /// <summary>
    /// Sum of all closed segments. Example: segments of 20 s and 15 s give 35 s, so a click 4 s
    /// into a third segment is stamped at 39 s.
    /// </summary>
    private TimeSpan _accumulated;
    /// <summary>
    /// The value Elapsed reports outside Recording; CloseSegmentClock freezes it.
    /// </summary>
    private TimeSpan _finalElapsed;
    /// <summary>
    /// Result of the ddagrab probe, cached after the first Auto choice so ffmpeg is asked once per
    /// recorder.
    /// </summary>
    private bool? _hasDdagrab;
    private string? _warning;
    /// <summary>
    /// Length of the last closed segment, used by LeadOf; it stays zero until the segment clock is
    /// closed.
    /// </summary>
    private TimeSpan _lastSegment;
    private ComputerSoundTrack? _sound;
    private readonly object _gate = new();
    /// <summary>
    /// Completed by Resume, or by Stop while paused, to wake the paused capture loop; each segment
    /// gets a fresh one. Continuations run asynchronously, so TrySetResult called inside the lock
    /// does not run the capture loop inline while _gate is held.
    /// </summary>
    private TaskCompletionSource _resume = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Timestamps in these lists are seconds of recorded time, with paused gaps left out.
    /// </summary>
    private readonly List<RecordedClick> _clicks = [];
    private readonly List<RecordedKey> _keys = [];
    private readonly List<RecordedPointer> _pointer = [];

    /// <summary>
    /// Elapsed-time readings and the countdown and startup waits go through the clock; when none is
    /// given, the system clock is used.
    /// </summary>
    public ScreenRecorder(IFfmpegRunner runner, IRecorderClock? clock = null)
    {
        _runner = runner;
        _clock = clock ?? new SystemRecorderClock();
    }

    public IComputerSoundSource? ComputerSoundSource { get; init; }

    public RecorderState State { get; private set; }

    public int CountdownRemaining { get; private set; }

    /// <summary>
    /// While Recording this is the closed segments plus the running one; in any other state it is
    /// the frozen total, so a paused recorder shows a still time.
    /// </summary>
    public TimeSpan Elapsed => State switch
    {
        RecorderState.Recording => _accumulated + (_clock.Now - _startedAt),
        _ => _finalElapsed
    };

    public event EventHandler<RecorderStateChangedEventArgs>? StateChanged;

    public void Stop()
    {
        lock (_gate)
        {
            // Any other state, Stopping included, falls through, so repeated calls do nothing.
            switch (State)
            {
                // During the countdown nothing has started yet, so the take is only discarded.
                case RecorderState.Countdown:
                    _discard?.Cancel();
                    return;
                // The backend has not produced a frame yet, so it is killed instead of being asked
                // to finish. The capture loop's stop handler then returns the parts already kept
                // or rethrows.
                case RecorderState.Starting:
                    _stopRequested = true;
                    SetState(RecorderState.Stopping);
                    _segmentKill?.Cancel();
                    return;
                // The clock is closed before the graceful stop, so the shown time ends at the
                // request and not when ffmpeg finishes writing.
                case RecorderState.Recording:
                    CloseSegmentClock();
                    _stopRequested = true;
                    SetState(RecorderState.Stopping);
                    _segmentStop?.Cancel();
                    return;
                // The segment already ended at pause time. Completing _resume wakes the capture
                // loop, which sees _stopRequested and returns.
                case RecorderState.Paused:
                    _stopRequested = true;
                    SetState(RecorderState.Stopping);
                    _segmentStop?.Cancel();
                    _resume.TrySetResult();
                    return;
            }
        }
    }

    public void Pause()
    {
        lock (_gate)
        {
            if (State != RecorderState.Recording)
            {
                return;
            }

            // Closing the clock first freezes Elapsed at the pause. The graceful stop then ends
            // the segment file, and the capture loop waits on _resume before opening the next
            // part.
            CloseSegmentClock();
            _pauseRequested = true;
            SetState(RecorderState.Paused);
            _segmentStop?.Cancel();
        }
    }

    public void Resume()
    {
        lock (_gate)
        {
            // Only the paused loop waits on _resume, so the call is ignored in other states.
            if (State == RecorderState.Paused)
            {
                _resume.TrySetResult();
            }
        }
    }

    public void Cancel()
    {
        lock (_gate)
        {
            _discard?.Cancel();
        }
    }

    /// <summary>
    /// Never reads input from the machine, the callers only report it.
    /// </summary>
    public int ReportClick(double x, double y)
    {
        lock (_gate)
        {
            // Non-finite coordinates and reports outside Recording are dropped and return -1, so
            // the caller gets no index to caption.
            if (State != RecorderState.Recording
                || !double.IsFinite(x)
                || !double.IsFinite(y))
            {
                return -1;
            }

            _clicks.Add(new RecordedClick(
                (_accumulated + (_clock.Now - _startedAt)).TotalSeconds, x, y));
            // The returned index stays valid for SetClickCaption because clicks are only appended
            // here.
            return _clicks.Count - 1;
        }
    }

    public void SetClickCaption(int index, string? caption)
    {
        lock (_gate)
        {
            // Out-of-range indices, including the -1 from a dropped click, are ignored; the record
            // is replaced with a copy that carries the caption.
            if (index >= 0 && index < _clicks.Count)
            {
                _clicks[index] = _clicks[index] with { Caption = caption };
            }
        }
    }

    public bool ReportPointer(double x, double y, bool hidden = false)
    {
        lock (_gate)
        {
            // Samples beyond MaxPointerSamples are refused, so the list stops growing at the cap.
            if (State != RecorderState.Recording
                || !double.IsFinite(x)
                || !double.IsFinite(y)
                || _pointer.Count >= MaxPointerSamples)
            {
                return false;
            }

            _pointer.Add(new RecordedPointer(
                (_accumulated + (_clock.Now - _startedAt)).TotalSeconds, x, y, hidden));
            return true;
        }
    }

    public bool ReportKey(string text, bool isChar)
    {
        lock (_gate)
        {
            // Empty text is refused, as are keys reported outside Recording.
            if (State != RecorderState.Recording || string.IsNullOrEmpty(text))
            {
                return false;
            }

            _keys.Add(new RecordedKey(
                (_accumulated + (_clock.Now - _startedAt)).TotalSeconds, text, isChar));
            return true;
        }
    }

    /// <summary>
    /// Thirty samples a second over a four hour take.
    /// </summary>
    public const int MaxPointerSamples = 4 * 60 * 60 * 30;

    private const int DefaultCaptionHeight = 1080;

    /// <summary>
    /// Also the ffmpeg timeout for each capture segment.
    /// </summary>
    public static readonly TimeSpan MaxDuration = TimeSpan.FromHours(4);

    /// <summary>
    /// A segment that exits with an error sooner than this is not kept. Under Auto, a Desktop
    /// Duplication failure inside this window falls back to GDI.
    /// </summary>
    public static readonly TimeSpan EarlyFailureWindow = TimeSpan.FromSeconds(6);

    /// <summary>
    /// How long WatchStartAsync waits for a first frame or file before killing the segment.
    /// </summary>
    public static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How long ffmpeg's reported time may stand still during Recording before the watchdog kills
    /// the segment.
    /// </summary>
    public static readonly TimeSpan ProgressStallTimeout = TimeSpan.FromSeconds(10);

    private static readonly TimeSpan StallPoll = TimeSpan.FromMilliseconds(500);

    private static readonly TimeSpan StartupPoll = TimeSpan.FromMilliseconds(250);

    public static string PostGraph(
        IReadOnlyList<ClickHighlight> highlights,
        IReadOnlyList<KeystrokeCaption> captions,
        IReadOnlyList<string> files,
        int height,
        string? font,
        PointerEffects? pointer = null,
        string? pointerFile = null)
    {
        // Each pass maps an input label to an output label. Highlights, pointer and captions run
        // in that order, and each is added only when it has something to draw.
        var passes = new List<Func<string, string, string>>();
        if (highlights.Count > 0)
        {
            passes.Add((input, output) => ClickHighlights.Graph(highlights, height, output, input));
        }

        if (pointer is not null && pointerFile is not null)
        {
            passes.Add((input, output) => PointerTrack.Graph(pointerFile, PointerTrack.Size(height, pointer.Scale), pointer.Highlight, input, output));
        }

        if (captions.Count > 0 && font is not null)
        {
            passes.Add((input, output) => KeystrokeCaptions.Graph(captions, files, height, font, input, output));
        }

        if (passes.Count == 0)
        {
            throw new ArgumentException("Nothing to draw.");
        }

        var graphs = new List<string>();

        // Every pass hands its screen on under its own label, the last goes out as the map.
        var feed = "[0:v]";
        // Example with highlights and captions only: pass 0 reads [0:v] and writes [st0], pass 1
        // reads [st0] and writes [v], and the two graphs are joined with ';'.
        for (var i = 0; i < passes.Count; i++)
        {
            var output = i == passes.Count - 1 ? "[v]" : $"[st{i}]";
            var graph = passes[i](feed, output);
            if (graph is not null)
            {
                graphs.Add(graph);
            }

            feed = output;
        }

        return string.Join(";", graphs);
    }

    /// <summary>
    /// Three shapes: click sounds alone; computer sound alone, written to [a]; or computer sound
    /// mixed into [cmix] and fed to the click-sound graph as its input, the two joined with ';'.
    /// </summary>
    public static string SoundGraph(
        IReadOnlyList<double> ticks,
        bool recordedAudio,
        bool computerSound,
        double duration) =>
        !computerSound
            ? ClickSounds.Graph(ticks, recordedAudio, duration)
            : ticks.Count == 0
                ? ComputerSound.Graph(1, recordedAudio, duration, "[a]")
                : ComputerSound.Graph(1, recordedAudio, duration, "[cmix]") + ";"
                  + ClickSounds.Graph(ticks, "[cmix]", duration);

    /// <summary>
    /// Stops the live capture, then takes the track out of _sound under the lock so only one caller
    /// gets it. Returns the track's file only if it holds any sound.
    /// </summary>
    private string? FinishComputerSound(ref IComputerSoundCapture? listening)
    {
        ComputerSoundTrack? track;
        try
        {
            // Errors while disposing the capture are swallowed so the track can still be finished.
            listening?.Dispose();
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.Runtime.InteropServices.COMException)
        {
        }

        // Clearing the caller's reference keeps the capture from being disposed twice.
        listening = null;
        lock (_gate)
        {
            track = _sound;
            _sound = null;
        }

        if (track is null)
        {
            return null;
        }

        track.Finish();
        return track.Seconds > 0 ? track.Path : null;
    }

    /// <summary>
    /// Warnings build up in one string, separated by spaces.
    /// </summary>
    private void AddWarning(string text) => _warning = _warning is null ? text : _warning + " " + text;

    /// <summary>
    /// Falls back to the stream copy, a failed overlay must never throw away a recording that already exists.
    /// </summary>
    private async Task PostPassAsync(string joined, string output, string graph, string? audioGraph,
        IReadOnlyList<string>? extraInputs, CancellationToken ct)
    {
        var post = ClickHighlights.ApplyGraph(joined, output, graph, audioGraph, extraInputs);
        // Success needs both a clean exit and a non-empty output file. Anything else copies the
        // joined file over the output and appends a note ending with the last stderr line.
        var run = await _runner.RunAsync(post, new FfmpegRunOptions { Timeout = TimeSpan.FromHours(1) }, ct).ConfigureAwait(false);
        if (run.Success && File.Exists(output) && new FileInfo(output).Length > 0)
        {
            return;
        }

        File.Copy(joined, output, overwrite: true);
        var note = "The click highlights, keystroke captions, click sounds or computer sound could not be added"
                   + Tail(run.Stderr) + ". The recording was kept without them.";
        _warning = _warning is null ? note : _warning + " " + note;
    }

    private Task<FfmpegRunResult> JoinAsync(
        IReadOnlyList<CapturedPart> parts, string work, string output, CancellationToken ct)
    {
        var options = new FfmpegRunOptions { Timeout = TimeSpan.FromMinutes(10) };
        // A single part is only remuxed with its lead. Several parts are listed in parts.txt
        // inside the work folder and concatenated, each with its own lead.
        if (parts.Count == 1)
        {
            return _runner.RunAsync(ScreenRecordingArgs.Remux(parts[0].Path, output, parts[0].LeadSeconds), options, ct);
        }

        var list = Path.Combine(work, "parts.txt");
        File.WriteAllText(list, ScreenRecordingArgs.ConcatList(parts.Select(p => (p.Path, p.LeadSeconds))));
        return _runner.RunAsync(ScreenRecordingArgs.Concat(list, output), options, ct);
    }

    /// <summary>
    /// Always called inside _gate. Example: a segment that began at 10 s and closes at 25 s sets
    /// _lastSegment to 15 s and adds that to _accumulated; the sound track is closed with the same
    /// length.
    /// </summary>
    private void CloseSegmentClock()
    {
        _lastSegment = _clock.Now - _startedAt;
        _accumulated += _lastSegment;
        _finalElapsed = _accumulated;
        _sound?.Close(_lastSegment);
    }

    private async Task CountDownAsync(int seconds, CancellationToken ct)
    {
        var remaining = seconds;
        // Raises Countdown once per second with the remaining count, e.g. 3, 2, 1 for three
        // seconds; cancelling ct ends it by throwing from the delay. A zero or negative count
        // returns at once without an event.
        while (remaining > 0)
        {
            CountdownRemaining = remaining;
            SetState(RecorderState.Countdown);
            await _clock.DelayAsync(TimeSpan.FromSeconds(1), ct).ConfigureAwait(false);
            remaining--;
        }

        CountdownRemaining = 0;
    }

    private async Task<CaptureBackend> ChooseBackendAsync(RecordingRequest request, CancellationToken ct)
    {
        // Any target other than the screen, or an explicit GDI request, uses GDI.
        if (request.Target != RecordingTarget.Screen || request.Backend == CaptureBackend.Gdi)
        {
            return CaptureBackend.Gdi;
        }

        if (request.Backend == CaptureBackend.DesktopDuplication)
        {
            return CaptureBackend.DesktopDuplication;
        }

        // Any other request is resolved by whether this ffmpeg has the ddagrab filter; the probe
        // runs once and is cached in _hasDdagrab.
        return ScreenRecordingArgs.Resolve(request, _hasDdagrab ??= await HasDdagrabAsync(ct).ConfigureAwait(false));
    }

    private async Task<bool> HasDdagrabAsync(CancellationToken ct)
    {
        using var buffer = new MemoryStream();
        // Stdout is collected in memory and searched for the filter name; a failed or timed-out
        // run counts as not available.
        var run = await _runner.RunAsync(ScreenRecordingArgs.ListFilters(),
            new FfmpegRunOptions
            {
                Timeout = TimeSpan.FromSeconds(15),
                StdoutReader = async (stream, token) => await stream.CopyToAsync(buffer, token).ConfigureAwait(false)
            }, ct).ConfigureAwait(false);
        return run.Success && ScreenRecordingArgs.HasFilter(Encoding.UTF8.GetString(buffer.ToArray()), "ddagrab");
    }

    /// <summary>
    /// One or several segments.
    /// </summary>
    private async Task<List<CapturedPart>> CaptureAsync(
        RecordingRequest request, CaptureBackend backend, string work, CancellationToken ct)
    {
        // Each loop pass runs one ffmpeg segment into part-NNN.mkv, numbered by kept parts, so a
        // dropped attempt's name is reused by the next one.
        var parts = new List<CapturedPart>();
        string path;
        do
        {
            ct.ThrowIfCancellationRequested();
            var capture = Path.Combine(work, $"part-{parts.Count:000}.mkv");
            path = capture;
            var args = ScreenRecordingArgs.Record(request, backend, capture);
            var flowing = new FlowSignal(_clock);
            var stall = new StallFlag();
            FfmpegRunOptions graceful;
            lock (_gate)
            {
                _segmentStop?.Dispose();
                _segmentStop = new CancellationTokenSource();
                _pauseRequested = false;
                // A fresh resume signal for each segment, since the previous one may already be
                // completed.
                _resume = new(TaskCreationOptions.RunContinuationsAsynchronously);
                graceful = new FfmpegRunOptions
                {
                    Timeout = MaxDuration,
                    GracefulStop = _segmentStop.Token,
                    Progress = flowing
                };
                // The clock, sound part and Starting state are all reset together inside the lock,
                // so Stop, Pause and the report methods see either the old segment or the new one.
                _startedAt = _clock.Now;
                _lastSegment = TimeSpan.Zero;
                _sound?.BeginPart();
                SetState(RecorderState.Starting);
            }

            // Linked to ct, so an outer cancel also kills the process; it is published as
            // _segmentKill for Stop during Starting.
            var kill = CancellationTokenSource.CreateLinkedTokenSource(ct);
            try
            {
                lock (_gate)
                {
                    _segmentKill = kill;
                }

                var run = _runner.RunAsync(args, graceful, kill.Token);
                // True only when startup timed out and the process was killed; otherwise the stall
                // watchdog runs in the background for the rest of the segment.
                var started = await WatchStartAsync(run, capture, flowing, graceful.GracefulStop, kill, ct).ConfigureAwait(false);
                if (!started)
                {
                    _ = WatchProgressAsync(run, flowing, stall, kill);
                }

                FfmpegRunResult result;
                try
                {
                    result = await run.ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (started
                                                         && !ct.IsCancellationRequested)
                {
                    // A kill after the startup timeout becomes a stall failure.
                    throw new RecordingFailedException(ScreenRecordingArgs.DescribeStall(request));
                }
                catch (OperationCanceledException) when (stall.IsSet
                                                         && !ct.IsCancellationRequested
                                                         && !_stopRequested)
                {
                    // A kill by the progress watchdog becomes a failed result, so the checks below
                    // decide whether the frozen file is kept.
                    result = new FfmpegRunResult(-1, string.Empty, false);
                }
                catch (OperationCanceledException) when (_stopRequested
                                                         && !ct.IsCancellationRequested)
                {
                    // Stop during Starting killed the process: earlier parts are returned, or the
                    // cancel is rethrown when there are none.
                    if (parts.Count > 0)
                    {
                        return parts;
                    }

                    throw;
                }
                finally
                {
                    // The token source is disposed below, so Stop must no longer reach it.
                    lock (_gate)
                    {
                        _segmentKill = null;
                    }
                }

                bool ended;
                bool paused;
                TimeSpan elapsed;
                TimeSpan last;
                lock (_gate)
                {
                    ended = _stopRequested;
                    paused = _pauseRequested;

                    // The watchdog cuts a frozen backend, the user's pause already closed its clock.
                    elapsed = ended || paused ? TimeSpan.MaxValue : _clock.Now - _startedAt;
                    // A segment that ended on its own while Recording has not had its clock closed
                    // yet.
                    if (!ended && !paused && State == RecorderState.Recording)
                    {
                        CloseSegmentClock();
                    }

                    last = _lastSegment;
                }

                // A file is kept only if it has data and the segment was ended by the user,
                // succeeded, ran out of time or lasted at least EarlyFailureWindow. Example: an
                // error exit after 2 s drops the part and its sound part, while the same exit
                // after 8 s keeps it.
                var wrote = File.Exists(path)
                            && new FileInfo(path).Length > 0
                            && (ended || paused || result.Success || result.TimedOut || elapsed >= EarlyFailureWindow);
                if (wrote)
                {
                    // The lead compares ffmpeg's written time with the closed segment length.
                    parts.Add(new(path, LeadOf(flowing, last)));
                }
                else
                {
                    lock (_gate)
                    {
                        _sound?.DiscardPart();
                    }
                }

                // After a watchdog kill, the take is kept with a warning if any part survives, and
                // fails otherwise.
                if (stall.IsSet)
                {
                    if (!wrote && parts.Count == 0)
                    {
                        throw new RecordingFailedException(ScreenRecordingArgs.DescribeMidStall(request, false));
                    }

                    // Keeps the take and says what fell away.
                    _warning = ScreenRecordingArgs.DescribeMidStall(request, kept: true);
                }

                if (ended)
                {
                    return parts.Count > 0 ? parts : throw new RecordingFailedException(ScreenRecordingArgs.DescribeFailure(request, result.Stderr));
                }

                if (paused)
                {
                    // Waits for Resume or Stop, and cancelling ct throws out of the wait. After a
                    // Stop the kept parts are returned; after a Resume the loop opens a new
                    // segment.
                    await _resume.Task.WaitAsync(ct).ConfigureAwait(false);
                    if (_stopRequested)
                    {
                        return parts.Count > 0 ? parts : throw new RecordingFailedException(ScreenRecordingArgs.DescribeFailure(request, result.Stderr));
                    }

                    continue;
                }

                // The backend ended on its own with something kept, for example at MaxDuration, so
                // the take is finished.
                if (wrote || parts.Count > 0)
                {
                    lock (_gate)
                    {
                        SetState(RecorderState.Stopping);
                    }

                    return parts;
                }

                // Nothing was kept: an automatic Desktop Duplication choice that failed early
                // retries the whole take with GDI and resets the total.
                if (backend == CaptureBackend.DesktopDuplication
                    && request.Backend == CaptureBackend.Auto
                    && elapsed < EarlyFailureWindow)
                {
                    backend = CaptureBackend.Gdi;
                    _accumulated = TimeSpan.Zero;
                    continue;
                }

                throw new RecordingFailedException(ScreenRecordingArgs.DescribeFailure(request, result.Stderr));
            }
            finally
            {
                // The watchdog may still fire after this dispose, which is why it catches
                // ObjectDisposedException.
                kill.Dispose();
            }
        }
        while (true);
    }

    private async Task<bool> WatchStartAsync(
        Task running, string capture, FlowSignal flowing,
        CancellationToken stop, CancellationTokenSource kill, CancellationToken ct)
    {
        // Polls every StartupPoll until progress is reported or the capture file has data. The
        // loop ends when the process ends, a graceful stop is asked or ct is cancelled.
        var waiting = _clock.Now;
        while (!running.IsCompleted && !stop.IsCancellationRequested && !ct.IsCancellationRequested)
        {
            if (flowing.IsFlowing || File.Exists(capture) && new FileInfo(capture).Length > 0)
            {
                lock (_gate)
                {
                    // Stop may have moved the state to Stopping in the meantime, and it is left as
                    // is.
                    if (State != RecorderState.Starting)
                    {
                        return false;
                    }

                    // Restarting the segment clock here keeps the startup wait out of the recorded
                    // time.
                    _startedAt = _clock.Now;

                    // The file only appears once a source gave the first frame, that is when the sound count should open.
                    _sound?.Open();
                    SetState(RecorderState.Recording);
                }

                return false;
            }

            // Returns true only after killing a backend that showed nothing within StartupTimeout.
            if (_clock.Now - waiting >= StartupTimeout)
            {
                kill.Cancel();
                return true;
            }

            // WhenAny does not throw when the delay is cancelled; the loop condition then sees ct.
            await Task.WhenAny(running, _clock.DelayAsync(StartupPoll, ct)).ConfigureAwait(false);
        }

        return false;
    }

    /// <summary>
    /// Cancels a segment whose clock stopped walking once a source has published one.
    /// </summary>
    private async Task WatchProgressAsync(
        Task running, FlowSignal flowing, StallFlag stall,
        CancellationTokenSource kill)
    {
        while (!running.IsCompleted)
        {
            await Task.WhenAny(running, Task.Delay(StallPoll)).ConfigureAwait(false);
            if (running.IsCompleted)
            {
                return;
            }

            lock (_gate)
            {
                // Checks are skipped unless the state is Recording with no stop or pause pending,
                // so a deliberate end is not taken for a stall.
                if (State != RecorderState.Recording || _stopRequested || _pauseRequested)
                {
                    continue;
                }
            }

            // LastAdvance stays null until ffmpeg reports a positive time, so no stall is declared
            // before the first reported time.
            var advanced = flowing.LastAdvance;
            if (advanced is TimeSpan last && _clock.Now - last >= ProgressStallTimeout)
            {
                stall.Set();
                try
                {
                    kill.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }

                return;
            }
        }
    }

    private static double LeadOf(FlowSignal flowing, TimeSpan segment)
    {
        // A non-positive segment or no reported time gives zero, and the negated comparison also
        // turns NaN into zero. Example: ffmpeg wrote 12.5 s during a 12 s segment, giving a lead
        // of 0.5 s; a negative difference is floored to zero.
        if (segment <= TimeSpan.Zero || !(flowing.Seconds > 0))
        {
            return 0;
        }

        return Math.Max(0, flowing.Seconds - segment.TotalSeconds);
    }

    private sealed record CapturedPart(string Path, double LeadSeconds);

    private sealed class StallFlag
    {
        /// <summary>
        /// Set by the watchdog task and read by the capture loop on another thread, hence volatile.
        /// </summary>
        private volatile bool _set;

        public bool IsSet => _set;

        public void Set() => _set = true;
    }

    /// <summary>
    /// What ffmpeg could actually write, against the wall clock asked for at the same moment.
    /// </summary>
    private sealed class FlowSignal : IProgress<FfmpegProgress>
    {
        private readonly IRecorderClock _clock;
        /// <summary>
        /// A lock separate from the recorder's _gate, so progress reports never take the recorder
        /// lock.
        /// </summary>
        private readonly object _gate = new();
        private volatile bool _flowing;
        private double _seconds;
        private TimeSpan? _lastAdvance;

        public FlowSignal(IRecorderClock clock) => _clock = clock;

        public bool IsFlowing => _flowing;

        public double Seconds
        {
            get
            {
                lock (_gate)
                {
                    return _seconds;
                }
            }
        }

        public TimeSpan? LastAdvance
        {
            get
            {
                lock (_gate)
                {
                    return _lastAdvance;
                }
            }
        }

        public void Report(FfmpegProgress value)
        {
            // Zero or negative times are ignored, so flowing means at least one real frame time
            // was reported.
            if (value.Seconds <= 0)
            {
                return;
            }

            _flowing = true;
            lock (_gate)
            {
                // LastAdvance moves only when the time grows. A repeating time leaves it old,
                // which lets the watchdog detect a stall.
                if (_lastAdvance is null || value.Seconds > _seconds)
                {
                    _seconds = value.Seconds;
                    _lastAdvance = _clock.Now;
                }
            }
        }
    }

    private void SetState(RecorderState state)
    {
        State = state;
        // Handlers run synchronously on the caller's thread, and most callers hold _gate at that
        // point; only Countdown events carry the remaining count.
        StateChanged?.Invoke(this, new RecorderStateChangedEventArgs(
            state, state == RecorderState.Countdown ? CountdownRemaining : 0));
    }

    private static string Tail(string stderr)
    {
        // Example: stderr ending in the lines "a" and "b" gives ": b"; empty or blank stderr gives
        // an empty string.
        var line = stderr
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .LastOrDefault();
        return string.IsNullOrEmpty(line) ? string.Empty : ": " + line;
    }

    private static void TryDelete(string directory)
    {
        // A missing folder is skipped, and IO or access errors are swallowed so cleanup never
        // throws.
        try
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, recursive: true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}
