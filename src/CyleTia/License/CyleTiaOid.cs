/*
 * Holds license constants: two product name strings and dotted identifiers, each made by appending
 * a suffix to OidBase. Code that still uses this class gets an Obsolete warning.
 */
namespace CyleTia.License
{
	using System;


	[Obsolete("Migrate this to the new CyleTia.Global.OID class instead")]
	static class CyleTiaOid
	{
		public const string ProductNameServer = "CyleTiaServer";
		public const string ProductNameController = "CyleTiaController";

		public const string OidBase = "1.3.6.1.4.1.29228";
		public const string Application = OidBase + ".1";
		public const string Version = OidBase + ".2";
		public const string Token = OidBase + ".3";
		/// <summary>
		/// Token2 is built on Token, not OidBase, so its value is OidBase followed by ".3.2".
		/// </summary>
		public const string Token2 = Token + ".2";
		public const string SerialNumber = OidBase + ".4";
		public const string ServiceProvider = OidBase + ".5";
		public const string DeviceSerial = OidBase + ".6";

		// Feature OIDs.

		public const string DemoLicense = OidBase + ".100";
		/// <summary>
		/// Controller feature identifiers use suffixes in the .4xx range. The server and client
		/// ones below use .101, .105, .5xx and .510.
		/// </summary>
		public const string ControllerCaptureSourceHD = OidBase + ".401";
		public const string ControllerCaptureSource4K = OidBase + ".402";
		public const string ControllerAvrNative = OidBase + ".410";
		public const string ControllerAvrExternControl = OidBase + ".411";
		public const string ControllerLightControl = OidBase + ".420";

		public const string ServerConcurrentClients = OidBase + ".101";
		public const string ClientOptions = OidBase + ".105";
		public const string ServerWorkflow = OidBase + ".500";
		public const string ServerEnterprise = OidBase + ".501";
		public const string ServerMobileServices = OidBase + ".502";
		public const string ServerImportExport = OidBase + ".503";
		public const string LimitedLocalServer = OidBase + ".510";
	}
}
