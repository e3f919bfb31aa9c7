using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CyleTia.License
{
	/// <summary>
	/// A licence is a certificate issued by the CyleTia authority (AuthorityCert) and valid today;
	/// its application name and features are custom extensions holding DER strings. Anything else
	/// is refused.
	/// </summary>
	internal class BaseLicense
	{
		private readonly string _appName;
		private readonly Version _appVersion;

		/// <summary>
		/// For the licence of this application installed on the machine; LoadLicense finds it.
		/// </summary>
		public BaseLicense(string appName, Version appVersion)
		{
			_appName = appName;
			_appVersion = appVersion;
		}

		public BaseLicense(X509Certificate2 cert)
		{
			AssertValid(cert);
			Cert = cert;
		}

		public X509Certificate2 Cert { get; private set; }

		public string AppName => GetExtensionValue(Cert, CyleTiaOid.Application);

		/// <summary>
		/// Takes the first certificate of the machine's personal store that is a valid licence
		/// for this application and its major version.
		/// </summary>
		protected void LoadLicense()
		{
			using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
			{
				store.Open(OpenFlags.ReadOnly);
				foreach (var cert in store.Certificates)
				{
					if (GetExtensionValue(cert, CyleTiaOid.Application) != _appName)
						continue;
					Version.TryParse(GetExtensionValue(cert, CyleTiaOid.Version) ?? "", out Version version);
					if (version?.Major != _appVersion.Major)
						continue;
					try
					{
						AssertValid(cert);
						Cert = cert;
						return;
					}
					catch (Exception)
					{
					}
				}
			}
			throw new Exception("No valid license found for " + _appName);
		}

		private static void AssertValid(X509Certificate2 cert)
		{
			if (!AuthorityCert.IsIssuedBy(cert, AuthorityCert.CACertificate))
				throw new Exception("The license is not issued by the CyleTia license authority");
			if (DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter)
				throw new Exception("The license has expired");
		}

		/// <summary>
		/// The text of the extension, or null when the certificate has none with that oid.
		/// </summary>
		public static string GetExtensionValue(X509Certificate2 cert, string oid)
		{
			var extension = cert.Extensions[oid];
			if (extension == null)
				return null;
			byte[] der = extension.RawData;
			int pos = X509Certificate2Extensions.ReadDerHeader(der, 0, out int length);
			return Encoding.UTF8.GetString(der, pos, length);
		}

		public static long? GetExtensionValueAsLong(X509Certificate2 cert, string oid)
		{
			return long.TryParse(GetExtensionValue(cert, oid), out long value) ? value : (long?)null;
		}
	}
}
