using System;
using System.ServiceModel;
using CyleTia.Api.Entity;

namespace CyleTia.Api
{
	/// <summary>
	/// Define the CyleTia IMaintenanceModeInfoService interface.
	/// </summary>
	[ServiceContract(Namespace = "http://schema.mediaserver.example/2018/03/")]
	public interface IMaintenanceModeInfoService
	{
		/// <summary>
		/// Gets the maintenance mode status.
		/// </summary>
		/// <returns>Maintenance mode info.</returns>
		[System.ServiceModel.Web.WebGet(UriTemplate = "/info")]
		[OperationContract]
		MaintenanceInfo ServiceMode();
	}
}
