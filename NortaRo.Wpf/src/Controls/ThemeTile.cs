/*
 * Paints a small preview card for one theme: a diagonal background-to-surface gradient, a bold
 * "Aa" in the theme's major font, a smaller "Aa" in its minor font, a strip of six accent colours
 * and, optionally, the theme name. The static Draw does all the painting from explicit arguments,
 * resolving colours through ThemeResolver, so it can target any DrawingContext. The element itself
 * holds the inputs as dependency properties that re-render on change and passes them, its actual
 * size and its DPI scale to Draw. All positions and sizes are fractions of the target rect, so the
 * layout scales with the tile.
 */
using System;
using System.Globalization;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Theming;

namespace NortaRo.Wpf.Controls
{
    /// <summary>
    /// Draws one theme variant as a small swatch: page background gradient,
    /// heading font sample, six-accent strip. Renders the scheme and variant
    /// set on the tile.
    /// </summary>
    public sealed class ThemeTile : FrameworkElement
    {
        /// <summary>
        /// All six properties are registered AffectsRender, so changing any of them makes WPF call
        /// OnRender again.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register(nameof(Theme), typeof(CourseTheme), typeof(ThemeTile),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SchemeProperty =
            DependencyProperty.Register(nameof(Scheme), typeof(ThemeScheme), typeof(ThemeTile),
                new FrameworkPropertyMetadata(ThemeScheme.Light,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty VariantIdProperty =
            DependencyProperty.Register(nameof(VariantId), typeof(string), typeof(ThemeTile),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsCurrentProperty =
            DependencyProperty.Register(nameof(IsCurrent), typeof(bool), typeof(ThemeTile),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowNameProperty =
            DependencyProperty.Register(nameof(ShowName), typeof(bool), typeof(ThemeTile),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(double), typeof(ThemeTile),
                new FrameworkPropertyMetadata(4.0,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        static ThemeTile()
        {
            // Default size 104 × 60, used unless the caller sets Width or Height.
            WidthProperty.OverrideMetadata(typeof(ThemeTile),
                new FrameworkPropertyMetadata(104.0));
            HeightProperty.OverrideMetadata(typeof(ThemeTile),
                new FrameworkPropertyMetadata(60.0));
        }

        public CourseTheme? Theme
        {
            get => (CourseTheme?)GetValue(ThemeProperty);
            set => SetValue(ThemeProperty, value);
        }

        public ThemeScheme Scheme
        {
            get => (ThemeScheme)GetValue(SchemeProperty);
            set => SetValue(SchemeProperty, value);
        }

        public string? VariantId
        {
            get => (string?)GetValue(VariantIdProperty);
            set => SetValue(VariantIdProperty, value);
        }

        public bool IsCurrent
        {
            get => (bool)GetValue(IsCurrentProperty);
            set => SetValue(IsCurrentProperty, value);
        }

        public bool ShowName
        {
            get => (bool)GetValue(ShowNameProperty);
            set => SetValue(ShowNameProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Converts the core Rgba type to a WPF Color, with alpha first.
        /// </summary>
        static Color C(Rgba c) => Color.FromArgb(c.A, c.R, c.G, c.B);

        /// <summary>
        /// Draws a theme tile into any DrawingContext.
        /// </summary>
        public static void Draw(DrawingContext dc, CourseTheme theme, ThemeScheme scheme, string? variantId,
            Rect rect, bool current, bool showName, double radius, double dpi = 1.0)
        {
            var resolver = new ThemeResolver(theme, scheme, variantId);
            // Any role the resolver cannot supply falls back to opaque mid-gray (128, 128, 128),
            // so a partial theme still draws.
            Rgba R(string n) => resolver.Role(n) ?? new Rgba(128, 128, 128, 255);

            Rgba bg = R("background"), surface = R("surface");
            Rgba text = R("text"), muted = R("muted");

            // The gradient runs at 45 degrees from background to surface.
            var bgBrush = new LinearGradientBrush(C(bg), C(surface), 45);
            bgBrush.Freeze();

            // The current tile gets a 2.5 px blue border; every other tile gets a 1 px translucent
            // gray one.
            Pen border = current
                ? new Pen(new SolidColorBrush(Color.FromRgb(37, 99, 235)), 2.5)
                : new Pen(new SolidColorBrush(Color.FromArgb(90, 128, 128, 128)), 1.0);
            Rect card = rect;
            // Shrinking the card by half the pen width keeps the whole stroke inside rect.
            // Example: 2.5 px on 104 × 60 gives a 101.5 × 57.5 card at (1.25, 1.25).
            card.Inflate(-border.Thickness / 2, -border.Thickness / 2);
            dc.DrawRoundedRectangle(bgBrush, border, card, radius, radius);

            // Type specimen: Major font sample over the page background.
            var textBrush = new SolidColorBrush(C(text));
            var heading = new Typeface(new FontFamily(theme.Fonts.Major.Latin), FontStyles.Normal,
                FontWeights.Bold, FontStretches.Normal);
            double h = rect.Height;
            // Text sizes are fractions of height: at h = 60 the heading is 27.6 without the name
            // and 20.4 with it.
            var aa = new FormattedText("Aa", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                heading, h * (showName ? 0.34 : 0.46), textBrush, dpi);
            dc.DrawText(aa, new Point(rect.X + rect.Width * 0.09, rect.Y + h * 0.05));

            // Minor font sample beside it, in the muted colour.
            var minor = new FormattedText("Aa", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily(theme.Fonts.Minor.Latin), FontStyles.Normal,
                    FontWeights.Normal, FontStretches.Normal),
                h * (showName ? 0.20 : 0.26), new SolidColorBrush(C(muted)), dpi);
            // The minor sample sits 5% of the width past the end of the heading sample and starts
            // lower, so the two read side by side.
            dc.DrawText(minor, new Point(rect.X + rect.Width * 0.09 + aa.Width + rect.Width * 0.05,
                rect.Y + h * (showName ? 0.14 : 0.20)));

            // The six accents, evenly spaced baseline strip.
            double step = rect.Width * 0.82 / 6, baseline = rect.Y + h * (showName ? 0.52 : 0.66);
            for (int i = 0; i < 6; i++)
                dc.DrawRoundedRectangle(new SolidColorBrush(C(R("accent" + (i + 1)))), null,
                    new Rect(rect.X + rect.Width * 0.09 + i * step, baseline,
                        step - 3, h * (showName ? 0.16 : 0.20)),
                    1.5, 1.5);

            // Optional theme name underneath.
            if (showName)
            {
                // Size is 13% of the height but never under 9 (h = 60 gives 9). It is trimmed to
                // one line with an ellipsis within the strip's width and placed at 77% of the
                // height.
                var name = new FormattedText(theme.Name, CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight, new Typeface("Segoe UI"),
                    Math.Max(9, h * 0.13), textBrush, dpi)
                { MaxTextWidth = rect.Width * 0.82, MaxLineCount = 1, Trimming = TextTrimming.CharacterEllipsis };
                dc.DrawText(name, new Point(rect.X + rect.Width * 0.09, rect.Y + h * 0.77));
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var theme = Theme;
            if (theme == null)
            {
                // With no theme, only a light gray outline is drawn. It is inset 0.5 so the 1 px
                // pen lies inside the bounds, and Max(0, …) keeps the size from going negative
                // before layout.
                dc.DrawRoundedRectangle(Brushes.Transparent,
                    new Pen(Brushes.LightGray, 1),
                    new Rect(0.5, 0.5, Math.Max(0, ActualWidth - 1), Math.Max(0, ActualHeight - 1)),
                    CornerRadius, CornerRadius);
                return;
            }

            // PixelsPerDip is passed on so FormattedText renders at the monitor's scale.
            Draw(dc, theme, Scheme, VariantId,
                new Rect(0, 0, ActualWidth, ActualHeight), IsCurrent, ShowName, CornerRadius, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
