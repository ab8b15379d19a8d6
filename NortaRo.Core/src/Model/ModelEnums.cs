/*
 * Option enums shared across the course model. Most are plain lists whose first member has the
 * value zero, which is what an unset field holds. Several add alias names that share a value with
 * an earlier member, so parsing either name gives the same value, and turning such a value back
 * into text may give any of its names. Three are [Flags] sets whose members are single bits meant
 * to be combined.
 */
namespace NortaRo.Core.Model;

public enum AlignItems { Start, Center, End, Stretch }

/// <summary>
/// Auto takes zero, so every other member is one higher than in AlignItems: Center is 1 there but 2
/// here, and a plain cast between the two shifts the meaning.
/// </summary>
public enum AlignSelf { Auto, Start, Center, End, Stretch }

public enum AnimationDirection
{
    None,
    FromLeft,
    FromRight,
    FromTop,
    FromBottom,
    FromTopLeft,
    FromTopRight,
    FromBottomLeft,
    FromBottomRight,
}

public enum AnimationEffect
{
    None,
    Fade,
    Fly,
    Grow,
    Wipe,
    Spin,
    Zoom,
    Float,
    Split,
    Bounce,
    Swivel,
    Circle,
    Arrive,
    Leave,
}

public enum ArrowheadKind { None, Triangle, Open, Diamond, Oval }

public enum ArtisticEffect
{
    None,
    PencilSketch,
    LineDrawing,
    Watercolor,
    Cartoon,
    GlowEdges,
    Posterize,
    Mosaic,
    Emboss,
}

/// <summary>
/// Model follows Other, so its value is 5.
/// </summary>
public enum AssetKind { Image, Video, Audio, Font, Other, Model }

public enum BackgroundAudioOperation { Play, Pause, Stop, NextTrack, SetTrack, SetVolume }

/// <summary>
/// Large and Base name Desktop (0), Medium names Tablet (1), and Small and Smartphone name Mobile
/// (2). Parsing any of these eight names gives one of three values.
/// </summary>
public enum Breakpoint { Desktop, Tablet, Mobile, Large = Desktop, Medium = Tablet, Small = Mobile, Base = Desktop, Smartphone = Mobile }

public enum ButtonIconPlacement { Left, Right, Top, IconOnly }

public enum CaptionPosition { Bottom, Top }

/// <summary>
/// Twelve operators, with Equal at zero as the value of an unset comparison.
/// </summary>
public enum CompareOperator
{
    Equal,
    NotEqual,
    LessThan,
    LessOrEqual,
    GreaterThan,
    GreaterOrEqual,
    Contains,
    NotContains,
    Between,
    NotBetween,
    IsEmpty,
    IsNotEmpty,
}

/// <summary>
/// Any sits at zero ahead of the three statuses CourseCompletionStatus has, so a shared name
/// differs in value by one: Passed is 2 here and 1 there.
/// </summary>
public enum CompletionStatusFilter { Any, Completed, Passed, Failed }

public enum ConditionLogic { And, Or }

public enum ContainerMode { Flow, Static }

public enum ContainerRole { None, Row, Column, Grid }

/// <summary>
/// There is no incomplete member, so an unset status reads as Completed.
/// </summary>
public enum CourseCompletionStatus { Completed, Passed, Failed }

public enum DragOverKind { DraggedOver, DraggedOut }

public enum DropKind { DroppedOn, DroppedOutside }

public enum DropTiling { Stack, Horizontal, Vertical, Random, Center }

public enum DropdownWrites { Text, Position }

public enum HotspotShape { Rectangle, Ellipse }

public enum ImageRecolor { None, Grayscale, Sepia, Washout, BlackAndWhite, Tint }

public enum IntersectKind { Begins, Ends }

public enum JustifyContent { Start, Center, End, SpaceBetween, SpaceAround, SpaceEvenly }

public enum LaunchWindowSize { BrowserSize, FullScreen, Custom }

public enum LayerPresentation { Layer, Dialog }

/// <summary>
/// Automatic is last (2), so an unset revisit setting is ResumeSavedState.
/// </summary>
public enum LayerRevisit { ResumeSavedState, ResetToInitialState, Automatic }

public enum LayerSeeking { Automatic, Yes, No }

