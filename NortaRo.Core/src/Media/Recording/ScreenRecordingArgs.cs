using System.Globalization;

namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Builds the ffmpeg arguments for a recording session.
///
/// These are pure functions on purpose: a wrong filter string is the easiest way
/// to record nothing, and that is exactly the kind of bug that passes a unit test
/// that calls the recorder — unless the assertion is on the exact command line.
/// </summary>
public static class ScreenRecordingArgs
{
    public const string VideoPreset = "veryfast";

    /// <summary>
    /// Constant rate factor for the finished pieces. They are joined without
    /// re-encoding (<see cref="Remux"/> writes <c>-c copy</c>), so whatever this is
    /// is what plays back.
    /// </summary>
    public const int VideoCrf = 23;
    public const int AudioKbps = 128;

    /// <summary>
    /// Number of packets ffmpeg is allowed to queue from one input. A DirectShow
    /// camera and microphone deliver on their own schedules, so each capture input
    /// gets a queue of this size.
    /// </summary>
    public const int ThreadQueueSize = 512;

    /// <summary>
    /// The DXGI Desktop Duplication lavfi source. Some ffmpeg builds for Windows ship
    /// without it, so the recorder probes for it before asking for a live-capture run
    /// and falls back to <c>gdigrab</c>. Kept here rather than inlined in
    /// <see cref="Record"/> so the probe and the command line can never name two
    /// different filters.
    /// </summary>
    public const string DdagrabFilter = "ddagrab";

    /// <summary>Gap between the overlay and the video's edge, in pixels.</summary>
    public const int CameraMargin = 16;

    /// <summary>
    /// Width of the camera overlay when there is no valid region to scale it
    /// against: window captures and captures of the whole desktop. Otherwise the
    /// overlay is the request's percentage of the region's width (see
    /// <see cref="CameraWidth"/>).
    /// </summary>
    public const int FallbackCameraWidth = 320;

    /// <summary>Scales a picture down to even sides, which <c>yuv420p</c> needs.</summary>
    private const string EvenSize = "scale=trunc(iw/2)*2:trunc(ih/2)*2";

    /// <summary>
    /// The capture backend a request will actually be recorded with, now that the
    /// filters <em>this</em> ffmpeg has are known. <see cref="CaptureBackend.Automatic"/>
    /// never reaches an input: anything that is not a screen capture, and any
    /// ffmpeg without the filter, falls back to <c>gdigrab</c>.
    /// </summary>
    public static CaptureBackend Resolve(RecordingRequest request, bool hasDdagrab)
        => request.Target != RecordingTarget.Screen ? CaptureBackend.Gdi
           : request.Backend == CaptureBackend.Automatic ? hasDdagrab ? CaptureBackend.DesktopDuplication : CaptureBackend.Gdi
           : request.Backend;

