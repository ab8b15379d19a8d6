using NortaRo.Imaging.Magick;
using NortaRo.Publish;

namespace NortaRo.App.Services.Busy;

/// <summary>Conveniences for the common run shapes.</summary>
public static class BusyServiceExtensions
{
    /// <summary>
    /// A run with no result: the overlay appears, the callback does its work
    /// (reporting progress and honouring its token), and the overlay goes away.
    /// </summary>
    public static Task RunAsync(
        this IBusyService busy,
        string label,
        Func<IProgress<BusyProgress>, CancellationToken, Task> work,
        BusyOptions? options = null) =>
        busy.RunAsync<bool>(label, async (p, ct) =>
        {
            // ConfigureAwait(true) keeps the continuation on the caller's context, so work after
            // the await still runs on the UI thread when started there.
            await work(p, ct).ConfigureAwait(true);
            // The bool is a placeholder so the typed RunAsync can carry a resultless run; callers
            // never see it.
            return true;
        }, options);

    /// <summary>
    /// The pipeline's <see cref="IProgress{PublishProgress}"/> becomes the run's
    /// progress sink, so the overlay shows the pipeline's own words and counts.
    /// </summary>
    public static IProgress<PublishProgress> ForPublish(this IProgress<BusyProgress> progress) =>
        new Forward<PublishProgress>(p => progress.Report(BusyProgress.From(p)));

    /// <summary>
    /// CPU work: the callback runs on the thread pool with the run's token,
    /// and its result comes back through the run's task.
    /// </summary>
    public static Task<T> RunInBackgroundAsync<T>(
        this IBusyService busy,
        string label,
        Func<IProgress<BusyProgress>, CancellationToken, T> work,
        BusyOptions? options = null) =>
        busy.RunAsync<T>(label, (p, ct) => Task.Run(() => work(p, ct), ct), options);

    /// <summary>
    /// Wraps a delegate as an IProgress without capturing a context, so reports pass straight
    /// through to the run's own reporter, which does its own marshalling.
    /// </summary>
    private sealed class Forward<T>(Action<T> report) : IProgress<T>
    {
        /// <summary>
        /// Called on whatever thread the pipeline reports from.
        /// </summary>
        public void Report(T value) => report(value);
    }
}
