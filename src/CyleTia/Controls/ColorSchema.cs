/*
 * Holds the normal and mouse-over colours and hands out brushes for painting, caching one brush
 * per state together with the rectangle it was made for. A brush is rebuilt, and the old one
 * disposed, when another rectangle is requested or when a colour setter clears the cached
 * rectangle. Dispose releases both brushes.
 */
using System;
using System.Drawing;
using CyleTia.Api.Entity;


namespace CyleTia.Controls
{
    public class ColorSchema : IDisposable
    {
        const bool GRADIENTS = false;


        private Color _start;
        private Color _end;
        private Color _mouseOverStart;
        private Color _mouseOverEnd;
        private int _angle;

        private Brush _normalBrush;
        private Rectangle? _normalRect;
        private Brush _mouseOverBrush;
        private Rectangle? _cacheMouseOverRect;

        public ColorSchema(Color solid, Color mouseOverColor) : this(solid, solid, mouseOverColor, mouseOverColor, 0)
        {
        }

        public ColorSchema(Color start, Color end, Color mouseOverStart, Color mouseOverEnd, int angle)
        {
            _start = start;
            _end = end;
            _mouseOverStart = mouseOverStart;
            _mouseOverEnd = mouseOverEnd;
            _angle = angle;
        }

        /// <summary>
        /// Clearing _normalRect makes the next GetNormalBrush call build a fresh brush.
        /// </summary>
        public Color Start { get { return _start; } set { _start = value; _normalRect = null; } }
        public Color End { get { return _end; } set { _end = value; _normalRect = null; } }
        public int Angle { get { return _angle; } set { _angle = value; _normalRect = null; } }

        public Color MouseOverStart { get { return _mouseOverStart; } set { _mouseOverStart = value; _cacheMouseOverRect = null; } }
        public Color MouseOverEnd { get { return _mouseOverEnd; } set { _mouseOverEnd = value; _cacheMouseOverRect = null; } }

        /// <summary>
        /// Repeated calls with an equal rectangle return the same instance. The brush stays owned
        /// by this schema and is disposed by it on rebuild or in Dispose.
        /// </summary>
        public Brush GetMouseOverBrush(Rectangle rect)
        {
            // A null cached rectangle never equals rect, so the first call and any call after a
            // colour change build a new brush.
            if (rect.Equals(_cacheMouseOverRect))
            {
                return _mouseOverBrush;
            }

            // The earlier brush is released before it is replaced.
            _mouseOverBrush?.Dispose();
            _mouseOverBrush = new SolidBrush(MouseOverEnd);
            _cacheMouseOverRect = rect;
            return _mouseOverBrush;
        }

        public Brush GetNormalBrush(Rectangle rect)
        {
            if (rect.Equals(_normalRect))
            {
                return _normalBrush;
            }

            _normalBrush?.Dispose();
            _normalBrush = new SolidBrush(End);
            _normalRect = rect;
            return _normalBrush;
        }

        public void Dispose()
        {
            if (_normalBrush != null)
            {
                _normalBrush.Dispose();
            }

            if (_mouseOverBrush != null)
            {
                _mouseOverBrush.Dispose();
            }

            // With the fields nulled, a second Dispose call disposes nothing again.
            _normalBrush = null;
            _mouseOverBrush = null;
        }
    }
}
