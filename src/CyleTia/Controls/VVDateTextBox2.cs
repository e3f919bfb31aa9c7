/*
 * Text box for entering a date in the current culture's short date pattern, with an optional
 * calendar drop-down. PrepareLocale turns the pattern into a template with two letters per day and
 * month field, plus a set of separator characters. OnKeyPress filters keys against these and sets
 * a flag that OnTextChanged reads, so it can insert separators and widen two-digit years while the
 * user types at the end. OnLeave, which Enter also triggers, removes a dangling auto-inserted
 * separator and rewrites parseable text in short date form. Date parses the text and reports
 * failures through the validation provider, and the calendar writes its pick back through Text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace CyleTia.Controls
{
    [DesignerCategory("Code")]
    public class VVDateTextBox2 : VVTextBox2
    {
        private const int OCM_COMMAND = 0x2111;
        private const int CBN_DROPDOWN = 7;
        private const int CB_SHOWDROPDOWN = 0x14F;

        /// <summary>
        /// Lower-case template with every day and month field widened to two letters, e.g.
        /// "mm/dd/yyyy"; OnTextChanged walks it position by position against the text.
        /// </summary>
        private string _format;
        private string _singleCharFormat;
        /// <summary>
        /// Distinct non-field characters of _format, i.e. the separators; they are the only
        /// non-digit characters that can be typed or pasted.
        /// </summary>
        private char[] _acceptedChars;
        /// <summary>
        /// Separator last inserted by OnTextChanged, or '\0'; OnLeave strips it if it is still the
        /// final character.
        /// </summary>
        private char _autoAppendChar;
        /// <summary>
        /// Set by OnKeyPress when a digit or separator was typed; OnTextChanged auto-formats only
        /// while it is true, and clears it around its own Text writes.
        /// </summary>
        private bool _flagApplyFormatting;
        private bool _calendarPick = false;
        /// <summary>
        /// Matches a lone d or m that has no neighbour of the same letter, so the "d" in "d/m/yyyy"
        /// matches but "dd" does not.
        /// </summary>
        private static readonly Regex _rxIsSingleDay = new Regex(@"(?<!d)d(?!d)");
        private static readonly Regex _rxIsSingleMonth = new Regex(@"(?<!m)m(?!m)");

        /// <summary>
        /// The cue banner and error message show the pattern in lower case, matching the
        /// lower-cased template that PrepareLocale builds.
        /// </summary>
        public VVDateTextBox2()
        {
            PrepareLocale(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            ParseErrorMessage = string.Format("Please specify a valid date using format {0}",
                CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToLower());
            TextFormat = DataFormat.Date;            
        }


        /// <summary>
        /// The banner is written through base because the overriding CueBanner setter discards
        /// every value.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            base.CueBanner = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToLower();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [DefaultValue(null)]
        public override string CueBanner
        {
            get
            {
                return base.CueBanner;
            }
            set
            {                
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(DataFormat.Date)]
        [Browsable(false)]
        public override DataFormat TextFormat
        {
            get
            {
                return base.TextFormat;
            }
            set
            {
                base.TextFormat = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Localizable(false)]
        [DefaultValue(false)]
        public bool CalendarPick
        {
            get
            {
                return this._calendarPick;
            }
            set
            {
                // Turning this on while the box is read-only stores the flag but builds no
                // drop-down; outside design mode a new drop-down is created each time true is set.
                this._calendarPick = value;
                if (value && !this.ReadOnly)
                {
                    if (!this.DesignMode)
                        InitializeCalendarDropDown(); 

                    _calendarImage = CyleTia.Controls.SharedResources.SharedResourceManager.GetImageResource("Image_Calendar.png");
                }
                Invalidate(); 
            }   
        }        

        Image _calendarImage;
        ToolStripDropDown _dropDown;
        MonthCalendar _calendar;

        /// <summary>
        /// Hosts a MonthCalendar in an auto-closing ToolStripDropDown; ShowDropDown and
        /// Calendar_DateSelected depend on these fields, which only CalendarPick sets.
        /// </summary>
        private void InitializeCalendarDropDown()
        {
            _calendar = new MonthCalendar();

            _calendar.DateSelected += Calendar_DateSelected;
            var host = new ToolStripControlHost(_calendar);
            host.AutoSize = true;
            _dropDown = new ToolStripDropDown { AutoClose = true, DropShadowEnabled = false };
            _dropDown.Items.Add(host);

            // Once the drop-down is open, focus is pushed on to the calendar so keyboard input
            // goes to it.
            _dropDown.Opened += (s, e) =>
            {
                _dropDown.Focus();
                _calendar.Focus();
            };
        }

        public MonthCalendar MonthCalendarControl
        {
            get
            {
                return _calendar;
            }
        }

        /// <summary>
        /// The chosen date is written in the culture's short date form, the same form that OnLeave
        /// and the Date setter produce.
        /// </summary>
        void Calendar_DateSelected(object sender, DateRangeEventArgs e)
        {
            _dropDown.Hide();
            Text = e.Start.ToShortDateString(); 
        }

        public void ShowDropDown()
        {
            // Reading Date also updates the validation error; empty or unparseable text leaves the
            // calendar on its current date.
            DateTime? currentDate = Date; 
            
            if (currentDate != null)
                _calendar.SetDate(currentDate.Value);

            // Opens directly beneath the text box, aligned with its left edge.
            _dropDown.Show(this, 0, this.Height); 
            _dropDown.Focus();            
            _calendar.Focus();
            // Removing before adding keeps a single subscription however often the drop-down is
            // shown.
            _calendar.MouseEnter -= _calendar_MouseEnter;
            _calendar.MouseEnter += _calendar_MouseEnter; 
        }

        void _calendar_MouseEnter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// With calendar picking on and the box editable, a reflected command whose WParam high
        /// word is CBN_DROPDOWN is consumed here: the handle is recreated, CB_SHOWDROPDOWN is sent
        /// and the calendar opens. Every other message goes to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (_calendarPick && !this.ReadOnly && m.Msg == OCM_COMMAND && InternalNativeMethods.HIWORD((int)m.WParam) == CBN_DROPDOWN)
            {
                this.RecreateHandle();
                InternalNativeMethods.SendMessage(this.Handle, CB_SHOWDROPDOWN, IntPtr.Zero, IntPtr.Zero);
                this.ShowDropDown(); 
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Example: "M/d/yyyy" lowers to "m/d/yyyy", both single-letter regexes match, and the
        /// stored template becomes "mm/dd/yyyy" with accepted characters ['/'].
        /// </summary>
        private void PrepareLocale(string shortDateFormat)
        {
            // prepare the standard dateformat labels form ddmmyyyy
            var localeFormat = shortDateFormat.ToLower();
            if (_rxIsSingleDay.IsMatch(localeFormat) || _rxIsSingleMonth.IsMatch(localeFormat))
            {
                _singleCharFormat = localeFormat;

                localeFormat = _rxIsSingleDay.Replace(localeFormat, "dd");
                localeFormat = _rxIsSingleMonth.Replace(localeFormat, "mm");
            }
            _acceptedChars = FindChars(localeFormat);
            _format = localeFormat;
        }

        /// <summary>
        /// Keeps the first occurrence of each non-field character in order, so "dd.mm.yyyy" yields
        /// ['.'] and "yyyy-mm-dd" yields ['-'].
        /// </summary>
        private char[] FindChars(string format)
        {
            List<char> list = new List<char>();
            foreach (char ch in format)
            {
                if (!RepresentsDigit(ch) && !list.Contains(ch))
                {
                    list.Add(ch);
                }
            }
            return list.ToArray();
        }

        private bool RepresentsDigit(char c)
        {
            return (((c == 'y') || (c == 'm')) || (c == 'd'));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Enter runs the same normalization as losing focus.
            if (e.KeyCode == Keys.Return)
            {
                this.OnLeave(e);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            bool isSeparator = false;
            if (char.IsDigit(e.KeyChar))
            {
                _flagApplyFormatting = true;
            }
            else if (_acceptedChars.Contains(e.KeyChar))
            {
                isSeparator = true;
                _flagApplyFormatting = true;
            }
            // Backspace, and Ctrl+A, Ctrl+C, Ctrl+V and Ctrl+X, which select all and use the
            // clipboard.
            else if (e.KeyChar == 8 || e.KeyChar == 1 || e.KeyChar == 3 || e.KeyChar == 22 || e.KeyChar == 24)
            {
                _flagApplyFormatting = false;
            }
            else
            {
                // Any other key is discarded, so letters and other symbols never reach the text.
                e.Handled = true;
                _flagApplyFormatting = false;
            }
            // A separator typed next to the same separator is swallowed. With "01/" and the caret
            // at the end, typing '/' is dropped; with the caret just before an existing '/', the
            // key is dropped and the caret steps over it.
            if (isSeparator)
            {
                string text = Text;
                if ((SelectionStart > 0) && (text[SelectionStart - 1] == e.KeyChar))
                {
                    e.Handled = true;
                }
                if ((SelectionStart < text.Length) && (text[SelectionStart] == e.KeyChar))
                {
                    e.Handled = true;
                    SelectionStart++;
                }
            }
            base.OnKeyPress(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Kept so that any exception while reformatting restores the text as it was on entry.
            string oldText = this.Text;
            try
            {
                // Reset first on every change, including the nested change raised by this method's
                // own Text writes; this is why the separator is recorded only after Text has been
                // set below.
                _autoAppendChar = '\0';
                base.OnTextChanged(e);
                if (!_flagApplyFormatting)
                {
                    return;
                }
                // Auto-formatting applies only while the text is shorter than the template, the
                // caret is at its end, and every character so far fits the template: a digit for a
                // field letter, the exact separator otherwise.
                if (oldText.Length >= _format.Length)
                {
                    return;
                }
                if (this.SelectionStart < oldText.Length)
                {
                    return;
                }
                for (int index = 0; index < oldText.Length; index++)
                {
                    char ch = _format[index];
                    if (RepresentsDigit(ch))
                    {
                        if (!char.IsDigit(oldText[index]))
                        {
                            return;
                        }
                    }
                    else if (oldText[index] != ch)
                    {
                        return;
                    }
                }
                // Example with "dd/mm/yyyy": text "01" gives nextFormatChar '/', producing "01/"
                // and recording '/'. Text "01/02/85" has length 8, which IsYearThirdDigit accepts
                // (yyyy starts at 6); "85" is not in the list, so GetCentury widens it to
                // "01/02/1985".
                char nextFormatChar = _format[oldText.Length];
                if (((nextFormatChar == 'y') && IsYearThirdDigit(oldText.Length)) && (int.TryParse(Text.Substring(oldText.Length - 2), out int twoDigitYear) && !new int[] { 18, 19, 20 }.Contains(twoDigitYear)))
                {
                    _flagApplyFormatting = false;
                    Text = oldText.Substring(0, oldText.Length - 2) + GetCentury(twoDigitYear).ToString();
                    SelectionStart = Text.Length;
                    // Formatting is re-enabled and the method re-entered so that the widened text
                    // is checked against the template again.
                    _flagApplyFormatting = true;
                    OnTextChanged(e);
                }
                else if (!RepresentsDigit(nextFormatChar))
                {
                    // Cleared so the nested OnTextChanged raised by the write below leaves the
                    // text alone; it stays false until the next digit or separator key.
                    _flagApplyFormatting = false;
                    Text = Text + nextFormatChar.ToString();
                    this.SelectionStart = Text.Length;
                    _autoAppendChar = nextFormatChar;
                }
            }
            catch (Exception)
            {
                Text = oldText;
            }
        }

        /// <summary>
        /// True when pos is two characters into a four-letter year field; a template without "yyyy"
        /// never matches.
        /// </summary>
        private bool IsYearThirdDigit(int pos)
        {
            var yyyy = _format.IndexOf("yyyy");            
            return yyyy >= 0 && pos == yyyy + 2;
        }

        /// <summary>
        /// Takes the 2000s unless that would put the year after the current UTC year, in which case
        /// it takes the 1900s: 85 gives 1985 while the current year is before 2085.
        /// </summary>
        private int GetCentury(int yy)
        {
            int currentYear = DateTime.UtcNow.Year;
            return 2000 + yy <= currentYear ? 2000 + yy : 1900 + yy;            
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Removes only a final character equal to the last auto-inserted separator, e.g. "01/"
            // left by auto-insertion becomes "01".
            string text = Text.Trim();
            if ((text.Length > 0) && (_autoAppendChar != '\0') && (text[text.Length - 1] == _autoAppendChar))
            {
                text = text.Substring(0, text.Length - 1);
                this.Text = text;
            }
            DateTime result;
            // Reformats only text that parses in the current culture; anything else is left
            // exactly as typed.
            if (DateTime.TryParse(this.Text, out result))
            {
                this.Text = result.ToShortDateString();
            }
        }

        [Browsable(false)]
        [DefaultValue(null)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime? Date
        {
            // Null is returned both for blank and for unparseable text; only the latter leaves an
            // error on the validation provider, under the "::internalValidation" key that each
            // read first clears.
            get
            {
                if (ValidationInfoProvider != null)
                {
                    //Clear error set by invalid format. 
                    ValidationInfoProvider.ClearError(this, "::internalValidation", false); 
                }

                DateTime date;
                string text = this.Text.Trim();
                if (text == "")
                {
                    return null;
                }
                if (DateTime.TryParse(text, out date))
                {
                    return date;
                }

                if (ValidationInfoProvider != null)
                {
                    ValidationInfoProvider.SetError(this, ParseErrorMessage, "::internalValidation", false); 
                }
                return null;
            }
            set
            {
                // DateTime.MinValue is treated like null and clears the box.
                if (!value.HasValue || value.Value == DateTime.MinValue)
                {
                    this.Text = "";
                }
                else
                {
                    this.Text = value.Value.ToShortDateString();
                }
            }
        }

        public override bool CanPaste
        {
            // Every clipboard character must be a digit or an accepted separator; an empty
            // clipboard counts as pasteable.
            get
            {
                if (this.ReadOnly)
                {
                    return false;
                }
                string textInput = Clipboard.GetText(TextDataFormat.Text);
                foreach (var chr in textInput)
                {
                    if (!char.IsDigit(chr) && !_acceptedChars.Contains(chr))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
