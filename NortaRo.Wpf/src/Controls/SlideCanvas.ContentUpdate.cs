/*
 * Keeps the slide canvas's WPF content in step with the model, and wraps its dependency
 * properties. Property changes and model events either add one object to `_dirty` or set
 * `_structureDirty`. Then `QueueUpdate` posts a single `FlushUpdate` at `DataBind` priority.
 * `UpdateContent` subscribes again and rebuilds decorations only when the structure, slide or
 * project changed. Between slides of the same project it parks the current visual set or restores
 * one. It then rebuilds the scene nodes and reuses each cached element unless its object is dirty,
 * scrolled or resized. Every subscription captures the `_set` current when it was made, so events
 * from an older set are routed to `ParkedSlideChanged`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Холст слайда. Объектная модель сцены: WPF-потомок для каждого объекта слайда,
/// структура пересобирается по подпискам, координаты обновляют только затронутые объекты.
/// </summary>
public partial class SlideCanvas : System.Windows.Controls.Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas,
    IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    public double Zoom
    {
        get => (double)GetValue(ZoomProperty);
        set => SetValue(ZoomProperty, value);
    }

    public bool IsZoomToFit
    {
        get => (bool)GetValue(IsZoomToFitProperty);
        set => SetValue(IsZoomToFitProperty, value);
    }

    public bool DimInactiveLayers
    {
        get => (bool)GetValue(DimInactiveLayersProperty);
        set => SetValue(DimInactiveLayersProperty, value);
    }

    public bool ShowGrid
    {
        get => (bool)GetValue(ShowGridProperty);
        set => SetValue(ShowGridProperty, value);
    }

    public bool ShowRulers
    {
        get => (bool)GetValue(ShowRulersProperty);
        set => SetValue(ShowRulersProperty, value);
    }

    public bool SnapToGrid
    {
        get => (bool)GetValue(SnapToGridProperty);
        set => SetValue(SnapToGridProperty, value);
    }

    public bool SnapToObjects
    {
        get => (bool)GetValue(SnapToObjectsProperty);
        set => SetValue(SnapToObjectsProperty, value);
    }

    public double GridSize
    {
        get => (double)GetValue(GridSizeProperty);
        set => SetValue(GridSizeProperty, value);
    }

    public System.Windows.Media.Brush RulerBackground
    {
        get => (System.Windows.Media.Brush)GetValue(RulerBackgroundProperty);
        set => SetValue(RulerBackgroundProperty, value);
    }

    public System.Windows.Media.Brush AccentBrush
    {
        get => (System.Windows.Media.Brush)GetValue(AccentBrushProperty);
        set => SetValue(AccentBrushProperty, value);
    }

    /// <inheritdoc />
    public event EventHandler<Point?>? PointerPositionChanged;

    /// <inheritdoc />
    public event EventHandler<SlideObject?>? ObjectActivated;

    /// <inheritdoc />
    public IReadOnlyList<SceneNode> Nodes
    {
        // Flushes any pending update first, so callers get nodes built from the current model
        // rather than a list a queued update is about to replace.
        get { FlushUpdate(); return _nodes; }
    }

    /// <inheritdoc />
    public Size SlideSize => _slideSize;

    /// <summary>
    /// Outside responsive mode, edits always go to `Desktop`, whatever breakpoint the canvas is
    /// showing.
    /// </summary>
    private Breakpoint WriteBreakpoint
        => Slide?.Mode == SlideLayoutMode.Responsive ? Breakpoint : Breakpoint.Desktop;

    /// <summary>Активный слой, если он есть на слайде, иначе базовый.</summary>
    private Layer EffectiveActiveLayer
    {
        get
        {
            var layer = ActiveLayer;
            // An `ActiveLayer` that is not among the slide's layers is ignored in favour of the
            // base layer. This can happen when it is left over from another slide. The result is
            // null when there is no slide.
            if (layer is not null && Slide is { } slide && slide.AllLayers().Contains(layer)) return layer;
            return Slide?.BaseLayer!;
        }
    }

    /// <summary>
    /// Also true when `o` is the container itself, because `SelfAndDescendants` includes it.
    /// </summary>
    private static bool IsInside(SlideObject o, SlideObject container)
        => container.SelfAndDescendants().Contains(o);

    /// <summary>Редактируемое состояние объекта; состояние <c>Normal</c> и отсутствующее состояние
    /// означают состояние по умолчанию.</summary>
    private string? WriteStateFor(SlideObject o)
    {
        // All three conditions must hold: the object is the one being state-edited, the name is
        // not `Normal` in any letter case, and the object really has that state. Otherwise null
        // means the default state, so "normal" or an unknown name both give null.
        if (o == EditingStateObject && EditingStateName is { } state
            && !string.Equals(state, "Normal", StringComparison.OrdinalIgnoreCase)
            && o.FindState(state) is not null) return state;
        return null;
    }

    // ---------- Компоновка и перерисовка ----------

    protected override int VisualChildrenCount => 1;

    /// <summary>
    /// The canvas has exactly one visual child, `_root`, so the index is ignored.
    /// </summary>
    protected override System.Windows.Media.Visual GetVisualChild(int index) => _root;

    protected override Size MeasureOverride(Size constraint)
    {
        _root.Measure(constraint);
        // On an unbounded axis, reports what `_root` wants. On a bounded axis, takes the whole
        // constraint so the canvas fills the space it is given.
        return new Size(double.IsInfinity(constraint.Width) ? _root.DesiredSize.Width : constraint.Width,
            double.IsInfinity(constraint.Height) ? _root.DesiredSize.Height : constraint.Height);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _root.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    private void ApplyChrome()
    {
        _scroll.Background = Background;
        var brush = RulerBackground;
        _corner.Background = brush;
        _hRuler.SetColors(brush, System.Windows.Media.Brushes.Gray);
        _vRuler.SetColors(brush, System.Windows.Media.Brushes.Gray);
        bool rulers = ShowRulers;
        // Rulers take a 20-pixel first row and first column, which collapse to 0 when rulers are
        // hidden.
        _root.RowDefinitions[0].Height = new GridLength(rulers ? 20 : 0);
        _root.ColumnDefinitions[0].Width = new GridLength(rulers ? 20 : 0);
        _hRuler.Visibility = _vRuler.Visibility = _corner.Visibility
            = rulers ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnInputPropertyChanged(DependencyPropertyChangedEventArgs e, bool structural)
    {
        if (e.Property == ProjectProperty)
            WatchGuides();
        // A new `Selection` collection gets its `Changed` handler moved over and is applied once
        // at once. No content update is queued, because selection only affects overlays.
        if (e.Property == SelectionProperty)
        {
            if (_subscribedSelection != null) _subscribedSelection.Changed -= OnSelectionChanged;
            _subscribedSelection = Selection;
            if (_subscribedSelection != null) _subscribedSelection.Changed += OnSelectionChanged;
            OnSelectionChanged(this, EventArgs.Empty);
            return;
        }

        // Theme and colours depend on both slide and project, so the cached theme is dropped when
        // either changes.
        if (e.Property == SlideProperty || e.Property == ProjectProperty)
            _themeCache = null;
        // A slide change does not set `_structureDirty`. `UpdateContent` spots the new slide by
        // comparing it with `_subscribedSlide`, and that is what allows parking.
        if (e.Property == SlideProperty)
        {
            // На другом слайде нельзя продолжать ни правку текста, ни начатый жест.
            CommitTextEdit();
            CancelGestureSilently();
        }
        else if (e.Property != ActiveLayerProperty && e.Property != DimInactiveLayersProperty
            && e.Property != DimOutsideEditedStateProperty)
        {
            // Active-layer and dimming changes only need the queued re-layout, so they keep the
            // current set and the parked slides.
            if (structural) { _structureDirty = true; DropParkedSlides(); }
        }

        // Смена редактируемого или просматриваемого состояния перерисовывает только затронутые объекты.
        if (e.Property == EditingStateObjectProperty || e.Property == EditingStateNameProperty
            || e.Property == PreviewStateObjectProperty || e.Property == PreviewStateNameProperty)
        {
            // For the object properties, `OldValue` is the previously affected object, so it is
            // redrawn without its state. For the name properties `OldValue` is a string and is
            // skipped.
            if (PreviewStateObject is { } preview) _dirty.Add(preview);
            if (e.OldValue is SlideObject oldState) _dirty.Add(oldState);
            if (EditingStateObject is { } state) _dirty.Add(state);
        }

        QueueUpdate();
    }

    private void OnSelectionChanged(object? sender, EventArgs e)
    {
        UpdateRulerSelection();
        _overlay.InvalidateVisual();
        UpdateChoiceOutline();
        UpdateMarkerLabel();
        TablePenSelectionChanged();
    }

    // ---------- Перерисовка ----------

    private void QueueUpdate()
    {
        // Many changes raised before the dispatcher runs collapse into one `FlushUpdate`.
        if (_updateQueued) return;
        _updateQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(FlushUpdate));
    }

    /// <summary>Выполняет запланированное обновление сразу.</summary>
    public void FlushUpdate()
    {
        // The flag is cleared before the update, so changes raised while updating queue another
        // pass instead of being lost.
        _updateQueued = false;
        // Only `InvalidOperationException` and `ArgumentException` are swallowed. Any other
        // exception still propagates.
        try { UpdateContent(); }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
        { /* некорректные данные не валят холст */ }
    }

    /// <summary>Внеплановая полная пересборка холста.</summary>
    public void Refresh()
    {
        DropParkedSlides();
        _structureDirty = true;
        QueueUpdate();
    }

    private void Unsubscribe()
    {
        // Each stored delegate removes exactly the wrapper handler that `On` or `OnCollection`
        // attached.
        foreach (var u in _unsubscribe) u();
        _unsubscribe.Clear();
        _subscribedSlide = null;
        _subscribedProject = null;
    }

    /// <summary>
    /// These subscriptions only record which slide and project they cover. `UpdateContent` compares
    /// those references to decide whether it must subscribe again.
    /// </summary>
    private void Subscribe(Project project, Slide slide)
    {
        _subscribedProject = project;
        _subscribedSlide = slide;
        On(project, (_, e) =>
        {
            // Only the slide dimensions of the project trigger a rebuild. Other project property
            // changes are ignored here.
            if (e.PropertyName is nameof(Project.SlideWidth) or nameof(Project.SlideHeight)) Structure();
        });
        On(project.Theme, (_, _) => Structure());
        On(project.Theme.Colors, (_, _) => Structure());
        // Декорации макета слайда и его мастера.
        if (project.FindLayout(slide.LayoutId) is { } decorLayout)
        {
            OnCollection(decorLayout.Decorations, (_, _) => Structure());
            if (project.FindMasterOf(decorLayout) is { } masterOfLayout)
                OnCollection(masterOfLayout.Decorations, (_, _) => Structure());
        }
        On(project.Responsive, (_, _) => Structure());
        OnCollection(project.Assets, (_, _) => Structure());
        On(slide, (_, _) => Structure());
        OnCollection(slide.Layers, (_, _) => Structure());
        // Layers and objects are reached only as they exist now. A later addition raises a
        // collection change, which calls `Structure`, and the next update subscribes again with a
        // new set.
        foreach (var layer in slide.AllLayers())
        {
            On(layer, (_, e) =>
            {
                // Only properties that change which layers appear, or what they look like, trigger
                // a rebuild.
                if (e.PropertyName is nameof(Layer.EditorVisible) or nameof(Layer.ShowWhileEditing)
                    or nameof(Layer.Name) or nameof(Layer.IsBase) or nameof(Layer.Background))
                    Structure();
            });
            OnCollection(layer.Objects, (_, _) => { Structure(); });
            foreach (var o in layer.AllObjects())
                SubscribeObject(o);
        }
    }

    private void SubscribeObject(SlideObject o)
    {
        // One shared handler redraws just this object when its overrides, effects, state props,
        // hotspots or choices change.
        PropertyChangedEventHandler apply = (_, _) => MarkDirty(o);
        On(o, (_, e) =>
        {
            // Overrides are tracked before the event is filtered, so visibility changes are
            // tracked as well.
            OverrideTracker.Track(o, e.PropertyName);
            // Hiding or showing an object adds or removes a scene node, so it needs a full rebuild
            // rather than a redraw.
            if (e.PropertyName is nameof(SlideObject.EditorHidden) or nameof(SlideObject.Hidden))
            {
                Structure();
                return;
            }

            MarkDirty(o);
        });
        On(o.Overrides.Tablet, apply);
        On(o.Overrides.Mobile, apply);
        On(o.Effects, apply);
        OnCollection(o.States, (_, _) => Structure());
        foreach (var state in o.States)
        {
            On(state, (_, e) =>
            {
                // Replacing a state's `Effects` object needs a rebuild, because the old instance
                // is the one subscribed below.
                if (e.PropertyName == nameof(ObjectState.Effects)) Structure();
                else MarkDirty(o);
            });
            On(state.Props, apply);
            if (state.Effects is { } effects) On(effects, apply);
        }

        if (o is ContainerObject container)
            OnCollection(container.Children, (_, _) => Structure());
        if (o is Model3DObject model)
        {
            OnCollection(model.Hotspots, (_, _) => Structure());
            foreach (var h in model.Hotspots)
                On(h, apply);
        }
        if (o is QuizQuestionObject question)
        {
            OnCollection(question.Choices, (_, _) => Structure());
            foreach (var c in question.Choices)
            {
                On(c, apply);
                OnCollection(c.States, (_, _) => Structure());
                foreach (var s in c.States)
                    On(s, apply);
            }
            if (question.Spec is { } q) SubscribeQuestionParts(question, q, apply);
        }
    }


    private void On(INotifyPropertyChanged source, PropertyChangedEventHandler h)
    {
        // The handler captures the set that is current now. It runs only while that set is still
        // current, and otherwise reports the event to `ParkedSlideChanged` for the set it belonged
        // to.
        var set = _set;
        PropertyChangedEventHandler w = (s, e) =>
        {
            if (ReferenceEquals(set, _set)) h(s, e);
            else ParkedSlideChanged(set);
        };
        source.PropertyChanged += w;
        _unsubscribe.Add(() => source.PropertyChanged -= w);
    }

    private void OnCollection(System.Collections.Specialized.INotifyCollectionChanged source,
        System.Collections.Specialized.NotifyCollectionChangedEventHandler h)
    {
        var set = _set;
        System.Collections.Specialized.NotifyCollectionChangedEventHandler w = (s, e) =>
        {
            if (ReferenceEquals(set, _set)) h(s, e);
            else ParkedSlideChanged(set);
        };
        source.CollectionChanged += w;
        _unsubscribe.Add(() => source.CollectionChanged -= w);
    }

    /// <summary>
    /// Also drops the cached theme, because theme, colour and asset changes all arrive through this
    /// path.
    /// </summary>
    private void Structure() { _themeCache = null; _structureDirty = true; QueueUpdate(); }

    private void MarkDirty(SlideObject o)
    {
        _dirty.Add(o);
        QueueUpdate();
    }

    private RenderContext CreateRenderContext(Project p) => new()
    {
        Project = p,
        AssetPath = AssetPathResolver,
        Breakpoint = Breakpoint,
        ResponsiveWidth = double.IsNaN(ResponsiveWidth) ? null : ResponsiveWidth,
        ResponsiveHeight = double.IsNaN(ResponsiveHeight) ? null : ResponsiveHeight,
        ShowContainerOutlines = false,
        Theme = EffectiveTheme,
        TextView = TextView
    };

    private void UpdateContent()
    {
        var p = Project;
        var slide = Slide;
        // Without a project or slide, everything is reset to an empty set and an empty scene, and
        // nothing stays subscribed as current.
        if (p is null || slide is null)
        {
            DiscardCurrent();
            DropParkedSlides();
            UseSet(new SlideVisuals());
            _nodes = Array.Empty<SceneNode>();
            _nodeMap.Clear();
            _dirty.Clear();
            _structureDirty = false;
            UpdateSurface();
            return;
        }

        // Припаркованный набор восстанавливают только при том же проекте.
        if (_structureDirty || !ReferenceEquals(_subscribedSlide, slide) || !ReferenceEquals(_subscribedProject, p))
        {
            // Parked sets belong to one project, so they are dropped as soon as the project
            // changes.
            if (!ReferenceEquals(_subscribedProject, p)) DropParkedSlides();
            bool restored = false;
            // Switching slides within the same project parks a clean current set, or discards it,
            // and then tries to restore a parked set for the new slide. A structural change on the
            // same slide, or a project change, always discards.
            if (!ReferenceEquals(_subscribedSlide, slide) && ReferenceEquals(_subscribedProject, p))
            {
                if (!_structureDirty && CanParkCurrent()) Park();
                else DiscardCurrent();
                var current = _set;
                restored = TryRestore(slide, p);
                // Once a parked set has been restored, the set that was current before it is
                // released.
                if (restored) ReleaseSet(current);
            }
            else DiscardCurrent();
            if (!restored)
            {
                // Building fresh means a new `SlideVisuals`, then new subscriptions that capture
                // it, then new decorations.
                ReleaseSet(_set);
                UseSet(new SlideVisuals());
                CountBuild();
                Subscribe(p, slide);
                RebuildDecorations(p, slide);
            }
            _structureDirty = false;
        }

        var active = EffectiveActiveLayer;
        var stateObj = EditingStateObject;
        var stateName = EditingStateName;
        var previewObj = PreviewStateObject;
        var previewName = PreviewStateName;
        // Dimming outside the edited state only applies while some object is being state-edited.
        bool dimOthers = DimOutsideEditedState && stateObj is not null;
        // The filter keeps the active layer and base layers marked `EditorVisible`. It keeps other
        // layers only if `ShowWhileEditing` is set and a non-base layer is active. For state, a
        // previewed state wins when it is `Normal` or exists, so a missing "Hover" falls through.
        // Next comes the edited object's state, passed even if absent. Otherwise the initial state
        // is used.
        _nodes = SlideScene.Build(slide, new SlideScene.Options
        {
            Project = p,
            Breakpoint = Breakpoint,
            ResponsiveWidth = double.IsNaN(ResponsiveWidth) ? null : ResponsiveWidth,
            ResponsiveHeight = double.IsNaN(ResponsiveHeight) ? null : ResponsiveHeight,
            Measurer = new WpfContentMeasurer(EffectiveTheme),
            LayerFilter = l => l == active || (l.IsBase ? l.EditorVisible : l.ShowWhileEditing && active is { IsBase: false }),
            StateFor = o => o == previewObj && previewName is { } previewState
                && (string.Equals(previewState, "Normal", StringComparison.OrdinalIgnoreCase) || o.FindState(previewState) is not null)
                ? (string.Equals(previewState, "Normal", StringComparison.OrdinalIgnoreCase) ? null : previewState)
                : o == stateObj && stateName is not null
                    ? (string.Equals(stateName, "Normal", StringComparison.OrdinalIgnoreCase) ? null : stateName)
                    : SlideScene.InitialStateOf(o)
        }, out var size);
        // When any shown node sits on a non-base layer that is not active, the active layer's
        // nodes move to the end so they draw on top. The relative order within each group is kept.
        if (_nodes.Any(n => n.Layer != active && !n.Layer.IsBase))
            _nodes = [.. _nodes.Where(n => n.Layer != active), .. _nodes.Where(n => n.Layer == active)];
        _slideSize = size;

        _nodeMap.Clear();
        // If an object appears in several nodes, the map keeps the last one.
        foreach (var n in _nodes) _nodeMap[n.Object] = n;

        // The text editor is left alone while a commit or an undo is in progress, since those can
        // briefly remove the object from the scene.
        if (_textEditObject is { } editedObject && !_nodeMap.ContainsKey(editedObject) && !_committing
            && Undo is not { IsApplying: true })
        {
            // Редактируемого объекта больше нет в сцене: если он ещё на слайде, правку фиксируют,
            // иначе редактор закрывают.
            if (slide.AllObjects().Contains(editedObject)) CommitTextEdit();
            else CloseTextEditor();
        }

        var renderContext = CreateRenderContext(p);

        // The extra slot holds the active layer's backdrop.
        var order = new List<FrameworkElement>(_nodes.Count + _decorations.Count + 1);
        order.AddRange(_decorations);
        // Фон активного слоя встаёт перед первым объектом этого слоя.
        var backdrop = LayerBackgroundVisual(active, p, size);
        foreach (var node in _nodes)
        {
            var o = node.Object;
            // The backdrop goes just before the first active-layer node. If that layer has no
            // nodes, it is appended at the end after the loop.
            if (backdrop is not null && node.Layer == active)
            {
                order.Add(backdrop);
                backdrop = null;
            }
            var rect = node.Rect;
            var nodeSize = rect.Size;
            // An element is rebuilt when missing, dirty or scrolled. Shapes, markers, checkboxes
            // and radio buttons are also rebuilt when their size changes. For example, a shape
            // resized from 100×50 to 120×50 is recreated, while a text box is only reframed by
            // `ApplyFrame`.
            bool needNew = !_elements.TryGetValue(o, out var element);
            if (!needNew)
                needNew = _dirty.Contains(o) || ScrollChanged(o, node);
            if (!needNew)
                needNew = _elementSizes.TryGetValue(o, out var built) && built != nodeSize &&
                          o is ShapeObject or MarkerObject or CheckboxObject or RadioButtonObject;
            if (needNew)
            {
                element = SlideRenderer.CreateVisual(o, node.Props, rect.Width, rect.Height, renderContext, stateName: node.State, parent: node.Parent, scroll: node.Scroll);
                _elements[o] = element;
                _scrollSeen[o] = node.Scroll;
            }

            // The size is recorded on every pass, so the next pass compares against the size of
            // this one.
            _elementSizes[o] = nodeSize;

            if (element is not null)
            {
                SlideRenderer.ApplyFrame(element, rect, node.Props, o, true, EffectiveTheme, node.State);
                SlideRenderer.ApplyClip(element, node);
                // The dimming factors multiply, so an inactive-layer object outside the edited
                // state ends at 0.45 × 0.3 = 0.135 opacity.
                if (node.Layer != active && DimInactiveLayers) element.Opacity *= 0.45;
                // The edited object, its descendants and objects whose `StateOf` points to it stay
                // undimmed.
                if (dimOthers && o != stateObj && !IsInside(o, stateObj!)
                    && (o.StateOf is not { } membership || membership.ObjectId != stateObj!.Id)) element.Opacity *= 0.3;
                if (o == _textEditObject) HideEditedText(element);
                order.Add(element);

                // The previous reflection rectangle is passed in for reuse. An object with no
                // reflection loses its cached one.
                if (SlideRenderer.ReflectionFor(element, o, node.Rect, _reflections.GetValueOrDefault(o), node.State)
                    is System.Windows.Shapes.Rectangle reflection)
                {
                    _reflections[o] = reflection;
                    order.Add(reflection);
                }
                else _reflections.Remove(o);
            }
        }

        // Dirty marks are consumed only after every node has been checked against them.
        _dirty.Clear();
        if (backdrop is not null) order.Add(backdrop);

        // Элементы объектов, которых больше нет в сцене.
        var stale = _elements.Keys.Where(k => !_nodeMap.ContainsKey(k)).ToList();
        // Objects no longer in the scene lose their element, reflection and recorded size, so the
        // caches only hold current objects.
        foreach (var s in stale) { _elements.Remove(s); _reflections.Remove(s); _elementSizes.Remove(s); }

        // Дочерние элементы слоя заменяют, только если их состав или порядок изменился.
        if (!SameChildren(order))
        {
            // Clearing and refilling happens only when the order differs, so an update that just
            // moves elements does not churn the visual tree.
            var children = _set.Layer.Children;
            children.Clear();
            foreach (var c in order) children.Add(c);
        }

        // A preview background that cannot become a brush falls back to the slide's own
        // background.
        _content.Background = PreviewBackground is { } background
            ? WpfColors.ToBrush(background, EffectiveTheme) ?? SlideRenderer.BackgroundBrush(slide, p, EffectiveTheme, AssetPathResolver)
            : SlideRenderer.BackgroundBrush(slide, p, EffectiveTheme, AssetPathResolver);
        _content.Width = size.Width;
        _content.Height = size.Height;
        // Выбор снимают только с объектов, которых нет ни в сцене, ни на слайде.
        Selection?.Prune(o => _nodeMap.ContainsKey(o) || slide.AllObjects().Contains(o));
        UpdateSurface();
        UpdateRulerSelection();
        _overlay.InvalidateVisual();
        if (_textEditObject is not null) PositionTextEditor();
        // Runs at `Loaded` priority, after layout has placed the new elements.
        if (IsMiniToolbarVisible) Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(PositionMiniToolbar));
        UpdateChoiceOutline();
        UpdateMarkerLabel();
        if (IsTimelinePlayback) RefreshPlaybackAfterUpdate();
    }
}
