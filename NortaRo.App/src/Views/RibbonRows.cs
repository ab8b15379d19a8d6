using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Fluent;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// Lays out ribbon property rows with their captions in their own left-hand column, so every input control starts
/// at one shared line regardless of how long each caption is.
/// </summary>
public static class RibbonRows
{
    public const double ControlWidth = 140;
    public const double NumberWidth = 96;
    public const double IconSize = 16;

    /// <summary>Tags caption grids so <see cref="Align"/> can find and measure them.</summary>
    private const string CaptionGroup = "RibbonRowCaption";

    /// <summary>
    /// Adds one editor as a captioned row. Rows whose caption already names the action reuse its glyph, so the row reads
    /// as one item rather than a label on top of a duplicate icon.
    /// </summary>
    public static void Add(RibbonGroupBox group, PropertyEditor editor, string sectionIcon, string? rowIcon = null)
    {
        // The explicit row icon wins, then the editor's own icon, then a glyph looked up from the
        // caption; null leaves an empty glyph.
        var icon = rowIcon ?? editor.Icon ?? LabelIcons.GetValueOrDefault(editor.Label);
        switch (editor)
        {
            case NumberEditor n:
                group.Items.Add(Row(icon, n.Label, Number(n), n.Hint));
                break;
            case PairEditor p:
                // One row per axis, each captioned from the editor's own first and second labels.
                group.Items.Add(Row(icon, $"{p.Label} {p.FirstLabel}", Number(p, true), p.Hint));
                group.Items.Add(Row(icon, $"{p.Label} {p.SecondLabel}", Number(p, false), p.Hint));
                break;
            case TextEditor t:
                group.Items.Add(Row(icon, t.Label, Text(t), t.Hint));
                break;
            // Only plain text choices become a combo row; any option with an icon, or segmented
            // mode, falls to the next case.
            case ChoiceEditor c when !c.Segmented && c.Options.All(o => o.Icon is null):
                group.Items.Add(Row(icon, c.Label, Choice(c), c.Hint));
                break;
            case ChoiceEditor:
                // Choices that carry glyphs and segmented pickers already show what they are.
                RibbonSectionHost.AddEditor(group, editor, rowIcon ?? sectionIcon);
                // When that editor is a dropdown, keep its caption visible.
                if (group.Items.Count > 0 && group.Items[group.Items.Count - 1] is DropDownButton drop)
                    RibbonAdaptive.SetKeepCaption(drop, true);
                break;
            case ColorEditor col:
                group.Items.Add(Row(icon, col.Label, Color(col), col.Hint));
                break;
            case BoolEditor b:
                // The toggle carries its own text, so the row has no separate caption.
                group.Items.Add(Row(icon, null, Check(b), b.Hint ?? b.Label));
                break;
            default:
                RibbonSectionHost.AddEditor(group, editor, rowIcon ?? sectionIcon);
                break;
        }
    }

