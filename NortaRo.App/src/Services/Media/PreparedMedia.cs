/*
 * Decides how a chosen media file enters the catalog. PrepareAsync reads the import mode, checks
 * for FFmpeg, analyzes the file and then adds it as it is, asks the user, or converts it into a
 * new temp folder. The result, PreparedMedia, carries the path to import, the probe info and an
 * optional notice. When it holds a converted copy, disposing it deletes that temp folder, so the
 * caller should import the file before disposing. The narration helpers pick an MP3 or WAV file
 * for a recording and build the audio object that plays it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.App.Services.Media;

/// <summary>A media file ready for the catalog, which may be a converted copy in temp storage.</summary>
public sealed class PreparedMedia : IDisposable
{
    /// <summary>
    /// Null when Path is the user's own file; set only for a converted copy, and Dispose deletes
    /// this folder.
    /// </summary>
    private readonly string _tempDirectory;

    internal PreparedMedia(string path, MediaInfo info, string tempDirectory, string notice, bool converted)
    {
        Path = path;
        Info = info;
        _tempDirectory = tempDirectory;
        Notice = notice;
        Converted = converted;
    }

    public string Path { get; }

    public MediaInfo Info { get; }

    /// <summary>A user-facing sentence when conversion happened or was skipped; otherwise null.</summary>
    public string Notice { get; }

    /// <summary>
    /// True only when Path points at a converted copy inside the temp folder.
    /// </summary>
    public bool Converted { get; }

    /// <summary>
    /// Fills the catalog entry's dimensions and duration from the probe, when one is available.
    /// </summary>
    public void FillAsset(Asset asset)
    {
        MediaInfo info = Info;
        if (info is null)
        {
            return;
        }

        // Both sides must be positive; a probe with a width but no height leaves the asset's size
        // unchanged.
        if (info.DisplayWidth > 0 && info.DisplayHeight > 0)
        {
            asset.PixelWidth = info.DisplayWidth;
            asset.PixelHeight = info.DisplayHeight;
        }

        if (info.Duration is { } duration)
        {
            // Rounds to milliseconds, e.g. 12.34567 s becomes 12.346.
            asset.DurationSeconds = Math.Round(duration.TotalSeconds, 3);
        }
    }

    public void Dispose()
    {
        // With no temp folder there is nothing to delete, so the user's original file is never
        // touched here.
        if (_tempDirectory is null)
        {
            return;
        }

        // Delete failures are swallowed so Dispose never throws; the folder is then left in temp.
        try
        {
            System.IO.Directory.Delete(_tempDirectory, recursive: true);
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
        }
    }
}

/// <summary>Runs the import policy: analysis, an optional prompt and conversion for the web.</summary>
public static class MediaImportCoordinator
{
    /// <summary>
    /// Static and never reset here, so the missing-FFmpeg notice is shown at most once per process.
    /// </summary>
    private static bool _missingReported;

    public static async Task<PreparedMedia> PrepareAsync(
        string path, IDialogService dialogs, MediaServices services = null)
    {
        services ??= MediaServices.Current;
        MediaImportSettings settings = services.Settings.Import;

        // KeepOriginal never prompts or converts, but it still analyzes the file when FFmpeg
        // exists so the notice can warn about browser playback.
        if (settings.Mode == ImportConversionMode.KeepOriginal)
        {
            return await AnalyzeOnlyAsync(path, services, notice: null).ConfigureAwait(true);
        }

        FfmpegInfo ffmpeg = await services.Locator.GetAsync().ConfigureAwait(true);
        // Without FFmpeg the file is added unanalyzed, with null info and no temp folder.
        if (ffmpeg is null)
        {
            string notice = _missingReported
                ? null
                : "FFmpeg was not found, so media files are added as they are. Set its location under File > Media.";
            _missingReported = true;
            return new PreparedMedia(path, null, null, notice, false);
        }

        IngestAnalysis analysis = await services.Ingest.AnalyzeAsync(path).ConfigureAwait(true);

        // One decision, one place: the prompt and the auto behavior both read from this.
        (bool convert, bool prompt) = MediaIngestService.Decide(settings.Mode, analysis);
        if (prompt)
        {
            string question = $"\"{System.IO.Path.GetFileName(path)}\" may not play in web browsers:\n\n" +
                              $"  - {string.Join("\n  - ", analysis.Warnings)}\n\n" +
                              $"Convert it to {Describe(analysis.Info, settings)}?\n\n" +
                              "Yes = convert (the original file is not changed)\n" +
                              "No = add it as it is\n" +
                              "Cancel = do not add";
            // Null means Cancel, which aborts the import; Yes or No replaces the automatic
            // decision.
            bool? choice = dialogs.AskYesNoCancel(question, "Convert Media");
            if (choice is null)
            {
                return null;
            }

            convert = choice.Value;
        }

        // Not converting still keeps the analysis info; the notice warns only when the analysis
        // says conversion was needed.
        if (!convert)
        {
            return Result(analysis, notice: WarningNotice(analysis));
        }

        // Each conversion writes into its own GUID-named folder, so two imports never share output
        // files.
        string temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NortaRo", "import-" + Guid.NewGuid().ToString("N"));
        try
        {
            string converted = await services.Ingest.ConvertAsync(analysis, settings.ToOptions(), temp).ConfigureAwait(true);
            // Falls back to the source analysis when probing the converted file yields null.
            MediaInfo info = await services.Probe.ProbeAsync(converted).ConfigureAwait(true) ?? analysis.Info;
            return new PreparedMedia(converted, info, temp,
                "Converted " + System.IO.Path.GetFileName(path) + " for the web.", converted: true);
        }
        catch (OperationCanceledException)
        {
            // Cancellation removes the partial output and returns null without asking anything.
            Cleanup(temp);
            return null;
        }
        catch (Exception ex) when (ex is System.IO.IOException or InvalidOperationException)
        {
            // IO and invalid-operation failures clean up first, then offer the original file; any
            // answer but Yes aborts the import.
            Cleanup(temp);
            bool? retry = dialogs.AskYesNoCancel(
                "The conversion failed:\n" + ex.Message + "\n\nAdd the original file instead?", "Convert Media");
            return retry == true ? Result(analysis, "Added as is (conversion failed).") : null;
        }
    }

    /// <summary>
    /// Picks the file for a finished narration recording. In MP3 mode the recording is
    /// encoded to MP3 when FFmpeg is available; otherwise the recorded WAV is used rather
    /// than losing the narration.
    /// </summary>
    public static async Task<string> NarrationFileAsync(string recordedWav, MediaServices services)
    {
        // The locator is queried only in MP3 mode, because of the short-circuit.
        if (services.Settings.Narration == NarrationFormat.Mp3 && await services.Locator.GetAsync().ConfigureAwait(true) is not null)
        {
            string mp3 = await services.Ingest.EncodeNarrationAsync(recordedWav, System.IO.Path.GetDirectoryName(recordedWav)).ConfigureAwait(true);
            // A null result from the encoder falls back to the recorded WAV, so the narration is
            // kept.
            if (mp3 is not null)
            {
                return mp3;
            }
        }

        return recordedWav;
    }

    public static AudioObject CreateNarrationAudio(Asset asset)
    {
        return new AudioObject
        {
            Name = "Narration",
            AssetId = asset.Id,
            AutoPlay = true,
            ShowControls = true,
            Width = 300,
            Height = 40,
            Accessibility = { AltText = "Narration" }
        };
    }

    private static async Task<PreparedMedia> AnalyzeOnlyAsync(string path, MediaServices services, string notice)
    {
        if (await services.Locator.GetAsync().ConfigureAwait(true) is null)
        {
            return new PreparedMedia(path, null, null, notice, false);
        }

        IngestAnalysis analysis = await services.Ingest.AnalyzeAsync(path).ConfigureAwait(true);
        return Result(analysis, notice ?? WarningNotice(analysis));
    }
    private static string WarningNotice(IngestAnalysis analysis)
    {
        if (!analysis.NeedsConversion)
        {
            return null;
        }

        // Only the first warning goes into the notice; the prompt lists all of them.
        return "Added as is; browsers may not play it: " + analysis.Warnings[0];
    }

    private static PreparedMedia Result(IngestAnalysis analysis, string notice)
    {
        return new PreparedMedia(analysis.Path, analysis.Info, null, notice, converted: false);
    }

    private static string Describe(MediaInfo info, MediaImportSettings settings)
    {
        if (info.HasVideo)
        {
            // Any video format other than WebM is described as MP4.
            return settings.VideoFormat == WebVideoFormat.WebM ? "WebM (VP9 and Opus)" : "MP4 (H.264 and AAC)";
        }

        // Audio formats other than AAC and Opus are described as MP3.
        string extension = settings.AudioFormat switch
        {
            WebAudioFormat.Aac => "AAC (.m4a)",
            WebAudioFormat.Opus => "Opus (.ogg)",
            _ => "MP3"
        };
        return extension;
    }

    /// <summary>
    /// A missing folder is skipped, and delete errors are swallowed so cleanup never replaces the
    /// outcome the caller returns.
    /// </summary>
    private static void Cleanup(string dir)
    {
        try
        {
            if (System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.Delete(dir, recursive: true);
            }
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
        }
    }
}
