using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using CyleTia.Client.Loader.ServiceClient;
using CyleTia.License;

namespace CyleTia.Client.Loader.Internal
{
    /// <summary>
    /// Obtains client app package and unpacks the client files from the package.
    /// </summary>
    public class ClientAppFilesHelper
    {
		// The packaged client app is always called this
		public const string CLIENT_EXE = "CyleTia.R4.exe";
		/// <summary>
		/// Public key string of the CA certificate, read once at construction and kept for the
		/// lifetime of the helper.
		/// </summary>
		private readonly string _issuerCert;
		private readonly string _clientAppPath;
		private CyleTiaServerClient _client;
		private AppDistribution.PackageInfo[] _availablePaks;

		public ClientAppFilesHelper(string clientAppPath)
        {
			_clientAppPath = clientAppPath;
			_issuerCert = AuthorityCert.CACertificate.GetPublicKeyString();
		}

		public QuataTro.CyleTia.Api.Entity.ServerConfigurationEntity ServerConfig => _client?.ServerConfig;

		public async Task ConnectAsync(ServerHostInfo host, CancellationToken cancellationToken)
		{
			// Cleared first so that a failed connect leaves ServerConfig null instead of pointing
			// at the previous server.
			_client = null;
			var client = new CyleTiaServerClient(host.HostName, (host.Port ?? ServerHostInfo.DefaultPort));

			// We want to get the list of downloadable paks as well as the maintenance information from the server.
			// We are checking the pak first and wait for the maintenance information only if we fail to download the pak.
			// The reason is that operatorsr sometimes just unregister the pak instead of turning aon maintenance mode.
			// We want to be able to detect the maintenance mode properly also in this case.

			var connectTask = GetPacksAsync(client);
			// Both requests are started before either is awaited, so the maintenance status is
			// ready if fetching the package list fails.
			var maintTask = GetMaintenanceInfoAsync(client);

			try
			{
				// Wait for either to complete
				if (await Task.WhenAny(connectTask, maintTask) == maintTask)
				{
					// Maintenance mode status task completed. Check if in maintenance mode and if so
					// throw a MaintenanceModeException. Otherwise, wait for the package task to
					// complete and if it has no exception, we are good.
					if (maintTask.Result?.MaintenanceMode == true)
					{
						throw new MaintenanceModeException(maintTask.Result);
					}
				}
				// Maintenance mode is off, so success depends only on the package list; any
				// fault from it, whichever task finished first, goes to the catch below.
				await connectTask;

				// We got what we need and didn't fail. We are good to go.
				_client = client;
			}
			catch (Exception exc)
			{
				// One of the tasks has failed Assume error because server is unreachable. First
				// of all, if the cancellation token has been cancelled, bail out.
				cancellationToken.ThrowIfCancellationRequested();

				// Unregistering the client app by an operator is the same as maintenance mode.
				// Check if maintenance mode task has completed regardless if operation was
				// cancelled or not.
				var maint = await maintTask;

				// If operation was cancelled, bail out.
				cancellationToken.ThrowIfCancellationRequested();

				// Check for maintenance mode and if so throw exception
				if (maint?.MaintenanceMode == true)
				{
					throw new MaintenanceModeException(maint);
				}

				// If we get this far, something else was wrong with the failed task. Rethrow it
				// otherwise.
				throw;
			}
		}

		/// <summary>
		/// Clears the package list first, so that after a failed fetch DesiredPak returns null
		/// rather than packages from an earlier server.
		/// </summary>
		async Task GetPacksAsync(CyleTiaServerClient client)
		{
			_availablePaks = null;
			// Runs on the thread pool because GetAllVersions blocks; the 500 ms pause comes before
			// the call.
			AppDistribution.PackageInfo[] packs = await Task.Run(() => { Thread.Sleep(500); return client.GetAllVersions(); });
			_availablePaks = packs;
		}

		async Task<CyleTia.Api.Entity.MaintenanceInfo> GetMaintenanceInfoAsync(CyleTiaServerClient client)
		{
			// Any failure yields null, so this task never faults and the catch in ConnectAsync can
			// always await it.
			return await Task.Run(() => { try { return client.GetMaintenanceInfo(); } catch { return null; } });
		}

		/// <summary>
		/// Obtains the path to the executable in the app package that should be launched.
		/// </summary>
		/// <returns>
		/// The returned name points to the executable in the app package to run. If the file is absent, null it returned.
		/// </returns>
		/// <exception cref="System.NotSupportedException">If there is no app package compatible with the client environment</exception>
		/// <exception cref="System.Security.SecurityException">The app package does not have a valid signature</exception>
		/// <exception cref="ServiceModel.FaultException{ExceptionMessage}">Package or server related error</exception>
		public string GetClientExeFilename()
		{
			// Returns null when the file is missing, so callers can tell "not downloaded yet"
			// apart from "no suitable package" (which throws).
			var pak = DesiredPak(); if (pak == null) throw new NotSupportedException("There is no client app package installed on the server matching this operating system platform");
			string execPath = Path.Combine(GetDirName(pak), CLIENT_EXE);
			if (File.Exists(execPath)) return execPath;
			return null;
		}

