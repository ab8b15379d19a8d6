using System.Globalization;
using System.IO;
using System.Text;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Editing;

/// <summary>Builds the single FFmpeg command that materialises a <see cref="VideoEditSpec"/>: the
/// timeline's kept segments in order — spliced together with a re-encode (Requirement 8.21) — each
/// piece separately deleted, or with the sound replaced (Requirement 8.20), with optional
/// corrections, opacity, and timed text overlays (Requirement 8.19)</summary>
public static class VideoEditArgs
{
    /// <summary>The longest fade-out, in seconds, that the music ends on.</summary>
    public const double MusicFadeSeconds = 2;

    /// <summary>The full argument list. A line edit that keeps everything and shifts nothing is
    /// exact and near-instant, so it stays a stream copy; any real change — a cut, a text, a
    /// correction, dimming — has to decode and re-encode. <paramref name="hasAudio"/> tells whether
    /// the source carries a track, since there is nothing to correct otherwise.</summary>
    public static List<string> Build(string input, string output, VideoEditSpec spec,
        double sourceLength, bool hasAudio)
    {
        if (spec.CanStreamCopy(sourceLength))
        {
            var piece = spec.Cuts.Pieces[0];
            double? end = piece.SourceEnd < sourceLength - 0.001 ? piece.SourceEnd : null;
            return FfmpegArgs.Edit(input, output, new MediaEditSpec
            {
                TrimStart = piece.SourceStart, TrimEnd = end, Mute = spec.Mute
            }, sourceLength);
        }

        // Every later input index counts from here: input 0 is always the source, and each extra
        // "-i" below takes the next number in the order it is added, so the order of these blocks
        // must match what Graph expects.
        var arguments = new List<string>(Prefix) { "-i", Path.GetFullPath(input) };
        int next = 1;

        // Natural audio survives a picture-only edit: kept pieces carry it one by one, inserted
        // stills carry silence, so the dubbing — or, when there is none, the narration alone —
        // runs the length of the finished edit.
        bool ownAudio = hasAudio && !spec.Mute && spec.ReplacementAudio is null;
        // -1 means no replacement track; Graph and the mapping below test for ">= 0", so any
        // non-negative value would be read as a real input.
        int replacementInput = -1;
        if (spec.ReplacementAudio is not null && !spec.Mute)
        {
            // The replacement track takes index 1 when present, ahead of the overlay images,
            // stills, clips and music.
            replacementInput = next++;
            arguments.AddRange(new[] { "-i", Path.GetFullPath(spec.ReplacementAudio) });
        }

        var imageInputs = new List<int>();
        foreach (var image in spec.Images)
        {
            arguments.AddRange(new[] { "-i", Path.GetFullPath(image.ImageFile) });
            // Overlay images are recorded in spec.Images order; Graph pairs imageInputs[i] with
            // spec.Images[i], so the two lists must stay the same length and order.
            imageInputs.Add(next++);
        }

        // Inserted pictures and clips: one input each. A still is looped to each piece's length;
        // a clip rides along at its own, and may carry sound of its own.
        string fps = Num(StillFps(spec));
        var stillInputs = new List<int>();
        // Only stills with a file get an input; Graph assigns them to still pieces by counting in
        // timeline order, so this filter must match the one Graph uses.
        foreach (var piece in spec.Cuts.Pieces.Where(
            p => p.Kind is PieceKind.Still && p.File is not null))
        {
            // One second longer than its piece, so the trim never runs short of frames.
            arguments.AddRange(new[] { "-loop", "1", "-framerate", fps,
                "-t", Num(piece.Length + 1), "-i", Path.GetFullPath(piece.File!) });
            // Example: a 3 s still at 25 fps is read for 4 s, giving 100 frames, and the graph
            // trims it back to 75.
            stillInputs.Add(next++);
        }
        var clipInputs = new List<int>();
        // Clips are looked up in Graph by their position in ImportedFiles, so this loop must walk
        // the same list in the same order.
        foreach (var file in spec.Cuts.ImportedFiles)
        {
            arguments.AddRange(new[] { "-i", Path.GetFullPath(file) });
            clipInputs.Add(next++);
        }

        int musicInput = -1;
        if (spec.HasMusic)
        {
            musicInput = next++;
            // "-stream_loop -1" repeats the music without end, so MusicGraph's atrim is what stops
            // it; without the trim the output would never finish.
            arguments.AddRange(new[] { "-stream_loop", "-1", "-i", Path.GetFullPath(spec.MusicFile!) });
        }

        string graph = Graph(spec, ownAudio, replacementInput, imageInputs, stillInputs, clipInputs, musicInput);
        arguments.AddRange(new[] { "-filter_complex", graph, "-map", "[vout]" });
        // Kept pieces carry the natural sound; inserted still pieces carry silence of their own
        // length so their cuts never shift; dubbing and music each produce their own audio out.
        bool mapAudio = ownAudio || replacementInput >= 0 || musicInput >= 0;
        if (mapAudio) arguments.AddRange(new[] { "-map", "[aout]" });

        string extension = Path.GetExtension(output).ToLowerInvariant();
        arguments.AddRange(extension == ".webm"
            ? ["-c:v", "libvpx-vp9", "-crf", "30", "-b:v", "0", "-row-mt", "1", "-pix_fmt", "yuv420p"]
            : new[] { "-c:v", "libx264", "-preset", "medium", "-crf", "20", "-pix_fmt", "yuv420p" });
        // Any extension other than .webm gets the .mp4 audio codec settings, matching the libx264
        // branch above.
        if (mapAudio) arguments.AddRange(FfmpegArgs.AudioCodecArgs(extension == ".webm" ? ".webm" : ".mp4"));
        // With dubbed sound, the shorter of picture and track ends the output.
        if (replacementInput >= 0) arguments.Add("-shortest");
        // faststart moves the index to the front of the file so playback can begin before the
        // whole file is loaded; it applies only to MP4-family containers.
        if (extension is ".mp4" or ".m4v") arguments.AddRange(new[] { "-movflags", "+faststart" });
        arguments.Add(Path.GetFullPath(output));
        return arguments;
    }

