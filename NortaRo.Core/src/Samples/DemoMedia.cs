using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Samples;

/// <summary>
/// Imports the bundled demo media into a project and its asset store.
/// </summary>
internal sealed class DemoMedia
{
    /// <summary>
    /// Resource joins this prefix to a file name, and the result must match a manifest resource
    /// name in this assembly or Resource throws.
    /// </summary>
    private const string ResourcePrefix = "NortaRo.SampleMedia.";

    /// <summary>A page of HTML used by the html-code widget.</summary>
    internal const string HtmlSnippet = """
        <style>
          body { font-family: system-ui, sans-serif; margin: 0; padding: 16px; color: #0f172a; background: linear-gradient(135deg, #e0f2fe, #ede9fe); }
          h2 { margin: 0 0 8px; font-size: 20px; }
          p { margin: 0 0 12px; font-size: 15px; line-height: 1.4; }
          button { font: inherit; padding: 8px 16px; border: 0; border-radius: 8px; background: #0f6cbd; color: #fff; cursor: pointer; }
        </style>
        <h2>Made with HTML code</h2>
        <p>Insert &gt; Web Object &gt; HTML Code embeds your own markup, styles and scripts in a safe frame.</p>
        <button id="b" type="button">Clicked 0 times</button>
        <script>
          var n = 0, b = document.getElementById('b');
          b.addEventListener('click', function () { n++; b.textContent = 'Clicked ' + n + (n === 1 ? ' time' : ' times'); });
        </script>

        """;

    /// <summary>
    /// Private, so instances come only from Import, whose eight Add calls must stay in this
    /// parameter order.
    /// </summary>
    private DemoMedia(
        Asset picture, Asset video, Asset chime, Asset panorama,
        Asset video360, Asset lottie, Asset globe, Asset html)
    {
        Picture = picture;
        Video = video;
        Chime = chime;
        Panorama = panorama;
        Video360 = video360;
        Lottie = lottie;
        Globe = globe;
        Html = html;
    }

    /// <summary>800x500 JPEG picture of a lake shore.</summary>
    public Asset Picture { get; }

    /// <summary>480x270 MP4 video.</summary>
    public Asset Video { get; }

    /// <summary>Short chime sound.</summary>
    public Asset Chime { get; }

    /// <summary>2:1 equirectangular image used as a panorama frame.</summary>
    public Asset Panorama { get; }

    /// <summary>Equirectangular 360 video of a field.</summary>
    public Asset Video360 { get; }

    /// <summary>Three animated bouncing dots as a Lottie document.</summary>
    public Asset Lottie { get; }

    /// <summary>A 3D glTF globe model.</summary>
    public Asset Globe { get; }

    /// <summary>A small page with scripted interactivity, stored as a safe frame document.</summary>
    public Asset Html { get; }

    /// <summary>Imports every demo asset into <paramref name="project"/>.</summary>
    public static DemoMedia Import(Project project, IAssetStore store)
    {
        // Width, height and duration are always overwritten, so the zero defaults leave audio and
        // the glb model at 0x0 and still images at 0 seconds.
        static Asset Add(Project project, IAssetStore store, byte[] bytes, string name,
            int width = 0, int height = 0, double seconds = 0, string? contentType = null)
        {
            using var stream = new MemoryStream(bytes, writable: false);
            var asset = store.Import(stream, name);
            asset.PixelWidth = width;
            asset.PixelHeight = height;
            asset.DurationSeconds = seconds;
            // A null content type keeps whatever the store assigned; the HTML asset passes null
            // explicitly for this reason.
            if (contentType != null)
            {
                asset.ContentType = contentType;
            }

            // The asset joins the project only after store.Import returns without throwing.
            project.Assets.Add(asset);
            return asset;
        }

        var utf8 = new System.Text.UTF8Encoding(false);
        // The numbers follow the media: the panorama is 2048x1024, the 2:1 shape of an
        // equirectangular frame. The Lottie entry's 240x120 and 2 seconds match the w, h, fr and
        // op fields that LottieJson writes.
        return new DemoMedia(
            Add(project, store, Resource("demo-picture.jpg"), "lake-shore.jpg", 800, 500),
            Add(project, store, Resource("demo-video.mp4"), "dog-in-the-field.mp4", 480, 270, 9.375),
            Add(project, store, Resource("demo-chime.mp3"), "chime.mp3", seconds: 2.5),
            Add(project, store, Resource("demo-360-image.jpg"), "lake-panorama-360.jpg", 2048, 1024),
            Add(project, store, Resource("demo-360-video.mp4"), "field-360.mp4", 1024, 512, 9.375),
            Add(project, store, utf8.GetBytes(LottieJson), "bouncing-dots.json",
                240, 120, 2, "application/json"),
            Add(project, store,
                NortaRo.Core.Models3D.SampleModels.Create("globe"),
                "Globe.glb"),
            Add(project, store,
                utf8.GetBytes(NortaRo.Core.Interactions.HtmlCode.ToDocument(HtmlSnippet, "Course facts")),
                "html-code.html", contentType: null));
    }

