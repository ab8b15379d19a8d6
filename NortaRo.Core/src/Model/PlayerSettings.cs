/*
 * Holds the course player's chrome, navigation, menu, caption, panel and launch-window options as
 * observable properties for data binding and JSON serialization. Each backed setter goes through
 * SetProperty, so PropertyChanged is raised only when the stored value actually changes. Several
 * setters normalize their input first (clamping sizes, turning blank text into null, trimming,
 * normalizing the panel order), and that comparison runs against the normalized value. The
 * settings are independent of one another and need no particular order of assignment. Labels and
 * Links are plain auto-properties, so replacing them raises no notification.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

public sealed class PlayerSettings : ObservableObject
{
    /// <summary>
    /// Fields initialized to true set the defaults for new settings; uninitialized enum fields
    /// start at their zero value and uninitialized bools start false.
    /// </summary>
    private bool _showSidebarMenu = true;
    private SidebarPosition _sidebarPosition;
    private bool _showSeekbar = true;
    private bool _showPrevNext = true;
    private bool _showTitle = true;
    private bool _enableKeyboardNav = true;
    private bool _allowSeeking = true;
    private bool _seekViewedOnly;
    private bool _swipeNavigation;
    private bool _pinchZoom = true;
    private NavigationRestriction _navigation;
    private bool _lockedPrevNext;
    private bool _browserHistory = true;
    private PhoneOrientation _phoneOrientation;
    private ResumeBehavior _resume;
    private string? _accentColor;
    private bool _darkChrome;
    private bool _showGlossary = true;
    private bool _inlineGlossary;
    private bool _showResources = true;
    private bool _showNotes;
    private bool _showSearch;
    private bool _showDisplayOptions;
    private bool _menuNumbers;
    private bool _menuWrapTitles = true;
    private bool _menuTooltips = true;
    private bool _menuAutoCollapse;
    private bool _menuResultIcons = true;
    private PlayerSizeMode _playerSize;
    private bool _sidebarStartsCollapsed;
    private bool _showVolume = true;
    private bool _showReplay;
    private bool _zoomToFitSwitch;
    private bool _launchInNewWindow;
    private LaunchWindowSize _launchWindowSize;
    /// <summary>
    /// These initial sizes match the fallbacks that the LaunchWidth and LaunchHeight setters use
    /// for non-finite input.
    /// </summary>
    private double _launchWidth = 1280;
    private double _launchHeight = 800;
    private CourseMenu? _customMenu;
    private string? _titleText;
    private string? _playerFont;
    private string? _chromeBackground;
    private string? _chromeText;
    private bool _showPlayPause;
    private string? _logoAssetId;
    private string? _logoAltText;
    private string? _captionTextColor;
    private string? _captionBackground;
    private string? _captionFont;
    private CaptionPosition _captionPosition;
    private PlayerCoverPlacement _coverPlacement;
    private string? _coverAssetId;
    private string? _coverAltText;
    private PanelPlacement _glossaryPlacement;
    private PanelPlacement _resourcesPlacement;
    private PanelPlacement _notesPlacement;

    public bool ShowSidebarMenu
    {
        get => _showSidebarMenu;
        set => SetProperty(ref _showSidebarMenu, value);
    }
    public SidebarPosition SidebarPosition
    {
        get => _sidebarPosition;
        set => SetProperty(ref _sidebarPosition, value);
    }
    public bool ShowSeekbar
    {
        get => _showSeekbar;
        set => SetProperty(ref _showSeekbar, value);
    }
    /// <summary>
    /// AllowSeeking and SeekViewedOnly are stored separately, and setting one never changes the
    /// other.
    /// </summary>
    public bool AllowSeeking
    {
        get => _allowSeeking;
        set => SetProperty(ref _allowSeeking, value);
    }
    public bool SeekViewedOnly
    {
        get => _seekViewedOnly;
        set => SetProperty(ref _seekViewedOnly, value);
    }
    public bool SwipeNavigation
    {
        get => _swipeNavigation;
        set => SetProperty(ref _swipeNavigation, value);
    }
    public bool PinchZoom
    {
        get => _pinchZoom;
        set => SetProperty(ref _pinchZoom, value);
    }
    public bool ShowPrevNext
    {
        get => _showPrevNext;
        set => SetProperty(ref _showPrevNext, value);
    }
    public bool ShowTitle
    {
        get => _showTitle;
        set => SetProperty(ref _showTitle, value);
    }
    public bool EnableKeyboardNav
    {
        get => _enableKeyboardNav;
        set => SetProperty(ref _enableKeyboardNav, value);
    }
    public bool BrowserHistory
    {
        get => _browserHistory;
        set => SetProperty(ref _browserHistory, value);
    }
    public NavigationRestriction Navigation
    {
        get => _navigation;
        // BarNavigationLocked is computed from this value and LockedPrevNext, so assigning either
        // raises a notification only for its own name, never for BarNavigationLocked.
        set => SetProperty(ref _navigation, value);
    }

    /// <summary>
    /// When the bar is locked, keep the Previous/Next arrows usable anyway.
    /// </summary>
    /// <remarks>Written only when true.</remarks>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool LockedPrevNext
    {
        get => _lockedPrevNext;
        set => SetProperty(ref _lockedPrevNext, value);
    }

    /// <summary>
    /// True when navigation is locked and the Previous/Next arrows are not kept usable.
    /// </summary>
    [JsonIgnore]
    public bool BarNavigationLocked => Navigation == NavigationRestriction.Locked && !LockedPrevNext;
    public PhoneOrientation PhoneOrientation
    {
        get => _phoneOrientation;
        set => SetProperty(ref _phoneOrientation, value);
    }
    public ResumeBehavior Resume
    {
        get => _resume;
        set => SetProperty(ref _resume, value);
    }
    /// <summary>
    /// Color strings like this one, the chrome colors and the caption colors are stored exactly as
    /// given, with no parsing or blank-to-null handling.
    /// </summary>
    public string? AccentColor
    {
        get => _accentColor;
        set => SetProperty(ref _accentColor, value);
    }
    public bool DarkChrome
    {
        get => _darkChrome;
        set => SetProperty(ref _darkChrome, value);
    }

    /// <summary>
    /// Reassigning this dictionary or editing its entries raises no change notification, and its
    /// keys use the default case-sensitive comparison.
    /// </summary>
    public Dictionary<string, string> Labels { get; set; } = new();
    public bool ShowGlossary
    {
        get => _showGlossary;
        set => SetProperty(ref _showGlossary, value);
    }
    public bool InlineGlossaryTerms
    {
        get => _inlineGlossary;
        set => SetProperty(ref _inlineGlossary, value);
    }
    public bool ShowResources
    {
        get => _showResources;
        set => SetProperty(ref _showResources, value);
    }
    public bool ShowNotes
    {
        get => _showNotes;
        set => SetProperty(ref _showNotes, value);
    }
    public bool ShowSearch
    {
        get => _showSearch;
        set => SetProperty(ref _showSearch, value);
    }
    public bool ShowDisplayOptions
    {
        get => _showDisplayOptions;
        set => SetProperty(ref _showDisplayOptions, value);
    }

    public bool MenuNumbers
    {
        get => _menuNumbers;
        set => SetProperty(ref _menuNumbers, value);
    }
    public bool MenuWrapTitles
    {
        get => _menuWrapTitles;
        set => SetProperty(ref _menuWrapTitles, value);
    }
    public bool MenuTooltips
    {
        get => _menuTooltips;
        set => SetProperty(ref _menuTooltips, value);
    }
    public bool MenuAutoCollapse
    {
        get => _menuAutoCollapse;
        set => SetProperty(ref _menuAutoCollapse, value);
    }
    public bool MenuResultIcons
    {
        get => _menuResultIcons;
        set => SetProperty(ref _menuResultIcons, value);
    }
    public PlayerSizeMode PlayerSize
    {
        get => _playerSize;
        set => SetProperty(ref _playerSize, value);
    }
    public bool SidebarStartsCollapsed
    {
        get => _sidebarStartsCollapsed;
        set => SetProperty(ref _sidebarStartsCollapsed, value);
    }
    public bool ShowVolume
    {
        get => _showVolume;
        set => SetProperty(ref _showVolume, value);
    }
    public bool ShowReplay
    {
        get => _showReplay;
        set => SetProperty(ref _showReplay, value);
    }
    public bool ZoomToFitSwitch
    {
        get => _zoomToFitSwitch;
        set => SetProperty(ref _zoomToFitSwitch, value);
    }
    public bool LaunchInNewWindow
    {
        get => _launchInNewWindow;
        set => SetProperty(ref _launchInNewWindow, value);
    }
    public LaunchWindowSize LaunchWindowSize
    {
        get => _launchWindowSize;
        set => SetProperty(ref _launchWindowSize, value);
    }
    public double LaunchWidth
    {
        get => _launchWidth;
        // Finite values are clamped to 320–7680 and non-finite ones become 1280; for example 100
        // is stored as 320 and NaN as 1280, so setting 100 while already at 320 raises no
        // notification.
        set => SetProperty(ref _launchWidth, double.IsFinite(value) ? Math.Clamp(value, 320, 7680) : 1280);
    }
    public double LaunchHeight
    {
        get => _launchHeight;
        // Finite values are clamped to 240–4320 and NaN or infinity become 800; for example 5000
        // is stored as 4320.
        set => SetProperty(ref _launchHeight, double.IsFinite(value) ? Math.Clamp(value, 240, 4320) : 800);
    }
    public CourseMenu? CustomMenu
    {
        get => _customMenu;
        set => SetProperty(ref _customMenu, value);
    }
    public string? TitleText
    {
        get => _titleText;
        // Empty or whitespace-only titles are stored as null, while any other title is kept
        // untrimmed, unlike PlayerFont.
        set => SetProperty(ref _titleText, string.IsNullOrWhiteSpace(value) ? null : value);
    }
    public bool ShowPlayPause
    {
        get => _showPlayPause;
        set => SetProperty(ref _showPlayPause, value);
    }
    public string? PlayerFont
    {
        get => _playerFont;
        // Blank input becomes null and other input is trimmed, so " Arial " is stored as "Arial".
        set => SetProperty(ref _playerFont, string.IsNullOrWhiteSpace(value) ? null : value.Trim());
    }
    public string? ChromeBackground
    {
        get => _chromeBackground;
        set => SetProperty(ref _chromeBackground, value);
    }
    public string? ChromeText
    {
        get => _chromeText;
        set => SetProperty(ref _chromeText, value);
    }
    public string? LogoAssetId
    {
        get => _logoAssetId;
        set => SetProperty(ref _logoAssetId, value);
    }
    public string? CoverAssetId
    {
        get => _coverAssetId;
        set => SetProperty(ref _coverAssetId, value);
    }
    public string? CoverAltText
    {
        get => _coverAltText;
        set => SetProperty(ref _coverAltText, value);
    }
    public PlayerCoverPlacement CoverPlacement
    {
        get => _coverPlacement;
        set => SetProperty(ref _coverPlacement, value);
    }
    public string? LogoAltText
    {
        get => _logoAltText;
        set => SetProperty(ref _logoAltText, value);
    }
    public CaptionPosition CaptionPosition
    {
        get => _captionPosition;
        set => SetProperty(ref _captionPosition, value);
    }
    /// <summary>
    /// A scale of 1 is the unscaled starting value and also the setter's fallback.
    /// </summary>
    private double _captionScale = 1;
    public double CaptionScale
    {
        get => _captionScale;
        // Finite values are clamped to 0.5–3 and non-finite ones reset to 1; for example 5 becomes
        // 3 and 0.2 becomes 0.5.
        set => SetProperty(ref _captionScale, double.IsFinite(value) ? Math.Clamp(value, 0.5, 3) : 1);
    }
    public string? CaptionTextColor
    {
        get => _captionTextColor;
        set => SetProperty(ref _captionTextColor, value);
    }
    public string? CaptionBackground
    {
        get => _captionBackground;
        set => SetProperty(ref _captionBackground, value);
    }
    public string? CaptionFont
    {
        get => _captionFont;
        set => SetProperty(ref _captionFont, value);
    }
    public PanelPlacement GlossaryPlacement
    {
        get => _glossaryPlacement;
        set => SetProperty(ref _glossaryPlacement, value);
    }
    public PanelPlacement ResourcesPlacement
    {
        get => _resourcesPlacement;
        set => SetProperty(ref _resourcesPlacement, value);
    }
    public PanelPlacement NotesPlacement
    {
        get => _notesPlacement;
        set => SetProperty(ref _notesPlacement, value);
    }
    /// <summary>
    /// The order is a comma-separated list of panel names.
    /// </summary>
    private string _panelOrder = "glossary,resources,notes";
    public string PanelOrder
    {
        get => _panelOrder;
        // The value is passed through PlayerPanelLayout.Normalize before storage, so the getter
        // returns the normalized form rather than the exact string assigned.
        set => SetProperty(ref _panelOrder, PlayerPanelLayout.Normalize(value));
    }
    /// <summary>
    /// The collection raises its own change events when items are added or removed, but assigning a
    /// new collection to the property raises nothing.
    /// </summary>
    public ObservableCollection<PlayerLink> Links { get; set; } = new();
}