    /// <summary>The `lutrgb` filter for brightness and contrast, or null when both are neutral.
    /// Brightness -100..100 scales every level by 0.3..1.7, contrast -100..100 stretches the levels
    /// about mid-grey by 0..2</summary>
    public static string? Corrections(VideoEditSpec spec)
    {
        if (!spec.HasCorrections) return null;
        // Example: brightness 50 gives 1 + 0.5 * 0.7 = 1.35, and -100 gives 0.3, which keeps a
        // fully dimmed picture from going entirely black.
        double brightness = 1 + Math.Clamp(spec.Brightness, -100, 100) / 100 * 0.7; // +70%
        // Contrast -100 gives 0, which flattens every level to mid-grey 127.5; contrast 100 gives
        // 2, which doubles each level's distance from mid-grey.
        double contrast = 1 + Math.Clamp(spec.Contrast, -100, 100) / 100;
        // Each level is first scaled by the brightness factor, then stretched about 127.5 out to
        // ((v/255 - 0.5) * k) * 255 + 127.5, and clipped to 0..255.
        string level = "clip(((val*" + Num(brightness) + "/255)-0.5)*" + Num(contrast) + "*255+127.5,0,255)";
        return $"lutrgb=r='{level}':g='{level}':b='{level}'";
    }

    /// <summary>The frame rate a still input is read at: the zoom output's when it has one
    /// (Requirement 8.19), else 25fps</summary>
    public static double StillFps(VideoEditSpec spec)
        => spec.ZoomOutput?.Fps is > 0 ? spec.ZoomOutput.Value.Fps : 25;

    /// <summary>The rotate, flip and crop filters applied to the kept footage</summary>
    public static List<string> Geometry(VideoEditSpec spec)
    {
        var filters = new List<string>();
        // Folds any angle, negative included, into 0..359, so -90 becomes 270. Angles that are not
        // multiples of 90 match no case and add no rotation.
        int rotate = ((spec.Rotate % 360) + 360) % 360;
        switch (rotate)
        {
            case 90: filters.Add("transpose=1"); break;                 // 90° clockwise
            // Flipping both axes is the same as a 180° turn, and it avoids transposing twice.
            case 180: filters.Add("hflip,vflip"); break;
            case 270: filters.Add("transpose=2"); break;                // 90° counter-clockwise
        }
        if (spec.FlipHorizontal) filters.Add("hflip");
        if (spec.FlipVertical) filters.Add("vflip");
        if (spec.Crop is { IsValid: true } c)
            filters.Add(FormattableString.Invariant($"crop={c.Width - c.Width % 2}:{c.Height - c.Height % 2}:{c.X}:{c.Y}"));
        return filters;
    }

    /// <summary>An inserted picture's chain to its own segment's parameters (Requirement 8.19): the
    /// still is fit and padded to the given size at the given frame rate, so every segment
    /// concatenates to one output whatever each input is itself read at, and trimmed to the
    /// segment's length</summary>
    public static string StillChain(int width, int height, double fps, double length)
        => FormattableString.Invariant($"scale={width}:{height}:force_original_aspect_ratio=decrease,")
           + FormattableString.Invariant($"pad={width}:{height}:(ow-iw)/2:(oh-ih)/2:color=black,")
           + FormattableString.Invariant($"setsar=1,fps={Num(fps)},format=yuv420p,")
           + FormattableString.Invariant($"trim=duration={Num(length)},setpts=PTS-STARTPTS");

    /// <summary>An imported clip's chain (Requirement 8.24): fit and padded exactly as a still is,
    /// then held on its last frame a second past <paramref name="length"/> and cut back to exactly
    /// that long, so a clip that runs short still fills its segment</summary>
    public static string ClipChain(int width, int height, double fps, double length)
        => FormattableString.Invariant($"scale={width}:{height}:force_original_aspect_ratio=decrease,")
           + FormattableString.Invariant($"pad={width}:{height}:(ow-iw)/2:(oh-ih)/2:color=black,")
           + FormattableString.Invariant($"setsar=1,fps={Num(fps)},format=yuv420p,")
           + $"tpad=stop_mode=clone:stop_duration={Num(length + 1)}," +
           $"trim=duration={Num(length)},setpts=PTS-STARTPTS";

