#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRo.Core.Media.Speech;

/// <summary>
/// The natural voices NortaRo can keep for itself: the Piper engine and the voice files. One folder
/// holds both: <c>piper\</c> with the engine and <c>voices\</c> with one folder per voice.
/// </summary>
/// <remarks>
/// Everything is downloaded to a folder of its own and only moved into place once it has arrived whole
/// and its fingerprint has been checked, a voice only after all of its files have; taking a voice
/// away is lifting one folder. A voice from the catalogue can be one the standalone engine cannot open;
/// such a voice is turned down as soon as its settings have arrived.
/// </remarks>
public sealed class PiperStore
{
    /// <summary>
    /// One client for every store that is not handed its own, so connections are reused across
    /// downloads.
    /// </summary>
    private static readonly HttpClient SharedHttp = CreateHttp();

    /// <summary>
    /// How long a download may go without a single byte arriving before it is given up on. The whole
    /// download is not limited, only the wait between bytes, so a good connection fetching a large voice
    /// is never cut off.
    /// </summary>
    public TimeSpan StallTimeout { get; set; } = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The root is only remembered here; nothing is created on disk until a download needs a work
    /// folder.
    /// </summary>
    public PiperStore(string root, PiperSources? sources = null, HttpClient? http = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(root);
        RootDirectory = root;
        Sources = sources ?? PiperSources.Default;
        // A client passed in is used as it stands, so its own timeout, if any, also limits each
        // download alongside the stall timeout.
        _http = http ?? SharedHttp;
    }

    private readonly HttpClient _http;

    /// <summary>Where the engine and the voices are kept.</summary>
    public string RootDirectory { get; }

    /// <summary>Where they are downloaded from, and what each is expected to be.</summary>
    public PiperSources Sources { get; }

    public string EngineDirectory => Path.Combine(RootDirectory, "piper");
    public string EnginePath => Path.Combine(EngineDirectory, "piper.exe");
    public string VoicesDirectory => Path.Combine(RootDirectory, "voices");
    private string CatalogPath => Path.Combine(RootDirectory, "voices.json");

    public bool IsEngineInstalled => File.Exists(EnginePath);

    public string ModelPath(string key) =>
        Path.Combine(VoiceDirectory(key), key + ".onnx");

    /// <summary>
    /// An invalid key is reported as not installed rather than thrown on, so a stray folder under
    /// voices never counts; a voice needs both the model and its settings file.
    /// </summary>
    public bool IsVoiceInstalled(string key) =>
        PiperCatalog.IsValidKey(key)
        && File.Exists(ModelPath(key))
        && File.Exists(ModelPath(key) + ".json");

    /// <summary>The keys of every whole voice on disk, whether or not the engine is there.</summary>
    public IReadOnlyList<string> InstalledVoiceKeys()
    {
        if (!Directory.Exists(VoicesDirectory))
            return [];
        // Each sub-folder is tested by its name, so a folder left half filled by a removal that
        // failed is skipped here.
        return Directory.EnumerateDirectories(VoicesDirectory)
            .Select(Path.GetFileName)
            .Where(IsVoiceInstalled)
            .OrderBy(k => k, StringComparer.Ordinal)
            .ToList()!;
    }

    /// <summary>
    /// What the downloaded voices offer to read with, nothing when the engine is not there. The language
    /// in each voice's key, not the catalogue, is what says which language it reads.
    /// </summary>
    public IReadOnlyList<SpeechVoiceInfo> InstalledVoices() =>
        IsEngineInstalled
            ? InstalledVoiceKeys().Select(k => new SpeechVoiceInfo(
                SpeechEngines.Piper, k,
                PiperCatalog.DisplayName(k) + " (Piper)",
                PiperCatalog.LanguageOf(k),
                SpeechVoiceList.LanguageName(PiperCatalog.LanguageOf(k)))).ToList()
            : [];

