using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CyleTia.License
{
	/// <summary>
	/// The certificate authority that issues licences and signs app packages. The certificate
	/// shipped here (AuthorityCert.cer) is a placeholder whose private key is kept nowhere, so
	/// nothing verifies against it until the maker's CA certificate takes its place.
	/// </summary>
	internal static class AuthorityCert
	{
		private static readonly Lazy<X509Certificate2> _caCertificate = new Lazy<X509Certificate2>(() =>
		{
			using (var stream = typeof(AuthorityCert).Assembly.GetManifestResourceStream("CyleTia.License.AuthorityCert.cer"))
			using (var buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				return new X509Certificate2(buffer.ToArray());
			}
		});

		public static X509Certificate2 CACertificate => _caCertificate.Value;

		/// <summary>
		/// True when the certificate's signature verifies with the public key of ca.
		/// </summary>
		public static bool IsIssuedBy(X509Certificate2 certificate, X509Certificate2 ca)
		{
			// Certificate ::= SEQUENCE { tbsCertificate, signatureAlgorithm, signatureValue BIT STRING }
			byte[] der = certificate.RawData;
			int tbsStart = X509Certificate2Extensions.ReadDerHeader(der, 0, out int length);
			int pos = X509Certificate2Extensions.ReadDerHeader(der, tbsStart, out length) + length;
			var tbs = new byte[pos - tbsStart];
			Array.Copy(der, tbsStart, tbs, 0, tbs.Length);
			pos = X509Certificate2Extensions.ReadDerHeader(der, pos, out length) + length;
			pos = X509Certificate2Extensions.ReadDerHeader(der, pos, out length);
			// The first content byte of the BIT STRING counts unused bits.
			var signature = new byte[length - 1];
			Array.Copy(der, pos + 1, signature, 0, signature.Length);

			HashAlgorithmName hash;
			switch (certificate.SignatureAlgorithm.Value)
			{
				case "1.2.840.113549.1.1.5": hash = HashAlgorithmName.SHA1; break;
				case "1.2.840.113549.1.1.11": hash = HashAlgorithmName.SHA256; break;
				case "1.2.840.113549.1.1.12": hash = HashAlgorithmName.SHA384; break;
				case "1.2.840.113549.1.1.13": hash = HashAlgorithmName.SHA512; break;
				default: return false;
			}
			using (var key = ca.GetRSAPublicKey())
				return key != null && key.VerifyData(tbs, signature, hash, RSASignaturePadding.Pkcs1);
		}
	}
}
