/*
 * Holds the video editor's option state as change-notifying properties that views can bind to. The
 * CommunityToolkit source generator writes the body of each partial property: it stores the value
 * and raises PropertyChanged when a set changes it. Initializers give the starting values, such as
 * FreezeSeconds 3.0 and Speed, Volume and Contrast at 1.0.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.App.ViewModels.Media
{
    public sealed partial class VideoEditorViewModel : ObservableObject, IDisposable
    {
        #region options
        /// <summary>
        /// These lists are read-only, so a change has to assign a new list. The generated setter
        /// compares the new value with the old one and notifies only when a different list
        /// reference arrives.
        /// </summary>
        [ObservableProperty]
        public partial IReadOnlyList<(double At, double Length)>? Holds { get; set; }
        [ObservableProperty]
        public partial IReadOnlyList<double>? MutedHolds { get; set; }
        [ObservableProperty]
        public partial double FreezeSeconds { get; set; } = 3.0;
        [ObservableProperty]
        public partial string? HoldPicture { get; set; }
        [ObservableProperty]
        public partial int VideoWidth { get; set; }
        [ObservableProperty]
        public partial int VideoHeight { get; set; }
        [ObservableProperty]
        public partial CropRect? Crop { get; set; }
        [ObservableProperty]
        public partial bool CropEnabled { get; set; }
        /// <summary>
        /// Reads MediaOptions.Aspects when the object is built, so that collection needs at least
        /// two entries or constructing the view model throws.
        /// </summary>
        [ObservableProperty]
        public partial MediaOption<double> Aspect { get; set; } = MediaOptions.Aspects[1];
        [ObservableProperty]
        public partial int Rotate { get; set; }
        [ObservableProperty]
        public partial bool FlipHorizontal { get; set; }
        [ObservableProperty]
        public partial bool FlipVertical { get; set; }
        [ObservableProperty]
        public partial double Speed { get; set; } = 1.0;
        [ObservableProperty]
        public partial double FadeIn { get; set; }
        [ObservableProperty]
        public partial double FadeOut { get; set; }
        [ObservableProperty]
        public partial double CutFade { get; set; }
        [ObservableProperty]
        public partial bool CutDissolve { get; set; }
        [ObservableProperty]
        public partial double Volume { get; set; } = 1.0;
        /// <summary>
        /// Brightness has no initializer and starts at 0, while Contrast starts at 1.0.
        /// </summary>
        [ObservableProperty]
        public partial double Brightness { get; set; }
        [ObservableProperty]
        public partial double Contrast { get; set; } = 1.0;
        [ObservableProperty]
        public partial bool Mute { get; set; }
        [ObservableProperty]
        public partial string? ReplacementAudio { get; set; }
        [ObservableProperty]
        public partial string OverlayText { get; set; } = "";
        /// <summary>
        /// The text overlay starts at 100,100 with size 128 and the colour string "white".
        /// </summary>
        [ObservableProperty]
        public partial int OverlayTextX { get; set; } = 100;
        [ObservableProperty]
        public partial int OverlayTextY { get; set; } = 100;
        [ObservableProperty]
        public partial int OverlayTextSize { get; set; } = 128;
        [ObservableProperty]
        public partial string OverlayTextColor { get; set; } = "white";
        [ObservableProperty]
        public partial double OverlayTextFrom { get; set; }
        [ObservableProperty]
        public partial double OverlayTextTo { get; set; }
        [ObservableProperty]
        public partial string? OverlayImage { get; set; }
        /// <summary>
        /// The image overlay position and width have no initializer, so they start at 0.
        /// </summary>
        [ObservableProperty]
        public partial int OverlayImageX { get; set; }
        [ObservableProperty]
        public partial int OverlayImageY { get; set; }
        [ObservableProperty]
        public partial int OverlayImageWidth { get; set; }
        #endregion

        [ObservableProperty]
        public partial MarkKind Marking { get; set; }
        /// <summary>
        /// Each entry is a Start and End pair of source time.
        /// </summary>
        [ObservableProperty]
        public partial IReadOnlyList<(double Start, double End)> FoundRanges { get; set; }
    }
}
