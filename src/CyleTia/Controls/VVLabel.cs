/*
 * A label that shows a fixed caption or a value read from a bound entity, drawn in one of several
 * preset caption styles. The Style setter picks the font and whether a horizontal rule is drawn
 * after the text; the pen for that rule is built lazily in OnPaint and rebuilt after ForeColor
 * changes. Bind creates an EntityBinding on BoundMember and re-reads the value on each
 * PropertyChanged, formatting it through the Format event if any handler is attached, otherwise
 * through DataFormatter. OnPaint also records the measured text height, which OnSizeChanged then
 * uses to fix the height of single-line labels; OnFontChanged clears it so the next paint measures
 * again.
 */
using QuataTro.CyleTia.Api;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Security.Policy;
using System.Windows.Forms;


namespace CyleTia.Controls
{
    /// <summary>
    /// Represents a Windows label control.
    /// </summary>
    [DesignerCategory("code")]
    public class VVLabel : Label, IEntityBinding
    {
        /// <summary>
        /// Occurs when the value is formatted.
        /// </summary>

        public event EventHandler<FormatEventArgs> Format;

        /// <summary>
        /// Raised from ProcessMnemonic, and only when the base Label reports that it handled the
        /// mnemonic.
        /// </summary>
        public event EventHandler MnemonicKeyPress;

        /// <summary>
        /// The Style setter maps each value to a font and a rule flag. FieldLabel, Text, BoldText
        /// and ExtraSmall also set ForeColor to white; the other styles leave ForeColor as it was.
        /// </summary>
        public enum CaptionStyle
        {
            SmallWithLine,
            Medium1WithLine,
            Medium1,
            Medium2,
            Medium3,
            Large,
            FieldLabel,
            Text,
            BoldText,
            ExtraSmall
        }

        private EntityBinding _dataBindHelper;
        private string _boundMember;
        /// <summary>
        /// Created in OnPaint from ForeColor when null; OnForeColorChanged disposes it and resets
        /// it to null so the next paint uses the new color.
        /// </summary>
        private Pen _pen;
        private Brush _brush;
        /// <summary>
        /// Measured text height plus 2 from the last paint. A value of 0 means not measured yet
        /// (before the first paint or after a font change), and OnSizeChanged then leaves the
        /// height alone.
        /// </summary>
        private int _height;
        /// <summary>
        /// Set only by the Style setter; true for SmallWithLine and Medium1WithLine.
        /// </summary>
        private bool _showLine;
        private CaptionStyle _captionStyle;
        /// <summary>
        /// Initializes an instance of the Label class.
        /// </summary>
        public VVLabel()
        {
            // UserPaint with AllPaintingInWmPaint routes all drawing through OnPaint, and
            // ResizeRedraw repaints on resize so the rule stretches to the new width.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.UseTextForAccessibility, true);
            // Without Selectable the label is not a tab stop and does not take focus when clicked.
            this.SetStyle(ControlStyles.StandardClick | ControlStyles.Selectable | ControlStyles.StandardDoubleClick, false);

            Margin = new Padding(3, 7, 3, 3);  // Padding.All = 0 messes up left alignment with input controls
            // Assigning Style sets the font and the rule flag, so every new label starts as
            // SmallWithLine.
            this.Style = CaptionStyle.SmallWithLine;

            this.AutoSize = false;
        }

