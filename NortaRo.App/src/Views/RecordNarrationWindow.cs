using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NAudio.Wave;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Recording;

namespace NortaRo.App.Views;

/// <summary>Records narration from a microphone into a WAV file, with a level meter that says
/// whether the sound is too quiet or too loud.</summary>
public static class RecordNarrationWindow
{
    /// <summary>The recorded file; null when cancelled or nothing was recorded.</summary>
    public static string? Show(Window owner)
    {
        var path = Path.Combine(Path.GetTempPath(), "NortaRo", $"narration-{Guid.NewGuid():N}.wav");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        WaveInEvent? input = null;
        WaveFileWriter? writer = null;
        var started = DateTime.MinValue;
        var elapsed = new TextBlock { Text = "0.0 s", FontSize = 20, Margin = new Thickness(0, 0, 0, 6) };
        var level = new ProgressBar { Height = 8, Maximum = 1, Margin = new Thickness(0, 0, 0, 10) };
        var status = new TextBlock { Text = "Press Record and speak.", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) };
        var record = new Button { Content = "Record", MinWidth = 80, Margin = new Thickness(0, 0, 6, 0) };
        var stop = new Button { Content = "Stop", MinWidth = 80, IsEnabled = false };
        var microphones = new ComboBox { MinWidth = 260, DisplayMemberPath = nameof(AudioInputDevice.Name), Margin = new Thickness(0, 0, 0, 8) };
        var meter = new MicMeter();
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        timer.Tick += (_, _) =>
        {
            elapsed.Text = $"{(DateTime.UtcNow - started).TotalSeconds:0.0} s";
            meter.Tick(timer.Interval.TotalSeconds);
            level.Value = meter.Level;
            if (MicMeter.Advice(meter.Verdict) is { } advice) status.Text = advice;
        };
        void Stop()
        {
            timer.Stop();
            input?.StopRecording();
            input?.Dispose();
            input = null;
            writer?.Dispose();
            writer = null;
            record.IsEnabled = true;
            stop.IsEnabled = false;
        }
        record.Click += (_, _) =>
        {
            try
            {
                // The microphone listed by ffmpeg is matched to its WinMM device by name.
                var names = Enumerable.Range(0, WaveIn.DeviceCount).Select(i => WaveIn.GetCapabilities(i).ProductName).ToList();
                var device = MicMeter.MatchDevice((microphones.SelectedItem as AudioInputDevice)?.Name, names);
                input = new WaveInEvent { WaveFormat = new WaveFormat(44100, 16, 1), DeviceNumber = Math.Max(0, device) };
                meter.Reset();
                writer = new WaveFileWriter(path, input.WaveFormat);
                input.DataAvailable += (_, e) =>
                {
                    writer?.Write(e.Buffer, 0, e.BytesRecorded);
                    var peak = 0;
                    for (var i = 0; i + 1 < e.BytesRecorded; i += 2) peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(e.Buffer, i)));
                    meter.Report(peak / (double)short.MaxValue);
                };
                input.StartRecording();
                started = DateTime.UtcNow;
                timer.Start();
                record.IsEnabled = false;
                stop.IsEnabled = true;
                status.Text = "Recording… press Stop when done.";
            }
            catch (Exception ex) when (ex is NAudio.MmException or InvalidOperationException or IOException or DllNotFoundException)
            {
                Stop();
                status.Text = "No microphone could be opened: " + ex.Message;
            }
        };
        stop.Click += (_, _) => { Stop(); status.Text = "Recorded. Press OK to use it, or Record to start over."; };
        var body = new StackPanel { Children = { DialogShell.Row("Microphone", microphones), status, elapsed, level, new StackPanel { Orientation = Orientation.Horizontal, Children = { record, stop } } } };
        body.Loaded += async (_, _) =>
        {
            // The microphones ffmpeg lists; without ffmpeg, the ones WinMM names.
            foreach (var device in (await new FfmpegAudioInputCatalog(MediaServices.Current.Runner).ListAsync()).Where(d => !d.IsLoopback))
                microphones.Items.Add(device);
            if (microphones.Items.Count == 0)
                for (var i = 0; i < WaveIn.DeviceCount; i++) microphones.Items.Add(new AudioInputDevice(WaveIn.GetCapabilities(i).ProductName));
            microphones.SelectedIndex = microphones.Items.Count > 0 ? 0 : -1;
        };
        var ok = DialogShell.Run(owner, "Record Narration", body, 420, 320, accept: () => { Stop(); return File.Exists(path) && new FileInfo(path).Length > 44; });
        Stop();
        if (ok) return path;
        try { File.Delete(path); } catch (IOException) { }
        return null;
    }
}