    /// <summary>
    /// The whole ffmpeg command line for a live recording, ending with the output
    /// file. Pass the result to <see cref="Media.Media.StartAsync"/> with no extra
    /// flags. <paramref name="backend"/> is the already-resolved
    /// <see cref="Resolve(RecordingRequest, bool)"/> and decides how the picture is
    /// captured; the audio is the same either way.
    /// </summary>
    public static List<string> Record(RecordingRequest request, CaptureBackend backend, string output)
    {
        var a = new List<string>(Prefix);

        // The frame rate goes in as invariant text because it is reused for -framerate, the
        // ddagrab source, -r and -g, and all four must agree.
        var fps = Inv(request.Fps);
        if (request.Target == RecordingTarget.Camera)
        {
            AddCamera(a, request.Camera);
        }
        else if (backend == CaptureBackend.DesktopDuplication && request.Target == RecordingTarget.Screen)
        {
            // The pointer is always taken from the request and never left to the
            // filter's own default.
            a.AddRange(["-f", "lavfi",
                        "-i", $"{DdagrabFilter}=output_idx=0:framerate={fps}:draw_mouse={(request.CapturePointerPixels ? 1 : 0)},hwdownload,format=bgra"]);
        }
        else
        {
            // gdigrab takes the pointer setting from the request as well.
            a.AddRange(["-thread_queue_size", Inv(ThreadQueueSize), "-f", "gdigrab", "-framerate", fps, "-draw_mouse", request.CapturePointerPixels ? "1" : "0"]);
            if (request.Target == RecordingTarget.Window)
            {
                a.AddRange(["-i", "title=" + request.WindowTitle]);
            }
            else if (request.Region is { IsValid: true } region)
            {
                var r = region.Even();
                a.AddRange(["-offset_x", Inv(r.X), "-offset_y", Inv(r.Y), "-video_size", $"{r.Width}x{r.Height}", "-i", "desktop"]);
            }
            else
            {
                a.AddRange(["-i", "desktop"]);
            }
        }

        var pip = request.IsPictureInPicture;
        if (pip)
        {
            AddCamera(a, request.Camera);
        }
        // Input indices are positional: audio inputs start after one or two video inputs, so the
        // first audio stream is 1:a without the camera and 2:a with it.
        var videoInputs = pip ? 2 : 1;

        var audio = new List<AudioInputDevice>();
        if (request.Microphone is not null)
        {
            audio.Add(request.Microphone);
        }
        // The second audio input is only added when it is not flagged as computer
        // sound. See <see cref="AudioInputDevice.IsComputerSound"/>.
        if (request.SystemAudio is { IsComputerSound: false } computerSound)
        {
            audio.Add(computerSound);
        }
        foreach (var device in audio)
        {
            // Each audio device becomes its own dshow input in list order, microphone first, which
            // is the order the amix and -map labels below assume.
            a.AddRange(["-thread_queue_size", Inv(ThreadQueueSize), "-f", "dshow", "-i", "audio=" + device.Name]);
        }

        var filters = new List<string>();
        var video = "0:v";
        if (pip)
        {
            // The camera is scaled to a fixed width with -2 for the height, keeping its aspect
            // ratio with an even height; the overlaid result is then evened again because the main
            // picture may have odd sides.
            filters.Add($"[1:v]scale={Inv(CameraWidth(request))}:-2[cam];" +
                        $"[0:v][cam]overlay={CameraOverlayPosition(request.CameraCorner)},{EvenSize}[v]");
            video = "[v]";
        }

        // Two audio inputs are mixed into one track rather than both written out;
        // "duration=longest" keeps the two from disagreeing about how long the
        // recording is.
        string? audioMap = audio.Count == 1 ? $"{videoInputs}:a" : null;
        if (audio.Count == 2)
        {
            filters.Add($"[{videoInputs}:a][{videoInputs + 1}:a]amix=inputs=2:duration=longest:normalize=0[a]");
            audioMap = "[a]";
        }

        // -vf and -filter_complex are never both written for the video: when there is no overlay
        // the only complex filter can be the audio mix.
        if (!pip)
        {
            // A window or region can have odd sides, which `yuv420p` cannot encode.
            // The overlay path already evens its output; this does the same for the
            // straight capture.
            a.AddRange(["-vf", EvenSize]);
        }

        if (filters.Count > 0)
        {
            a.AddRange(["-filter_complex", string.Join(";", filters)]);
        }

        a.AddRange(["-r", fps]);
        // libx264 for every piece: the finished recording will be concatenated with
        // <c>-c copy</c>, so every piece, whatever produced it, has to decode like
        // the next. A keyframe every second (<c>-g</c> set to the frame rate).
        a.AddRange(["-c:v", "libx264", "-preset", VideoPreset, "-crf", Inv(VideoCrf), "-pix_fmt", "yuv420p",
                    "-g", fps]);

        // Once any -map is given ffmpeg stops choosing streams itself, so the video is mapped
        // explicitly next to the audio.
        if (audioMap is not null)
        {
            a.AddRange(["-map", video, "-map", audioMap, "-c:a", "aac", "-b:a", Inv(AudioKbps) + "k"]);
        }
        else if (pip)
        {
            a.AddRange(["-map", video]);
        }

        // Progress goes to stdout every half second as key=value lines; with -loglevel error,
        // stderr is left holding only errors, which DescribeFailure reads.
        a.AddRange(["-progress", "pipe:1", "-stats_period", "0.5"]);
        // The output path is made absolute so it does not depend on the working directory ffmpeg
        // is started in.
        a.Add(Path.GetFullPath(output));
        return a;
    }

