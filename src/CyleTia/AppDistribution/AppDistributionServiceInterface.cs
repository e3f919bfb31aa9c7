using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace CyleTia.AppDistribution
{
	/// <summary>
	/// Every operation is a GET, so all query values must be URL-encoded. A CSR passed in
	/// licenseRequest must also fit within URL length limits. A sysReport missing from the query
	/// arrives as null.
	/// </summary>
	[ServiceContract(Namespace = "http://schema.mediaserver.example/r4/2017/04")]
	public interface IAppDistributionService
	{
		/// <summary>
		/// List all packages.
		/// </summary>
		/// <param name="packageType">
		/// Valid values: msi, exe, dll, other or all.
		/// </param>
		[System.ServiceModel.Web.WebGet(UriTemplate = "packages?type={packageType}")]
		[OperationContract]
		PackageInfo[] ListPackages(string packageType);
		
		/// <summary>
		/// Get a package.
		/// </summary>
		[OperationContract]
		[System.ServiceModel.Web.WebGet(UriTemplate = "package/{filename}")]
		System.IO.Stream GetPackage(string filename);
		
		/// <summary>
		/// Check if a license is valid and eligible to update
		/// </summary>
		[OperationContract]
		[System.ServiceModel.Web.WebGet(UriTemplate = "license/isgranted?pn={productName}&sn={serialNumber}&t={token}&ver={version}")]
		string IsEligibleForUpdate(string productName, string serialNumber, string token, string version) ;

		/// <summary>
		/// Register license.
		/// </summary>
		/// <param name="licenseRequest">CSR</param>
		[OperationContract]
		[System.ServiceModel.Web.WebGet(UriTemplate = "license/request?csr={licenseRequest}&sys={sysReport}")]
		string RequestLicense(string licenseRequest, string sysReport = null);
	}

	/// <summary>
	/// Unknown is 0, so a default value reads as Unknown. The other members take 1 to 5 in declared
	/// order, so reordering them changes their numeric values.
	/// </summary>
	public enum AppState
	{
		Unknown = 0,
		Downloaded,
		Configured,
		ReadyToUse,
		Obsolete,
		Reverted
	};
}
