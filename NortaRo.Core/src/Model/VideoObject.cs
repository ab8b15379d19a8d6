/*
 * Describes a video item. Besides the shared media settings it keeps audio-description and
 * described-video assets, click and visibility behavior, a chroma key, a sign-language overlay and
 * a poster. It also holds the projection, the stereo layout, and the starting view and controls
 * for panoramic playback with their own hotspots. Setters normalize their input, while Is360 and
 * HasAudioDescription are computed from stored values and left out of serialization.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using NortaRo.Core.Interactions;

namespace NortaRo.Core.Model;

/// <summary>
/// 動画。キャプションとポスターを媒体の責任として持つ。
/// </summary>
public sealed class VideoObject : MediaObject, IPanoramaView
{
    private string _posterAssetId;

    protected override string KindCore => "video";

    /// <summary>音声説明の資産 Id。</summary>
    private string _descriptionAudioAssetId;
    public string DescriptionAudioAssetId { get => _descriptionAudioAssetId; set => SetProperty(ref _descriptionAudioAssetId, value); }

    /// <summary>説明付きの別コピーの動画資産 Id。</summary>
    private string _describedVideoAssetId;
    /// <summary>
    /// HasAudioDescription only tests for null, so an empty-string id still counts as present.
    /// </summary>
    public string DescribedVideoAssetId { get => _describedVideoAssetId; set => SetProperty(ref _describedVideoAssetId, value); }

    /// <summary>音声説明か説明付き動画のどちらかがあれば true。</summary>
    [JsonIgnore] public bool HasAudioDescription => DescriptionAudioAssetId != null || DescribedVideoAssetId != null;

    private bool _playOnClick;
    public bool PlayOnClick { get => _playOnClick; set => SetProperty(ref _playOnClick, value); }
    private bool _hideWhenNotPlaying;
    /// <summary>
    /// Click-to-play, hide-when-not-playing and new-window playback all start off.
    /// </summary>
    public bool HideWhenNotPlaying { get => _hideWhenNotPlaying; set => SetProperty(ref _hideWhenNotPlaying, value); }
    private bool _showInNewWindow;
    public bool ShowInNewWindow { get => _showInNewWindow; set => SetProperty(ref _showInNewWindow, value); }

    /// <summary>クロマキーの色と閾値・羽根幅。</summary>
    private string _chromaKeyColor;
    private double _chromaTolerance = 20;
    private double _chromaSoftness = 8;

    /// <summary>
    /// ChromaKey normalizes the color, tolerance and softness before they are stored; tolerance
    /// starts at 20 and softness at 8.
    /// </summary>
    public string ChromaKeyColor { get => _chromaKeyColor; set => SetProperty(ref _chromaKeyColor, Media.ChromaKey.NormalizeColor(value)); }
    public double ChromaTolerance { get => _chromaTolerance; set => SetProperty(ref _chromaTolerance, Media.ChromaKey.Clamp(value)); }
    public double ChromaSoftness { get => _chromaSoftness; set => SetProperty(ref _chromaSoftness, Media.ChromaKey.Clamp(value)); }

    /// <summary>手話通訳者を縮小して重ねる媒体。</summary>
    public const double DefaultSignLanguageSize = 30.0;
    private string _signLanguageAssetId;
    private SignLanguageCorner _signLanguageCorner;
    private double _signLanguageSize = DefaultSignLanguageSize;

    public string SignLanguageAssetId { get => _signLanguageAssetId; set => SetProperty(ref _signLanguageAssetId, value); }
    public SignLanguageCorner SignLanguageCorner { get => _signLanguageCorner; set => SetProperty(ref _signLanguageCorner, value); }
    /// <summary>
    /// A non-finite size falls back to the default 30; any other value is clamped to 10–50, so 5
    /// becomes 10 and 70 becomes 50.
    /// </summary>
    public double SignLanguageSize { get => _signLanguageSize; set => SetProperty(ref _signLanguageSize, double.IsFinite(value) ? Math.Clamp(value, 10.0, 50.0) : DefaultSignLanguageSize); }

    /// <summary>ポスター画像の資産参照。</summary>
    public string PosterAssetId
    {
        get => _posterAssetId;
        set => SetProperty(ref _posterAssetId, value);
    }

    /// <summary>投影。</summary>
    private VideoProjection _projection;
    /// <summary>
    /// Projection also drives Is360, which is true only for Equirectangular.
    /// </summary>
    public VideoProjection Projection { get => _projection; set => SetProperty(ref _projection, value); }

    /// <summary>立体の配置。</summary>
    private VideoStereoLayout _stereo;
    public VideoStereoLayout Stereo { get => _stereo; set => SetProperty(ref _stereo, value); }

    // パノラマの初期視点は VideoObject が持つ。

    /// <summary>正距円筒図法の投影なら 360° 動画。</summary>
    [JsonIgnore] public bool Is360 => Projection == VideoProjection.Equirectangular;

    private double _initialYaw;
    /// <summary>投影面を開いた時の視線方向の左右 (°)。<see cref="PanoramaMath.WrapYaw"/> の範囲で保つ。</summary>
    public double InitialYaw { get => _initialYaw; set => SetProperty(ref _initialYaw, PanoramaMath.WrapYaw(value)); }

    /// <summary>
    /// Pitch is clamped, so 90 is stored as 85 and -100 as -85.
    /// </summary>
    private double _initialPitch;
    /// <summary>投影面を開いた時の視線方向の上下 (°)。一方の極にはみ出ないよう ±85° で持つ。</summary>
    public double InitialPitch { get => _initialPitch; set => SetProperty(ref _initialPitch, Math.Clamp(value, -85, 85)); }

    /// <summary>
    /// The view opens at a 75° field of view by default, and zoom, view controls and the gyroscope
    /// all start enabled.
    /// </summary>
    private double _initialFov = 75;
    /// <summary>投影面を開いた時の視野角 (°)。上限は 110°。</summary>
    public double InitialFov { get => _initialFov; set => SetProperty(ref _initialFov, Math.Clamp(value, DefaultSignLanguageSize, 110)); }
    private bool _allowZoom = true;
    /// <summary>マウスホイールによる視野角の変更 (ズーム) を許すか。</summary>
    public bool AllowZoom { get => _allowZoom; set => SetProperty(ref _allowZoom, value); }
    private bool _showViewControls = true;
    /// <summary>視線操作の案内の表示有無。</summary>
    public bool ShowViewControls { get => _showViewControls; set => SetProperty(ref _showViewControls, value); }
    private bool _gyroscope = true;
    /// <summary>端末の傾きによる視線操作を許すか。</summary>
    public bool Gyroscope { get => _gyroscope; set => SetProperty(ref _gyroscope, value); }

    /// <summary>パノラマ上のホットスポット。</summary>
    public ObservableCollection<PanoramaHotspot> Hotspots { get; set; } = new();
    [JsonIgnore] public bool HasTimedHotspots => true;

    public VideoObject() { }
}
