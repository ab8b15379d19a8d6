/*
 * Turns a snapshot of the adapter name, render tier, acceleration state and probed video encoder
 * into the texts the settings page shows; ToString joins them into four lines.
 */
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.App.Services.Graphics;

/// <summary>What the settings page shows about how drawing is going.</summary>
public sealed record GraphicsReport(string Adapter, int Tier, bool HardwareEnabled, bool ForcedSoftware, HardwareVideoEncoder? VideoEncoder)
{
    /// <summary>
    /// Tier 2 or higher reads as tier 2, and anything below 1 reads as tier 0.
    /// </summary>
    public string TierText => Tier switch
    {
        >= 2 => "Tier 2 (full hardware rendering)",
        1 => "Tier 1 (partial hardware rendering)",
        _ => "Tier 0 (software rendering)",
    };

    public string RenderingText
    {
        get
        {
            // The checks run in order, so a forced start-up names the switch even when the setting
            // is also off.
            if (ForcedSoftware) return "Software (forced by --software-rendering)";
            if (!HardwareEnabled) return "Software (hardware acceleration is off in Settings)";
            return Tier < 1 ? "Software (no capable GPU or driver)" : "GPU (hardware)";
        }
    }

    public string EncoderText
    {
        get
        {
            // With acceleration off, the encoder shows as none whatever the probe found.
            if (!HardwareEnabled)
                return HardwareEncoderArgs.DisplayName(HardwareVideoEncoder.None) + " (hardware acceleration is off)";
            // A null encoder means the probe has not answered yet.
            return VideoEncoder is { } encoder
                ? HardwareEncoderArgs.DisplayName(encoder)
                : "Not checked yet (checked on the first video conversion)";
        }
    }

    public override string ToString()
        => $"Graphics adapter: {Adapter}\nWPF render tier: {TierText}\nEditor rendering: {RenderingText}\nVideo encoder: {EncoderText}";
}
