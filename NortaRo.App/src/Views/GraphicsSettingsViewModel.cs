using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using NortaRo.App.Services;
using NortaRo.App.Services.Graphics;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Ffmpeg;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.Views;

/// <summary>The graphics settings page: the opt-out plus the GPU detector's full report.</summary>
public sealed partial class GraphicsSettingsViewModel : ObservableObject
{
  private readonly SettingsService? _settings;
  private readonly MediaServices? _media;

  [ObservableProperty] private GraphicsReport _report;

  public GraphicsSettingsViewModel(SettingsService? settings, MediaServices media)
  {
    _settings = settings;
    _media = media;
    _report = GraphicsAcceleration.Report();
  }

  /// <summary>Whether NortaRo is allowed to use the GPU.</summary>
  public bool UseHardwareAcceleration
  {
    get => GraphicsAcceleration.Preferred;
    set
    {
      // An unchanged value returns early: nothing is applied, saved, or raised.
      if (value == GraphicsAcceleration.Preferred)
        return;
      // Acceleration is applied at once and saved only when a settings service exists; without one
      // the choice lasts for this run only.
      GraphicsAcceleration.Apply(value);
      if (_settings is not null)
      {
        _settings.Current.UseHardwareAcceleration = value;
        _settings.SaveInBackground();
      }
      OnPropertyChanged();
      // The report is rebuilt because it reflects the new acceleration state.
      Refresh();
    }
  }

  public void Refresh() => Report = GraphicsAcceleration.Report();

  /// <summary>
  /// Runs the hardware encoder probe on demand and describes which encoder video will use.
  /// </summary>
  public async Task<string> CheckEncoderAsync()
  {
    try
    {
      // _media is assumed non-null; the panel always passes a fallback.
      var working = await _media!.EncoderProbe.GetAsync();
      // The report is refreshed after the probe, so it includes what the probe found.
      Refresh();
      return working == HardwareVideoEncoder.None
        ? "No hardware encoder works here (or FFmpeg is missing): video is encoded on the processor."
        : $"Video is encoded with {HardwareEncoderArgs.DisplayName(working)}.";
    }
    catch (OperationCanceledException)
    {
      return "Cancelled.";
    }
  }
}
