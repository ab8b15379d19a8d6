/*
 * Describes an audio media item: on top of the shared playback settings it adds a flag for
 * description-only audio and text-to-speech settings, and each setter normalizes its value before
 * storing it.
 */
namespace NortaRo.Core.Model;

public sealed class AudioObject : MediaObject
{
    // 音声説明だけに使う音声かどうか。
    private bool _descriptionOnly;
    public bool DescriptionOnly { get => _descriptionOnly; set => SetProperty(ref _descriptionOnly, value); }

    protected override string KindCore => "audio";

    /// <summary>
    /// 読み上げる本文。空白だけなら null。
    /// </summary>
    private string _speechText;
    /// <summary>既定のエンジン名。</summary>
    private string _speechEngine;
    /// <summary>既定の音声名。</summary>
    private string _speechVoice;
    /// <summary>既定の速さ (-10..10)。</summary>
    private int _speechRate;
    /// <summary>読み上げ文がノートに従うかどうか。</summary>
    private bool _speechFollowsNotes;
    /// <summary>
    /// Whitespace-only text is stored as null, so a null check alone tells whether there is
    /// anything to read; the rate below is clamped, so 15 becomes 10 and -12 becomes -10.
    /// </summary>
    public string SpeechText { get => _speechText; set => SetProperty(ref _speechText, string.IsNullOrWhiteSpace(value) ? null : value); }
    public string SpeechEngine { get => _speechEngine; set => SetProperty(ref _speechEngine, value); }
    public string SpeechVoice { get => _speechVoice; set => SetProperty(ref _speechVoice, value); }
    public int SpeechRate { get => _speechRate; set => SetProperty(ref _speechRate, Math.Clamp(value, -10, 10)); }
    public bool SpeechFollowsNotes { get => _speechFollowsNotes; set => SetProperty(ref _speechFollowsNotes, value); }
}
