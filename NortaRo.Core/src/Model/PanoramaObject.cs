using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using NortaRo.Core.Interactions;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// A 360 spherical image: one equirectangular image looked around from its center.
    /// Tagged scene items are <see cref="PanoramaHotspot"/>s.
    /// </summary>
    public sealed class PanoramaObject : SlideObject, IPanoramaView
    {
        /// <summary>
        /// Not enforced here: Hotspots is a plain collection and nothing in this class checks its
        /// count.
        /// </summary>
        public const int MaxHotspots = 40;
        public const double MinFov = 30;
        public const double MaxFov = 110;
        public const double DefaultFov = 75;
        public const double DefaultRotateSpeed = 6;

        public string AssetId { get => _assetId; set => SetProperty(ref _assetId, value); }

        // Starting view; wrapped and clamped on set.
        public double InitialYaw { get => _initialYaw; set => SetProperty(ref _initialYaw, PanoramaMath.WrapYaw(value)); }
        /// <summary>
        /// Clamped short of the poles to ±85, tighter than a hotspot's ±90 pitch.
        /// </summary>
        public double InitialPitch { get => _initialPitch; set => SetProperty(ref _initialPitch, Math.Clamp(value, -85, 85)); }
        /// <summary>
        /// Unlike Model3DObject, there is no non-finite fallback: a NaN would pass Math.Clamp
        /// unchanged.
        /// </summary>
        public double InitialFov { get => _initialFov; set => SetProperty(ref _initialFov, Math.Clamp(value, MinFov, MaxFov)); }

        public bool AutoRotate { get => _autoRotate; set => SetProperty(ref _autoRotate, value); }
        /// <summary>
        /// Clamped to [1, 45]; the field default is DefaultRotateSpeed.
        /// </summary>
        public double RotateSpeed { get => _rotateSpeed; set => SetProperty(ref _rotateSpeed, Math.Clamp(value, 1, 45)); }
        public bool AllowZoom { get => _allowZoom; set => SetProperty(ref _allowZoom, value); }
        public bool ShowControls { get => _showControls; set => SetProperty(ref _showControls, value); }

        /// <summary>The hotspots placed on this image.</summary>
        public ObservableCollection<PanoramaHotspot> Hotspots { get; set; } = new();


        /// <summary>Always false; not serialized.</summary>
        [JsonIgnore]
        public bool HasTimedHotspots => false;

        protected override string KindCore => ObjectKinds.Panorama;

        private string _assetId;
        private double _initialYaw;
        private double _initialPitch;
        private bool _autoRotate;
        private double _initialFov = DefaultFov;
        private double _rotateSpeed = DefaultRotateSpeed;
        private bool _allowZoom = true;
        private bool _showControls = true;
    }
}
