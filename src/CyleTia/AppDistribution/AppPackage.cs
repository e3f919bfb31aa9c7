using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using CyleTia.License;

namespace CyleTia.AppDistribution
{
	/// <summary>
	/// A client app package: a zip archive of the client files, with the signer's certificate
	/// (package.cer) and an RSA SHA-256 signature (package.sig) over its manifest. The manifest
	/// has one line "name:base64 SHA-256 of the content" per file, ordered by name, joined by "\n".
	/// </summary>
	public class AppPackage : IDisposable
	{
		public const string CertificateEntry = "package.cer";
		public const string SignatureEntry = "package.sig";

		private readonly ZipArchive _archive;

		public AppPackage(string filename, bool create)
		{
			_archive = create ? ZipFile.Open(filename, ZipArchiveMode.Create) : ZipFile.OpenRead(filename);
		}

		/// <summary>
		/// Throws SecurityException unless the package is signed by a certificate that ca issued
		/// and its files are the ones that were signed.
		/// </summary>
		public void VerifySignature(X509Certificate2 ca)
		{
			var certEntry = _archive.GetEntry(CertificateEntry);
			var sigEntry = _archive.GetEntry(SignatureEntry);
			if (certEntry == null || sigEntry == null)
				throw new SecurityException("The app package is not signed");
			var signer = new X509Certificate2(ReadAll(certEntry));
			if (!AuthorityCert.IsIssuedBy(signer, ca))
				throw new SecurityException("The app package is not signed by the CyleTia authority");
			using (var key = signer.GetRSAPublicKey())
				if (!key.VerifyData(Encoding.UTF8.GetBytes(GetManifest()), ReadAll(sigEntry), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
					throw new SecurityException("The app package signature is not valid");
		}

		public async Task ExtractAllAsync(string destination)
		{
			foreach (var entry in FileEntries())
			{
				var path = Path.Combine(destination, entry.FullName);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var source = entry.Open())
				using (var target = File.Create(path))
					await source.CopyToAsync(target);
			}
		}

		private string GetManifest()
		{
			using (var sha = SHA256.Create())
				return string.Join("\n", FileEntries().OrderBy(e => e.FullName, StringComparer.Ordinal)
					.Select(e => e.FullName + ":" + Convert.ToBase64String(sha.ComputeHash(ReadAll(e)))));
		}

		private System.Collections.Generic.IEnumerable<ZipArchiveEntry> FileEntries()
		{
			return _archive.Entries.Where(e => e.FullName != CertificateEntry && e.FullName != SignatureEntry && !e.FullName.EndsWith("/"));
		}

		private static byte[] ReadAll(ZipArchiveEntry entry)
		{
			using (var stream = entry.Open())
			using (var buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}

		public void Dispose()
		{
			_archive.Dispose();
		}
	}
}
