/*
 * Checks for an older server by opening a WCF net.tcp channel on port 6400 and calling Ping, using
 * fixed user-name credentials and a chain-validated server certificate. A successful ping counts
 * as legacy, and so does a message-security fault, since the server answered. Any other error, or
 * no answer within 2 seconds, counts as not legacy.
 */
using System;
using System.IdentityModel.Selectors;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Threading.Tasks;

using QuataTro.CyleTia.Api.Service;

namespace CyleTia.Client.Loader.Internal
{
	public static class LegacyCyleTiaServer
	{
		public static async Task<bool> IsLegacyServerAsync(string hostName)
		{
			var task = Task.Run(() =>
			{
				ICommunicationObject channel = null;
				ChannelFactory<ICyleTiaServer> factory = null;
				try
				{
					var serverUri = "net.tcp://" + hostName + ":6400/loader/R4/ICyleTiaServer";
					var binding = new NetTcpBinding(SecurityMode.TransportWithMessageCredential, true);
					factory = new ChannelFactory<ICyleTiaServer>(binding, new EndpointAddress(new Uri(serverUri)));
					binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
					binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
					binding.OpenTimeout = TimeSpan.FromSeconds(3);
					binding.SendTimeout = TimeSpan.FromSeconds(3);
					binding.CloseTimeout = TimeSpan.FromSeconds(1);
					factory.Credentials.UserName.UserName = @"QuataTro.CyleTia.ClientLoader.Internal.CyleTiaServerClient";
					factory.Credentials.UserName.Password = @"<legacy-password>";
					factory.Credentials.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
					factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
					var remoteClient = factory.CreateChannel();
					channel = (ICommunicationObject)remoteClient;
					remoteClient.Ping();
					return true;
				}
				catch (Exception ex)
				{
					// A security rejection still shows that an endpoint of the older protocol is
					// listening.
					if (ex is MessageSecurityException)
						return true;
					return false;
				}
				finally
				{
					try
					{
						channel?.Close();
					}
					catch { }
					try
					{
						factory?.Abort();
					}
					catch { }
				}
			});
			// The 2-second race ends before the 3-second binding timeouts; a task that times out
			// keeps running in the background and its result is thrown away.
			return await Task.WhenAny(task, Task.Delay(2000)) == task && task.Result;
		}
	}
}
