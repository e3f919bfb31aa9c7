using System;
using System.Threading;
using System.Reflection;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using System.ServiceModel.Web;
using System.Security.Cryptography.X509Certificates;

using CyleTia.Api;
using CyleTia.AppDistribution;
using CyleTia.RestClient;

namespace CyleTia.Client.Loader.ServiceClient
{
	/// <summary>
	/// Client for the package distribution service. It authenticates with the fixed loader
	/// credentials set in the constructor.
	/// </summary>
	class CyleTiaServerClient : RestServiceClient<IClientLoaderService>
	{
		public CyleTiaServerClient(string hostName, int port)
			: base(hostName, port)
		{
			SetClientCredentials("CyleTia.R4.ClientLoader", "<client-secret>");
		}

		protected override string GetUrl()
		{
			var root = base.GetUrl();
			return root + "cyletia/appdistribution/1/client/";
		}

		public QuataTro.CyleTia.Api.Entity.ServerConfigurationEntity ServerConfig { get; private set; }

		/// <summary>
		/// ServerConfig is set before the loader registers, so it is available even when
		/// registration or listing fails.
		/// </summary>
		public PackageInfo[] GetAllVersions()
		{
			using (var channel = new WcfChannel<IClientLoaderService>(GetFactory().CreateChannel()))
			{
				ServerConfig = channel.Channel.GetConfiguration();
				try
				{
					channel.Channel.RegisterLoaderVersion(CyleTia.Api.Entity.ClientComputerIdentity.Create(),
						Assembly.GetEntryAssembly().GetName().Version.ToString());
					return channel.Channel.ListPackages();
				}
				catch (Exception ex)
				{
					throw new Exception("Failed to get list of available client packages from the Server", ex);
				}
			}
		}

		public CyleTia.Api.Entity.MaintenanceInfo GetMaintenanceInfo()
		{
			try
			{
				// A separate client is used so this call never opens a channel on this instance.
				var maintenanceInfoClient = new CyleTiaServerMaintenanceInfoClient(HostName, Port); // We do not want to set a factory here, create a channel or call any of the other methods in this class, sinse we might run into a deadlock on the server in that case.
				var factory = GetFactory(); // This call is enough to verify that the assembly if built with the correct bindings in order to work with this server
				return maintenanceInfoClient.GetInfo(); // The rest of the lcient calls are then made within a using statement, invoking the IDispose on the channel and closing the channel
			}
			catch (Exception)
			{
				// The service is most likely offline.
				return null;
			}
		}

		/// <summary>
		/// The whole download runs on a pool thread. An existing destination file is overwritten,
		/// and the file is locked against other access until the copy ends.
		/// </summary>
		public async Task DownloadPackageAsync(PackageInfo pak, string destinationName, IProgress<float> progress, CancellationToken cancellationToken)
		{
			await Task.Run(() =>
			{
				var factory = GetFactory();
				using (var destinationStream = new FileStream(destinationName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
				{
					using (var channel = new WcfChannel<IClientLoaderService>(factory.CreateChannel()))
					{
						using (new OperationContextScope((IContextChannel)channel.Channel))
						{
							var downloadStream = channel.Channel.GetPackage(pak.Filename);
							// The scope makes WebOperationContext.Current refer to this call's
							// response, so the custom length header can be read.
							var headers = WebOperationContext.Current.IncomingResponse.Headers;
							// The length stays -1 if the header is missing or unparsable. Progress
							// values are then negative or infinite until the final report of 1.
							float expectedLength = -1;
							try
							{
								expectedLength = long.Parse(headers["xxx-content-length"]);
							}
							catch { }

							CopyStream(downloadStream, destinationStream, expectedLength, cancellationToken, progress);
						}
					}
				}
			});
		}

		/// <summary>
		/// Reports progress as a fraction from 0 to 1, but only when the whole percent changes. For
		/// example, 655360 of 6553600 bytes gives 10 percent, and the value reported is 0.1.
		/// </summary>
		void CopyStream(
			Stream source,
			FileStream destination,
			float expectedLength,
			CancellationToken cancellationToken,
			IProgress<float> progress)
		{
			byte[] buffer = new byte[65536];
			int read;
			long totalRead = 0;
			int lastReport = 0;
			if (progress != null)
				progress.Report(lastReport);
			do
			{
				// Cancellation is checked once per 64 KB block, so a blocked Read delays it.
				cancellationToken.ThrowIfCancellationRequested();
				read = source.Read(buffer, 0, buffer.Length);
				// The last iteration reads 0 bytes and writes nothing, which ends the loop.
				destination.Write(buffer, 0, read);
				totalRead += read;
				var report = (int)Math.Ceiling(totalRead / expectedLength * 100.0f);
				if (report != lastReport && progress != null)
				{
					lastReport = report;
					progress.Report(totalRead / expectedLength);
				}
			}
			while (read > 0);
			if (progress != null)
				progress.Report(1.0f);
		}
	}
}
