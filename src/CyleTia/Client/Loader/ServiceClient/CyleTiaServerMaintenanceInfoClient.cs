/*
 * REST client for the server's maintenance-mode endpoint, which is called with the client
 * credentials cleared.
 */
using System;
using System.ServiceModel;

using CyleTia.Api;
using CyleTia.AppDistribution;
using CyleTia.RestClient;

namespace CyleTia.Client.Loader.ServiceClient
{
	class CyleTiaServerMaintenanceInfoClient : RestServiceClient<IMaintenanceModeInfoService>
	{
		public CyleTiaServerMaintenanceInfoClient(string hostName, int port)
			: base(hostName, port)
		{
		}

		protected override string GetUrl()
		{
			var root = base.GetUrl();
			return root + "cyletia/maintenance-mode/1";
		}

		/// <summary>
		/// Clears the credentials before building the factory, then opens a short-lived channel
		/// whose 2-second operation timeout stops an offline server from blocking the caller for
		/// long.
		/// </summary>
		public CyleTia.Api.Entity.MaintenanceInfo GetInfo()
		{
			SetClientCredentials(null, null); // HACK: Assert that we do not get stuck with invalid client credentials
			using (var channel = new WcfChannel<IMaintenanceModeInfoService>(GetFactory().CreateChannel()))
			{
				channel.SetOperationTimeout(TimeSpan.FromSeconds(2)); // HACK: Override the default
				return channel.Channel.ServiceMode();
			}
		}
	}
}
