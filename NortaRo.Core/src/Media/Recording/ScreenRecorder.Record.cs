using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Recording;

public sealed partial class ScreenRecorder
{
    /// <summary>
    /// Runs the countdown, captures the segments, joins them into <see cref="RecordingRequest.OutputPath"/>
    /// and draws the click highlights, pointer, keystroke captions, click sounds and computer sound over them.
    /// </summary>
    public async Task<RecordingResult> RecordAsync(RecordingRequest request, CancellationToken ct = default)
    {
        if (request.Validate() is { } problem)
            throw new ArgumentException(problem, nameof(request));

        CancellationTokenSource discard;
        lock (_gate)
        {
            if (State is not (RecorderState.Idle or RecorderState.Finished or RecorderState.Cancelled or RecorderState.Failed))
                throw new InvalidOperationException("A recording is already running.");
            _discard = discard = CancellationTokenSource.CreateLinkedTokenSource(ct);
            _stopRequested = false;
            _pauseRequested = false;
            _accumulated = TimeSpan.Zero;
            _finalElapsed = TimeSpan.Zero;
            _warning = null;
            _clicks.Clear();
            _keys.Clear();
            _pointer.Clear();
        }

        var token = discard.Token;
        var work = Path.Combine(Path.GetTempPath(), "nortaro-recording-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(work);
        IComputerSoundCapture? listening = null;
        try
        {
            if (request.CountdownSeconds > 0)
                await CountDownAsync(request.CountdownSeconds, token).ConfigureAwait(false);

            // The computer's sound is taken from the sound source, not from ffmpeg; its track only
            // counts frames while a segment is recording.
            if (request.SystemAudio is { IsComputerSound: true })
            {
                if (ComputerSoundSource is { IsAvailable: true } source)
                {
                    listening = source.Start((buffer, count) =>
                    {
                        ComputerSoundTrack? track;
                        lock (_gate) track = _sound;
                        track?.Write(buffer, count);
                    });
                    try
                    {
                        var track = new ComputerSoundTrack(Path.Combine(work, "computer-sound.wav"), listening.Format, _clock);
                        lock (_gate) _sound = track;
                    }
                    catch (ArgumentException)
                    {
                        AddWarning("The computer's sound comes in a format that cannot be recorded, so the recording has none.");
                    }
                }
                else
                {
                    AddWarning("The computer's sound cannot be recorded on this machine, so the recording has none.");
                }
            }

            var backend = await ChooseBackendAsync(request, token).ConfigureAwait(false);
            var parts = await CaptureAsync(request, backend, work, token).ConfigureAwait(false);
            var soundFile = FinishComputerSound(ref listening);

            List<RecordedClick> clicks;
            List<RecordedKey> keys;
            List<RecordedPointer> pointer;
            TimeSpan duration;
            lock (_gate)
            {
                if (State == RecorderState.Recording)
                    CloseSegmentClock();
                duration = _accumulated;
                _finalElapsed = duration;
                clicks = [.. _clicks];
                keys = [.. _keys];
                pointer = [.. _pointer];
            }

            var output = Path.GetFullPath(request.OutputPath);
            Directory.CreateDirectory(Path.GetDirectoryName(output)!);
            var seconds = duration.TotalSeconds;
            var size = ClickHighlights.PictureSize(request);
            var height = size?.Item2 ?? DefaultCaptionHeight;

            IReadOnlyList<ClickHighlight> highlights = request.HighlightClicks && size is { } picture
                ? ClickHighlights.Build(clicks, picture.Item1, picture.Item2, seconds)
                : [];
            var font = request.ShowKeystrokes && File.Exists(request.KeystrokeFont) ? request.KeystrokeFont : null;
            IReadOnlyList<KeystrokeCaption> captions = font is not null ? KeystrokeCaptions.Build(keys, seconds) : [];
            var files = captions.Count > 0 ? KeystrokeCaptions.WriteTextFiles(captions, Path.Combine(work, "keys")) : [];
            string? pointerFile = null;
            if (request.Pointer is { } effects && pointer.Count > 0)
            {
                var path = PointerTrack.Path(pointer, request.Fps, seconds, effects.Smooth);
                pointerFile = Path.Combine(work, "pointer.txt");
                File.WriteAllText(pointerFile, PointerTrack.Commands(path, request.Fps, PointerTrack.Size(height, effects.Scale), effects.Highlight));
            }
            var ticks = request.ClickSounds ? ClickSounds.Times(clicks, seconds) : [];
            var recordedAudio = request.Microphone is not null || request.SystemAudio is { IsComputerSound: false };

            var graph = highlights.Count > 0 || pointerFile is not null || captions.Count > 0
                ? PostGraph(highlights, captions, files, height, font, request.Pointer, pointerFile)
                : null;
            var audioGraph = ticks.Count > 0 || soundFile is not null
                ? SoundGraph(ticks, recordedAudio, soundFile is not null, seconds)
                : null;

            if (graph is null && audioGraph is null)
            {
                var joined = await JoinAsync(parts, work, output, token).ConfigureAwait(false);
                if (!joined.Success)
                    throw new RecordingFailedException(ScreenRecordingArgs.DescribeFailure(request, joined.Stderr));
            }
            else
            {
                var joinedPath = Path.Combine(work, "joined" + Path.GetExtension(output));
                var joined = await JoinAsync(parts, work, joinedPath, token).ConfigureAwait(false);
                if (!joined.Success)
                    throw new RecordingFailedException(ScreenRecordingArgs.DescribeFailure(request, joined.Stderr));
                await PostPassAsync(joinedPath, output, graph, audioGraph,
                    soundFile is not null ? [soundFile] : Array.Empty<string>(), token).ConfigureAwait(false);
            }

            lock (_gate) SetState(RecorderState.Finished);
            return new RecordingResult(output, duration, _warning)
            {
                Clicks = clicks,
                Keys = keys,
                Pointer = pointer,
            };
        }
        catch (OperationCanceledException)
        {
            lock (_gate) SetState(RecorderState.Cancelled);
            throw;
        }
        catch
        {
            lock (_gate) SetState(RecorderState.Failed);
            throw;
        }
        finally
        {
            FinishComputerSound(ref listening);
            lock (_gate)
            {
                _discard = null;
                _segmentStop?.Dispose();
                _segmentStop = null;
            }
            discard.Dispose();
            TryDelete(work);
        }
    }
}
