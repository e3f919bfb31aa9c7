using System;
using System.Drawing;


namespace CyleTia.Controls
{
    /// <summary>
    /// Paints into an off-screen bitmap the size of the invalid rectangle, then copies it to the
    /// window in one step to avoid flicker.
    /// </summary>
    internal static class GdiDoubleBuffer
    {
        public struct PaintParams
        {
            internal InternalNativeMethods.PAINTSTRUCT lpPaint;
            internal IntPtr hWnd;
            internal IntPtr hDC;
            internal IntPtr hMemDC;
            internal IntPtr hBitmap;
            internal IntPtr hOldBitmap;

            public Rectangle Rectangle
            {
                get { return (Rectangle)lpPaint.rcPaint; }
            }
        }

        /// <summary>
        /// Returns null when BeginPaint fails. The caller must then skip EndPaint.
        /// </summary>
        public static Graphics BeginPaint(IntPtr hWnd, out PaintParams paintParams)
        {
            paintParams = new PaintParams { lpPaint = new InternalNativeMethods.PAINTSTRUCT(), hWnd = hWnd };

            paintParams.hDC = InternalNativeMethods.BeginPaint(hWnd, ref paintParams.lpPaint);
            if (paintParams.hDC == IntPtr.Zero)
            {
                // Failed to Begin Paint
                return null;
            }

            int w = paintParams.lpPaint.rcPaint.right - paintParams.lpPaint.rcPaint.left;
            int h = paintParams.lpPaint.rcPaint.bottom - paintParams.lpPaint.rcPaint.top;

            paintParams.hMemDC = InternalNativeMethods.CreateCompatibleDC(paintParams.hDC);
            // The bitmap is only as large as the update rectangle.
            paintParams.hBitmap = InternalNativeMethods.CreateCompatibleBitmap(paintParams.hDC, w, h);
            paintParams.hOldBitmap = InternalNativeMethods.SelectObject(paintParams.hMemDC, paintParams.hBitmap);

            // The caller must dispose the returned Graphics before calling EndPaint, so that
            // drawing is flushed to the memory DC. The bitmap starts at the update rectangle's
            // corner, so window coordinates are shifted onto it.
            var g = Graphics.FromHdc(paintParams.hMemDC);
            g.TranslateTransform(-paintParams.lpPaint.rcPaint.left, -paintParams.lpPaint.rcPaint.top);
            return g;
        }

        public static void EndPaint(ref PaintParams paintParams)
        {
            InternalNativeMethods.RECT rc = paintParams.lpPaint.rcPaint;
            int w = rc.right - rc.left;
            int h = rc.bottom - rc.top;

            // The memory DC is sized to the update rectangle only, so it is read from its origin.
            InternalNativeMethods.BitBlt(paintParams.hDC, rc.left, rc.top, w, h, paintParams.hMemDC, 0, 0,
                                         InternalNativeMethods.TernaryRasterOperations.SRCCOPY);
            // The old bitmap is restored before the DC and bitmap are deleted, since a bitmap
            // still selected into a DC cannot be deleted.
            InternalNativeMethods.SelectObject(paintParams.hMemDC, paintParams.hOldBitmap);
            InternalNativeMethods.DeleteObject(paintParams.hBitmap);
            InternalNativeMethods.DeleteDC(paintParams.hMemDC);
            InternalNativeMethods.EndPaint(paintParams.hWnd, ref paintParams.lpPaint);
        }
    }
}