public enum LayoutDirection { Row, Column }

/// <summary>
/// Standard is zero and Results is 13. The six Feedback roles take 7 to 12.
/// </summary>
public enum LayoutRole
{
    Standard,
    Title,
    Section,
    Content,
    Quiz,
    Blank,
    Custom,
    FeedbackCorrect,
    FeedbackIncorrect,
    FeedbackTryAgain,
    FeedbackReview,
    FeedbackThankYou,
    FeedbackResults,
    Results,
}

public enum ListNumberFormat { Period, Parenthesis, Parentheses }

public enum ListPart { Whole, Count, ItemAt }

public enum ListStyle
{
    None,
    Bullet,
    Circle,
    Square,
    Check,
    Arrow,
    Number,
    LowerAlpha,
    UpperAlpha,
    LowerRoman,
    UpperRoman,
}

public enum LmsField { Score, Status, Location, DataElement }

public enum LmsReporting { PassedIncomplete, PassedFailed, CompletedIncomplete, CompletedFailed }

/// <summary>
/// Automatic is zero, so it sets no bit. Enum.HasFlag(Automatic) is therefore true for any value,
/// and SlidesViewed | QuizResult is 3.
/// </summary>
[Flags]
public enum LmsTracking
{
    Automatic = 0,
    SlidesViewed = 1,
    QuizResult = 2,
    CompleteTrigger = 4,
}

public enum LrsLearnerMode { Anonymous, AskNameAndEmail }

public enum MarkerOpenOn { Click, Hover }

public enum MasterKind { Content, Feedback }

/// <summary>
/// Volume names SetVolume (0), while Speed and Playback both name SetSpeed (4).
/// </summary>
public enum MediaAdjustment { SetVolume, Mute, Unmute, ToggleMute, SetSpeed, Volume = SetVolume, Speed = SetSpeed, Playback = SetSpeed }

public enum MediaChange { Seek, Speed, Volume }

public enum MediaControlsStyle { Browser, Custom }

public enum MediaFit { Contain, Cover, Fill, None }

/// <summary>
/// Y is listed first, so an unset axis is Y.
/// </summary>
public enum ModelAxis { Y, X, Z }

public enum ModelClipPlayback { Once, Loop, OnRequest }

public enum ModelLighting { Neutral, Bright, Soft, Studio, Warm, Cool, Dramatic, Flat, Environment }

public enum NavigationRestriction { Free, Restricted, Locked }

public enum NextGate { Always, AfterTimeline, AfterTimelineAndLayers }

/// <summary>
/// It holds the same comparisons as CompareOperator in a different order. Less is 6 here but
/// LessThan is 2 there, so convert between the two by name, not by number.
/// </summary>
public enum NumericComparison
{
    Equal,
    NotEqual,
    Between,
    NotBetween,
    Greater,
    GreaterOrEqual,
    Less,
    LessOrEqual,
}

public enum NumericMatch { Any, All }

public enum ObjectCursor { Hand, Arrow, Help, NotAllowed, Move, Text, Crosshair, ZoomIn, Grab }

public enum OnSlideKind { Enters, Leaves }

public enum OptionOverride { Inherit, On, Off }

/// <summary>
/// Off names None (0). Inherit and PerOutcome name ByQuestion (1), and Specific and PerChoice name
/// ByChoice (2). All eight names resolve to three values.
/// </summary>
public enum OutcomeMode { None, ByQuestion, ByChoice, Off = None, Inherit = ByQuestion, PerOutcome = ByQuestion, Specific = ByChoice, PerChoice = ByChoice }

public enum PanoramaHotspotIcon { Info, Arrow, Pin, Star }

public enum ParagraphAlign { AsTyped, Left, Center, Right, Justify }

public enum PhoneOrientation { Any, Landscape, Portrait }

public enum PlaceholderKind
{
    Title,
    Body,
    Text,
    Picture,
    Media,
    Chart,
    Table,
    Quiz,
    Button,
    CutOut,
    WebEmbed,
    Date,
    Footer,
    SlideNumber,
    Container,
    Message,
}

public enum PlayerControl { Next, Previous, Navigation, Menu, Submit, Glossary }

public enum PlayerCoverPlacement { StartScreen, Sidebar, Both }

