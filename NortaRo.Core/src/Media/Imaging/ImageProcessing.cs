namespace NortaRo.Core.Media.Imaging;

/// <summary>Reading image headers and converting between formats.</summary>
public interface IImageProcessor
{
    IReadOnlySet<ImageFormatKind> ReadableFormats { get; }

    /// <summary>Can this build write the format?</summary>
    bool CanWrite(ImageEncodeFormat format);

    ImageInfo Probe(string path);

    ImageConvertResult Convert(string source, string target, ImageEncodeOptions options, CancellationToken cancellationToken = default);

    /// <summary>Probe an image given as a stream: the bytes are copied to a temporary file with the given extension, probed, and the file removed.</summary>
    public ImageInfo Probe(Func<Stream> open, string extension) => ImageTempCopy.With(open, extension, Probe);

    /// <summary>Convert an image given as a stream through the same temporary copy.</summary>
    public ImageConvertResult Convert(Func<Stream> open, string extension, string target, ImageEncodeOptions options, CancellationToken cancellationToken = default)
        => ImageTempCopy.With(open, extension, path => Convert(path, target, options, cancellationToken));
}

/// <summary>Copies a stream to a temporary file, runs a file-path operation on it, and deletes the file afterwards.</summary>
public static class ImageTempCopy
{
    public static T With<T>(Func<Stream> open, string extension, Func<string, T> run)
    {
        // The extension is appended to the file name exactly as given, so it needs its leading
        // dot, and it is what tells the format to probers that look at the name.
        ArgumentNullException.ThrowIfNull(open);

        ArgumentNullException.ThrowIfNull(run);
        var path = Path.Combine(Path.GetTempPath(), "cf-img-" + Guid.NewGuid().ToString("N") + extension);
        try
        {
            // The stream and the file are both disposed before run starts, so the file is complete
            // and not held open while it is probed or converted.
            using (var stream = open())
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }

            // The file is deleted even when run or the copy throws. It is also deleted when run
            // returns, so the result must not refer to the temporary path.
            return run(path);
        }
        finally
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Advisory cleanup — the result is already computed; a stale temp file is the OS's to collect.
            }
        }
    }
}
