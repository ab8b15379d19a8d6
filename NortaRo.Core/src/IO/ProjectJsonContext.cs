#pragma warning disable

namespace NortaRo.Core.IO
{
    using global::System;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::NortaRo.Core.Animation;
    using global::NortaRo.Core.Charts;
    using global::NortaRo.Core.Diagrams;
    using global::NortaRo.Core.Interactions;
    using global::NortaRo.Core.Localization;
    using global::NortaRo.Core.Model;
    using global::NortaRo.Core.Review;
    using global::NortaRo.Core.Templates;
    using global::NortaRo.Core.Theming;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "9.0.12.47515")]
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.Project))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.SlideObject))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.Slide))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.Layer))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.Scene))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.Trigger))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.PropOverrides))]
    [JsonSerializable(typeof(global::NortaRo.Core.Theming.CourseTheme))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.SlideMaster))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.SlideLayout))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.Theme))]
    [JsonSerializable(typeof(global::NortaRo.Core.Model.QuestionBank))]
    public sealed partial class ProjectJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        // Each field below holds metadata for exactly the type in its declaration. The serializer
        // keys metadata by exact type, so List<T>, IReadOnlyList<T>, ObservableCollection<T> and
        // T[] of one element type each get their own field. The names join the type and its
        // generic arguments, so _DictionaryStringDouble is Dictionary<string, double> and
        // _NullableInt32 is int?. With the camelCase policy, a property named SlideWidth would
        // appear in JSON as "slideWidth". Matching on read is case-sensitive, so a file spelling
        // it "SlideWidth" leaves that property unset rather than failing.
        private JsonTypeInfo<bool>? _Boolean;
        // bool and bool? are distinct CLR types, so each has its own metadata. A false bool is
        // still written, because the ignore condition drops only nulls. A null bool? member is
        // left out of the output entirely. On read, a missing member is simply not assigned, so it
        // keeps whatever value the object held after construction.
        private JsonTypeInfo<bool?>? _NullableBoolean;
        // JsonElement carries any JSON value (object, array, number, string, true, false or null)
        // in untyped form. Whatever sits at that spot in the file is held as read, without being
        // mapped onto a model class.
        private JsonTypeInfo<global::System.Text.Json.JsonElement>? _JsonElement;
        // Because of AllowNamedFloatingPointLiterals, a NaN or infinite double is written as the
        // JSON string "NaN", "Infinity" or "-Infinity", and those strings read back to the same
        // values. Ordinary values such as 12.5 stay plain JSON numbers. This handling covers
        // double as well as double?, double[], List<double>, IReadOnlyList<double> and the values
        // of Dictionary<string, double>.
        private JsonTypeInfo<double>? _Double;
        private JsonTypeInfo<double?>? _NullableDouble;
        // A JSON array read into double[] yields an array sized to its element count, so [] gives
        // a zero-length array. A JSON null gives a null reference instead.
        private JsonTypeInfo<double[]>? _DoubleArray;
        // Only PropertyNamingPolicy is set, and it does not rename dictionary keys, so every
        // Dictionary<string, …> here keeps its keys exactly as stored. A key "Opacity" stays
        // "Opacity", while a property named Opacity becomes "opacity". The values follow the
        // double rules above, so a NaN entry is written as "NaN".
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, double>>? _DictionaryStringDouble;
        // UseStringEnumConverter makes this enum, and every enum in the fields below, travel as
        // its member name in a JSON string rather than its underlying number. Saved files
        // therefore survive reordering or renumbering the members. Renaming a member breaks
        // reading, because a string that names no defined member makes the read fail.
        private JsonTypeInfo<EasingKind>? _EasingKind;
        private JsonTypeInfo<EmphasisKind>? _EmphasisKind;
        private JsonTypeInfo<EmphasisSpec>? _EmphasisSpec;
        private JsonTypeInfo<MotionPathKind>? _MotionPathKind;
        private JsonTypeInfo<MotionPathSpec>? _MotionPathSpec;
        private JsonTypeInfo<PathNode>? _PathNode;
        private JsonTypeInfo<ChartData>? _ChartData;
        private JsonTypeInfo<ChartLegendPosition>? _ChartLegendPosition;
        private JsonTypeInfo<ChartSeries>? _ChartSeries;
        private JsonTypeInfo<ChartType>? _ChartType;
        private JsonTypeInfo<ChartValueFormat>? _ChartValueFormat;
        private JsonTypeInfo<DiagramStyle>? _DiagramStyle;
        private JsonTypeInfo<DiagramType>? _DiagramType;
        private JsonTypeInfo<ProgressLabel>? _ProgressLabel;
        private JsonTypeInfo<ProgressShape>? _ProgressShape;
        private JsonTypeInfo<TimerDisplay>? _TimerDisplay;
        private JsonTypeInfo<TimerFormat>? _TimerFormat;
        private JsonTypeInfo<TimerMode>? _TimerMode;
        private JsonTypeInfo<LanguageDirection>? _LanguageDirection;
        private JsonTypeInfo<LanguageInfo>? _LanguageInfo;
        private JsonTypeInfo<LanguagePublishMode>? _LanguagePublishMode;
        private JsonTypeInfo<LocalizationData>? _LocalizationData;
        private JsonTypeInfo<TranslationEntry>? _TranslationEntry;
        private JsonTypeInfo<TranslationState>? _TranslationState;
        private JsonTypeInfo<AccessibilityInfo>? _AccessibilityInfo;
        private JsonTypeInfo<AdjustMediaAction>? _AdjustMediaAction;
        private JsonTypeInfo<AdjustVariableAction>? _AdjustVariableAction;
        private JsonTypeInfo<AlignItems>? _AlignItems;
        // This pair, like the other _Nullable fields further down, declares the plain form and the
        // ? form of one type name. A null in the ? form is dropped on write under the ignore
        // condition. A present value is written in the same shape the plain field would give it.
        private JsonTypeInfo<AlignItems?>? _NullableAlignItems;
        private JsonTypeInfo<AlignSelf>? _AlignSelf;
        private JsonTypeInfo<AlignSelf?>? _NullableAlignSelf;
        private JsonTypeInfo<AnimationCompletedEvent>? _AnimationCompletedEvent;
        private JsonTypeInfo<AnimationDirection>? _AnimationDirection;
        private JsonTypeInfo<AnimationEffect>? _AnimationEffect;
        private JsonTypeInfo<AnimationSpec>? _AnimationSpec;
        private JsonTypeInfo<AnswerPart>? _AnswerPart;
        private JsonTypeInfo<ArrowheadKind>? _ArrowheadKind;
        private JsonTypeInfo<ArtisticEffect>? _ArtisticEffect;
        private JsonTypeInfo<Asset>? _Asset;
        private JsonTypeInfo<AssetKind>? _AssetKind;
        private JsonTypeInfo<AttemptsCondition>? _AttemptsCondition;
        private JsonTypeInfo<AudioObject>? _AudioObject;
        private JsonTypeInfo<BackgroundAudioAction>? _BackgroundAudioAction;
        private JsonTypeInfo<BackgroundAudioOperation>? _BackgroundAudioOperation;
        private JsonTypeInfo<BackgroundAudioSettings>? _BackgroundAudioSettings;
        private JsonTypeInfo<Breakpoint>? _Breakpoint;
        private JsonTypeInfo<Breakpoint?>? _NullableBreakpoint;
        private JsonTypeInfo<BreakpointChangedEvent>? _BreakpointChangedEvent;
        private JsonTypeInfo<BreakpointCondition>? _BreakpointCondition;
        private JsonTypeInfo<BreakpointOverrides>? _BreakpointOverrides;
        private JsonTypeInfo<ButtonIconPlacement>? _ButtonIconPlacement;
        private JsonTypeInfo<ButtonObject>? _ButtonObject;
        private JsonTypeInfo<CancelJumpAction>? _CancelJumpAction;
        private JsonTypeInfo<CaptionCue>? _CaptionCue;
        private JsonTypeInfo<CaptionPosition>? _CaptionPosition;
        private JsonTypeInfo<CaptionTrack>? _CaptionTrack;
        private JsonTypeInfo<CellBorder>? _CellBorder;
        private JsonTypeInfo<ChangeStateAction>? _ChangeStateAction;
        private JsonTypeInfo<CharacterLook>? _CharacterLook;
        private JsonTypeInfo<CharacterObject>? _CharacterObject;
        private JsonTypeInfo<ChartObject>? _ChartObject;
        private JsonTypeInfo<CheckboxObject>? _CheckboxObject;
        private JsonTypeInfo<ChoiceSelectionEvent>? _ChoiceSelectionEvent;
        private JsonTypeInfo<ChoiceStateStyle>? _ChoiceStateStyle;
        private JsonTypeInfo<ClickEvent>? _ClickEvent;
        private JsonTypeInfo<ClickOutsideEvent>? _ClickOutsideEvent;
        private JsonTypeInfo<CloseLightboxAction>? _CloseLightboxAction;
        private JsonTypeInfo<CompareOperator>? _CompareOperator;
        private JsonTypeInfo<CompleteCourseAction>? _CompleteCourseAction;
        private JsonTypeInfo<CompletionStatusFilter>? _CompletionStatusFilter;
        private JsonTypeInfo<ConditionLogic>? _ConditionLogic;
        private JsonTypeInfo<ConnectorEnd>? _ConnectorEnd;
        private JsonTypeInfo<ContainerMode>? _ContainerMode;
        private JsonTypeInfo<ContainerMode?>? _NullableContainerMode;
        private JsonTypeInfo<ContainerObject>? _ContainerObject;
        private JsonTypeInfo<ContainerRole>? _ContainerRole;
        private JsonTypeInfo<ControlTimerAction>? _ControlTimerAction;
        private JsonTypeInfo<CopyToClipboardAction>? _CopyToClipboardAction;
        private JsonTypeInfo<CourseCompletionChangedEvent>? _CourseCompletionChangedEvent;
        private JsonTypeInfo<CourseCompletionStatus>? _CourseCompletionStatus;
        private JsonTypeInfo<CourseMenu>? _CourseMenu;
        private JsonTypeInfo<CuePoint>? _CuePoint;
        private JsonTypeInfo<CuePointReachedEvent>? _CuePointReachedEvent;
        private JsonTypeInfo<DiagramObject>? _DiagramObject;
        private JsonTypeInfo<DialObject>? _DialObject;
        private JsonTypeInfo<DoubleClickEvent>? _DoubleClickEvent;
        private JsonTypeInfo<DownloadFileAction>? _DownloadFileAction;
        private JsonTypeInfo<DragItem>? _DragItem;
        private JsonTypeInfo<DragOverEvent>? _DragOverEvent;
        private JsonTypeInfo<DragOverKind>? _DragOverKind;
        private JsonTypeInfo<DragStartEvent>? _DragStartEvent;
        private JsonTypeInfo<DrawSettings>? _DrawSettings;
        private JsonTypeInfo<DropdownObject>? _DropdownObject;
        private JsonTypeInfo<DropdownWrites>? _DropdownWrites;
        private JsonTypeInfo<DropEvent>? _DropEvent;
        private JsonTypeInfo<DropKind>? _DropKind;
        private JsonTypeInfo<DropTarget>? _DropTarget;
        private JsonTypeInfo<DropTiling>? _DropTiling;
        private JsonTypeInfo<ElseIfBranch>? _ElseIfBranch;
        private JsonTypeInfo<EquationObject>? _EquationObject;
        private JsonTypeInfo<ExecuteJavaScriptAction>? _ExecuteJavaScriptAction;
        private JsonTypeInfo<ExitCourseAction>? _ExitCourseAction;
        private JsonTypeInfo<FeedbackDefaults>? _FeedbackDefaults;
        private JsonTypeInfo<FocusGainedEvent>? _FocusGainedEvent;
        private JsonTypeInfo<FocusLostEvent>? _FocusLostEvent;
        private JsonTypeInfo<FreeformOutline>? _FreeformOutline;
        private JsonTypeInfo<GlossaryTerm>? _GlossaryTerm;
        private JsonTypeInfo<GradeQuestionAction>? _GradeQuestionAction;
        private JsonTypeInfo<GraphicMarker>? _GraphicMarker;
        private JsonTypeInfo<HideLayerAction>? _HideLayerAction;
        private JsonTypeInfo<HighlightObjectAction>? _HighlightObjectAction;
        private JsonTypeInfo<HotspotObject>? _HotspotObject;
        private JsonTypeInfo<HotspotPoint>? _HotspotPoint;
        private JsonTypeInfo<HotspotRegion>? _HotspotRegion;
        private JsonTypeInfo<HotspotShape>? _HotspotShape;
        private JsonTypeInfo<HoverEvent>? _HoverEvent;
        private JsonTypeInfo<ImageObject>? _ImageObject;
        private JsonTypeInfo<ImageRecolor>? _ImageRecolor;
        private JsonTypeInfo<Insets>? _Insets;
        private JsonTypeInfo<Insets?>? _NullableInsets;
        private JsonTypeInfo<InteractionSubmittedEvent>? _InteractionSubmittedEvent;
        private JsonTypeInfo<IntersectEvent>? _IntersectEvent;
        private JsonTypeInfo<IntersectKind>? _IntersectKind;
        private JsonTypeInfo<JumpToSceneAction>? _JumpToSceneAction;
        private JsonTypeInfo<JumpToSlideAction>? _JumpToSlideAction;
        private JsonTypeInfo<JumpToUrlAction>? _JumpToUrlAction;
        private JsonTypeInfo<JustifyContent>? _JustifyContent;
        private JsonTypeInfo<JustifyContent?>? _NullableJustifyContent;
        private JsonTypeInfo<KeyPressEvent>? _KeyPressEvent;
        private JsonTypeInfo<LaunchWindowSize>? _LaunchWindowSize;
        // Layer is one of the roots, so a single layer can be written or read as a top-level
        // value. It also has its own ObservableCollection<Layer> entry for members that hold
        // several layers.
        private JsonTypeInfo<Layer>? _Layer;
        private JsonTypeInfo<LayerDefaults>? _LayerDefaults;
        private JsonTypeInfo<LayerPresentation>? _LayerPresentation;
        private JsonTypeInfo<LayerRevisit>? _LayerRevisit;
        private JsonTypeInfo<LayerSeeking>? _LayerSeeking;
        private JsonTypeInfo<LayerVisibilityEvent>? _LayerVisibilityEvent;
        private JsonTypeInfo<LayoutDirection>? _LayoutDirection;
        private JsonTypeInfo<LayoutDirection?>? _NullableLayoutDirection;
        private JsonTypeInfo<LayoutRole>? _LayoutRole;
        private JsonTypeInfo<LightboxClosedEvent>? _LightboxClosedEvent;
        private JsonTypeInfo<LightboxSlideAction>? _LightboxSlideAction;
        private JsonTypeInfo<ListNumberFormat>? _ListNumberFormat;
        private JsonTypeInfo<ListNumberFormat?>? _NullableListNumberFormat;
        private JsonTypeInfo<ListPart>? _ListPart;
        private JsonTypeInfo<ListStyle>? _ListStyle;
        private JsonTypeInfo<LmsField>? _LmsField;
        private JsonTypeInfo<LmsReporting>? _LmsReporting;
        private JsonTypeInfo<LmsSettings>? _LmsSettings;
        private JsonTypeInfo<LmsSetValueAction>? _LmsSetValueAction;
        private JsonTypeInfo<LmsTracking>? _LmsTracking;
        private JsonTypeInfo<LottieObject>? _LottieObject;
        private JsonTypeInfo<LrsLearnerMode>? _LrsLearnerMode;
        private JsonTypeInfo<MarkerObject>? _MarkerObject;
        private JsonTypeInfo<MarkerOpenOn>? _MarkerOpenOn;
        private JsonTypeInfo<MasterKind>? _MasterKind;
        private JsonTypeInfo<MatchPair>? _MatchPair;
        private JsonTypeInfo<MediaAdjustment>? _MediaAdjustment;
        private JsonTypeInfo<MediaChange>? _MediaChange;
        private JsonTypeInfo<MediaChange?>? _NullableMediaChange;
        private JsonTypeInfo<MediaChangedEvent>? _MediaChangedEvent;
        private JsonTypeInfo<MediaCompletesEvent>? _MediaCompletesEvent;
        private JsonTypeInfo<MediaControlsStyle>? _MediaControlsStyle;
        private JsonTypeInfo<MediaCuePointReachedEvent>? _MediaCuePointReachedEvent;
        private JsonTypeInfo<MediaFit>? _MediaFit;
        private JsonTypeInfo<MediaFit?>? _NullableMediaFit;
        private JsonTypeInfo<MenuEntry>? _MenuEntry;
        private JsonTypeInfo<Model3DHotspot>? _Model3DHotspot;
        private JsonTypeInfo<Model3DObject>? _Model3DObject;
        private JsonTypeInfo<ModelAxis>? _ModelAxis;
        private JsonTypeInfo<ModelClipPlayback>? _ModelClipPlayback;
        private JsonTypeInfo<ModelLighting>? _ModelLighting;
        private JsonTypeInfo<MouseDownEvent>? _MouseDownEvent;
        private JsonTypeInfo<MouseUpEvent>? _MouseUpEvent;
        private JsonTypeInfo<MoveAlongPathAction>? _MoveAlongPathAction;
        private JsonTypeInfo<NavigationRestriction>? _NavigationRestriction;
        private JsonTypeInfo<NextGate>? _NextGate;
        private JsonTypeInfo<NextSlideAction>? _NextSlideAction;
        private JsonTypeInfo<NumericComparison>? _NumericComparison;
        private JsonTypeInfo<NumericCondition>? _NumericCondition;
        private JsonTypeInfo<NumericMatch>? _NumericMatch;
        private JsonTypeInfo<ObjectCursor>? _ObjectCursor;
        private JsonTypeInfo<ObjectCursor?>? _NullableObjectCursor;
        private JsonTypeInfo<ObjectEffects>? _ObjectEffects;
        private JsonTypeInfo<ObjectOnSlideEvent>? _ObjectOnSlideEvent;
        private JsonTypeInfo<ObjectState>? _ObjectState;
        private JsonTypeInfo<ObjectStateCondition>? _ObjectStateCondition;
        private JsonTypeInfo<OnSlideKind>? _OnSlideKind;
        private JsonTypeInfo<OptionOverride>? _OptionOverride;
        private JsonTypeInfo<OrientationChangedEvent>? _OrientationChangedEvent;
        private JsonTypeInfo<OutcomeMode>? _OutcomeMode;
        private JsonTypeInfo<PanelOperation>? _PanelOperation;
        private JsonTypeInfo<PanelPlacement>? _PanelPlacement;
        private JsonTypeInfo<PanoramaHotspot>? _PanoramaHotspot;
        private JsonTypeInfo<PanoramaHotspotEvent>? _PanoramaHotspotEvent;
        private JsonTypeInfo<PanoramaHotspotIcon>? _PanoramaHotspotIcon;
        private JsonTypeInfo<PanoramaObject>? _PanoramaObject;
        private JsonTypeInfo<ParagraphAlign>? _ParagraphAlign;
        private JsonTypeInfo<ParagraphAlign?>? _NullableParagraphAlign;
        private JsonTypeInfo<PauseMediaAction>? _PauseMediaAction;
        private JsonTypeInfo<PauseTimelineAction>? _PauseTimelineAction;
        private JsonTypeInfo<PhoneOrientation>? _PhoneOrientation;
        private JsonTypeInfo<PictureCrop>? _PictureCrop;
        private JsonTypeInfo<PictureLook>? _PictureLook;
        private JsonTypeInfo<Placeholder>? _Placeholder;
        private JsonTypeInfo<PlaceholderKind>? _PlaceholderKind;
        private JsonTypeInfo<PlayAnimationAction>? _PlayAnimationAction;
        private JsonTypeInfo<PlayerButtonAction>? _PlayerButtonAction;
        private JsonTypeInfo<PlayerButtonClickEvent>? _PlayerButtonClickEvent;
        private JsonTypeInfo<PlayerControl>? _PlayerControl;
        private JsonTypeInfo<PlayerCoverPlacement>? _PlayerCoverPlacement;
        private JsonTypeInfo<PlayerLink>? _PlayerLink;
        private JsonTypeInfo<PlayerLinkKind>? _PlayerLinkKind;
        private JsonTypeInfo<PlayerNavButton>? _PlayerNavButton;
        private JsonTypeInfo<PlayerPanel>? _PlayerPanel;
        private JsonTypeInfo<PlayerPanelAction>? _PlayerPanelAction;
        private JsonTypeInfo<PlayerSettings>? _PlayerSettings;
        private JsonTypeInfo<PlayerSizeMode>? _PlayerSizeMode;
        private JsonTypeInfo<PlayMediaAction>? _PlayMediaAction;
        private JsonTypeInfo<PreviousSlideAction>? _PreviousSlideAction;
        private JsonTypeInfo<PrintCertificateAction>? _PrintCertificateAction;
        private JsonTypeInfo<PrintResultsAction>? _PrintResultsAction;
        private JsonTypeInfo<PrintSlideAction>? _PrintSlideAction;
        private JsonTypeInfo<ProgressObject>? _ProgressObject;
        // Project is a root. This is the metadata used when a whole Project is the top-level
        // value. Every other field in the class covers a type the serializer may meet inside that
        // graph, or one of the other roots.
        private JsonTypeInfo<Project>? _Project;
        private JsonTypeInfo<ProjectTemplateInfo>? _ProjectTemplateInfo;
        // PropOverrides is a root on its own, and it is also the value type of Dictionary<string,
        // PropOverrides> further down. Its keys, like all dictionary keys here, are written
        // without camelCasing.
        private JsonTypeInfo<PropOverrides>? _PropOverrides;
        // QuestionBank is both a root and the element of ObservableCollection<QuestionBank>. A
        // single bank can therefore be exported or imported apart from the Project that holds the
        // collection.
        private JsonTypeInfo<QuestionBank>? _QuestionBank;
        private JsonTypeInfo<QuestionDifficulty>? _QuestionDifficulty;
        private JsonTypeInfo<QuestionSpec>? _QuestionSpec;
        private JsonTypeInfo<QuestionTimeoutAction>? _QuestionTimeoutAction;
        private JsonTypeInfo<QuestionType>? _QuestionType;
        private JsonTypeInfo<QuizChoice>? _QuizChoice;
        private JsonTypeInfo<QuizQuestionObject>? _QuizQuestionObject;
        private JsonTypeInfo<QuizResetMode>? _QuizResetMode;
        private JsonTypeInfo<QuizReviewMode>? _QuizReviewMode;
        private JsonTypeInfo<QuizSettings>? _QuizSettings;
        private JsonTypeInfo<QuizTimerFormat>? _QuizTimerFormat;
        private JsonTypeInfo<QuizTimerStart>? _QuizTimerStart;
        private JsonTypeInfo<RadioButtonObject>? _RadioButtonObject;
        private JsonTypeInfo<RepeatTimerEvent>? _RepeatTimerEvent;
        private JsonTypeInfo<ResetQuestionAction>? _ResetQuestionAction;
        private JsonTypeInfo<ResetVariablesAction>? _ResetVariablesAction;
        private JsonTypeInfo<ResourceItem>? _ResourceItem;
        private JsonTypeInfo<ResourceKind>? _ResourceKind;
        private JsonTypeInfo<ResponsiveSettings>? _ResponsiveSettings;
        private JsonTypeInfo<RestartCourseAction>? _RestartCourseAction;
        private JsonTypeInfo<ResultBreakdown>? _ResultBreakdown;
        private JsonTypeInfo<ResultCalculation>? _ResultCalculation;
        private JsonTypeInfo<ResultSlideScope>? _ResultSlideScope;
        private JsonTypeInfo<ResumeBehavior>? _ResumeBehavior;
        private JsonTypeInfo<ResumeTimelineAction>? _ResumeTimelineAction;
        private JsonTypeInfo<RetryQuizAction>? _RetryQuizAction;
        private JsonTypeInfo<ReviewQuizAction>? _ReviewQuizAction;
        private JsonTypeInfo<RichText>? _RichText;
        private JsonTypeInfo<RightClickEvent>? _RightClickEvent;
        private JsonTypeInfo<RotateModelAction>? _RotateModelAction;
        private JsonTypeInfo<Scene>? _Scene;
        private JsonTypeInfo<SceneVisitedCondition>? _SceneVisitedCondition;
        private JsonTypeInfo<ScoreMode>? _ScoreMode;
        private JsonTypeInfo<ScreenOrientation>? _ScreenOrientation;
        private JsonTypeInfo<ScreenOrientation?>? _NullableScreenOrientation;
        private JsonTypeInfo<ScrollAlign>? _ScrollAlign;
        private JsonTypeInfo<ScrollOptions>? _ScrollOptions;
        private JsonTypeInfo<ScrollToObjectAction>? _ScrollToObjectAction;
        private JsonTypeInfo<SeekMediaAction>? _SeekMediaAction;
        private JsonTypeInfo<SeekMode>? _SeekMode;
        private JsonTypeInfo<SeekPlayback>? _SeekPlayback;
        private JsonTypeInfo<SeekTimelineAction>? _SeekTimelineAction;
        private JsonTypeInfo<SendEmailAction>? _SendEmailAction;
        private JsonTypeInfo<SetFocusAction>? _SetFocusAction;
        private JsonTypeInfo<SetLanguageAction>? _SetLanguageAction;
        private JsonTypeInfo<SetPanoramaViewAction>? _SetPanoramaViewAction;
        private JsonTypeInfo<ShapeKind>? _ShapeKind;
        private JsonTypeInfo<ShapeKind?>? _NullableShapeKind;
        private JsonTypeInfo<ShapeObject>? _ShapeObject;
        private JsonTypeInfo<ShowLayerAction>? _ShowLayerAction;
        private JsonTypeInfo<ShowTooltipAction>? _ShowTooltipAction;
        private JsonTypeInfo<SidebarPosition>? _SidebarPosition;
        private JsonTypeInfo<SignLanguageCorner>? _SignLanguageCorner;
        private JsonTypeInfo<SizeMode>? _SizeMode;
        private JsonTypeInfo<SizeMode?>? _NullableSizeMode;
        private JsonTypeInfo<Slide>? _Slide;
        private JsonTypeInfo<SlideAdvance>? _SlideAdvance;
        private JsonTypeInfo<SlideCountSource>? _SlideCountSource;
        private JsonTypeInfo<SlideGuide>? _SlideGuide;
        private JsonTypeInfo<SlideHeightMode>? _SlideHeightMode;
        private JsonTypeInfo<SlideLayout>? _SlideLayout;
        private JsonTypeInfo<SlideLayoutMode>? _SlideLayoutMode;
        private JsonTypeInfo<SlideLayoutMode?>? _NullableSlideLayoutMode;
        private JsonTypeInfo<SlideLeaveEvent>? _SlideLeaveEvent;
        private JsonTypeInfo<SlideMaster>? _SlideMaster;
        // SlideObject is reachable in three shapes, each with its own field: the type itself,
        // List<SlideObject> and ObservableCollection<SlideObject>. The first two are roots. All
        // three write the same element JSON, so a list written through List<SlideObject> has the
        // same array shape as an ObservableCollection<SlideObject> member.
        private JsonTypeInfo<SlideObject>? _SlideObject;
        private JsonTypeInfo<SlidePlayerOptions>? _SlidePlayerOptions;
        private JsonTypeInfo<SliderChangedEvent>? _SliderChangedEvent;
        private JsonTypeInfo<SliderObject>? _SliderObject;
        private JsonTypeInfo<SlideTransition>? _SlideTransition;
        private JsonTypeInfo<SlideVisitedCondition>? _SlideVisitedCondition;
        private JsonTypeInfo<StateChangeEvent>? _StateChangeEvent;
        private JsonTypeInfo<StateMatch>? _StateMatch;
        private JsonTypeInfo<StateMembership>? _StateMembership;
        private JsonTypeInfo<StateTransition>? _StateTransition;
        private JsonTypeInfo<StateTransitionKind>? _StateTransitionKind;
        private JsonTypeInfo<StopMediaAction>? _StopMediaAction;
        private JsonTypeInfo<StrokeDash>? _StrokeDash;
        private JsonTypeInfo<StrokeDash?>? _NullableStrokeDash;
        private JsonTypeInfo<SubmitInteractionAction>? _SubmitInteractionAction;
        private JsonTypeInfo<SubmitResultsAction>? _SubmitResultsAction;
        private JsonTypeInfo<SwipeDirection>? _SwipeDirection;
        private JsonTypeInfo<SwipeEvent>? _SwipeEvent;
        private JsonTypeInfo<SymbolDefinition>? _SymbolDefinition;
        private JsonTypeInfo<SymbolOverride>? _SymbolOverride;
        private JsonTypeInfo<SymbolOverride?>? _NullableSymbolOverride;
        private JsonTypeInfo<TabAlign>? _TabAlign;
        private JsonTypeInfo<TableCell>? _TableCell;
        private JsonTypeInfo<TableGrid>? _TableGrid;
        private JsonTypeInfo<TableObject>? _TableObject;
        private JsonTypeInfo<TabStop>? _TabStop;
        private JsonTypeInfo<TextAlign>? _TextAlign;
        private JsonTypeInfo<TextBaseline>? _TextBaseline;
        private JsonTypeInfo<TextBoxObject>? _TextBoxObject;
        private JsonTypeInfo<TextDirection>? _TextDirection;
        private JsonTypeInfo<TextEnteredEvent>? _TextEnteredEvent;
        private JsonTypeInfo<TextEntryObject>? _TextEntryObject;
        private JsonTypeInfo<TextEntryTiming>? _TextEntryTiming;
        private JsonTypeInfo<TextParagraph>? _TextParagraph;
        private JsonTypeInfo<TextReadingDirection>? _TextReadingDirection;
        private JsonTypeInfo<TextRun>? _TextRun;
        // Theme and CourseTheme (_CourseTheme below) are separate roots with separate metadata. A
        // value must be read back with the metadata of the type it was written as.
        private JsonTypeInfo<Theme>? _Theme;
        private JsonTypeInfo<ThemeColors>? _ThemeColors;
        private JsonTypeInfo<ThresholdUnit>? _ThresholdUnit;
        private JsonTypeInfo<TimelineEndsEvent>? _TimelineEndsEvent;
        private JsonTypeInfo<TimelineInfo>? _TimelineInfo;
        private JsonTypeInfo<TimelineSpan>? _TimelineSpan;
        private JsonTypeInfo<TimelineStartsEvent>? _TimelineStartsEvent;
        private JsonTypeInfo<TimeOnSlideCondition>? _TimeOnSlideCondition;
        private JsonTypeInfo<TimeReachedEvent>? _TimeReachedEvent;
        private JsonTypeInfo<TimerEndsEvent>? _TimerEndsEvent;
        private JsonTypeInfo<TimerObject>? _TimerObject;
        private JsonTypeInfo<TimerOperation>? _TimerOperation;
        private JsonTypeInfo<ToggleTriggerAction>? _ToggleTriggerAction;
        private JsonTypeInfo<TooltipPlacement>? _TooltipPlacement;
        private JsonTypeInfo<TooltipSpec>? _TooltipSpec;
        private JsonTypeInfo<TransitionKind>? _TransitionKind;
        // Trigger is a root in both single and List<Trigger> form, and it also appears as
        // ObservableCollection<Trigger>. A single trigger or a batch of them can therefore be
        // written or read without its surrounding slide.
        private JsonTypeInfo<Trigger>? _Trigger;
        // The IReadOnlyList<TriggerAction> and IReadOnlyList<TriggerCondition> fields further down
        // use this metadata for their elements. On read the serializer fills a concrete List<T>,
        // which callers then see through the read-only interface.
        private JsonTypeInfo<TriggerAction>? _TriggerAction;
        private JsonTypeInfo<TriggerCondition>? _TriggerCondition;
        private JsonTypeInfo<TriggerEvent>? _TriggerEvent;
        private JsonTypeInfo<TriggerToggle>? _TriggerToggle;
        private JsonTypeInfo<ValueOperand>? _ValueOperand;
        private JsonTypeInfo<Variable>? _Variable;
        private JsonTypeInfo<VariableAccess>? _VariableAccess;
        private JsonTypeInfo<VariableChangeEvent>? _VariableChangeEvent;
        private JsonTypeInfo<VariableCondition>? _VariableCondition;
        private JsonTypeInfo<VariableOperation>? _VariableOperation;
        private JsonTypeInfo<VariableType>? _VariableType;
        private JsonTypeInfo<VarValue>? _VarValue;
        private JsonTypeInfo<VerticalTextAlign>? _VerticalTextAlign;
        private JsonTypeInfo<VideoObject>? _VideoObject;
        private JsonTypeInfo<VideoProjection>? _VideoProjection;
        private JsonTypeInfo<VideoStereoLayout>? _VideoStereoLayout;
        private JsonTypeInfo<WaitAction>? _WaitAction;
        private JsonTypeInfo<WebDisplay>? _WebDisplay;
        private JsonTypeInfo<WebObject>? _WebObject;
        private JsonTypeInfo<WebSandbox>? _WebSandbox;
        private JsonTypeInfo<WebSourceKind>? _WebSourceKind;
        private JsonTypeInfo<WrapMode>? _WrapMode;
        private JsonTypeInfo<WrapMode?>? _NullableWrapMode;
        private JsonTypeInfo<XapiStatementAction>? _XapiStatementAction;
        private JsonTypeInfo<XapiSuccess>? _XapiSuccess;
        private JsonTypeInfo<ZoomRegionObject>? _ZoomRegionObject;
        // Types used by the Review namespace imported at the top, together with their
        // ObservableCollection forms listed further down.
        private JsonTypeInfo<CommentReply>? _CommentReply;
        private JsonTypeInfo<ReviewComment>? _ReviewComment;
        private JsonTypeInfo<SimulationMode>? _SimulationMode;
        private JsonTypeInfo<SimulationTag>? _SimulationTag;
        private JsonTypeInfo<ChromePalette>? _ChromePalette;
        private JsonTypeInfo<ColorMap>? _ColorMap;
        private JsonTypeInfo<ColorScheme>? _ColorScheme;
        private JsonTypeInfo<ColorSchemeVariant>? _ColorSchemeVariant;
        private JsonTypeInfo<CourseTheme>? _CourseTheme;
        private JsonTypeInfo<EffectStyleDef>? _EffectStyleDef;
        private JsonTypeInfo<FillStyleDef>? _FillStyleDef;
        private JsonTypeInfo<FillStyleKind>? _FillStyleKind;
        private JsonTypeInfo<FontScheme>? _FontScheme;
        private JsonTypeInfo<FontSet>? _FontSet;
        private JsonTypeInfo<FormatScheme>? _FormatScheme;
        private JsonTypeInfo<LineStyleDef>? _LineStyleDef;
        private JsonTypeInfo<ShapeStyle>? _ShapeStyle;
        private JsonTypeInfo<TextCase>? _TextCase;
        private JsonTypeInfo<TextCase?>? _NullableTextCase;
        private JsonTypeInfo<TextStyle>? _TextStyle;
        private JsonTypeInfo<TextStyleSet>? _TextStyleSet;
        private JsonTypeInfo<ThemeLibrary>? _ThemeLibrary;
        private JsonTypeInfo<TokenScale>? _TokenScale;
        private JsonTypeInfo<VariantKind>? _VariantKind;
        // A two-level map whose outer key selects an inner Dictionary<string, TranslationEntry>.
        // JSON such as {"a": {"b": {…}}} yields entry b inside map a, and both levels keep their
        // keys exactly as written.
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::NortaRo.Core.Localization.TranslationEntry>>? _DictionaryStringTranslationEntry;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, global::NortaRo.Core.Localization.TranslationEntry>>>? _DictionaryStringDictionaryStringTranslationEntry;
        // Maps a string key to a PropOverrides value. Each value is written with the same member
        // names and null-omission rules as a PropOverrides written as a root.
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::NortaRo.Core.Model.PropOverrides>>? _DictionaryStringPropOverrides;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, string>>>? _DictionaryStringDictionaryStringString;
        // An open-ended bag of named JSON values. Each value stays a JsonElement, so keys and
        // values that match no model class are read without failing.
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>? _DictionaryStringJsonElement;
        // Values must be JSON integers within int range. A quoted "5" fails, because the number
        // handling only allows named floating-point strings and does not read numbers from
        // strings. A value such as 1.5 or 3000000000 also fails, since it does not fit an int.
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, int>>? _DictionaryStringInt32;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>>? _DictionaryStringString;
        // On read, IEnumerable<string> is filled as a List<string>, just as the IReadOnlyList<T>
        // fields below are. Whichever interface a member is declared with, the JSON form is a
        // plain array of strings.
        private JsonTypeInfo<IEnumerable<global::System.String>>? _IEnumerableString;
        private JsonTypeInfo<IReadOnlyList<double>>? _IReadOnlyListDouble;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Animation.EmphasisSpec>>? _IReadOnlyListEmphasisSpec;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Animation.MotionPathSpec>>? _IReadOnlyListMotionPathSpec;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Animation.PathNode>>? _IReadOnlyListPathNode;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Charts.ChartSeries>>? _IReadOnlyListChartSeries;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>>? _IReadOnlyListElseIfBranch;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>>? _IReadOnlyListHotspotPoint;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>>? _IReadOnlyListSlideGuide;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>>? _IReadOnlyListTimelineSpan;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>>? _IReadOnlyListTriggerAction;
        private JsonTypeInfo<IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>>? _IReadOnlyListTriggerCondition;
        private JsonTypeInfo<IReadOnlyList<global::System.String>>? _IReadOnlyListString;
        private JsonTypeInfo<List<double>>? _ListDouble;
        private JsonTypeInfo<List<global::NortaRo.Core.Model.MenuEntry>>? _ListMenuEntry;
        private JsonTypeInfo<List<global::NortaRo.Core.Model.SlideObject>>? _ListSlideObject;
        private JsonTypeInfo<List<global::NortaRo.Core.Model.TableCell>>? _ListTableCell;
        private JsonTypeInfo<List<global::NortaRo.Core.Model.TabStop>>? _ListTabStop;
        private JsonTypeInfo<List<global::NortaRo.Core.Model.TextParagraph>>? _ListTextParagraph;
        private JsonTypeInfo<List<global::NortaRo.Core.Model.TextRun>>? _ListTextRun;
        private JsonTypeInfo<List<global::NortaRo.Core.Model.Trigger>>? _ListTrigger;
        private JsonTypeInfo<List<global::NortaRo.Core.Theming.ColorSchemeVariant>>? _ListColorSchemeVariant;
        private JsonTypeInfo<List<global::NortaRo.Core.Theming.CourseTheme>>? _ListCourseTheme;
        private JsonTypeInfo<List<global::NortaRo.Core.Theming.EffectStyleDef>>? _ListEffectStyleDef;
        private JsonTypeInfo<List<global::NortaRo.Core.Theming.FillStyleDef>>? _ListFillStyleDef;
        private JsonTypeInfo<List<global::NortaRo.Core.Theming.LineStyleDef>>? _ListLineStyleDef;
        private JsonTypeInfo<List<global::NortaRo.Core.Theming.ShapeStyle>>? _ListShapeStyle;
        private JsonTypeInfo<List<global::NortaRo.Core.Theming.TextStyle>>? _ListTextStyle;
        private JsonTypeInfo<List<global::System.String>>? _ListString;
        // Each ObservableCollection<T> below has the same JSON form as List<T>: a plain array
        // written in element order. On read the elements are added one by one in the order they
        // appear in the file. Switching a member between List<T> and ObservableCollection<T> does
        // not change the files.
        private JsonTypeInfo<ObservableCollection<LanguageInfo>>? _ObservableCollectionLanguageInfo;
        private JsonTypeInfo<ObservableCollection<Asset>>? _ObservableCollectionAsset;
        private JsonTypeInfo<ObservableCollection<CaptionCue>>? _ObservableCollectionCaptionCue;
        private JsonTypeInfo<ObservableCollection<CaptionTrack>>? _ObservableCollectionCaptionTrack;
        private JsonTypeInfo<ObservableCollection<ChoiceStateStyle>>? _ObservableCollectionChoiceStateStyle;
        private JsonTypeInfo<ObservableCollection<CuePoint>>? _ObservableCollectionCuePoint;
        private JsonTypeInfo<ObservableCollection<DragItem>>? _ObservableCollectionDragItem;
        private JsonTypeInfo<ObservableCollection<DropTarget>>? _ObservableCollectionDropTarget;
        private JsonTypeInfo<ObservableCollection<GlossaryTerm>>? _ObservableCollectionGlossaryTerm;
        private JsonTypeInfo<ObservableCollection<GraphicMarker>>? _ObservableCollectionGraphicMarker;
        private JsonTypeInfo<ObservableCollection<HotspotRegion>>? _ObservableCollectionHotspotRegion;
        private JsonTypeInfo<ObservableCollection<Layer>>? _ObservableCollectionLayer;
        private JsonTypeInfo<ObservableCollection<MatchPair>>? _ObservableCollectionMatchPair;
        private JsonTypeInfo<ObservableCollection<Model3DHotspot>>? _ObservableCollectionModel3DHotspot;
        private JsonTypeInfo<ObservableCollection<NumericCondition>>? _ObservableCollectionNumericCondition;
        private JsonTypeInfo<ObservableCollection<ObjectState>>? _ObservableCollectionObjectState;
        private JsonTypeInfo<ObservableCollection<PanoramaHotspot>>? _ObservableCollectionPanoramaHotspot;
        private JsonTypeInfo<ObservableCollection<Placeholder>>? _ObservableCollectionPlaceholder;
        private JsonTypeInfo<ObservableCollection<PlayerLink>>? _ObservableCollectionPlayerLink;
        private JsonTypeInfo<ObservableCollection<QuestionBank>>? _ObservableCollectionQuestionBank;
        private JsonTypeInfo<ObservableCollection<QuizChoice>>? _ObservableCollectionQuizChoice;
        private JsonTypeInfo<ObservableCollection<QuizQuestionObject>>? _ObservableCollectionQuizQuestionObject;
        private JsonTypeInfo<ObservableCollection<ResourceItem>>? _ObservableCollectionResourceItem;
        private JsonTypeInfo<ObservableCollection<Scene>>? _ObservableCollectionScene;
        private JsonTypeInfo<ObservableCollection<Slide>>? _ObservableCollectionSlide;
        private JsonTypeInfo<ObservableCollection<SlideLayout>>? _ObservableCollectionSlideLayout;
        private JsonTypeInfo<ObservableCollection<SlideMaster>>? _ObservableCollectionSlideMaster;
        private JsonTypeInfo<ObservableCollection<SlideObject>>? _ObservableCollectionSlideObject;
        private JsonTypeInfo<ObservableCollection<SymbolDefinition>>? _ObservableCollectionSymbolDefinition;
        private JsonTypeInfo<ObservableCollection<Trigger>>? _ObservableCollectionTrigger;
        private JsonTypeInfo<ObservableCollection<Variable>>? _ObservableCollectionVariable;
        private JsonTypeInfo<ObservableCollection<CommentReply>>? _ObservableCollectionCommentReply;
        private JsonTypeInfo<ObservableCollection<ReviewComment>>? _ObservableCollectionReviewComment;
        private JsonTypeInfo<ObservableCollection<global::System.String>>? _ObservableCollectionString;
        // Array form of string. It reads into an array sized to the JSON array, with any null
        // elements kept as null.
        private JsonTypeInfo<String[]>? _StringArray;
        // DateTime is written as an ISO 8601 string that reflects its Kind. A UTC value ends in Z,
        // a local value carries its offset, and an unspecified value carries neither.
        private JsonTypeInfo<global::System.DateTime>? _DateTime;
        // Values of int and int? must be JSON integers inside the Int32 range, or the read fails.
        // A null int? member is left out on write.
        private JsonTypeInfo<int>? _Int32;
        private JsonTypeInfo<int?>? _NullableInt32;
        // long accepts integers inside the Int64 range. Values past that range fail on read rather
        // than wrapping around.
        private JsonTypeInfo<long>? _Int64;
        // A null string member is dropped on write, and any non-null string is written as given.
        // On read, a JSON null assigns null to a string member that is present.
        private JsonTypeInfo<string>? _String;

        // Combines Instance, Public and NonPublic. A reflection lookup with these flags finds
        // instance members of any accessibility declared on the type, plus inherited public and
        // protected ones, but no static members. DeclaredOnly is absent, so inherited private
        // members are not included.
        private const global::System.Reflection.BindingFlags InstanceMemberBindingFlags =
            global::System.Reflection.BindingFlags.Instance |
            global::System.Reflection.BindingFlags.Public |
            global::System.Reflection.BindingFlags.NonPublic;

    }
}
#pragma warning restore
