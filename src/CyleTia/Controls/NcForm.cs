/*
 * Lets a derived form measure, draw and drive its own window frame. WndProc catches the non-client
 * messages, turns their screen points into window coordinates through ScreenPoint and
 * PointToWindow, and passes them to the protected virtuals. The base virtuals leave the bounds
 * untouched and report every point as client area, so without overrides the client area fills the
 * whole window. InvalidateWindow asks for the frame to be measured or painted again.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace CyleTia.Controls
{
    /// <summary>
    /// A form that hands its window's non-client messages (frame size, painting, hit testing and
    /// mouse) to virtual methods, so a derived form can draw its own frame and title bar. Points
    /// passed to the virtuals are in window coordinates, with 0,0 at the window's top left corner.
    /// </summary>
    public class NcForm : Form
    {
        private const int WM_SIZE = 0x0005;
        private const int WM_NCCALCSIZE = 0x0083;
        private const int WM_NCHITTEST = 0x0084;
        private const int WM_NCPAINT = 0x0085;
        private const int WM_NCMOUSEMOVE = 0x00A0;
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int WM_NCRBUTTONDOWN = 0x00A4;
        private const int WM_NCMBUTTONDOWN = 0x00A7;
        private const int WM_NCMOUSELEAVE = 0x02A2;

        private const int DWMWA_NCRENDERING_POLICY = 2;
        private const int SWP_FRAMECHANGED = 0x0020, SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOZORDER = 0x0004, SWP_NOACTIVATE = 0x0010;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        /// <summary>
        /// Bounds arrive as the window rectangle, and whatever is left in them becomes the client
        /// rectangle; update is true when wParam is nonzero, meaning lParam holds
        /// NCCALCSIZE_PARAMS.
        /// </summary>
        protected virtual void OnNonClientAreaCalcSize(ref Rectangle bounds, bool update)
        {
        }

        protected virtual int OnNonClientAreaHitTest(Point p)
        {
            // 1 is HTCLIENT, so by default no point drags, sizes or closes the window.
            return 1;
        }

        protected virtual void OnNonClientAreaPaint(NonClientPaintEventArgs e)
        {
        }

        protected virtual void OnNonClientMouseDown(NonClientMouseEventArgs args)
        {
        }

        protected virtual void OnNonClientMouseMove(MouseEventArgs e)
        {
        }

        protected virtual void OnNonClientMouseLeave(EventArgs args)
        {
        }

        /// <summary>
        /// An override that does not call base.WndProc skips the form's own handling of the size
        /// message.
        /// </summary>
        protected virtual void WmSize(ref Message m)
        {
            base.WndProc(ref m);
        }

        /// <summary>
        /// Repaints the frame; with recalculateFrame the frame size is worked out again first.
        /// </summary>
        protected void InvalidateWindow(bool recalculateFrame)
        {
            // Without a handle there is no window to repaint, and reading Handle here would create
            // one.
            if (!IsHandleCreated)
                return;
            // SWP_FRAMECHANGED makes the system send WM_NCCALCSIZE again; the other flags keep the
            // position, size, z-order and activation, so the zero arguments are ignored.
            if (recalculateFrame)
                SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, SWP_FRAMECHANGED | SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE);
            else
                InternalNativeMethods.SendMessage(Handle, WM_NCPAINT, (IntPtr)1, IntPtr.Zero);
        }

        protected void DwmEnableDropShadow(bool enable)
        {
            // 2 and 1 are the DWM values that enable and disable non-client rendering; the value
            // is passed as a 4-byte int.
            int policy = enable ? 2 : 1;
            DwmSetWindowAttribute(Handle, DWMWA_NCRENDERING_POLICY, ref policy, sizeof(int));
        }

        /// <summary>
        /// Turns a screen point into window coordinates.
        /// </summary>
        protected Point PointToWindow(Point screenPoint)
        {
            // Left and Top are the form's position, which is in screen coordinates for a top-level
            // form: at 100,50 the screen point 130,60 becomes 30,10.
            return new Point(screenPoint.X - Left, screenPoint.Y - Top);
        }

        private static Point ScreenPoint(IntPtr lParam)
        {
            int value = (int)lParam.ToInt64();
            // The short casts keep the sign, so points left of or above the primary screen stay
            // negative: a high word of 0xFFF6 gives y = -10.
            return new Point((short)(value & 0xFFFF), (short)((value >> 16) & 0xFFFF));
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_NCCALCSIZE:
                    // lParam points at a RECT, or at NCCALCSIZE_PARAMS whose first member is that
                    // RECT; either way the window rectangle goes in and the client rectangle out.
                    var rect = (InternalNativeMethods.RECT)Marshal.PtrToStructure(m.LParam, typeof(InternalNativeMethods.RECT));
                    var bounds = (Rectangle)rect;
                    OnNonClientAreaCalcSize(ref bounds, m.WParam != IntPtr.Zero);
                    Marshal.StructureToPtr(new InternalNativeMethods.RECT(bounds), m.LParam, false);
                    // Returning zero with the rectangle written back makes it the client area;
                    // base.WndProc is not called, so the default frame size is never applied.
                    m.Result = IntPtr.Zero;
                    return;

                case WM_NCPAINT:
                    // The window DC has its origin at the window's top left, which matches the
                    // window coordinates the virtuals use.
                    var dc = InternalNativeMethods.GetWindowDC(Handle);
                    if (dc == IntPtr.Zero)
                    {
                        base.WndProc(ref m);
                        return;
                    }
                    try
                    {
                        // The Graphics is disposed before the finally block releases the DC, and
                        // the DC is released even if the override throws; the bounds are the whole
                        // window and no clip region is passed.
                        using (var g = Graphics.FromHdc(dc))
                            OnNonClientAreaPaint(new NonClientPaintEventArgs(g, new Rectangle(Point.Empty, Size), null));
                    }
                    finally
                    {
                        InternalNativeMethods.ReleaseDC(Handle, dc);
                    }
                    // The message is not passed on, which keeps the system from painting its own
                    // frame over the custom one.
                    m.Result = IntPtr.Zero;
                    return;

                case WM_NCHITTEST:
                    m.Result = (IntPtr)OnNonClientAreaHitTest(PointToWindow(ScreenPoint(m.LParam)));
                    return;

                case WM_NCMOUSEMOVE:
                    var p = PointToWindow(ScreenPoint(m.LParam));
                    OnNonClientMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
                    base.WndProc(ref m);
                    return;

                case WM_NCLBUTTONDOWN:
                case WM_NCRBUTTONDOWN:
                case WM_NCMBUTTONDOWN:
                    var button = m.Msg == WM_NCLBUTTONDOWN ? MouseButtons.Left
                        : m.Msg == WM_NCRBUTTONDOWN ? MouseButtons.Right : MouseButtons.Middle;
                    // For these messages wParam is the hit-test code of the point pressed, such as
                    // 20 for the close button.
                    var args = new NonClientMouseEventArgs(button, (int)m.WParam.ToInt64());
                    OnNonClientMouseDown(args);
                    // Setting Handled skips default processing, for example a caption drag or the
                    // action of a caption button.
                    if (!args.Handled)
                        base.WndProc(ref m);
                    return;

                case WM_NCMOUSELEAVE:
                    // This message only arrives after TrackMouseEvent was asked to track the mouse
                    // leaving the non-client area.
                    OnNonClientMouseLeave(EventArgs.Empty);
                    base.WndProc(ref m);
                    return;

                case WM_SIZE:
                    WmSize(ref m);
                    return;
            }

            base.WndProc(ref m);
        }
    }

    public class NonClientPaintEventArgs : EventArgs
    {
        public NonClientPaintEventArgs(Graphics graphics, Rectangle bounds, Region clipRegion)
        {
            Graphics = graphics;
            Bounds = bounds;
            ClipRegion = clipRegion;
        }

        public Graphics Graphics { get; }
        public Rectangle Bounds { get; }
        public Region ClipRegion { get; }
    }

    public class NonClientMouseEventArgs : EventArgs
    {
        public NonClientMouseEventArgs(MouseButtons button, int hitTest)
        {
            Button = button;
            HitTest = hitTest;
        }

        public MouseButtons Button { get; }
        public int HitTest { get; }
        public bool Handled { get; set; }
    }
}
