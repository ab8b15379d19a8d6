/*
 * Holds the view state of an interactive 3D model on a slide and corrects each numeric value as it
 * is assigned, so stored state is always within its range. Every setter writes through the base
 * SetProperty. Rotation angles are wrapped by ModelViewMath. Zoom, pan and field of view are
 * checked for finiteness and then clamped. GetView copies the rotation, zoom, pan and field of
 * view into one ModelView value. New instances with their default size and learner flags come from
 * the ObjectKinds table.
 */
using System;
using System.Collections.ObjectModel;
using NortaRo.Core.Models3D;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// An interactive 3D model on a slide: an asset, a resting orbit, and hotspots.
    /// Rotate/pan/zoom are learner-drivable behind <see cref="LearnerRotate"/> and
    /// <see cref="LearnerPanZoom"/>.
    /// </summary>
    public sealed class Model3DObject : SlideObject
    {
        /// <summary>Orbit model limits; enforced on set.</summary>
        public const double MinZoom = 0.2;
        /// <summary>
        /// Out-of-range zoom is clamped, not rejected: assigning 7 stores 5.0, and assigning 0.05
        /// stores 0.2.
        /// </summary>
        public const double MaxZoom = 5.0;
        /// <summary>Pan bound, applied to both directions.</summary>
        public const double MaxPan = 1.0;
        /// <summary>
        /// Bounds for FieldOfView: assigning 120 stores 90, and assigning 2 stores 5.
        /// </summary>
        public const double MinFov = 5.0;
        public const double MaxFov = 90.0;
        public const double DefaultFov = 30.0;
        public const int MaxHotspots = 40;

        /// <summary>
        /// These fields hold values the setters have already wrapped or clamped, so the getters
        /// return them without further checks.
        /// </summary>
        private string _assetId;
        private double _rx, _ry, _rz;
        private double _zoom = 1.0;
        private double _panX, _panY;
        private double _fov = DefaultFov;
        private string _clip;
        private ModelClipPlayback _clipPlayback = ModelClipPlayback.Loop;
        private ModelLighting _lighting;
        private bool _learnerRotate;
        private bool _learnerPanZoom;

        /// <summary>
        /// This kind string links the class to its ObjectKinds entry, whose factory supplies the
        /// square, aspect-locked default size.
        /// </summary>
        protected override string KindCore => ObjectKinds.Model3D;

        public string AssetId
        {
            get => _assetId;
            set => SetProperty(ref _assetId, value);
        }

        public double RotationX
        {
            get => _rx;
            // The angle is wrapped before it is stored, so the getter returns the wrapped angle
            // rather than the raw value assigned.
            set => SetProperty(ref _rx, ModelViewMath.WrapDegrees(value));
        }

        public double RotationY
        {
            get => _ry;
            set => SetProperty(ref _ry, ModelViewMath.WrapDegrees(value));
        }

        public double RotationZ
        {
            get => _rz;
            set => SetProperty(ref _rz, ModelViewMath.WrapDegrees(value));
        }

        public double Zoom
        {
            get => _zoom;
            // Non-finite input becomes the neutral 1.0 before clamping, because Math.Clamp returns
            // NaN unchanged; this also means positive infinity stores 1.0, not MaxZoom.
            set => SetProperty(ref _zoom, Math.Clamp(double.IsFinite(value) ? value : 1.0, MinZoom, MaxZoom));
        }

        public double PanX
        {
            get => _panX;
            // Same rule as Zoom: non-finite input becomes the centered 0, then the result is
            // clamped to ±MaxPan, so -3 stores -1.
            set => SetProperty(ref _panX, Math.Clamp(double.IsFinite(value) ? value : 0.0, -MaxPan, MaxPan));
        }

        public double PanY
        {
            get => _panY;
            set => SetProperty(ref _panY, Math.Clamp(double.IsFinite(value) ? value : 0.0, -MaxPan, MaxPan));
        }

        /// <summary>Narrower = more zoomed.</summary>
        public double FieldOfView
        {
            get => _fov;
            // Non-finite input falls back to DefaultFov (30) rather than to a bound, and the
            // result is then clamped.
            set => SetProperty(ref _fov, Math.Clamp(double.IsFinite(value) ? value : DefaultFov, MinFov, MaxFov));
        }

        public ObservableCollection<Model3DHotspot> Hotspots { get; set; } = new();

        public ModelLighting Lighting
        {
            get => _lighting;
            set => SetProperty(ref _lighting, value);
        }

        /// <summary>Clip to play on the loaded asset; null plays none.</summary>
        public string AnimationClip
        {
            get => _clip;
            // Empty or whitespace-only names are stored as null, so null is the single stored form
            // of no clip.
            set => SetProperty(ref _clip, string.IsNullOrWhiteSpace(value) ? null : value);
        }

        public ModelClipPlayback ClipPlayback
        {
            get => _clipPlayback;
            set => SetProperty(ref _clipPlayback, value);
        }

        /// <summary>Learner drag-to-rotate.</summary>
        public bool LearnerRotate
        {
            get => _learnerRotate;
            set => SetProperty(ref _learnerRotate, value);
        }

        public bool LearnerPanZoom
        {
            get => _learnerPanZoom;
            set => SetProperty(ref _learnerPanZoom, value);
        }

        /// <summary>A value snapshot of the view for the shared math and renderer.</summary>
        public ModelView GetView() => new(RotationX, RotationY, RotationZ, Zoom, PanX, PanY, FieldOfView);
    }
}
