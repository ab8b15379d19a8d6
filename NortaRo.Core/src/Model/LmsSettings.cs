using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>How the course talks to an LMS — the pass/fail boundary it acts on,
/// and what the LMS records.</summary>
public sealed class LmsSettings : ObservableObject
{
    private LmsReporting _reporting;
    private LmsTracking _tracking;
    /// <summary>
    /// Starts at 100; whether that is a percentage or a slide count depends on SlidesViewedUnit.
    /// </summary>
    private double _threshold = 100;
    private ThresholdUnit _unit;
    private SlideCountSource _source;
    private string? _activityId;
    private bool _lrsEnabled;
    private string? _lrsEndpoint;
    private string? _lrsKey;
    private string? _lrsSecret;
    private LrsLearnerMode _lrsLearner;
    private bool _lrsWithLms;

    public LmsReporting Reporting { get => _reporting; set => SetProperty(ref _reporting, value); }
    public LmsTracking Tracking { get => _tracking; set => SetProperty(ref _tracking, value); }

    /// <summary>Slides viewed required to count as done.</summary>
    public double SlidesViewedThreshold { get => _threshold; set => SetProperty(ref _threshold, value); }
    /// <summary>
    /// Unit and total source are read together with the threshold; changing one without the others
    /// changes what the number means.
    /// </summary>
    public ThresholdUnit SlidesViewedUnit { get => _unit; set => SetProperty(ref _unit, value); }
    public SlideCountSource SlidesViewedTotal { get => _source; set => SetProperty(ref _source, value); }

    /// <summary>The activity's xAPI IRI. Empty means there is none.</summary>
    public string? ActivityId { get => _activityId; set => SetProperty(ref _activityId, value); }

    /// <summary> Allow report through LRS instead SCORM LMS. </summary>
    public bool LrsEnabled { get => _lrsEnabled; set => SetProperty(ref _lrsEnabled, value); }

    /// <summary>The LRS endpoint — an xAPI statement URL. Trimmed on the way in; blank means off.</summary>
    public string? LrsEndpoint { get => _lrsEndpoint; set => SetProperty(ref _lrsEndpoint, string.IsNullOrWhiteSpace(value) ? null : value.Trim()); }

    /// <summary>HTTP Basic Auth — optional; empty means none.</summary>
    public string? LrsKey { get => _lrsKey; set => SetProperty(ref _lrsKey, string.IsNullOrEmpty(value) ? null : value); }
    public string? LrsSecret { get => _lrsSecret; set => SetProperty(ref _lrsSecret, string.IsNullOrEmpty(value) ? null : value); }

    /// <summary>Who the LRS is told the learner is.</summary>
    public LrsLearnerMode LrsLearner { get => _lrsLearner; set => SetProperty(ref _lrsLearner, value); }

    /// <summary>Send statements to the LMS as well as the LRS.</summary>
    public bool LrsWithLms { get => _lrsWithLms; set => SetProperty(ref _lrsWithLms, value); }
}