    /// <summary>The frame size every inserted picture and clip is fit and padded to — the size the
    /// edit's own frames come out at: a zoom rebuild's region, else the kept footage's crop, else
    /// the 16:9 fallback (Requirement 8.19)</summary>
    public static (int Width, int Height) StillSize(VideoEditSpec spec)
    {
        // When a zoom region is used together with a valid crop, its size is also made even, the
        // same way the crop rounds its own size.
        bool cropped = spec.Crop is { IsValid: true };
        if (spec.ZoomOutput is { } region && region.Width > 0 && region.Height > 0)
            return cropped ? (region.Width - region.Width % 2, region.Height - region.Height % 2)
                           : (region.Width, region.Height);
        if (spec.Crop is { IsValid: true } crop)
            return (crop.Width - crop.Width % 2, crop.Height - crop.Height % 2);
        // The 16:9 fallback is used when neither a zoom region nor a valid crop gives a size.
        return (1280, 720);
    }

    /// <summary>Builds the whole filter graph: per-piece trims, timing, cut fades and blends,
    /// concat, geometry, corrections, speed, blur and zoom, fades, text, then the picture overlays
    /// and the audio. When inserted media is present the geometry runs per piece before the concat,
    /// so every segment matches; otherwise it runs once after it.</summary>
    /// <param name="stillInputs">The FFmpeg input of each inserted still, in timeline order</param>
    /// <param name="clipInputs">The FFmpeg input of each imported clip's video, in timeline order</param>
    /// <param name="musicInput">The input carrying the background music, when there is some</param>
    public static string Graph(VideoEditSpec spec, bool ownAudio, int replacementInput,
        IReadOnlyList<int> imageInputs, IReadOnlyList<int>? stillInputs = null,
        IReadOnlyList<int>? clipInputs = null, int musicInput = -1)
    {
        var inv = CultureInfo.InvariantCulture;
        // These are the pieces that produce a video segment. A Muted piece is kept here only when
        // it has a source, and it then takes the final source branch below.
        var pieces = spec.Cuts.Pieces.Where(p => p.HasSource
                                                 || p.Kind is PieceKind.Still or PieceKind.Freeze
                                                 || (p.Kind is PieceKind.Imported && p.File is not null))
                                     .ToList();
        // When inserted media is present, every segment must share fps, size, SAR and pixel
        // format, or concat and xfade will reject the joins.
        bool tuned = spec.HasInsertedMedia;   // every piece off the edit's fps/size/format, carrying silence
        // Each still is a separate looped input, in the timeline order the backend assigned them.
        var imported = spec.Cuts.ImportedFiles.ToList();
        int stills = spec.Cuts.Pieces.Count(p => p.Kind is PieceKind.Still && p.File is not null);
        var geometry = Geometry(spec);
        // With inserted media the geometry is inlined per kept piece before concat, and the kept
        // footage is fit to the size the inserted media is fit to; otherwise it runs once on the
        // joined picture (below).
        var (fitWidth, fitHeight) = StillSize(spec);
        string reencode = tuned ? (geometry.Count > 0 ? "," + string.Join(',', geometry) : string.Empty)
                              + FormattableString.Invariant($",scale={fitWidth}:{fitHeight}:force_original_aspect_ratio=decrease,pad={fitWidth}:{fitHeight}:(ow-iw)/2:(oh-ih)/2:color=black")
                              + ",setsar=1,format=yuv420p"
                              : string.Empty;

        var sb = new StringBuilder();
        // This is the fallback input numbering, used only when the caller passes no still or clip
        // index lists: stills come right after the highest image or replacement input, and clips
        // after the stills.
        int top = Math.Max(replacementInput, imageInputs.Count > 0 ? imageInputs.Max() : 0) + 1;
        int nextStill = 0;
        for (int i = 0; i < pieces.Count; i++)
        {
            var piece = pieces[i];
            if (piece.Kind == PieceKind.Still)
            {
                // A picture, too, may open or close on a dip at a real cut (Requirement 8.21).
                string stillFade = CutFades(spec, pieces, i).Video;
                // Stills are taken in the order they appear, so the n-th still piece with a file
                // uses the n-th still input.
                int input = stillInputs is not null && nextStill < stillInputs.Count
                    ? stillInputs[nextStill] : top + nextStill;
                if (piece.File is not null) nextStill++;
                // Inside a zoom/blur build (Requirement 8.15) the picture is fit, padded and tagged
                // at the region's size, so it matches the kept footage the geometry now sizes.
                var (stillWidth, stillHeight) = StillSize(spec);
                string stillSource = piece.File is not null ? $"[{input}:v]"
                    : $"color=c=black:s={stillWidth}x{stillHeight}:r={Num(StillFps(spec))}:d={Num(piece.Length + 1)},";
                sb.Append($"{stillSource}{StillChain(stillWidth, stillHeight, StillFps(spec), piece.Length)}{stillFade}[v{i}];");
                // Each still carries silence of exactly its own length, so concat's audio track
                // stays aligned with the video at every cut.
                if (ownAudio) sb.Append($"anullsrc=r=48000:cl=stereo,atrim=duration={Num(piece.Length)}[a{i}];");
            }
            else if (piece.Kind == PieceKind.Imported)
            {
                // A whole imported clip (Requirement 8.24): its own picture and sound, trimmed to the
                // kept part, held on the output's clock and fit to the edit's size. Imported clips
                // may also dip at cuts (Requirement 8.21).
                var (clipVideoFade, clipAudioFade) = CutFades(spec, pieces, i);
                // Matching ignores case. The same file used twice resolves to the same input,
                // which is its first index in the list.
                int index = imported.FindIndex(f => string.Equals(f, piece.File,
                    StringComparison.OrdinalIgnoreCase));
                int clipInput = clipInputs is not null && index < clipInputs.Count
                    ? clipInputs[index] : top + stills + index;
                var (clipWidth, clipHeight) = StillSize(spec);
                // The trim and the speed change run before ClipChain, so the clone-pad can fill
                // any shortfall after the speed change up to the piece's length.
                sb.Append($"[{clipInput}:v]trim=start={Num(piece.SourceStart)}:end={Num(piece.SourceEnd)},setpts=PTS-STARTPTS{PieceSetpts(piece)},{ClipChain(clipWidth, clipHeight, StillFps(spec), piece.Length)}{clipVideoFade}[v{i}];");
                if (ownAudio)
                {
                    // A clip without sound of its own gets the same silence a still gets, held at the
                    // edit's rate for as long as the picture was kept; one with sound keeps its own.
                    bool sound = spec.ClipHasSound(piece.File) && !piece.IsSilenced;
                    // apad followed by atrim forces the clip's audio to exactly the piece's
                    // length, even when its sound runs shorter than the kept picture.
                    sb.Append(sound
                        ? $"[{clipInput}:a]atrim=start={Num(piece.SourceStart)}:end={Num(piece.SourceEnd)},asetpts=PTS-STARTPTS{AudioEditArgs.PieceTempo(piece)},aresample=48000,aformat=channel_layouts=stereo,apad,atrim=duration={Num(piece.Length)}{(piece.HasGain ? ",volume=" + Num(piece.GainDb) + "dB" : string.Empty)}{clipAudioFade}[a{i}];"
                        : $"anullsrc=r=48000:cl=stereo,atrim=duration={Num(piece.Length)}[a{i}];");
                }
            }
            else if (piece.Kind == PieceKind.Freeze)
            {
                // Hold one frame at the cut for the whole piece's length (Requirement 8.21).
                string freezeFade = CutFades(spec, pieces, i).Video;
                // Only the first frame at SourceStart is kept. It is cloned for length + 1 seconds
                // and then cut to the exact length, so the hold never runs short.
                sb.Append($"[0:v]trim=start={Num(piece.SourceStart)},setpts=PTS-STARTPTS,trim=end_frame=1,tpad=stop_mode=clone:stop_duration={Num(piece.Length + 1)},trim=duration={Num(piece.Length)},setpts=PTS-STARTPTS{reencode}{freezeFade}[v{i}];");
                if (ownAudio) sb.Append($"anullsrc=r=48000:cl=stereo,atrim=duration={Num(piece.Length)}[a{i}];");
            }
            else
            {
                // The per-cut fade (Requirement 8.21), timed to this piece's own share of a dipped cut.
                var (dipIn, dipOut) = CutFades(spec, pieces, i);
                // reencode is empty when there is no inserted media, so plain source pieces keep
                // their native format until the shared geometry chain below.
                sb.Append($"[0:v]trim=start={Num(piece.SourceStart)}:end={Num(piece.SourceEnd)},setpts=PTS-STARTPTS{PieceSetpts(piece)}{reencode}{dipIn}[v{i}];");
                // A sped piece's audio is time-stretched with atempo chains so its pitch holds and its
                // length tracks its video, and a quieter piece's comes down by its gain
                // (Requirements 8.19-8.22); both apply only while the source's own sound is kept.
                string gain = piece.Kind == PieceKind.Muted ? ",volume=0"
                    : piece.HasGain ? ",volume=" + Num(piece.GainDb) + "dB" : string.Empty;
                if (ownAudio) sb.Append($"[0:a]atrim=start={Num(piece.SourceStart)}:end={Num(piece.SourceEnd)},asetpts=PTS-STARTPTS{AudioEditArgs.PieceTempo(piece)}{gain}{dipOut}[a{i}];");
            }
        }

        var dissolves = Dissolves(spec, pieces);
        // The xfade path replaces the plain concat entirely; both paths must produce [vcat], and
        // [acat] when there is audio.
        if (dissolves.Any(d => d > 0))
            AppendDissolves(sb, spec, pieces, dissolves, ownAudio);
        else
        {
            for (int i = 0; i < pieces.Count; i++) sb.Append($"[v{i}]").Append(ownAudio ? $"[a{i}]" : string.Empty);
            sb.Append($"concat=n={pieces.Count}:v=1:a={(ownAudio ? 1 : 0)}[vcat]")
              .Append(ownAudio ? "[acat]" : string.Empty).Append(';');
        }

        // The geometry lands once, before the overlay chain — but only when no inserted media
        // forced per-piece geometry above (those filters would otherwise stack twice).
        var chain = tuned ? new List<string>() : geometry;
        string? corrections = Corrections(spec);
        if (corrections is not null) chain.Add(corrections);
        // Playback speed (Requirement 8.19): only when it is not normal.
        if (Math.Abs(spec.Speed - 1) > 1e-9) chain.Add("setpts=PTS/" + Num(Math.Clamp(spec.Speed, 0.25, 4)));
        // Blur runs only when a zoom rebuilds the output (Requirement 8.15), at that output's size.
        if (spec.ZoomOutput is { } zOut && VideoBlur.Filter(spec.Blurs, zOut.Width & ~1, zOut.Height & ~1) is { } blur)
            chain.Add(blur);
        // Zoom runs last of the picture edits so the text overlays, drawn after it, keep their own
        // size and position (Requirement 8.15) — but only when it rebuilds the output.
        if (spec.ZoomOutput is { } z && ZoomPan.Filter(spec.Zooms, z.Width, z.Height, z.Fps) is { } zoom)
            chain.Add(zoom);

        // The fade-out start is worked out from the finished length. Example: a 60 s result with a
        // 3 s fade-out starts the fade at 57 s.
        double total = spec.ResultLength;
        if (spec.FadeIn > 0) chain.Add($"fade=t=in:st=0:d={Num(spec.FadeIn)}");
        // The fade duration is capped at the total length, and the start is kept at 0 or later, so
        // a fade longer than the clip still yields valid values.
        if (spec.FadeOut > 0) chain.Add($"fade=t=out:st={Num(Math.Max(0, total - spec.FadeOut))}:d={Num(Math.Min(spec.FadeOut, total))}");
        foreach (var text in spec.Texts)
            chain.Add(FormattableString.Invariant($"drawtext=fontfile='{Quote(text.FontFile)}':textfile='{Quote(text.TextFile)}':expansion=none:x={text.X}:y={text.Y}") +
                      FormattableString.Invariant($":fontsize={text.FontSize}:fontcolor={text.Color}:enable='{Enable(text.From, text.To)}'"));
        chain.Add("format=yuv420p");
        // When there are no images the chain ends on [vout] here. Otherwise [vbase] feeds the
        // overlay loop below.
        sb.Append("[vcat]").Append(string.Join(',', chain)).Append(spec.Images.Count == 0 ? "[vout]" : "[vbase]");

        // Overlays chain after the text, each gated to its own time span and, when set, scaled to
        // its own width; the last one lands directly on [vout] (Requirement 8.19).
        string current = "vbase";
        for (int i = 0; i < spec.Images.Count; i++)
        {
            var image = spec.Images[i];
            string scale = image.Width > 0 ? $"scale={image.Width}:-1" : "null";
            bool last = i == spec.Images.Count - 1;
            // The semicolon is written first because the previous chain ended on a label with no
            // separator after it.
            sb.Append(inv, $";[{imageInputs[i]}:v]{scale}[ov{i}];[{current}][ov{i}]overlay={image.X}:{image.Y}:enable='{Enable(image.From, image.To)}'");
            if (last) sb.Append("[vout]");
            else { current = "vo" + i; sb.Append('[' + current + ']'); }
        }

        // Volume, fades and speed apply to the whole timeline's audio — the spliced pieces, or the
        // replacement track when the sound is dubbed (Requirements 8.20, 8.22), and the music with
        // it when there is some.
        if (replacementInput >= 0 || ownAudio)
        {
            var filters = new List<string>();
            // The same clamped speed as the picture uses, so sound and video keep the same length.
            if (Math.Abs(spec.Speed - 1) > 1e-9) filters.AddRange(AudioEditArgs.AtempoChain(Math.Clamp(spec.Speed, 0.25, 4)));
            if (Math.Abs(spec.Volume - 1) > 1e-9) filters.Add("volume=" + Num(Math.Max(0, spec.Volume)));
            if (spec.FadeIn > 0) filters.Add($"afade=t=in:st=0:d={Num(spec.FadeIn)}");
            if (spec.FadeOut > 0) filters.Add($"afade=t=out:st={Num(Math.Max(0, total - spec.FadeOut))}:d={Num(Math.Min(spec.FadeOut, total))}");
            // anull keeps the label chain valid when no audio filter applies.
            if (filters.Count == 0) filters.Add("anull");
            // When the music also plays, the voice lands on its own map and `MusicGraph` lays the two
            // out together.
            string audio = ownAudio ? "[acat]"
                : $"[{replacementInput}:a]atrim=duration={Num(total)},asetpts=PTS-STARTPTS,";
            sb.Append(';').Append(audio).Append(string.Join(',', filters))
              .Append(musicInput >= 0 ? "[avoice]" : "[aout]");
        }

        if (musicInput >= 0)
            sb.Append(';').Append(MusicGraph(spec, musicInput, replacementInput >= 0 || ownAudio ? "[avoice]" : null, total));
        return sb.ToString();
    }

