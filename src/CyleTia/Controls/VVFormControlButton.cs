/*
 * Owner-drawn, non-focusable button for a form's caption controls that paints a solid background
 * and a centred 12-by-12 icon. Mouse enter and leave, and left-button down and up, update two
 * flags and request a repaint; OnPaint prefers the pressed brush, then the hover brush, then the
 * normal one. Each colour property keeps a matching SolidBrush, which is disposed and replaced
 * when the colour changes, and Dispose releases all three. The icon is loaded from shared image
 * resources according to the Icon value, with Close as the fallback.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using CyleTia.Controls.SharedResources;

namespace CyleTia.Controls
{
    public class VVFormControlButton : Control
    {
        /// <summary>
        /// Brushes are cached per colour so that painting allocates none; each is created by its
        /// property's setter.
        /// </summary>
        Brush _backColorBrush; 
        Color _hoverBackColor;
        Brush _hoverBackColorBrush;
        Color _mouseDownBackColor;
        Brush _mouseDownBackColorBrush; 
        bool _mouseOver;
        bool _mouseDown;
        ButtonIcon _buttonIcon;

        public VVFormControlButton()
            : base()
        {
            // All drawing happens in OnPaint with double buffering, and the control never takes
            // focus when clicked.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.Selectable, false);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // Setting all three colours here creates every brush before the first paint, since
            // OnPaint fills with whichever one the mouse state selects.
            this.BackColor = CyleTia.Controls.Gui.FormControlButtonDefault;
            this.HoverBackColor = CyleTia.Controls.Gui.FormControlButtonHover;
            this.MouseDownColor = CyleTia.Controls.Gui.FormControlButtonDown;
        }

        [Browsable(false)]
       
        public override System.Drawing.Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                // A new brush is created on every set, and the one it replaces is released.
                _backColorBrush?.Dispose();
                _backColorBrush = new SolidBrush(value); 
                this.Invalidate(); 
            }
        }

        [Browsable(false)]       
        public virtual Color HoverBackColor
        {
            get
            {
                return _hoverBackColor; 
            }
            set
            {
                // Unlike BackColor, this requests no repaint; the new brush shows on the next
                // paint, such as the one the next mouse event triggers.
                _hoverBackColor = value;                 
                _hoverBackColorBrush?.Dispose();
                _hoverBackColorBrush = new SolidBrush(_hoverBackColor);
            }
        }

       
        [Browsable(false)]        
        public virtual Color MouseDownColor
        {
            get
            {
                return _mouseDownBackColor;                 
            }
            set
            {
                _mouseDownBackColor = value;                 
                _mouseDownBackColorBrush?.Dispose();
                _mouseDownBackColorBrush = new SolidBrush(_mouseDownBackColor);
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ButtonIcon Icon
        {
            get
            {
                return _buttonIcon;
            }
            set
            {
                // Repaints only when the icon actually changes.
                if (this._buttonIcon != value)
                {
                    _buttonIcon = value;
                    Invalidate();
                }
            }
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            _mouseOver = true;
            base.OnMouseEnter(e);
            this.Invalidate();
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            _mouseOver = false;
            base.OnMouseLeave(e);
            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button sets or clears the pressed state; the other buttons still cause
            // a repaint.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
                _mouseDown = true; 
            
            base.OnMouseDown(e);
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
                _mouseDown = false;

            base.OnMouseUp(e);
            this.Invalidate(); 
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _backColorBrush?.Dispose();
                _hoverBackColorBrush?.Dispose();
                _mouseDownBackColorBrush?.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // The default case covers Close and any value outside the enum.
            Bitmap iconRes;

            switch (_buttonIcon)
            {
                case ButtonIcon.Restore:
                    iconRes = SharedResourceManager.GetImageResource("Image_FormRestore.png");
                    break;
                case ButtonIcon.Maximize:
                    iconRes = SharedResourceManager.GetImageResource("Image_FormMaximize.png");
                    break;
                case ButtonIcon.Minimize:
                    iconRes = SharedResourceManager.GetImageResource("Image_FormMinimize.png");
                    break;
                case ButtonIcon.Close:
                default:
                    iconRes = SharedResourceManager.GetImageResource("Image_FormClose.png");
                    break;
            }
                
            Brush bkgBrush; 
            // Pressed wins over hover: if the pointer leaves while the left button is held, the
            // pressed colour stays until release, since only left-button up clears _mouseDown.
            if (_mouseDown)
                bkgBrush = _mouseDownBackColorBrush;
            else if (_mouseOver)
                bkgBrush = _hoverBackColorBrush;
            else
                bkgBrush = _backColorBrush;
            
             e.Graphics.FillRectangle(bkgBrush, 0, 0, this.ClientSize.Width, this.ClientSize.Height);            
             // Integer halves minus 6 centre the 12-pixel icon: a 30-by-20 client area draws it at
             // (9, 4).
             e.Graphics.DrawImage(iconRes, this.ClientSize.Width / 2 - 6, this.ClientSize.Height / 2 - 6, 12, 12);
        }

        /// <summary>
        /// Close is the first member, so a new button shows the close icon.
        /// </summary>
        public enum ButtonIcon
        {
            Close, 
            Minimize, 
            Maximize, 
            Restore
        }
    }
}
