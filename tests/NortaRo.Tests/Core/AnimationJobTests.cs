/*
 * Tests the animation pipeline end to end: effects, emphasis and motion paths are added through
 * undoable document commands, sampled through TimelinePlayback, AnimationPreview and
 * TransitionFrames, saved and reloaded, and undone. Other tests exercise the pure helpers for
 * slide transitions, rehearsed timings, timeline spans and snapping on hand-built values. Each
 * test that saves works in the scratch folder from CoreTestFiles.
 */
using NortaRo.Core;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 29-31: animations, slide transitions and the timeline.</summary>
public sealed class AnimationJobTests : CoreTestFiles
{
    [Fact]
    public async Task EntranceEmphasisAndMotionPathPlayAndSave()
    {
        // The three animation pieces are added as separate commands, so the later undo takes back
        // only the motion path.
        using var doc = ProjectDocument.CreateNew();
        var box = AddText(doc, "Animated");
        doc.Execute(SetPropertyCommand.Create(box.Timeline, nameof(TimelineInfo.Entrance),
            new AnimationSpec { Effect = AnimationEffect.Fade, Duration = 1 }, "Entrance"));
        doc.Execute(AnimationCommands.AddEmphasis(box, new EmphasisSpec { Kind = EmphasisKind.Pulse, Start = 2, Duration = 1, Easing = EasingKind.Linear }));
        // 200 px across on a 1000 x 500 stage, played from 4 s to 5 s with linear easing.
        var path = MotionPathFactory.Create(MotionPathKind.Line, 200, 0, 1000, 500) with { Start = 4, Duration = 1, Easing = EasingKind.Linear };
        doc.Execute(AnimationCommands.AddPath(box, path));

        // The preview's playback: eased past half faded in, mid pulse, and at the end of the path.
        var play = new TimelinePlayback(1000, 500);
        // At 0.5 s into a 1 s fade the eased opacity is expected past 0.5 but not yet 1.
        Assert.InRange(play.FrameAt(box, 0.5, 10, box.X, box.Y, box.Width, box.Height).Opacity, 0.5, 0.99);
        // The pulse runs from 2 s to 3 s, so 2.5 s is mid pulse and the box is enlarged.
        Assert.True(play.FrameAt(box, 2.5, 10, box.X, box.Y, box.Width, box.Height).ScaleX > 1.1);
        // At 6 s the path has ended and the box rests at its full 200 px offset.
        Assert.Equal(200, play.FrameAt(box, 6, 10, box.X, box.Y, box.Width, box.Height).OffsetX, 3);

        var file = PathOf("animated.cfproj");
        await doc.SaveAsync(file);
        var saved = ProjectFile.Load(file).Project.Scenes[0].Slides[0].AllObjects().OfType<TextBoxObject>().Single().Timeline;
        Assert.Equal(AnimationEffect.Fade, saved.Entrance.Effect);
        Assert.Equal(EmphasisKind.Pulse, Assert.Single(saved.Emphasis).Kind);
        Assert.Equal(MotionPathKind.Line, Assert.Single(saved.Paths).Kind);

        // The last command was the path, so one undo empties Paths while the entrance and emphasis
        // stay.
        Assert.True(doc.Undo.Undo());
        Assert.Empty(box.Timeline.Paths);
    }

    [Fact]
    public void SwivelReachesItsMiddleKeyframeWithoutAJump()
    {
        var swivel = new AnimationSpec { Effect = AnimationEffect.Swivel };
        var play = new TimelinePlayback(1000, 500);
        // Sampling just before 0.4 and at 0.4 must give the same 0.6 scale, so the swivel has no
        // jump at its middle keyframe.
        Assert.Equal(0.6, play.Reveal(swivel, 0.4 - 1e-9, 0, 0, 100, 100).ScaleX, 6);
        Assert.Equal(0.6, play.Reveal(swivel, 0.4, 0, 0, 100, 100).ScaleX, 6);
    }

    [Fact]
    public void EveryEmphasisEffectEndsWhereItStarted()
    {
        foreach (var effect in EmphasisEffects.Registered)
        {
            var frames = effect.Frames(1);
            // A null field counts as untouched; rotation only needs to be a whole number of turns,
            // so 360 degrees also passes.
            foreach (var f in new[] { EmphasisEffects.Sample(frames, 0), EmphasisEffects.Sample(frames, 1) })
            {
                Assert.Equal(1, f.Opacity ?? 1, 6);
                Assert.Equal(1, f.Scale ?? 1, 6);
                Assert.Equal(0, (f.RotateDeg ?? 0) % 360, 6);
                Assert.Equal(0, f.TranslateYPct ?? 0, 6);
            }
        }
    }

    [Fact]
    public void EmphasisRestsBeforeAndAfterItsPlay()
    {
        var spec = new EmphasisSpec { Kind = EmphasisKind.Bounce, Duration = 1, Repeat = 2 };
        // Duration 1 with Repeat 2 plays from 0 s to 2 s; just before and at the end the pose is
        // neutral, while 1.3 s falls in the second bounce.
        Assert.Equal(PreviewPose.Neutral, AnimationPreview.Emphasis(spec, -0.1, 100, 100));
        Assert.Equal(PreviewPose.Neutral, AnimationPreview.Emphasis(spec, 2, 100, 100));
        Assert.NotEqual(PreviewPose.Neutral, AnimationPreview.Emphasis(spec, 1.3, 100, 100));
        Assert.Equal(2, spec.TotalDuration);
    }