    /// <summary>The music leg of an edit's audio: the music cut to the timeline's length, scaled
    /// down, faded out over its last seconds (Requirement 8.23), with the voice laid alongside —
    /// bringing the music down while the voice runs when <see cref="VideoEditSpec.MusicDuck"/> is on</summary>
    public static string MusicGraph(VideoEditSpec spec, int musicInput, string? voice, double length)
    {
        // The fade is capped at a third of the length. Example: a 3 s timeline fades its music
        // over 1 s instead of 2.
        double fade = System.Math.Min(MusicFadeSeconds, length / 3);

        // The input is looped by `-stream_loop -1`, so the trim here always finds enough music to
        // fill the timeline (Requirement 8.23).
        string music = FormattableString.Invariant(
                $"[{musicInput}:a]atrim=duration={Num(length)},asetpts=PTS-STARTPTS,") +
            "aformat=sample_fmts=fltp:sample_rates=48000:channel_layouts=stereo" +
            ",volume=" + Num(System.Math.Clamp(spec.MusicVolume, 0, 1)) +
            (fade > 0 ? ",afade=t=out:st=" + Num(System.Math.Max(0, length - fade)) + ":d=" + Num(fade) : string.Empty);
        if (voice is null) return music + "[aout]";

        var graph = new System.Text.StringBuilder();
        // The voice is padded and trimmed to the full length, so "duration=first" in amix lasts
        // the whole timeline even when the voice ends early.
        graph.Append(voice).Append("aformat=sample_fmts=fltp:sample_rates=48000:channel_layouts=stereo")
             .Append(",apad,atrim=duration=").Append(Num(length));

        if (spec.MusicDuck)
        {
            // asplit sends one copy of the voice to the mix and the other to the compressor's key
            // input, so the music ducks whenever the voice is loud.
            graph.Append(",asplit=2[avmix][avkey];").Append(music).Append("[amus];");
            graph.Append("[amus][avkey]sidechaincompress=")
                 .Append("threshold=0.02:ratio=8:attack=20:release=600:makeup=1[aduck];");
            graph.Append("[avmix][aduck]");
        }
        else graph.Append("[avmix];").Append(music).Append("[amus];[avmix][amus]");

        // Stereo in, stereo out, so no channel is duplicated or dropped — and `normalize=0` keeps the
        // two at their own levels, since `amix` otherwise scales the pair down by the input count.
        graph.Append("amix=inputs=2:duration=first:normalize=0[aout]");
        return graph.ToString();
    }

