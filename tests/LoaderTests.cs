/*
 * xUnit tests for the loader: the server list shown in the window, command-line parsing, the
 * machine-wide defaults dialog and what start-up reads back, recent-server persistence, failed
 * connects, single-instance activation and the saved language choice. Several tests write state
 * that outlives one object: the recent-server list, user settings, a registry key and the static
 * default port. The constructor and Dispose therefore reset that state around each test, so tests
 * don't depend on their order.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CyleTia.Client.Loader;
using CyleTia.Client.Loader.Forms;
using CyleTia.Client.Loader.Internal;
using CyleTia.Client.Loader.Management;
using CyleTia.Client.Loader.Properties;
using CyleTia.Controls;
using Microsoft.Win32;
using Xunit;

namespace CyleTia.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose bracket every
    /// test.
    /// </summary>
    public class LoaderTests : IDisposable
    {
        public LoaderTests()
        {
            // The assertions compare English message texts.
            Culture.UseEnglish();
            // A new list sees servers saved by earlier lists, so leftovers from a previous run are
            // cleared first.
            new ServerMruList().Clear();
        }

        public void Dispose()
        {
            new ServerMruList().Clear();
            Settings.Dynamic.PreferredCulture = null;
            Settings.Dynamic.Save();
            // Passing false means no exception when the key was never created.
            Registry.LocalMachine.DeleteSubKeyTree(RegistryBasedDefaults.ROOT, false);
            // ApplySettings changes this static, so it is put back to 443 for later tests.
            ServerHostInfo.DefaultPort = 443;
        }

        static LoaderForm Window(DefaultAppSettings settings) => new LoaderForm(settings, System.IO.Path.GetTempPath(), null, "");

        /// <summary>Runs the window's message loop until the task is done, as the program's loop would.</summary>
        static void Pump(System.Threading.Tasks.Task task)
        {
            // DoEvents processes window messages. If the task's continuations are posted to this
            // thread, waiting without pumping would never let them run.
            while (!task.IsCompleted)
                Application.DoEvents();
            // Rethrows any failure of the finished task, wrapped in an AggregateException.
            task.Wait();
        }

        [Fact]
        public void TheWindowListsDefaultsThenRecentServersOnce()
        {
            var mru = new ServerMruList();
            mru.Add(new ServerHostInfo("b.example"));
            mru.Add(new ServerHostInfo("a.example|Alpha"));
            mru.Save();
            // With QueryAD off, the list holds only configured and recent servers.
            var settings = new DefaultAppSettings { QueryAD = false };
            settings.Servers.Add(new ServerHostInfo("a.example|Alpha"));
            using (var form = Window(settings))
                Assert.Equal(new[] { "Alpha", "b.example" }, form.ServerList.Items.Cast<object>().Select(i => i.ToString()));
            settings.UseMruList = false;
            using (var form = Window(settings))
                Assert.Equal(new[] { "Alpha" }, form.ServerList.Items.Cast<object>().Select(i => i.ToString()));
        }

        [Fact]
        public void CommandLineSwitches()
        {
            // Switch names match regardless of case.
            Assert.True(new CommandLineParser(new[] { "/HELP" }).ShowHelp);
            // A bare /host after /defaults does not raise the missing-argument error that /host
            // alone raises below.
            Assert.True(new CommandLineParser(new[] { "/defaults", "/host" }).Defaults);
            var parsed = new CommandLineParser(new[] { "/server", "video:8443", "/study", "a \"b\" c" });
            Assert.Equal("video:8443", parsed.Host);
            // The argument with spaces is quoted and its inner quotes are doubled: a "b" c becomes
            // "a ""b"" c".
            Assert.Equal("/server video:8443 /study \"a \"\"b\"\" c\"", parsed.Concatenated);
            Assert.Equal("Missing argument for startup parameter /host",
                Assert.Throws<ArgumentException>(() => new CommandLineParser(new[] { "/host" })).Message);
            // A value that is itself a switch does not count as the argument.
            Assert.Throws<ArgumentException>(() => new CommandLineParser(new[] { "/host", "/s" }));
            Assert.Equal("Command line switch /p is reserved", Assert.Throws<ArgumentException>(() => new CommandLineParser(new[] { "/p" })).Message);
            Assert.Null(new CommandLineParser(new[] { "/uninstall", "x" }).Concatenated);
        }

        [Fact]
        public void TheDefaultsDialogSavesWhatStartReadsBack()
        {
            using (var dialog = new DefaultsForm(new DefaultAppSettings()))
            {
                // Keys controls by bound member, with "" for unbound ones. ToDictionary throws if
                // two controls share a key.
                var bound = dialog.Controls.OfType<IBoundControl>().ToDictionary(c => c.BoundMember ?? "", c => (Control)c);
                // One server per line, written as host[:port][|display name].
                dialog.ServersField.Text = "one.example:8080|One\r\ntwo.example";
                ((CheckBox)bound["UseMruList"]).Checked = false;
                ((CheckBox)bound["QueryAD"]).Checked = false;
                ((CheckBox)bound["AutoConnect"]).Checked = false;
                bound["AutoConnectHost"].Text = "one.example:8080";
                bound["DefaultPort"].Text = "8443";
                ((VVComboBox)bound["Culture"]).SelectedIndex = 1;
                Assert.True(dialog.Save());
            }
            var settings = new DefaultAppSettings();
            RegistryBasedDefaults.Apply(settings, null);
            // An entry without a display name serializes with a trailing "|".
            Assert.Equal(new[] { "one.example:8080|One", "two.example|" }, settings.Servers.Select(s => s.Serialize()));
            Assert.False(settings.UseMruList || settings.QueryAD || settings.AutoConnect);
            Assert.Equal("one.example:8080", settings.AutoConnectHost);
            Assert.Equal("en", settings.Culture.Name);
            Assert.Equal(8443, settings.DefaultPort);
            // Pushes the read-back settings into the static default port and the UI culture.
            Program.ApplySettings(settings);
            Assert.Equal(8443, ServerHostInfo.DefaultPort);
            Assert.Equal("en", Thread.CurrentThread.CurrentUICulture.Name);
        }

        [Fact]
        public void TheDefaultsDialogRefusesAPortThatIsNoNumber()
        {
            using (var dialog = new DefaultsForm(new DefaultAppSettings()))
            {
                dialog.Controls.OfType<VVTextBox>().Single(c => c.BoundMember == "DefaultPort").Text = "https";
                Assert.False(dialog.Save());
                // Save returns false and shows the message in the validation label.
                Assert.Equal("The value entered is not valid", dialog.Validation.Text);
            }
            // A refused save leaves no registry key behind.
            Assert.Null(Registry.LocalMachine.OpenSubKey(RegistryBasedDefaults.ROOT));
        }

        [Fact]
        public void RecentServersKeepTheirOrderAcrossStarts()
        {
            var mru = new ServerMruList();
            mru.Add(new ServerHostInfo("a.example"));
            mru.Add(new ServerHostInfo("b.example:8443"));
            // Differs from the first entry only in case. It replaces that entry and moves it to
            // the front, so the list runs newest first.
            mru.Add(new ServerHostInfo("A.EXAMPLE|Again"));
            mru.Save();
            var next = new ServerMruList();
            next.Load();
            Assert.Equal(new[] { "A.EXAMPLE|Again", "b.example:8443|" }, next.GetList().Select(s => s.Serialize()));
            next.Clear();
            // Clearing through one instance is persisted, so reloading the other finds nothing.
            mru.Load();
            Assert.Empty(mru.GetList());
        }

        [Fact]
        public void AConnectThatFailsShowsTheErrorHandlersMessage()
        {
            using (var form = Window(new DefaultAppSettings { QueryAD = false }))
            {
                Pump(form.ConnectAsync("localhost:4443"));
                // The failed connect shows a status beginning with the error code, and the host is
                // not added to recent servers.
                Assert.StartsWith("Error 1000: ", form.StatusLabel.Text);
                Assert.Empty(new ServerMruList().GetList());
                Pump(form.ConnectAsync("host:port"));
                // A non-numeric port is rejected with format guidance instead of a connect error.
                Assert.Equal("Enter the server as host or host:port.", form.StatusLabel.Text);
            }
        }

        [Fact]
        public void WithoutAPackageThereIsNoClientToStart()
        {
            // The temp folder holds no client package, so no executable name can be given.
            Assert.Throws<NotSupportedException>(() => new ClientAppFilesHelper(System.IO.Path.GetTempPath()).GetClientExeFilename());
        }

        [Fact]
        public void ASecondInstanceActivatesTheFirst()
        {
            using (var first = new InstanceWatcher("tests.activation"))
            using (var activated = new ManualResetEventSlim())
            {
                string message = null;
                // The event may be raised on another thread, hence the wait handle instead of a
                // direct check.
                first.ActivateInstance += (sender, e) => { message = e.Message; activated.Set(); };
                Assert.True(first.IsFirstInstance);
                using (var second = new InstanceWatcher("tests.activation"))
                {
                    Assert.False(second.IsFirstInstance);
                    // Hands the command line to the first instance, which raises ActivateInstance.
                    second.Activate("/host alpha.example");
                }
                Assert.True(activated.Wait(5000));
                Assert.Equal("/host alpha.example", message);
            }
        }

        [Fact]
        public void TheChosenLanguageAppliesAtTheNextStart()
        {
            using (var form = Window(new DefaultAppSettings { QueryAD = false }))
            {
                Assert.Equal("en", ((IComboBoxItem)form.LanguageList.Items[0]).Value);
                // Selecting a language stores it as the preferred culture, which is checked after
                // the window is gone.
                form.LanguageList.SelectedIndex = 0;
            }
            Assert.Equal("en", Settings.Dynamic.PreferredCulture);
            var settings = new DefaultAppSettings();
            // Start-up reads the stored preference back into the settings' culture.
            UserSettings.Apply(settings, null);
            Assert.Equal("en", settings.Culture.Name);
        }
    }
}
