using System;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;
using Fluent;
using System.Windows.Controls;
using ComboBox = System.Windows.Controls.ComboBox;
using Panel = System.Windows.Controls.Panel;

namespace NortaRo.App.Views;

/// <summary>
/// Sizes a group of <see cref="ComboBox"/>es to the width of their widest item so every
/// option reads in full when the list is open. Opt in per box with
/// <see cref="GroupProperty"/>; boxes that share a group name are all sized to the
/// largest unroll width in that group, which keeps matched pairs (e.g. Layout Profile /
/// Render Mode) the same width rather than each fitting to its own options.
/// </summary>
public static class RibbonComboFit
{
    /// <summary>Joins the boxes that should share one width.</summary>
    public static readonly DependencyProperty GroupProperty =
        DependencyProperty.RegisterAttached(
            "Group",
            typeof(string),
            typeof(RibbonComboFit),
            new PropertyMetadata(null, OnGroupChanged));

    // The list can grow after the dropdown has gone up (item sources, localisation), so
    // remember each box's handler and refit whenever its Items change.
    static readonly ConditionalWeakTable<ComboBox, NotifyCollectionChangedEventHandler> Handlers = new();

    /// <summary>Room for the chevron and the field's own border and focus ring, on top of the widest item.</summary>
    public const double Chrome = 34;

    /// <summary>A sensible floor for a box whose items are all empty.</summary>
    public const double MinInputWidth = 64;

    public static string? GetGroup(DependencyObject d) => (string?)d.GetValue(GroupProperty);
    public static void SetGroup(DependencyObject d, string? v) => d.SetValue(GroupProperty, v);

    static void OnGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only Fluent combo boxes carry the input width that Fit sets, so any other target is
        // ignored.
        if (d is not Fluent.ComboBox combo)
        {
            return;
        }

        // Any earlier hookup re-reads the group, so drop it before deciding again.
        combo.Loaded -= OnLoaded;
        // The table holds one handler per box, so unhooking it here before re-adding it below
        // keeps a second group change from stacking duplicate handlers.
        if (Handlers.TryGetValue(combo, out var old))
        {
            ((INotifyCollectionChanged)combo.Items).CollectionChanged -= old;
        }

        // Cleared: the control stops tracking its group.
        if (e.NewValue is not string { Length: > 0 })
        {
            return;
        }

        // Loaded rather than an immediate pass: the unroll only knows its own width once
        // it is in the visual tree, so it cannot be fitted before then.
        combo.Loaded += OnLoaded;
        // GetValue returns the stored handler when there is one, so every reattach reuses the same
        // delegate that the unhook above removes.
        var handler = Handlers.GetValue(combo, c => (_, _) => Fit(c));
        ((INotifyCollectionChanged)combo.Items).CollectionChanged += handler;
        // A first pass now covers a box that is already loaded, since Loaded will not fire again
        // for it.
        Fit(combo);
    }

    static void OnLoaded(object sender, RoutedEventArgs e) => Fit((ComboBox)sender);

    /// <summary>
    /// The width a box needs so every one of its items reads in full, in device-independent
    /// pixels: the widest item, plus the chrome and the floor. <c>null</c> while the box
    /// has no items or its panel has not measured them yet.
    /// </summary>
    public static double? Need(ComboBox cb)
    {
        var widest = ComboFit.WidestItem(cb);
        if (widest is not { } need)
        {
            return null;
        }

        // For example, a widest item of 120.3 plus 34 of chrome gives 154.3, rounded up to 155. An
        // item of 20 gives 54, which is raised to the 64 floor.
        return Math.Ceiling(Math.Max(MinInputWidth, need + Chrome));
    }

    /// <summary>
    /// Applies the width every box in <paramref name="cb"/>'s group needs: the widest of
    /// theirs, so their unrolled lists all read in full at the same width and the pair
    /// stays matched. A box whose panel has not measured it yet is left as it is; the next
    /// pass fills it in.
    /// </summary>
    public static void Fit(ComboBox cb)
    {
        var group = GetGroup(cb);
        if (string.IsNullOrEmpty(group))
        {
            return;
        }

        // The boxes that share the group, in their ribbon group.
        var boxes = cb.Parent is Panel panel
            ? panel.Children.OfType<Fluent.ComboBox>().Where(c => GetGroup(c) == group).ToList()
            : [];
        // A box outside a panel still fits itself alone.
        if (boxes.Count == 0 && cb is Fluent.ComboBox self)
        {
            boxes.Add(self);
        }

        // Boxes with no measurement yet are skipped. When none has one, the result is 0 and no
        // width is changed.
        var width = boxes.Select(Need).Where(n => n is not null).Select(n => n!.Value).DefaultIfEmpty(0).Max();
        if (width <= 0)
        {
            return;
        }

        // Leave a box alone when it already has (nearly) that width, so the fit converges.
        foreach (var box in boxes)
        {
            // The half-pixel tolerance stops the refit that this write can trigger from setting
            // the same width again.
            if (Math.Abs(InputControlProperties.GetInputWidth(box) - width) > 0.5)
            {
                InputControlProperties.SetInputWidth(box, width);
            }
        }
    }
}
