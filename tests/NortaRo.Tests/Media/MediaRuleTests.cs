using NortaRo.Core.Media;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;
using Xunit;

namespace NortaRo.Tests.Media;

/// <summary>The rules the media jobs rest on: finding ffmpeg, caption times and files, edit time maps.</summary>
public sealed class MediaRuleTests : MediaTestFiles
{
    [Fact]
    public async Task WithoutFfmpegRunsFailAndWaveformsFallBack()
    {
        var none = new FfmpegRunner(new FfmpegLocator(Folder, () => string.Empty));

        Assert.Null(await new FfmpegLocator(Folder, () => string.Empty).GetAsync());
        // With no ffmpeg found, a run fails with its own exception rather than a process error.
        await Assert.ThrowsAsync<FfmpegNotAvailableException>(() => none.RunAsync(["-version"]));
        var wav = await MakeToneGapToneAsync("tone.wav");
        // The ffmpeg waveform gives null instead of throwing, which lets the composite fall back
        // to reading the WAV.
        Assert.Null(await new FfmpegWaveformProvider(none).GetPeaksAsync(wav, 10));
        Assert.NotNull(await new CompositeWaveformProvider(new FfmpegWaveformProvider(none), new WavWaveformProvider()).GetPeaksAsync(wav, 10));
    }

    [Fact]
    public async Task UserPathWinsAndABadOneIsNotUsed()
    {
        var found = await Locator.GetAsync();
        Assert.NotNull(found);

        var locator = new FfmpegLocator(Folder, () => string.Empty) { UserPath = found!.Path };
        Assert.Equal(FfmpegSource.UserSetting, (await locator.GetAsync())!.Source);
        // A user path to nothing is not used, and with the other sources empty nothing is found.
        locator.UserPath = PathOf("no-such-ffmpeg");
        Assert.Null(await locator.GetAsync());
    }

    /// <summary>
    /// Hours are optional, and the fraction may follow a dot or a comma. '.07' is read as 70 ms, as
    /// a decimal fraction and not as a count of milliseconds.
    /// </summary>
    [Theory]
    [InlineData("00:01:02.500", 62.5)]
    [InlineData("01:02.5", 62.5)]
    [InlineData("1:00:00,250", 3600.25)]
    [InlineData("0:00:03.07", 3.07)]
    public void CaptionTimesReadInEveryFormatsShape(string text, double seconds)
    {
        Assert.True(CaptionTime.TryParse(text, out var read));
        Assert.Equal(seconds, read, 3);
    }

    /// <summary>
    /// Minutes past 59, a bare seconds value and non-digits are all refused.
    /// </summary>
    [Theory]
    [InlineData("00:61:00.000")]
    [InlineData("12.5")]
    [InlineData("aa:bb:cc.ddd")]
    public void MalformedCaptionTimesAreRefused(string text) => Assert.False(CaptionTime.TryParse(text, out _));

    [Fact]
    public void BrokenCaptionsAreSkippedWithAWarning()
    {
        // The second cue ends before it starts. It is skipped and named in a warning, while the
        // first cue is kept.
        var result = CaptionFormats.ParseAny("WEBVTT\n\n00:00:01.000 --> 00:00:02.000\nGood\n\n00:00:05.000 --> 00:00:04.000\nBackwards\n");

        Assert.Equal("Good", Assert.Single(result.Cues).Text);
        Assert.Contains("ends before it starts", Assert.Single(result.Warnings));
        Assert.NotEmpty(CaptionFormats.ParseAny("just some text").Warnings);
        // An extension that names no caption format is written as WebVTT.
        Assert.Equal(".vtt", CaptionFormats.WriterForPath("captions.txt").Extension);
    }

    [Fact]
    public void TimeMapShrinksRangesAcrossACutAndDropsRemovedOnes()
    {
        // Cutting 2..4 from ten seconds moves later times back by 2: 7 becomes 5, and the range
        // 1..5 across the cut becomes 1..3.
        IMediaTimeMap map = new EditListTimeMap(MediaEditList.FromLength(10).Delete(2, 4));

        Assert.Equal(8.0, map.NewLength);
        Assert.Equal((1.0, 3.0), map.Range(1, 5)!.Value);
        Assert.Equal((2.0, 3.0), map.Range(3, 5)!.Value);
        Assert.Null(map.Range(2.5, 3.5));
        Assert.Equal(5.0, map.Point(7));
    }
}
