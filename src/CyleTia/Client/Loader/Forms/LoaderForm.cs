/*
 * Main loader window: it collects servers from the machine defaults, the per-user recently used
 * list and a directory search. The user picks or types a server, and the window connects to it.
 * When no client executable is present yet, it downloads the package. It then starts the client
 * process and closes. OnShown can start a connection at once while the directory search keeps
 * adding servers to the list. While a connection runs, _connecting holds its cancellation source
 * and SetBusy disables the inputs. Every outcome ends as text in StatusLabel, with a Details
 * button for unexpected errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyleTia.Client.Loader.Internal;
using CyleTia.Client.Loader.Properties;
using CyleTia.Controls;

namespace CyleTia.Client.Loader.Forms
{
	/// <summary>
	/// The loader window: pick or type a server, connect, fetch the client app and start it.
	/// </summary>
	internal class LoaderForm : VVForm
	{
		private readonly DefaultAppSettings _settings;
		private readonly string _clientAppPath;
		private readonly string _startHost;
		private readonly string _clientArguments;
		/// <summary>
		/// Stays empty unless UseMruList is set, because Load is called only then.
		/// </summary>
		private readonly ServerMruList _mruList = new ServerMruList();
		private readonly List<ServerHostInfo> _directoryServers = new List<ServerHostInfo>();
		/// <summary>
		/// Null when idle; the Cancel button uses this to decide between cancelling the running
		/// connection and closing the window.
		/// </summary>
		private CancellationTokenSource _connecting;
		/// <summary>
		/// Kept for the Details button; it is set only in the catch-all branch of ConnectAsync.
		/// </summary>
		private ErrorHandler _lastError;

		internal readonly VVComboBox ServerList = new VVComboBox { Location = new Point(12, 36), Width = 300 };
		internal readonly VVTextBox HostField = new VVTextBox { Location = new Point(12, 68), Width = 300 };
		internal readonly VVCheckBox AutoConnectBox = new VVCheckBox { Location = new Point(12, 98), Width = 300, Text = "Connect automatically" };
		/// <summary>
		/// The binding to Settings.PreferredCulture comes from BindingManager.Bind on this combo
		/// box, with the per-user Settings.Dynamic as the source.
		/// </summary>
		internal readonly VVComboBox LanguageList = new VVComboBox { Location = new Point(12, 156), Width = 300, BoundMember = nameof(Settings.PreferredCulture) };
		internal readonly VVLabel StatusLabel = new VVLabel { Location = new Point(12, 192), Size = new Size(410, 64), Style = VVLabel.CaptionStyle.Medium3, MultiLine = true };
		internal readonly VVProgressBar DownloadProgress = new VVProgressBar { Location = new Point(12, 262), Size = new Size(410, 10), Visible = false };
		private readonly VVButton _clearMruButton = new VVButton { Location = new Point(322, 36), Size = new Size(100, 23), Text = "Clear list" };
		private readonly VVButton _detailsButton = new VVButton { Location = new Point(12, 284), Text = "Details", Visible = false };
		private readonly VVButton _connectButton = new VVButton { Location = new Point(266, 284), Text = "Connect" };
		private readonly VVButton _cancelButton = new VVButton { Location = new Point(347, 284), Text = "Cancel" };

		public LoaderForm(DefaultAppSettings settings, string clientAppPath, string startHost, string clientArguments)
		{
			_settings = settings;
			_clientAppPath = clientAppPath;
			_startHost = startHost;
			_clientArguments = clientArguments;

			Text = "CyleTia";
			ClientSize = new Size(434, 320);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			AcceptButton = _connectButton;
			Controls.AddRange(new Control[] {
				new VVLabel { Location = new Point(12, 12), Width = 410, Text = "Server" }, ServerList, _clearMruButton, HostField, AutoConnectBox,
				new VVLabel { Location = new Point(12, 132), Width = 410, Text = "Language" }, LanguageList,
				StatusLabel, DownloadProgress, _detailsButton, _connectButton, _cancelButton });

			if (settings.UseMruList)
				_mruList.Load();
			_clearMruButton.Visible = settings.UseMruList;
			FillServerList();
			// Choosing a server only copies its host and port into the text field; connecting
			// still needs the Connect button.
			ServerList.SelectedIndexChanged += (sender, e) =>
			{
				if (ServerList.SelectedValue is ServerHostInfo server)
					HostField.Text = server.HostAndPort;
			};

			AutoConnectBox.Checked = settings.AutoConnect;
			// A change here is saved at once to the per-user settings, not to the
			// DefaultAppSettings object the window received.
			AutoConnectBox.CheckedChanged += (sender, e) => { Settings.Dynamic.AutoConnect = AutoConnectBox.Checked; Settings.Dynamic.Save(); };

			foreach (var culture in UiResourceEnumerationHelper.AvailableLanguages())
				LanguageList.Items.Add(new ComboBoxItem<string>(culture.Name, culture.NativeName));
			BindingManager.Bind(LanguageList, Settings.Dynamic);
			LanguageList.SelectedIndexChanged += (sender, e) => Settings.Dynamic.Save();

			_clearMruButton.Click += (sender, e) => { _mruList.Clear(); FillServerList(); };
			_detailsButton.Click += (sender, e) => MessageBox.Show(this, _lastError.GetDetailedErrorInfo(), "Error details");
			_connectButton.Click += async (sender, e) => await ConnectAsync(HostField.Text);
			// Cancel only signals the token; ConnectAsync then ends through its
			// OperationCanceledException branch and resets the busy state.
			_cancelButton.Click += (sender, e) => { if (_connecting != null) _connecting.Cancel(); else Close(); };
		}

		/// <summary>
		/// Host choice: the command-line host wins; when there is none and AutoConnect is on,
		/// AutoConnectHost is used, and after that the first recently used server; when none
		/// applies, nothing connects.
		/// </summary>
		protected override async void OnShown(EventArgs e)
		{
			base.OnShown(e);
			var host = _startHost;
			if (host == null && _settings.AutoConnect)
				host = _settings.AutoConnectHost ?? _mruList.GetList().FirstOrDefault()?.HostAndPort;
			// ConnectAsync runs synchronously up to its first await, so the status and busy state
			// are set before the directory search starts. Both then continue on the UI thread, and
			// Progress posts each batch of found servers back to that thread.
			var connect = host != null ? ConnectAsync(host) : Task.CompletedTask;
			if (_settings.QueryAD)
				await CyleTiaServerLocator.FindAsync(new Progress<ServerHostInfo[]>(found => { _directoryServers.AddRange(found); FillServerList(); }));
			await connect;
		}

		/// <summary>
		/// Machine defaults first, then the recently used servers, then those found in the
		/// directory; each server once.
		/// </summary>
		private void FillServerList()
		{
			ServerList.Items.Clear();
			// Distinct keeps the first of equal entries as ServerHostInfo equality decides, so a
			// machine default wins over the same server in the list of recently used servers.
			foreach (var server in KnownServers().Distinct())
				ServerList.Items.Add(new ComboBoxItem<ServerHostInfo>(server));
		}

		private IEnumerable<ServerHostInfo> KnownServers()
		{
			return _settings.Servers.Concat(_mruList.GetList()).Concat(_directoryServers);
		}

		/// <summary>
		/// Restores a minimized window first, because Activate alone does not bring it out of the
		/// taskbar.
		/// </summary>
		internal void ActivateFromAnotherInstance()
		{
			if (WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;
			Activate();
		}

		internal async Task ConnectAsync(string hostText)
		{
			// Writes the text into the field first, so a connection started from OnShown shows
			// which host it uses.
			HostField.Text = hostText;
			if (!ServerHostInfo.TryParse(hostText?.Trim(), out var host))
			{
				ShowStatus("Enter the server as host or host:port.");
				return;
			}
			// A server from the list keeps its description.
			host = KnownServers().FirstOrDefault(host.Equals) ?? host;

			_connecting = new CancellationTokenSource();
			SetBusy(true);
			ShowStatus("Connecting to " + host.HostAndPort + " ...");
			try
			{
				var files = new ClientAppFilesHelper(_clientAppPath);
				await files.ConnectAsync(host, _connecting.Token);
				// A server enters the recently used list only after ConnectAsync has succeeded.
				if (_settings.UseMruList)
				{
					_mruList.Add(host);
					_mruList.Save();
				}
				// A null result means there is no client yet, so the package is downloaded first.
				var exe = files.GetClientExeFilename();
				if (exe == null)
				{
					ShowStatus("Downloading the client from " + host.HostAndPort + " ...");
					DownloadProgress.Visible = true;
					// Progress arrives as a fraction and is clamped to 0 through 100: 0.425 gives
					// 42, and 1.2 gives 100.
					exe = await files.DownloadAppPackage(new Progress<float>(p => DownloadProgress.Value = (int)Math.Max(0, Math.Min(100, p * 100))), _connecting.Token);
				}
				// A null argument string becomes empty, and the client starts in its own folder.
				Process.Start(new ProcessStartInfo(exe, _clientArguments ?? "") { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false });
				Close();
			}
			catch (OperationCanceledException)
			{
				ShowStatus("Cancelled.");
			}
			catch (MaintenanceModeException ex)
			{
				// The message can gain two more lines: the expected end in the general date-time
				// pattern of the current culture, and the other servers, joined with ", ".
				var info = ex.MaintInfo;
				var text = host.HostAndPort + " is in maintenance mode. " + info.Message;
				if (info.ExpectedComplete.HasValue)
					text += "\r\nExpected to be completed " + info.ExpectedComplete.Value.ToString("g") + ".";
				if (info.AltHosts != null && info.AltHosts.Length > 0)
					text += "\r\nOther servers: " + string.Join(", ", info.AltHosts);
				ShowStatus(text);
			}
			catch (Exception ex)
			{
				// A failure against a server recognised as an older one is shown as plain advice,
				// without an error code or Details button.
				if (await LegacyCyleTiaServer.IsLegacyServerAsync(host.HostName))
					ShowStatus(host.HostName + " is an older CyleTia server. Use the client loader that came with it.");
				else
				{
					_lastError = new ErrorHandler(ex);
					ShowStatus($"Error {_lastError.ErrorCode}: {_lastError.Message}");
					// Set after ShowStatus, because ShowStatus hides the Details button.
					_detailsButton.Visible = true;
				}
			}
			finally
			{
				// Runs for every outcome, so Cancel closes the window again and the inputs come
				// back even after an error.
				_connecting = null;
				SetBusy(false);
			}
		}

		private void SetBusy(bool busy)
		{
			ServerList.Enabled = HostField.Enabled = _connectButton.Enabled = !busy;
			// Hiding works only when busy is false; when busy is true the current visibility
			// stays, and ConnectAsync shows the bar itself only when it downloads.
			DownloadProgress.Visible &= busy;
		}

		private void ShowStatus(string text)
		{
			// Every new status hides Details, so the button appears only next to the status of an
			// unexpected error.
			_detailsButton.Visible = false;
			StatusLabel.Text = text;
		}
	}
}