    [Fact]
    public void StandardPathsAreStoredInStagePercent()
    {
        var circle = MotionPathFactory.Create(MotionPathKind.Circle, 200, 0, 1000, 500);
        Assert.True(circle.Closed);
        Assert.Equal(4, circle.Nodes.Count);
        // Nodes are stored in stage percent: a 200 px circle on a 500 px high stage is 40 percent
        // high.
        Assert.Equal(40, circle.Nodes[2].Y, 6);   // 200 px diameter on a 500 px high stage
        Assert.Equal("Zig-zag", MotionPathFactory.Label(MotionPathKind.ZigZag));

        // A drawn stroke along a line fits to its two ends.
        var fitted = PathFitting.Fit([(0, 0), (50, 0), (100, 0)], 1000, 500);
        // Three collinear points reduce to their two ends; the last end at 100 px on a 1000 px
        // wide stage is 10 percent.
        Assert.Equal(2, fitted.Count);
        Assert.Equal(10, fitted[^1].X, 6);
    }

    [Fact]
    public async Task SlideTransitionSavesAndPlays()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        var push = new SlideTransition { Kind = TransitionKind.Push, Direction = AnimationDirection.FromRight, Duration = 0.8 };
        doc.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Transition), push, "Transition"));

        var frame = TransitionFrames.At(slide.Transition.Kind, slide.Transition.Direction, forward: true, 0.5);
        // A push moves the old and the new slide by equal and opposite amounts at mid play.
        Assert.Equal(-frame.OldX, frame.NewX, 6);
        Assert.NotEqual(0, frame.NewX);
        // Progress 2 lies past the end, and a fade still reports full opacity for the new slide.
        Assert.Equal(1, TransitionFrames.At(TransitionKind.Fade, default, true, 2).NewOpacity);

        var file = PathOf("transition.cfproj");
        await doc.SaveAsync(file);
        var saved = ProjectFile.Load(file).Project.Scenes[0].Slides[0].Transition;
        Assert.Equal((TransitionKind.Push, AnimationDirection.FromRight, 0.8), (saved.Kind, saved.Direction, saved.Duration));
    }

    [Fact]
    public void MaskedTransitionsRevealThroughAWindowUntilDone()
    {
        Assert.True(TransitionFrames.IsMasked(TransitionKind.Blinds));
        // Blinds reveals through a clip, while fade has none.
        Assert.NotNull(TransitionFrames.At(TransitionKind.Blinds, default, true, 0.5).Clip);
        Assert.Null(TransitionFrames.At(TransitionKind.Fade, default, true, 0.5).Clip);
    }

    [Fact]
    public void RehearsedTimingsBecomeStartTimesInOneStep()
    {
        using var doc = ProjectDocument.CreateNew();
        var first = AddText(doc, "One");
        var second = AddText(doc, "Two");
        var layer = doc.Project.Scenes[0].Slides[0].BaseLayer;
        var order = RehearseTimings.Order(layer);
        // Rehearsed times arrive in the order given by Order, and 1.234 is stored as 1.23, as the
        // next assert expects.
        doc.Execute(RehearseTimings.Apply(layer, order, [1.234, 7.8], 3)!);
        Assert.Equal(1.23, first.Timeline.Start);
        Assert.Equal(7.8, second.Timeline.Start);
        Assert.Equal(8.3, layer.Duration, 6);
        // The same times as the ones already stored yield null rather than a command with nothing
        // to change.
        Assert.Null(RehearseTimings.Apply(layer, RehearseTimings.Order(layer), [1.23, 7.8], 3));

        Assert.True(doc.Undo.Undo());
        Assert.Equal(0, first.Timeline.Start);
    }

    [Fact]
    public void SpansNeverOverlapWhenMovedOrAdded()
    {
        IReadOnlyList<TimelineSpan> spans = [TimelineSpan.Of(0, 2), TimelineSpan.Of(5, 2)];
        // Spans are 0 to 2 and 5 to 7; moving the second to start at 1 would overlap the first, so
        // it stops at 2.
        Assert.Equal(2, TimelineMath.MoveSpan(spans, 1, 1, 10)[1].Start);
        // Moving the first to 4 would overlap 5 to 7, so it ends at 5 and starts at 3.
        Assert.Equal(3, TimelineMath.MoveSpan(spans, 0, 4, 10)[0].Start);
        // Start 1 lies inside the span 0 to 2, so no span can be added there.
        Assert.Null(TimelineMath.AddSpan(spans, 1, 1, 10));
        // A 4 s span from 3 would reach 7; it is cut to 3 to 5 and lands second in order.
        Assert.Equal(TimelineSpan.Of(3, 2), TimelineMath.AddSpan(spans, 3, 4, 10)![1]);
        Assert.False(TimelineMath.HasOverlap(spans, 10));
        // A span that runs to the end from 0 covers 5 to 6 on a 10 s layer.
        Assert.True(TimelineMath.HasOverlap([TimelineSpan.ToEnd(0), TimelineSpan.Of(5, 1)], 10));
    }

    [Fact]
    public void DraggedTimesSnapToNearbyEdgesElseToTheGrid()
    {
        var layer = new Layer { Duration = 10 };
        layer.CuePoints.Add(new CuePoint { Time = 3 });
        var candidates = TimelineSnap.Candidates(layer, 6, []);
        // 3.03 lies 0.03 s from the cue point at 3, which is 3 units at scale 100, so it snaps to
        // the cue.
        Assert.Equal(3, TimelineSnap.Snap(3.03, candidates, 100).Time);
        // No edge is near 4.234, so it lands on the grid value 4.25.
        Assert.Equal(4.25, TimelineSnap.Snap(4.234, candidates, 100).Time, 6);
        Assert.Equal(4.234, TimelineSnap.Snap(4.234, candidates, 100, enabled: false).Time);
    }
}