    /// <summary>Whether the joint between pieces <paramref name="i"/>-1 and <paramref name="i"/> is
    /// an actual cut. Two source pieces where the first ends exactly where the second starts read as
    /// one and keep no seam; every other joint is a cut</summary>
    public static bool IsCut(IReadOnlyList<EditPiece> pieces, int i)
        => i > 0 && i < pieces.Count
           && !(pieces[i - 1].Kind == PieceKind.Source && pieces[i].Kind == PieceKind.Source
                && Math.Abs(pieces[i - 1].SourceEnd - pieces[i].SourceStart) < 1e-6);

    /// <summary>The joint's key: its anchor time, and how many earlier cuts share that anchor, so a
    /// dictated transition matches by these alone (Requirement 8.21)</summary>
    public static (double Anchor, int Order) CutKey(IReadOnlyList<EditPiece> pieces, int i)
    {
        double anchor = AnchorBefore(pieces, i);
        int order = 0;
        // The order counts earlier cuts that share the same anchor. This tells apart two joints
        // that fall on the same source time, such as on either side of an inserted still.
        for (int j = 1; j < i; j++)
            if (IsCut(pieces, j) && Math.Abs(AnchorBefore(pieces, j) - anchor) < 1e-6) order++;
        return (anchor, order);
    }

