/*
 * Declares the Win32 messages, structures and entry points that the painted controls and NcForm
 * call. user32 covers messages, painting, mouse tracking, scroll bars and window regions, gdi32
 * covers memory device contexts, bitmaps and regions, and kernel32 gives the last error code. Each
 * structure is sequential so its fields line up with the native layout, and NativeConstants
 * repeats some values for callers.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;


namespace CyleTia.Controls
{
    /// <summary>
    /// The user32, gdi32 and kernel32 calls that the painted controls make.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class InternalNativeMethods
    {
        public const int BM_SETSHIELD = 0x160C;
        /// <summary>
        /// Edit message that sets the grey prompt text shown while the edit is empty; it is sent
        /// through the string overload of SendMessage.
        /// </summary>
        public const int EM_SETCUEBANNER = 0x1501;
        public const int WM_PAINT = 0x000F;

        /// <summary>
        /// Right and bottom are exclusive, as in Rectangle: Rectangle(10, 20, 600, 400) becomes
        /// left 10, top 20, right 610, bottom 420, and the cast back gives the same rectangle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public RECT(Rectangle r)
            {
                left = r.Left;
                top = r.Top;
                right = r.Right;
                bottom = r.Bottom;
            }

            public static explicit operator Rectangle(RECT r)
            {
                return Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct COMBOBOXINFO
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before GetComboBoxInfo fills the rest:
            /// the edit and button rectangles, and the handles of the combo, its edit and its
            /// drop-down list.
            /// </summary>
            public uint cbSize;
            public RECT rcItem;
            public RECT rcButton;
            public uint stateButton;
            public IntPtr hwndCombo;
            public IntPtr hwndItem;
            public IntPtr hwndList;
        }

        /// <summary>
        /// The native struct ends in 32 reserved bytes, held here as four longs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PAINTSTRUCT
        {
            /// <summary>
            /// Filled by BeginPaint and handed unchanged to EndPaint; hdc is valid only between the
            /// two calls.
            /// </summary>
            public IntPtr hdc;
            public int fErase;
            public RECT rcPaint;
            public int fRestore;
            public int fIncUpdate;
            public long reserved0, reserved1, reserved2, reserved3;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr HWnd;
            public int Msg;
            public IntPtr WParam;
            public IntPtr LParam;
            public int Time;
            /// <summary>
            /// System.Drawing.Point is two sequential ints, so it lays out like the native POINT.
            /// </summary>
            public Point Pt;
        }

        /// <summary>
        /// A class rather than a struct, so a field of this type is null until it is created.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class TRACKMOUSEEVENT
        {
            /// <summary>
            /// Set from the marshalled size so that TrackMouseEvent accepts the struct; the caller
            /// still fills dwFlags and hwndTrack.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(TRACKMOUSEEVENT));
            public int dwFlags;
            public IntPtr hwndTrack;
            public int dwHoverTime;
        }

        public enum TernaryRasterOperations : uint
        {
            SRCCOPY = 0x00CC0020
        }

        /// <summary>
        /// Gives the upper 16 bits as an unsigned value: 0x00050003 gives 5, and because of the
        /// mask -1 gives 65535.
        /// </summary>
        public static int HIWORD(int value)
        {
            return (value >> 16) & 0xFFFF;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// CharSet.Unicode passes the string as a pointer to UTF-16 text, which is what
        /// EM_SETCUEBANNER expects in lParam.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        [DllImport("user32.dll")]
        public static extern bool GetComboBoxInfo(IntPtr hWnd, ref COMBOBOXINFO pcbi);

        [DllImport("user32.dll")]
        public static extern IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT lpPaint);

        [DllImport("user32.dll")]
        public static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT lpPaint);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// The DC covers the whole window, frame included, with 0,0 at its top left; each DC
        /// returned here goes back through ReleaseDC.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern bool PeekMessage(ref MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        [DllImport("user32.dll")]
        public static extern bool TrackMouseEvent([In, Out] TRACKMOUSEEVENT lpEventTrack);

        [DllImport("user32.dll")]
        public static extern bool ShowScrollBar(IntPtr hWnd, int wBar, int bShow);

        [DllImport("user32.dll")]
        public static extern int GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        /// <summary>
        /// Once SetWindowRgn succeeds, the system owns the region made by CreateRectRgn, so the
        /// caller must not delete it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        /// <summary>
        /// With CreateCompatibleBitmap, SelectObject and BitBlt this draws off screen and then
        /// copies the result in one step; SelectObject returns the object it replaced, and
        /// DeleteObject and DeleteDC free what was created.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc,
                                         int nXSrc, int nYSrc, TernaryRasterOperations dwRop);

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();
    }

    /// <summary>
    /// Repeats two message numbers and adds the arguments of ShowScrollBar: SB_VERT picks the
    /// vertical bar, and TRUE and FALSE are the int values of bShow.
    /// </summary>
    internal static class NativeConstants
    {
        public const int EM_SETCUEBANNER = InternalNativeMethods.EM_SETCUEBANNER;
        public const int WM_PAINT = InternalNativeMethods.WM_PAINT;
        public const int SB_VERT = 1;
        public const int TRUE = 1;
        public const int FALSE = 0;
    }
}
