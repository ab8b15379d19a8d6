using NortaRo.Core.Media.Editing;
using Xunit;

namespace NortaRo.Tests.Media;

/// <summary>A picture inserted into a video that is not 16:9 and not cropped.</summary>
public sealed class VideoPictureInsertTests : MediaTestFiles
{
    [Fact]
    public async Task PictureInsertedIntoAVideoWithoutCropIsApplied()
    {
        var source = await MakeVideoAsync("clip.mp4", 2);
        var picture = PathOf("still.png");
        Assert.True((await Runner.RunAsync(["-hide_banner", "-y", "-loglevel", "error", "-nostdin",
            "-f", "lavfi", "-i", "color=c=red:size=200x100", "-frames:v", "1", picture])).Success);
        var spec = new VideoEditSpec { Cuts = MediaEditList.FromLength(2).InsertStill(1, picture, 1) };
        var output = PathOf("clip-edited.mp4");

        await Transcoder.RunGraphAsync(VideoEditArgs.Build(source, output, spec, 2, hasAudio: true), output, spec.ResultLength);

        // The kept footage and the picture share one frame size, so the three pieces join.
        var info = await Probe.ProbeAsync(output);
        Assert.InRange(info.DurationSeconds, 2.8, 3.2);
        Assert.Equal(VideoEditArgs.StillSize(spec), (info.DisplayWidth, info.DisplayHeight));
    }
}