        /// <summary>
        /// Returns the fonts base line.
        /// </summary>
        public int BaseLine
        {
            get
            {
                // Scales the font height by the share of the line spacing that lies above the
                // baseline. For example, with a height of 16, an ascent of 1500 and a line spacing
                // of 2000, 16 * 1500 / 2000 = 12; Math.Ceiling rounds any fraction up.
                FontFamily f = this.Font.FontFamily;
                float lineSpacing = f.GetLineSpacing(this.Font.Style);
                float ascent = f.GetCellAscent(this.Font.Style);  // Ascent is the height above the base line.
                return (int)Math.Ceiling((this.Font.GetHeight() * ascent) / lineSpacing);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating wether the label control should show more than one line.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public bool MultiLine { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the predefined caption style to use for rendering the label.
        /// </summary>
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public CaptionStyle Style
        {
            get { return _captionStyle; }
            set
            {
                _captionStyle = value;
                // Switching to a style without a ForeColor assignment keeps the current color. For
                // example, Text followed by Large leaves the text white.
                switch (_captionStyle)
                {
                    case CaptionStyle.SmallWithLine:
                        this.Font = new Font("Segoe UI", 9, FontStyle.Bold);
                        _showLine = true;
                        break;
                    case CaptionStyle.Medium1WithLine:
                        this.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                        _showLine = true;
                        break;
                    case CaptionStyle.Medium1:
                        this.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                        _showLine = false;
                        break;
                    case CaptionStyle.Medium2:
                        this.Font = new Font("Segoe UI", 12, FontStyle.Bold);
                        _showLine = false;
                        break;
                    case CaptionStyle.Medium3:
                        this.Font = new Font("Segoe UI", 12, FontStyle.Regular);
                        _showLine = false;
                        break;
                    case CaptionStyle.Large:
                        this.Font = new Font("Segoe UI Semibold", 16, FontStyle.Regular);
                        _showLine = false;
                        break;
                    case CaptionStyle.FieldLabel:
                        this.ForeColor = Color.White;
                        this.Font = new Font("Segoe UI", 9, FontStyle.Bold);
                        _showLine = false;
                        break;
                    case CaptionStyle.Text:
                        this.ForeColor = Color.White;
                        this.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                        _showLine = false;
                        break;
                    case CaptionStyle.BoldText:
                        this.ForeColor = Color.White;
                        this.Font = new Font("Segoe UI", 9, FontStyle.Bold);
                        _showLine = false;
                        break;
                    case CaptionStyle.ExtraSmall:
                        this.ForeColor = Color.White;
                        this.Font = new Font("Segoe UI", 7, FontStyle.Regular);
                        _showLine = false;
                        break;
                    // Only reached for a value outside the declared members. It re-enters the
                    // setter with SmallWithLine, which then stores that value.
                    default:
                        this.Style = CaptionStyle.SmallWithLine;
                        break;
                }
            }       
        }

        /// <summary>
        /// Gets or sets the property name that is displayed in the label.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Localizable(false)]
        [DefaultValue(null)]
        public string BoundMember
        {
            get { return _boundMember; }
            set
            {
                // Whitespace or empty becomes null. The value is only read by the next Bind call,
                // so changing it does not rebind an existing binding.
                if (string.IsNullOrWhiteSpace(value)) value = null;
                _boundMember = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        [Localizable(true)]
        [DefaultValue(null)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }



        /// <summary>
        /// Gets or sets the format to use for the text.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(DataFormat.Default)]
        [Localizable(false)]
        public DataFormat TextFormat { get; set; }

        /// <summary>
        /// This member overrides Control.Dispose(bool).
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The handler is detached whether or not disposing is true, so a live binding can no
            // longer call ReadValue on a disposed label.
            if (_dataBindHelper != null)
            {
                _dataBindHelper.PropertyChanged -= DataBindHelper_PropertyChanged;
            }
            _dataBindHelper = null;
            if (disposing)
            {
                _pen?.Dispose();
                _brush?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Resolves the specified binding expression.
        /// </summary>
        public void Bind(object entity)
        {
            // Unbind runs first so that repeated calls keep only one subscription, and ReadValue
            // shows the current value at once rather than waiting for the first change.
            Unbind();
            _dataBindHelper = new EntityBinding(entity, this.BoundMember);
            _dataBindHelper.PropertyChanged += DataBindHelper_PropertyChanged;
            ReadValue();
        }

        bool IEntityBinding.IsBound
        {
            get
            {
                return _dataBindHelper != null;
            }
        }

        public void Unbind()
        {
            if (_dataBindHelper != null)
            {
                _dataBindHelper.PropertyChanged -= DataBindHelper_PropertyChanged;
                _dataBindHelper.Dispose();
                _dataBindHelper = null;
            }
        }

        private void DataBindHelper_PropertyChanged(object sender, EventArgs e)
        {
            ReadValue();
        }

        protected virtual void ReadValue()
        {
            try
            {
                object value = _dataBindHelper.GetValue();

                // When any Format handler is attached, its FormattedText replaces the
                // DataFormatter result and TextFormat is ignored.
                if (this.Format == null)
                {
                    Text = DataFormatter.FormatText(value, this.TextFormat, 2);
                }
                else
                {
                    FormatEventArgs args = new FormatEventArgs(value);
                    Format(this, args);
                    Text = args.FormattedText;
                }

            }
            catch
            {
                // Any exception from reading or formatting lands here. The label stays disabled
                // after a later successful read, because ReadValue never sets Enabled back to
                // true.
                this.Enabled = false;
                this.Text = "! ERROR !";
            }
        }

        /// <summary>
        /// This members overrides Control.OnSizeChanged(EventArgs).
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Pins single-line labels to the last measured text height, so a resize can only
            // change the width. MultiLine labels keep whatever height they are given.
            if (_height > 0 && !MultiLine)
            {
                this.Height = _height;
            }
            base.OnSizeChanged(e);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            // Clears the stored height so the new font is not held to the old height; the next
            // paint measures again.
            _height = 0;
            base.OnFontChanged(e);
            this.Invalidate();
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            // The ForeColor change has already been applied by the base call, so the pen and brush
            // created on the next paint use the new color.
            _pen?.Dispose();
            _brush?.Dispose();
            _pen = null;
            _brush = null;
            this.Invalidate();
        }

        /// <summary>
        /// This member overrides Control.ProcesMnemonic(char).
        /// </summary>
        protected override bool ProcessMnemonic(char charCode)
        {
            // The event is raised after the base handling and only on success; the method returns
            // the base result unchanged.
            bool result = base.ProcessMnemonic(charCode);
            if (result && MnemonicKeyPress != null)
            {
                MnemonicKeyPress(this, EventArgs.Empty);
            }
            return result;
        }

        /// <summary>
        /// This member overrides Control.OnPaint(PaintEventArgs). 
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;

            if (_pen == null)
            {
                _pen = new Pen(this.ForeColor, 1);
                _brush = new SolidBrush(this.ForeColor);
            }
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            // Measures the whole Text in one line using the current Font. Both the rule's start
            // point and the stored height depend on this size.
            Size textSize = TextRenderer.MeasureText(this.Text, this.Font);
            if (_showLine)
            {
                // The rule sits near the vertical middle of the first text line. For a font height
                // of 16 it is drawn at y = 16 / 2 + 2 = 10, from 3 pixels past the text width to
                // the right edge minus Padding.Right.
                int ypos = (int)(this.Font.GetHeight() / 2) + 2;
                g.DrawLine(_pen, textSize.Width + 3, ypos, this.Width - this.Padding.Right, ypos);
            }

            // Stored only for later use. For a text height of 15 it becomes 17, and the label
            // changes to that height on its next size change, not during this paint.
            _height = textSize.Height + 2;
        }
    }
}