public enum PlayerNavButton { Next, Previous, Submit }

public enum PlayerPanel { Menu, Glossary, Resources, Notes, Transcript, FullScreen, Captions }

public enum PlayerSizeMode { FillWindow, OptimalSize }

/// <summary>
/// None sits at zero, so Easy through Hard are 1 to 3.
/// </summary>
public enum QuestionDifficulty { None, Easy, Medium, Hard }

public enum QuestionOutcome { Correct, Incorrect, TryAgain, Review, TimeOut, Hint }

public enum QuestionTimeoutAction { MarkIncorrect, SubmitAnswer }

/// <summary>
/// Twenty types, from MultipleChoice at zero to ShortcutKeys at 19.
/// </summary>
public enum QuestionType
{
    MultipleChoice,
    MultipleResponse,
    TrueFalse,
    FillIn,
    MatchingDragDrop,
    MatchingDropDown,
    SequenceDragDrop,
    SequenceDropDown,
    Numeric,
    Hotspot,
    WordBank,
    FreeformDragDrop,
    Likert,
    PickOneSurvey,
    PickManySurvey,
    ShortAnswer,
    Essay,
    Ranking,
    LabeledGraphic,
    ShortcutKeys,
}

/// <summary>
/// It has the same members and values as QuizReviewMode but is a separate type, so moving a value
/// from one to the other needs a cast.
/// </summary>
public enum QuizResetMode { AllQuestions, IncorrectOnly }

public enum QuizReviewMode { AllQuestions, IncorrectOnly }

public enum QuizTimerFormat { Remaining, Elapsed, RemainingOfTotal, ElapsedOfTotal }

public enum QuizTimerStart { FirstQuestion, CourseStart }

public enum ResourceKind { Link, File }

/// <summary>
/// Off is another name for None, the zero default.
/// </summary>
public enum ResultBreakdown { None, ByBank, ByTag, Off = None }

public enum ResultCalculation { AllQuestions, SelectedQuestions, ResultSlides, Banks, Tags }

public enum ResultSlideKind { Graded, Survey, Blended }

public enum ResumeBehavior { Prompt, Always, Never }

public enum ScoreMode { ByQuestion, ByChoice }

public enum ScreenOrientation { Portrait, Landscape }

public enum ScrollAlign { Nearest, Top, Center }

public enum SeekMode { Time, CuePoint, Relative, Start, End }

public enum SeekPlayback { Keep, Play, Pause }

/// <summary>
/// Members are stored as numbers, so inserting one mid-list shifts every later value. Rectangle is
/// 0.
/// </summary>
public enum ShapeKind
{
    Rectangle,
    RoundedRectangle,
    Ellipse,
    Line,
    Arrow,
    Triangle,
    RightTriangle,
    Diamond,
    Parallelogram,
    Trapezoid,
    Pentagon,
    Hexagon,
    Octagon,
    Donut,
    Heart,
    Lightning,
    Cross,
    Frame,
    Cloud,
    LeftBracket,
    RightBracket,
    LeftBrace,
    RightBrace,
    RightArrowBlock,
    LeftArrowBlock,
    UpArrowBlock,
    DownArrowBlock,
    LeftRightArrowBlock,
    UpDownArrowBlock,
    Chevron,
    HomePlate,
    FlowProcess,
    FlowAlternateProcess,
    FlowDecision,
    FlowData,
    FlowTerminator,
    FlowPredefinedProcess,
    FlowDocument,
    FlowConnector,
    FlowManualInput,
    FlowDelay,
    FlowDatabase,
    FlowOffPage,
    Star4,
    Star5,
    Star6,
    Star8,
    Burst,
    Wave,
    Banner,
    CalloutRect,
    CalloutRounded,
    CalloutOval,
    CalloutCloud,
    StraightConnector,
    ElbowConnector,
    CurvedConnector,
    Icon,
    Freeform,
    Can,
    Cube,
    SmileyFace,
    Sun,
    Moon,
    Teardrop,
    FoldedCorner,
    NoSymbol,
    MathPlus,
    MathMinus,
    MathMultiply,
    MathDivide,
    MathEqual,
    MathNotEqual,
}

public enum SidebarPosition { Left, Right }