		/// <summary>
		/// Download the app package closest matching this environment, verify it contains a valid signature and unpack it in an
		/// appropriately named folder.
		/// </summary>
		/// <param name="progress">Accepts a progress indicator. See <see cref="Progress{T}"/></param>
		/// <param name="cancellationToken">Cancellation token for aborting the operation</param>
		/// <returns>
		/// Returns the full filename of the client executable obtained from the server or null if not obtainable.
		/// </returns>
		/// <exception cref="System.NotSupportedException">If there is no app package compatible with the client environment</exception>
		/// <exception cref="System.Security.SecurityException">The app package does not have a valid signature</exception>
		/// <exception cref="ServiceModel.FaultException{ExceptionMessage}">Package or server related error</exception>
		/// <exception cref="OperationCanceledException">Operation cancelled</exception>
		/// <exception cref="TaskCanceledException">Operation cancelled</exception>
		public async Task<string> DownloadAppPackage(IProgress<float> progress, CancellationToken cancellationToken)
		{
			// Relies on ConnectAsync having succeeded; pak may be null here, and GetDirName then
			// fails on it.
			var pak = DesiredPak();
			string dirname = GetDirName(pak);
			string filename = dirname + ".pak";

			// Download the pak
			await _client.DownloadPackageAsync(pak, filename, progress, cancellationToken);

			// Remove all previous client packages
			DeleteAppPackageFiles(Path.GetDirectoryName(dirname));

			// Extract the client files
			await ExtractPackageAsync(filename, dirname);
			// The .pak is removed only after a successful extract; if extraction throws, it stays
			// beside the folder.
			File.Delete(filename);

			// Return the required executable filename
			return GetClientExeFilename();
		}

		/// <summary>
		/// Deletes every subfolder of path, whatever it holds, and skips folders it cannot delete,
		/// such as one whose files are in use.
		/// </summary>
		public void DeleteAppPackageFiles(string path)
		{
			// Find any directory with a client executable
			foreach (var dir in Directory.GetDirectories(path))
				try { Directory.Delete(dir, true); } catch { };
		}

		// Exceptions: CryptographicException, FileNotFoundException, SecurityException.
		async Task ExtractPackageAsync(string packageFile, string destination)
		{
			using (var pak = new AppDistribution.AppPackage(packageFile, false))
			{
				// The signature is checked before anything is written, so a package that fails the
				// check leaves the destination untouched.
				pak.VerifySignature(AuthorityCert.CACertificate);
				// An existing folder of the same name is cleared first, so no files from a partial
				// earlier extract remain.
				if (Directory.Exists(destination))
					Directory.Delete(destination, true);
				Directory.CreateDirectory(destination);
				await pak.ExtractAllAsync(destination);
			}
		}

		/// <summary>
		/// Builds a folder name per server, version and checksum. Example: version 4.5.2 with
		/// checksum "ab+c/d=" gives "CyleTiaClient_V4-5-2_abcd" under the server's id folder.
		/// </summary>
		string GetDirName(AppDistribution.PackageInfo pak)
		{
			// Characters a Base64 checksum may contain but that are awkward in a path are removed.
			string verString = pak.Sha1Checksum.Replace("=", "").Replace("/", "").Replace("+", "");
			string dirExt = "CyleTiaClient_V" + pak.AppVersion.ToString().Replace(".", "-") + "_" + verString;
			// Requires a connected client; ServerConfig is null otherwise.
			string basePath = Path.Combine(_clientAppPath, ServerConfig.ServerId.ToString("N"));
			if (!Directory.Exists(basePath))
				try { Directory.CreateDirectory(basePath); }
				catch (Exception exc)
				{
					throw new Exception("Failed to create directory " + basePath, exc);
				}
			return Path.Combine(basePath, dirExt);
		}

		/// <summary>
		/// Automatically chooses the client app package best matching this environment
		/// </summary>
		/// <returns>
		/// Returns the desired package or null if none is compatible with this environment
		/// </returns>
		AppDistribution.PackageInfo DesiredPak()
		{
			// Null when ConnectAsync did not complete or the package fetch failed.
			if (_availablePaks == null) return null;
			return _availablePaks.Where(pak => pak.MinOsVersion <= Environment.OSVersion.Version && (Environment.Is64BitOperatingSystem || !pak.Requires64bitOs)).
				OrderByDescending(pak => pak.MinOsVersion). // Primary: Most recent OS requirement wins (eg Windows 10)
				ThenByDescending(pak => pak.Requires64bitOs). // Secondary: Always choose 64-bit app if environment is 64-bits capable
				ThenByDescending(pak => pak.AppVersion). // Finally: Choose by latest version number
				FirstOrDefault();
		}
	}
}
