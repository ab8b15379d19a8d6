using System;

namespace NortaRo.Core.Model;

    /// <summary>
    /// A vector (Lottie) animation placed on the slide, referencing an asset from the course's asset catalog.
    /// </summary>
    public sealed class LottieObject : SlideObject
    {
        private string _assetId;
        private bool _autoPlay = true;
        private bool _loop = true;
        private bool _playOnHover;
        /// <summary>
        /// Speed starts at normal speed, 1.0, within the 0.1–5 bounds below.
        /// </summary>
        private double _speed = 1.0;
        private double _posterFrame;

        /// <summary>
        /// These bounds are public so that editors can use the same range the Speed setter
        /// enforces.
        /// </summary>
        public const double MinSpeed = 0.1;
        public const double MaxSpeed = 5.0;
        protected override string KindCore => "lottie";

        /// <summary>
        /// The id of the animation asset in the course-level asset catalog.
        /// </summary>
        public string AssetId { get => _assetId; set => SetProperty(ref _assetId, value); }

        /// <summary>Start playing when the slide loads.</summary>
        public bool AutoPlay { get => _autoPlay; set => SetProperty(ref _autoPlay, value); }
        public bool Loop { get => _loop; set => SetProperty(ref _loop, value); }

        /// <summary>Play while the pointer is over it.</summary>
        public bool PlayOnHover { get => _playOnHover; set => SetProperty(ref _playOnHover, value); }

        /// <summary>Playback speed multiplier.</summary>
        public double Speed { get => _speed; set => SetProperty(ref _speed, Math.Clamp(double.IsNaN(value) ? 1.0 : value, MinSpeed, MaxSpeed)); }

        /// <summary>Frame (0..1 of the animation) shown when it is not playing.</summary>
        public double PosterFrame { get => _posterFrame; set => SetProperty(ref _posterFrame, Math.Clamp(double.IsNaN(value) ? 0 : value, 0, 1)); }
    }
