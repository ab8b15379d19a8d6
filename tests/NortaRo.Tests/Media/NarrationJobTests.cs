using System.Runtime.CompilerServices;
using NortaRo.Core.Media.Speech;
using Xunit;

namespace NortaRo.Tests.Media;

/// <summary>
/// Job 46: narration through Piper. The Piper stand-in (stubs/Piper/piper, speaking with espeak-ng)
/// is installed where <see cref="PiperStore"/> looks for the engine, with a voice beside it.
/// </summary>
public sealed class NarrationJobTests : MediaTestFiles
{
    private const string Voice = "en_US-test-medium";

    [Fact]
    public async Task NarrationIsSpokenToWavAndEncodedToMp3()
    {
        var store = InstallPiper();

        var wav = await PiperEngine.SynthesizeAsync(store, "Welcome to the course. Let's begin.", Voice, 0, PathOf("slide-1.wav"));
        var mp3 = await Ingest.EncodeNarrationAsync(wav, PathOf("narration"));

        Assert.NotNull(mp3);
        Assert.Equal(".mp3", Path.GetExtension(mp3));
        var info = await Probe.ProbeAsync(mp3!);
        Assert.Equal("mp3", info.Audio!.Codec);
        Assert.False(info.HasVideo);
        // The range is wide because the spoken length depends on the speech engine.
        Assert.InRange(info.DurationSeconds, 0.5, 10);
    }

    [Fact]
    public async Task FasterRateGivesShorterNarration()
    {
        var store = InstallPiper();
        const string text = "This sentence is read at two speeds.";

        var normal = await Probe.ProbeAsync(await PiperEngine.SynthesizeAsync(store, text, Voice, 0, PathOf("normal.wav")));
        var fast = await Probe.ProbeAsync(await PiperEngine.SynthesizeAsync(store, text, Voice, 10, PathOf("fast.wav")));

        // Rate 10 must cut at least a fifth of the length, so a rate that is ignored fails.
        Assert.True(fast.DurationSeconds < normal.DurationSeconds * 0.8);
    }

    [Fact]
    public async Task MissingEngineOrVoiceIsReportedBeforeAnythingRuns()
    {
        // A store over a folder that does not exist has no engine, and this must be reported
        // before any process starts.
        var empty = new PiperStore(PathOf("nothing"));
        await Assert.ThrowsAsync<SpeechEngineMissingException>(() =>
            PiperEngine.SynthesizeAsync(empty, "Hello", Voice, 0, PathOf("a.wav")));

        var store = InstallPiper();
        // With the engine present, a voice that is not installed is reported by its name.
        var missing = await Assert.ThrowsAsync<SpeechEngineMissingException>(() =>
            PiperEngine.SynthesizeAsync(store, "Hello", "de_DE-other-low", 0, PathOf("b.wav")));
        Assert.Contains("de_DE-other-low", missing.Message);
    }

    /// <summary>A store in the scratch folder holding the Piper stand-in as its engine and one voice.</summary>
    private PiperStore InstallPiper()
    {
        var store = new PiperStore(PathOf("speech"));
        Directory.CreateDirectory(store.EngineDirectory);
        File.Copy(StandIn(), store.EnginePath, overwrite: true);
        // File.SetUnixFileMode is not supported on Windows. Elsewhere the copied engine must be
        // executable to be started.
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(store.EnginePath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var model = store.ModelPath(Voice);
        Directory.CreateDirectory(Path.GetDirectoryName(model)!);
        // Only the files have to exist for the voice to count as installed, as the check below
        // shows.
        File.WriteAllText(model, string.Empty);
        File.WriteAllText(model + ".json", "{}");
        Assert.True(store.IsEngineInstalled && store.IsVoiceInstalled(Voice));
        return store;
    }

    /// <summary>stubs/Piper/piper in the repository, found above the test output or above this file.</summary>
    private static string StandIn([CallerFilePath] string source = "")
    {
        // The test output folder is searched first. The source file's folder, taken from
        // CallerFilePath, covers output that lies outside the repository.
        foreach (var start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) ?? "." })
        {
            // Walks up to the root, where DirectoryInfo.Parent is null.
            for (var dir = new DirectoryInfo(start); dir is not null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "stubs", "Piper", "piper");
                if (File.Exists(candidate)) return candidate;
            }
        }
        throw new FileNotFoundException("The Piper stand-in (stubs/Piper/piper) was not found.");
    }
}