    /// <summary>
    /// The voices that can be downloaded, read from the copy kept on disk when there is one (checked
    /// against the fingerprint the project pins), otherwise downloaded now and kept.
    /// </summary>
    public async Task<IReadOnlyList<PiperCatalogVoice>> LoadCatalogAsync(CancellationToken ct = default)
    {
        // A kept copy whose fingerprint no longer matches the pinned one is ignored and downloaded
        // again, so changing the pinned fingerprint refreshes the list.
        var cached = ReadCachedCatalog();
        if (cached != null)
            return PiperCatalog.Parse(cached);

        var work = NewWorkFolder();
        try
        {
            var file = Path.Combine(work, "voices.json");
            // A size of 0 switches the length check off, so only the fingerprint guards the list.
            await DownloadAsync(Sources.CatalogUrl, file, 0,
                    HashAlgorithmName.SHA256, Sources.CatalogSha256,
                    "the voice list", progress: null, doneBefore: 0, grandTotal: 0, ct)
                .ConfigureAwait(false);
            var text = PiperCatalog.Decode(await File.ReadAllBytesAsync(file, ct).ConfigureAwait(false));
            IReadOnlyList<PiperCatalogVoice> catalog;
            try
            {
                // The list is parsed before it is kept, so an unreadable list is never stored and
                // the next call downloads again.
                catalog = PiperCatalog.Parse(text);
            }
            catch (JsonException ex)
            {
                throw new SpeechDownloadException(
                    "The voice list could not be read. Try again later.", ex);
            }
            // Overwriting is allowed because a kept copy with a wrong fingerprint may still be
            // there.
            File.Move(file, CatalogPath, overwrite: true);
            return catalog;
        }
        finally
        {
            DeleteQuietly(work);
        }
    }

    /// <summary>Downloads the Piper engine and puts it in place, replacing one there already.</summary>
    public async Task InstallEngineAsync(
        IProgress<SpeechDownloadProgress>? progress = null, CancellationToken ct = default)
    {
        var work = NewWorkFolder();
        try
        {
            var zip = Path.Combine(work, "piper.zip");
            await DownloadAsync(Sources.EngineUrl, zip, Sources.EngineSize,
                    HashAlgorithmName.SHA256, Sources.EngineSha256,
                    "the Piper engine", progress, doneBefore: 0, Sources.EngineSize, ct)
                .ConfigureAwait(false);
            var unpacked = Path.Combine(work, "unpacked");
            try
            {
                // The token only stops the unpacking from starting; once running it goes to the
                // end and the check after it cancels.
                await Task.Run(() => ZipFile.ExtractToDirectory(zip, unpacked), ct).ConfigureAwait(false);
            }
            catch (InvalidDataException ex)
            {
                throw new SpeechDownloadException(
                    "The downloaded Piper engine is damaged and was removed. Try again.", ex);
            }
            // The archive is expected to hold a top-level piper folder; only that folder is moved
            // and anything beside it is discarded with the work folder.
            var source = Path.Combine(unpacked, "piper");
            if (!File.Exists(Path.Combine(source, "piper.exe")))
                throw new SpeechDownloadException(
                    "The downloaded file does not contain the Piper program and was removed.");
            // Last point at which cancelling leaves the installed engine untouched; past it the
            // old engine is deleted and the new one moved in.
            ct.ThrowIfCancellationRequested();
            if (Directory.Exists(EngineDirectory))
                Directory.Delete(EngineDirectory, recursive: true);
            Directory.Move(source, EngineDirectory);
        }
        finally
        {
            DeleteQuietly(work);
        }
    }

