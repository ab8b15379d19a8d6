/*
 * Generates a complete benchmark course in memory: the generators at the bottom produce PNG, WAV
 * and MP4 bytes, which are imported through the asset store and then referenced by the slides,
 * triggers and quiz banks that Create assembles. Create builds the media pools first, then the
 * module slides through Fixed or Responsive. A second pass wires navigation, scoring and media
 * playback triggers once every slide Id exists, and a single assessment scene is appended last.
 * One seeded Random is shared by the image and video generators, so the same spec yields identical
 * bytes on every run as long as the draw order stays unchanged. The PNG writer relies on Chunk and
 * Crc32, which share a precomputed lookup table.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Samples;

/// <summary>
/// Builds a configurable "heavy" course for benchmarking: many slides (fixed and
/// responsive), representative media (real-decodable PNG images, valid-header MP4 files,
/// WAV audio), triggers and quiz banks. Every media file is imported into the
/// project's asset store via the supplied <see cref="IAssetStore"/>.
///
/// Mirrors what a real multi-scene course looks like (module scenes + an
/// assessment zone) so the numbers are meaningful for capacity planning.
/// </summary>
public static class HeavyProjectFactory
{
    /// <summary>Creates the course described by <paramref name="spec"/> (standard spec when null).</summary>
    public static Project Create(IAssetStore assets, HeavyProjectSpec? spec = null)
    {
        ArgumentNullException.ThrowIfNull(assets);
        spec ??= HeavyProjectSpec.Standard;
        // Both counts are checked before any asset is imported, so a rejected spec never touches
        // the store; Scenes must be at least 1 because perScene divides by it.
        ArgumentOutOfRangeException.ThrowIfLessThan(spec.Slides, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(spec.Scenes, 1);
        // Only NoisePng and FakeMp4 draw from this generator, in pool order (images, then videos),
        // so adding another consumer before them changes every image and video byte.
        Random rng = new(1234);
        Project project = new() { Title = $"Heavy course ({spec.Slides} slides)", Author = "Benchmark" };
        ProjectThemes.EnsureSetup(project);
        // Both variables are later referenced by name: Score by the body text, the per-click
        // counter and the results slide, Visited by the More button trigger.
        Variable score = Variable.Create("Score", VariableType.Number);
        Variable visited = Variable.Create("Visited", VariableType.TrueFalse);
        project.Variables.Add(score);
        project.Variables.Add(visited);

        // Media pool (imported through the store).
        List<Asset> images = [];
        for (int i = 0; i < spec.Images; i++)
        {
            // Names are 1-based and zero-padded, e.g. i = 0 gives picture-01.png; the pixel size
            // passed here is stored on the asset by Add.
            images.Add(Add(project, assets, NoisePng(spec.ImageWidth, spec.ImageHeight, rng), $"picture-{i + 1:00}.png", spec.ImageWidth, spec.ImageHeight));
        }
        List<Asset> audio = [];
        for (int i = 0; i < spec.AudioClips; i++)
        {
            // Each clip's tone is 55 Hz above the previous one: 220, 275, 330 Hz and so on; audio
            // assets get width and height 0 from Add's defaults.
            Asset clip = Add(project, assets, Wav(spec.AudioSeconds, 220 + (i * 55)), $"narration-{i + 1:00}.wav");
            clip.DurationSeconds = spec.AudioSeconds;
            audio.Add(clip);
        }
        List<Asset> videos = [];
        for (int i = 0; i < spec.Videos; i++)
        {
            // Every video is tagged 1280x720 and 10 seconds whatever spec.VideoBytes is, because
            // the payload is random bytes behind a header.
            Asset clip = Add(project, assets, FakeMp4(spec.VideoBytes, rng), $"clip-{i + 1:00}.mp4", 1280, 720);
            clip.DurationSeconds = 10;
            videos.Add(clip);
        }

        // Content scenes with slides (linearly chained: NEXT button per slide).
        int perScene = (int)Math.Ceiling(spec.Slides / (double)spec.Scenes);
        List<Slide> linear = new(spec.Slides);
        for (int i = 0; i < spec.Slides; i++)
        {
            // A module scene starts every perScene slides, perScene being Slides/Scenes rounded
            // up: 10 slides over 3 scenes gives 4, so scenes start at i = 0, 4 and 8. Rounding up
            // can give fewer scenes than requested, e.g. 5 slides over 4 scenes gives perScene 2
            // and only 3 modules.
            if (i % perScene == 0)
            {
                project.Scenes.Add(new Scene { Name = $"Module {project.Scenes.Count + 1}" });
            }
            // Pictures are reused round-robin; with no images, slides omit the picture.
            Asset? picture = images.Count == 0 ? null : images[i % images.Count];
            // Every third slide (i = 2, 5, 8, ...) is responsive; the others are fixed and carry
            // the overlay layer and variable triggers.
            Slide slide = i % 3 == 2
                ? Responsive(i, picture)
                : Fixed(i, picture, score, visited);
            // Attach a narration object to some slides.
            if (i % 5 == 0 && audio.Count > 0)
            {
                // Narration goes on slides 0, 5, 10, ... and cycles through the clips: i = 5 uses
                // clip 1, i = 10 uses clip 2.
                AddMedia(slide, new AudioObject { Name = "Narration", AssetId = audio[(i / 5) % audio.Count].Id, X = 20, Y = 650, Width = 48, Height = 48 });
            }
            if (i % 10 == 0 && videos.Count > 0)
            {
                // Video goes on every tenth slide, and those slides are also multiples of five, so
                // they carry narration too.
                AddMedia(slide, new VideoObject { Name = "Video", AssetId = videos[(i / 10) % videos.Count].Id, AutoPlay = false, X = 760, Y = 360, Width = 480, Height = 270 });
            }
            // Scenes[^1] is always the module scene opened above, since the assessment scene is
            // added only after this loop.
            project.Scenes[^1].Slides.Add(slide);
            // linear keeps the global slide order across scenes, so the wiring pass links the last
            // slide of one module to the first slide of the next.
            linear.Add(slide);
        }
        // Wire each slide's first button to the following slide (the last one goes to the next
        // slide), count the click in the score variable, and play the slide's first media on start.
        for (int i = 0; i < linear.Count; i++)
        {
            Layer layer = linear[i].BaseLayer;
            // First throws if a slide has no button; Fixed and Responsive both add a Next button.
            SlideObject next = linear[i].AllObjects().First(o => o is ButtonObject);
            // Triggers are added in this second pass because the jump needs the following slide's
            // Id, which exists only once that slide has been built.
            layer.Triggers.Add(i + 1 < linear.Count
                ? Trigger.Create(new JumpToSlideAction { SlideId = linear[i + 1].Id }, new ClickEvent { ObjectId = next.Id })
                : Trigger.Create(new NextSlideAction(), new ClickEvent { ObjectId = next.Id }));
            // Score rises by one on the same Next click that drives navigation.
            layer.Triggers.Add(Trigger.Create(new AdjustVariableAction { VariableName = score.Name, Value = ValueOperand.Literal(VarValue.FromNumber(1)) }, new ClickEvent { ObjectId = next.Id }));
            // Slides with no MediaObject get no play trigger.
            SlideObject? media = linear[i].AllObjects().FirstOrDefault(o => o is MediaObject);
            if (media is not null)
            {
                layer.Triggers.Add(Trigger.Create(new PlayMediaAction { ObjectId = media.Id }, new TimelineStartsEvent()));
            }
        }

        // Assessment zone: one scene with quiz banks + a draw + the results slide.
        Scene assessment = new() { Name = "Assessment" };
        project.Scenes.Add(assessment);
        for (int b = 0; b < spec.Banks; b++)
        {
            QuestionBank bank = new() { Name = $"Bank {b + 1}" };
            for (int q = 0; q < spec.QuestionsPerBank; q++)
            {
                // Question kinds rotate by index: q = 0, 1, 2 give multiple choice, multiple
                // response and true/false, then the cycle repeats.
                QuestionType kind = (q % 3) switch { 0 => QuestionType.MultipleChoice, 1 => QuestionType.MultipleResponse, _ => QuestionType.TrueFalse };
                QuizQuestionObject question = QuestionTypes.CreateDefault(kind);
                question.Prompt = $"Bank {b + 1}, question {q + 1}: which statement is right?";
                question.Points = 10;
                bank.Questions.Add(question);
            }
            project.Banks.Add(bank);
            // Each bank gets its own draw slide taking half its questions, rounded down but at
            // least one: 5 questions draw 2, 1 question draws 1.
            assessment.Slides.Add(new Slide { Name = $"Draw from bank {b + 1}", Draw = new DrawSettings { BankId = bank.Id, Count = Math.Max(1, spec.QuestionsPerBank / 2) } });
        }
        // The results slide is added after every draw slide; its text uses the same
        // percent-delimited Score placeholder as the body text on fixed slides.
        Slide results = Slide.CreateFixed("Results");
        results.BaseLayer.Objects.Add(new TextBoxObject
        {
            Name = "Score",
            X = 100,
            Y = 100,
            Width = 800,
            Height = 80,
            Text = RichText.FromPlain("You scored %Score% points.", 32)
        });
        assessment.Slides.Add(results);
        return project;
    }

    /// <summary>
    /// Responsive slides keep their content in the root container rather than the base layer, so
    /// media joins that tree there; fixed slides take it on the base layer.
    /// </summary>
    private static void AddMedia(Slide slide, MediaObject media)
    {
        if (slide.ResponsiveRoot is { } root)
        {
            root.Children.Add(media);
        }
        else
        {
            slide.BaseLayer.Objects.Add(media);
        }
    }

    /// <summary>
    /// Wraps the bytes in a read-only stream for the store's import, records the given pixel size
    /// (0 when omitted) on the returned asset and registers it on the project; the stream is
    /// disposed once this method returns.
    /// </summary>
    private static Asset Add(Project project, IAssetStore assets, byte[] bytes, string name, int width = 0, int height = 0)
    {
        using MemoryStream stream = new(bytes, writable: false);
        Asset asset = assets.Import(stream, name);
        asset.PixelWidth = width;
        asset.PixelHeight = height;
        project.Assets.Add(asset);
        return asset;
    }

    /// <summary>
    /// Builds a fixed-layout slide with banner, title, body, optional picture, three markers, Next
    /// and More buttons, plus a Details layer that More opens.
    /// </summary>
    private static Slide Fixed(int i, Asset? picture, Variable score, Variable visited)
    {
        Slide slide = Slide.CreateFixed($"Topic {i + 1}");
        slide.Notes = $"Narration script for topic {i + 1}. " + string.Join(' ', Enumerable.Repeat("Explain the idea in plain words.", 5));
        Layer layer = slide.BaseLayer;
        layer.Objects.Add(new ShapeObject { Name = "Banner", X = 0, Y = 0, Width = 1280, Height = 120, Fill = "@accent1" });
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Title",
            X = 60,
            Y = 24,
            Width = 1100,
            Height = 72,
            Text = RichText.FromPlain($"Topic {i + 1}: a reasonably long slide title", 36, bold: true, color: "#FFFFFF")
        });
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Body",
            X = 60,
            Y = 160,
            Width = 640,
            Height = 300,
            Text = RichText.FromPlain("Score so far: %" + score.Name + "%. " + string.Join(' ', Enumerable.Repeat("This paragraph is filler text for benchmarking.", 8)), 20)
        });
        if (picture is not null)
        {
            layer.Objects.Add(new ImageObject { Name = "Picture", AssetId = picture.Id, X = 740, Y = 150, Width = 480, Height = 270, Accessibility = { AltText = "Illustration" } });
        }
        for (int m = 0; m < 3; m++)
        {
            // Markers sit at X = 60, 180 and 300 with alternating accent fills; a corner radius of
            // 45 is half their 90-unit size.
            layer.Objects.Add(new ShapeObject { Name = $"Marker {m}", X = 60 + (m * 120), Y = 500, Width = 90, Height = 90, Fill = m % 2 == 0 ? "@accent2" : "@accent3", CornerRadius = 45 });
        }
        // Next is added before More; the wiring pass in Create attaches navigation to the first
        // button it finds.
        layer.Objects.Add(new ButtonObject { Name = "Next", X = 1060, Y = 620, Width = 160, Height = 56, Text = RichText.FromPlain("Next", 20, color: "#FFFFFF"), Fill = "@accent1" });
        ButtonObject showMore = new() { Name = "More", X = 860, Y = 620, Width = 160, Height = 56, Text = RichText.FromPlain("More", 20, color: "#FFFFFF"), Fill = "@accent2" };
        layer.Objects.Add(showMore);

        // Overlay layer shown on demand + a variable write trigger.
        Layer overlay = slide.CreateLayer("Details");
        overlay.Objects.Add(new ShapeObject { Name = "Panel", X = 280, Y = 160, Width = 720, Height = 400, Fill = "#FFFFFF" });
        overlay.Objects.Add(new TextBoxObject { Name = "Details text", X = 320, Y = 200, Width = 640, Height = 300, Text = RichText.FromPlain("More detail on this topic.", 22) });
        ButtonObject close = new() { Name = "Close", X = 860, Y = 480, Width = 120, Height = 48, Text = RichText.FromPlain("Close", 18) };
        overlay.Objects.Add(close);
        // Close hides the layer from inside the overlay itself, so the action carries no layer Id.
        overlay.Triggers.Add(Trigger.Create(new HideLayerAction(), new ClickEvent { ObjectId = close.Id }));
        slide.Layers.Add(overlay);
        // A single More click both shows the overlay and sets Visited to true.
        layer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = overlay.Id }, new ClickEvent { ObjectId = showMore.Id }));
        layer.Triggers.Add(Trigger.Create(new AdjustVariableAction { VariableName = visited.Name, Value = ValueOperand.Literal(VarValue.FromBool(true)) }, new ClickEvent { ObjectId = showMore.Id }));
        return slide;
    }

    /// <summary>
    /// Builds a responsive slide from the 3-columns preset: each container column gets a hug-height
    /// text box, the first column also gets the picture, and a Next button follows the row in the
    /// root container; non-container children of the preset are skipped.
    /// </summary>
    private static Slide Responsive(int i, Asset? picture)
    {
        Slide slide = Slide.CreateResponsive($"Topic {i + 1}");
        slide.Notes = $"Notes {i + 1}";
        ContainerObject root = slide.ResponsiveRoot!;
        ContainerObject row = ContainerPresets.Create("3-columns");
        for (int c = 0; c < row.Children.Count; c++)
        {
            if (row.Children[c] is ContainerObject column)
            {
                column.Children.Add(new TextBoxObject
                {
                    Name = $"Column {c + 1}",
                    Width = 300,
                    Height = 60,
                    HeightMode = SizeMode.Hug,
                    Text = RichText.FromPlain($"Column {c + 1} of topic {i + 1}. " + string.Join(' ', Enumerable.Repeat("Adaptive text.", 6)), 18)
                });
                // The picture is added only under the first child, so if that child is not a
                // container the slide has no picture.
                if (c == 0 && picture is not null)
                {
                    column.Children.Add(new ImageObject { Name = "Picture", AssetId = picture.Id, Width = 300, Height = 170, Accessibility = { AltText = "Illustration" } });
                }
            }
        }
        root.Children.Add(row);
        root.Children.Add(new ButtonObject { Name = "Next", Width = 160, Height = 56, Text = RichText.FromPlain("Next", 20, color: "#FFFFFF"), Fill = "@accent1" });
        return slide;
    }

    // ---- Media generators (deterministic; big enough that copy/compile is meaningful) ----

    /// <summary>A valid PNG of random RGB noise (low compression ratio, like a photo).</summary>
    public static byte[] NoisePng(int width, int height, Random rng)
    {
        // Each scanline holds one filter byte followed by 3 bytes per pixel: a 4x2 image needs 2 *
        // (4*3 + 1) = 26 bytes.
        byte[] raw = new byte[(height * ((width * 3) + 1))];
        rng.NextBytes(raw);
        for (int row = 0; row < height; row++)
        {
            raw[row * ((width * 3) + 1)] = 0; // filter: None
        }
        using MemoryStream z = new();
        // The zlib stream must be disposed before z is read so all compressed data is flushed;
        // leaveOpen keeps z usable afterwards.
        using (ZLibStream deflate = new(z, CompressionLevel.Fastest, leaveOpen: true))
        {
            deflate.Write(raw);
        }
        using MemoryStream png = new();
        // The fixed eight-byte PNG signature comes before any chunk.
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        byte[] ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
        ihdr[8] = 8; // bit depth
        ihdr[9] = 2; // RGB
        // IHDR bytes 10 to 12 stay zero, selecting compression, filter and interlace method 0; the
        // standard requires the IHDR, IDAT, IEND order.
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    /// <summary>
    /// Writes one PNG chunk: the big-endian data length, then type and data together, then the
    /// CRC-32 of type plus data, which is why both are copied into one array first.
    /// </summary>
    private static void Chunk(Stream s, string type, byte[] data)
    {
        Span<byte> len = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(len, data.Length);
        s.Write(len);
        byte[] typed = new byte[4 + data.Length];
        System.Text.Encoding.ASCII.GetBytes(type, typed);
        data.CopyTo(typed, 4);
        s.Write(typed);
        Span<byte> crc = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32(typed));
        s.Write(crc);
    }

    /// <summary>
    /// Lookup table for the reflected CRC-32 polynomial: entry n is n shifted right eight times,
    /// xoring the polynomial whenever a 1 bit drops out.
    /// </summary>
    private static readonly uint[] s_crc = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++)
        {
            c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        return c;
    }).ToArray();

    private static uint Crc32(byte[] data)
    {
        // Standard CRC-32: start from all ones, fold each byte through the table, and invert the
        // result at the end.
        uint crc = 0xFFFFFFFFu;
        foreach (byte b in data)
        {
            crc = s_crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }
        return crc ^ 0xFFFFFFFFu;
    }

    /// <summary>PCM16 mono WAV with a sine tone.</summary>
    public static byte[] Wav(double seconds, double frequency)
    {
        // At 22050 samples per second, 2 seconds gives n = 44100 samples and a 44 + 88200 byte
        // array; zero or negative durations still yield one sample.
        int n = Math.Max(1, (int)(seconds * 22050));
        byte[] w = new byte[44 + (n * 2)];
        Span<byte> h = w;
        "RIFF"u8.CopyTo(h);
        // The RIFF size counts everything after this field, hence the total length minus 8.
        BinaryPrimitives.WriteInt32LittleEndian(h[4..], w.Length - 8);
        "WAVEfmt "u8.CopyTo(h[8..]);
        // fmt chunk: a 16-byte body, format 1 (PCM), 1 channel, 22050 Hz, byte rate 44100 = 22050
        // * 2 bytes per sample, block align 2 and 16 bits per sample.
        BinaryPrimitives.WriteInt32LittleEndian(h[16..], 16);
        BinaryPrimitives.WriteInt16LittleEndian(h[20..], 1);
        BinaryPrimitives.WriteInt16LittleEndian(h[22..], 1);
        BinaryPrimitives.WriteInt32LittleEndian(h[24..], 22050);
        BinaryPrimitives.WriteInt32LittleEndian(h[28..], 44100);
        BinaryPrimitives.WriteInt16LittleEndian(h[32..], 2);
        BinaryPrimitives.WriteInt16LittleEndian(h[34..], 16);
        "data"u8.CopyTo(h[36..]);
        BinaryPrimitives.WriteInt32LittleEndian(h[40..], n * 2);
        for (int i = 0; i < n; i++)
        {
            // An amplitude of 8000 stays well inside the 16-bit range, so the cast to short never
            // wraps.
            BinaryPrimitives.WriteInt16LittleEndian(h[(44 + (i * 2))..], (short)(Math.Sin(2 * Math.PI * frequency * i / 22050) * 8000));
        }
        return w;
    }

    private static byte[] FakeMp4(int size, Random rng)
    {
        // The buffer is at least 32 bytes, so the 8-byte header written below always fits over the
        // random fill.
        byte[] data = new byte[Math.Max(32, size)];
        rng.NextBytes(data);
        // ftyp box header at offset 0 so media sniffing recognizes it as a video.
        BinaryPrimitives.WriteInt32BigEndian(data, 24);
        "ftypisom"u8.CopyTo(data.AsSpan(4));
        return data;
    }
}
