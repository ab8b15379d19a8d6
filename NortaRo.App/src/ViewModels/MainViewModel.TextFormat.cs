/*
 * The formatting half of the main view model. It exposes toolbar state for character, paragraph
 * and text-box formatting, plus the relay commands that change that state. While Editing, most
 * getters read the live editor's SelectionFormat; otherwise they derive a value from the selected
 * objects through SharedRunValue, AllRuns, FirstParagraph or FirstText. Setters and commands
 * funnel into ApplyRun, ApplyParagraph or ApplyText, or build SetPropertyCommand lists wrapped in
 * one CompositeCommand. Each change runs through Document.Execute, after which the undo merge is
 * sealed. RaiseTextFormat re-announces every one of these properties so that bound controls
 * re-read them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Text;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel
{
    // ---- formatting ----

    void ApplyText(Func<RichText, RichText> change, string description)
    {
        // With no document or an empty selection nothing is built and nothing reaches the undo
        // stack.
        if (Document == null || Document.Selection.IsEmpty) return;
        // A text edit still open on the canvas is committed before the whole-box format is
        // computed from the model.
        if (Editing && TextTarget is SlideCanvas liveCanvas) liveCanvas.CommitTextEdit();
        // Format builds one command across every selected item, reading each item's state through
        // Document.StateFor; a null result is treated as nothing to do.
        var command = RichTextEditing.Format(Document.Selection.Items, Document.StateFor, change, description);
        if (command == null) return;
        Document.Execute(command);
        // Each press is its own undo step.
        Document.Undo.SealMerge();
    }

    /// <summary>The typing/selection formatting toolbar state: the editor's format, else the
    /// selection's runs.</summary>
    public string? FontFamilyValue
    {
        // Outside editing, a run with no family of its own counts as the theme body font, so an
        // unset run and a run set explicitly to that font agree on one shared value.
        get => Editing
            ? TextTarget!.SelectionFormat?.FontFamily
            : SharedRunValue(r => r.FontFamily ?? Document!.Project.Theme.BodyFont);
        set
        {
            // Blank names and the value already shown are ignored, so a combo box writing back its
            // current text adds no undo step.
            if (!string.IsNullOrWhiteSpace(value) && value != FontFamilyValue)
                ApplyRun(new RunFormat { FontFamily = value }, "Change Font");
        }
    }

    public double? FontSizeValue
    {
        get => Editing ? TextTarget!.SelectionFormat?.FontSize : SharedRunValue(r => (double?)r.FontSize);
        set
        {
            // The pattern rejects null, zero and negative sizes.
            if (value is > 0 && value != FontSizeValue)
                ApplyRun(new RunFormat { FontSize = value }, "Change Font Size");
        }
    }

    public bool IsBold
    {
        // While editing, a missing SelectionFormat reads as false because of the == true
        // comparison.
        get => Editing ? TextTarget!.SelectionFormat?.Bold == true : AllRuns(r => r.Bold);
        set => ApplyRun(new RunFormat { Bold = value }, value ? "Bold" : "Not Bold");
    }

    public bool IsItalic
    {
        get => Editing ? TextTarget!.SelectionFormat?.Italic == true : AllRuns(r => r.Italic);
        set => ApplyRun(new RunFormat { Italic = value }, value ? "Italic" : "Not Italic");
    }

    public bool IsUnderline
    {
        get => Editing ? TextTarget!.SelectionFormat?.Underline == true : AllRuns(r => r.Underline);
        set => ApplyRun(new RunFormat { Underline = value }, value ? "Underline" : "No Underline");
    }

    public bool IsStrikethrough
    {
        get => Editing ? TextTarget!.SelectionFormat?.Strikethrough == true : AllRuns(r => r.Strikethrough);
        // Unlike bold, italic and underline, the undo description is the same whether the effect
        // is turned on or off.
        set => ApplyRun(new RunFormat { Strikethrough = value }, "Strikethrough");
    }

    public bool IsSuperscript
    {
        // Superscript is always read from the selection's runs, even while editing, because it has
        // no editor-format branch.
        get => AllRuns(r => r.Baseline == TextBaseline.Superscript);
        // Superscript and subscript share the Baseline field, so turning one on replaces the
        // other, and turning either off writes Normal.
        set => ApplyRun(new RunFormat { Baseline = value ? TextBaseline.Superscript : TextBaseline.Normal }, "Superscript");
    }

    public bool IsSubscript
    {
        get => AllRuns(r => r.Baseline == TextBaseline.Subscript);
        set => ApplyRun(new RunFormat { Baseline = value ? TextBaseline.Subscript : TextBaseline.Normal }, "Subscript");
    }

    public bool IsTextShadow
    {
        get => AllRuns(r => r.Shadow);
        set => ApplyRun(new RunFormat { Shadow = value }, "Text Shadow");
    }

    /// <summary>The paragraph alignment: the editor's format while editing, else the
    /// selection's first paragraph.</summary>
    public TextAlign? AlignValue => Editing ? TextTarget!.SelectionFormat?.Align : FirstParagraph?.Align;

    /// <summary>The selection's vertical alignment, from its first shape that has one.</summary>
    public VerticalTextAlign? VerticalAlignValue => FirstText?.VerticalAlign;

    /// <summary>The selection's first paragraph's line-height multiplier.</summary>
    public double? LineSpacingValue => FirstParagraph?.LineHeight;

    /// <summary>Whether the selection's boxes grow with their text. Reads the primary
    /// selection; writing sets every fitting shape in the selection as one undo step.</summary>
    public bool IsAutoFit
    {
        // Only the primary selected item is read, even when several items are selected.
        get => ((Document?.Selection.Primary) is { } p) && TextAutoFit.ResizesToFit(p);
        set
        {
            if (Document == null) return;
            // Only items that TextAutoFit accepts take part; when none qualify the setter leaves
            // the document unchanged.
            var fitting = Document.Selection.Items.Where(TextAutoFit.CanResizeToFit).ToList();
            if (fitting.Count == 0) return;
            if (Editing && TextTarget is SlideCanvas liveCanvas) liveCanvas.CommitTextEdit();
            var commands = new List<IModelCommand>();
            foreach (var item in fitting)
            {
                // Text boxes get both AutoHeight and HeightMode written, while other fitting items
                // only get HeightMode.
                if (item is TextBoxObject) commands.Add(SetPropertyCommand.Create(item, nameof(TextBoxObject.AutoHeight), value));
                commands.Add(SetPropertyCommand.Create(item, nameof(SlideObject.HeightMode),
                    value ? SizeMode.AutoFitToText : SizeMode.Manual));
            }
            // Resizing to fit and shrinking to fit cannot both be on.
            if (value && RichTextEditing.Format(fitting, Document.StateFor,
                t => RichTextEditing.WithShrinkOnOverflow(t, false), "Do Not Shrink") is { } shrink)
                commands.Add(shrink);
            // All property writes and the shrink change form one undo step, and the three linked
            // properties are re-announced afterwards.
            Document.Execute(new CompositeCommand(value ? "Resize Shape to Fit Text" : "Do Not Autofit", commands));
            Document.Undo.SealMerge();
            OnPropertyChanged(nameof(IsAutoFit));
            OnPropertyChanged(nameof(IsShrinkOnOverflow));
            OnPropertyChanged(nameof(AutofitChoice));
        }
    }

    /// <summary>
    /// The ribbon's three exclusive Autofit answers: the box grows with its text, the box
    /// keeps its size and text shrinks to it, or no automatic corrections.
    /// </summary>
    public string AutofitChoice
    {
        // When resize-to-fit reads true, it wins over shrink, so the answer is always exactly one
        // of the three strings.
        get => IsAutoFit ? "resize" : IsShrinkOnOverflow ? "shrink" : "none";
        set
        {
            // Choosing the current answer does nothing; this stops a binding write-back from
            // creating a command.
            if (value == AutofitChoice) return;
            // Any value other than "resize" or "shrink", including null, turns off resize-to-fit
            // if it is on, and otherwise turns off shrinking.
            if (value == "resize") IsAutoFit = true;
            else if (value == "shrink") IsShrinkOnOverflow = true;
            else if (IsAutoFit) IsAutoFit = false;
            else IsShrinkOnOverflow = false;
            OnPropertyChanged(nameof(AutofitChoice));
        }
    }

    public bool IsShrinkOnOverflow
    {
        // Reads only the first text object, and false when there is none.
        get => FirstText?.ShrinkOnOverflow == true;
        set
        {
            // TextObjects is enumerated several times below; an empty sequence ends the setter
            // before any edit is committed.
            if (Document == null || !TextObjects.Any()) return;
            if (Editing && TextTarget is SlideCanvas liveCanvas) liveCanvas.CommitTextEdit();
            var commands = new List<IModelCommand>();
            if (RichTextEditing.Format(TextObjects.ToList(), Document.StateFor,
                t => RichTextEditing.WithShrinkOnOverflow(t, value), value ? "Shrink Text on Overflow" : "Do Not Autofit") is { } edit)
                commands.Add(edit);
            // Turning shrink on also clears resizing: text boxes that grow by either flag go to
            // Manual with AutoHeight off, and shapes that resize to fit go to Manual.
            if (value)
            {
                // Shrinking to fit turns resizing to fit off.
                foreach (var box in TextObjects.OfType<TextBoxObject>()
                    .Where(b => b.AutoHeight || b.HeightMode == SizeMode.AutoFitToText))
                {
                    commands.Add(SetPropertyCommand.Create(box, nameof(TextBoxObject.AutoHeight), false));
                    commands.Add(SetPropertyCommand.Create(box, nameof(SlideObject.HeightMode), SizeMode.Manual));
                }
                foreach (var shape in TextObjects.OfType<ShapeObject>().Where(TextAutoFit.ResizesToFit))
                    commands.Add(SetPropertyCommand.Create(shape, nameof(SlideObject.HeightMode), SizeMode.Manual));
            }
            // When neither the text edit nor any property write applies, nothing is executed and
            // no properties are re-announced.
            if (commands.Count == 0) return;
            Document.Execute(new CompositeCommand(
                value ? "Shrink Text on Overflow" : "Do Not Autofit", commands));
            Document.Undo.SealMerge();
            OnPropertyChanged(nameof(IsShrinkOnOverflow));
            OnPropertyChanged(nameof(IsAutoFit));
            OnPropertyChanged(nameof(AutofitChoice));
        }
    }

    /// <summary>
    /// Called whenever the selection or editor format may have changed; it first adds an unlisted
    /// font to FontNames, comparing case-insensitively so that "arial" does not duplicate "Arial".
    /// </summary>
    void RaiseTextFormat()
    {
        // Fonts added after the toolbar's default list still show in the box.
        if (FontFamilyValue is { Length: > 0 } font
            && !FontNames.Contains(font, StringComparer.OrdinalIgnoreCase)) FontNames.Add(font);
        foreach (var name in new[]
        {
            nameof(FontFamilyValue), nameof(FontSizeValue), nameof(IsBold), nameof(IsItalic),
            nameof(IsUnderline), nameof(IsStrikethrough), nameof(IsSuperscript), nameof(IsSubscript),
            nameof(IsTextShadow), nameof(AlignValue), nameof(VerticalAlignValue), nameof(LineSpacingValue),
            nameof(IsAutoFit), nameof(IsShrinkOnOverflow), nameof(AutofitChoice),
        })
            OnPropertyChanged(name);
    }

    /// <summary>
    /// Each toggle reads the getter and writes its negation; with a mixed selection AllRuns reads
    /// false, so the first press turns the style on for every run.
    /// </summary>
    [RelayCommand]
    void ToggleBold() => IsBold = !IsBold;

    [RelayCommand]
    void ToggleItalic() => IsItalic = !IsItalic;

    [RelayCommand]
    void ToggleUnderline() => IsUnderline = !IsUnderline;

    [RelayCommand]
    void ToggleStrikethrough() => IsStrikethrough = !IsStrikethrough;

    [RelayCommand]
    void ToggleSuperscript() => IsSuperscript = !IsSuperscript;

    [RelayCommand]
    void ToggleSubscript() => IsSubscript = !IsSubscript;

    /// <summary>
    /// Only "-" steps the size down; any other argument, null included, steps it up by one
    /// FontSizeStep.
    /// </summary>
    [RelayCommand]
    void FontSize(string delta) =>
        ApplyRun(new RunFormat { FontSizeStep = delta == "-" ? -1 : 1 },
            delta == "-" ? "Shrink Font" : "Grow Font");

    /// <summary>A color from the font color picker, or an empty string when none is given.</summary>
    [RelayCommand]
    void FontColor(string? color) => ApplyRun(new RunFormat { Color = color ?? string.Empty }, "Font Color");

    /// <summary>
    /// As with the font color, a null color is passed to ApplyRun as an empty string.
    /// </summary>
    [RelayCommand]
    void HighlightColor(string? color) => ApplyRun(new RunFormat { Highlight = color ?? string.Empty }, "Highlight");

    [RelayCommand]
    void TextOutline(string? color) => ApplyRun(new RunFormat { OutlineColor = color ?? string.Empty }, "Text Outline");

    [RelayCommand]
    void TextGlow(string? color) => ApplyRun(new RunFormat { GlowColor = color ?? string.Empty }, "Text Glow");

    [RelayCommand]
    void ClearFormatting() => ApplyRun(new RunFormat { Clear = true }, "Clear Formatting");

    /// <summary>Cycles the case: lower to upper, upper to title, mixed to lower.</summary>
    public static string CycleCase(string s) => !s.Any(char.IsUpper) ? s.ToUpper(CultureInfo.CurrentCulture)
        : !s.Any(char.IsLower) ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower(CultureInfo.CurrentCulture))
        : s.ToLower(CultureInfo.CurrentCulture);

    /// <summary>
    /// Worked cases: "cycle" turns "hello" into "HELLO", "HELLO" into "Hello" and "Hello" back into
    /// "hello". Title case lowercases first, because ToTitleCase leaves all-uppercase words
    /// unchanged. Any other mode, null included, gives sentence case, so "hELLO wORLD" becomes
    /// "Hello world". Toggle leaves caseless characters such as digits as they are.
    /// </summary>
    [RelayCommand]
    void ChangeCase(string? mode) => ApplyRun(new RunFormat
    {
        Case = mode switch
        {
            "lower" => s => s.ToLower(CultureInfo.CurrentCulture),
            "upper" => s => s.ToUpper(CultureInfo.CurrentCulture),
            "title" => s => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower(CultureInfo.CurrentCulture)),
            "toggle" => s => new string(s.Select(c => char.IsUpper(c)
                ? char.ToLower(c, CultureInfo.CurrentCulture) : char.ToUpper(c, CultureInfo.CurrentCulture)).ToArray()),
            "cycle" => CycleCase,
            _ => s => s.Length == 0 ? s : char.ToUpper(s[0], CultureInfo.CurrentCulture) + s[1..].ToLower(CultureInfo.CurrentCulture),
        },
    }, "Change Case");

    [RelayCommand]
    void AlignText(string? align)
    {
        // Strings that do not parse as a TextAlign are ignored without a status message.
        if (!Enum.TryParse<TextAlign>(align, out var a)) return;
        ApplyParagraph(p => { p.Align = a; return p; }, $"Align Text {a}");
    }

    [RelayCommand]
    void SetList(string? style)
    {
        // A null or unknown style resolves to None, which removes the list.
        var list = Enum.TryParse<ListStyle>(style, out var l) ? l : ListStyle.None;
        // A toggle button, not a radio: pressing the active level turns the list off.
        if (!Editing && FirstParagraph?.List == list && list != ListStyle.None) list = ListStyle.None;
        ApplyParagraph(p =>
        {
            p.List = list;
            // A picture bullet is cleared whenever the list style is set, and removing the list
            // also resets the nesting level to 0.
            p.ListPicture = null;
            if (list == ListStyle.None) p.ListLevel = 0;
            return p;
        }, list == ListStyle.None ? "Remove List" : $"List {list}");
    }

    [RelayCommand]
    void Indent(string? dir)
    {
        var inc = dir != "-";
        ApplyParagraph(p =>
        {
            // List paragraphs move one level within 0 to 8, and other paragraphs move the left
            // indent by 24 with a floor of 0. For example, a left indent of 12 decreased gives
            // Max(0, -12) = 0.
            if (p.List != ListStyle.None) p.ListLevel = Math.Clamp(p.ListLevel + (inc ? 1 : -1), 0, 8);
            else p.IndentLeft = Math.Max(0, p.IndentLeft + (inc ? 24 : -24));
            return p;
        }, inc ? "Increase Indent" : "Decrease Indent");
    }

    [RelayCommand]
    void LineSpacing(object? value)
    {
        // A double is used as is, and a string is parsed with invariant culture. Anything else
        // falls back to 1.2, so "1,5" fails to parse and gives 1.2.
        var v = value switch { double d => d, string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => d, _ => 1.2 };
        // Clearing LineSpacingExact leaves the multiplier as the only line-spacing value on the
        // paragraph.
        ApplyParagraph(p => { p.LineHeight = v; p.LineSpacingExact = null; return p; }, "Line Spacing");
    }

    [RelayCommand]
    void ParagraphSpacing(string? which) => ApplyParagraph(p =>
    {
        switch (which)
        {
            // Spacing moves in steps of 6, and decreases floor at 0. An unknown argument leaves
            // the paragraph unchanged but still goes through ApplyParagraph.
            case "before+": p.SpaceBefore += 6; break;
            case "before-": p.SpaceBefore = Math.Max(0, p.SpaceBefore - 6); break;
            case "after+": p.SpaceAfter += 6; break;
            case "after-": p.SpaceAfter = Math.Max(0, p.SpaceAfter - 6); break;
        }
        return p;
    }, "Paragraph Spacing");

    [RelayCommand]
    void ParagraphDialog() => ShowFormatDialog("Paragraph");

    [RelayCommand]
    void VerticalAlignText(string? v)
    {
        if (!Enum.TryParse<VerticalTextAlign>(v, out var va)) return;
        if (Editing && TextTarget is SlideCanvas liveCanvas) liveCanvas.CommitTextEdit();
        ApplyText(t => RichTextEditing.WithVerticalAlign(t, va), $"Align Text {va}");
    }

    [RelayCommand]
    void TextColumns(string? count)
    {
        if (!int.TryParse(count, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) return;
        if (Editing && TextTarget is SlideCanvas liveCanvas) liveCanvas.CommitTextEdit();
        // The column count is held to the range 1 to 6, so "0" gives one column and "10" gives
        // six; the current column spacing is kept.
        n = Math.Clamp(n, 1, 6);
        ApplyText(t => RichTextEditing.WithColumns(t, n, t.ColumnSpacing), n == 1 ? "One Column" : $"{n} Columns");
    }

    [RelayCommand]
    void CharacterSpacing(string? px) =>
        ApplyRun(new RunFormat
        {
            CharacterSpacing = double.TryParse(px, NumberStyles.Float, CultureInfo.InvariantCulture, out var s) ? s : 0,
        }, "Character Spacing");

    [RelayCommand]
    void SetProofingLanguage(string? code)
    {
        // A blank code gives an empty tag, which the status text reports as the course language.
        // "zxx" is kept verbatim, and any other code goes through LanguageCatalog.Normalize, where
        // null means the code is unknown.
        var tag = string.IsNullOrWhiteSpace(code) ? string.Empty
            : code.Trim().Equals("zxx", StringComparison.OrdinalIgnoreCase)
                ? "zxx" : LanguageCatalog.Normalize(code);
        // An unknown code changes no text and only reports the problem in the status bar.
        if (tag == null)
        {
            StatusText = "Unknown language code: " + code;
            return;
        }
        ApplyRun(new RunFormat { Language = tag }, "Proofing Language");
        // The status message distinguishes the course language, no checking, and a named language,
        // and it warns when no dictionary for that tag is available.
        StatusText = tag.Length == 0 ? "Proofing language: course language"
            : tag == "zxx" ? "Spelling is not checked in the selected text"
            : "Proofing language: " + LanguageCatalog.DisplayName(tag)
                + (SpellService.Dictionaries.IsAvailable(tag) ? string.Empty
                    : " (no dictionary installed: spelling is not checked)");
    }

    [RelayCommand]
    void OpenDictionariesFolder()
    {
        var folder = SpellDictionaries.DefaultFolder;
        try
        {
            // The folder is created first, so Explorer opens an existing directory even on first
            // use.
            Directory.CreateDirectory(folder);
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException
                                      or UnauthorizedAccessException)
        {
            // Only the launch and file-system failures listed above become an error dialog; any
            // other exception propagates.
            _dialogs.ShowError($"Could not open the dictionaries folder: {ex.Message}");
        }
    }

    [RelayCommand]
    void ToggleAllCaps() => ApplyRun(new RunFormat { AllCaps = FirstRun?.AllCaps != true }, "All Caps");

    [RelayCommand]
    void TextDirection(string? d)
    {
        if (!Enum.TryParse<TextDirection>(d, out var dir)) return;
        if (Editing && TextTarget is SlideCanvas liveCanvas) liveCanvas.CommitTextEdit();
        ApplyText(t => RichTextEditing.WithDirection(t, dir), "Text Direction");
    }

    [RelayCommand]
    void TextReadingDirection(string? d)
    {
        if (Document == null || !Enum.TryParse<TextReadingDirection>(d, out var dir)) return;
        // The course's own direction is passed along so that TextBidi can resolve the reading
        // direction against it.
        var courseRtl = CourseDirection.IsRightToLeft(Document.Project);
        // Values other than LeftToRight and RightToLeft get the course-language description.
        ApplyText(t => TextBidi.WithReadingDirection(t, dir, courseRtl), dir switch
        {
            NortaRo.Core.Model.TextReadingDirection.LeftToRight => "Left-to-Right Text",
            NortaRo.Core.Model.TextReadingDirection.RightToLeft => "Right-to-Left Text",
            _ => "Text Direction From Course Language",
        });
    }

    [RelayCommand]
    void ToggleAutoFit() => IsAutoFit = !IsAutoFit;

    [RelayCommand]
    void ToggleShrinkOnOverflow() => IsShrinkOnOverflow = !IsShrinkOnOverflow;

    /// <summary>
    /// The toggle negates whatever AllRuns reports for shadows, so a partly shadowed selection gets
    /// shadows on every run.
    /// </summary>
    [RelayCommand]
    void ToggleTextShadow() => IsTextShadow = !IsTextShadow;

    /// <summary>Whether the current slide's transition takes a direction at all.</summary>
    public bool TransitionHasDirection => Document?.CurrentSlide is { } s
        && SlideTransition.HasDirection(s.Transition.Kind);

    /// <summary>The current slide's transition direction, read by the toolbar picker.</summary>
    public AnimationDirection TransitionDirection => Document?.CurrentSlide?.Transition.Direction ?? default;
}