    /// <summary>Downloads a voice and puts its files in place, replacing one already there.</summary>
    public async Task InstallVoiceAsync(
        PiperCatalogVoice voice, IProgress<SpeechDownloadProgress>? progress = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(voice);
        // The key becomes a folder name under voices, so it is checked before any path is built
        // from it.
        if (!PiperCatalog.IsValidKey(voice.Key))
            throw new ArgumentException("Not a voice key: " + voice.Key, nameof(voice));

        var work = NewWorkFolder();
        try
        {
            var staged = Path.Combine(work, voice.Key);
            Directory.CreateDirectory(staged);
            long done = 0;
            // The voice's settings come first, so a voice the engine cannot open is turned down
            // before the large model is fetched.
            foreach (var file in voice.Files
                         .OrderBy(f => f.Path.EndsWith(".onnx.json", StringComparison.Ordinal) ? 0 : 1)
                         .ThenBy(f => f.Size))
            {
                var target = Path.Combine(staged, TargetName(voice.Key, file));
                await DownloadAsync(Sources.VoiceFileUrl(file.Path), target, file.Size,
                        HashAlgorithmName.MD5, file.Md5, voice.DisplayName, progress,
                        doneBefore: done, grandTotal: voice.TotalSize, ct)
                    .ConfigureAwait(false);
                // Sizes are summed in download order so the progress total rises steadily, e.g. a
                // 5 KB settings file then a 60 MB model reports up to 60.005 MB of
                // voice.TotalSize.
                done += file.Size;
                if (file.Path.EndsWith(".onnx.json", StringComparison.Ordinal) && !PiperCatalog.ConfigSupported(
                        PiperCatalog.Decode(await File.ReadAllBytesAsync(target, ct).ConfigureAwait(false))))
                {
                    throw new SpeechDownloadException(
                        "The voice \"" + voice.DisplayName + "\" needs a newer Piper engine than the "
                        + "standalone program, so it cannot be used here.");
                }
            }
            // Same last-chance cancel as for the engine: the old voice is only removed once every
            // file has arrived and been checked.
            ct.ThrowIfCancellationRequested();
            Directory.CreateDirectory(VoicesDirectory);
            var destination = VoiceDirectory(voice.Key);
            if (Directory.Exists(destination))
                Directory.Delete(destination, recursive: true);
            Directory.Move(staged, destination);
        }
        finally
        {
            DeleteQuietly(work);
        }
    }

    /// <summary>The voice's model card, read from the copy kept on disk, otherwise downloaded now.</summary>
    public async Task<string?> ModelCardAsync(PiperCatalogVoice voice, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(voice);
        var local = Path.Combine(VoiceDirectory(voice.Key), "MODEL_CARD");
        // A voice whose folder holds a model card is answered from disk without checking its
        // fingerprint again.
        if (File.Exists(local))
            return await File.ReadAllTextAsync(local, ct).ConfigureAwait(false);
        var card = voice.FileEndingIn("MODEL_CARD");
        // Null means the catalogue lists no model card for this voice.
        if (card == null)
            return null;
        var work = NewWorkFolder();
        try
        {
            var target = Path.Combine(work, "MODEL_CARD");
            await DownloadAsync(Sources.VoiceFileUrl(card.Path), target, card.Size,
                    HashAlgorithmName.MD5, card.Md5, "the model card", progress: null,
                    doneBefore: 0, grandTotal: 0, ct).ConfigureAwait(false);
            return await File.ReadAllTextAsync(target, ct).ConfigureAwait(false);
        }
        finally
        {
            DeleteQuietly(work);
        }
    }

    /// <summary>Takes a voice away whether or not it finished downloading.</summary>
    public void RemoveVoice(string key)
    {
        if (!PiperCatalog.IsValidKey(key))
            throw new ArgumentException("Not a voice key: " + key, nameof(key));
        // The whole folder goes, so a voice missing its model or settings is removed too.
        if (Directory.Exists(VoiceDirectory(key)))
            Directory.Delete(VoiceDirectory(key), recursive: true);
    }

    /// <summary>Takes the engine away; the voices are left in place.</summary>
    public void RemoveEngine()
    {
        if (Directory.Exists(EngineDirectory))
            Directory.Delete(EngineDirectory, recursive: true);
    }

    private string VoiceDirectory(string key) => Path.Combine(VoicesDirectory, key);

    /// <summary>The name a voice's file is kept under, which the rest of NortaRo reads by the key.</summary>
    private static string TargetName(string key, PiperCatalogFile file)
    {
        if (file.Path.EndsWith(".onnx.json", StringComparison.Ordinal))
            return key + ".onnx.json";
        if (file.Path.EndsWith(".onnx", StringComparison.Ordinal))
            return key + ".onnx";
        // Any other file keeps the last part of its catalogue path, e.g. "en/x/MODEL_CARD" becomes
        // "MODEL_CARD".
        return file.Path[(file.Path.LastIndexOf('/') + 1)..];
    }

