/*
 * Xunit tests for loader support code: server host strings, the client identity XML, DateTimeUtc,
 * IP endpoint parsing and server certificate checks, licence modules read from certificate
 * extensions, unwrapping of service faults, and signed application packages. TestCertificates
 * builds throwaway certificates with Mono.Security, so no stored keys are needed. MakeCA
 * self-signs an authority, Make signs a certificate with a given issuer key, and Text wraps a
 * string as a certificate extension. The certificate tests build their chains from these.
 * AppPackageTests gives each test its own temporary directory and deletes it in Dispose.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CyleTia.Api.Entity;
using CyleTia.AppDistribution;
using CyleTia.Client.Loader.Internal;
using CyleTia.License;
using CyleTia.RestClient;
using QuataTro.CyleTia.Api;
using Xunit;
using MX = Mono.Security.X509;

namespace CyleTia.Tests
{
    /// <summary>Certificates the tests make themselves; none of them is a licence.</summary>
    public static class TestCertificates
    {
        /// <summary>
        /// The serial is a new GUID's bytes, so each certificate differs. Validity starts a day
        /// back and ends 30 days ahead, so the certificate is valid when the test runs. The issuer
        /// name and issuerKey must belong together for the chain to build; passing the subject's
        /// own key as issuerKey makes it self-signed.
        /// </summary>
        public static X509Certificate2 Make(string subject, RSA key, string issuer, RSA issuerKey, params MX.X509Extension[] extensions)
        {
            var builder = new MX.X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(), SubjectName = subject, IssuerName = issuer, SubjectPublicKey = key,
                NotBefore = DateTime.UtcNow.AddDays(-1), NotAfter = DateTime.UtcNow.AddDays(30), Hash = "SHA256"
            };
            foreach (var extension in extensions)
                builder.Extensions.Add(extension);
            // Sign returns the encoded certificate, which is loaded without a private key; callers
            // keep the RSA key themselves.
            return new X509Certificate2(builder.Sign(issuerKey));
        }

        /// <summary>
        /// Subject and issuer are the same name and the same key signs, giving a self-signed
        /// certificate marked as an authority; the key is handed out for signing other
        /// certificates.
        /// </summary>
        public static X509Certificate2 MakeCA(string name, out RSA key)
        {
            key = RSA.Create();
            return Make("CN=" + name, key, "CN=" + name, key, new MX.Extensions.BasicConstraintsExtension { CertificateAuthority = true });
        }

        /// <summary>
        /// The extension is a SEQUENCE (0x30) holding the OID and an OCTET STRING (0x04). The octet
        /// string contains the DER UTF8String (0x0C) of the value, which is the shape the licence
        /// readers take values from.
        /// </summary>
        public static MX.X509Extension Text(string oid, string value)
        {
            var sequence = new Mono.Security.ASN1(0x30);
            sequence.Add(Mono.Security.ASN1Convert.FromOid(oid));
            sequence.Add(new Mono.Security.ASN1(0x04, new Mono.Security.ASN1(0x0C, Encoding.UTF8.GetBytes(value)).GetBytes()));
            return new MX.X509Extension(sequence);
        }
    }

    public class ServerHostInfoTests
    {
        [Fact]
        public void ParsesSerializesAndCompares()
        {
            // The scheme before "://" is dropped, the host keeps its letter case, and the text
            // after "|" becomes the description.
            var info = new ServerHostInfo("https://Video.example:8443|Main server");
            Assert.Equal("Video.example", info.HostName);
            Assert.Equal(8443, info.Port);
            Assert.Equal("Video.example:8443", info.HostAndPort);
            // ToString gives the description when there is one, otherwise the host.
            Assert.Equal("Main server", info.ToString());
            Assert.Equal("Video.example:8443|Main server", info.Serialize());
            // Serialize and the constructor round-trip. Equality ignores host case and counts a
            // missing port as 443, so it differs from an explicit 8443.
            Assert.Equal(info, new ServerHostInfo(info.Serialize()));
            Assert.Equal(new ServerHostInfo("video.example"), new ServerHostInfo("VIDEO.example:443"));
            Assert.NotEqual(new ServerHostInfo("video.example"), new ServerHostInfo("video.example:8443"));
        }

        [Fact]
        public void DropsDefaultPortsAndEmptyDescriptions()
        {
            // Ports 443 and 6400 are stored as null; setting HostAndPort applies the same rule,
            // and a non-numeric port there throws.
            Assert.Null(new ServerHostInfo("a:443").Port);
            Assert.Null(new ServerHostInfo("a:6400").Port);
            // An empty description after "|" becomes null, yet Serialize still writes the trailing
            // "|".
            var info = new ServerHostInfo("a|");
            Assert.Null(info.Description);
            Assert.Equal("a", info.ToString());
            Assert.Equal("a|", info.Serialize());
            info.HostAndPort = "b:6400";
            Assert.Equal("b", info.HostAndPort);
            Assert.Throws<ArgumentException>(() => info.HostAndPort = "b:port");
        }

        [Fact]
        public void TryParseRefusesWhatIsNoHost()
        {
            // TryParse keeps other ports, such as 80, and returns false for null or a non-numeric
            // port instead of throwing.
            Assert.True(ServerHostInfo.TryParse("host:80", out var info) && info.Port == 80);
            Assert.False(ServerHostInfo.TryParse(null, out info));
            Assert.False(ServerHostInfo.TryParse("host:port", out info));
            // The two-argument constructor keeps the host text as given, space included.
            Assert.Equal("host name", new ServerHostInfo("host name", "").HostName);
        }
    }

    public class ClientComputerIdentityTests
    {
        [Fact]
        public void RoundTripsThroughXml()
        {
            // Create takes ComputerName from Dns.GetHostName.
            var identity = ClientComputerIdentity.Create();
            Assert.Equal(Dns.GetHostName(), identity.ComputerName);
            // ToXml and FromXml carry all three fields across unchanged.
            var copy = ClientComputerIdentity.FromXml(new ClientComputerIdentity { ClientInstallationId = "id", ComputerSid = "S-1", ComputerName = "pc" }.ToXml());
            Assert.Equal(new[] { "id", "S-1", "pc" }, new[] { copy.ClientInstallationId, copy.ComputerSid, copy.ComputerName });
        }

        [Fact]
        public void RefusesOtherDocuments()
        {
            const string ns = "http://contracts.imaging.example/2018/03/";
            // A root element other than ClientComputerIdentity in the contract namespace makes
            // FromXml throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ClientComputerIdentity.FromXml("<Other xmlns=\"" + ns + "\"/>"));
            Assert.Throws<NullReferenceException>(() => ClientComputerIdentity.FromXml(
                "<ClientComputerIdentity xmlns=\"" + ns + "\"><Id>1</Id><Name>pc</Name></ClientComputerIdentity>"));
        }
    }

    public class DateTimeUtcTests
    {
        /// <summary>
        /// XmlSerializer needs a public type with public members, hence a public nested class with
        /// a field.
        /// </summary>
        public class Holder { public DateTimeUtc When; }

        [Fact]
        public void ConvertsComparesAndSerializes()
        {
            // The explicit cast accepts only UTC-kind values; a Local-kind value throws
            // ArgumentException, as RequiresUtc shows.
            var day = (DateTimeUtc)new DateTime(2024, 5, 12, 0, 0, 0, DateTimeKind.Utc);
            var later = day.Add(TimeSpan.FromHours(1));
            Assert.True(later > day && day <= later && later != day);
            Assert.Equal(TimeSpan.FromHours(1), later - day);
            Assert.Equal(new DateTime(2024, 5, 12, 1, 0, 0, DateTimeKind.Utc), (DateTime)later);
            // Equals with a DateTime checks the kind as well as the ticks: the same ticks with
            // Local kind compare unequal.
            Assert.True(later.Equals(new DateTime(2024, 5, 12, 1, 0, 0, DateTimeKind.Utc)));
            Assert.False(later.Equals(new DateTime(2024, 5, 12, 1, 0, 0, DateTimeKind.Local)));
            // As asserted, IsEmpty still holds for MinValue plus one hour, not only for MinValue
            // itself.
            Assert.True(DateTimeUtc.MinValue.Add(TimeSpan.FromHours(1)).IsEmpty);

            var serializer = new XmlSerializer(typeof(Holder));
            var text = new StringWriter();
            serializer.Serialize(text, new Holder { When = day });
            // In XML a value is written as its tick count, and an empty element reads back as an
            // empty value.
            Assert.Contains("<When>" + day.Ticks + "</When>", text.ToString());
            Assert.Equal(day, ((Holder)serializer.Deserialize(new StringReader(text.ToString()))).When);
            Assert.True(((Holder)serializer.Deserialize(new StringReader("<Holder><When /></Holder>"))).When.IsEmpty);
        }

        [Fact]
        public void RequiresUtc()
        {
            Assert.Throws<ArgumentException>(() => (DateTimeUtc)new DateTime(2024, 5, 12, 0, 0, 0, DateTimeKind.Local));
            // Comparing with a local DateTime throws rather than converting it.
            Assert.Throws<ArgumentException>(() => DateTimeUtc.Now().CompareTo(DateTime.Now));
        }
    }

    public class ServerIdentityTests
    {
        [Fact]
        public void ParsesAddressesWithAndWithoutPorts()
        {
            // An IPv4 address with a port parses, as does bracketed IPv6 with a port; bare IPv6
            // gets port 0. An unclosed bracket, bracketed IPv4 and a host name are refused.
            Assert.True(IpAddressHelper.TryParse("127.0.0.1:4443", out var ep) && ep.Port == 4443 && ep.Address.Equals(IPAddress.Loopback));
            Assert.True(IpAddressHelper.TryParse("[::1]:443", out ep) && ep.Port == 443 && ep.Address.Equals(IPAddress.IPv6Loopback));
            Assert.True(IpAddressHelper.TryParse("::1", out ep) && ep.Port == 0);
            Assert.False(IpAddressHelper.TryParse("[::1", out ep));
            Assert.False(IpAddressHelper.TryParse("[127.0.0.1]:80", out ep));
            Assert.False(IpAddressHelper.TryParse("host.example", out ep));
            // The name localhost matches in any letter case and with a port, as does the IPv6
            // loopback; other names do not.
            Assert.True(IpAddressHelper.IsLocalHost("LocalHost:443") && IpAddressHelper.IsLocalHost("[::1]:443"));
            Assert.False(IpAddressHelper.IsLocalHost("host.example"));
        }

        [Fact]
        public void ReadsTheSubjectAlternativeNames()
        {
            // A test authority signs a server certificate whose alternative names hold one DNS
            // name and one IP address.
            var ca = TestCertificates.MakeCA("Test CA", out var caKey);
            var san = new MX.Extensions.SubjectAltNameExtension(null, new[] { "server.example" }, new[] { "127.0.0.1" }, null);
            var cert = TestCertificates.Make("CN=server", RSA.Create(), "CN=Test CA", caKey, san);
            // The SanType argument filters the entries, and Any returns both.
            Assert.Equal(new[] { "server.example" }, cert.GetSubjectAlternativeNames(SanType.DNS));
            Assert.Equal(new[] { "127.0.0.1" }, cert.GetSubjectAlternativeNames(SanType.IPAddress));
            Assert.Equal(2, cert.GetSubjectAlternativeNames(SanType.Any).Count());
        }

        [Fact]
        public void RefusesACertificateThatIsNoServerLicence()
        {
            var ca = TestCertificates.MakeCA("Test CA", out var caKey);
            var san = new MX.Extensions.SubjectAltNameExtension(null, new[] { "server.example" }, null, null);
            var cert = TestCertificates.Make("CN=server", RSA.Create(), "CN=Test CA", caKey, san);
            // The certificate names the right host but comes from the test authority, so Validate
            // throws with "not issued" in its message. The static LastException keeps that same
            // exception instance.
            var validator = new ServerIdentityValidator("server.example:443");
            var thrown = Assert.ThrowsAny<Exception>(() => validator.Validate(cert));
            Assert.Same(thrown, ServerIdentityValidator.LastException);
            Assert.Contains("not issued", thrown.Message);
        }
    }

    public class LicenceTests
    {
        [Fact]
        public void ModulesReadTheirFlagsFromExtensionValues()
        {
            var ca = TestCertificates.MakeCA("Test CA", out var caKey);
            // Two extensions hold decimal numbers built from hex constants and one holds plain
            // text. The module tests read their flags from these values.
            var cert = TestCertificates.Make("CN=features", RSA.Create(), "CN=Test CA", caKey,
                TestCertificates.Text(CyleTiaOid.ServerWorkflow, (0x10 | 0x400).ToString()),
                TestCertificates.Text(CyleTiaOid.ServerImportExport, 0x031010.ToString()),
                TestCertificates.Text(CyleTiaOid.ControllerLightControl, "dali"));
            // GetExtensionValueAsLong returns null when it has nothing to give, and "?? 0" then
            // yields a module with nothing enabled.
            var workflow = new WorkflowModule(BaseLicense.GetExtensionValueAsLong(cert, CyleTiaOid.ServerWorkflow) ?? 0);
            Assert.True(workflow.DicomModalityWorklist && workflow.PatientDemographicQuery);
            Assert.False(workflow.ProvisioIntegration || workflow.ImageAvailabilityNotification);
            var importExport = new ImportExportModule(BaseLicense.GetExtensionValueAsLong(cert, CyleTiaOid.ServerImportExport) ?? 0);
            Assert.True(importExport.DicomExport && importExport.DicomImport);
            // DicomModalityReceive is a number taken from the value, 3 here, not a flag.
            Assert.Equal(3, importExport.DicomModalityReceive);
            Assert.Equal("dali", BaseLicense.GetExtensionValue(cert, CyleTiaOid.ControllerLightControl));
            // Null comes back both for an OID the certificate lacks and for a value that is not
            // numeric, while GetExtensionValue still returns the raw text.
            Assert.Null(BaseLicense.GetExtensionValueAsLong(cert, CyleTiaOid.ServerMobileServices));
            Assert.Null(BaseLicense.GetExtensionValueAsLong(cert, CyleTiaOid.ControllerLightControl));
        }

        [Fact]
        public void ModuleBitMasks()
        {
            // As asserted, 0x30 turns on both enterprise flags and 0x0F, which shares no bit with
            // 0x30, leaves PartnerServices off. MobileServices needs 0x10, not 0x20.
            Assert.True(new EnterpriseModule(0x30).PartnerServices && new EnterpriseModule(0x30).AtnaLogging);
            Assert.False(new EnterpriseModule(0x0F).PartnerServices);
            Assert.True(new MobileServicesModule(0x10).MobileServices);
            Assert.False(new MobileServicesModule(0x20).MobileServices);
            Assert.True(new AvrModule(1, "").NativeAvr);
            Assert.False(new RoomLightModule("").LightControl);
        }

        [Fact]
        public void RefusesCertificatesTheAuthorityDidNotIssue()
        {
            var ca = TestCertificates.MakeCA("Test CA", out var caKey);
            var cert = TestCertificates.Make("CN=server", RSA.Create(), "CN=Test CA", caKey);
            // Assert.Throws needs exactly Exception, so these constructors throw the base type.
            // Both reject a certificate from the test authority, and the Version overload throws
            // in this setting too.
            Assert.Throws<Exception>(() => new CyleTiaServerLicense(cert));
            Assert.Throws<Exception>(() => new CyleTiaControllerLicense(cert));
            Assert.Throws<Exception>(() => new CyleTiaServerLicense(new Version(4, 5)));
        }
    }

    public class ErrorHandlerTests
    {
        /// <summary>
        /// DataContractSerializer expects the elements in alphabetical order by default, which is
        /// why ErrorCode, InternalDescription and Message come in that order.
        /// </summary>
        static ExceptionMessage Detail(int code, string description, string message)
        {
            var xml = "<ExceptionMessage xmlns=\"http://schemas.datacontract.org/2004/07/QuataTro.CyleTia.Api\">" +
                      $"<ErrorCode>{code}</ErrorCode><InternalDescription>{description}</InternalDescription><Message>{message}</Message></ExceptionMessage>";
            return (ExceptionMessage)new DataContractSerializer(typeof(ExceptionMessage)).ReadObject(XmlReader.Create(new StringReader(xml)));
        }

        [Fact]
        public void FindsTheFaultInTheExceptionChain()
        {
            var typed = new FaultException<ExceptionMessage>(Detail(42, "no licence", "The server has no licence"));
            // ErrorHandler looks through the inner exceptions, here an AggregateException around a
            // plain Exception, to the typed fault and takes the code, description and message from
            // its detail. Exception stays the outermost exception.
            var error = new ErrorHandler(new AggregateException(new Exception("outer", typed)));
            Assert.Equal(42, error.ErrorCode);
            Assert.Equal("no licence", error.InternalDescription);
            Assert.Equal("The server has no licence", error.Message);
            Assert.Equal("outer", error.Exception.Message);

            // For an untyped fault the numeric code is read from the subcode name "17", the
            // description from the code name, and the message from the reason.
            var coded = new FaultException(new FaultReason("Busy"), new FaultCode("Receiver", new FaultCode("17")));
            error = new ErrorHandler(new Exception("wrapped", coded));
            Assert.Equal(17, error.ErrorCode);
            Assert.Equal("Receiver", error.InternalDescription);
            Assert.Equal("Busy", error.Message);
        }

        [Fact]
        public void APlainExceptionIsError1000WithADetailedReport()
        {
            // With no fault in the chain the code is 1000 and the message is the outer one. The
            // report contains the header, the inner exception's type and a "Message =" property
            // line.
            var error = new ErrorHandler(new InvalidOperationException("Broken", new IOException("Disk")));
            Assert.Equal(1000, error.ErrorCode);
            Assert.Equal("Broken", error.Message);
            var report = error.GetDetailedErrorInfo();
            Assert.Contains("Error 1000: Broken", report);
            Assert.Contains("System.IO.IOException:", report);
            Assert.Contains("Message = Broken", report);
        }
    }

    public class AppPackageTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a fresh instance for each test and calls Dispose after it, so no package
        /// files carry over between tests.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "cyletia-pak-" + Guid.NewGuid().ToString("N"));

        public AppPackageTests() => Directory.CreateDirectory(_dir);
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>Writes a package as the server side makes them: files, signer certificate and signature over the manifest.</summary>
        string MakePackage(X509Certificate2 signer, RSA signerKey, string tamperedFile = null)
        {
            var files = new[] { Tuple.Create("CyleTia.R4.exe", "exe"), Tuple.Create("lib/client.dll", "dll") };
            // The manifest lists the entries sorted ordinally by name, one "name:base64 SHA-256"
            // line each, joined with "\n"; the signature covers its UTF-8 bytes. The hashes come
            // from the intended content, so writing "changed" into tamperedFile leaves an entry
            // that no longer matches its signed hash.
            var manifest = string.Join("\n", files.OrderBy(f => f.Item1, StringComparer.Ordinal).Select(f =>
                f.Item1 + ":" + Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(f.Item2)))));
            var path = Path.Combine(_dir, Guid.NewGuid() + ".pak");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var file in files)
                    Write(zip, file.Item1, Encoding.UTF8.GetBytes(file.Item1 == tamperedFile ? "changed" : file.Item2));
                // The signer's encoded certificate and a PKCS#1 SHA-256 signature go under the
                // entry names AppPackage reads.
                Write(zip, AppPackage.CertificateEntry, signer.RawData);
                Write(zip, AppPackage.SignatureEntry, signerKey.SignData(Encoding.UTF8.GetBytes(manifest), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
            return path;
        }

        static void Write(ZipArchive zip, string name, byte[] content)
        {
            // Disposing each entry stream before creating the next is required, because a
            // ZipArchive in Create mode allows only one open entry at a time.
            using (var stream = zip.CreateEntry(name).Open())
                stream.Write(content, 0, content.Length);
        }

        [Fact]
        public void VerifiesAndUnpacksAPackageSignedUnderTheCA()
        {
            var ca = TestCertificates.MakeCA("Test CA", out var caKey);
            var signerKey = RSA.Create();
            // The chain is test authority to packager; the signature is checked before extraction.
            var path = MakePackage(TestCertificates.Make("CN=Packager", signerKey, "CN=Test CA", caKey), signerKey);
            var target = Path.Combine(_dir, "client");
            using (var package = new AppPackage(path, false))
            {
                package.VerifySignature(ca);
                package.ExtractAllAsync(target).Wait();
            }
            // The "lib" folder is recreated from the entry path, and the signature entry is not
            // extracted with the files.
            Assert.Equal("exe", File.ReadAllText(Path.Combine(target, "CyleTia.R4.exe")));
            Assert.Equal("dll", File.ReadAllText(Path.Combine(target, "lib", "client.dll")));
            Assert.False(File.Exists(Path.Combine(target, AppPackage.SignatureEntry)));
        }

        [Fact]
        public void RefusesOtherCAsAlteredAndUnsignedPackages()
        {
            var ca = TestCertificates.MakeCA("Test CA", out var caKey);
            var other = TestCertificates.MakeCA("Other CA", out var otherKey);
            var signerKey = RSA.Create();
            var signer = TestCertificates.Make("CN=Packager", signerKey, "CN=Test CA", caKey);
            using (var package = new AppPackage(MakePackage(signer, signerKey), false))
            {
                // The signer is sound, but its chain does not lead to the other authority or to
                // AuthorityCert.CACertificate, so both calls throw SecurityException.
                Assert.Throws<SecurityException>(() => package.VerifySignature(other));
                Assert.Throws<SecurityException>(() => package.VerifySignature(AuthorityCert.CACertificate));
            }
            // The signature is valid over the original manifest, but one entry's content no longer
            // matches its hash.
            using (var package = new AppPackage(MakePackage(signer, signerKey, "lib/client.dll"), false))
                Assert.Throws<SecurityException>(() => package.VerifySignature(ca));
            // A package without certificate and signature entries is refused.
            var unsigned = Path.Combine(_dir, "unsigned.pak");
            using (var zip = ZipFile.Open(unsigned, ZipArchiveMode.Create))
                Write(zip, "CyleTia.R4.exe", new byte[1]);
            using (var package = new AppPackage(unsigned, false))
                Assert.Throws<SecurityException>(() => package.VerifySignature(ca));
        }
    }
}
