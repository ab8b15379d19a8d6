/*
 * Runs a timing rehearsal for one layer. A clock starts at construction. Each Next tap records the
 * current clock reading for the next object, in the order returned by RehearseTimings.Order.
 * Finish passes the layer, objects, marks and one final reading to RehearseTimings.Apply to build
 * the command. Tick refreshes the elapsed text at any time. Marking stops once every object has a
 * mark or Finish has run, and Finish runs once and then raises Finished.
 */
using System.Collections.Generic;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>Speech-timing rehearsal: tap as each object appears while playing.</summary>
public sealed partial class RehearseTimingsViewModel : ObservableObject
{
    private readonly Layer _layer;
    private readonly System.Func<double> _clock;
    private readonly List<double> _marks = new();

    [ObservableProperty]
    private string _elapsedText = "0.0 s";

    public RehearseTimingsViewModel(Layer layer, System.Func<double>? clock = null)
    {
        _layer = layer;
        // With no clock given, readings are seconds since this constructor ran.
        if (clock == null)
        {
            var sw = Stopwatch.StartNew();
            clock = () => sw.Elapsed.TotalSeconds;
        }
        _clock = clock;
        Objects = Core.Animation.RehearseTimings.Order(layer);
    }

    public IReadOnlyList<SlideObject> Objects { get; }
    public IReadOnlyList<double> Marks => _marks;

    /// <summary>
    /// The mark count is the index. With 2 marks among 3 objects the third object is next, and with
    /// 3 marks it is null.
    /// </summary>
    public SlideObject? NextObject =>
        _marks.Count < Objects.Count ? Objects[_marks.Count] : null;

    public string NextText => NextObject is { } o
        ? $"Next: {o.Name} ({_marks.Count + 1} of {Objects.Count})"
        : "All objects are timed. Press Finish when the narration ends.";

    /// <summary>Applied once Finish is pressed.</summary>
    public IModelCommand? Command { get; private set; }
    public bool IsFinished { get; private set; }
    public event System.EventHandler? Finished;

    public void Tick() => ElapsedText = $"{_clock():0.0} s";

    [RelayCommand(CanExecute = nameof(CanMark))]
    private void Next()
    {
        if (NextObject == null) return;
        _marks.Add(_clock());
        OnPropertyChanged(nameof(NextObject));
        OnPropertyChanged(nameof(NextText));
        NextCommand.NotifyCanExecuteChanged();
    }

    private bool CanMark() => !IsFinished && NextObject != null;

    [RelayCommand]
    private void Finish()
    {
        if (IsFinished) return;
        IsFinished = true;
        // Marks can be fewer than Objects if Finish comes early.
        Command = Core.Animation.RehearseTimings.Apply(_layer, Objects, _marks, _clock());
        NextCommand.NotifyCanExecuteChanged();
        Finished?.Invoke(this, System.EventArgs.Empty);
    }
}
