using NortaRo.Core.Interactions;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// One target of a QuizHotspot, stored as fractions of the canvas size.
    /// </summary>
    public sealed class HotspotRegion : ModelObject
    {
        private string _label = string.Empty;
        /// <summary>
        /// Displayed beside the region for authoring; not read to the learner.
        /// </summary>
        public string Label { get { return _label; } set { SetProperty(ref _label, value, nameof(Label)); } }

        private HotspotShape _shape;
        public HotspotShape Shape { get { return _shape; } set { SetProperty(ref _shape, value, nameof(Shape)); } }

        /// <summary>
        /// Every coordinate is clamped to 0 to 1 on set, but X + Width may still pass 1, so a
        /// region can reach past the canvas edge.
        /// </summary>
        private double _x = 0.1, _y = 0.1, _width = 0.3, _height = 0.3;
        public double X { get { return _x; } set { SetProperty(ref _x, Math.Clamp(value, 0, 1), nameof(X)); } }
        public double Y { get { return _y; } set { SetProperty(ref _y, Math.Clamp(value, 0, 1), nameof(Y)); } }
        public double Width { get { return _width; } set { SetProperty(ref _width, Math.Clamp(value, 0, 1), nameof(Width)); } }
        public double Height { get { return _height; } set { SetProperty(ref _height, Math.Clamp(value, 0, 1), nameof(Height)); } }

        private bool _isCorrect = true;
        /// <summary>
        /// Whether selecting this region counts towards the correct-answer set.
        /// </summary>
        public bool IsCorrect { get { return _isCorrect; } set { SetProperty(ref _isCorrect, value, nameof(IsCorrect)); } }

        private string _objectId;
        public string ObjectId { get { return _objectId; } set { SetProperty(ref _objectId, value, nameof(ObjectId)); } }

        private IReadOnlyList<HotspotPoint> _polygon;
        /// <summary>
        /// An irregular region traced on top of the picture, as fractions of the question's own
        /// canvas. Null for a rectangle or ellipse, whose outline the shape draws itself.
        /// </summary>
        public IReadOnlyList<HotspotPoint> Polygon
        {
            get { return _polygon; }
            // A list with fewer than three points cannot enclose an area, so it is stored as null
            // and the region falls back to its Shape.
            set { SetProperty(ref _polygon, value is { Count: >= 3 } ? value : null, nameof(Polygon)); }
        }

        /// <summary>Whether a fraction of the page falls inside this region.</summary>
        public bool Contains(double px, double py)
        {
            var polygon = Polygon;
            if (polygon is not null)
            {
                // Clicks arrive in page fractions; the outline is stored in the question's own box.
                return Width > 0 && Height > 0
                    && px >= X && px <= X + Width && py >= Y && py <= Y + Height
                    && HotspotPolygon.Contains(polygon, (px - X) / Width, (py - Y) / Height);
            }
            // Any shape other than Rectangle is tested as the ellipse inscribed in the box.
            if (Shape == HotspotShape.Rectangle)
            {
                return px >= X && px <= X + Width && py >= Y && py <= Y + Height;
            }
            double rx = Width / 2, ry = Height / 2;
            // A flat ellipse has no inside, and the check also prevents dividing by zero.
            if (rx <= 0 || ry <= 0)
            {
                return false;
            }
            // Worked example: with X = 0.1 and Width = 0.3, rx is 0.15 and the centre is at 0.25;
            // a click at 0.4 gives nx = 1, which lies on the edge and counts as inside.
            double nx = (px - (X + rx)) / rx, ny = (py - (Y + ry)) / ry;
            return nx * nx + ny * ny <= 1;
        }
    }
}
