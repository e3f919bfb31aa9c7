using System.Collections.Generic;
using System.Net;
using System.Text;

namespace System.Security.Cryptography.X509Certificates
{
	/// <summary>
	/// Reads the names of a certificate's subject alternative name extension (2.5.29.17).
	/// </summary>
	static class X509Certificate2Extensions
	{
		public static IEnumerable<string> GetSubjectAlternativeNames(this X509Certificate2 certificate, SanType type)
		{
			var names = new List<string>();
			var extension = certificate.Extensions["2.5.29.17"];
			if (extension == null)
				return names;
			// GeneralNames is a SEQUENCE of tagged names: [2] dNSName and [7] iPAddress.
			byte[] der = extension.RawData;
			int pos = ReadDerHeader(der, 0, out int length);
			int end = pos + length;
			while (pos < end)
			{
				byte tag = der[pos];
				pos = ReadDerHeader(der, pos, out length);
				if (tag == 0x82 && (type & SanType.DNS) != 0)
					names.Add(Encoding.ASCII.GetString(der, pos, length));
				else if (tag == 0x87 && (type & SanType.IPAddress) != 0)
				{
					var address = new byte[length];
					Array.Copy(der, pos, address, 0, length);
					names.Add(new IPAddress(address).ToString());
				}
				pos += length;
			}
			return names;
		}

		/// <summary>
		/// Reads the DER tag and length at pos and returns where the content starts.
		/// </summary>
		internal static int ReadDerHeader(byte[] der, int pos, out int length)
		{
			length = der[pos + 1];
			pos += 2;
			if (length > 0x80)
			{
				int count = length & 0x7F;
				length = 0;
				while (count-- > 0)
					length = (length << 8) | der[pos++];
			}
			return pos;
		}
	}
}
