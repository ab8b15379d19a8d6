using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Publishing;
using NortaRo.App.Views;
using ICSharpCode.AvalonEdit.Highlighting;
using NortaRo.Core.Audio;
using NortaRo.Core.Imaging;
using NortaRo.Core.Media.Speech;
using NortaRo.Core.Models.Data;
using NortaRo.Core.Models.Importing;
using NortaRo.Core.ProductivityHub;
using NortaRo.Core.Search;
using NortaRo.Core.Services;
using NortaRo.Core.Updates;
using NortaRo.Presentation.Models;
using NortaRo.Presentation.Services;
using NortaRo.Wpf.Rendering;
using NortaRo.Wpf.Serialization;

namespace NortaRo.App.ViewModels
{
    public sealed partial class MainViewModel :
        ObservableObject, IDisposable
    {
        [RelayCommand]
        private void SetTableBorderColor(string? color) =>
            RunOnSelectedTable(table =>
                _tables.SetBorderColor(table, WpfColors.ToBrush(color, Theme.Value)));

        [RelayCommand]
        private void SetTableBorderWeight(string? widthText) =>
            RunOnSelectedTable(table => _tables.SetBorderWeight(
                table, double.Parse(widthText ?? "1", System.Globalization.CultureInfo.InvariantCulture)));

        [RelayCommand]
        private void TableBorders(string? preset) =>
            RunOnSelectedTable(table => _tables.ApplyBordersPreset(table, preset ?? "none"));

        [RelayCommand]
        private void TableTextDirection(string? preset) =>
            RunOnSelectedTable(table => _tables.SetTextDirection(table, preset ?? "lr"));

        [RelayCommand]
        private void TableCustomMargins() =>
            RunOnSelectedTable(table =>
            {
                if (TableCustomMarginsAsked())
                {
                    _tables.SetCustomMargins(table,
                        TableCustomMarginTop,
                        TableCustomMarginRight,
                        TableCustomMarginBottom,
                        TableCustomMarginLeft);
                }
            });

        // ---- Template gallery (PowerPoint's New>Template gallery) ----

        /// <summary>The bundled decks plus one entry per .pautorial in the user's template folder.</summary>
        public ObservableCollection<TemplateGalleryEntry> TemplateOptions { get; } = [];

        /// <summary>Whether the in-editor template gallery panel is shown instead of the editor canvas.</summary>
        [ObservableProperty]
        private bool _isTemplateGalleryOpen;

        /// <summary>Path of the template currently highlighted in the gallery.</summary>
        [ObservableProperty]
        private string? _selectedTemplatePath;

        /// <summary>The folder the bundled shipped templates live in.</summary>
        private static string TemplatesRoot =>
            System.IO.Path.GetDirectoryName(InitialDeckPath())
            ?? string.Empty;

        /// <summary>The user's own template folder, separate from the bundled shipped set.</summary>
        private static string UserTemplatesRoot =>
            NortaRo.Wpf.UserDataFolder.Templates;

        /// <summary>The bundled .pautorial templates plus every one found in the user's template folder.</summary>
        private void RefreshTemplateOptions()
        {
            // Clearing first keeps the gallery from growing duplicates each time it is refreshed;
            // the Blank entry is always first and is the only one with a null path.
            TemplateOptions.Clear();
            TemplateOptions.Add(new TemplateGalleryEntry("Blank", "Blank presentation", null));
            // Creating the user folder here means a first run still gets an existing, empty folder
            // to enumerate and to save templates into later.
            System.IO.Directory.CreateDirectory(UserTemplatesRoot);
            // Bundled templates are gathered before the user's, so when both roots hold the same
            // path the bundled entry wins and the user copy is skipped by the duplicate check.
            GatherTemplates(TemplatesRoot);
            GatherTemplates(UserTemplatesRoot);
        }
        private static readonly string[] ThemeColorKeys =
            ["background", "text", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6"];

        /// <summary>
        /// Adds the templates found under one root. A template is either a subfolder holding
        /// design-theme.json plus at least one .pautorial, or a loose .pautorial directly in the
        /// root. Paths already listed are skipped, compared case-insensitively to match Windows
        /// file names.
        /// </summary>
        private void GatherTemplates(string root)
        {
            // A missing root adds nothing rather than throwing from EnumerateDirectories.
            if (!System.IO.Directory.Exists(root))
            {
                return;
            }

            foreach (var folder in System.IO.Directory.EnumerateDirectories(root))
            {
                var themeFile = System.IO.Path.Combine(folder, "design-theme.json");
                // Only the first .pautorial the enumeration returns is used; any others in the
                // same folder are never listed from this pass.
                var pautorial = System.IO.Directory.EnumerateFiles(folder, "*.pautorial").FirstOrDefault();
                // A folder without its theme file, without a deck, or whose deck is already listed
                // is skipped whole.
                if (!System.IO.File.Exists(themeFile)
                    || pautorial is null
                    || TemplateOptions.Any(o => string.Equals(o.Path, pautorial, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                try
                {
                    // Only JsonException is caught here, so a file that cannot be read at all
                    // still propagates out of the refresh.
                    var theme = DesignThemeReader.Read(System.IO.File.ReadAllText(themeFile));
                    // The folder name becomes the entry's key and the theme's own name its display
                    // label.
                    TemplateOptions.Add(new TemplateGalleryEntry(
                        System.IO.Path.GetFileName(folder),
                        theme.Name,
                        pautorial));
                }
                catch (System.Text.Json.JsonException)
                {
                    // A template with an unreadable design-theme.json just doesn't appear in
                    // the gallery.
                }
            }

            // Loose decks sit at the root without a theme file, so their label is just the file
            // name; they are sorted case-insensitively by that name, and any already added from a
            // subfolder pass are left out.
            foreach (var file in System.IO.Directory.EnumerateFiles(root, "*.pautorial")
                .Where(path => TemplateOptions.All(o => !string.Equals(o.Path, path, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(path => System.IO.Path.GetFileNameWithoutExtension(path), StringComparer.OrdinalIgnoreCase))
            {
                TemplateOptions.Add(new TemplateGalleryEntry(
                    System.IO.Path.GetFileNameWithoutExtension(file),
                    System.IO.Path.GetFileNameWithoutExtension(file),
                    file));
            }
        }

        /// <inheritdoc cref="ChangeTemplate"/>
        [RelayCommand]
        private void ShowTemplateGallery()
        {
            RefreshTemplateOptions();
            // Preselects the deck's own source file so that, when the open deck came from a
            // template, that template shows highlighted; otherwise nothing is selected.
            SelectedTemplatePath = Document.Content as PresentationDocument is { SourcePath: string path } presented
                ? path
                : null;
            IsTemplateGalleryOpen = true;
        }

        [RelayCommand]
        private void HideTemplateGallery() => IsTemplateGalleryOpen = false;

        [RelayCommand]
        private void ChangeTemplate()
        {
            // Needs both an open presentation and a highlighted template; the gallery may open
            // with no selection.
            if (Document.Content is not PresentationDocument presented || SelectedTemplatePath is null)
            {
                return;
            }

            // Unsaved edits are offered for saving first; cancelling that save prompt abandons the
            // template change.
            if (presented.HasUnsavedChanges
                && OpenSave() is { Cancelled: true })
            {
                return;
            }

            // Only an explicit OK proceeds; closing the box counts as cancel.
            if (MessageBox.Show(
                    "Change the template? NortaRo will apply this template's theme and layouts to this deck; "
                    + "your slide content won't be affected.",
                    "Change template",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question,
                    MessageBoxResult.OK) != MessageBoxResult.OK)
            {
                return;
            }

            // SelectedTemplatePath was already checked for null above, so the blank-deck branch is
            // not reached from this path.
            var result = SelectedTemplatePath is null
                ? CreateBlankDeckResult()
                : ApplyTemplate(SelectedTemplatePath, presented);

            // A failed apply leaves the current document untouched and the gallery open.
            if (!result.Succeeded)
            {
                return;
            }

            Document.Load(result);
            // The template itself was never opened from disk, so the chosen template's own
            // file path would be the wrong place to save back to; start a fresh, untitled document.
            presented.SavePath = null;
            // Marking the result modified makes it prompt before closing, since it now has no save
            // path.
            presented.IsModified = true;
            // The workspace and bindings are refreshed only after SavePath and IsModified are set,
            // so they see the final state.
            SyncWorkspaceDocument();
            RefreshBindings();
            IsTemplateGalleryOpen = false;
        }

        [RelayCommand]
        private void InsertFromTemplate()
        {
            if (Document.Content is not PresentationDocument presented
                || SelectedTemplatePath is null)
            {
                return;
            }

            // Its result is checked but no success branch follows, so nothing is loaded into the
            // document here.
            var result = ApplyTemplate(SelectedTemplatePath, presented);
            if (!result.Succeeded)
            {
                return;
            }
        }

        /// <summary>
        /// Builds an in-memory deck that has only the blank template's design, wrapped as a
        /// successful import result.
        /// </summary>
        private static NortaRo.Presentation.Importing.ImportResult CreateBlankDeckResult()
        {
            var theme = new BlankTemplate().CreateTheme();
            var document = new NortaRo.Core.Models.Data.PresentationDocument
            {
                Design = DesignThemeJson.ToModel(theme),
            };
            return new NortaRo.Presentation.Importing.ImportResult { Document = document };
        }

        /// <summary>Saves the current deck back as a .pautorial template and refreshes the gallery.</summary>
        [RelayCommand]
        private void SaveAsTemplate()
        {
            if (Document.Content is not PresentationDocument presented)
            {
                return;
            }
            // Refreshed before saving so the gallery list is current; the new template itself is
            // not in it until the next refresh.
            RefreshTemplateOptions();

            // The template keeps the deck's theme and a copy of its layout list, but no slides, so
            // saving never carries slide content into a template.
            var template = new NortaRo.Core.Models.Data.PresentationDocument
            {
                Theme = presented.Theme,
                Layouts = presented.Layouts.ToList(),
                Slides = [],
            };
            var serialized = NortaRo.Core.Models.Data.PresentationDocumentSerializer.Serialize(template);
            // A theme matching the blank template is saved under "Theme".
            // GetFileNameWithoutExtension keeps only the last path part and drops anything after
            // the final dot, so "Corp.v2" becomes "Corp".
            var name = System.IO.Path.GetFileNameWithoutExtension(
                BlankTemplate.ThemeNameEquals(presented.Theme.ThemeName)
                    ? "Theme"
                    : presented.Theme.ThemeName);
            // An empty or whitespace name falls back to "MyTemplate". Saving twice under the same
            // name overwrites the files in the existing folder.
            var folder = System.IO.Path.Combine(UserTemplatesRoot,
                string.IsNullOrWhiteSpace(name)
                    ? "MyTemplate"
                    : name);
            // The folder holds design-theme.json next to template.pautorial, the same layout
            // GatherTemplates requires before it lists a folder.
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(
                System.IO.Path.Combine(folder, "design-theme.json"),
                DesignThemeJson.Map(presented.Theme));
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "template.pautorial"), serialized);

            IsTemplateGalleryOpen = false;
            MessageBox.Show(
                $"Saved template to {folder}.",
                "Save As Template",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        // ---- Background formatting task pane ----

        /// <summary>Whether the Format Background task pane is shown.</summary>
        [ObservableProperty]
        private bool _isFormatBackgroundOpen;

        [RelayCommand]
        private void ToggleFormatBackground()
        {
            // In scene mode the pane needs a selected scene to format, so the toggle does nothing
            // without one.
            if (IsSceneMode && SelectedSceneIndex is null)
            {
                return;
            }

            IsFormatBackgroundOpen = !IsFormatBackgroundOpen;
            if (IsFormatBackgroundOpen)
            {
                // The side panes share one slot; opening this one closes the others first, then
                // loads its values for the current selection.
                CloseTemplateGallery();
                CloseEquationEditor();
                CloseResourceLocator();
                RefreshFormatBackground();
            }
        }

        /// <summary>Closes the Format Background task pane from its own close button.</summary>
        [RelayCommand]
        private void CloseSidePane() => IsFormatBackgroundOpen = false;

        [RelayCommand]
        private void ToggleBold() =>
            RunOnEditor(editor =>
            {
                editor.SwitchBold(FormatContext);
                editorSyncNow();
            });

        [RelayCommand]
        private void ToggleItalic() =>
            RunOnEditor(editor =>
            {
                editor.SwitchItalic(FormatContext);
                editorSyncNow();
            });

        [RelayCommand]
        private void ToggleUnderline() =>
            RunOnEditor(editor =>
            {
                editor.SwitchUnderline(FormatContext);
                editorSyncNow();
            });

        [RelayCommand]
        private void ToggleStrikethrough() =>
            RunOnEditor(editor =>
            {
                editor.SwitchStrikethrough(FormatContext);
                editorSyncNow();
            });

        [RelayCommand]
        private void ToggleSuperscript() =>
            RunOnEditor(editor =>
            {
                editor.ToggleBaseline(
                    FormatContext,
                    editor.Baseline,
                    Baseline.Super);
                editorSyncNow();
            });

        [RelayCommand]
        private void ToggleSubscript() =>
            RunOnEditor(editor =>
            {
                editor.ToggleBaseline(
                    FormatContext,
                    editor.Baseline,
                    Baseline.Sub);
                editorSyncNow();
            });

        [RelayCommand]
        private void FontSize(string? sizeText) =>
            RunOnEditor(editor =>
            {
                // Invariant parsing means "10.5" is read the same on every locale; zero, negative
                // or unparsable sizes leave the text unchanged.
                if (double.TryParse(
                        sizeText,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out var size)
                    && size > 0)
                {
                    editor.ApplySize(FormatContext, size);
                    editorSyncNow();
                }
            });

        [RelayCommand]
        private void FontColor(string? color) =>
            RunOnEditor(editor =>
            {
                editor.ApplyColor(
                    FormatContext,
                    WpfColors.ToBrush(color, Theme.Value) ?? editor.Foreground);
                editorSyncNow();
            });

        [RelayCommand]
        private void HighlightColor(string? color) =>
            RunOnEditor(editor =>
            {
                editor.SwitchBackground(FormatContext, color);
                editorSyncNow();
            });

        // ---- Expanded text effects ----

        [RelayCommand]
        private void TextOutline(string? color) =>
            RunOnEditor(editor =>
            {
                // The brush is resolved once and shared by every selected box; a null result is
                // assigned as is.
                var outline = WpfColors.ToBrush(color, Theme.Value);
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.Outline = outline;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        [RelayCommand]
        private void TextGlow(string? color) =>
            RunOnEditor(editor =>
            {
                editor.SwitchTextGlow(color);
                editorSyncNow();
            });

        [RelayCommand]
        private void ClearFormatting() =>
            RunOnEditor(editor =>
            {
                editor.ResetStyling(FormatContext);
                editorSyncNow();
            });

        [RelayCommand]
        private void ChangeCase(string? mode) =>
            RunOnEditor(editor =>
            {
                editor.ChangeCase(mode ?? "sentence");
                editorSyncNow();
            });

        [RelayCommand]
        private void AlignText(string? direction) =>
            RunOnEditor(editor =>
            {
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.HorizontalAlignment = AlignMapper.ParaAlignmentOf(direction ?? "left");
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        [RelayCommand]
        private void SetList(string? kind) =>
            RunOnEditor(editor =>
            {
                editor.SetListFormat(kind ?? "none");
                editorSyncNow();
            });

        [RelayCommand]
        private void Indent(string? direction) =>
            RunOnEditor(editor =>
            {
                // Any value other than exactly "increase", null included, decreases the indent.
                editor.AdjustIndent(direction == "increase");
                editorSyncNow();
            });

        [RelayCommand]
        private void LineSpacing(object? value)
        {
            // Spacing is kept as tenths: 1.5 becomes 15 and 2 becomes 20. A bare int is taken as
            // already in tenths, and anything unparsable falls back to 10, that is single spacing.
            // Because the double parse is tried first, the text "15" means 15 lines, giving 150,
            // not 1.5 lines.
            var tenths = value switch
            {
                double d => (int)Math.Round(d * 10),
                int i => i,
                string s when double.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, out var d) => (int)Math.Round(d * 10),
                string s when int.TryParse(s, out var i) => i,
                _ => 10,
            };
            RunOnEditor(editor =>
            {
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.LineSpacingMult10 = tenths;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });
        }

        [RelayCommand]
        private void ParagraphSpacing(string? valueText)
        {
            // Unparsable text resets the space before to 0 rather than leaving it unchanged; only
            // SpaceBefore is set here.
            var spacing = double.TryParse(
                valueText,
                System.Globalization.CultureInfo.InvariantCulture,
                out var spacingValue)
                ? spacingValue
                : 0;

            RunOnEditor(editor =>
            {
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.SpaceBefore = spacing;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });
        }

        [RelayCommand]
        private void ParagraphDialog()
        {
            var editor = EditorSurface;
            if (editor is null || SelectedShape is not TextBox target)
            {
                return;
            }

            // The dialog opens with fixed spacing defaults rather than the target's current
            // values; only alignment comes from the selected box.
            var dialog = new ParagraphDialog
            {
                LineSpacing = 1d,
                SpaceBefore = 0,
                SpaceAfter = 8,
                Alignment = AlignMapper.StringEnumOf(target.HorizontalAlignment),
                Owner = Application.Current.MainWindow,
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var boxes = editor.SelectedTextBoxesOrEditing();
            foreach (var box in boxes)
            {
                // A null alignment from the dialog is treated as left.
                var chosen = AlignMapper.ParaAlignmentOf(
                    AlignMapper.StringEnumOf(dialog.SelectedAlignment ?? ParaAlign.Left)
                    ?? "left");
                // Converted to tenths as LineSpacing does, so 1.15 becomes 12 after rounding.
                box.LineSpacingMult10 = (int)Math.Round(dialog.SelectedLineSpacing * 10);
                box.SpaceBefore = dialog.SelectedSpaceBefore;
                box.SpaceAfter = dialog.SelectedSpaceAfter;
                box.HorizontalAlignment = chosen;
            }

            editor.FirePropertiesChanged();
            editorSyncNow();
        }

        [RelayCommand]
        private void VerticalAlignText(string? anchorText) =>
            RunOnEditor(editor =>
            {
                var direction = TextAlignHelpers.AnchorOf(anchorText);
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.VerticalAnchor = direction;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        [RelayCommand]
        private void TextColumns(string? columnsText) =>
            RunOnEditor(editor =>
            {
                // The column count is clamped to at least 1; both unparsable text and 0 or
                // negative values give a single column. Unlike its neighbours, this command does
                // not call editorSyncNow.
                editor.AdjustColumns(
                    Math.Max(1, int.TryParse(
                        columnsText,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out var columns)
                        ? columns
                        : 1));
            });

        [RelayCommand]
        private void CharacterSpacing(string? valueText)
        {
            var spacing = double.TryParse(
                valueText,
                System.Globalization.CultureInfo.InvariantCulture,
                out var spacingValue)
                ? spacingValue
                : 0;

            RunOnEditor(editor =>
            {
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.Spacing = spacing;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });
        }

        /// <summary>Sets a proofing language on the selected text (used for spell checking).</summary>
        [RelayCommand]
        private void SetProofingLanguage(string? language) =>
            RunOnEditor(editor =>
            {
                // Blank or whitespace input falls back to en-US.
                var tag = string.IsNullOrWhiteSpace(language) ? "en-US" : language!;
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.LanguageTag = tag;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        /// <summary>Opens the folder the spell-check dictionaries live in.</summary>
        [RelayCommand]
        private static void OpenDictionariesFolder()
        {
            var folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Dictionaries");
            // Created first so the opened folder always exists, even before any dictionary has
            // been added.
            System.IO.Directory.CreateDirectory(folder);
            PowerPointInterop.OpenExternal(folder);
        }

        [RelayCommand]
        private void ToggleAllCaps() =>
            RunOnEditor(editor =>
            {
                IReadOnlyList<EditorTextBox> targets = editor.SelectedTextBoxesOrEditing().ToArray();
                // A mixed selection is turned on for all; only when every box is already on does
                // the toggle turn them all off. The selection is copied to an array so it is
                // enumerated once for the test and once for the writes. The other multi-box
                // toggles below follow the same rule.
                bool more = targets.Any(box => !box.AllCaps);
                foreach (var box in targets)
                {
                    box.AllCaps = more;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        [RelayCommand]
        private void TextDirection(string? directionText) =>
            RunOnEditor(editor =>
            {
                var direction = AlignMapper.TextDirectionOf(directionText);
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.TextDirection = direction;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        [RelayCommand]
        private void TextReadingDirection(string? directionText) =>
            RunOnEditor(editor =>
            {
                var direction = AlignMapper.TextDirectionOf(directionText);
                foreach (var box in editor.SelectedTextBoxesOrEditing())
                {
                    box.TextReadingDirection = direction;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        [RelayCommand]
        private void ToggleAutoFit() =>
            RunOnEditor(editor =>
            {
                var targets = editor.SelectedTextBoxesOrEditing().ToArray();
                bool turningOn = targets.Any(t => !t.AutoFit);
                foreach (var t in targets)
                {
                    t.AutoFit = turningOn;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        [RelayCommand]
        private void ToggleShrinkOnOverflow() =>
            RunOnEditor(editor =>
            {
                var targets = editor.SelectedTextBoxesOrEditing().ToArray();
                bool turningOn = targets.Any(t => !t.ShrinkOnOverflow);
                foreach (var t in targets)
                {
                    t.ShrinkOnOverflow = turningOn;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        [RelayCommand]
        private void ToggleTextShadow() =>
            RunOnEditor(editor =>
            {
                var targets = editor.SelectedTextBoxesOrEditing().ToArray();
                bool turningOn = targets.Any(t => !t.HasTextShadow);
                foreach (var t in targets)
                {
                    t.HasTextShadow = turningOn;
                }

                editor.FirePropertiesChanged();
                editorSyncNow();
            });

        /// <summary>The symbol groups shipped with the app.</summary>
        public static IReadOnlyList<(string Label, string Chars, string Tooltip)> SymbolGroups { get; } =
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
            var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            client.DefaultRequestHeaders.UserAgent.ParseAdd("NortaRo/1.0");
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

        private static readonly TimeSpan HideDelay = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// A settable static hook, so the narration engine can be swapped process-wide; it defaults
        /// to SpeechNarration.Synthesize.
        /// </summary>
        public static Func<SpeechRequest, string, CancellationToken, string> SpeechSynthesizer { get; set; } =
            NortaRo.App.Services.Media.SpeechNarration.Synthesize;

        internal static bool HasPlaceholderKind(NortaRo.Core.Model.SlideLayout layout, NortaRo.Core.Model.PlaceholderKind kind)
            => layout.Placeholders.Any(ph => ph.Kind == kind);
    }
}
