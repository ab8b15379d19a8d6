using System.Runtime.InteropServices;

namespace NortaRo.App.Services.Recording;

/// <summary>Installs a system-wide low-level input hook (mouse or keyboard) and keeps its callback alive
/// until the returned session is disposed. Shared by <see cref="Win32KeyHook"/> and the click hook.</summary>
internal static class LowLevelHook
{
    /// <summary>Installs hook <paramref name="id"/>; <paramref name="onEvent"/> sees each message and its data.
    /// Null where hooks can't be installed.</summary>
    public static IDisposable? Install(int id, Action<IntPtr, IntPtr> onEvent)
    {
        HookProc proc = (code, message, data) =>
        {
            if (code >= 0) onEvent(message, data);
            return CallNextHookEx(IntPtr.Zero, code, message, data);
        };
        IntPtr handle;
        try { handle = SetWindowsHookEx(id, proc, GetModuleHandle(null), 0); }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException) { return null; }
        return handle == IntPtr.Zero ? null : new Session(handle, proc);
    }

    /// <summary>Keeps the callback alive while the hook is installed.</summary>
    private sealed class Session(IntPtr handle, HookProc proc) : IDisposable
    {
        private IntPtr _handle = handle;
        private HookProc? _proc = proc;

        public void Dispose()
        {
            if (_handle != IntPtr.Zero) UnhookWindowsHookEx(_handle);
            _handle = IntPtr.Zero;
            _proc = null;
        }
    }

    private delegate IntPtr HookProc(int code, IntPtr message, IntPtr data);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int id, HookProc proc, IntPtr module, uint thread);

    [DllImport("user32.dll")]
    private static extern bool UnhookWindowsHookEx(IntPtr hook);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr message, IntPtr data);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string? name);
}
