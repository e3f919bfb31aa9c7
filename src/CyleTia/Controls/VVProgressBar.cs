/*
 * Paints a ProgressBar itself as nested rectangles: a border filled in ForeColor, a track in
 * ProgressBackColor inset by BorderWidth, and a fill in FillColor inset further by GapWidth. The
 * color setters replace the cached brushes and invalidate, and OnPaint creates any brush still
 * missing. Setting Style to Marquee starts a 50 ms timer that steps a position from 0 to 100 and
 * repaints, so a block slides across. Leaving Marquee disposes the timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CyleTia.Controls
{
    public class VVProgressBar : ProgressBar
    {
        private Brush _borderColorBrush;
        private Brush _fillColorBrush;
        private Brush _progressBackColorBrush;

        /// <summary>
        /// Both widths are stored negated so OnPaint can pass them straight to Rectangle.Inflate,
        /// which shrinks a rectangle for negative values; -1 here is the 1 pixel the properties
        /// report by default.
        /// </summary>
        private int _borderWidth = -1;
        private int _gapWidth = -1;
        private Color _fillColor;
        private Color _progressBackColor;

        private Timer _marqueeTimer;
        private int _marqueePos;


        public VVProgressBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer,
                true);

            // Left null so the first paint creates the track brush from BackColor as it is then;
            // that brush is kept until ProgressBackColor is set.
            _progressBackColorBrush = null;
            _progressBackColor = BackColor;

            // The FillColor setter on the next line disposes this brush and makes a new one, so
            // the fill ends up in Gui.ProgressFillColor rather than ForeColor.
            _fillColorBrush = new SolidBrush(ForeColor);
            FillColor = Gui.ProgressFillColor;

            base.Padding = new Padding(0);
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override Color ForeColor
        {
            get => base.ForeColor;
            // ForeColor is the border color: the setter rebuilds the brush OnPaint fills behind
            // the track.
            set
            {
                base.ForeColor = value;

                _borderColorBrush?.Dispose();
                _borderColorBrush = new SolidBrush(value);
                Invalidate();
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color FillColor
        {
            get => _fillColor;
            set
            {
                _fillColor = value;
                _fillColorBrush?.Dispose();
                _fillColorBrush = new SolidBrush(value);

                Invalidate();
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color ProgressBackColor
        {
            get => _progressBackColor;
            set
            {
                _progressBackColor = value;
                _progressBackColorBrush?.Dispose();
                _progressBackColorBrush = new SolidBrush(value);

                Invalidate();
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new Padding Padding
        {
            get => base.Padding;
            set => base.Padding = value;
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(1)]
        public int BorderWidth
        {
            get => -_borderWidth;
            set
            {
                // Negative input is clamped to 0, which turns the border off because OnPaint draws
                // it only when the stored value is nonzero; 3 is stored as -3 and read back as 3.
                _borderWidth = -Math.Max(0, value);
                Invalidate();
            }
        }
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(1)]
        public int GapWidth
        {
            get => -_gapWidth;
            set
            {
                // Clamped and negated like BorderWidth; 0 lets the fill touch the border.
                _gapWidth = -Math.Max(0, value);
                Invalidate();
            }
        }

        /// <summary>
        /// Declared with new, so the timer logic runs only when Style is set through a
        /// VVProgressBar reference; assigning Style through a ProgressBar reference skips it.
        /// </summary>
        public new ProgressBarStyle Style
        {
            get => base.Style;
            set
            {
                base.Style = value;

                if (base.Style == ProgressBarStyle.Marquee)
                {
                    // The null check keeps a repeated Marquee assignment from adding a second
                    // timer and Tick handler.
                    if (_marqueeTimer == null)
                    {
                        _marqueeTimer = new Timer();
                        _marqueeTimer.Tick += MarqueeTimer_Tick;
                        _marqueeTimer.Interval = 50;
                        _marqueeTimer.Start();
                    }
                }
                else
                {
                    if (_marqueeTimer != null)
                    {
                        _marqueeTimer.Dispose();
                        _marqueeTimer = null;
                    }
                }
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The marquee timer would otherwise keep ticking after the control is gone.
                _marqueeTimer?.Dispose();
                _marqueeTimer = null;
                _borderColorBrush?.Dispose();
                _fillColorBrush?.Dispose();
                _progressBackColorBrush?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void MarqueeTimer_Tick(object sender, EventArgs e)
        {
            // Compares the value before the increment, so positions 0 through 100 are all drawn;
            // on the tick after 100 the field goes back to 0.
            if (_marqueePos++ == 100)
            {
                _marqueePos = 0;
            }
            Invalidate();
        }

        protected override void OnPaddingChanged(EventArgs e)
        {
            base.OnPaddingChanged(e);
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            pevent.Graphics.Clear(BackColor);
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Content area is the client rectangle minus Padding; each layer below shrinks this
            // rectangle in place.
            var bounds = new Rectangle(
                Padding.Left,
                Padding.Top,
                ClientRectangle.Width - Padding.Horizontal,
                ClientRectangle.Height - Padding.Vertical);

            // Border
            if (_borderWidth != 0)
            {
                if (_borderColorBrush == null)
                    _borderColorBrush = new SolidBrush(ForeColor);
                // The border is a filled rectangle; the track drawn over its inset leaves only a
                // frame BorderWidth pixels wide visible.
                e.Graphics.FillRectangle(_borderColorBrush, bounds);
                bounds.Inflate(_borderWidth, _borderWidth);
            }

            // Background
            if (_progressBackColorBrush == null)
                _progressBackColorBrush = new SolidBrush(BackColor);
            e.Graphics.FillRectangle(_progressBackColorBrush, bounds);

            bounds.Inflate(_gapWidth, _gapWidth);

            if (Style == ProgressBarStyle.Marquee)
            {
                // The block is one twentieth of the control width and travels over Width minus its
                // own width, with X measured from the control's left edge: for Width 200 the block
                // is 10 wide and at position 50 its X is 190 / 100 * 50 = 95.
                int width = Width / 20;
                int actualPos = (int)(((float)Width - width) / 100 * _marqueePos);
                bounds.X = actualPos;
                bounds.Width = width;

                e.Graphics.FillRectangle(_fillColorBrush, bounds);
            }
            else
            {
                // Bar
                var barpercent = ((float)Value - Minimum) / (Maximum - Minimum);
                bounds.Width = (int)(barpercent * bounds.Width);
                if (barpercent > 0) e.Graphics.FillRectangle(_fillColorBrush, bounds);
            }
        }
    }
}
