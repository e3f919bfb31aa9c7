/*
 * Lists name kinds, where Any is 3, the bitwise union of DNS (1) and IPAddress (2).
 */
using System.Net;

namespace System.Security.Cryptography.X509Certificates
{
	enum SanType
	{
		DNS = 1,
		IPAddress = 2,
		Any = IPAddress | DNS
	}
}
