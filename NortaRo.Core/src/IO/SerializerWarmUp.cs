using System.Diagnostics;
using System.Reflection;
using System.Text.Json.Serialization;
using NortaRo.Core.Model;
using NortaRo.Core.Samples;
using NortaRo.Core.Validation;

namespace NortaRo.Core.IO;

/// <summary>
/// Starts building the serializer and the validator while the program is still starting
/// up, so the cost is not paid when the first project is opened or saved.
/// </summary>
/// <remarks>
/// <para>
/// Opening or saving the first project has a start-up cost that nothing else in the
/// process pays — building the serializer and running the validator over a project.
/// </para>
/// <para>
/// These run once, lazily. The warm-up runs them on a thread when the program starts, so
/// by the time a project is opened they are already done.
/// </para>
/// </remarks>
public static class SerializerWarmUp
{
    /// <summary>
    /// Lazy gives thread-safe run-once: Ensure on the main thread waits for a warm-up already
    /// running instead of starting a second one.
    /// </summary>
    private static readonly Lazy<double> s_done = new(Run);
    private static int s_started;

    public static bool IsDone => s_done.IsValueCreated;

    /// <summary>Runs the warm-up now, if it has not already run. Returns the time it took.</summary>
    public static double Ensure() => s_done.Value;

    /// <summary>Starts the warm-up on a background thread, if it has not already started.</summary>
    public static void Start()
    {
        // The exchange lets only the first caller through even when several call Start at once.
        if (IsDone || Interlocked.Exchange(ref s_started, 1) == 1)
        {
            return; // The warm-up runs at most once per process.
        }
        // The warm-up can be turned off through the environment.
        if (Environment.GetEnvironmentVariable("NORTARO_WARMUP") == "0")
        {
            return;
        }
        var thread = new Thread(() =>
        {
            try
            {
                Ensure();
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // The start-up still works without the warm-up; the first project will
                // just cost what it always did.
            }
        })
        {
            // A background thread does not keep the process alive if the program closes before the
            // warm-up finishes.
            IsBackground = true,
            Name = "NortaRo warm-up",
            Priority = ThreadPriority.BelowNormal,
        };
        thread.Start();
    }

    /// <summary>One object of each kind that can be on any slide.</summary>
    public static IEnumerable<SlideObject> EveryKind()
    {
        foreach (Type type in typeof(SlideObject)
            .GetCustomAttributes<JsonDerivedTypeAttribute>()
            .Select(a => a.DerivedType))
        {
            // Only the concrete kinds can be put on a slide.
            if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) is not null)
            {
                // Types without a parameterless constructor are skipped, so their first save still
                // pays the cost.
                yield return (SlideObject)Activator.CreateInstance(type)!;
            }
        }
    }

    private static double Run()
    {
        var sw = Stopwatch.StartNew();

        // Build the serializer and the validator, so a project saved or validated first
        // does not pay for it. Every object kind is in one slide, so every derived type
        // the serializer will meet is built here too.
        Project project = SampleProjects.CreateDemo();
        // The objects are added to a demo project made just for this, so no user data is touched.
        Slide first = project.AllSlides().First();
        foreach (SlideObject o in EveryKind())
        {
            first.BaseLayer.Objects.Add(o);
        }
        byte[] bytes = ProjectSerializer.Default.SerializeUtf8(project);
        // And the cached form, which converts a slide once and reuses it.
        ProjectSerializer.Default.SerializeUtf8(project, new SlideJsonCache());
        ProjectSerializer.DeserializeFragment<Slide>(
            ProjectSerializer.SerializeFragmentUtf8(first));
        foreach (SlideObject o in first.BaseLayer.Objects)
        {
            ProjectSerializer.FragmentHash(o);
        }
        // The full project is read back too, so both reading and writing are warmed.
        ProjectSerializer.DeserializeFragment<Project>(bytes);

        _ = ProjectValidator.Validate(project);

        return sw.Elapsed.TotalMilliseconds;
    }
}