    /// <summary>What the joint dictates, for the list's colour (unmarked: the project default)</summary>
    public static CutTransitionKind TransitionAt(VideoEditSpec spec, IReadOnlyList<EditPiece> pieces, int i)
        => ChoiceAt(spec, pieces, i)?.Kind ?? spec.DefaultCutTransition;

    /// <summary>The dictated transition record matching the joint's key, or null when none does</summary>
    public static CutTransitionAt? ChoiceAt(VideoEditSpec spec, IReadOnlyList<EditPiece> pieces, int i)
    {
        if (spec.CutTransitions.Count == 0) return null;
        var (anchor, order) = CutKey(pieces, i);
        return spec.CutTransitions.FirstOrDefault(
            t => t.Order == order && Math.Abs(t.SourceTime - anchor) < 1e-6);
    }

    /// <summary>How long the joint's transition takes, in seconds</summary>
    public static double LengthAt(VideoEditSpec spec, IReadOnlyList<EditPiece> pieces, int i)
    {
        double seconds = ChoiceAt(spec, pieces, i)?.Seconds ?? spec.CutFade;
        // NaN and infinite values count as no transition. Finite values are clamped to 0..4
        // seconds.
        if (!double.IsFinite(seconds)) return 0;   // a hand-edited JSON file cannot smuggle Infinity in
        return Math.Clamp(seconds, 0, 4);
    }

    /// <summary>Whether the joint blackens the picture (Requirement 8.21)</summary>
    private static bool DipsAt(VideoEditSpec spec, IReadOnlyList<EditPiece> pieces, int i)
        => IsCut(pieces, i) && TransitionAt(spec, pieces, i) == CutTransitionKind.Dip;

    /// <summary>The xfade transition each blending cut draws (Requirement 8.21)</summary>
    public static string XfadeTransition(CutBlend blend) => blend switch
    {
        CutBlend.Wipe => "wipeleft",
        CutBlend.Slide => "slideleft",
        CutBlend.Circle => "circleopen",
        _ => "fade",
    };

    /// <summary>Whether the kind is one of the xfade blends the video sections draw (Requirement 8.21)</summary>
    public static bool IsBlend(CutTransitionKind kind) => kind is CutTransitionKind.Dissolve
        or CutTransitionKind.Wipe or CutTransitionKind.Slide or CutTransitionKind.Circle;

