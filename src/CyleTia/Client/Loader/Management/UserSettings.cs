/*
 * Copies per-user preferences from the application's settings store onto the defaults, after
 * upgrading settings from a previous version. If reading fails, it walks the exception chain for a
 * configuration file name, deletes that file and tells the user; if no file is found, it shows the
 * error message instead.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CyleTia.Client.Loader;
using CyleTia.Client.Loader.Properties;

namespace CyleTia.Client.Loader.Management
{
	internal static class UserSettings
	{
		public static void Apply(DefaultAppSettings appSettings, IWin32Window owner)
		{
			try
			{
				AssertValidVersion(owner);

				// Culture:
				var culture = Settings.Dynamic.PreferredCulture;
				if (culture != null)
					appSettings.Culture = new System.Globalization.CultureInfo(culture);
				// AutoConnect
				var autoConnect = Settings.Dynamic.AutoConnect;
				if (autoConnect.HasValue)
					appSettings.AutoConnect = autoConnect.Value;

			}
			catch (Exception ex)
			{
				// Deletion is best effort; any failure falls back to the generic message.
				var exWasDeleted = false;
				try
				{
					var filename = GetSettingsFilename(ex);
					if (filename != null)
					{
						File.Delete(filename);
						exWasDeleted = true;
					}
				}
				catch
				{

				}
				if (exWasDeleted)
					MessageBox.Show(owner, "Your personal preferences file appears to be corrupt and has been deleted to prevent future errors. A new preferences file will be generated automatically!", "Failed to read settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				else
					MessageBox.Show(owner, "An error occured parsing the user's preferences file\r\n\r\n" + ex.Message, "Failed to read settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Path of the executable's per-user local configuration file.
		/// </summary>
		public static string GetSettingsFilename()
		{
			return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
		}

		/// <summary>
		/// Returns the first file name given by a ConfigurationErrorsException anywhere in the
		/// inner-exception chain, or null.
		/// </summary>
		private static string GetSettingsFilename(Exception exc)
		{
			do
			{
				var configEx = exc as ConfigurationErrorsException;
				if (configEx != null)
				{
					if (configEx.Filename != null)
						return configEx.Filename;
				}
				exc = exc.InnerException;
			} while (exc != null);
			return null;
		}

		private static void AssertValidVersion(IWin32Window owner)
		{
			// UpgradeRequired marks a new settings version. It is cleared and saved after Upgrade
			// so that values are copied from the previous version only once.
			if (Settings.Dynamic.UpgradeRequired)
			{
				var culture = Settings.Dynamic.PreferredCulture;
				var prevCulture = Settings.Dynamic.GetPreviousVersion("PreferredCulture");
				Settings.Dynamic.Upgrade();
				Settings.Dynamic.Reload();

				Settings.Dynamic.UpgradeRequired = false;
				Settings.Dynamic.Save();
			}
		}
	}
}