    private string? ReadCachedCatalog()
    {
        try
        {
            if (!File.Exists(CatalogPath))
                return null;
            var bytes = File.ReadAllBytes(CatalogPath);
            return Convert.ToHexString(SHA256.HashData(bytes)).Equals(Sources.CatalogSha256,
                    StringComparison.OrdinalIgnoreCase)
                ? PiperCatalog.Decode(bytes)
                : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private string NewWorkFolder()
    {
        // A fresh folder per call, so downloads running at once never share files.
        var folder = Path.Combine(RootDirectory, "tmp", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    private void DeleteQuietly(string dir)
    {
        try
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, recursive: true);
            var tmp = Path.Combine(RootDirectory, "tmp");
            // The shared tmp folder is only removed when empty, so another download still running
            // keeps its work folder.
            if (Directory.Exists(tmp) && !Directory.EnumerateFileSystemEntries(tmp).Any())
                Directory.Delete(tmp);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A folder that cannot be deleted now is left behind.
        }
    }

    private async Task DownloadAsync(
        string url, string target, long expectedSize,
        HashAlgorithmName algorithm, string expectedHash,
        string what, IProgress<SpeechDownloadProgress>? progress,
        long doneBefore, long grandTotal, CancellationToken ct)
    {
        // The stall clock is restarted before each read, so a connection that has stopped talking ends
        // the download instead of holding it forever.
        using var stall = CancellationTokenSource.CreateLinkedTokenSource(ct);
        using var hash = IncrementalHash.CreateHash(algorithm);
        long total = 0;
        try
        {
            stall.CancelAfter(StallTimeout);
            // Only the headers are awaited here, so a large body is streamed rather than buffered
            // in memory.
            using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, stall.Token)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new SpeechDownloadException(
                    $"Could not download {what}: the server answered {(int)response.StatusCode} "
                    + $"{response.ReasonPhrase}. Try again later.");
            }
            await using var source = await response.Content.ReadAsStreamAsync(stall.Token).ConfigureAwait(false);
            await using var destination = new FileStream(
                target, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true);
            var buffer = new byte[81920];
            while (true)
            {
                // Each read pushes the deadline back by StallTimeout; e.g. with 60 seconds a
                // download may run an hour as long as no single read waits a minute.
                stall.CancelAfter(StallTimeout);
                var read = await source.ReadAsync(buffer, stall.Token).ConfigureAwait(false);
                if (read == 0)
                    break;
                hash.AppendData(buffer, 0, read);
                // The write uses the caller's token, not the stall token, so a slow disk is not
                // taken for a stalled connection.
                await destination.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                total += read;
                // Stops early once more bytes arrive than expected instead of filling the disk
                // before the size check below.
                if (expectedSize > 0 && total > expectedSize)
                    throw Damaged(what);
                progress?.Report(new SpeechDownloadProgress(
                    what, doneBefore + total, grandTotal));
            }
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new SpeechDownloadException(
                "Could not download " + what + ": the connection stopped responding. "
                + "Check your internet connection and try again.");
        }
        catch (HttpRequestException ex)
        {
            throw new SpeechDownloadException(OfflineMessage(what), ex);
        }
        catch (IOException ex) when (ex.InnerException is System.Net.Sockets.SocketException or HttpRequestException)
        {
            throw new SpeechDownloadException(OfflineMessage(what), ex);
        }
        // Size and fingerprint are only checked after the stream ends; the file is still in the
        // work folder, which the caller deletes.
        if (expectedSize > 0 && total != expectedSize)
            throw Damaged(what);
        if (!Convert.ToHexString(hash.GetHashAndReset()).Equals(
                expectedHash, StringComparison.OrdinalIgnoreCase))
            throw Damaged(what);
    }

    private static string OfflineMessage(string what) =>
        "Could not download " + what + ". Check your internet connection and try again. "
        + "Windows voices and voices you already downloaded keep working.";

    private static SpeechDownloadException Damaged(string what) => new(
        "The download of " + what + " is damaged (its size or checksum is wrong) and was removed. "
        + "Try again.");

    private static HttpClient CreateHttp()
    {
        // The download client has no overall time limit; the stall timeout in DownloadAsync is what
        // ends a download that stops arriving.
        var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("NortaRo");
        return http;
    }

    /// <summary>The folder the running program downloads to, created if it is not there yet.</summary>
    public static PiperStore Default { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "NortaRo", "speech"));
}
