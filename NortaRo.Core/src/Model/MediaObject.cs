/*
 * Base for audio, video and Flash items. It holds the source as an asset reference or a URL, along
 * with playback switches, player-control options, volume, trimming and fades, caption tracks, cue
 * points and a transcript. Setters clamp numbers and normalize text before storing them, and
 * subclasses add their kind and their type-specific settings.
 */
using System.Collections.ObjectModel;

namespace NortaRo.Core.Model;

/// <summary>
/// 音声/動画/Flash の親。何を持てるかを型で表す — 音声に「キャプションを付ける」
/// 操作が、型として存在しないことで発見できる。
/// </summary>
public abstract class MediaObject : SlideObject
{
    private string _assetId;
    private string _url;
    /// <summary>
    /// New items autoplay and show the custom control bar at full volume; looping, muting and the
    /// per-control hide switches start off.
    /// </summary>
    private bool _autoPlay = true;
    private bool _loop;
    private bool _showControls = true;
    private bool _muted;
    private MediaControlsStyle _controlsStyle = MediaControlsStyle.Custom;
    private bool _hideSeek;
    private bool _hideVolume;
    private bool _hideSpeed;
    private bool _hideFullscreen;
    /// <summary>
    /// The Volume setter clamps to 0–1, so 1.5 becomes 1 and -0.2 becomes 0.
    /// </summary>
    private double _volume = 1;
    private double _trimStart;
    private double _fadeIn;
    private double _fadeOut;
    private double? _trimEnd;

    /// <summary>
    /// キャプションのトラック (複数言語)。
    /// </summary>
    public ObservableCollection<CaptionTrack> CaptionTracks { get; set; } = new();

    /// <summary>任意の説明文。空白だけなら null。</summary>
    private string _transcript;
    public string Transcript { get => _transcript; set => SetProperty(ref _transcript, string.IsNullOrWhiteSpace(value) ? null : value); }

    /// <summary>再生開始位置 (秒)。0 は先頭から。</summary>
    public double TrimStart { get => _trimStart; set => SetProperty(ref _trimStart, Math.Max(0, value)); } // トリム、秒
    /// <summary>再生終了位置 (秒)。null は末尾まで。</summary>
    public double? TrimEnd { get => _trimEnd; set => SetProperty(ref _trimEnd, value is { } v ? Math.Max(0, v) : null); }
    /// <summary>音量をフェードイン/アウトする幅 (秒)。0 はフェードなし。</summary>
    public double FadeIn { get => _fadeIn; set => SetProperty(ref _fadeIn, Math.Max(0, value)); }
    /// <summary>
    /// Trim and fade values are floored at 0, so -2 becomes 0, while a null trim end stays null and
    /// means play to the end.
    /// </summary>
    public double FadeOut { get => _fadeOut; set => SetProperty(ref _fadeOut, Math.Max(0, value)); }

    /// <summary>
    /// CUE: トラック上に任意時点で置くイベントマーカー。
    /// </summary>
    public ObservableCollection<CuePoint> CuePoints { get; set; } = new();

    /// <summary>媒体資産の参照。</summary>
    public string AssetId
    {
        get => _assetId;
        set => SetProperty(ref _assetId, value);
    }

    /// <summary>
    /// 外部への参照。
    /// </summary>
    public string Url
    {
        get => _url;
        set => SetProperty(ref _url, value);
    }

    public bool AutoPlay { get => _autoPlay; set => SetProperty(ref _autoPlay, value); }
    public bool Loop { get => _loop; set => SetProperty(ref _loop, value); }
    public bool ShowControls { get => _showControls; set => SetProperty(ref _showControls, value); }
    public bool Muted { get => _muted; set => SetProperty(ref _muted, value); }

    /// <summary>プレーヤーの操作板の様式。Hype 相当の選択肢。</summary>
    public MediaControlsStyle ControlsStyle { get => _controlsStyle; set => SetProperty(ref _controlsStyle, value); }

    /// <summary>独自コントローラーの項目ごとの表示制御 (Hype の Controls 相当)。</summary>
    public bool HideSeekBar { get => _hideSeek; set => SetProperty(ref _hideSeek, value); }
    public bool HideVolume { get => _hideVolume; set => SetProperty(ref _hideVolume, value); }
    public bool HideSpeed { get => _hideSpeed; set => SetProperty(ref _hideSpeed, value); }
    public bool HideFullscreen { get => _hideFullscreen; set => SetProperty(ref _hideFullscreen, value); }

    /// <summary>再生音量 (0‐1)。</summary>
    public double Volume { get => _volume; set => SetProperty(ref _volume, Math.Clamp(value, 0, 1)); }
}
