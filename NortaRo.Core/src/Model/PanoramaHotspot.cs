using System;
using NortaRo.Core.Interactions;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// One tagged scene item on a 360 image: a label pinned at a view direction
    /// (<see cref="Yaw"/> about the vertical, <see cref="Pitch"/> above the horizon)
    /// with a <see cref="Body"/>, exposed through <see cref="IMarkerContent"/>.
    /// </summary>
    public sealed class PanoramaHotspot : ModelObject, IMarkerContent
    {
        /// <summary>
        /// Label chip geometry defaults place it up and to the right of the marker: 34 right, 75
        /// up, 260 by 150.
        /// </summary>
        private string _label = "Hotspot";
        private string _glyph;
        private double _yaw, _pitch;
        private PanoramaHotspotIcon _icon;
        private RichText _body;
        private string _iconColor;
        private double _labelX = 34;
        private double _labelY = -75;
        private double _labelWidth = 260;
        private double _labelHeight = 150;
        private string _labelFill;
        private string _labelOutline;
        private double _labelOutlineWidth = 1.5;
        private string _titleFont;
        private double _titleSize = 18;
        private string _titleColor;
        private bool _pulse = true;
        private MarkerOpenOn _openOn;
        private double? _showFrom;
        private double? _showUntil;

        public RichText Body { get => _body; set => SetProperty(ref _body, value); }
        /// <summary>A glyph name overriding <see cref="Icon"/>; null falls back to the icon.
        /// <see cref="IMarkerContent.IconKey"/> bridges the two.</summary>
        public string Glyph { get => _glyph; set => SetProperty(ref _glyph, value); }
        public string IconColor { get => _iconColor; set => SetProperty(ref _iconColor, value); }
        public MarkerOpenOn OpenOn { get => _openOn; set => SetProperty(ref _openOn, value); }
        public double LabelX { get => _labelX; set => SetProperty(ref _labelX, MarkerDefaults.ClampOffset(value)); }
        public double LabelY { get => _labelY; set => SetProperty(ref _labelY, MarkerDefaults.ClampOffset(value)); }
        public double LabelWidth { get => _labelWidth; set => SetProperty(ref _labelWidth, MarkerDefaults.ClampSide(value)); }
        public double LabelHeight { get => _labelHeight; set => SetProperty(ref _labelHeight, MarkerDefaults.ClampSide(value)); }
        public string LabelFill { get => _labelFill; set => SetProperty(ref _labelFill, value); }
        public string LabelOutline { get => _labelOutline; set => SetProperty(ref _labelOutline, value); }
        /// <summary>
        /// Outline width is clamped to [0, 12]; title size below to [6, 96].
        /// </summary>
        public double LabelOutlineWidth { get => _labelOutlineWidth; set => SetProperty(ref _labelOutlineWidth, Math.Clamp(value, 0, 12)); }
        public string TitleFont { get => _titleFont; set => SetProperty(ref _titleFont, value); }
        public double TitleSize { get => _titleSize; set => SetProperty(ref _titleSize, Math.Clamp(value, 6, 96)); }
        public string TitleColor { get => _titleColor; set => SetProperty(ref _titleColor, value); }
        public bool Pulse { get => _pulse; set => SetProperty(ref _pulse, value); }

        // The shared marker protocol, delegating to the settable properties it wraps so
        // nothing is stored twice. An unlisted icon value falls back to "info".
        string IMarkerContent.Title { get => Label; set => Label = value; }
        /// <summary>
        /// Reading maps the enum to a key when no glyph is set; writing always stores into Glyph,
        /// so after a set the enum is bypassed until Glyph is cleared.
        /// </summary>
        string IMarkerContent.IconKey
        {
            // Any enum value not listed, including the default, maps to "info".
            get => Glyph ?? Icon switch
            {
                PanoramaHotspotIcon.Arrow => "arrow",
                PanoramaHotspotIcon.Pin => "pin",
                PanoramaHotspotIcon.Star => "star",
                _ => "info",
            };
            // Setting null restores the icon-derived key.
            set => Glyph = value;
        }

        /// <summary>Degrees about the vertical; wrapped on set.</summary>
        public double Yaw { get => _yaw; set => SetProperty(ref _yaw, PanoramaMath.WrapYaw(value)); }
        /// <summary>Degrees above the horizon; clamped to the poles.</summary>
        public double Pitch { get => _pitch; set => SetProperty(ref _pitch, Math.Clamp(value, -90, 90)); }
        /// <summary>Label-chip text shown beside the marker.</summary>
        public string Label { get => _label; set => SetProperty(ref _label, value ?? string.Empty); }
        public PanoramaHotspotIcon Icon { get => _icon; set => SetProperty(ref _icon, value); }

        /// <summary>When this hotspot appears: half-open [ShowFrom, ShowUntil), seconds; null =
        /// unbounded on that side.</summary>
        public double? ShowFrom { get => _showFrom; set => SetProperty(ref _showFrom, ClampTime(value)); }
        public double? ShowUntil { get => _showUntil; set => SetProperty(ref _showUntil, ClampTime(value)); }

        /// <summary>Whether the hotspot is shown at a time, under its half-open
        /// [ShowFrom, ShowUntil) window.</summary>
        public bool IsShownAt(double seconds) => (ShowFrom is not { } from || seconds >= from)
                                                 && (ShowUntil is not { } until || seconds < until);

        /// <summary>Null or non-finite → unbounded; negatives floor at zero.</summary>
        private static double? ClampTime(double? value) => value is { } v && double.IsFinite(v) ? Math.Max(0, v) : null;
    }
}