    /// <summary>
    /// Gives every row one caption measure and every control one field width across the whole group, so the column
    /// boundary lands at the same line everywhere. Safe to rerun.
    /// </summary>
    public static void Align(RibbonGroupBox group)
    {
        // Only grids built by Row carry this tag, so groups mixed with other items align just
        // their captioned rows.
        var rows = group.Items.OfType<Grid>().Where(g => Equals(g.Tag, CaptionGroup)).ToList();
        var hasIcons = rows.Any(r => r.Children.OfType<Image>().Any(i => i.Source is not null));
        var captions = rows.SelectMany(r => r.Children.OfType<TextBlock>().Where(t => Grid.GetColumn(t) == 1)).ToList();
        // With no captions, the caption column collapses to zero width.
        var width = captions.Count == 0 ? 0 : captions.Max(CaptionWidth);
        foreach (var row in rows)
        {
            // The icon column is 22, which is IconSize plus 6. It collapses when no row in the
            // group shows a glyph, so captions are not indented past blank space.
            row.ColumnDefinitions[0].Width = hasIcons ? new GridLength(22) : new GridLength(0);
            row.ColumnDefinitions[1].Width = new GridLength(width);
        }
        // Give every combo and text field one width: the widest combo item plus room for the arrow, kept between the
        // standard field width and 180.
        var controls = rows.SelectMany(r => r.Children.OfType<FrameworkElement>()
            .Where(c => Grid.GetColumn(c) == 2 && c is System.Windows.Controls.ComboBox or System.Windows.Controls.TextBox)).ToList();
        // 36 leaves room for the arrow and padding. With no combos, or items narrower than 104,
        // the width stays at 140; otherwise it is capped at 180.
        var field = Math.Clamp(Math.Ceiling(controls.OfType<System.Windows.Controls.ComboBox>()
            .Select(cb => ComboFit.WidestItem(cb) is double w ? w + 36 : 0).DefaultIfEmpty(0).Max()),
            ControlWidth, 180);
        // This overrides the per-control widths set in Row, including number fields that happen to
        // be text boxes.
        foreach (var control in controls) control.Width = field;
    }

    internal static double CaptionWidth(TextBlock t)
    {
        var family = t.FontFamily ?? SystemFonts.MessageFontFamily;
        var typeface = new Typeface(family, t.FontStyle, t.FontWeight, t.FontStretch);
        var measured = new FormattedText(t.Text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            typeface, t.FontSize, Brushes.Black, 1).WidthIncludingTrailingWhitespace;
        // The extra 2 plus ceiling guards against subpixel clipping. For example, 61.3 becomes 62
        // + 8 right margin + 2 = 72.
        return Math.Ceiling(measured) + t.Margin.Left + t.Margin.Right + 2;
    }

    /// <summary>The captioned row shell: a quiet 16-pixel glyph, the secondary caption, and the control.</summary>
    public static Grid Row(string? icon, string? caption, FrameworkElement control, string? tip)
    {
        var row = new Grid
        {
            Tag = CaptionGroup,
            Height = 24,
            Margin = new Thickness(2, 1, 6, 1),
            ToolTip = tip
        };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IconSize + 6) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The star column takes up slack, so the row's extra width goes after the control instead
        // of stretching it.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var glyph = new Image
        {
            Source = RibbonSectionHost.Find(icon) as ImageSource,
            Width = IconSize,
            Height = IconSize,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        RenderOptions.SetBitmapScalingMode(glyph, BitmapScalingMode.HighQuality);
        row.Children.Add(glyph);

        if (caption is not null)
        {
            var captionText = new TextBlock
            {
                Text = caption,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
                FontSize = 12
            };
            // Captions use the muted secondary text colour.
            captionText.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
            Grid.SetColumn(captionText, 1);
            row.Children.Add(captionText);
            // Number fields are narrower than other inputs; Align may later widen combos and text
            // boxes.
            control.Width = control is ScrubField ? NumberWidth : ControlWidth;
            // Screen readers get the caption as the control name, since the caption is a separate
            // TextBlock.
            AutomationProperties.SetName(control, caption);
            Grid.SetColumn(control, 2);
        }
        else
        {
            // A check box names itself and spans the caption and control columns.
            control.MinWidth = ControlWidth;
            Grid.SetColumn(control, 1);
            Grid.SetColumnSpan(control, 2);
        }
        control.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(control);
        return row;
    }

    private static ScrubField Number(PairEditor p, bool first)
    {
        var field = RibbonSectionHost.PairField(p, first, (first ? p.First : p.Second).Label);
        // The row caption replaces the field's built-in label, so the label is cleared to avoid
        // showing it twice.
        field.Label = null;
        field.Margin = new Thickness(0);
        return field;
    }

    private static ScrubField Number(NumberEditor n)
    {
        var field = RibbonSectionHost.Field(n, n.Label);
        field.Label = null;
        field.Margin = new Thickness(0);
        return field;
    }

