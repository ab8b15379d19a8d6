/*
 * Copies a media object's playback settings into a manifest JSON object, adding only keys whose
 * values differ from the defaults. Times are rounded to three decimals through R. Cue points are
 * sorted by time, and caption tracks are built by Track and Cue with short keys.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using NortaRo.Core.Media;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

internal static class MediaJson
{
    // Millisecond precision is plenty; keeps the manifest small.
    private const int Decimals = 3;

    public static void Write(JsonObject j, MediaObject m)
    {
        // Controls keys are written only for shown controls in the custom style; the hide list
        // names the controls to omit.
        if (m.ShowControls && m.ControlsStyle == MediaControlsStyle.Custom)
        {
            j["controlsStyle"] = "custom";
            var hide = new JsonArray();
            if (m.HideSeekBar)
            {
                hide.Add("seek");
            }

            if (m.HideVolume)
            {
                hide.Add("volume");
            }

            if (m.HideSpeed)
            {
                hide.Add("speed");
            }

            // Audio objects always list fullscreen as hidden.
            if (m.HideFullscreen || m is AudioObject)
            {
                hide.Add("fullscreen");
            }

            if (hide.Count > 0)
            {
                j["controlsHide"] = hide;
            }
        }

        if (m is VideoObject v && v.PlayOnClick)
        {
            j["playOnClick"] = true;
        }

        // Only written when MediaOptionRules.CanHideWhenNotPlaying allows it for this object.
        if (m is VideoObject v2 && v2.HideWhenNotPlaying && MediaOptionRules.CanHideWhenNotPlaying(m))
        {
            j["hideWhenNotPlaying"] = true;
        }

        // A zero trim start is omitted. A null trim end is omitted, but a zero one is written.
        if (m.TrimStart > 0)
        {
            j["trimStart"] = R(m.TrimStart);
        }

        if (m.TrimEnd is { } end)
        {
            j["trimEnd"] = R(end);
        }

        if (m.FadeIn > 0)
        {
            j["fadeIn"] = R(m.FadeIn);
        }

        if (m.FadeOut > 0)
        {
            j["fadeOut"] = R(m.FadeOut);
        }

        if (m.Transcript is { Length: > 0 } t)
        {
            j["transcript"] = t;
        }

        if (m.CuePoints.Count > 0)
        {
            j["cuePoints"] = new JsonArray(m.CuePoints.OrderBy(c => c.Time).Select(c => (JsonNode)new JsonObject
            {
                ["id"] = c.Id,
                ["name"] = c.Name,
                ["time"] = R(c.Time)
            }).ToArray());
        }

        // Tracks without cues are dropped. A track whose cues are all filtered out by Track still
        // appears, with an empty cues array.
        var tracks = m.CaptionTracks.Where(t => t.Cues.Count > 0).ToList();

        if (tracks.Count > 0)
        {
            j["captions"] = new JsonArray(tracks.Select(Track).ToArray());
        }
    }

    /// <summary>
    /// A blank label falls back to the language. A cue is dropped when it has zero or negative
    /// length, such as start 2 and end 2, or blank text.
    /// </summary>
    private static JsonNode Track(CaptionTrack t) => new JsonObject
    {
        ["id"] = t.Id,
        ["lang"] = t.Language,
        ["label"] = string.IsNullOrWhiteSpace(t.Label) ? t.Language : t.Label,
        ["cues"] = new JsonArray(t.Cues
            .OrderBy(c => c.Start)
            .Where(c => c.End > c.Start && !string.IsNullOrWhiteSpace(c.Text))
            .Select(Cue).ToArray())
    };

    private static JsonNode Cue(CaptionCue c)
    {
        var node = new JsonObject { ["s"] = R(c.Start), ["e"] = R(c.End), ["t"] = c.Text };

        // Speaker is written only when non-empty.
        if (c.Speaker is { Length: > 0 } sp)
        {
            node["sp"] = sp;
        }

        return node;
    }

    /// <summary>
    /// For example, 12.34567 becomes 12.346.
    /// </summary>
    private static double R(double v) => Math.Round(v, Decimals);
}
