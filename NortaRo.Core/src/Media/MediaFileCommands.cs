using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Media;

/// <summary>The commands that swap a media object's file.</summary>
public static class MediaFileCommands
{
    /// <summary>
    /// Points one object at <paramref name="newAsset"/> and brings its size, trim, caption times
    /// and cue points with the new material. <paramref name="change"/> tells what the file edit
    /// did to the timing, and which parts of it were baked into the file itself.
    /// </summary>
    public static IModelCommand ReplaceFile(
        Project project, MediaObject media, Asset newAsset,
        MediaFileChange change, string description)
    {
        // Commands are collected and run as one composite, so the whole swap undoes as a single
        // step.
        var cmds = new List<IModelCommand>();
        // The asset is added only when the project lacks it, so passing a file already in the
        // project never adds it twice.
        if (project.FindAsset(newAsset.Id) == null)
        {
            cmds.Add(ModelCommands.AddAsset(project, newAsset));
        }

        cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.AssetId), newAsset.Id));
        // A link would compete with the new file, so it is cleared; the command is only added when
        // there is one to clear.
        if (media.Url != null)
        {
            cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.Url), null));
        }

        Follow(project, media, newAsset, change, cmds);
        return new CompositeCommand(description, cmds);
    }

    /// <summary>
    /// Replaces the file of the edited object and of every other use of the file it had, then
    /// removes the old file from the project.
    /// </summary>
    public static IModelCommand ReplaceFileEverywhere(
        Project project, MediaObject edited, Asset newAsset, MediaFileChange change,
        string description)
    {
        // With no old file, the same file, or an old id the project cannot find, there is nothing
        // to remove, and this falls back to swapping just the edited object.
        string? oldId = edited.AssetId;
        Asset? oldAsset;
        if (oldId == null || oldId == newAsset.Id
            || (oldAsset = project.FindAsset(oldId)) == null)
        {
            return ReplaceFile(project, edited, newAsset, change, description);
        }

        var cmds = new List<IModelCommand>();
        if (project.FindAsset(newAsset.Id) == null)
        {
            cmds.Add(ModelCommands.AddAsset(project, newAsset));
        }

        // Every other reference to the old file is repointed at the new one.
        foreach (var r in AssetReferenceScanner.Scan(project)
                     .Where(r => r.AssetId == oldId))
        {
            // A reference that cannot be repointed returns null and is left out.
            IModelCommand? retarget = r.Retarget(newAsset.Id);
            if (retarget != null)
            {
                cmds.Add(retarget);
            }
        }

        List<MediaObject> uses = UsesOf(project, oldId);
        // The edited object may not count as a use of the old file, yet it still gets the new file
        // and its timing follows.
        if (!uses.Contains(edited))
        {
            cmds.Add(SetPropertyCommand.Create(edited, nameof(MediaObject.AssetId), newAsset.Id));
            uses.Add(edited);
        }

        // Repointing only moves the id; each use still needs its link cleared and its size and
        // timing brought along.
        foreach (MediaObject m in uses)
        {
            if (m.Url != null)
            {
                cmds.Add(SetPropertyCommand.Create(m, nameof(MediaObject.Url), null));
            }

            Follow(project, m, newAsset, change, cmds);
        }

        // The old file is removed last, after every reference in this composite has moved off it.
        cmds.Add(new RemoveItemCommand<Asset>(project.Assets, oldAsset!, "Remove old media"));
        return new CompositeCommand(description, cmds);
    }

    /// <summary>
    /// The player the Library opens for <paramref name="asset"/>: the one an object already
    /// uses if there is one, so its edits are the ones on screen, otherwise a new object
    /// that is never placed. Null for a file without a player.
    /// </summary>
    public static MediaObject? EditTarget(Project project, Asset asset)
    {
        // Only video and audio files have a player; any other kind gets null.
        if (asset.Kind is not (AssetKind.Video or AssetKind.Audio))
        {
            return null;
        }

        // A video file only matches a video object and an audio file only an audio object.
        return UsesOf(project, asset.Id).FirstOrDefault(m => asset.Kind == AssetKind.Video
                   ? m is VideoObject
                   : m is AudioObject)
               ?? AssetLibrary.CreateObject(project, asset, Array.Empty<SlideObject>()) as MediaObject;
    }

    /// <summary>Every media object that uses an asset.</summary>
    public static List<MediaObject> UsesOf(Project project, string assetId)
    {
        // The same object can come up more than once in the scan, so duplicates are dropped.
        return ProjectObjects.All(project).Select(p => p.Item1).OfType<MediaObject>()
            .Where(m => m.AssetId == assetId).Distinct().ToList();
    }

    /// <summary>
    /// What changing the file does to an object's own size and timing. A file that declares
    /// no size keeps the size it has; events beyond the new end are deleted, because their
    /// targets could never be reached again.
    /// </summary>
    private static void Follow(
        Project project, MediaObject media, Asset newAsset, MediaFileChange change,
        List<IModelCommand> cmds)
    {
        // A video keeps its width; with automatic sizing its height, and a set ratio,
        // follow the new file's shape.
        if (newAsset.PixelWidth > 0 && newAsset.PixelHeight > 0 && media is VideoObject)
        {
            // Only a fully automatic object has its height changed; a fixed size on either side is
            // kept. For example a 640-wide object on a 1920x1080 file becomes 360 high.
            if (media.WidthMode == SizeMode.Hug && media.HeightMode == SizeMode.Hug)
            {
                cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.Height),
                    Math.Round(media.Width * newAsset.PixelHeight / newAsset.PixelWidth, 1)));
            }

            // Only a ratio already set is replaced; zero means none, and stays none.
            if (media.AspectRatio > 0)
            {
                // For example a 1920x1080 file gives 1.7778.
                cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.AspectRatio),
                    Math.Round((double)newAsset.PixelWidth / newAsset.PixelHeight, 4)));
            }
        }

        // A trim baked into the file leaves nothing to trim.
        if (change.TrimBaked)
        {
            if (media.TrimStart != 0)
            {
                cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.TrimStart), 0.0));
            }

            if (media.TrimEnd != null)
            {
                cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.TrimEnd), null));
            }
        }

        // Fades baked into the file are cleared.
        if (change.FadesBaked)
        {
            if (media.FadeIn != 0)
            {
                cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.FadeIn), 0.0));
            }

            if (media.FadeOut != 0)
            {
                cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.FadeOut), 0.0));
            }
        }

        // A level baked into the file is reset to full.
        if (change.VolumeBaked && media.Volume != 1)
        {
            cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.Volume), 1.0));
        }

        // With a time map, the trim, cue points and captions follow their material exactly
        // and whatever lost its material goes. Without one, times shift by the cut and what
        // falls outside the clip goes.
        if (change.TimeMap is { } map)
        {
            // A trim baked into the file was cleared above, so mapping it would set it back.
            if (!change.TrimBaked)
            {
                (double lo, double hi)? kept = map.Range(media.TrimStart,
                    media.TrimEnd ?? double.MaxValue / 4);
                // If nothing of the old span survives, the trim starts at 0.
                double start = kept?.lo ?? 0;
                // An open end stays open, whatever the map returns.
                double? end = media.TrimEnd == null ? null : kept?.hi;
                if (Math.Abs(start - media.TrimStart) > 1e-9)
                {
                    cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.TrimStart), start));
                }

                if (end != media.TrimEnd)
                {
                    cmds.Add(SetPropertyCommand.Create(media, nameof(MediaObject.TrimEnd), end));
                }
            }

            // The list is copied because deleting a cue point while looping would change the live
            // collection.
            foreach (CuePoint c in media.CuePoints.ToList())
            {
                // A null point means its material was cut, so the cue point and what depends on it
                // are deleted.
                double? t = map.Point(c.Time);
                if (t is { } at)
                {
                    // The 1e-9 tolerance keeps floating-point noise from adding no-op commands.
                    if (Math.Abs(at - c.Time) > 1e-9)
                    {
                        cmds.Add(SetPropertyCommand.Create(c, nameof(CuePoint.Time), Math.Round(at, 3)));
                    }
                }
                else
                {
                    cmds.Add(IntegrityCommands.DeleteMediaCuePoint(project, media, c));
                }
            }

            foreach (CaptionTrack track in media.CaptionTracks)
            {
                foreach (CaptionCue cue in track.Cues.ToList())
                {
                    (double a, double b)? span = map.Range(cue.Start, cue.End);
                    // A caption whose whole span was cut is removed; a partly cut one shrinks to
                    // what remains.
                    if (span is not { } s)
                    {
                        cmds.Add(new RemoveItemCommand<CaptionCue>(track.Cues, cue, "Delete Caption"));
                        continue;
                    }

                    if (Math.Abs(s.a - cue.Start) > 1e-9)
                    {
                        cmds.Add(SetPropertyCommand.Create(cue, nameof(CaptionCue.Start), Math.Round(s.a, 3)));
                    }

                    if (Math.Abs(s.b - cue.End) > 1e-9)
                    {
                        cmds.Add(SetPropertyCommand.Create(cue, nameof(CaptionCue.End), Math.Round(s.b, 3)));
                    }
                }
            }

            // With a time map the shift-and-clip rules below must not also apply.
            return;
        }

        foreach (CuePoint c in media.CuePoints.ToList())
        {
            // Times shift back by the cut at the front. For example 12.5 with a shift of 2 becomes
            // 10.5.
            double t = Math.Round(c.Time - change.ShiftSeconds, 3);
            // Without a known clip length, only times before the start are deleted.
            if (t < 0 || t > (change.ClipSeconds ?? double.MaxValue))
            {
                cmds.Add(IntegrityCommands.DeleteMediaCuePoint(project, media, c));
            }
            else if (Math.Abs(t - c.Time) > 1e-9)
            {
                cmds.Add(SetPropertyCommand.Create(c, nameof(CuePoint.Time), t));
            }
        }

        foreach (CaptionTrack track in media.CaptionTracks)
        {
            foreach (CaptionCue cue in track.Cues.ToList())
            {
                double start = Math.Round(cue.Start - change.ShiftSeconds, 3);
                double end = Math.Round(cue.End - change.ShiftSeconds, 3);
                double clip = change.ClipSeconds ?? double.MaxValue;
                // A caption is kept if any of it overlaps 0 to the clip's end; a cue ending
                // exactly at 0 or starting exactly at the end is removed.
                if (end <= 0 || start >= clip)
                {
                    cmds.Add(new RemoveItemCommand<CaptionCue>(track.Cues, cue, "Delete Caption"));
                }
                else
                {
                    // A caption that straddles an edge is clipped to it, not removed.
                    start = Math.Max(0, start);
                    end = Math.Min(clip, end);
                    if (Math.Abs(start - cue.Start) > 1e-9)
                    {
                        cmds.Add(SetPropertyCommand.Create(cue, nameof(CaptionCue.Start), start));
                    }

                    if (Math.Abs(end - cue.End) > 1e-9)
                    {
                        cmds.Add(SetPropertyCommand.Create(cue, nameof(CaptionCue.End), end));
                    }
                }
            }
        }
    }

    /// <summary>Adds a new object for an extracted audio track, at the video's position.</summary>
    /// <remarks>
    /// The video is left as it is; the audio becomes a second object, inserted right after
    /// the video, that the user can keep or delete on its own.
    /// </remarks>
    public static IModelCommand? AddExtractedAudio(Project project, MediaObject video,
        Asset audioAsset, out AudioObject? audio)
    {
        audio = null;
        // An object that is not placed has no position to insert after, so nothing is added.
        ObjectLocation? loc = project.Locate(video);
        if (loc == null)
        {
            return null;
        }

        var obj = new AudioObject
        {
            Name = video.Name + " audio",
            AssetId = audioAsset.Id,
            AutoPlay = false,
            ShowControls = true,
            X = video.X,
            Y = video.Y,
            Width = 300,
            Height = 40,
        };
        // The audio gets its own alt text, so the new object is described on its own.
        obj.Accessibility.AltText = "Audio from " + video.Name;
        audio = obj;

        var cmds = new List<IModelCommand>();
        if (project.FindAsset(audioAsset.Id) == null)
        {
            cmds.Add(ModelCommands.AddAsset(project, audioAsset));
        }

        // Inserting at the next index puts the audio directly after the video in its owner.
        cmds.Add(new InsertItemCommand<SlideObject>(loc.Owner, obj, loc.Index + 1, "Insert " + obj.Name));
        return new CompositeCommand("Extract Audio", cmds);
    }
}
