using NortaRo.Core.Media;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Media;

/// <summary>Jobs 41-45: media made with ffmpeg, probed, converted, edited, trimmed and listened to.</summary>
public sealed class MediaJobTests : MediaTestFiles
{
    [Fact]
    public async Task ProbeReadsTheMadeVideo()
    {
        var info = await Probe.ProbeAsync(await MakeVideoAsync("clip.mp4"));

        Assert.True(info.HasVideo);
        Assert.True(info.HasAudio);
        Assert.Equal((320, 240), (info.DisplayWidth, info.DisplayHeight));
        Assert.InRange(info.DurationSeconds, 2.9, 3.1);
    }

    [Fact]
    public async Task VideoThatBrowsersCannotPlayIsConvertedForTheWeb()
    {
        var analysis = await Ingest.AnalyzeAsync(await MakeVideoAsync("clip.avi"));
        Assert.True(analysis.NeedsConversion);
        Assert.Equal((true, false), MediaIngestService.Decide(ImportConversionMode.WhenNeeded, analysis));
        Assert.Equal((false, true), MediaIngestService.Decide(ImportConversionMode.Ask, analysis));

        var output = await Ingest.ConvertAsync(analysis, new WebTranscodeOptions(), PathOf("web"));

        var info = await Probe.ProbeAsync(output);
        Assert.Equal(".mp4", Path.GetExtension(output));
        Assert.Equal(("h264", "aac"), (info.Video!.Codec, info.Audio!.Codec));
        Assert.True(WebCompatibility.Evaluate(info, ".mp4").IsWebFriendly);
    }

    [Fact]
    public async Task VideoEditSpecCutsAndSpeedsUp()
    {
        var source = await MakeVideoAsync("talk.mp4", 4);
        // Deleting 1..2 from four seconds keeps 0..1 and 2..4, which is three seconds. At speed 2
        // that plays in 1.5 seconds, hence the range 1.3..1.7.
        var spec = new VideoEditSpec { Cuts = MediaEditList.FromLength(4).Delete(1, 2), Speed = 2 };
        var output = PathOf("talk-edited.mp4");

        await Transcoder.RunGraphAsync(VideoEditArgs.Build(source, output, spec, 4, hasAudio: true), output, spec.TimeMap.NewLength ?? 0);

        // Three seconds are kept and played twice as fast; what was cut has no place any more.
        var info = await Probe.ProbeAsync(output);
        Assert.InRange(info.DurationSeconds, 1.3, 1.7);
        Assert.True(info.HasAudio);
        // Source second 3 is one second after the cut, so (3 - 1) / 2 = 1 second in the output.
        Assert.Equal(1.0, spec.TimeMap.Point(3)!.Value, 3);
        Assert.Null(spec.TimeMap.Point(1.5));
    }

    [Fact]
    public async Task AudioEditCutsAndTheWaveformShowsWhatIsLeft()
    {
        var source = await MakeToneGapToneAsync("voice.wav");
        // Deleting 0..1 from three seconds leaves two, hence 1.9..2.1.
        var spec = new AudioEditSpec { Cuts = MediaEditList.FromLength(3).Delete(0, 1) };
        var output = PathOf("voice-edited.wav");

        await Transcoder.RunGraphAsync(AudioEditArgs.Build(source, output, spec, 44100, 1), output, spec.ResultLength);

        // The first tone is gone: silence, then the second tone (ffmpeg's sine peaks at 1/8).
        Assert.InRange((await Probe.ProbeAsync(output)).DurationSeconds, 1.9, 2.1);
        // The WAV reader and the ffmpeg reader must both give the same picture.
        foreach (IWaveformProvider provider in new IWaveformProvider[] { new WavWaveformProvider(), new FfmpegWaveformProvider(Runner) })
        {
            // 20 peaks over two seconds are 0.1 s each. Peaks 0-7 (up to 0.8 s) must be silence
            // and peaks 12 on (from 1.2 s) tone. The peaks in between are left unchecked so that
            // the edge may fall anywhere there.
            var peaks = await provider.GetPeaksAsync(output, 20);
            Assert.NotNull(peaks);
            Assert.True(peaks!.Take(8).Max() < 0.01);
            Assert.True(peaks.Skip(12).Min() > 0.05);
        }
    }

    [Fact]
    public void ClippedAudioPeaksAtFullScale()
    {
        var peaks = new PeakAccumulator();
        // Two bytes per 16-bit sample, so this is exactly one peak's worth of samples, and one
        // peak comes out.
        var samples = new byte[PeakAccumulator.SamplesPerPeak * 2];
        for (int i = 1; i < samples.Length; i += 2) samples[i] = 0x80; // -32768, little-endian

        peaks.Add(samples);

        // The magnitude of -32768 is one more than the largest positive sample, yet it must still
        // be reported as exactly 1.
        Assert.Equal([1f], peaks.Snapshot());
    }

