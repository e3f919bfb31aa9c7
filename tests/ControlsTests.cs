/*
 * Xunit tests for the forms controls library. DataFormatterTests checks the text that FormatText
 * makes for each DataFormat and what TryParse accepts and refuses, in a fixed English culture.
 * BindingManagerTests puts bound controls on a Form, binds them to a Person with
 * BindingManager.Bind, and follows a value three ways: from the entity into the controls, back
 * from edited controls into the entity, and across to other controls that share the same path.
 * Each test class sets the en-US culture in its constructor so that the expected strings hold. The
 * assembly attribute makes the tests run one after another.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using CyleTia.Controls;
using QuataTro.CyleTia.Api;
using Xunit;

// Windows Forms under Mono runs one X driver for the process: no two tests may drive it at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyleTia.Tests
{
    /// <summary>
    /// The members are separate bits, so Archived | Locked is 3, and a flag path can switch one bit
    /// without touching the others.
    /// </summary>
    [Flags]
    public enum Options { None = 0, Archived = 1, Locked = 2, Shared = 4 }

    /// <summary>An entity as the controls' users write them: plain properties that announce changes.</summary>
    public class Person : INotifyPropertyChanged
    {
        string _name; int _age; DateTime _born; decimal _weight;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional call lets a setter run when nothing has subscribed to the event.
        /// </summary>
        void Changed(string name) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        public string Name { get => _name; set { _name = value; Changed(nameof(Name)); } }
        /// <summary>
        /// A negative Age throws before the field is stored or the event is raised, so the entity
        /// keeps its old value; the binding test that types "-1" depends on this.
        /// </summary>
        public int Age { get => _age; set { _age = value >= 0 ? value : throw new ArgumentOutOfRangeException(nameof(Age)); Changed(nameof(Age)); } }
        public DateTime Born { get => _born; set { _born = value; Changed(nameof(Born)); } }
        public decimal Weight { get => _weight; set { _weight = value; Changed(nameof(Weight)); } }
        /// <summary>
        /// Active and Options are auto-properties and raise no PropertyChanged.
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Without this attribute a flag path such as "Age:Archived" throws ArgumentException, as
        /// AFlagPathNeedsTheEnumerationAttribute asserts.
        /// </summary>
        [Enumeration(typeof(Options))]
        public Options Options { get; set; }
    }

    public static class Culture
    {
        public static void UseEnglish()
        {
            // Both the formatting culture and the UI culture are set on the current thread; a test
            // that switches culture calls this again to restore English.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }
    }

    public class DataFormatterTests
    {
        /// <summary>
        /// xUnit creates a new instance for each Fact, so this constructor runs before every test.
        /// </summary>
        public DataFormatterTests() => Culture.UseEnglish();

        [Fact]
        public void FormatsEachDataFormat()
        {
            // The value has seconds, so TimeOfDay and TimeOfDayWithSeconds differ only by ":30".
            var when = new DateTime(2024, 5, 12, 13, 5, 30);
            Assert.Equal("", DataFormatter.FormatText(null, DataFormat.String, 2));
            // Default picks the format from the value's type: a DateTime gets a short date plus a
            // short time, and a TimeSpan is shown as a time of day.
            Assert.Equal("5/12/2024 1:05 PM", DataFormatter.FormatText(when, DataFormat.Default, 2));
            Assert.Equal("1:05 PM", DataFormatter.FormatText(new TimeSpan(13, 5, 0), DataFormat.Default, 2));
            Assert.Equal("abc", DataFormatter.FormatText("abc", DataFormat.String, 2));
            Assert.Equal("42", DataFormatter.FormatText(42, DataFormat.Integer, 2));
            // As asserted, the decimal 2.5m with digits 4 gives two places, while the double 2.5
            // with digits 3 gives three.
            Assert.Equal("2.50", DataFormatter.FormatText(2.5m, DataFormat.Decimal, 4));
            Assert.Equal("5/12/2024", DataFormatter.FormatText(when, DataFormat.Date, 2));
            // The MinValue of DateTime and of DateTimeUtc both format as empty text, the same as
            // null.
            Assert.Equal("", DataFormatter.FormatText(DateTime.MinValue, DataFormat.Date, 2));
            Assert.Equal("", DataFormatter.FormatText(DateTimeUtc.MinValue, DataFormat.DateTimeOfDay, 2));
            Assert.Equal("5/12/2024 1:05 PM", DataFormatter.FormatText(when, DataFormat.DateTimeOfDay, 2));
            // Percentage multiplies by 100 and adds a space before the sign: 0.25 becomes "25.00
            // %".
            Assert.Equal("25.00 %", DataFormatter.FormatText(0.25, DataFormat.Percentage, 2));
            Assert.Equal("2.500", DataFormatter.FormatText(2.5, DataFormat.Decimal, 3));
            Assert.Equal("Yes", DataFormatter.FormatText(true, DataFormat.YesNo, 2));
            Assert.Equal("No", DataFormatter.FormatText(false, DataFormat.YesNo, 2));
            Assert.Equal("1:05 PM", DataFormatter.FormatText(when, DataFormat.TimeOfDay, 2));
            Assert.Equal("1:05:30 PM", DataFormatter.FormatText(when, DataFormat.TimeOfDayWithSeconds, 2));
            // PersonName shows only the part before the first caret.
            Assert.Equal("Doe", DataFormatter.FormatText("Doe^John^Q", DataFormat.PersonName, 2));
        }

        [Fact]
        public void FormatsTimeSpansAndByteSizes()
        {
            // With days present, the days are followed by "d" and then hours:minutes, and seconds
            // are dropped. Without days the format is h:mm:ss. Milliseconds appear in the digits-3
            // case, and a span under an hour shows m:ss.
            Assert.Equal("3 d 04:05", DataFormatter.FormatText(new TimeSpan(3, 4, 5, 6), DataFormat.TimeSpan, 2));
            Assert.Equal("2:03:04", DataFormatter.FormatText(new TimeSpan(2, 3, 4), DataFormat.TimeSpan, 2));
            Assert.Equal("2:03:04.500", DataFormatter.FormatText(new TimeSpan(0, 2, 3, 4, 500), DataFormat.TimeSpan, 3));
            Assert.Equal("3:04", DataFormatter.FormatText(new TimeSpan(0, 3, 4), DataFormat.TimeSpan, 2));
            // Sizes use steps of 1024: 1500000000 bytes is about 1.397 GiB, shown as "1.40 GiB".
            // The two smaller sizes are shown without decimals.
            Assert.Equal("1.40 GiB", DataFormatter.FormatText(1500000000L, DataFormat.ByteSize, 2));
            Assert.Equal("2 MiB", DataFormatter.FormatText(2000000, DataFormat.ByteSize, 2));
            Assert.Equal("1 KiB", DataFormatter.FormatText(1536, DataFormat.ByteSize, 2));
        }

        [Fact]
        public void ParsesEachHandledType()
        {
            // Empty text succeeds for any type and gives null rather than a default value.
            Assert.True(DataFormatter.TryParse("", typeof(int), out var r) && r == null);
            Assert.True(DataFormatter.TryParse("text", typeof(string), out r) && (string)r == "text");
            // Trailing text after the number is ignored, and group separators are accepted.
            Assert.True(DataFormatter.TryParse("12 kg", typeof(int), out r) && (int)r == 12);
            Assert.True(DataFormatter.TryParse("1,234", typeof(long), out r) && (long)r == 1234L);
            Assert.True(DataFormatter.TryParse("-1.5", typeof(double), out r) && (double)r == -1.5);
            Assert.True(DataFormatter.TryParse("2.75", typeof(decimal), out r) && (decimal)r == 2.75m);
            // Surrounding spaces are trimmed before the date is parsed.
            Assert.True(DataFormatter.TryParse(" 5/12/2024 ", typeof(DateTime), out r) && (DateTime)r == new DateTime(2024, 5, 12));
            Assert.True(DataFormatter.TryParse("01:30:00", typeof(TimeSpan), out r) && (TimeSpan)r == TimeSpan.FromMinutes(90));
            // Typed numbers follow the regional format that values are shown in, not the UI language.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // Under de-DE, "." groups thousands and "," marks decimals, so the result is 1234.5.
            Assert.True(DataFormatter.TryParse("1.234,5", typeof(decimal), out r) && (decimal)r == 1234.5m);
            Culture.UseEnglish();
        }

        [Fact]
        public void RefusesWhatItCannotParse()
        {
            // The refused cases are non-numeric text, a value above int.MaxValue (2147483647),
            // text that is not a date, and bool, which is not a handled type.
            Assert.False(DataFormatter.TryParse("abc", typeof(int), out _));
            Assert.False(DataFormatter.TryParse("99999999999", typeof(int), out _));
            Assert.False(DataFormatter.TryParse("not a date", typeof(DateTime), out _));
            Assert.False(DataFormatter.TryParse("true", typeof(bool), out _));
        }
    }

    public class BindingManagerTests
    {
        public BindingManagerTests() => Culture.UseEnglish();

        [Fact]
        public void BindsShowsWritesBackAndRefreshesTheSamePath()
        {
            // Options starts as Locked only, so the Archived checkbox starts unchecked, and
            // toggling it shows that Locked is kept.
            var person = new Person { Name = "Ann", Age = 40, Active = true, Options = Options.Locked };
            using (var form = new Form())
            {
                var name = new VVTextBox { BoundMember = "Name" };
                // A second box on the same path checks that a write through one box refreshes the
                // other.
                var sameName = new VVTextBox { BoundMember = "Name" };
                var age = new VVTextBox { BoundMember = "Age" };
                var active = new VVCheckBox { BoundMember = "Active" };
                // The path syntax is property, colon, flag name, which binds a checkbox to a
                // single bit.
                var archived = new VVCheckBox { BoundMember = "Options:Archived" };
                // Person has no such property; binding shows a placeholder text and disables the
                // box instead of throwing.
                var missing = new VVTextBox { BoundMember = "Nickname" };
                var ageChoice = new VVComboBox { BoundMember = "Age" };
                // Items are ComboBoxItem<int>, and SelectedValue later reports the item that
                // matches Age.
                ageChoice.Items.AddRange(new object[] { new ComboBoxItem<int>(40), new ComboBoxItem<int>(41) });
                form.Controls.AddRange(new Control[] { name, sameName, age, active, archived, missing, ageChoice });

                BindingManager.Bind(form, person);
                Assert.Equal("Ann", name.Text);
                Assert.Equal("40", age.Text);
                Assert.True(active.Checked);
                Assert.False(archived.Checked);
                Assert.Equal("< not found: Nickname >", missing.Text);
                Assert.False(missing.Enabled);

                // Text edits reach the entity only on validation; "41 years" parses as 41 by the
                // TryParse rule for trailing text.
                name.Text = "Bea";
                age.Text = "41 years";
                form.ValidateChildren();
                Assert.Equal("Bea", person.Name);
                Assert.Equal(41, person.Age);
                // Neither sameName nor ageChoice was edited, so these values come from refreshing
                // every control bound to the changed path.
                Assert.Equal("Bea", sameName.Text);
                Assert.Equal(41, ageChoice.SelectedValue);

                // A checkbox writes back as soon as it changes, with no ValidateChildren call.
                active.Checked = false;
                Assert.False(person.Active);
                // Checking ORs the Archived bit into the existing Locked bit, and unchecking
                // clears only that bit.
                archived.Checked = true;
                Assert.Equal(Options.Archived | Options.Locked, person.Options);
                archived.Checked = false;
                Assert.Equal(Options.Locked, person.Options);
            }
        }

        [Fact]
        public void UnparsableTextLeavesTheValueAndReportsIt()
        {
            var person = new Person { Age = 40 };
            using (var form = new Form())
            {
                // The provider control's Text carries the current validation message for the boxes
                // that point at it.
                var errors = new ValidationInfoProviderControl();
                var age = new VVTextBox { BoundMember = "Age", ValidationInfoProvider = errors };
                form.Controls.AddRange(new Control[] { age, errors });
                BindingManager.Bind(form, person);

                // "forty" fails to parse, so Age keeps 40 and the provider shows the box's
                // ParseErrorMessage.
                age.Text = "forty";
                form.ValidateChildren();
                Assert.Equal(40, person.Age);
                Assert.Equal(age.ParseErrorMessage, errors.Text);

                // A valid value is written back and the message is cleared to empty.
                age.Text = "42";
                form.ValidateChildren();
                Assert.Equal(42, person.Age);
                Assert.Equal("", errors.Text);

                // "-1" is a valid int, but the Age setter throws; the outcome matches a parse
                // failure, with the value unchanged and the same message shown.
                age.Text = "-1";
                form.ValidateChildren();
                Assert.Equal(42, person.Age);
                Assert.Equal(age.ParseErrorMessage, errors.Text);
            }
        }

        [Fact]
        public void AFlagPathNeedsTheEnumerationAttribute()
        {
            // This instance form of Bind takes an entity and a path, returns whether the path
            // resolved, and exposes the bound value through Value.
            var binding = new BindingManager(new Control());
            // An unknown property gives false, but a flag path on a property without the
            // Enumeration attribute throws.
            Assert.Throws<ArgumentException>(() => binding.Bind(new Person(), "Age:Archived"));
            Assert.False(binding.Bind(new Person(), "Nothing.Here"));
            Assert.False(binding.Bind(new Person(), "Nothing:Archived"));
            // A flag binding's Value is a bool, true here because the Archived bit is set.
            Assert.True(binding.Bind(new Person { Options = Options.Archived }, "Options:Archived"));
            Assert.Equal(true, binding.Value);
            Assert.True(binding.Bind(new Person { Age = 3 }, "Age"));
            Assert.Equal(3, binding.Value);
        }
    }
}
