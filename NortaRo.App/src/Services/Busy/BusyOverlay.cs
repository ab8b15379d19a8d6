using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using NortaRo.App.Views;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.Services.Busy;

/// <summary>
/// The progress card itself: a centred card with a <see cref="BusyIndicator" />, a
/// stage label, optional percentage and detail lines, and a Cancel button.
/// Drawn by <see cref="BusyOverlayHost" /> as an <see cref="System.Windows.Documents.Adorner" />
/// over the whole window content.
/// </summary>
public sealed class BusyOverlay : Grid
{
    // A fixed translucent dark scrim over the whole window.
    private static readonly Brush Backdrop = Freeze(new SolidColorBrush(Color.FromArgb(0x70, 0x0B, 0x10, 0x18)));

    private readonly Border _card;
    private readonly Rectangle _dim;

    public BusyOverlay(BusyState state)
    {
        DataContext = state;
        // A transparent background, unlike a null one, makes the whole grid hit-testable, so
        // clicks anywhere over the content land on the veil instead of the controls beneath it.
        Background = Brushes.Transparent;
        // Focusable lets the overlay itself take focus when the card has no Cancel button, keeping
        // focus off the content underneath.
        Focusable = true;
        FocusVisualStyle = null;
        // Cycling tab and arrow navigation keeps focus moving inside the overlay instead of
        // leaving it for the window content.
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
        KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Cycle);
        Cursor = Cursors.Wait;

        // The scrim and the card fade in together when the card is shown.
        Rectangle dim = new() { Fill = Backdrop, Opacity = 0 };
        _dim = dim;
        Children.Add(_dim);

        Indicator = new BusyIndicator
        {
            Width = 88.0,
            Height = 88.0,
            Margin = new Thickness(0, 0, 0, 14),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Indicator.SetResourceReference(BusyIndicator.ArcBrushProperty, "AccentBrush");
        Indicator.SetResourceReference(BusyIndicator.TrackBrushProperty, "PaneBorderBrush");
        // The ring takes both its mode and its fraction from the state, so an indeterminate task
        // spins whatever Fraction holds.
        Indicator.SetBinding(BusyIndicator.IsIndeterminateProperty, nameof(BusyState.IsIndeterminate));
        Indicator.SetBinding(BusyIndicator.ProgressProperty, nameof(BusyState.Fraction));

        TextBlock label = new()
        {
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        label.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
        label.SetBinding(TextBlock.TextProperty, nameof(BusyState.Label));
        LabelText = label;

        // Shown only while there is a percentage to show.
        TextBlock percent = new()
        {
            FontSize = 13,
            Margin = new Thickness(0, 4, 0, 0),
            TextAlignment = TextAlignment.Center
        };
        percent.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        percent.SetBinding(TextBlock.TextProperty, nameof(BusyState.PercentText));
        // An empty or null PercentText collapses the line so it leaves no gap in the card.
        percent.SetBinding(VisibilityProperty, new Binding(nameof(BusyState.PercentText))
        {
            Converter = NonEmptyToVisibility.Instance
        });

        TextBlock detail = new()
        {
            FontSize = 12,
            Margin = new Thickness(0, 4, 0, 0),
            TextAlignment = TextAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 340.0
        };
        detail.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        detail.SetBinding(TextBlock.TextProperty, nameof(BusyState.Detail));
        detail.SetBinding(VisibilityProperty, new Binding(nameof(BusyState.Detail))
        {
            Converter = NonEmptyToVisibility.Instance
        });

        // A cancel icon beside the caption; the caption changes once cancellation is under way.
        Image cancelIcon = new() { Width = 16.0, Height = 16.0, Margin = new Thickness(0, 0, 6, 0) };
        cancelIcon.SetResourceReference(Image.SourceProperty, "Icon.Cancel");
        TextBlock cancelCaption = new() { Text = "Cancel", VerticalAlignment = VerticalAlignment.Center };
        // The binding replaces the literal "Cancel" text as soon as it resolves; the literal only
        // shows until then.
        cancelCaption.SetBinding(TextBlock.TextProperty, new Binding(nameof(BusyState.IsCancelling))
        {
            Converter = CancelCaption.Instance
        });
        Button cancel = new()
        {
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { cancelIcon, cancelCaption }
            },
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 16, 0, 0),
            MinWidth = 96.0,
            Padding = new Thickness(12, 4, 12, 4),
            ToolTip = "Stop this operation (Esc)"
        };
        cancel.SetBinding(ButtonBase.CommandProperty, nameof(BusyState.CancelCommand));
        cancel.SetBinding(VisibilityProperty, new Binding(nameof(BusyState.CanCancel))
        {
            Converter = new BooleanToVisibilityConverter()
        });
        AutomationProperties.SetName(cancel, "Cancel");
        CancelButton = cancel;