    /// <summary>
    /// Width of the camera overlay in pixels: the request's percentage (clamped to
    /// 10–50) of the even-sized region's width, rounded down to an even number.
    /// Window captures and captures without a valid region use
    /// <see cref="FallbackCameraWidth"/>.
    /// </summary>
    public static int CameraWidth(RecordingRequest request)
    {
        if (request.Target == RecordingTarget.Window || request.Region is not { IsValid: true } region)
        {
            return FallbackCameraWidth;
        }

        var percent = Math.Clamp(request.CameraPercent, 10, 50);
        // Example: a 1920-wide region at 25% gives 480; at 10% of a 100-wide region the 10 would
        // be raised to the 16-pixel margin. & ~1 clears the low bit, so an odd result such as 97
        // becomes 96.
        return Math.Max(CameraMargin, region.Even().Width * percent / 100) & ~1;
    }

    /// <summary>The overlay filter's position for the chosen corner, <see cref="CameraMargin"/> from the edges.</summary>
    public static string CameraOverlayPosition(CameraCorner corner)
    {
        var margin = Inv(CameraMargin);
        // Left corners sit at the margin; right corners are placed by the filter's own expression,
        // so the position holds whatever size the main video or overlay ends up.
        var x = corner is CameraCorner.BottomLeft or CameraCorner.TopLeft ? margin : "main_w-overlay_w-" + margin;
        var y = corner is CameraCorner.TopRight or CameraCorner.TopLeft ? margin : "main_h-overlay_h-" + margin;
        return "x=" + x + ":y=" + y;
    }

    private static void AddCamera(List<string> args, VideoInputDevice camera)
        => args.AddRange(["-thread_queue_size", Inv(ThreadQueueSize), "-f", "dshow", "-rtbufsize", "256M", "-i", "video=" + camera.Name]);

    /// <summary>
    /// <paramref name="leadSeconds"/> skips that much of the source before writing,
    /// with the seek placed before the input. <c>0</c> when the caller has already
    /// keyframed at the cut.
    /// </summary>
    public static List<string> Remux(string input, string output, double leadSeconds = 0)
        => [..Prefix, "-nostdin", .. Lead(leadSeconds), "-i", Path.GetFullPath(input),
            "-c", "copy", "-movflags", "+faststart", Path.GetFullPath(output)];

    /// <summary>
    /// Nothing to seek over for a lead of 50 ms or less, so those keep the seek off
    /// the command line entirely.
    /// </summary>
    private static string[] Lead(double seconds) => seconds > .05
        ? ["-ss", seconds.ToString("0.###", CultureInfo.InvariantCulture)]
        : [];

    /// <summary>
    /// -safe 0 lets the list name absolute paths, which ConcatList always writes.
    /// </summary>
    public static List<string> Concat(string listFile, string output)
        => [..Prefix, "-nostdin", "-f", "concat", "-safe", "0", "-i", Path.GetFullPath(listFile),
            "-c", "copy", "-movflags", "+faststart", Path.GetFullPath(output)];

    /// <summary>
    /// The concat demuxer's list file. Paths contain backslashes on Windows and
    /// single quotes are legal in file names, so each path is single-quoted with
    /// its quotes escaped and its separators normalized — getting this wrong
    /// produces a file ffmpeg cannot parse, which is the most confusing failure
    /// left in this pipeline.
    /// </summary>
    public static string ConcatList(IEnumerable<string> parts)
        => ConcatList(parts.Select(p => (Path: p, LeadSeconds: 0d)));

