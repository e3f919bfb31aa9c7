/*
 * Identifies the client machine by an installation id read from the registry, the machine's
 * account-domain SID and the DNS host name, and turns these three values into namespaced XML and
 * back. Create gathers the three values. ToXml and FromXml must agree on the element names Id, Sid
 * and Name under a ClientComputerIdentity root in the contract namespace. Lookups that fail give
 * null or an empty string instead of throwing.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Microsoft.Win32;

namespace CyleTia.Api.Entity
{
    [DataContract(Namespace = "http://contracts.imaging.example/2018/03/")]
    public class ClientComputerIdentity
    {
        [DataMember]
        public string ClientInstallationId { get; set; }

        [DataMember]
        public string ComputerSid { get; set; }

        [DataMember]
        public string ComputerName { get; set; }

        /// <summary>
        /// Null properties become empty elements, so a round trip through FromXml returns "" rather
        /// than null for them.
        /// </summary>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            const string ns = "http://contracts.imaging.example/2018/03/";
            var root = doc.AppendChild(doc.CreateElement("ClientComputerIdentity", ns));

            root.AppendChild(doc.CreateElement("Id", ns)).InnerText = ClientInstallationId;
            root.AppendChild(doc.CreateElement("Sid", ns)).InnerText = ComputerSid;
            root.AppendChild(doc.CreateElement("Name", ns)).InnerText = ComputerName;
            return doc.OuterXml;
        }

        public static ClientComputerIdentity FromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // Clearing the resolver stops LoadXml from fetching external DTDs or entities that the
            // input refers to.
            doc.XmlResolver = null;
            var identity = new ClientComputerIdentity();
            doc.LoadXml(xml);

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("dn", "http://contracts.imaging.example/2018/03/");

            var root = doc.SelectSingleNode("dn:ClientComputerIdentity", ns);
            if (root == null)
                throw new InvalidOperationException("Cannot deserialize XML document");

            // Each child element must exist: a missing one makes SelectSingleNode return null, and
            // the InnerText access then throws.
            identity.ClientInstallationId = root.SelectSingleNode("dn:Id", ns).InnerText;
            identity.ComputerSid          = root.SelectSingleNode("dn:Sid", ns).InnerText;
            identity.ComputerName         = root.SelectSingleNode("dn:Name", ns).InnerText;
            return identity;
        }

        public static ClientComputerIdentity Create()
        {
            return new ClientComputerIdentity()
            {
                ClientInstallationId    = GetClientInstallationId(),
                ComputerSid             = GetComputerSid(),
                ComputerName            = Dns.GetHostName()
            };
        }

        private static string GetClientInstallationId()
        {
            try
            {
                // The view is chosen from the OS rather than the process, so a 32-bit process
                // reads the 64-bit hive instead of the redirected one.
                var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using var reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var key = reg.OpenSubKey(@"Software\QuataTro\CyleTia");
                // A missing key, a missing value or a non-string value all give null, as does any
                // exception.
                return key?.GetValue("InstallationId") as string;
            }
            catch
            {
                return null;
            }
        }

        private static string GetComputerSid()
        {
            try
            {
                using var computer = new DirectoryEntry("WinNT://" + Environment.MachineName + ",Computer");
                using var account = computer.Children.Cast<DirectoryEntry>().First();
                // Only the first child of the computer entry is read. AccountDomainSid drops its
                // relative id, leaving the SID that the machine's local accounts share, and any
                // failure gives an empty string.
                return new System.Security.Principal.SecurityIdentifier((byte[])account.InvokeGet("objectSID"), 0).AccountDomainSid.Value;
            }
            catch
            {
                return "";
            }
        }
    }
}