    [Fact]
    public async Task QuickTrimCutsTheFileToTheTrimmedPart()
    {
        var source = await MakeToneGapToneAsync("intro.wav");
        var info = await Probe.ProbeAsync(source);
        // TrimEnd is a time in the file: keeping 1..2.5 gives 1.5 seconds, hence 1.4..1.6 and a
        // shift of 1 second.
        var media = new AudioObject { TrimStart = 1, TrimEnd = 2.5 };

        var plan = MediaFilePlanner.Trim(media, info, ".wav", bakeFadesAndVolume: false)!;
        var output = PathOf("intro" + plan.NameSuffix + plan.Extension);
        await Ingest.RunEditAsync(plan.Title, source, output, plan.Spec, info);

        Assert.InRange((await Probe.ProbeAsync(output)).DurationSeconds, 1.4, 1.6);
        Assert.True(plan.Change.TrimBaked);
        Assert.Equal(1.0, plan.Change.ShiftSeconds);
        // An object with no trim needs no new file, so no plan is made.
        Assert.Null(MediaFilePlanner.Trim(new AudioObject(), info, ".wav", bakeFadesAndVolume: false));
    }

    [Fact]
    public async Task SpeechDetectionFindsTheTwoSpokenParts()
    {
        var source = await MakeToneGapToneAsync("speech.wav", gap: 1.5);
        ISpeechDetector detector = new FfmpegSpeechDetector(Runner);

        var regions = await detector.DetectAsync(source, 3.5, new SpeechDetectOptions());

        Assert.Equal(2, regions.Count);
        // The ranges leave room for the detector's edges: the first part ends near 1 s and the
        // second starts near 2.5 s.
        Assert.InRange(regions[0].Start, 0, 0.2);
        Assert.InRange(regions[0].End, 0.8, 1.3);
        Assert.InRange(regions[1].Start, 2.2, 2.7);
    }

    [Fact]
    public async Task StepsTakeTheirPicturesFromTheRecording()
    {
        var video = await MakeVideoAsync("recording.mp4", 2);
        var steps = RecordingSteps.Build([new RecordedClick(0.5, 10, 20), new RecordedClick(1.5, 100, 50)], duration: 2);

        var made = await RecordingSteps.ExtractAsync(Runner, video, [.. steps, new RecordedStep(9, 0, 0, "After the end")], PathOf("steps"));

        // One picture per click; a step past the end of the video has no frame and is left out.
        Assert.Equal(2, steps.Count);
        Assert.Equal(steps, made.Select(m => m.Step));
        // 0x89 is the first byte of the PNG signature, so each picture is written as PNG.
        Assert.All(made, m => Assert.Equal(0x89, File.ReadAllBytes(m.Png)[0]));
    }

    [Theory]
    [InlineData(CaptionFormat.WebVtt)]
    [InlineData(CaptionFormat.SubRip)]
    [InlineData(CaptionFormat.Sbv)]
    [InlineData(CaptionFormat.SubViewer)]
    public async Task CaptionsRoundTripInEachFormat(CaptionFormat format)
    {
        // Fractional times and a two-line text check that both survive each format exactly.
        CaptionCueData[] cues = [new(0.5, 2.25, "Welcome to the course."), new(3, 4.5, "Let's begin.\nTwo lines.")];
        var file = PathOf("captions" + CaptionFormats.WriterFor(format).Extension);

        await CaptionFormats.ExportAsync(file, cues);
        var read = await CaptionFormats.ImportAsync(file);

        // The written text must be recognised as the same format it was written in.
        Assert.Equal(format, CaptionFormats.Detect(await File.ReadAllTextAsync(file))!.Format);
        Assert.Empty(read.Warnings);
        Assert.Equal(cues.Select(c => (c.Start, c.End, c.Text)), read.Cues.Select(c => (c.Start, c.End, c.Text)));
    }

    [Theory]
    [InlineData(CaptionFormat.WebVtt)]
    [InlineData(CaptionFormat.SubRip)]
    [InlineData(CaptionFormat.Sbv)]
    public async Task BlankLinesInsideACaptionDoNotSplitIt(CaptionFormat format)
    {
        var file = PathOf("blank" + CaptionFormats.WriterFor(format).Extension);

        await CaptionFormats.ExportAsync(file, [new(0.5, 2.25, "One\n\n\nTwo")]);

        // A blank line ends a cue in these formats. The text must read back as one cue, with the
        // blank lines gone and a single line break left.
        Assert.Equal("One\nTwo", Assert.Single((await CaptionFormats.ImportAsync(file)).Cues).Text);
    }
}