    /// <summary>
    /// `inpoint` makes the concat demuxer begin each piece at that offset rather
    /// than at its first frame.
    /// </summary>
    public static string ConcatList(IEnumerable<(string Path, double LeadSeconds)> parts)
        => string.Concat(parts.Select(p => "file '" + Path.GetFullPath(p.Path).Replace('\\', '/').Replace("'", "'\\''") + "'\n"
            + (p.LeadSeconds > .05 ? "inpoint " + p.LeadSeconds.ToString("0.###", CultureInfo.InvariantCulture) + "\n" : string.Empty)));

    /// <summary>
    /// A one-line reason for a failed start, written for the learner. ffmpeg's own
    /// stderr means nothing to anyone outside this file; and whatever we print must
    /// carry the window's name where there is one, so it can be acted on.
    /// </summary>
    public static string DescribeFailure(RecordingRequest request, string stderr)
    {
        // Matching ignores case, and the checks run in order: the first phrase found decides the
        // message.
        bool Says(string text) => stderr.Contains(text, StringComparison.OrdinalIgnoreCase);

        // Another program holds the device. The learner has to act, not retry.
        if (Says("already in use") || Says("Could not run graph"))
        {
            return "The webcam or microphone is being used by another program. Close that program and try again.";
        }

        // Unplugged, renamed, or renumbered since the list was read — checked
        // before the window branch so a missing <em>camera</em> is not reported
        // as a window problem.
        if (Says("Could not find video") || Says("Could not find audio"))
        {
            return "The webcam or microphone could not be found. Check that it is plugged in and allowed in the Windows privacy settings.";
        }

        if (Says("Can't find window"))
        {
            return "The window \"" + request.WindowTitle + "\" could not be found. It may have been closed or renamed: refresh the list and choose it again.";
        }

        // Otherwise the last non-blank stderr line is shown; an empty stderr gives the sentence
        // without a colon.
        var last = stderr.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault();
        return (request.Target == RecordingTarget.Camera ? "The webcam" : "The screen") + " could not be recorded"
            + (string.IsNullOrEmpty(last) ? "" : ": " + last) + ".";
    }

    /// <summary>
    /// A one-line reason for the stall guard firing before anything arrived.
    /// </summary>
    public static string DescribeStall(RecordingRequest request)
        => request.Camera is null && request.Microphone is null && request.SystemAudio is null
            ? "Recording did not start: no picture arrived from the screen. The screen may be locked, or another program may block screen capture."
            : "Recording did not start: no picture or sound arrived from the device. It may be in use by another program or blocked in the Windows privacy settings.";

    /// <summary>
    /// A one-line reason for the same guard firing mid-session, when the take
    /// <em>was</em> going. It is worded differently from
    /// <see cref="DescribeStall(RecordingRequest)"/>, and says whether what was
    /// recorded before the stall was kept.
    /// </summary>
    public static string DescribeMidStall(RecordingRequest request, bool kept)
    {
        var what = request.Target == RecordingTarget.Camera ? "the camera" : "the screen";
        var cause = request.Target == RecordingTarget.Camera
            ? "The camera may have been disconnected or taken by another program."
            : "The screen may have been locked.";
        var seconds = (int)ScreenRecorder.ProgressStallTimeout.TotalSeconds;

        return kept
            ? $"The recording stopped by itself: no picture arrived from {what} for {seconds} seconds. {cause} What was recorded before that was kept."
            : $"The recording stopped: no picture arrived from {what} for {seconds} seconds. {cause}";
    }

    /// <summary>
    /// Lists the DirectShow devices. dshow prints video devices under the
    /// "DirectShow video devices" heading and audio devices under "DirectShow audio
    /// devices"; newer builds instead name each device once and tag its kind in
    /// parentheses, so a device is audio when any comma-separated tag is
    /// <c>audio</c>. <c>Alternative name</c> lines are skipped.
    /// </summary>
    public static List<string> ListAudioDevices()
        => ["-hide_banner", "-nostdin", "-list_devices", "true", "-f", "dshow", "-i", "dummy"];

