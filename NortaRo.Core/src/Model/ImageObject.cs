/*
 * Describes a picture placed on a slide: a reference to an image asset plus cropping, tonal
 * adjustments, recoloring, blur and sharpen, color-to-transparent removal, background removal,
 * artistic effects and a shape mask. Each numeric setter clamps its input to a fixed range before
 * storing it, so stored values stay in range whatever the editor sends. The display mode lives in
 * the inherited Fit property. Stretch is an unserialized view mapped over Fit, and the constructor
 * sets Fit to Cover so a new image starts as UniformToFill.
 */
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>字幅がアスペクト比を保つかどうかの向き (<see cref="ImageObject.Stretch"/>)。</summary>
public enum ImageStretch
{
    /// <summary>字幅に収まるよう縦横比を崩さず縮小する (letterbox になり得る)。</summary>
    Uniform,

    /// <summary>枠を覆うまで拡大し、溢れた分を切り落とす。既定。</summary>
    UniformToFill,

    /// <summary>字幅いっぱいに引き延ばす (縦横比が崩れ得る)。</summary>
    Fill,

    /// <summary>元の大きさのまま中央に置く。切り落としは起きない。</summary>
    None
}

/// <summary>画像 1 枚。資産は資産マネージャ (保存して参照する正規の流儀)。</summary>
public sealed class ImageObject : SlideObject
{
    private string _assetId;

    protected override string KindCore => "image";

    /// <summary>差し込む画像資産の Id。資産は <c>assets.json</c> で保存時にコピーされ残る。</summary>
    public string AssetId
    {
        get => _assetId;
        set => SetProperty(ref _assetId, value);
    }

    // トリミング (%)。0?90、向かい合う辺の合計が 90 を超えないように編集側で保つ。
    private double _cropLeft;
    private double _cropTop;
    private double _cropRight;
    private double _cropBottom;
    /// <summary>
    /// Each crop side is clamped on its own to 0–90 percent, so 120 becomes 90 and -5 becomes 0.
    /// </summary>
    public double CropLeft
    {
        get => _cropLeft;
        set => SetProperty(ref _cropLeft, Math.Clamp(value, 0, 90), nameof(CropLeft));
    }
    public double CropTop
    {
        get => _cropTop;
        set => SetProperty(ref _cropTop, Math.Clamp(value, 0, 90), nameof(CropTop));
    }
    public double CropRight
    {
        get => _cropRight;
        set => SetProperty(ref _cropRight, Math.Clamp(value, 0, 90), nameof(CropRight));
    }
    public double CropBottom
    {
        get => _cropBottom;
        set => SetProperty(ref _cropBottom, Math.Clamp(value, 0, 90), nameof(CropBottom));
    }

    // 調整。修正値で持つ — パン&ズームが資産の上に書き込むのはトリミングなので衝突しない。
    private double _brightness;
    private double _contrast;
    private double _saturation = 100;
    private double _temperature = 6500;
    /// <summary>
    /// Brightness and contrast start at 0 and are clamped to -100..100. Saturation starts at 100
    /// and temperature at 6500.
    /// </summary>
    public double Brightness
    {
        get => _brightness;
        set => SetProperty(ref _brightness, Math.Clamp(value, -100, 100), nameof(Brightness));
    }
    public double Contrast
    {
        get => _contrast;
        set => SetProperty(ref _contrast, Math.Clamp(value, -100, 100), nameof(Contrast));
    }
    /// <summary>
    /// A NaN input is replaced by 100 before clamping, because Math.Clamp passes NaN through
    /// unchanged. Infinities are replaced too, so +∞ gives 100 rather than 400, while 500 gives
    /// 400.
    /// </summary>
    public double Saturation
    {
        get => _saturation;
        set => SetProperty(ref _saturation, Math.Clamp(double.IsFinite(value) ? value : 100, 0, 400), nameof(Saturation));
    }
    /// <summary>
    /// The same non-finite guard applies, falling back to 6500, and the result is then clamped
    /// between the WhiteBalance coolest and warmest limits.
    /// </summary>
    public double ColorTemperature
    {
        get => _temperature;
        set => SetProperty(ref _temperature,
            Math.Clamp(double.IsFinite(value) ? value : 6500,
                NortaRo.Core.Media.Imaging.WhiteBalance.CoolestK,
                NortaRo.Core.Media.Imaging.WhiteBalance.WarmestK), nameof(ColorTemperature));
    }

    private ImageRecolor _recolor;
    public ImageRecolor Recolor { get => _recolor; set => SetProperty(ref _recolor, value); }

    /// <summary><see cref="ImageRecolor.Single"/> のときの代表色 (#RRGGBB)。</summary>
    private string _recolorColor;
    public string RecolorColor { get => _recolorColor; set => SetProperty(ref _recolorColor, value); }

    /// <summary>
    /// Blur is clamped to 0–20 and Sharpen to 0–100; both start at 0.
    /// </summary>
    private double _blur;
    public double Blur { get => _blur; set => SetProperty(ref _blur, Math.Clamp(value, 0, 20), nameof(Blur)); }

    private double _sharpen;
    public double Sharpen { get => _sharpen; set => SetProperty(ref _sharpen, Math.Clamp(value, 0, 100), nameof(Sharpen)); }

