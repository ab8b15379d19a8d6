namespace NortaRo.Core.Media.Speech;

/// <summary>Raised when a download or an install cannot be completed.</summary>
public sealed class SpeechDownloadException : Exception
{
    /// <summary>
    /// The inner exception is optional so failures without an underlying cause can still be raised.
    /// </summary>
    public SpeechDownloadException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>What is being downloaded and how far along it is, for the dialog.</summary>
public readonly record struct SpeechDownloadProgress(string What, long Done, long Total);

/// <summary>
/// Where the offline voice comes from: the engine package, the voice catalogue
/// and the folder the voice files are fetched from.
/// </summary>
public sealed record PiperSources(
    string EngineUrl, string EngineSha256, long EngineSize,
    string CatalogUrl, string CatalogSha256, string VoiceBaseUrl)
{
    /// <summary>Everything the engine and the catalogue were fetched against. A
    /// moving <c>/resolve/main/</c> address changes under the app's feet, so the
    /// pin is a commit in the address. An address changed here needs its sha256
    /// changed with it.</summary>
    public static PiperSources Default { get; } = new(
        "https://github.com/rhasspy/piper/releases/download/2023.11.14-2/piper_windows_amd64.zip",
        "f3c58906402b24f3a96d92145f58acba6d86c9b5db896d207f78dc80811efcea", 22_477_236,
        "https://huggingface.co/rhasspy/piper-voices/resolve/e7229f7d33a10e145e109b886d661984201ac3c4/voices.json",
        "9143e153c358e036dcd95bc8a9e583b64fbbe1191c3c45ab53929363033d183c",
        "https://huggingface.co/rhasspy/piper-voices/resolve/e7229f7d33a10e145e109b886d661984201ac3c4/");

    /// <summary>
    /// This commit must match the one in the catalogue and voice addresses above.
    /// </summary>
    private const string VoiceRevision = "e7229f7d33a10e145e109b886d661984201ac3c4";

    /// <summary>
    /// The base address ends with a slash, so the escaped relative path is appended directly.
    /// </summary>
    public string VoiceFileUrl(string path) => VoiceBaseUrl + PiperCatalog.EscapePath(path);

    /// <summary>A sample clip of a voice, since the catalogue has no preview
    /// field. Lets a student hear a voice before downloading it.</summary>
    public string SampleUrl(PiperCatalogVoice voice)
    {
        ArgumentNullException.ThrowIfNull(voice);
        // FileEndingIn has to find the model file; ReadVoice only builds voices that have one.
        var model = voice.FileEndingIn(PiperCatalog.ModelSuffix).Path;
        // The sample sits in a samples folder beside the model file; LastIndexOf returns -1
        // without a slash, so then the sample path starts at the base.
        return VoiceFileUrl(model[..(model.LastIndexOf('/') + 1)] + "samples/speaker_0.mp3");
    }
}
