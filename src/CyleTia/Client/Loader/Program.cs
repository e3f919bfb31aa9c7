/*
 * Entry point of the client loader. It parses the command line and handles the help, install and
 * uninstall modes, each of which exits at once. Settings are loaded in layers: the machine
 * defaults from the registry first, and for a normal run the user's settings on top. It then shows
 * the defaults dialog or the loader window. When InstanceWatcher reports a second instance, it
 * only calls Activate and returns 0. The exit code is 1 for a bad command line or a failed install
 * or uninstall, and 0 otherwise.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CyleTia.Client.Loader.Forms;
using CyleTia.Client.Loader.Internal;
using CyleTia.Client.Loader.Management;

namespace CyleTia.Client.Loader
{
	static class Program
	{
		public const string HelpText =
			"CyleTia client loader\r\n\r\n" +
			"/host server[:port], /server server[:port]\tConnect to this server at once\r\n" +
			"/config, /configure, /defaults\tEdit the machine defaults\r\n" +
			"/install\tPrepare the per-machine client folder\r\n" +
			"/uninstall\tDelete the downloaded client files\r\n" +
			"/help, /?\tShow this help\r\n\r\n" +
			"All other arguments are passed on to the client.";

		[STAThread]
		static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			CommandLineParser commandLine;
			try
			{
				commandLine = new CommandLineParser(args);
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(ex.Message + "\r\n\r\n" + HelpText, "CyleTia", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 1;
			}
			if (commandLine.ShowHelp)
			{
				MessageBox.Show(HelpText, "CyleTia", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return 0;
			}

			var clientPath = new ClientAppPathHelper();
			try
			{
				if (commandLine.Install)
				{
					clientPath.EnsurePathExistsAndAcl();
					return 0;
				}
				if (commandLine.Uninstall)
				{
					clientPath.DeleteClientFiles();
					return 0;
				}
			}
			catch (Exception ex)
			{
				ShowError(null, new ErrorHandler(ex));
				return 1;
			}

			var settings = new DefaultAppSettings();
			// The defaults dialog gets only the registry values, because the user's settings are
			// applied later, so saving never copies personal preferences to the machine.
			RegistryBasedDefaults.Apply(settings, null);
			if (commandLine.Defaults)
			{
				Application.Run(new DefaultsForm(settings));
				return 0;
			}
			UserSettings.Apply(settings, null);
			// Runs before any form exists and before any host is parsed, so the UI culture and
			// default port are in place for them.
			ApplySettings(settings);

			using (var instanceWatcher = new InstanceWatcher("ClientLoader"))
			{
				if (!instanceWatcher.IsFirstInstance)
				{
					instanceWatcher.Activate();
					return 0;
				}
				clientPath.DeleteLegacyClientFiles();
				var form = new LoaderForm(settings, clientPath.Path, commandLine.Host, commandLine.Concatenated);
				// BeginInvoke queues the call on the form's UI thread instead of running it in the
				// event's thread.
				instanceWatcher.ActivateInstance += (sender, e) => form.BeginInvoke((Action)form.ActivateFromAnotherInstance);
				Application.Run(form);
			}
			return 0;
		}

		public static void ApplySettings(DefaultAppSettings settings)
		{
			// A null Culture keeps the system UI culture.
			if (settings.Culture != null)
				Thread.CurrentThread.CurrentUICulture = settings.Culture;
			ServerHostInfo.DefaultPort = settings.DefaultPort;
		}

		public static void ShowError(IWin32Window owner, ErrorHandler error)
		{
			// Shows the error code and message with a Yes/No question; only Yes opens a second box
			// with the detailed information.
			if (MessageBox.Show(owner, $"Error {error.ErrorCode}: {error.Message}\r\n\r\nShow the details?", "CyleTia",
				MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
				MessageBox.Show(owner, error.GetDetailedErrorInfo(), "Error details");
		}
	}
}
