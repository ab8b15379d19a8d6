using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// The shared Preview menu, built once in code and emitted into any
/// <see cref="ItemsControl"/> that asks for it: one ordered sequence of
/// entries, read once, emitted wherever asked.
/// </summary>
public static class PreviewMenu
{
    /// <summary>One menu row. A null <see cref="Header"/> is a separator.</summary>
    public sealed record Entry(
        string Header,
        string? Icon = null,
        string? Command = null,
        string? Parameter = null,
        string? Gesture = null,
        string? Tip = null);

    /// <summary>
    /// The whole Preview menu, in display order.
    /// </summary>
    public static IReadOnlyList<Entry> Entries { get; } =
    [
        new("Entire Project", Icon: "Icon.PreviewProject", Command: "PreviewCommand", Parameter: "Project", Gesture: "F12"),
        new("This Scene", Icon: "Icon.PreviewScene", Command: "PreviewCommand", Parameter: "Scene", Gesture: "Shift+F12"),
        new("This Slide", Icon: "Icon.PreviewSlide", Command: "PreviewCommand", Parameter: "Slide", Gesture: "Ctrl+F12"),
        new("From This Slide", Icon: "Icon.PreviewFromSlide", Command: "PreviewCommand", Parameter: "FromSlide",
            Tip: "Preview the whole course, starting on this slide"),
        new(null),
        new("Test in SCORM 1.2 Harness", Icon: "Icon.Lms", Command: "TestScormCommand", Parameter: "Scorm12",
            Tip: "Run the course as a SCORM 1.2 package in a fake LMS: learner data, resume, call log and suspend data size"),
        new("Test in SCORM 2004 Harness", Icon: "Icon.Lms", Command: "TestScormCommand", Parameter: "Scorm2004",
            Tip: "Run the course as a SCORM 2004 package in a fake LMS: learner data, resume, call log and suspend data size"),
    ];

    /// <summary>
    /// Replaces the items of <paramref name="menu"/> with the <see cref="Entries"/>:
    /// a separator for each entry without a header, otherwise a menu item with
    /// header, icon resource, bound command, gesture text and tooltip.
    /// </summary>
    public static void Fill(ItemsControl menu)
    {
        // Clearing first lets Fill run more than once on the same control without duplicating
        // rows.
        menu.Items.Clear();
        foreach (var entry in Entries)
        {
            if (entry.Header is null)
            {
                // Each Fill creates a new Separator, since one element instance cannot sit in two
                // menus.
                menu.Items.Add(new Separator());
                continue;
            }

            // The parameter is set even when null, so the separator-free rows all carry their
            // scope ("Project", "Scene", "Slide", "FromSlide") or SCORM version to the shared
            // command.
            var item = new Fluent.MenuItem { Header = entry.Header, CommandParameter = entry.Parameter };

            if (entry.Icon is not null)
            {
                // A resource reference, not a lookup, so the icon follows theme or dictionary
                // changes and a missing key leaves the item without an icon instead of throwing.
                item.SetResourceReference(MenuItem.IconProperty, entry.Icon);
            }

            if (entry.Command is not null)
            {
                // Bind, don't set: the command is resolved from the item's data context.
                item.SetBinding(MenuItem.CommandProperty, new System.Windows.Data.Binding(entry.Command));
            }

            if (entry.Gesture is not null)
            {
                // This is display text only; the keys themselves must be wired as input bindings
                // elsewhere to do anything.
                item.InputGestureText = entry.Gesture;   // Ctrl+S-style text at the right
            }

            if (entry.Tip is not null)
            {
                item.ToolTip = entry.Tip;
            }

            menu.Items.Add(item);
        }
    }

    // Standard="True" on an ItemsControl fills it from Entries.
    public static readonly DependencyProperty StandardProperty =
        DependencyProperty.RegisterAttached(
            "Standard", typeof(bool), typeof(PreviewMenu),
            new PropertyMetadata(false, static (d, e) =>
            {
                // Only a change to true fills the control; setting it back to false leaves the
                // items in place, and setting true again rebuilds them from scratch.
                if (e.NewValue is bool on && on && d is ItemsControl ic)
                {
                    Fill(ic);
                }
            }));

    /// <summary>
    /// Standard accessors for the attached property, used by XAML.
    /// </summary>
    public static bool GetStandard(DependencyObject d) => (bool)d.GetValue(StandardProperty);
    public static void SetStandard(DependencyObject d, bool v) => d.SetValue(StandardProperty, v);
}
