using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyleTia.Api.Entity;
using QuataTro.CyleTia.Api.Entity;
using CyleTia.AppDistribution;

namespace CyleTia.Api
{
	/// <summary>
	/// The namespace is part of the contract, so clients built against it stop matching if it
	/// changes. RegisterLoaderVersion takes loaderVersion from the query string and identity from a
	/// wrapped POST body, so the body element must be named identity. The filename in GetPackage
	/// comes straight from the URI segment.
	/// </summary>
	[ServiceContract(Namespace = "http://schema.mediaserver.example/2018/03/")]
	public interface IClientLoaderService
	{

		/// <summary>
		/// List all packages which are possibly needed to run VV4.
		/// </summary>
		[System.ServiceModel.Web.WebGet(UriTemplate = "/packages")]
		[OperationContract]
		CyleTia.AppDistribution.PackageInfo[] ListPackages();

		/// <summary>
		/// Register the loader's version to the server
		/// </summary>
		/// <param name="identity">The ID of the computer</param>
		/// <param name="loaderVersion">The version of the loader this instance runs</param>
		[System.ServiceModel.Web.WebInvoke(UriTemplate = "/register?version={loaderVersion}",
			Method = "POST", BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.WrappedRequest)]
		[OperationContract]
		void RegisterLoaderVersion(ClientComputerIdentity identity, string loaderVersion);
		
		/// <summary>
		/// Get a package which is possibly needed to run VV4. 
		/// </summary>
		/// <param name="filename">
		/// The name of the file of the package
		/// </param>
		/// <returns>
		/// The MSI file for given package
		/// </returns>
		[System.ServiceModel.Web.WebGet(UriTemplate = "/packages/{filename}")]
		[OperationContract]
		Stream GetPackage(string filename);
		
		/// <summary>
		/// Get the global server configuration.
		/// </summary>
		[System.ServiceModel.Web.WebGet(UriTemplate = "/configuration")]
		[OperationContract]
		ServerConfigurationEntity GetConfiguration();
	}
}
