using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace NortaRo.Wpf;

/// <summary>
/// Freezes WPF's process-wide 3D transform constant from its owning dispatcher.
/// <para>
/// `Visual3D` keeps one static transform shared by the whole process; using it from
/// several threads while it is still mutable is not thread-safe. There is no public
/// API for this singleton, so it is reached by reflection.
/// </para>
/// <para>
/// Once frozen, the shared transform can be used from any thread, and an attempt
/// to mutate it throws instead of interleaving.
/// </para>
/// </summary>
public static class Wpf3DThreading
{
    [ModuleInitializer]
    internal static void Initialize()
    {
        // Runs when the module loads, before any window or 3D element is created.
        EnsureSharedResourcesFrozen();
    }

    /// <summary>True once WPF's shared zero-scale 3D transform is frozen (or absent).</summary>
    public static bool SharedResourcesAreFrozen
    {
        get
        {
            Freezable? r = SharedZeroScale;
            // A transform that is absent counts as frozen; only an existing, unfrozen instance
            // reports false.
            return r is not { IsFrozen: false };
        }
    }

    /// <summary>
    /// Freeze the one shared 3D transform on its owning dispatcher. Returns true once
    /// the transform is frozen, or when it does not exist.
    /// </summary>
    public static bool EnsureSharedResourcesFrozen()
    {
        // Double-checked under the lock: the fast path skips the lock once a freeze has succeeded.
        if (s_done) return true;
        lock (s_gate)
        {
            if (s_done) return true;
            try
            {
                // Run Visual3D's type initializer so the shared field is set.
                RuntimeHelpers.RunClassConstructor(typeof(Visual3D).TypeHandle);
                Freezable? shared = SharedZeroScale;
                if (shared is null || shared.IsFrozen)
                    return s_done = true;
                // A Freezable can be frozen only from its owning thread, so otherwise the freeze
                // is marshalled there with Send priority.
                if (shared.CheckAccess()) Freeze(shared);
                else
                {
                    Dispatcher? d = shared.Dispatcher;
                    // Invoke is attempted only while the owner dispatcher is alive and not
                    // shutting down. The 2-second timeout keeps startup from hanging on a busy
                    // owner thread.
                    if (d is { HasShutdownStarted: false } && d.Thread is { IsAlive: true })
                        d.Invoke(() => Freeze(shared), DispatcherPriority.Send, CancellationToken.None, TimeSpan.FromSeconds(2));
                }
                if (!shared.IsFrozen) System.Diagnostics.Trace.TraceWarning(
                    "WPF's shared 3D transform belongs to a thread that is gone; hidden 3D elements can only render there.");
                // s_done is set only after a successful freeze, so a failed attempt is retried on
                // the next call.
                return s_done = shared.IsFrozen;
            }
            catch (Exception ex) when (ex is InvalidOperationException or TargetInvocationException
                or FieldAccessException or TypeInitializationException)
            {
                // A failure leaves the transform unfrozen; it is traced, not raised.
                System.Diagnostics.Trace.TraceWarning(
                    "Could not freeze WPF's shared 3D transform: " + ex.Message);
                return false;
            }
        }
    }

    private static void Freeze(Freezable f)
    {
        // CanFreeze is checked first because Freeze throws on a Freezable that cannot be frozen.
        if (!f.IsFrozen && f.CanFreeze) f.Freeze();
    }

    /// <summary>The framework's shared, static transform (null on an unexpected WPF reshape).</summary>
    internal static Freezable? SharedZeroScale =>
        typeof(Visual3D).GetField("_zeroScale", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as Freezable;

    private static readonly object s_gate = new();
    // Stop re-doing the (cheap) reflective check once frozen.
    private static bool s_done;
}
