/*
 * Declares a WCF service contract whose only operation is a string-returning Ping.
 */
using System.ServiceModel;

namespace QuataTro.CyleTia.Api.Service
{
	[ServiceContract]
	public interface ICyleTiaServer
	{
		[OperationContract]
		string Ping();
	}
}
