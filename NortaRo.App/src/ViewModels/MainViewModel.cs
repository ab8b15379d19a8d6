/*
 * Holds the state the view-model keeps for the open document and its editing tools, such as
 * gallery item lists, selected keys, canvas targets, painter flags, a timer and injected services.
 * Fields marked [ObservableProperty] become public properties generated by the CommunityToolkit
 * source generator, which raise change notifications. The NotifyPropertyChangedFor attributes add
 * notifications so that computed properties such as IsEditorVisible and WindowTitle refresh when
 * their source field changes. Constants fix values shared with views, including the zoom limits
 * and file dialog filters.
 */
using System.Windows;
using System.Windows.Threading;
using NortaRo.App.Services;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Content;
using NortaRo.App.ViewModels.Design;
using NortaRo.App.ViewModels.Templates;
using NortaRo.Core.Commands;
using NortaRo.Core.Jobs;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;
using NortaRo.Core.Samples;
using NortaRo.Core.Shapes;
using NortaRo.Core.Templates;
using NortaRo.Publish;
using NortaRo.Publish.Review;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace NortaRo.App.ViewModels;

/// <summary>Shell view-model — owns the open document, exposes the editor surface and commands.</summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    private IReadOnlyList<PatternFillItem>? _patternFillItems;

    private FindReplaceViewModel? _find;

    private IReadOnlyList<WordArtItem>? _wordArtItems;
    private string _wordArtKey = string.Empty;

    private IReadOnlyList<PictureCorrectionStep>? _correctionSteps;

    private IReadOnlyList<ShapeCommandItem>? _insertShapeItems;

    private IReadOnlyList<ShapeCommandItem>? _changeShapeItems;

    private IReadOnlyList<ShapeStyleItem>? _shapeStyleItems;
    private string _shapeStyleKey = string.Empty;

    private IReadOnlyList<ShapeStyleItem>? _pictureStyleItems;
    private string _pictureStyleKey = string.Empty;

    /// <summary>
    /// Pairs the previewed style item with the command that applied it. Null means no preview is
    /// active.
    /// </summary>
    private (ShapeStyleItem Item, IModelCommand Command)? _stylePreview;

    private IReadOnlyList<PictureTransparencyStep>? _transparencySteps;
    private SlideObject? _animationPainterSource;
    /// <summary>
    /// Generates IsAnimationPainterActive, which raises PropertyChanged on each change. The Sticky
    /// flag beside it is generated the same way.
    /// </summary>
    [ObservableProperty] private bool _isAnimationPainterActive;
    [ObservableProperty] private bool _isAnimationPainterSticky;
    private const double DefaultPathLengthPx = 300.0;
    private const double MaxEmphasisDuration = 30.0;
    public const int ArtisticThumbnailWidth = 96;
    private string _artisticPreviewKey = string.Empty;
    public const string ColorVisionView = "ColorVision";
    private IconGalleryViewModel? _iconGallery;
    private IAnimationCanvas? _animationTarget;
    private AnimationItem? _selectedAnimation;
    private bool _refreshingAnimations;
    public const string FreeformToolKey = "FreeformTool";
    public const string ScribbleToolKey = "ScribbleTool";
    private IFreeformCanvas? _freeformCanvas;

    private SlideObject? _painterSource;
    private SlideObject? _copiedFormat;
    /// <summary>
    /// The generator produces IsFormatPainterActive and IsFormatPainterSticky, mirroring the
    /// animation painter pair above.
    /// </summary>
    [ObservableProperty] private bool _isFormatPainterActive;
    [ObservableProperty] private bool _isFormatPainterSticky;
    private RunFormat? _painterRun;
    private bool _painting;
    private IBackgroundJobs? _historyJobs;
    public const string RecentShapesTitle = "Recently Used Shapes";
    private IHotspotCanvas? _hotspotCanvas;
    private ITextEditTarget? _linkTarget;
    /// <summary>
    /// Zoom is bounded to 10–400 percent, so 100 is actual size and the upper limit is four times
    /// that.
    /// </summary>
    public const double MinZoomPercent = 10.0;
    public const double MaxZoomPercent = 400.0;

    private IReadOnlyList<SymbolItem>? _symbolItems;
    private IReadOnlyList<WordArtItem>? _insertWordArtItems;
    private string _insertWordArtKey = string.Empty;
    public const string WordArtSampleText = "Your text here";
    private const string DefaultAudioName = "Audio";
    /// <summary>
    /// Built disabled, so it does not tick until something enables it. It can reference
    /// LintSliceMilliseconds, declared below, because a const is resolved at compile time
    /// regardless of its position.
    /// </summary>
    private DispatcherTimer _issuesTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(LintSliceMilliseconds), IsEnabled = false };
    private int _issuesPass;
    /// <summary>
    /// At 12 ms the timer fires about 83 times per second while enabled.
    /// </summary>
    private const double LintSliceMilliseconds = 12.0;

    [ObservableProperty] private bool _hasFixableReferences;
    public const string LayerPropertiesView = "LayerProps:";
    public const MediaQuality MediaManagerQuality = MediaQuality.Standard;

    private IReadOnlyList<PictureAdjustStep>? _adjustSteps;
    private IReadOnlyList<ShapeCommandItem>? _cropToShapeItems;
    private string? _pendingSvgPath;
    private uint _inAppCopySequence;
    private string? _model3dGalleryAsset;
    private DocumentViewModel? _model3dWatchedDoc;
    private bool _raisingModel3D;
    /// <summary>
    /// Uses the "description|pattern" form that WPF file dialogs expect, and ReviewFileFilter and
    /// SavePictureFilter follow the same form.
    /// </summary>
    public const string PackageFilter = "NortaRo package (*.zip)|*.zip";
    private string? _model3dClipsKey;
    private SlideCanvas? _model3dCanvas;
    [ObservableProperty] private bool _isDarkTheme;
    /// <summary>
    /// The null! initializer only silences the nullable warning, and the field actually holds null
    /// until it is assigned. The same pattern applies to _questionEditor and _structure.
    /// </summary>
    private StartScreenViewModel _startScreen = null!;
    /// <summary>
    /// Defaults to true, and each change also notifies IsStartScreenVisible and IsEditorVisible so
    /// bindings to those two re-read.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsStartScreenVisible), nameof(IsEditorVisible))]
    private bool _isStartPageVisible = true;
    private PreviewService? _previewService;
    private const string CheckTitle = "Check and Repair Project";
    private QuestionEditorViewModel _questionEditor = null!;
    public const string ReviewFileFilter = "Review comments (*.json)|*.json";
    private IReviewExchange? _reviewExchange;
    private IReadOnlyList<ButtonIconItem>? _buttonIconItems;
    [ObservableProperty] private bool _lockGuides;

    private SampleLibrary? _sampleLibrary;
    private const string SavePictureFilter = "PNG picture (*.png)|*.png";
    public const string SelectionPaneView = "SelectionPane";
    private IShapeDrawCanvas? _shapeDrawCanvas;
    private const double GlyphWidth = 28.0;
    private const double GlyphHeight = 20.0;

    private IReadOnlyList<ShapeGalleryGroup>? _shapeGallery;
    private SizeLayoutViewModel _sizeLayout;
    public const string SlidePropertiesView = "SlideProps:";
    /// <summary>
    /// Each entry is one byte array, and the field stays null until a list is assigned.
    /// </summary>
    private List<byte[]>? _slideClipboard;
    public const string CustomizeRibbonView = "CustomizeRibbon";
    private bool _accessibilityRecountQueued;
    private StructurePickerViewModel _structure = null!;
    private ITableTarget? _tableTarget;

    private TemplateLibrary _templateLibrary;
    private TemplateThumbnailService _templateThumbs;
    private DesignViewModel _design;
    private MasterViewModel _masterView;
    private TemplateGalleryViewModel _templateGallery;
    private TemplateGalleryViewModel _startGallery;
    /// <summary>
    /// Remembers the objects of the last duplicate together with a left and top position. Null
    /// means there is no recorded duplicate.
    /// </summary>
    private (List<SlideObject> Objects, double Left, double Top)? _lastDuplicate;
    /// <summary>
    /// Changing AlignToSlide also raises a notification for AlignSelectedObjects.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AlignSelectedObjects))]
    private bool _alignToSlide;
    private FormatBackgroundViewModel _formatBackground;
    private ITextEditTarget? _textTarget;
    [ObservableProperty] private TranslationViewModel? _translation;

    /// <summary>
    /// Readonly services can be set only in a constructor or an initializer.
    /// </summary>
    private readonly IDialogService _dialogs;
    private readonly ILogger<MainViewModel> _log;
    private readonly IPublisher _publisher;
    private readonly SettingsService _settings;
    /// <summary>
    /// Replacing the document raises notifications for WindowTitle, HasDocument, IsEditorVisible
    /// and IsStartScreenVisible besides Document itself.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(WindowTitle), nameof(HasDocument), nameof(IsEditorVisible), nameof(IsStartScreenVisible))]
    private DocumentViewModel _document;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _showGrid;
    [ObservableProperty] private bool _snapToGrid;
    private readonly MediaServices _media;
    private readonly ImagingServices _imaging;
    [ObservableProperty] private bool _isZoomAreaMode;
    /// <summary>
    /// Flag for the IDisposable implementation.
    /// </summary>
    private bool _disposed;
}
