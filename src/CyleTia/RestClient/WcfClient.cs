/*
 * Builds HTTPS REST clients that accept only a server license certificate naming the host being
 * called. RestServiceClient lazily creates one WCF channel factory from its host, port and current
 * credential type. Changing credentials closes that factory, so the next GetFactory call rebuilds
 * it with a matching binding. The factory plugs in ServerIdentityValidator, which turns the
 * presented certificate into a CyleTiaServerLicense and checks its DNS or IP subject alternative
 * names against the host name, after splitting that name with IpAddressHelper. A mismatch raises
 * DnsClaimValidationException, which carries the certificate.
 */
using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Text.RegularExpressions;
using CyleTia.License;

namespace CyleTia.RestClient
{
    /// <summary>
    /// Exception to notify caller that the host name used to access the service doesn't match
    /// that described in the server certificate.
    /// </summary>
    public class DnsClaimValidationException : SecurityTokenValidationException
    {
        /// <summary>
        /// Set only by the license constructor; it is null when the exception was built from a bare
        /// certificate.
        /// </summary>
        internal readonly CyleTiaServerLicense License;

        /// <summary>
        /// Gets the server certificate.
        /// </summary>
        public readonly X509Certificate2 Certificate;

        public DnsClaimValidationException(X509Certificate2 cert) : base("The server certificate does not present the expected host name")
        {
            this.Certificate = cert;
        }

        /// <summary>
        /// Takes the certificate from the license, so both fields refer to the same certificate.
        /// </summary>
        internal DnsClaimValidationException(CyleTiaServerLicense license) : base("The server certificate does not present the expected host name")
        {
            this.License = license;
            this.Certificate = license.Cert;
        }
    }

