/*
 * Reads and writes machine-wide loader defaults under a fixed HKEY_LOCAL_MACHINE key. Only values
 * that differ from the defaults are stored: Save deletes a value when its setting is at the
 * default and writes it otherwise. LoadSettings changes a setting only when the value exists with
 * the expected type. Apply shows read errors in a message box instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using CyleTia.Client.Loader.Internal;

namespace CyleTia.Client.Loader.Management
{
	internal static class RegistryBasedDefaults
	{
		public const string ROOT = @"Software\QuataTro\CyleTia";

		public static void Apply(DefaultAppSettings appSettings, IWin32Window owner)
		{
			try
			{
				using var root = Registry.LocalMachine.OpenSubKey(ROOT, false);
				// A missing key leaves every setting as it was.
				if (root != null)
					LoadSettings(appSettings, root);
			}
			catch (Exception ex)
			{
				MessageBox.Show(owner, "An error occured parsing settings in the registry\r\n\r\n" + ex.Message, "Failed to read settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		public static void Save(DefaultAppSettings appSettings)
		{
			// The key must already exist, since OpenSubKey returns null when it is absent.
			using var root = Registry.LocalMachine.OpenSubKey(ROOT, true);

			// These flags are true by default, so each is stored as a DWORD 0 when turned off and
			// deleted otherwise.
			if (appSettings.UseMruList)
				root.DeleteValue("ServerMru", false);
			else
				root.SetValue("ServerMru", 0);
			if (appSettings.QueryAD)
				root.DeleteValue("ServerLookup", false);
			else
				root.SetValue("ServerLookup", 0);
			if (appSettings.Servers.Count == 0)
				root.DeleteValue("Servers", false);
			else
			{
				var servers = new List<string>();
				foreach (var server in appSettings.Servers)
					servers.Add(server.Serialize());
				// Stored as a multi-string of Serialize output, for example srv:8080|Main.
				root.SetValue("Servers", servers.ToArray());
			}

			if (appSettings.AutoConnect)
				root.DeleteValue("AutoConnect", false);
			else
				root.SetValue("AutoConnect", 0);
			if (String.IsNullOrEmpty(appSettings.AutoConnectHost))
				root.DeleteValue("AutoConnectHost", false);
			else
				root.SetValue("AutoConnectHost", appSettings.AutoConnectHost);
			if (appSettings.Culture == null)
				root.DeleteValue("Culture", false);
			else
				root.SetValue("Culture", appSettings.Culture.Name);
			// 443 is the default port and is never written.
			if (appSettings.DefaultPort == 443)
				root.DeleteValue("DefaultPort", false);
			else
				root.SetValue("DefaultPort", appSettings.DefaultPort);
		}

		/// <summary>
		/// Each group has its own try block so the rethrown message names the group that failed,
		/// and a value of the wrong type is ignored. Servers are added to whatever the list already
		/// holds.
		/// </summary>
		private static void LoadSettings(DefaultAppSettings appSettings, RegistryKey key)
		{
			try
			{
				var value = key.GetValue("ServerMru");
				if (value is int)
				{
					appSettings.UseMruList = (int)value != 0;
				}
				value = key.GetValue("ServerLookup");
				if (value is int)
				{
					appSettings.QueryAD = (int)value != 0;
				}
				value = key.GetValue("Servers");
				var serversStr = value as string[];
				if (serversStr != null)
				{
					foreach (var server in serversStr)
						appSettings.Servers.Add(new ServerHostInfo(server));
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to parse Servers element", ex);
			}
			try
			{
				var value = key.GetValue("AutoConnect");
				if (value is int)
				{
					appSettings.AutoConnect = (int)value != 0;
				}
				value = key.GetValue("AutoConnectHost");
				var strVal = value as string;
				if (strVal != null)
					appSettings.AutoConnectHost = strVal;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to parse AutoConnect registry settings", ex);
			}
			try
			{
				var str = key.GetValue("Culture") as string;
				if (str != null)
					appSettings.Culture = new System.Globalization.CultureInfo(str);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to parse Culture registry settings", ex);
			}
			try
			{
				var value = key.GetValue("DefaultPort");
				if (value is int)
				{
					appSettings.DefaultPort = (int)value;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to parse DefaultPort registry settings", ex);
			}
		}
	}
}
