/*
 * Describes one media file in a project package: its stored file name, its imported name, kind,
 * content type, byte size, pixel size and duration, each written through the base class's
 * SetProperty. Classify is a static helper that derives kind and content type from a file name's
 * extension. PackagePath derives the file's place inside the package from FileName and is not
 * serialized.
 */
namespace NortaRo.Core.Model;

using System.Text.Json.Serialization;

public sealed class Asset : ModelObject
{
    private string _fileName = string.Empty;
    private string _originalName = string.Empty;
    private AssetKind _kind = AssetKind.Other;
    /// <summary>
    /// Matches the fallback content type that Classify returns for an unrecognised extension.
    /// </summary>
    private string _contentType = "application/octet-stream";
    private long _size;
    private int _pixelWidth;
    private int _pixelHeight;
    private double _durationSeconds;

    public string FileName
    {
        get => _fileName;
        set => SetProperty(ref _fileName, value);
    }

    public string OriginalName
    {
        get => _originalName;
        set => SetProperty(ref _originalName, value);
    }

    public AssetKind Kind
    {
        get => _kind;
        set => SetProperty(ref _kind, value);
    }

    public string ContentType
    {
        get => _contentType;
        set => SetProperty(ref _contentType, value);
    }

    public long Size
    {
        get => _size;
        set => SetProperty(ref _size, value);
    }

    public int PixelWidth
    {
        get => _pixelWidth;
        set => SetProperty(ref _pixelWidth, value);
    }

    public int PixelHeight
    {
        get => _pixelHeight;
        set => SetProperty(ref _pixelHeight, value);
    }

    public double DurationSeconds
    {
        get => _durationSeconds;
        // Negative durations are stored as 0.
        set => SetProperty(ref _durationSeconds, Math.Max(0, value));
    }

    /// <summary>
    /// Excluded from JSON because it is rebuilt from FileName on each read; a FileName of logo.png
    /// gives assets/logo.png.
    /// </summary>
    [JsonIgnore]
    public string PackagePath => "assets/" + FileName;

    /// <summary>
    /// Map a file extension to an asset kind and standard content type.
    /// </summary>
    public static (AssetKind Kind, string ContentType) Classify(string fileName)
    {
        // GetExtension keeps the leading dot, and lowercasing lets any letter case match, so
        // Intro.MP4 yields .mp4 and maps to Video with video/mp4.
        string ext = Path.GetExtension(fileName).ToLowerInvariant();
        // A name with no extension or an unlisted one falls to the last arm; .html and .htm also
        // keep Kind Other, so only ContentType tells them apart from unknown files.
        return ext switch
        {
            ".png" => (AssetKind.Image, "image/png"),
            ".jpg" or ".jpeg" => (AssetKind.Image, "image/jpeg"),
            ".gif" => (AssetKind.Image, "image/gif"),
            ".svg" => (AssetKind.Image, "image/svg+xml"),
            ".webp" => (AssetKind.Image, "image/webp"),
            ".bmp" => (AssetKind.Image, "image/bmp"),
            ".mp4" => (AssetKind.Video, "video/mp4"),
            ".webm" => (AssetKind.Video, "video/webm"),
            ".mp3" => (AssetKind.Audio, "audio/mpeg"),
            ".wav" => (AssetKind.Audio, "audio/wav"),
            ".ogg" => (AssetKind.Audio, "audio/ogg"),
            ".m4a" => (AssetKind.Audio, "audio/mp4"),
            ".woff" => (AssetKind.Font, "font/woff"),
            ".woff2" => (AssetKind.Font, "font/woff2"),
            ".ttf" => (AssetKind.Font, "font/ttf"),
            ".glb" => (AssetKind.Model, "model/gltf-binary"),
            ".html" or ".htm" => (AssetKind.Other, "text/html"),
            _ => (AssetKind.Other, "application/octet-stream")
        };
    }
}