    /// <summary>同色の抜く色 (#RRGGBB)。null は OFF。</summary>
    private string _transparentColor;
    public string TransparentColor { get => _transparentColor; set => SetProperty(ref _transparentColor, value); }

    /// <summary>
    /// Tolerance starts at 10, and both tolerance and feather are clamped to 0–100.
    /// </summary>
    private double _transparentTolerance = 10;
    public double TransparentTolerance
    { get => _transparentTolerance; set => SetProperty(ref _transparentTolerance, Math.Clamp(value, 0, 100), nameof(TransparentTolerance)); }

    /// <summary>抜いた境の羽根幅 (%、0‐100)。パワポの「ぼかし」相当。</summary>
    private double _transparentFeather;
    public double TransparentFeather
    { get => _transparentFeather; set => SetProperty(ref _transparentFeather, Math.Clamp(value, 0, 100), nameof(TransparentFeather)); }

    /// <summary>同色だけを抜く (true) か、画像内の同色を全部抜く (false)。</summary>
    private bool _transparentContiguous;
    public bool TransparentContiguous
    { get => _transparentContiguous; set => SetProperty(ref _transparentContiguous, value); }

    /// <summary>塗りつぶし開始点 (0‐1)。null は未指定。</summary>
    private double? _transparentSeedX;
    /// <summary>
    /// Null is kept as "not set"; any other value is clamped into 0–1, so 1.3 becomes 1. The Y seed
    /// follows the same rule.
    /// </summary>
    public double? TransparentSeedX
    { get => _transparentSeedX; set => SetProperty(ref _transparentSeedX, value is { } v ? Math.Clamp(v, 0, 1) : null, nameof(TransparentSeedX)); }

    private double? _transparentSeedY;
    public double? TransparentSeedY
    { get => _transparentSeedY; set => SetProperty(ref _transparentSeedY, value is { } v ? Math.Clamp(v, 0, 1) : null, nameof(TransparentSeedY)); }

    /// <summary>背景除去の記録 (“Remove”/“Keep”)。null は OFF。</summary>
    private string _backgroundRemoval;
    public string BackgroundRemoval
    {
        get => _backgroundRemoval;
        set => SetProperty(ref _backgroundRemoval, string.IsNullOrWhiteSpace(value) ? null : value);
    }

    private ArtisticEffect _artistic;
    public ArtisticEffect Artistic { get => _artistic; set => SetProperty(ref _artistic, value); }

    // 図形マスク (Avalonia Path の Data) とアウトライン (Pen)。マスク図形は
    // SlideObject.Fill / Outline / OutlineWidth を PictureMask に流用する — 二重管理しない。
    private System.Collections.Generic.IReadOnlyList<double> _maskAdjust;
    /// <summary>
    /// The adjustment values are stored as given, without clamping.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<double> MaskAdjust
    { get => _maskAdjust; set => SetProperty(ref _maskAdjust, value); }

    /// <summary>図形マスク種別 (<see cref="NortaRo.Core.Media.Imaging.PictureMask"/>)。null は無し。</summary>
    private ShapeKind? _maskShape;

    /// <summary>図形マスク。<see cref="NortaRo.Core.Media.Imaging.PictureMask"/> が連続曲線で近似する
    /// 種別なら受け付け、それ以外は null (図形マスクなし) に落とす。</summary>
    public ShapeKind? MaskShape
    {
        get => _maskShape;
        // A shape that PictureMask.Supports rejects is stored as null, so choosing an unsupported
        // shape leaves the same state as clearing the mask.
        set => SetProperty(ref _maskShape,
            value is ShapeKind shape && NortaRo.Core.Media.Imaging.PictureMask.Supports(shape) ? shape : null);
    }

    private string _maskOutline;

    /// <summary>図形マスクのアウトライン色 (#RRGGBB)。null は線なし。</summary>
    public string MaskOutline
    { get => _maskOutline; set => SetProperty(ref _maskOutline, string.IsNullOrWhiteSpace(value) ? null : value); }

    private double _artisticAmount;
    public double ArtisticAmount
    { get => _artisticAmount; set => SetProperty(ref _artisticAmount, Math.Clamp(value, 0, 100), nameof(ArtisticAmount)); }

    /// <summary>パワポの「画像の表示方法」に対応する向き。</summary>
    [JsonIgnore]
    public ImageStretch Stretch
    {
        // Contain, Fill and None map one to one; Cover, and any other Fit value, reads as
        // UniformToFill.
        get => Fit switch
        {
            MediaFit.Contain => ImageStretch.Uniform,
            MediaFit.Fill => ImageStretch.Fill,
            MediaFit.None => ImageStretch.None,
            _ => ImageStretch.UniformToFill
        };
        set
        {
            // The reverse mapping sends UniformToFill and any unlisted value to Cover, so setting
            // any of the four stretches and reading it back returns the same member.
            Fit = value switch
            {
                ImageStretch.Uniform => MediaFit.Contain,
                ImageStretch.Fill => MediaFit.Fill,
                ImageStretch.None => MediaFit.None,
                _ => MediaFit.Cover
            };
            // Stretch has no field of its own, so its change is announced here by name after Fit
            // is written.
            OnPropertyChanged(nameof(Stretch));
        }
    }

    public ImageObject()
    {
        // Makes UniformToFill the starting stretch, the mode the enum marks as default.
        Fit = MediaFit.Cover;
    }
}
