/*
 * Dialog that edits a DefaultAppSettings object and writes it to the machine-wide registry
 * defaults. Most fields are bound by property name through BindingManager. The server list is
 * shown as text, one serialized server a line, and is parsed back only in Save. Save validates
 * first, rebuilds Servers from the text, makes sure the registry key exists, and then passes the
 * settings to RegistryBasedDefaults.Save. The dialog closes only when Save returns true.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;
using CyleTia.Client.Loader.Internal;
using CyleTia.Client.Loader.Management;
using CyleTia.Controls;

namespace CyleTia.Client.Loader.Forms
{
	/// <summary>
	/// The machine defaults dialog (/config): edits every DefaultAppSettings value and saves
	/// them in the registry.
	/// </summary>
	internal class DefaultsForm : VVForm
	{
		/// <summary>
		/// Edited in place: Save replaces the contents of its Servers list before writing.
		/// </summary>
		private readonly DefaultAppSettings _settings;
		internal readonly VVTextBox ServersField = new VVTextBox { Location = new Point(12, 36), Size = new Size(410, 70), Multiline = true };
		internal readonly ValidationInfoProviderControl Validation = new ValidationInfoProviderControl { Location = new Point(12, 300), Size = new Size(410, 36) };

		public DefaultsForm(DefaultAppSettings settings)
		{
			_settings = settings;
			Text = "CyleTia machine defaults";
			ClientSize = new Size(434, 380);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;

			// nameof gives the plain property name "Culture"; the first item carries a null
			// CultureInfo, which stands for the system language.
			var culture = new VVComboBox { Location = new Point(12, 234), Width = 200, BoundMember = nameof(settings.Culture) };
			culture.Items.Add(new ComboBoxItem<CultureInfo>(null, "(system language)"));
			foreach (var language in UiResourceEnumerationHelper.AvailableLanguages())
				culture.Items.Add(new ComboBoxItem<CultureInfo>(language, language.NativeName));
			var save = new VVButton { Location = new Point(266, 346), Text = "Save" };
			var cancel = new VVButton { Location = new Point(347, 346), Text = "Cancel" };
			Controls.AddRange(new Control[] {
				new VVLabel { Location = new Point(12, 12), Width = 410, Text = "Servers (host[:port]|description, one a line)" }, ServersField,
				new VVCheckBox { Location = new Point(12, 112), Width = 410, Text = "Remember recently used servers", BoundMember = nameof(settings.UseMruList) },
				new VVCheckBox { Location = new Point(12, 136), Width = 410, Text = "Find servers in the directory", BoundMember = nameof(settings.QueryAD) },
				new VVCheckBox { Location = new Point(12, 160), Width = 200, Text = "Connect automatically to", BoundMember = nameof(settings.AutoConnect) },
				new VVTextBox { Location = new Point(222, 160), Width = 200, BoundMember = nameof(settings.AutoConnectHost) },
				new VVLabel { Location = new Point(12, 210), Width = 200, Text = "Language" }, culture,
				new VVLabel { Location = new Point(222, 210), Width = 200, Text = "Default port" },
				new VVTextBox { Location = new Point(222, 234), Width = 80, BoundMember = nameof(settings.DefaultPort), ValidationInfoProvider = Validation },
				Validation, save, cancel });

			// Filled by hand because Servers is a list with no setter, not a simple value that a
			// BoundMember could bind.
			ServersField.Text = string.Join(Environment.NewLine, settings.Servers.Select(s => s.Serialize()));
			BindingManager.Bind(this, settings);
			save.Click += (sender, e) => { if (Save()) Close(); };
			cancel.Click += (sender, e) => Close();
		}

		/// <summary>
		/// Writes the edited values back and saves them; false, with the reason shown, when a
		/// value is not valid or the registry refuses.
		/// </summary>
		internal bool Save()
		{
			// Runs the validation of every child first; any text left in the Validation control
			// blocks the save.
			ValidateChildren();
			if (Validation.Text != "")
				return false;
			// Blank lines are skipped and each line is trimmed, so "  host:8443|Main  " becomes
			// "host:8443|Main" before ServerHostInfo parses it.
			_settings.Servers.Clear();
			foreach (var line in ServersField.Lines.Where(l => !string.IsNullOrWhiteSpace(l)))
				_settings.Servers.Add(new ServerHostInfo(line.Trim()));
			// The key creation and the registry write both fail into the catch below, so any
			// refusal keeps the dialog open.
			try
			{
				// RegistryBasedDefaults.Save writes into the existing key.
				Registry.LocalMachine.CreateSubKey(RegistryBasedDefaults.ROOT).Close();
				RegistryBasedDefaults.Save(_settings);
				return true;
			}
			catch (Exception ex)
			{
				// Shows the error code and message and offers the details; the false return stops
				// the Save button from closing the dialog.
				Program.ShowError(this, new ErrorHandler(ex));
				return false;
			}
		}
	}
}