    private static System.Windows.Controls.TextBox Text(TextEditor t)
    {
        var box = new System.Windows.Controls.TextBox
        {
            VerticalContentAlignment = VerticalAlignment.Center,
            Height = 22
        };
        box.ToolTip = t.Hint ?? t.Placeholder ?? t.Label;
        box.Tag = t.Placeholder;
        // Edits are committed on focus loss, not per keystroke, so typing does not push partial
        // values.
        box.SetBinding(System.Windows.Controls.TextBox.TextProperty, new Binding(nameof(TextEditor.Value)) { Source = t, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
        return box;
    }

    private static System.Windows.Controls.ComboBox Choice(ChoiceEditor c)
    {
        var box = new System.Windows.Controls.ComboBox { IsEditable = false };
        box.DisplayMemberPath = nameof(ChoiceOption.Label);
        box.Height = 22;
        box.ToolTip = c.Hint ?? c.Label;
        RibbonSectionHost.BindOptions(box, c);
        RibbonSectionHost.Listen(c, (_, e) =>
        {
            if (e.PropertyName == nameof(ChoiceEditor.Placeholder)) Combo.SetPlaceholder(box, c.Placeholder);
            else if (string.IsNullOrEmpty(e.PropertyName)) RibbonSectionHost.BindOptions(box, c);
        });
        return box;
    }

    private static NortaRo.Wpf.Controls.ColorPicker Color(ColorEditor c)
    {
        var picker = new NortaRo.Wpf.Controls.ColorPicker
        {
            AllowNone = c.AllowNone,
            AllowAlpha = c.AllowAlpha,
            Theme = c.Theme,
            ToolTip = c.Hint ?? c.Label,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // When the editor is retargeted, the picker's options follow the new target.
        RibbonSectionHost.OnRetarget(c, () =>
        {
            picker.AllowNone = c.AllowNone;
            picker.AllowAlpha = c.AllowAlpha;
            picker.Theme = c.Theme;
        });
        picker.SetBinding(NortaRo.Wpf.Controls.ColorPicker.SelectedColorProperty,
            new Binding(nameof(ColorEditor.Value)) { Source = c, Mode = BindingMode.TwoWay });
        picker.SetBinding(NortaRo.Wpf.Controls.ColorPicker.IsMixedProperty,
            new Binding(nameof(ColorEditor.IsMixed)) { Source = c });
        return picker;
    }

    private static Fluent.CheckBox Check(BoolEditor b)
    {
        var check = new Fluent.CheckBox
        {
            Header = b.Text ?? b.Label,
            IsThreeState = false,
            SizeDefinition = "Middle",
            ToolTip = b.Hint ?? b.Label
        };
        AutomationProperties.SetName(check, b.Text ?? b.Label);
        // Kept in step with the editor by hand.
        var updating = false;
        void Sync()
        {
            // The flag stops a programmatic IsChecked change from writing back into the editor.
            updating = true;
            check.IsChecked = b.Value;
            updating = false;
        }
        Sync();
        // Click fires only on user interaction, and a null state is written as false.
        check.Click += (_, _) => { if (!updating) b.Value = check.IsChecked ?? false; };
        RibbonSectionHost.Listen(b, (_, e) => { if (e.PropertyName is nameof(BoolEditor.Value) or "" or null) Sync(); });
        return check;
    }

    /// <summary>Glyphs for the caption vocabulary the values pane already uses, so a row's icon matches its peers.</summary>
    private static readonly Dictionary<string, string> LabelIcons = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["Name"] = "Icon.Rename",
        ["Initial state"] = "Icon.States",
        ["Lock"] = "Icon.Lock",
        ["Locked"] = "Icon.Lock",
        ["Start"] = "Icon.Timer",
        ["Duration"] = "Icon.Timer",
        ["Show until end"] = "Icon.Timeline",
        ["Until end"] = "Icon.Timeline",
        ["Alt text"] = "Icon.AltText",
        ["Tooltip"] = "Icon.Tooltip",
    };
}