    /// <summary>
    /// Embedded resources are looked up as ResourcePrefix plus the file name, e.g.
    /// "NortaRo.SampleMedia.demo-chime.mp3".
    /// </summary>
    internal static byte[] Resource(string name)
    {
        // GetManifestResourceStream yields null for an unknown name, and this turns it into an
        // exception that names the missing file.
        using var stream = typeof(DemoMedia).Assembly.GetManifestResourceStream(ResourcePrefix + name)
            ?? throw new InvalidOperationException("Missing embedded demo media " + name);
        // The resource stream is copied into memory so the caller gets a standalone byte array,
        // and both streams are disposed on return.
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }

    /// <summary>A tiny Lottie document: three dots bouncing in sequence.</summary>
    internal static string LottieJson
    {
        // Builds a new string on every read; the output is the same each time.
        get
        {
            // Each dot rests at y=80, rises to y=36 over twelve frames, then returns.
            string[] colors = { "[0.059,0.424,0.741,1]", "[0.133,0.773,0.369,1]", "[0.961,0.62,0.043,1]" };
            var layers = new System.Text.StringBuilder();
            // Builds one shape layer per colour, putting a comma before every layer except the
            // first to keep the JSON array valid.
            for (var i = 0; i < 3; i++)
            {
                if (i > 0)
                {
                    layers.Append(',');
                }

                // The dots sit at x = 60, 120 and 180 across the 240-pixel width. Each starts six
                // frames after the previous one.
                var x = 60 + i * 60;
                var staggerStart = i * 6;
                // Traced for the third dot (i = 2, staggerStart = 12): keyframes fall at frames 0,
                // 13, 25, 37 and 60. The dot holds at y = 80 until frame 13, peaks at frame 25, is
                // back by frame 37 and then rests until frame 60.
                layers.Append("{\"ty\":4,\"nm\":\"Dot ").Append(i + 1).Append("\",\"ind\":").Append(i + 1)
                    .Append(",\"ip\":0,\"op\":60,\"st\":0,")
                    .Append("\"ks\":{\"o\":{\"a\":0,\"k\":100},\"r\":{\"a\":0,\"k\":0},\"a\":{\"a\":0,\"k\":[0,0,0]},")
                    .Append("\"s\":{\"a\":0,\"k\":[100,100,100]},")
                    .Append("\"p\":{\"a\":1,\"k\":[")
                    .Append(Keyframe(0, x, 80))
                    .Append(',').Append(Keyframe(staggerStart + 1, x, 80))
                    .Append(',').Append(Keyframe(staggerStart + 13, x, 36))
                    .Append(',').Append(Keyframe(staggerStart + 25, x, 80))
                    .Append(',').Append(Keyframe(60, x, 80, last: true))
                    .Append("]}},")
                    .Append("\"shapes\":[{\"ty\":\"gr\",\"nm\":\"Dot\",\"it\":[")
                    .Append("{\"ty\":\"el\",\"p\":{\"a\":0,\"k\":[0,0]},\"s\":{\"a\":0,\"k\":[36,36]}},")
                    .Append("{\"ty\":\"fl\",\"c\":{\"a\":0,\"k\":").Append(colors[i]).Append("},\"o\":{\"a\":0,\"k\":100}},")
                    .Append("{\"ty\":\"tr\",\"p\":{\"a\":0,\"k\":[0,0]},\"a\":{\"a\":0,\"k\":[0,0]},")
                    .Append("\"s\":{\"a\":0,\"k\":[100,100]},\"r\":{\"a\":0,\"k\":0},\"o\":{\"a\":0,\"k\":100}}")
                    .Append("]}]}");
            }

            // Every keyframe except the last carries i/o easing handles; the final one holds only
            // the time and the position.
            static string Keyframe(int t, int x, int y, bool last = false) => last
                ? $"{{\"t\":{t},\"s\":[{x},{y},0]}}"
                : $"{{\"t\":{t},\"s\":[{x},{y},0],\"i\":{{\"x\":0.4,\"y\":1}},\"o\":{{\"x\":0.6,\"y\":0}}}}";

            // With fr = 30 and op = 60 the animation runs 2 seconds, the duration Import records
            // for this asset.
            return "{\"v\":\"5.7.0\",\"fr\":30,\"ip\":0,\"op\":60,\"w\":240,\"h\":120,\"nm\":\"Bouncing dots\",\"ddd\":0,\"assets\":[],\"layers\":["
                + layers + "]}";
        }
    }
}
