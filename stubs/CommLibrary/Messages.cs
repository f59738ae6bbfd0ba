// Replaces the maker's CommLibrary, which cannot be had: the window messages that carry each
// device reply from the socket thread to the UI thread (Windows only).
using System;
using System.Runtime.InteropServices;

namespace CommLibrary
{
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public int preWph;
        public int preWpl;
        public int dLength;
        public IntPtr hData;
    }

    public static class MessageHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string cls, string name);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
    }

    public class MessageEventArgs : EventArgs
    {
        public int Message;
        public IntPtr lParam;
    }

    /// <summary>
    /// A hidden top-level window of the class className, made on the constructing thread, that
    /// raises WndProc for every message it gets.
    /// </summary>
    public class MessageReceiver
    {
        private delegate IntPtr WndProcHandler(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WNDCLASS
        {
            public uint style;
            public WndProcHandler lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern ushort RegisterClass(ref WNDCLASS wc);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int exStyle, string cls, string name, int style,
            int x, int y, int w, int h, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string name);

        public event EventHandler<MessageEventArgs> WndProc;

        // Kept in a field so the collector does not free the procedure that Windows calls.
        private readonly WndProcHandler procedure;
        private readonly IntPtr handle;

        public MessageReceiver(string className, object unused)
        {
            procedure = onMessage;
            WNDCLASS wc = new WNDCLASS();
            wc.lpfnWndProc = procedure;
            wc.hInstance = GetModuleHandle(null);
            wc.lpszClassName = className;
            RegisterClass(ref wc);
            handle = CreateWindowEx(0, className, className, 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, wc.hInstance, IntPtr.Zero);
        }

        private IntPtr onMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            MessageEventArgs e = new MessageEventArgs();
            e.Message = msg;
            e.lParam = lParam;
            WndProc?.Invoke(this, e);
            return DefWindowProc(hWnd, msg, wParam, lParam);
        }
    }
}
