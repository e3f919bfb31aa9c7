/*
 * Builds a demo window that shows the library's controls against one Patient object whose setters
 * raise PropertyChanged. Controls passed in the form's main control list are connected by a single
 * BindingManager.Bind call on the form. The controls in entityBound are added separately, and each
 * one is bound through its own IEntityBinding.Bind. A status label is rewritten from
 * Patient.ToString on every property change, so an edit in any bound control shows up there. All
 * bind calls run after every control is on the form, and the message loop starts last.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleTia.Controls;
using QuataTro.CyleTia.Api;

namespace ControlsExample
{
    /// <summary>
    /// Bit flags, so both check boxes that name this property with the "Options:Archived" and
    /// "Options:Locked" form of BoundMember work on the same value; Archived and Locked together
    /// give 3.
    /// </summary>
    [Flags]
    public enum Options { None = 0, Archived = 1, Locked = 2 }

    /// <summary>The example's entity: every setter announces its change.</summary>
    public class Patient : INotifyPropertyChanged
    {
        /// <summary>
        /// Start values shown when the window opens; Options starts as Locked alone, value 2.
        /// </summary>
        string _name = "Ann Smith"; int _age = 40; decimal _weight = 72.5m; DateTime _born = new DateTime(1984, 5, 12); bool _active = true; Options _options = Options.Locked;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Assigns the field and then raises PropertyChanged on every call, also when the new value
        /// equals the old one, so each write refreshes the status label.
        /// </summary>
        void Set<T>(ref T field, T value, string name) { field = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name)); }
        public string Name { get => _name; set => Set(ref _name, value, nameof(Name)); }
        public int Age { get => _age; set => Set(ref _age, value, nameof(Age)); }
        public decimal Weight { get => _weight; set => Set(ref _weight, value, nameof(Weight)); }
        public DateTime Born { get => _born; set => Set(ref _born, value, nameof(Born)); }
        public bool Active { get => _active; set => Set(ref _active, value, nameof(Active)); }
        [Enumeration(typeof(Options))]
        public Options Options { get => _options; set => Set(ref _options, value, nameof(Options)); }
        /// <summary>
        /// Born uses the short date pattern of the current culture, and a Flags value prints as its
        /// names, for example "Archived, Locked" when both bits are set.
        /// </summary>
        public override string ToString() => $"Name={Name}; Age={Age}; Weight={Weight}; Born={Born:d}; Active={Active}; Options={Options}";
    }

    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for things such as
        /// dialogs and the clipboard.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var patient = new Patient();
            var form = new VVForm { Text = "CyleTia controls", ClientSize = new Size(520, 500), StartPosition = FormStartPosition.CenterScreen };
            // Every control that should report to this one provider control gets it as its
            // ValidationInfoProvider.
            var errors = new ValidationInfoProviderControl { Location = new Point(12, 440), Size = new Size(496, 36) };
            // Each item pairs an int value with its text, for example 30 with "30 years"; the
            // start Age of 40 matches the middle item.
            var age = new VVComboBox { Location = new Point(332, 36), Width = 176, BoundMember = "Age" };
            foreach (var years in new[] { 30, 40, 50 })
                age.Items.Add(new ComboBoxItem<int>(years, years + " years"));
            var weightLabel = new VVLabel { Location = new Point(332, 196), Width = 176, Style = VVLabel.CaptionStyle.Text, BoundMember = "Weight", BackColor = Color.Gray };
            // Replaces the label text through the Format event, so a Weight of 72.5 shows as
            // "Weight: 72.50 kg", with the decimal separator taken from the current culture.
            weightLabel.Format += (sender, e) => e.FormattedText = $"Weight: {e.Value:0.00} kg";
            var born = new VVDateTextBox2 { Location = new Point(12, 226), Width = 150, BoundMember = "Born", IsRequired = true, CalendarPick = true, ValidationInfoProvider = errors };
            var pick = new VVButton { Location = new Point(166, 226), Size = new Size(30, 23), Text = "..." };
            // The small "..." button only opens the date box's drop-down, and the date box handles
            // the calendar itself.
            pick.Click += (sender, e) => born.ShowDropDown();
            // These controls are bound one by one in the loop near the end, so every element must
            // implement IEntityBinding; otherwise the cast in that foreach throws
            // InvalidCastException.
            var entityBound = new Control[] {
                new VVTextBox2 { Location = new Point(12, 156), Width = 150, BoundMember = "Weight", ValidationInfoProvider = errors },
                new VVTextBox2 { Location = new Point(172, 156), Width = 150, BoundMember = "Name", IsRequired = true, ValidationInfoProvider = errors },
                new VVTextBox2 { Location = new Point(332, 156), Width = 176, BoundMember = "Age", Style = VVTextBoxStyle.DataLabel },
                weightLabel, born };
            var progress = new VVProgressBar { Location = new Point(12, 320), Size = new Size(240, 12), Value = 40 };
            var step = new VVButton { Location = new Point(262, 314), Text = "Step" };
            // Steps by 10 and wraps through the modulo: 40, 50 and so on up to 100, and then (100
            // + 10) % 110 gives 0.
            step.Click += (sender, e) => progress.Value = (progress.Value + 10) % 110;
            var minimize = new VVFormControlButton { Location = new Point(476, 314), Size = new Size(32, 24), Icon = VVFormControlButton.ButtonIcon.Minimize };
            minimize.Click += (sender, e) => form.WindowState = FormWindowState.Minimized;
            var state = new NonLocalizableLabel { Location = new Point(12, 400), Size = new Size(496, 36) };
            // Runs after any property change from any control, keeping the text in step with the
            // entity.
            patient.PropertyChanged += (sender, e) => state.Text = patient.ToString();

            // Each control here with a BoundMember gets its binding from the BindingManager.Bind
            // call below.
            form.Controls.AddRange(new Control[] {
                new VVLabel { Location = new Point(12, 12), Width = 496, Text = "Bound with BindingManager" },
                new VVTextBox { Location = new Point(12, 36), Width = 150, BoundMember = "Name", IsRequired = true, ValidationInfoProvider = errors },
                new VVTextBox { Location = new Point(172, 36), Width = 150, BoundMember = "Age", ValidationInfoProvider = errors }, age,
                new VVCheckBox { Location = new Point(12, 70), Width = 100, Text = "Active", BoundMember = "Active" },
                new VVCheckBox { Location = new Point(122, 70), Width = 100, Text = "Archived", BoundMember = "Options:Archived" },
                new VVCheckBox { Location = new Point(232, 70), Width = 100, Text = "Locked", BoundMember = "Options:Locked" },
                new VVTextBox { Location = new Point(342, 70), Width = 166, BoundMember = "Nickname" },
                new VVLabel { Location = new Point(12, 132), Width = 496, Text = "Bound through IEntityBinding" },
                pick,
                new VVLabel { Location = new Point(12, 290), Width = 496, Text = "Painted controls" },
                progress, step, new VVProgressBar { Location = new Point(12, 344), Size = new Size(240, 12), Style = ProgressBarStyle.Marquee },
                new ButtonEx { Location = new Point(350, 314), Text = "ButtonEx", Size = new Size(100, 24) }, minimize,
                new VVLabel { Location = new Point(262, 344), Width = 150, Style = VVLabel.CaptionStyle.Medium2, Text = "Medium2" },
                new VVLabel { Location = new Point(12, 370), Width = 240, Style = VVLabel.CaptionStyle.FieldLabel, Text = "FieldLabel", BackColor = Color.Gray },
                new NonLocalizableLabel { Location = new Point(262, 370), Width = 240, Text = "NonLocalizableLabel" },
                state, errors });

            form.Controls.AddRange(entityBound);
            BindingManager.Bind(form, patient);
            foreach (IEntityBinding control in entityBound)
                control.Bind(patient);
            // Sets the first text directly, because no PropertyChanged has fired yet.
            state.Text = patient.ToString();
            form.NotifyButton.SetNotifyState(NotifyState.Warning, 3);
            Application.Run(form);
        }
    }
}
