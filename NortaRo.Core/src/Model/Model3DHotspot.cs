using System;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

    /// <summary>
    /// One authored point of interest on a 3D model: a dot at a host-space position with an outward normal, and a
    /// label box offset from the dot.
    /// </summary>
    public sealed class Model3DHotspot : ModelObject, IMarkerContent
    {
        private double _x;
        private double _y;
        private double _z;
        private double _nx;
        private double _ny;
        /// <summary>
        /// The default normal is (0, 0, 1), which points along +Z.
        /// </summary>
        private double _nz = 1;
        private string _label = "Hotspot";
        private string _glyph;
        private string _iconColor;
        private string _labelFill;
        private string _labelOutline;
        /// <summary>
        /// The default label box sits 34 right of the dot and 75 above it, and measures 260 by 150.
        /// </summary>
        private double _labelX = 34;
        private double _labelY = -75;
        private double _labelWidth = 260;
        private double _labelHeight = 150;
        private double _labelOutlineWidth = 1.5;
        private string _titleFont;
        private double _titleSize = 18;
        private string _titleColor;
        private bool _pulse = true;

        /// <summary>Host-space position of the dot; non-finite values become 0.</summary>
        public double X { get => _x; set => SetProperty(ref _x, Finite(value)); }
        public double Y { get => _y; set => SetProperty(ref _y, Finite(value)); }
        public double Z { get => _z; set => SetProperty(ref _z, Finite(value)); }

        /// <summary>Host-space outward normal; non-finite values become 0.</summary>
        public double NX { get => _nx; set => SetProperty(ref _nx, Finite(value)); }
        public double NY { get => _ny; set => SetProperty(ref _ny, Finite(value)); }
        public double NZ { get => _nz; set => SetProperty(ref _nz, Finite(value)); }
        /// <summary>
        /// The marker title shares storage with Label, so a null title is also stored as empty.
        /// </summary>
        string IMarkerContent.Title { get => Label; set => Label = value; }
        /// <summary>
        /// Reads fall back to "info" when Glyph is null, but writes store the value as given. So
        /// after writing null, reading gives back "info".
        /// </summary>
        string IMarkerContent.IconKey { get => Glyph ?? "info"; set => Glyph = value; }
        /// <summary>Authored label text; null is stored as empty.</summary>
        public string Label { get => _label; set => SetProperty(ref _label, value ?? string.Empty); }

        /// <summary>Structured label content.
        /// </summary>
        public RichText Body { get => _body; set => SetProperty(ref _body, value); }
        /// <summary>
        /// The Body and OpenOn fields are declared next to their properties and start as null and
        /// the enum default.
        /// </summary>
        private RichText _body;
        public MarkerOpenOn OpenOn { get => _openOn; set => SetProperty(ref _openOn, value); }
        private MarkerOpenOn _openOn;

        /// <summary>The dot glyph key; when null the marker icon key is "info".</summary>
        public string Glyph { get => _glyph; set => SetProperty(ref _glyph, value); }

        /// <summary>Optional glyph fill (hex).</summary>
        public string IconColor { get => _iconColor; set => SetProperty(ref _iconColor, value); }

        /// <summary>Label box: offset from the dot and size.</summary>
        public double LabelX { get => _labelX; set => SetProperty(ref _labelX, MarkerDefaults.ClampOffset(value)); }
        /// <summary>
        /// The offset and size limits belong to MarkerDefaults and are shared with the other marker
        /// types.
        /// </summary>
        public double LabelY { get => _labelY; set => SetProperty(ref _labelY, MarkerDefaults.ClampOffset(value)); }
        public double LabelWidth { get => _labelWidth; set => SetProperty(ref _labelWidth, MarkerDefaults.ClampSide(value)); }
        public double LabelHeight { get => _labelHeight; set => SetProperty(ref _labelHeight, MarkerDefaults.ClampSide(value)); }

        /// <summary>Label box fill and outline colors (hex).</summary>
        public string LabelFill { get => _labelFill; set => SetProperty(ref _labelFill, value); }
        public string LabelOutline { get => _labelOutline; set => SetProperty(ref _labelOutline, value); }

        /// <summary>Outline stroke weight, clamped 0–12.</summary>
        public double LabelOutlineWidth { get => _labelOutlineWidth; set => SetProperty(ref _labelOutlineWidth, Math.Clamp(value, 0, 12)); }

        /// <summary>Title font, size (clamped 6–96) and color of the label.</summary>
        public string TitleFont { get => _titleFont; set => SetProperty(ref _titleFont, value); }
        /// <summary>
        /// The title size is held to 6–96, so 120 is stored as 96.
        /// </summary>
        public double TitleSize { get => _titleSize; set => SetProperty(ref _titleSize, Math.Clamp(value, 6, 96)); }
        public string TitleColor { get => _titleColor; set => SetProperty(ref _titleColor, value); }

        /// <summary>Pulse the dot.</summary>
        public bool Pulse { get => _pulse; set => SetProperty(ref _pulse, value); }

        /// <summary>
        /// NaN and both infinities become 0, so position and normal always hold finite numbers. A
        /// normal can still end up as all zeros.
        /// </summary>
        private static double Finite(double v) => double.IsFinite(v) ? v : 0;
    }
