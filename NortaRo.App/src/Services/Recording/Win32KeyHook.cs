using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using NortaRo.Core.Media.Recording;

namespace NortaRo.App.Services.Recording;

/// <summary>A low-level keyboard hook that reports the keys typed anywhere: a typed character, or
/// the name of a shortcut or other key (Enter, Tab and Backspace by the names the captions know).</summary>
internal sealed class Win32KeyHook : IKeyHook
{
    private const int WhKeyboardLl = 13;
    private const int WmKeyDown = 0x0100;
    private const int WmSysKeyDown = 0x0104;

    public IDisposable? Start(Action<string, bool> typed) =>
        LowLevelHook.Install(WhKeyboardLl, (message, data) =>
        {
            if ((int)message == WmKeyDown || (int)message == WmSysKeyDown)
            {
                var info = Marshal.PtrToStructure<KeyInfo>(data);
                if (Describe(info.VkCode, info.ScanCode) is { } key) typed(key.Text, key.IsChar);
            }
        });

    private static (string Text, bool IsChar)? Describe(int vk, int scan)
    {
        var key = KeyInterop.KeyFromVirtualKey(vk);
        if (key is Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt
            or Key.RightAlt or Key.LWin or Key.RWin or Key.CapsLock) return null;
        bool ctrl = Down(0x11), alt = Down(0x12), win = Down(0x5B) || Down(0x5C);
        if (!ctrl && !alt && !win)
        {
            switch (key)
            {
                case Key.Enter: return (KeystrokeCaptions.Enter, false);
                case Key.Tab: return (KeystrokeCaptions.Tab, false);
                case Key.Back: return (KeystrokeCaptions.Backspace, false);
            }
            var state = new byte[256];
            GetKeyboardState(state);
            var text = new StringBuilder(8);
            if (ToUnicode((uint)vk, (uint)scan, state, text, text.Capacity, 4) == 1 && !char.IsControl(text[0]))
                return (text.ToString(), true);
        }
        var name = (ctrl ? "Ctrl+" : string.Empty) + (alt ? "Alt+" : string.Empty) + (win ? "Win+" : string.Empty)
            + (Down(0x10) && (ctrl || alt || win) ? "Shift+" : string.Empty) + key;
        return (name, false);
    }

    private static bool Down(int vk) => (GetAsyncKeyState(vk) & 0x8000) != 0;

    [StructLayout(LayoutKind.Sequential)]
    private struct KeyInfo { public int VkCode, ScanCode, Flags, Time; public IntPtr ExtraInfo; }

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vk);

    [DllImport("user32.dll")]
    private static extern bool GetKeyboardState(byte[] state);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ToUnicode(uint vk, uint scan, byte[] state, StringBuilder text, int size, uint flags);
}