/// <summary>
/// Same order as the recording CameraCorner, so the numbers line up, with BottomRight as 0.
/// </summary>
public enum SignLanguageCorner { BottomRight, BottomLeft, TopRight, TopLeft }

/// <summary>
/// Manual names Fixed (0) and AutoFitToText names Hug (2).
/// </summary>
public enum SizeMode { Fixed, Fill, Hug, Percent, Manual = Fixed, AutoFitToText = Hug }

public enum SlideAdvance { Automatically, ByUser }

public enum SlideCountSource { AllSlides, MenuSlides }

public enum SlideHeightMode { Viewport, Content }

/// <summary>
/// Absolute, FixedCanvas and FixedTemplate all name Fixed, so only Fixed and Responsive are
/// distinct values.
/// </summary>
public enum SlideLayoutMode { Fixed, Responsive, Absolute = Fixed, FixedCanvas = Fixed, FixedTemplate = Fixed }

public enum StateMatch { Any, All, None }

public enum StrokeDash { Solid, Dash, Dot, DashDot, LongDash }

public enum SwipeDirection { Left, Right, Up, Down }

/// <summary>
/// Members combine as bits: Position | Text is 5, and None (0) sets no bit.
/// </summary>
[Flags]
public enum SymbolOverride
{
    None = 0,
    Position = 1,
    Size = 2,
    Text = 4,
    Visibility = 8,
}

public enum TabAlign { Left, Center, Right, Decimal }

public enum TableBorderTarget
{
    All,
    None,
    Outside,
    Inside,
    Top,
    Bottom,
    Left,
    Right,
    InsideHorizontal,
    InsideVertical,
}

public enum TextAlign { Left, Center, Right, Justify }

public enum TextBaseline { Normal, Superscript, Subscript }

public enum TextDirection { Horizontal, Rotate90, Rotate270, Stacked }

public enum TextEntryTiming { OnInput, OnChange }

public enum TextReadingDirection { Auto, LeftToRight, RightToLeft }

public enum ThresholdUnit { Percent, Count }

public enum TimerOperation { Start, Pause, Reset, Restart }

public enum TooltipPlacement { Auto, Top, Bottom, Left, Right }

/// <summary>
/// None is zero, followed by fourteen effects from Fade (1) to Diamond (14).
/// </summary>
public enum TransitionKind
{
    None,
    Fade,
    Push,
    Cover,
    Uncover,
    Zoom,
    Wipe,
    Split,
    Circle,
    Dissolve,
    Clock,
    Blinds,
    Checkerboard,
    RandomBars,
    Diamond,
}

public enum TriggerToggle { Enable, Disable, Toggle }

public enum VariableAccess { ReadWrite, ReadOnly }

/// <summary>
/// Eleven operations, with Assign at zero as the default.
/// </summary>
public enum VariableOperation
{
    Assign,
    Add,
    Subtract,
    Multiply,
    Divide,
    Toggle,
    Remove,
    RemoveAt,
    SetAt,
    Clear,
    Shuffle,
}

/// <summary>
/// Boolean and True_False both name TrueFalse (2); List stays 3.
/// </summary>
public enum VariableType { Text, Number, TrueFalse, List, Boolean = TrueFalse, True_False = TrueFalse }

public enum VerticalTextAlign { Top, Middle, Bottom }

public enum VideoProjection { Flat, Equirectangular }

public enum VideoStereoLayout { Mono, TopBottom, SideBySide }

public enum WebDisplay { InSlide, NewWindow }

/// <summary>
/// Each member is its own bit. Scripts | Forms is 5, all six together make 63, and None (0) sets no
/// bit.
/// </summary>
[Flags]
public enum WebSandbox
{
    None = 0,
    Scripts = 1,
    SameOrigin = 2,
    Forms = 4,
    Popups = 8,
    Downloads = 16,
    Modals = 32,
}

public enum WebSourceKind { Url, Package, Html }

public enum WrapMode { NoWrap, Wrap, Squeeze, Balanced }

/// <summary>
/// Unset names NotSet, the zero default. Succeeded names Success (1), and Failure stays 2.
/// </summary>
public enum XapiSuccess { NotSet, Success, Failure, Unset = NotSet, Succeeded = Success }
