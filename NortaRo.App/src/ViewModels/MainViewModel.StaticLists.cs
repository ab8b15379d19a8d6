/*
 * Holds the main view-model's static data, shared by every instance: the symbol and dynamic-field
 * menus, shadow and typography presets, extension lists for sorting library files, a lazily built
 * HTTP client for web video, a timing constant, a replaceable speech hook and a layout placeholder
 * check. Each symbol group pairs a string of characters with a '|'-separated list of names, and
 * each field choice pairs a menu label with the %…% token text it inserts. None of these values
 * depend on an open document, so they can be read before one is loaded.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Views;
using ICSharpCode.AvalonEdit.Highlighting;
using NortaRo.Core.Media.Speech;
using NortaRo.Core.Search;
using NortaRo.Core.Services;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels
{
    public sealed partial class MainViewModel :
        ObservableObject, IDisposable
    {
        /// <summary>The symbol groups shipped with the app.</summary>
        public static IReadOnlyList<(string Group, string Symbols, string Names)> SymbolGroups { get; } =
        [
            ("Common", "©®™§¶•…–—°±×÷", "Copyright|Registered|Trade mark|Section|Pilcrow|Bullet|Ellipsis|En dash|Em dash|Degree|Plus-minus|Multiply|Divide"),
            ("Arrows", "←→↑↓↔↕⇐⇒⇔↻➜▶", "Left arrow|Right arrow|Up arrow|Down arrow|Left-right arrow|Up-down arrow|Double left arrow|Double right arrow|Double left-right arrow|Clockwise arrow|Heavy arrow|Play"),
            ("Math", "≈≠≤≥∞√∑∏∫∂∆πµΩαβθλσ½¼¾²³", "Almost equal|Not equal|Less or equal|Greater or equal|Infinity|Square root|Sum|Product|Integral|Partial|Delta|Pi|Micro|Omega|Alpha|Beta|Theta|Lambda|Sigma|One half|One quarter|Three quarters|Squared|Cubed"),
            ("Currency", "€£¥¢₹₩₽₺", "Euro|Pound|Yen|Cent|Rupee|Won|Ruble|Lira"),
            ("Marks", "✓✔✗✘★☆♥♦♣♠☐☑☒●○■□▲△◆◇", "Check|Heavy check|Cross|Heavy cross|Black star|White star|Heart|Diamond|Club|Spade|Box|Checked box|Crossed box|Black circle|White circle|Black square|White square|Black triangle|White triangle|Black diamond|White diamond"),
        ];

        /// <summary>The dynamic-field menu choices.</summary>
        public static IReadOnlyList<FieldChoice> FieldChoices { get; } =
        [
            new("SlideNumber", "Slide Number", "%Project.SlideNumber%"),
            new("SlideOfTotal", "Slide Number of Total", "%Project.SlideNumber% of %Project.TotalSlides%"),
            new("SceneSlideNumber", "Slide Number in Scene", "%Scene.SlideNumber%"),
            new("SlideTitle", "Slide Title", "%Slide.Title%"),
            new("Date", "Date", "%DateTime.Date%"),
            new("Time", "Time", "%DateTime.Time%"),
            new("Progress", "Course Progress (%)", "%Project.Progress%"),
        ];

        /// <summary>
        /// One shared client is created lazily on first use, so there is no cost when no web video
        /// is fetched. The 8-second timeout stops a slow host from stalling the caller.
        /// </summary>
        private static readonly Lazy<System.Net.Http.HttpClient> WebVideoHttp = new(() =>
        {
            // The timeout covers each whole request on this shared client; when it elapses,
            // HttpClient cancels the request and the caller receives an exception rather than a
            // result.
            var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            // The header is set once here and then sent on every request made through this client,
            // because default headers apply to all of them.
            client.DefaultRequestHeaders.UserAgent.ParseAdd("NortaRo/1.0");
            // Lazy's default thread-safe mode runs this factory at most once, so callers racing on
            // first use still share a single client.
            return client;
        });
        /// <summary>
        /// Extension lists used to sort library files into video, audio and pictures; each entry
        /// includes its leading dot.
        /// </summary>
        private static readonly string[] LibraryVideo = [".mp4", ".m4v", ".webm", ".mov", ".mkv", ".avi", ".wmv", ".ogv"];
        private static readonly string[] LibraryAudio = [".mp3", ".wav", ".m4a", ".aac", ".ogg", ".opus", ".flac", ".wma"];
        private static readonly string[] LibraryPictures = [".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp", ".tif", ".tiff", ".svg"];

        public static IReadOnlyList<ShadowPreset> ShadowPresets { get; } =
        [
            new("None", false, 0, 0, 90, 0, null),
            new("Soft", true, 24, 6, 90, 0.18, null),
            new("Medium", true, 12, 6, 90, 0.32, null),
            new("Strong", true, 18, 10, 90, 0.55, null),
            new("Glow", false, 0, 0, 90, 0, "@accent1"),
        ];

        /// <summary>The typography presets (font sizes and weight per role).</summary>
        public static IReadOnlyList<TypographyPreset> TypographyPresets { get; } =
        [
            new("Title", true, 44, true, false, "Title: heading font, 44 px bold"),
            new("Heading", true, 32, true, false, "Heading: heading font, 32 px bold"),
            new("Subheading", true, 24, true, false, "Subheading: heading font, 24 px bold"),
            new("Body", false, 18, false, false, "Body: body font, 18 px"),
            new("Caption", false, 14, false, true, "Caption: body font, 14 px italic"),
        ];

        /// <summary>
        /// A fixed 400 ms span, static so every instance shares the same value.
        /// </summary>
        private static readonly TimeSpan HideDelay = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// A settable static hook, so the narration engine can be swapped process-wide; it defaults
        /// to SpeechNarration.Synthesize.
        /// </summary>
        public static Func<SpeechRequest, string, CancellationToken, string> SpeechSynthesizer { get; set; } =
            NortaRo.App.Services.Media.SpeechNarration.Synthesize;

        /// <summary>
        /// Any stops at the first placeholder whose kind matches, and it returns false for a layout
        /// with no placeholders. Being static, this check can run without a view-model instance.
        /// </summary>
        internal static bool HasPlaceholderKind(NortaRo.Core.Model.SlideLayout layout, NortaRo.Core.Model.PlaceholderKind kind)
            => layout.Placeholders.Any(ph => ph.Kind == kind);
    }
}