    /// <summary>
    /// One line per ffmpeg filter — the only report this build gives of what it can
    /// actually run.
    /// </summary>
    public static List<string> ListFilters() => ["-hide_banner", "-nostdin", "-filters"];

    /// <summary>
    /// Whether the output of <see cref="ListFilters"/> lists the named filter.
    /// </summary>
    public static bool HasFilter(string filtersOutput, string name)
        => System.Text.RegularExpressions.Regex.IsMatch(filtersOutput, @"^\s*[A-Z.|]{2,4}\s+" + System.Text.RegularExpressions.Regex.Escape(name) + @"\s", System.Text.RegularExpressions.RegexOptions.Multiline);

    /// <summary>
    /// Audio devices from a dshow device listing; a name that looks like a loopback
    /// device is flagged as computer sound.
    /// </summary>
    public static IReadOnlyList<AudioInputDevice> ParseAudioDevices(string stderr)
        => ParseDevices(stderr, "audio")
            .Select(name => new AudioInputDevice(
                name, LoopbackHints.Any(h => name.Contains(h, StringComparison.OrdinalIgnoreCase))))
            .ToList();

    public static IReadOnlyList<VideoInputDevice> ParseVideoDevices(string stderr)
        => ParseDevices(stderr, "video").Select(name => new VideoInputDevice(name)).ToList();

    private static List<string> ParseDevices(string stderr, string kind)
    {
        var names = new List<string>();
        var section = false;
        foreach (var line in stderr.Split('\n'))
        {
            var trimmed = line.Trim();
            if (trimmed.Contains("DirectShow audio devices", StringComparison.OrdinalIgnoreCase))
            {
                section = kind == "audio";
            }
            else if (trimmed.Contains("DirectShow video devices", StringComparison.OrdinalIgnoreCase))
            {
                section = kind == "video";
            }
            else if (!trimmed.Contains("Alternative name", StringComparison.OrdinalIgnoreCase))
            {
                var match = System.Text.RegularExpressions.Regex.Match(
                    trimmed, "\"(?<name>[^\"]+)\"\\s*(?<kind>\\((?<type>[a-z, ]+)\\))?");
                // A tagged line decides by its own tag and ignores the section heading; an
                // untagged line counts only inside the matching heading's section.
                if (match.Success
                    && (match.Groups["type"].Success
                        ? match.Groups["type"].Value.Split(',').Any(t => t.Trim() == kind)
                        : section))
                {
                    // A name listed more than once is kept once.
                    var name = match.Groups["name"].Value;
                    // Only the first copy is kept, so the order follows the listing; a linear
                    // Contains is fine for a device list this short.
                    if (!names.Contains(name))
                    {
                        names.Add(name);
                    }
                }
            }
        }

        return names;
    }

    /// <summary>
    /// The learner's choice, matched against what the machine actually has now.
    /// Exact first (ignoring case), then the <em>one</em> device whose name starts
    /// with it. Two or more prefix matches are refused rather than guessed between.
    /// </summary>
    public static AudioInputDevice? MatchDevice(IReadOnlyList<AudioInputDevice> devices, string name)
        => devices.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase))
           ?? (devices.Where(d => d.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToList() is [{ } only] ? only : null);

    /// <summary>
    /// Numbers on the command line must not pick up the machine's culture, such as a comma or
    /// grouping separator.
    /// </summary>
    private static string Inv(int value) => value.ToString(CultureInfo.InvariantCulture);

    private static readonly string[] Prefix = ["-hide_banner", "-y", "-loglevel", "error"];

    private static readonly string[] LoopbackHints = ["stereo mix", "what u hear", "virtual-audio-capturer", "loopback", "wave out mix"];
}
