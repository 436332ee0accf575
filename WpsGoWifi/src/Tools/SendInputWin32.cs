using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Sends one key event to the foreground window through user32 SendInput.
    /// </summary>
    internal static class SendInputWin32
    {
        private const uint INPUT_KEYBOARD = 1;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        [StructLayout(LayoutKind.Sequential)]
        private struct KEYBDINPUT
        {
            public ushort wVk;
            public ushort wScan;
            public uint dwFlags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        /// <summary>
        /// Sized as the largest member of the native union (MOUSEINPUT), so cbSize matches.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 32)]
        private struct InputUnion
        {
            [FieldOffset(0)] public KEYBDINPUT ki;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct INPUT
        {
            public uint type;
            public InputUnion u;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        /// <summary>
        /// The number of events sent: 1, or 0 when the input was blocked.
        /// </summary>
        public static uint SendKeyInput(Key key, bool keyUp)
        {
            INPUT[] inputs = new INPUT[1];
            inputs[0].type = INPUT_KEYBOARD;
            inputs[0].u.ki.wVk = (ushort)KeyInterop.VirtualKeyFromKey(key);
            inputs[0].u.ki.dwFlags = keyUp ? KEYEVENTF_KEYUP : 0;
            return SendInput(1, inputs, Marshal.SizeOf(typeof(INPUT)));
        }
    }
}
