using NAudio.Wave;
using NortaRo.Core.Media.Recording;

namespace NortaRo.App.Services.Recording;

/// <summary>Reads the level of the microphone the recorder lists (an FFmpeg device name) through
/// its WinMM input, matched by <see cref="MicMeter.MatchDevice"/>.</summary>
public sealed class WaveInMicLevelSource : IMicLevelSource
{
    private WaveInEvent? _input;

    public bool Start(string microphone, Action<double> peak)
    {
        Stop();
        try
        {
            var names = Enumerable.Range(0, WaveIn.DeviceCount).Select(i => WaveIn.GetCapabilities(i).ProductName).ToList();
            var device = MicMeter.MatchDevice(microphone, names);
            if (device < 0) return false;
            var input = new WaveInEvent { WaveFormat = new WaveFormat(44100, 16, 1), DeviceNumber = device };
            input.DataAvailable += (_, e) =>
            {
                var max = 0;
                for (var i = 0; i + 1 < e.BytesRecorded; i += 2) max = Math.Max(max, Math.Abs((int)BitConverter.ToInt16(e.Buffer, i)));
                peak(max / (double)short.MaxValue);
            };
            input.StartRecording();
            _input = input;
            return true;
        }
        catch (Exception ex) when (ex is NAudio.MmException or InvalidOperationException or DllNotFoundException)
        {
            Stop();
            return false;
        }
    }

    public void Stop()
    {
        var input = _input;
        _input = null;
        if (input is null) return;
        try { input.StopRecording(); }
        catch (NAudio.MmException) { }
        input.Dispose();
    }

    public void Dispose() => Stop();
}