    /// <summary>
    /// This relies on Dissolve, Wipe, Slide and Circle following each other in CutTransitionKind in
    /// the same order as CutBlend. Any kind that is not a blend maps to Dissolve.
    /// </summary>
    public static CutBlend BlendOf(CutTransitionKind kind) => IsBlend(kind)
        ? (CutBlend)(kind - CutTransitionKind.Dissolve) : CutBlend.Dissolve;

    /// <summary>The joint's anchor: the end of the last source piece before it (or the start of a
    /// freeze there), else the start of the first such piece after it, else zero (Requirement 8.21)</summary>
    public static double AnchorBefore(IReadOnlyList<EditPiece> pieces, int i)
    {
        for (int j = Math.Min(i, pieces.Count) - 1; j >= 0; j--)
        {
            // A piece with a source anchors at its end, and a freeze anchors at its start, which
            // is the frame it holds.
            if (pieces[j].HasSource) return pieces[j].SourceEnd;
            if (pieces[j].Kind == PieceKind.Freeze) return pieces[j].SourceStart;
        }
        for (int j = Math.Max(0, i); j < pieces.Count; j++)
            if (pieces[j].HasSource || pieces[j].Kind == PieceKind.Freeze) return pieces[j].SourceStart;
        return 0;
    }

    /// <summary>The speed change applied to one piece's video timestamps.</summary>
    public static string PieceSetpts(EditPiece piece)
        => piece.HasSpeed ? ",setpts=PTS/" + Num(piece.Rate) : string.Empty;

    /// <summary>Per cut joint, the seconds of its blend — zero wherever the joint is not a blend or
    /// the blend would be too short. A blend takes at most the whole stretch of pieces on either
    /// side of it, between that joint and the neighbouring cuts</summary>
    public static double[] Dissolves(VideoEditSpec spec, IReadOnlyList<EditPiece> pieces)
    {
        var dissolves = new double[pieces.Count];
        if (!spec.HasDissolves || pieces.Count < 2) return dissolves;
        // Only real cuts split stretches. Source pieces that join seamlessly stay inside one
        // stretch.
        var cuts = Enumerable.Range(1, pieces.Count - 1).Where(IsCut).ToList();
        if (cuts.Count == 0) return dissolves;

        var starts = new List<int> { 0 };
        starts.AddRange(cuts);
        for (int k = 1; k < starts.Count; k++)
        {
            if (!IsBlend(TransitionAt(spec, pieces, starts[k]))) continue;
            // A blend cannot be longer than either neighbouring stretch. Example: 4 s requested
            // between a 1.5 s stretch and a 10 s stretch gives 1.5 s.
            double d = Math.Min(LengthAt(spec, pieces, starts[k]),
                Math.Min(PieceLength(k - 1), PieceLength(k)));
            // Blends shorter than 0.02 s are dropped to 0, which makes the joint a plain concat.
            dissolves[starts[k]] = d >= 0.02 ? Math.Round(d, 6) : 0;
        }
        return dissolves;

        bool IsCut(int i) => VideoEditArgs.IsCut(pieces, i);
        double PieceLength(int k) => Enumerable.Range(starts[k], (k + 1 < starts.Count ? starts[k + 1] : pieces.Count) - starts[k]).Sum(i => pieces[i].Length);
    }

