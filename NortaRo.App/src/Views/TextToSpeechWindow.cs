using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.Services.Media;
using NortaRo.Core.Editing;
using NortaRo.Core.Media.Speech;

namespace NortaRo.App.Views;

/// <summary>
/// Text to Speech: the text to speak (the slide's notes to start with), the voice (Windows voices
/// and installed Piper voices), the speed and a preview; more Piper voices can be downloaded.
/// Insert speaks the text into a WAV file.
/// </summary>
public static class TextToSpeechWindow
{
    /// <summary>The spoken file with its text and settings; null when cancelled.</summary>
    public static SpeechResult? Show(Window owner, string? notes)
    {
        SpeechResult? result = null;
        var store = SpeechNarration.Store;
        var text = new TextBox
        {
            Text = notes ?? string.Empty, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 160,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 0, 0, 8),
        };
        var voices = new ComboBox { MinWidth = 300 };
        void LoadVoices()
        {
            var keep = (voices.SelectedItem as SpeechVoiceInfo)?.Id;
            voices.ItemsSource = SpeechNarration.AllVoices();
            voices.SelectedItem = voices.Items.OfType<SpeechVoiceInfo>().FirstOrDefault(v => v.Id == keep) ?? voices.Items.OfType<SpeechVoiceInfo>().FirstOrDefault();
        }
        LoadVoices();
        var rate = new Slider { Minimum = SpeechNarration.MinRate, Maximum = SpeechNarration.MaxRate, Width = 200, IsSnapToTickEnabled = true, TickFrequency = 1 };
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };

        var preview = new SpeechNarration.Preview();
        var play = Button("Preview");
        play.Click += (_, _) =>
        {
            if (voices.SelectedItem is not SpeechVoiceInfo voice) return;
            // The preview speaks through the Windows voices; a Piper voice is heard once inserted.
            if (SpeechEngines.Normalize(voice.Engine) is null) preview.Speak(text.Text, voice.Id, (int)rate.Value);
            else status.Text = "Piper voices are heard after Insert.";
        };
        var stop = Button("Stop");
        stop.Click += (_, _) => preview.Stop();

        // Piper voices to download: the catalog, then the engine (once) and the chosen voice.
        var catalog = new ListView { Height = 160, SelectionMode = SelectionMode.Single };
        var columns = new GridView();
        foreach (var (header, path) in new[] { ("Language", nameof(VoiceRow.Language)), ("Voice", nameof(VoiceRow.Name)), ("Quality", nameof(VoiceRow.Quality)), ("Size", nameof(VoiceRow.Size)), ("", nameof(VoiceRow.Status)) })
            columns.Columns.Add(new GridViewColumn { Header = header, DisplayMemberBinding = new System.Windows.Data.Binding(path) });
        catalog.View = columns;
        var list = Button("List Voices");
        list.Click += async (_, _) =>
        {
            list.IsEnabled = false;
            try
            {
                var rows = (await store.LoadCatalogAsync()).Select(v => new VoiceRow(v.Key, v.LanguageName, v.DisplayName, v.Quality,
                    PiperCatalog.SizeText(v.TotalSize), v) { Status = store.IsVoiceInstalled(v.Key) ? "Installed" : string.Empty }).ToList();
                catalog.ItemsSource = rows;
            }
            catch (Exception ex) when (ex is SpeechDownloadException or HttpRequestException or IOException or TaskCanceledException)
            {
                status.Text = "The voice list could not be loaded: " + ex.Message;
            }
            finally { list.IsEnabled = true; }
        };
        var install = Button("Download Voice");
        install.Click += async (_, _) =>
        {
            if (catalog.SelectedItem is not VoiceRow row) return;
            install.IsEnabled = false;
            var progress = new Progress<SpeechDownloadProgress>(p => row.Status = p.Total > 0 ? $"{p.What}: {p.Done * 100 / p.Total}%" : p.What);
            try
            {
                if (!store.IsEngineInstalled) await store.InstallEngineAsync(progress);
                await store.InstallVoiceAsync(row.Voice, progress);
                row.Status = "Installed";
                LoadVoices();
            }
            catch (Exception ex) when (ex is SpeechDownloadException or HttpRequestException or IOException or UnauthorizedAccessException or TaskCanceledException)
            {
                row.Status = "Failed";
                status.Text = ex.Message;
            }
            finally { install.IsEnabled = true; }
        };

        var body = new StackPanel
        {
            Children =
            {
                new TextBlock { Text = "Text to speak", Margin = new Thickness(0, 0, 0, 4) }, text,
                DialogShell.Row("Voice", voices),
                DialogShell.Row("Speed", rate),
                new StackPanel { Orientation = Orientation.Horizontal, Children = { play, stop } },
                new Expander
                {
                    Header = "More voices (Piper)", Margin = new Thickness(0, 10, 0, 0),
                    Content = new StackPanel { Children = { new StackPanel { Orientation = Orientation.Horizontal, Children = { list, install } }, catalog } },
                },
                status,
            },
        };

        var ok = DialogShell.Run(owner, "Text to Speech", new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, 620, 620, () =>
        {
            if (voices.SelectedItem is not SpeechVoiceInfo voice || string.IsNullOrWhiteSpace(text.Text)) return false;
            preview.Stop();
            var folder = Path.Combine(Path.GetTempPath(), "NortaRo", "speech");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".wav");
            try
            {
                SpeechNarration.Synthesize(new SpeechRequest(text.Text, voice.Engine, voice.Id, (int)rate.Value), path);
            }
            catch (Exception ex) when (ex is SpeechEngineMissingException or IOException or InvalidOperationException or System.Runtime.InteropServices.COMException)
            {
                status.Text = "The text could not be spoken: " + ex.Message;
                return false;
            }
            result = new SpeechResult(path, text.Text, voice.Id, (int)rate.Value, Engine: voice.Engine);
            return true;
        }, "Insert");
        preview.Stop();
        return ok ? result : null;
    }

    private static Button Button(string text)
        => new() { Content = text, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 4, 6, 4) };
}
