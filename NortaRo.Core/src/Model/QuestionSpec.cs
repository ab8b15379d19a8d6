using System.Collections.ObjectModel;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// What an interaction asks, the correct answer, and the per-type behaviour flags.
    /// QuizText reads <see cref="Template"/> as a fill-in-the-blank sentence, where
    /// <c>{Field N}</c> holds a blank.
    /// </summary>
    public sealed class QuestionSpec : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public QuestionSpec()
        {
        }

        private string _template = string.Empty;
        /// <summary>
        /// A fill-in-the-blank sentence where <c>{Field N}</c> holds a blank. Empty means a plain prompt.
        /// </summary>
        public string Template { get { return _template; } set { SetProperty(ref _template, value ?? string.Empty, nameof(Template)); } }

        private bool _caseSensitive;
        /// <summary>
        /// When set, a typed or dropped answer must match its letter case exactly.
        /// </summary>
        public bool CaseSensitive { get { return _caseSensitive; } set { SetProperty(ref _caseSensitive, value, nameof(CaseSensitive)); } }

        private bool _snap = true;
        /// <summary>
        /// Whether a dropped answer snaps into the blank rather than resting where released.
        /// </summary>
        public bool SnapToTarget { get { return _snap; } set { SetProperty(ref _snap, value, nameof(SnapToTarget)); } }

        private bool _stack;
        /// <summary>
        /// Allows several dropped answers to share a blank.
        /// </summary>
        public bool StackItems { get { return _stack; } set { SetProperty(ref _stack, value, nameof(StackItems)); } }

        private DropTiling _tiling;
        /// <summary>How stacked answers fill the blank's whole footprint.</summary>
        public DropTiling Tiling { get { return _tiling; } set { SetProperty(ref _tiling, value, nameof(Tiling)); } }

        /// <summary>
        /// How many answers a blank can hold. A positive capacity on the blank is used as it is;
        /// zero — the default — means unlimited when stacking is on and one otherwise.
        /// </summary>
        public int CapacityOf(DropTarget target)
        {
            // A limit set on the target itself always wins over the stacking flag.
            if (target.Capacity > 0)
            {
                return target.Capacity;
            }
            // int.MaxValue stands for unlimited, so callers should compare counts against it
            // rather than add to it.
            return StackItems ? int.MaxValue : 1;
        }

        private bool _revealOneAtATime;

        /// <summary>
        /// Whether items are revealed one at a time.
        /// </summary>
        public bool RevealOneAtATime { get { return _revealOneAtATime; } set { SetProperty(ref _revealOneAtATime, value, nameof(RevealOneAtATime)); } }

        private bool _returnIfOutside = true;
        /// <summary>
        /// When set, an item released outside every target goes back to where it started.
        /// </summary>
        public bool ReturnIfOutside { get { return _returnIfOutside; } set { SetProperty(ref _returnIfOutside, value, nameof(ReturnIfOutside)); } }

        private bool _markOnDrop;
        /// <summary>
        /// When set, a dropped item shows right or wrong immediately.
        /// </summary>
        public bool MarkOnDrop { get { return _markOnDrop; } set { SetProperty(ref _markOnDrop, value, nameof(MarkOnDrop)); } }

        private bool _returnIfIncorrect;
        /// <summary>
        /// When set, an item dropped on the wrong target goes back to where it started.
        /// </summary>
        public bool ReturnIfIncorrect { get { return _returnIfIncorrect; } set { SetProperty(ref _returnIfIncorrect, value, nameof(ReturnIfIncorrect)); } }

        private bool _shuffleItems = true;
        /// <summary>
        /// Whether a drag source lays its items out in a random order rather than using its own order.
        /// </summary>
        public bool ShuffleItems { get { return _shuffleItems; } set { SetProperty(ref _shuffleItems, value, nameof(ShuffleItems)); } }

        /// <summary>
        /// The prompt-and-answer pairs of a matching question.
        /// </summary>
        public ObservableCollection<MatchPair> Pairs { get; set; } = new();

        private double _areaWidth = 640;
        /// <summary>
        /// Lower limits on the area and item sizes keep the layout from shrinking to nothing: the
        /// area is at least 100×60 and an item at least 20×20.
        /// </summary>
        public double AreaWidth { get { return _areaWidth; } set { SetProperty(ref _areaWidth, Math.Max(100, value), nameof(AreaWidth)); } }

        private double _areaHeight = 300;

        /// <summary>
        /// The area choices and drag items are laid out across.
        /// </summary>
        public double AreaHeight { get { return _areaHeight; } set { SetProperty(ref _areaHeight, Math.Max(60, value), nameof(AreaHeight)); } }

        private double _itemWidth = 140;

        /// <summary>
        /// The width and height choices and drag items are laid out at.
        /// </summary>
        public double ItemWidth { get { return _itemWidth; } set { SetProperty(ref _itemWidth, Math.Max(20, value), nameof(ItemWidth)); } }

        private double _itemHeight = 40;
        public double ItemHeight { get { return _itemHeight; } set { SetProperty(ref _itemHeight, Math.Max(20, value), nameof(ItemHeight)); } }

        /// <summary>
        /// How many characters an answer field accepts; zero is unlimited.
        /// </summary>
        public int MaxLength { get { return _maxLength; } set { SetProperty(ref _maxLength, Math.Max(0, value), nameof(MaxLength)); } }

        /// <summary>
        /// Additional choices offered alongside the items.
        /// </summary>
        public ObservableCollection<QuizChoice> Distractors { get; set; } = new();

        /// <summary>
        /// The available choices or objects for the interaction type, each with its own ordering and correctness.
        /// </summary>
        public ObservableCollection<QuizChoice> Items { get; set; } = new();

        /// <summary>
        /// The labelled ends of a QuizMultirating scale, shown beneath it so each number means something
        /// to the learner.
        /// </summary>
        public ObservableCollection<QuizChoice> Scale { get; set; } = new();

        /// <summary>
        /// Additional correct-answer combinations besides the primary one, used by numeric interactions.
        /// </summary>
        public ObservableCollection<NumericCondition> ExtraConditions { get; set; } = new();

        private NumericComparison _comparison;
        /// <summary>
        /// How the learner's answer is evaluated against the numeric value.
        /// </summary>
        public NumericComparison Comparison { get { return _comparison; } set { SetProperty(ref _comparison, value, nameof(Comparison)); } }

        /// <summary>
        /// Regions a QuizHotspot answer is chosen from.
        /// </summary>
        public ObservableCollection<HotspotRegion> Regions { get; set; } = new();

        /// <summary>
        /// The markers of a QuizPlot question.
        /// </summary>
        public ObservableCollection<GraphicMarker> Markers { get; set; } = new();

        private double _numberValue;

        /// <summary>
        /// The value a numeric answer is compared against.
        /// </summary>
        public double NumberValue { get { return _numberValue; } set { SetProperty(ref _numberValue, value, nameof(NumberValue)); } }

        private double _numberMax;

        /// <summary>
        /// The upper bound of a range comparison.
        /// </summary>
        public double NumberMax { get { return _numberMax; } set { SetProperty(ref _numberMax, value, nameof(NumberMax)); } }

        private double _numberTolerance;

        /// <summary>
        /// How far the answer may miss and still count; 0 means it must match exactly.
        /// </summary>
        public double NumberTolerance
        {
            get { return _numberTolerance; }
            // Negative values are stored as 0, so the tolerance is always a margin of zero or
            // more.
            set { SetProperty(ref _numberTolerance, System.Math.Max(0d, value), nameof(NumberTolerance)); }
        }

        private NumericMatch _numericMatch;
        /// <summary>
        /// How a numeric answer is matched.
        /// </summary>
        public NumericMatch NumericMatch { get { return _numericMatch; } set { SetProperty(ref _numericMatch, value, nameof(NumericMatch)); } }

        private string _imageAssetId;

        /// <summary>
        /// The picture a hotspot question is answered on.
        /// </summary>
        public string ImageAssetId { get { return _imageAssetId; } set { SetProperty(ref _imageAssetId, value, nameof(ImageAssetId)); } }

        /// <summary>
        /// The objects laid out across the question panel for a QuizDragging question.
        /// </summary>
        public ObservableCollection<DragItem> DragItems { get; set; } = new();

        /// <summary>
        /// The places draggable objects are dropped in a QuizDragging question.
        /// </summary>
        public ObservableCollection<DropTarget> DropTargets { get; set; } = new();

        /// <summary>
        /// Backing field for MaxLength above.
        /// </summary>
        private int _maxLength;
        private bool _overSlide;

        /// <summary>
        /// Whether the question belongs inside its slide rather than its own region of it.
        /// </summary>
        public bool OverSlide { get { return _overSlide; } set { SetProperty(ref _overSlide, value, nameof(OverSlide)); } }

        private bool _submitOnClick;

        /// <summary>
        /// Whether choices submit straight away instead of waiting for a Submit button.
        /// </summary>
        public bool SubmitOnClick { get { return _submitOnClick; } set { SetProperty(ref _submitOnClick, value, nameof(SubmitOnClick)); } }
    }
}
