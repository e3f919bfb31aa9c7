/*
 * Drives the bound and painted controls and checks what they show and what they write back. The
 * binding and validation tests bind controls to a Person and change the text and the entity in
 * turn. The date box tests feed keys through OnKeyPress. The frame tests call VVForm's protected
 * non-client overrides directly and check the hit-test codes and painted pixels. The painted
 * control and clipboard tests render through DrawToBitmap and use the system clipboard.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CyleTia.Controls;
using Xunit;

namespace CyleTia.Tests
{
    public class EntityBindingTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so English formats such as 72.5 and 5/12/2024
        /// are in force before each one.
        /// </summary>
        public EntityBindingTests() => Culture.UseEnglish();

        [Fact]
        public void ShowsParsesWritesAndFollowsTheEntity()
        {
            // Born is left unset, so its box stays empty, while the control bound to Nickname
            // shows the error marker and is disabled.
            var person = new Person { Weight = 72.5m, Age = 40 };
            using (var form = new Form())
            {
                var weight = new VVTextBox2 { BoundMember = "Weight" };
                var label = new VVLabel { BoundMember = "Weight" };
                // The Format handler replaces the label's text, so 72.5 becomes 72.50 kg.
                label.Format += (sender, e) => e.FormattedText = $"{e.Value:0.00} kg";
                var age = new VVComboBox { BoundMember = "Age" };
                // The combo shows the text of the item whose value equals Age, so 40 shows forty,
                // and picking index 0 writes 40 back.
                age.Items.AddRange(new object[] { new ComboBoxItem<int>(40, "forty"), new ComboBoxItem<int>(50, "fifty") });
                var born = new VVDateTextBox2 { BoundMember = "Born" };
                var missing = new VVLabel { BoundMember = "Nickname" };
                var controls = new Control[] { weight, label, age, born, missing };
                form.Controls.AddRange(controls);
                foreach (IEntityBinding control in controls)
                    control.Bind(person);

                Assert.Equal("72.5", weight.Text);
                Assert.Equal("72.50 kg", label.Text);
                Assert.Equal("forty", age.Text);
                Assert.Equal("", born.Text);
                Assert.Equal("! ERROR !", missing.Text);
                Assert.False(missing.Enabled);

                // Text with a unit after the number still parses: 80.25 is written to Weight, and
                // the label bound to the same member follows.
                weight.Text = "80.25 kg";
                Assert.Equal(80.25m, person.Weight);
                Assert.Equal("80.25 kg", label.Text);
                // Changes go both ways: writing the entity updates the box's text.
                person.Weight = 90;
                Assert.Equal("90", weight.Text);
                // Typing 95 and then 90 must leave 90 in the entity, so writing back the earlier
                // value goes through.
                weight.Text = "95";
                weight.Text = "90";
                Assert.Equal(90m, person.Weight);
                person.Age = 50;
                Assert.Equal("fifty", age.Text);
                age.SelectedIndex = 0;
                Assert.Equal(40, person.Age);
                person.Born = new DateTime(2024, 5, 12);
                // Month first and no leading zeros under the English culture.
                Assert.Equal("5/12/2024", born.Text);
            }
        }
    }

    public class ValidationTests
    {
        public ValidationTests() => Culture.UseEnglish();

        [Fact]
        public void RequiredAndUnparsableValuesAreReportedUntilMended()
        {
            var person = new Person { Name = "Ann", Age = 40 };
            using (var form = new Form())
            {
                var errors = new ValidationInfoProviderControl();
                var name = new VVTextBox2 { BoundMember = "Name", IsRequired = true, ValidationInfoProvider = errors };
                var age = new VVTextBox2 { BoundMember = "Age", ValidationInfoProvider = errors };
                var born = new VVDateTextBox2 { BoundMember = "Born", ValidationInfoProvider = errors };
                form.Controls.AddRange(new Control[] { name, age, born, errors });
                foreach (IEntityBinding control in new Control[] { name, age, born })
                    control.Bind(person);
                // The form is shown so that ValidateChildren works on live, visible controls.
                form.Show();

                name.Text = "";
                age.Text = "old";
                born.Text = "31/31/2024";
                form.ValidateChildren();
                // One line per failing control, in the order the messages were set: the empty
                // required name, the unparsable age and the impossible date 31/31/2024.
                Assert.Equal(new[] { name.RequiredValidationMessage, name.ParseErrorMessage, "Please specify a valid date using format m/d/yyyy" },
                    errors.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
                // Unparsable text leaves the entity as it was.
                Assert.Equal(40, person.Age);

                name.Text = "Bo";
                age.Text = "41";
                born.Text = "5/12/2024";
                form.ValidateChildren();
                // Valid input clears every message, which leaves the provider's text empty.
                Assert.Equal("", errors.Text);
                Assert.Equal(41, person.Age);
                Assert.Equal(new DateTime(2024, 5, 12), person.Born);
            }
        }
    }

    public class DateTextBoxTests
    {
        /// <summary>Types as the native edit does: each key the control lets through is inserted at the caret.</summary>
        class TypedDateBox : VVDateTextBox2
        {
            /// <summary>
            /// Keys the control marks as handled are dropped, and the rest go in at the caret
            /// through SelectedText, so separators the control adds itself end up between the typed
            /// digits.
            /// </summary>
            public TypedDateBox Type(string keys)
            {
                foreach (var key in keys)
                {
                    var e = new KeyPressEventArgs(key);
                    OnKeyPress(e);
                    if (!e.Handled)
                        SelectedText = key.ToString();
                }
                return this;
            }

            /// <summary>
            /// The new public wrappers make the protected handlers callable from the tests.
            /// </summary>
            public new void OnLeave(EventArgs e) => base.OnLeave(e);
            public new void OnKeyPress(KeyPressEventArgs e) => base.OnKeyPress(e);
        }

        public DateTextBoxTests() => Culture.UseEnglish();

        [Fact]
        public void AddsSeparatorsWidensYearsAndNormalisesOnLeave()
        {
            // Separators follow the month and day digits, and the two-digit year 24 becomes 2024;
            // leaving the box drops the leading zero of the day.
            var box = new TypedDateBox().Type("120524");
            Assert.Equal("12/05/2024", box.Text);
            box.OnLeave(EventArgs.Empty);
            Assert.Equal("12/5/2024", box.Text);

            // 30 widens to 1930 while 19 stays as typed, and typing all four digits gives 2019.
            Assert.Equal("12/05/1930", new TypedDateBox().Type("120530").Text);
            Assert.Equal("12/05/19", new TypedDateBox().Type("120519").Text);
            Assert.Equal("12/05/2019", new TypedDateBox().Type("12052019").Text);
            // Typed slashes are not doubled, and the letter is dropped.
            Assert.Equal("12/05/", new TypedDateBox().Type("12/05/x").Text);
            // Ctrl+A, Ctrl+C, Ctrl+V and Ctrl+X arrive as these control characters and must stay
            // unhandled so that the edit's shortcuts still work.
            foreach (var shortcut in "\x01\x03\x16\x18")
            {
                var e = new KeyPressEventArgs(shortcut);
                box.OnKeyPress(e);
                Assert.False(e.Handled);
            }

            // The separator added after 12 is removed again on leave when nothing follows it.
            box = new TypedDateBox().Type("12");
            Assert.Equal("12/", box.Text);
            box.OnLeave(EventArgs.Empty);
            Assert.Equal("12", box.Text);
        }

        [Fact]
        public void TheCalendarOpensOnTheDateAndSetsThePickedOne()
        {
            using (var form = new Form())
            {
                var box = new VVDateTextBox2 { CalendarPick = true, Date = new DateTime(2024, 5, 12) };
                form.Controls.Add(box);
                form.Show();
                // The calendar opens on the box's Date.
                box.ShowDropDown();
                Assert.Equal(new DateTime(2024, 5, 12), box.MonthCalendarControl.SelectionStart);
                var picked = new DateTime(2024, 6, 1);
                // OnDateSelected is protected, so reflection raises the pick the way a click
                // would; the box then takes the picked date.
                typeof(MonthCalendar).GetMethod("OnDateSelected", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(box.MonthCalendarControl, new object[] { new DateRangeEventArgs(picked, picked) });
                Assert.Equal(picked, box.Date);
            }
        }
    }

    public class FormFrameTests
    {
        class Frame : VVForm
        {
            /// <summary>
            /// Passes update true, as for NCCALCSIZE_PARAMS, and returns the rectangle the form
            /// left behind.
            /// </summary>
            public Rectangle CalcSize(Rectangle window) { OnNonClientAreaCalcSize(ref window, true); return window; }
            public int HitTest(int x, int y) => OnNonClientAreaHitTest(new Point(x, y));
            /// <summary>
            /// Activation is set first because the frame colours differ between active and
            /// inactive, and the frame is painted into a bitmap instead of the window DC.
            /// </summary>
            public Bitmap PaintFrame(bool active)
            {
                if (active)
                    OnActivated(EventArgs.Empty);
                else
                    OnDeactivate(EventArgs.Empty);
                var bitmap = new Bitmap(Width, Height);
                using (var g = Graphics.FromImage(bitmap))
                    OnNonClientAreaPaint(new NonClientPaintEventArgs(g, new Rectangle(0, 0, Width, Height), null));
                return bitmap;
            }
        }

        static Frame Open()
        {
            var frame = new Frame { Text = "Title", FormBorderStyle = FormBorderStyle.Sizable };
            frame.Show();
            // The size is set after Show, so the frame tests work with 600 by 400.
            frame.Size = new Size(600, 400);
            return frame;
        }

        [Fact]
        public void TheClientAreaLeavesTheBorderAndTitleBar()
        {
            // A 1 pixel border on the left, right and bottom and a 25 pixel title bar: left 10+1,
            // top 20+25, width 600-2, height 400-25-1.
            using (var frame = Open())
                Assert.Equal(new Rectangle(11, 45, 598, 374), frame.CalcSize(new Rectangle(10, 20, 600, 400)));
        }

        [Fact]
        public void HitTestingFindsCaptionButtonsEdgesAndCorners()
        {
            using (var frame = Open())
            {
                // CalcSize is called before hit testing, and again after each change of the notify
                // button or the close box.
                frame.CalcSize(new Rectangle(0, 0, 600, 400));
                Assert.Equal(20, frame.HitTest(580, 10));   // close: 567..599
                Assert.Equal(9, frame.HitTest(550, 10));    // maximize
                Assert.Equal(8, frame.HitTest(510, 10));    // minimize
                Assert.Equal(2, frame.HitTest(300, 12));    // caption
                Assert.Equal(1, frame.HitTest(300, 200));   // client
                // These are the Win32 hit-test values: 10 left, 11 right, 15 bottom, 13 top left,
                // 17 bottom right.
                Assert.Equal(10, frame.HitTest(3, 200));
                Assert.Equal(11, frame.HitTest(597, 200));
                Assert.Equal(15, frame.HitTest(300, 397));
                Assert.Equal(13, frame.HitTest(2, 2));
                Assert.Equal(17, frame.HitTest(598, 398));
                // At 8,3 the point is past the left border but still counts as the top left corner
                // along the top edge.
                Assert.Equal(13, frame.HitTest(8, 3));

                frame.NotifyButton.SetNotifyState(NotifyState.Warning, 3);
                frame.CalcSize(new Rectangle(0, 0, 600, 400));
                Assert.Equal(1000, frame.HitTest(460, 10)); // notify: 455..502, left of minimize
                frame.NotifyButton.SetNotifyState(NotifyState.None, 0);
                frame.CalcSize(new Rectangle(0, 0, 600, 400));
                // With the state back to None, the notify area is caption again.
                Assert.Equal(2, frame.HitTest(460, 10));

                frame.CloseBox = false;
                frame.CalcSize(new Rectangle(0, 0, 600, 400));
                Assert.Equal(9, frame.HitTest(580, 10));    // maximize takes the close button's place
                frame.FormBorderStyle = FormBorderStyle.FixedSingle;
                // A FixedSingle border does not size, so the corner is caption and the left edge
                // gives 18, the plain border code.
                Assert.Equal(2, frame.HitTest(2, 2));
                Assert.Equal(18, frame.HitTest(0, 200));
            }
        }

        [Fact]
        public void PaintsBorderTitleBarAndNotifyButton()
        {
            using (var frame = Open())
            {
                frame.CalcSize(new Rectangle(0, 0, 600, 400));
                frame.NotifyButton.SetNotifyState(NotifyState.Error, 2);
                frame.CalcSize(new Rectangle(0, 0, 600, 400));
                using (var bitmap = frame.PaintFrame(false))
                {
                    // The title bar and border take the inactive colours after OnDeactivate and
                    // the active ones after OnActivated.
                    Assert.Equal(Gui.FormTitleBarColorInactive.ToArgb(), bitmap.GetPixel(100, 12).ToArgb());
                    Assert.Equal(Gui.FormBorderColorInactive.ToArgb(), bitmap.GetPixel(0, 200).ToArgb());
                }
                using (var bitmap = frame.PaintFrame(true))
                {
                    Assert.Equal(Gui.FormTitleBarColorActive.ToArgb(), bitmap.GetPixel(100, 12).ToArgb());
                    // In the error state the notify button uses the same red as
                    // ValidationInfoProviderControl's text.
                    Assert.Equal(Color.FromArgb(190, 50, 50).ToArgb(), bitmap.GetPixel(458, 3).ToArgb());
                    Assert.Equal(Gui.FormControlButtonDefault.ToArgb(), bitmap.GetPixel(590, 3).ToArgb());
                    // The client area is not painted, so this pixel keeps the new bitmap's
                    // transparent zero.
                    Assert.Equal(0, bitmap.GetPixel(300, 200).ToArgb());
                }
            }
        }
    }

    public class PaintedControlTests
    {
        /// <summary>
        /// DrawToBitmap renders the control without a form or a shown window.
        /// </summary>
        static Bitmap Draw(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
            return bitmap;
        }

        [Fact]
        public void ProgressBarsFillTheirValueAndMarqueeBlock()
        {
            var bar = new VVProgressBar { Size = new Size(200, 10), Value = 50, BackColor = Color.White };
            using (var bitmap = Draw(bar))
            {
                // Value 50 fills the left part of the 200 pixel bar: x 60 is filled, and x 140
                // still shows the white background.
                Assert.Equal(Gui.ProgressFillColor.ToArgb(), bitmap.GetPixel(60, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(140, 5).ToArgb());
            }
            bar.Style = ProgressBarStyle.Marquee;
            using (var bitmap = Draw(bar))
            {
                // In marquee style the block starts at the left edge, so x 5 is filled and x 60 is
                // not.
                Assert.Equal(Gui.ProgressFillColor.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(60, 5).ToArgb());
            }
            // The private timer is read by reflection; disposing the bar must stop it.
            var marquee = (Timer)typeof(VVProgressBar).GetField("_marqueeTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
            Assert.True(marquee.Enabled);
            bar.Dispose();
            Assert.False(marquee.Enabled);
        }

        [Fact]
        public void ButtonsAndLabelsPaintTheirStates()
        {
            // An enabled button's face is white, and a disabled one is light grey.
            var button = new VVButton { Text = "" };
            using (var bitmap = Draw(button))
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
            button.Enabled = false;
            using (var bitmap = Draw(button))
                Assert.Equal(Color.FromArgb(210, 210, 210).ToArgb(), bitmap.GetPixel(10, 10).ToArgb());

            var caption = new VVFormControlButton { Size = new Size(32, 24) };
            using (var bitmap = Draw(caption))
                Assert.Equal(Gui.FormControlButtonDefault.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());

            var label = new VVLabel { Style = VVLabel.CaptionStyle.FieldLabel };
            Assert.Equal(Color.White, label.ForeColor);
            Assert.True(label.Font.Bold);
            // An undefined style value falls back to SmallWithLine.
            label.Style = (VVLabel.CaptionStyle)99;
            Assert.Equal(VVLabel.CaptionStyle.SmallWithLine, label.Style);

        }
    }

    public class ClipboardTests
    {
        [Fact]
        public void TextBoxesCutCopyPasteAndSelectAll()
        {
            using (var form = new Form())
            {
                var box = new VVTextBox { Text = "hello" };
                var box2 = new VVTextBox2 { Text = "world" };
                var combo = new VVComboBox();
                form.Controls.AddRange(new Control[] { box, box2, combo });
                form.Show();

                box.Select(0, 0);
                // With an empty selection there is nothing to copy; after SelectAll there is.
                Assert.False(((IClipboardCopy)box).CanCopy);
                ((IClipboardSelectAll)box).SelectAll();
                Assert.True(((IClipboardCopy)box).CanCopy);
                ((IClipboardCut)box).Cut();
                Assert.Equal("", box.Text);
                // Cut put the text on the clipboard, so a paste is possible.
                Assert.True(box.CanPaste);
                // With the caret at the end, pasting appends the clipboard text.
                box2.Select(box2.Text.Length, 0);
                ((IClipboardPaste)box2).Paste();
                Assert.Equal("worldhello", box2.Text);
                ((IClipboardSelectAll)box2).SelectAll();
                ((IClipboardCopy)box2).Copy();
                Assert.Equal("worldhello", Clipboard.GetText());

                // A read-only box offers neither cut nor paste, even with text selected and text
                // on the clipboard.
                box2.ReadOnly = true;
                ((IClipboardSelectAll)box2).SelectAll();
                Assert.False(((IClipboardCut)box2).CanCut);
                Assert.False(box2.CanPaste);
                // Until its style becomes DropDown below, the combo offers neither paste nor
                // select all.
                Assert.False(combo.CanPaste);
                Assert.False(((IClipboardSelectAll)combo).CanSelectAll);

                combo.DropDownStyle = ComboBoxStyle.DropDown;
                combo.Text = "one two";
                // Cutting the first four characters, one and its space, leaves two; pasting at the
                // end then gives twoone followed by the space.
                combo.Select(0, 4);
                ((IClipboardCut)combo).Cut();
                Assert.Equal("two", combo.Text);
                combo.Select(combo.Text.Length, 0);
                ((IClipboardPaste)combo).Paste();
                Assert.Equal("twoone ", combo.Text);
                combo.Select(0, 3);
                ((IClipboardCopy)combo).Copy();
                Assert.Equal("two", Clipboard.GetText());

                // A date box allows pasting only when the clipboard text reads as a date.
                Clipboard.SetText("12/05/2024");
                Assert.True(new VVDateTextBox2().CanPaste);
                Clipboard.SetText("soon");
                Assert.False(new VVDateTextBox2().CanPaste);
            }
        }
    }
}
