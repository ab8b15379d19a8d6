/*
 * Wraps a slide master, or one of its layouts when a layout is given, as a panel row whose shape
 * properties all switch on whether a layout is present. Refresh fills the observable count, flag
 * and text fields from a project; until it is called they stay zero, false or empty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.ViewModels.Design;

/// <summary>One flat entry in the Slide Masters panel: a master (header row)
/// or one of its layouts (indented row with connector).</summary>
public sealed partial class MasterNode : ObservableObject
{
    [ObservableProperty] private ImageSource? _thumbnail;
    [ObservableProperty] private int _inUse;
    [ObservableProperty] private bool _preserve;
    [ObservableProperty] private string _detail = string.Empty;
    [ObservableProperty] private string _usedByText = string.Empty;

    public MasterNode(SlideMaster master, SlideLayout? layout)
    {
        Master = master;
        Layout = layout;
    }

    public SlideMaster Master { get; }
    public SlideLayout? Layout { get; }

    /// <summary>
    /// Every master row has a null Layout, so the thumbnail size, indent, connector and font weight
    /// below follow from this one test: masters get 128 by 72 with no indent, layouts get 80 by 45
    /// indented by 18.
    /// </summary>
    public bool IsMaster => Layout == null;
    public string Name => Layout?.Name ?? Master.Name;
    public double ThumbWidth => IsMaster ? 128 : 80;
    public double ThumbHeight => IsMaster ? 72 : 45;
    public Visibility ConnectorVisibility => IsMaster ? Visibility.Collapsed : Visibility.Visible;
    public double Indent => IsMaster ? 0 : 18;
    public Thickness IndentMargin => new(Indent, 2, 0, 2);
    public FontWeight NameWeight =>
        IsMaster ? FontWeights.SemiBold : FontWeights.Normal;

    public string Id => Layout?.Id ?? Master.Id;

    public void Refresh(Project p)
    {
        // Name is computed rather than stored, so its change notification is raised here by hand
        // so a renamed master or layout shows up.
        OnPropertyChanged(nameof(Name));
        InUse = Layout == null
            ? MasterGuards.SlidesUsing(p, Master).Count
            : MasterGuards.SlidesUsing(p, Layout).Count;
        Preserve = Master.Preserve;

        var users = (Layout == null
                ? MasterGuards.SlidesUsing(p, Master)
                : MasterGuards.SlidesUsing(p, Layout))
            .ToHashSet();
        // Slide numbers are 1-based positions in p.AllSlides(); if the second and fifth of five
        // slides use this entry, numbers is 2, 5.
        var numbers = p.AllSlides()
            .Select((s, i) => (s, i: i + 1))
            .Where(x => users.Contains(x.s))
            .Select(x => x.i)
            .ToList();
        string label = Layout == null
            ? Master.Name + " " + (Master.Kind == MasterKind.Feedback
                ? "Feedback Master" : "Slide Master")
            : Layout.Name + " Layout";
        // At most 12 numbers are listed: 15 users gives "1, 2, …, 12 and 3 more". "slide" stays
        // singular only for exactly one user.
        UsedByText = numbers.Count == 0
            ? label + ": not used by any slide"
            : $"{label}: used by slide{(numbers.Count == 1 ? "" : "s")} " +
              (numbers.Count > 12
                  ? string.Join(", ", numbers.Take(12)) + $" and {numbers.Count - 12} more"
                  : string.Join(", ", numbers));
        // Detail reads InUse, so it relies on InUse having been set earlier in this method.
        Detail = Layout == null
            ? $"{(Master.Kind == MasterKind.Feedback ? "Feedback master" : "Master")}, " +
              $"{Master.Layouts.Count} layouts" +
              (Master.Preserve ? ", preserved" : "") +
              (InUse > 0 ? $", used by {InUse}" : "")
            : RoleText(Layout.Role) +
              (Layout.Mode == SlideLayoutMode.Responsive ? ", responsive" : "") +
              (InUse > 0 ? $", used by {InUse}" : "");
    }

    /// <summary>
    /// Feedback roles map to fixed phrases; any other role falls back to its enum name.
    /// </summary>
    public static string RoleText(LayoutRole role) => role switch
    {
        LayoutRole.FeedbackCorrect => "Correct feedback",
        LayoutRole.FeedbackIncorrect => "Incorrect feedback",
        LayoutRole.FeedbackTryAgain => "Try again feedback",
        LayoutRole.FeedbackReview => "Review feedback",
        LayoutRole.FeedbackThankYou => "Thank-you feedback",
        LayoutRole.FeedbackResults => "Results feedback",
        _ => role.ToString(),
    };
}