    /// <summary>Splices the pieces with blends at the dissolved joints (Requirement 8.21): each
    /// stretch between them is concatenated, padded by half of its blends with cloned frames, and
    /// crossfaded onto the running composite, its audio crossfaded alike</summary>
    private static void AppendDissolves(StringBuilder sb, VideoEditSpec spec,
        IReadOnlyList<EditPiece> pieces, double[] dissolves, bool ownAudio)
    {
        // A new stretch starts at piece 0 and at each joint that has a dissolve. Pieces joined by
        // a dip or a plain cut are concatenated inside the stretch.
        var starts = Enumerable.Range(0, pieces.Count)
            .Where(i => i == 0 || dissolves[i] > 0).ToList();
        double fps = StillFps(spec);
        string fpsToken = Num(fps);

        double total = 0;
        for (int f = 0; f < starts.Count; f++)
        {
            int start = starts[f];
            int end = f + 1 < starts.Count ? starts[f + 1] : pieces.Count;
            // A stretch's length is the sum of its pieces.
            double duration = Enumerable.Range(start, end - start).Sum(i => pieces[i].Length);
            string source, sourceAudio;
            if (end - start > 1)   // a stretch drawn from several pieces is composited separately first
            {
                for (int i = start; i < end; i++) sb.Append($"[v{i}]").Append(ownAudio ? $"[a{i}]" : string.Empty);
                sb.Append($"concat=n={end - start}:v=1:a={(ownAudio ? 1 : 0)}[sv{f}]")
                  .Append(ownAudio ? $"[sa{f}]" : string.Empty).Append(';');
                source = $"sv{f}";
                sourceAudio = $"sa{f}";
            }
            else
            {
                source = $"v{start}";
                sourceAudio = $"a{start}";
            }

            // Half of each neighbouring blend is held as cloned frames at the stretch's ends, so the
            // crossfade overlaps those instead of the pieces' own frames; the audio is delayed and
            // padded to match.
            double inSeconds = f > 0 ? dissolves[start] / 2 : 0;
            double outSeconds = f + 1 < starts.Count ? dissolves[end] / 2 : 0;
            // fps and format are set on every stretch because xfade needs both inputs to share a
            // frame rate and pixel format.
            var pad = new List<string> { "fps=" + fpsToken, "format=yuv420p" };
            if (inSeconds > 0 || outSeconds > 0)
                pad.Add(FormattableString.Invariant(
                    $"tpad=start_mode=clone:start_duration={Num(inSeconds)}:stop_mode=clone:stop_duration={Num(outSeconds)}"));
            sb.Append($"[{source}]{string.Join(',', pad)}[pv{f}];");
            if (ownAudio)
            {
                var audioPad = new List<string> { "apad", "atrim=duration=" + Num(duration) };
                if (inSeconds > 0)
                    audioPad.Add(FormattableString.Invariant($"adelay=delays={Math.Round(inSeconds * 1000)}:all=1"));
                if (outSeconds > 0) audioPad.Add("apad=pad_dur=" + Num(outSeconds));
                sb.Append($"[{sourceAudio}]{string.Join(',', audioPad)}[pa{f}];");
            }

            // For the first stretch, total is the running composite length, including its cloned
            // tail.
            if (f == 0) { total = duration + outSeconds; continue; }   // no transition: blends only
            double offset = dissolves[start];
            bool last = f == starts.Count - 1;
            string previous = f == 1 ? "pv0" : $"xv{f - 1}";
            // Only blend joints carry a dissolve, so only the blend kinds arrive here (Requirement 8.21).
            sb.Append($"[{previous}][pv{f}]xfade=transition={XfadeTransition(BlendOf(TransitionAt(spec, pieces, start)))}:duration={Num(offset)}:offset={Num(total - offset)}[{(last ? "vcat" : $"xv{f}")}];");
            if (ownAudio)
            {
                string previousAudio = f == 1 ? "pa0" : $"xa{f - 1}";
                // `acrossfade` rides the tail of one stream against the other's head, so the sound
                // blends for as long as the picture does (Requirement 8.21).
                sb.Append($"[{previousAudio}][pa{f}]acrossfade=d={Num(offset)}:c1=tri:c2=tri[{(last ? "acat" : $"xa{f}")}];");
            }
            // Each blend overlaps the composite by "offset" seconds, so the overlap is subtracted.
            // The cloned halves are counted because they add to the stretch's drawn length.
            total += inSeconds + duration + outSeconds - offset;
        }
    }

    /// <summary>The per-cut fade of one piece's video and audio (Requirement 8.21): a piece right
    /// after a dipped cut fades in from black, and one right before a dipped cut fades out to black,
    /// each over half the cut's length and at most half the piece</summary>
    public static (string Video, string Audio) CutFades(VideoEditSpec spec, IReadOnlyList<EditPiece> pieces, int i)
    {
        if (!spec.HasCutTransitions) return (string.Empty, string.Empty);
        var piece = pieces[i];

        var video = new StringBuilder();
        var audio = new StringBuilder();

        if (DipsAt(spec, pieces, i))
        {
            // Each side of a dip takes half the cut's length, and never more than half the piece,
            // so a short piece can take both a fade-in and a fade-out without them overlapping.
            double d = Math.Min(LengthAt(spec, pieces, i) / 2, piece.Length / 2);
            if (d >= 0.01)
            {
                video.Append(",fade=t=in:st=0:d=").Append(Num(d));
                audio.Append(",afade=t=in:st=0:d=").Append(Num(d));
            }
        }
        // Index i + 1 may be past the last piece; IsCut returns false there, so the final piece
        // never fades out here.
        if (DipsAt(spec, pieces, i + 1))
        {
            double d = Math.Min(LengthAt(spec, pieces, i + 1) / 2, piece.Length / 2);
            if (d >= 0.01)
            {
                string at = Num(Math.Max(0, piece.Length - d));
                video.Append(",fade=t=out:st=").Append(at).Append(":d=").Append(Num(d));
                audio.Append(",afade=t=out:st=").Append(at).Append(":d=").Append(Num(d));
            }
        }
        return (video.ToString(), audio.ToString());
    }

    /// <summary>
    /// Backslashes become forward slashes, and colons and single quotes are escaped, so a Windows
    /// path survives FFmpeg's filter option parsing.
    /// </summary>
    public static string Quote(string path) => path.Replace('\\', '/')
        .Replace(":", "\\:", StringComparison.Ordinal)
        .Replace("'", "\\'", StringComparison.Ordinal);

    private static string Enable(double from, double? to) => to is { } end
        ? FormattableString.Invariant($"between(t,{Num(from)},{Num(end)})")
        : $"gte(t,{Num(from)})";

    /// <summary>
    /// Up to six decimals, with no trailing zeros and a dot as the separator in every culture.
    /// Example: 2.5 becomes "2.5" and 1/3 becomes "0.333333".
    /// </summary>
    private static string Num(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);

    /// <summary>
    /// "-progress pipe:1" writes machine-readable progress to stdout, "-nostdin" stops FFmpeg
    /// waiting for keyboard input, and "-y" overwrites the output.
    /// </summary>
    private static readonly string[] Prefix = { "-hide_banner", "-nostdin", "-y", "-loglevel", "error", "-progress", "pipe:1", "-nostats" };
}