    public static class IpAddressHelper
    {
        /// <summary>
        /// Tries to parse IPv4 and IPv6 addresses not supported by the .NET framework.
        /// Allows to parse ip addresses with ports.
        /// </summary>
        /// <param name="s">A string containing an IP address. Brackets '[]' are allowed around IPv6 adresses.</param>
        /// <param name="ep">If parsing succeeds, contains the parsed IP address and port.</param>
        public static bool TryParse(string s, out IPEndPoint ep)
        {
            // Cleared first, so every false return leaves ep null.
            ep = null;
            if(string.IsNullOrWhiteSpace(s))
                return false;

            var m = _rxIPv4.Match(s);
            if(m.Success)
            {
                IPAddress v4;
                int v4Port;
                if (!IPAddress.TryParse(m.Groups["addr"].Value, out v4))
                    return false;
                if (m.Groups["port"].Success)
                {
                    if (!Int32.TryParse(m.Groups["port"].Value, out v4Port) || v4Port > IPEndPoint.MaxPort)
                        return false;
                    ep = new IPEndPoint(v4, v4Port);
                }
                else
                    ep = new IPEndPoint(v4, 0);
                return true;
            }

            int i;
            IPAddress addr;
            // Handles bracketed IPv6 such as [::1]:443: the text between the brackets must parse
            // as an IPv6 address, and a colon after the closing bracket introduces the port.
            if (s[0] == '[')
            {
                i = s.IndexOf(']');
                if (i < 0)
                    return false;

                if (!IPAddress.TryParse(s.Substring(1, i - 1), out addr))
                    return false;

                if (addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                    return false;

                // Searches from the closing bracket, so colons inside the address are not taken
                // for the port separator.
                i = s.IndexOf(':', i);
                if (i < 0)
                    ep = new IPEndPoint(addr, 0);
                else
                {
                    int port;
                    if (!Int32.TryParse(s.Substring(i+1), out port) || port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
                        return false;
                    ep = new IPEndPoint(addr, port);
                }
                return true;
            }
            
            // Anything else is parsed whole and gets port 0. Bare IPv6 such as ::1 succeeds here,
            // but unbracketed IPv6 cannot carry a port, and host names return false.
            IPAddress ip;
            if (IPAddress.TryParse(s, out ip))
            {
                ep = new IPEndPoint(ip, 0);
                return true;
            }

            return false;
        }

        private static Regex _rxIPv4 = new Regex(@"^(?<addr>\d+\.\d+\.\d+\.\d+)(:(?<port>\d+))?$");

        public static bool IsLocalHost(string address)
        {
            if (address == null)
                return false;

            // Prefix tests let host:port forms such as localhost:8080 match; only the localhost
            // test ignores case.
            return address.ToLower().StartsWith("localhost") ||
                   address.StartsWith("127.0.0.1") ||
                   address.StartsWith("[::1]") ||
                   address.StartsWith("::1");
        }
    }

    /// <summary>
    /// Gives base access to a REST service.
    /// </summary>
    /// <typeparam name="TServiceInterface">Interface type that describes the REST service.</typeparam>
    /// <remarks>This class can be inherited for adding API methods to a service.</remarks>
    internal abstract class RestServiceClient<TServiceInterface> : IDisposable
    {
        /// <summary>
        /// Created on first use by GetFactory and dropped by CloseFactory; its binding reflects
        /// _credentialType at the moment it was built.
        /// </summary>
        private ChannelFactory<TServiceInterface> _factory;
        private bool _isDisposed;

        // By default Certificate client authentication is enforced by the service.
        // If a client provides credential data (username,pw or certificate), that is only used
        // if the service uses it as authentication method. Otherwise certificate authentication is used.
        private HttpClientCredentialType _credentialType = HttpClientCredentialType.Certificate;

        /// <summary>
        /// HostName is stored as given, so GetUrl and the validator receive any port or brackets it
        /// contains; the port check runs only after both properties are assigned.
        /// </summary>
        public RestServiceClient(string hostName, int port)
        {
            if (hostName == null)
                throw new ArgumentNullException("hostName");

            this.HostName = hostName;
            this.Port = port;
            if (port <= 0)
                throw new ArgumentException("port");
        }

        /// <summary>
        /// Gets the host name of the server.
        /// </summary>
        public string HostName { get; }

        /// <summary>
        /// Gets the port used by the service.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Sets user login credentials
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void SetClientCredentials(string username, string password)
        {
            // The credential type is fixed into the binding when the factory is built, so the old
            // factory is closed and the new type set before GetFactory creates a replacement.
            CloseFactory();
            
            // if no username is supplied, don't authenticate, allow anonymous connection          
            if(string.IsNullOrEmpty(username) ) 
                _credentialType = HttpClientCredentialType.None;
            else
                _credentialType = HttpClientCredentialType.Basic;
            
            // Username and password are stored on the new factory even when the type is None.
            var f = GetFactory();
            f.Credentials.UserName.UserName = username;
            f.Credentials.UserName.Password = password;
        }

        /// <summary>
        /// Sets client certificate credentials.
        /// </summary>
        /// <param name="certificate">A client certificate.</param>
        public void SetClientCredentials(X509Certificate2 certificate)
        {
            CloseFactory();

            _credentialType = HttpClientCredentialType.Certificate;
            GetFactory().Credentials.ClientCertificate.Certificate = certificate;
        }
        
        /// <summary>
        /// Accepts a certificate only when the TLS stack reported no policy errors at all.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Entry point for derived clients: throws once the client is disposed, otherwise returns
        /// the cached factory and builds it on the first call.
        /// </summary>
        protected ChannelFactory<TServiceInterface> GetFactory()
        {
            if (_isDisposed)
                throw new ObjectDisposedException("RestServiceClient");

            if (_factory == null)
                _factory = PrepareFactory<TServiceInterface>();
            return _factory;
        }

        private ChannelFactory<TChannel> PrepareFactory<TChannel>()
        {
            try
            {
                // GetUrl and GetBinding are virtual, so derived clients can change the address and
                // binding used here.
                var url = GetUrl();

                // With StreamedResponse, requests are buffered while responses are streamed.
                var cf = new ChannelFactory<TChannel>(GetBinding(TransferMode.StreamedResponse),
                    new EndpointAddress(new Uri(url)))
                {
                    // Server certificates are checked by ServerIdentityValidator against HostName
                    // in custom validation mode, and revocation is not checked.
                    Credentials =
                    {
                        ServiceCertificate =
                        {
                            SslCertificateAuthentication =
                                new X509ServiceCertificateAuthentication
                                {
                                    RevocationMode = X509RevocationMode.NoCheck,
                                    CertificateValidationMode = X509CertificateValidationMode.Custom,
                                    CustomCertificateValidator =
                                        new ServerIdentityValidator(HostName)
                                }
                        }
                    },
                    Endpoint =
                    {
                        EndpointBehaviors =
                        {
                            new WebHttpBehavior
                            {
                                // Lets the format of each reply follow the request instead of
                                // being fixed per operation; the help page is turned off.
                                AutomaticFormatSelectionEnabled = true,
                                FaultExceptionEnabled = false,
                                HelpEnabled = false
                            }
                        }
                    }
                };
                return cf;
            }
            catch (Exception e)
            {
                // Any setup failure, such as a malformed URL from GetUrl, is rethrown wrapped,
                // with the original kept as the inner exception.
                throw new Exception("Failed to create a Wcf channel factory", e);
            }
        }

        #region Service client

        protected virtual string GetUrl()
        {
            return string.Format("https://{0}:{1}/", HostName, Port);
        }

        #endregion

        public virtual void Dispose()
        {
            // Set before closing, so any later GetFactory call throws ObjectDisposedException
            // instead of rebuilding a factory.
            _isDisposed = true;
            CloseFactory();
        }

        private void CloseFactory()
        {
            // Tolerates a factory that was never built. A close that fails or exceeds three
            // seconds is followed by Abort, and the field is cleared in every case so the next
            // GetFactory starts fresh.
            var ch = _factory as ICommunicationObject;
            try
            {
                if(ch != null)
                    ch.Close(TimeSpan.FromSeconds(3));
            }
            catch
            {
                if(ch != null)
                    ch.Abort();
            }
            _factory = null;
        }

        protected virtual Binding GetBinding(TransferMode transferMode)
        {
            // Transport security makes this an HTTPS binding. The client credential type comes
            // from the last SetClientCredentials call, or is Certificate if none was made, and
            // reply size is bounded only by int.MaxValue.
            return new WebHttpBinding
            {
                OpenTimeout = TimeSpan.FromSeconds(20),
                SendTimeout = TimeSpan.FromSeconds(20),
                TransferMode = transferMode,
                CloseTimeout = TimeSpan.FromSeconds(2),
                MaxReceivedMessageSize = int.MaxValue,
                UseDefaultWebProxy = true,
                Security =
                {
                    Mode = WebHttpSecurityMode.Transport,
                    Transport =
                    {
                        ClientCredentialType = _credentialType,
                    }
                }
            };
        }
    }

    /// <summary>
    /// Implementation of the <see cref="X509CertificateValidator"/> that accepts a server license
    /// certificate presenting the expected host name or IP address.
    /// </summary>
    internal sealed class ServerIdentityValidator : X509CertificateValidator
    {
        /// <summary>
        /// Caches the last accepted license, so the same certificate on later connections skips
        /// license parsing and the name check.
        /// </summary>
        private CyleTiaServerLicense _license;
        private readonly string _hostName;
        private readonly IPAddress _address;

        /// <summary>
        /// Creates a new <see cref="ServerIdentityValidator"/> validating that a certificate matches the supplied host name.
        /// </summary>
        /// <param name="hostName">Supports DNS and IP addresses lookup. Does not need to include port number
        /// but it is allowed.</param>
        public ServerIdentityValidator(string hostName)
        {
            // A form that IpAddressHelper accepts is compared by IP and anything else is treated
            // as a DNS name, so exactly one of _hostName and _address ends up set.
            if (hostName == null)
                throw new ArgumentNullException("hostName");

            IPEndPoint ep;
            if (IpAddressHelper.TryParse(hostName, out ep))
            {
                _address = ep.Address;
                _hostName = null;
            }
            else
            {
                // Strips a numeric suffix after the first colon, so srv:8443 becomes srv; if the
                // text after the colon is not a number, the whole string is kept.
                var n = hostName.IndexOf(':');
                int port;
                if (n >= 0 && Int32.TryParse(hostName.Substring(n + 1), out port))
                { // Strip port
                    _hostName = hostName.Substring(0,n);
                }
                else
                    _hostName = hostName;
            }
        }

        /// <summary>
        /// Static, so it is shared by all validators; each Validate call resets it, and it then
        /// holds that call's failure, if any.
        /// </summary>
        public static Exception LastException { get; private set; }

        public override void Validate(X509Certificate2 certificate)
        {
            LastException = null;
            // Before any license has been accepted the right side is null, so the check falls
            // through to full validation.
            if (certificate.Thumbprint == _license?.Cert.Thumbprint)
                return;

            try
            {
                // Throws if the certificate is not a server license, so a certificate with a
                // matching name but another application name is still rejected.
                var license = new CyleTiaServerLicense(certificate);
                if (_hostName != null)
                    ValidateClaim(license, _hostName);
                else if (_address != null)
                    ValidateClaim(license, _address);
                else
                    throw new NotSupportedException();
                // Cached only after the name check passes, so a failing certificate is never
                // short-circuited on a later call.
                _license = license;
            }
            catch (Exception ex)
            {
                // Recorded and then rethrown unchanged, so the connection attempt still fails
                // while callers can inspect the cause.
                LastException = ex;
                throw;
            }
        }

        private void ValidateClaim(CyleTiaServerLicense license, string hostName)
        {
            // Accepts only an exact DNS name, ignoring case; null entries are skipped and there is
            // no wildcard matching.
            foreach (var name in license.Cert.GetSubjectAlternativeNames(SanType.DNS))
            {
                if(name?.Equals(hostName, StringComparison.OrdinalIgnoreCase) ?? false)
                    return;
            }
            throw new DnsClaimValidationException(license.Cert);
        }

        private void ValidateClaim(CyleTiaServerLicense license, IPAddress address)
        {
            // Entries that do not parse as IP addresses are skipped. The comparison uses the
            // parsed value, so 0:0:0:0:0:0:0:1 matches ::1.
            foreach (var name in license.Cert.GetSubjectAlternativeNames(SanType.IPAddress))
            {
                IPAddress sanAddress;
                if (IPAddress.TryParse(name, out sanAddress))
                {
                    if (sanAddress.Equals(address))
                        return;
                }
            }
            // An IP mismatch raises the same exception type as a DNS mismatch.
            throw new DnsClaimValidationException(license.Cert);
        }
    }
}