        Border card = new()
        {
            MinWidth = 280.0,
            MaxWidth = 420.0,
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(32, 26, 32, 22),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 28.0,
                ShadowDepth = 6.0,
                Opacity = 0.35,
                Color = Colors.Black
            },
            Child = new StackPanel { Children = { Indicator, label, percent, detail, cancel } },
            Opacity = 0,
            Visibility = Visibility.Hidden
        };
        _card = card;
        _card.SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");
        _card.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");
        // A polite live setting lets screen readers announce stage changes without cutting off
        // what they are reading.
        AutomationProperties.SetLiveSetting(label, AutomationLiveSetting.Polite);
        Children.Add(_card);

        state.PropertyChanged += OnStateChanged;
        // Unsubscribing on Unloaded keeps a longer-lived state from holding a removed overlay
        // alive through its event.
        Unloaded += (_, _) => state.PropertyChanged -= OnStateChanged;
        // When the state is already visible at construction, the card shows at once without a
        // fade, since no change event will follow.
        if (state.IsVisible)
        {
            ShowCard(animate: false);
        }
    }

    public BusyIndicator Indicator { get; }

    public TextBlock LabelText { get; }

    public Button CancelButton { get; }

    public bool IsCardShown => _card.Visibility == Visibility.Visible;

    private BusyState State => (BusyState)DataContext;

    private void OnStateChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(BusyState.IsVisible))
        {
            return;
        }

        if (State.IsVisible)
        {
            ShowCard(animate: true);
            return;
        }

        HideCard();
    }

    private void ShowCard(bool animate)
    {
        _card.Visibility = Visibility.Visible;
        Indicator.IsActive = true;
        // The fade only runs once the overlay is loaded; before that the opacities are set
        // directly.
        if (animate && IsLoaded)
        {
            DoubleAnimation fade = new(0, 1, new Duration(TimeSpan.FromMilliseconds(160)));
            fade.Freeze();
            _card.BeginAnimation(OpacityProperty, fade);
            _dim.BeginAnimation(OpacityProperty, fade);
        }
        else
        {
            // Clearing the animation first is needed because an animated value overrides a local
            // one, so setting Opacity alone would leave a finished or running fade in control.
            _card.BeginAnimation(OpacityProperty, null);
            _card.Opacity = 1;
            _dim.BeginAnimation(OpacityProperty, null);
            _dim.Opacity = 1;
        }

        // With Cancel available, focus goes to the button so Enter or Space presses it straight
        // away; otherwise the overlay keeps focus.
        if (State.CanCancel)
        {
            CancelButton.Focus();
            return;
        }

        Focus();
    }

    private void HideCard()
    {
        // Clearing animations before zeroing opacity stops a fade still running from showing the
        // card again after it is hidden.
        _card.BeginAnimation(OpacityProperty, null);
        _card.Opacity = 0;
        _dim.BeginAnimation(OpacityProperty, null);
        _dim.Opacity = 0;
        _card.Visibility = Visibility.Hidden;
        Indicator.IsActive = false;
    }

    private static Brush Freeze(Brush brush)
    {
        brush.Freeze();
        return brush;
    }

    private sealed class NonEmptyToVisibility : IValueConverter
    {
        public static readonly NonEmptyToVisibility Instance = new();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string text && text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// The Cancel button's caption: "Cancel", or "Cancelling…" once cancellation is under way.
    /// </summary>
    private sealed class CancelCaption : IValueConverter
    {
        public static readonly CancelCaption Instance = new();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? "Cancelling…" : "Cancel";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}

/// <summary>
/// Puts <see cref="BusyOverlay" /> in the adorner layer of the window's content so
/// it is drawn over the whole content.
/// </summary>
public static class BusyOverlayHost
{
    /// <summary>
    /// The window to veil: <paramref name="owner" /> when it is shown, otherwise the
    /// active visible window that is not a preview, otherwise the main window when
    /// it is visible. Returns null off the UI thread or when none qualifies.
    /// </summary>
    public static Window ResolveOwner(Window owner)
    {
        // A given owner is used only while shown; a hidden owner falls through to the lookup
        // below.
        if (owner is { IsVisible: true })
        {
            return owner;
        }

        Application app = Application.Current;
        // Window enumeration touches UI objects, so off the UI thread the method gives up and
        // returns null instead of throwing.
        if (app is null || !app.Dispatcher.CheckAccess())
        {
            return null;
        }

        // Preview windows are skipped so the veil covers the authoring window, not a preview on
        // top of it.
        Window shell = app.Windows.OfType<Window>().FirstOrDefault(w =>
            w.IsActive && w.IsVisible && w is not PreviewWindow);
        if (shell is null && app.MainWindow is { IsVisible: true } main)
        {
            shell = main;
        }

        return shell;
    }

    /// <summary>
    /// Veils the content of the resolved owner, bound to <paramref name="state" />,
    /// and keeps input from reaching the content. Dispose removes the veil and gives
    /// focus back to whatever held it before.
    /// Returns null when there is no visible content or adorner layer to sit on.
    /// </summary>
    public static IDisposable Attach(Window owner, BusyState state)
    {
        Window host = ResolveOwner(owner);
        // The veil is skipped when neither the content nor the window is visible, since an adorner
        // there would never be seen.
        if (host?.Content is not UIElement content || !content.IsVisible && !host.IsVisible)
        {
            return null;
        }

        BusyOverlay overlay = new(state);
        // The overlay is built before the layer lookup, so when there is no adorner layer it is
        // simply dropped.
        AdornerLayer layer = AdornerLayer.GetAdornerLayer(content);
        if (layer is null)
        {
            return null;
        }

        OverlayAdorner adorner = new(content, overlay);
        layer.Add(adorner);
        return new Cover(host, layer, adorner, overlay, state);
    }

    /// <summary>
    /// The veil currently on the window's content, or null.
    /// </summary>
    public static BusyOverlay Find(Window window)
    {
        // Only the first OverlayAdorner on the content is returned, even if more than one is
        // attached.
        return window.Content is not UIElement content
               || AdornerLayer.GetAdornerLayer(content)?.GetAdorners(content) is not { } adorners
            ? null
            : adorners.OfType<OverlayAdorner>().FirstOrDefault()?.Overlay;
    }

    /// <summary>
    /// The host's hold on the window: blocks keyboard input outside the card,
    /// cancels on Esc, and takes the veil down and hands focus back on Dispose.
    /// </summary>
    private sealed class Cover : IDisposable
    {
        private readonly Window _window;
        private readonly AdornerLayer _layer;
        private readonly OverlayAdorner _adorner;
        private readonly BusyOverlay _overlay;
        private readonly BusyState _state;
        private readonly IInputElement _focusBefore;

        public Cover(
            Window window,
            AdornerLayer layer,
            OverlayAdorner adorner,
            BusyOverlay overlay,
            BusyState state)
        {
            _window = window;
            _layer = layer;
            _adorner = adorner;
            _overlay = overlay;
            _state = state;
            // Focus is recorded before the overlay takes it, so Dispose can give it back.
            _focusBefore = Keyboard.FocusedElement;

            // Preview events on the window run before any control in it sees the key, so blocking
            // here covers the whole content.
            window.PreviewKeyDown += OnPreviewKeyDown;
            window.PreviewTextInput += OnPreviewTextInput;
            overlay.Focus();
        }

        /// <summary>
        /// Whether <paramref name="source" /> is the overlay or lies within it.
        /// </summary>
        private bool Inside(object source) => source is DependencyObject d
            && (ReferenceEquals(d, _overlay) || IsDescendant(d));

        private bool IsDescendant(DependencyObject d)
        {
            // Both trees are walked because focusable parts of the card may be reached only
            // through logical parents, such as content not in the visual tree.
            for (DependencyObject current = d; current is not null;
                 current = current is Visual or System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(current)
                : System.Windows.LogicalTreeHelper.GetParent(current))
            {
                if (ReferenceEquals(current, _overlay))
                {
                    return true;
                }
            }

            return false;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Esc cancels wherever focus is.
                if (_state.CancelCommand.CanExecute(null))
                {
                    _state.CancelCommand.Execute(null);
                }

                e.Handled = true;
                return;
            }

            // Inside the card only Tab, Enter and Space get through, so focus can move
            // between the card's controls and press Cancel.
            if (!_state.IsVisible || !Inside(e.OriginalSource)
                || e.Key is not (Key.Tab or Key.Enter or Key.Space))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Text input never gets through while the veil is up.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = true;

        public void Dispose()
        {
            _window.PreviewKeyDown -= OnPreviewKeyDown;
            _window.PreviewTextInput -= OnPreviewTextInput;
            // The adorner is removed only after the handlers are detached, so no key slips through
            // between the two steps.
            _layer.Remove(_adorner);

            // Focus goes back only to an element that can still take it, and only while the window
            // is active, so an inactive window does not grab focus.
            if (_focusBefore is UIElement element && element.IsVisible && element.Focusable && _window.IsActive)
            {
                element.Focus();
            }
        }
    }

    /// <summary>
    /// Gives the veil the adorned element's bounds so it covers the whole window
    /// content.
    /// </summary>
    internal sealed class OverlayAdorner : Adorner
    {
        public OverlayAdorner(UIElement adorned, BusyOverlay overlay) : base(adorned)
        {
            Overlay = overlay;
            // Registering the overlay as both visual and logical child makes it render and receive
            // input, and lets resources and DataContext inheritance reach it.
            AddVisualChild(overlay);
            AddLogicalChild(overlay);
        }

        public BusyOverlay Overlay { get; }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => Overlay;

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { yield return Overlay; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measuring and arranging to the adorned element's render size makes the veil match
            // the content exactly, whatever constraint the layer passes.
            Size size = AdornedElement.RenderSize;
            Overlay.Measure(size);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Overlay.Arrange(new Rect(AdornedElement.RenderSize));
            return finalSize;
        }
    }
}
