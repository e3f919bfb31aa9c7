/*
 * Turns license certificates into typed feature entitlements for two products. Each license class
 * either loads its certificate by application name and version, or wraps a supplied certificate
 * after checking that its application name matches. It then reads numeric and string certificate
 * extensions by OID through base-class helpers and passes the raw values to small module classes.
 * Those modules decode a bit field once, in their constructors, into read-only flags or counts, so
 * every value is fixed once the license object exists.
 */
using System;

namespace CyleTia.License
{
    /// <summary>
    /// License for the controller product; both constructors fill the same read-only fields from
    /// the same extensions and differ only in how the certificate is obtained.
    /// </summary>
    internal sealed class CyleTiaControllerLicense : BaseLicense
    {
        public readonly int LicensedChannels;
        public readonly int Licensed4K;
        public readonly AvrModule AvrModule;
        public readonly RoomLightModule RoomLightModule;
        public readonly string CommonName = "CyleTia R4 Controller";

        public CyleTiaControllerLicense(Version appVersion) : base("CyleTiaController", appVersion)
        {
            // Runs before the reads below, which all take their data from Cert.
            LoadLicense();

            // A missing extension counts as 0, so a certificate without it grants no 4K channels.
            Licensed4K = (int) (GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.402") ?? 0);
            // The total adds the 4K channels to the base count: a base value of 8 and a 4K value
            // of 2 give 10 licensed channels.
            LicensedChannels = (int) (GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.401") ?? 0) + Licensed4K;
            AvrModule = new AvrModule(GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.410") ?? 0L, GetExtensionValue(Cert, "1.3.6.1.4.1.29228.411") ?? "");
            RoomLightModule = new RoomLightModule(GetExtensionValue(Cert, "1.3.6.1.4.1.29228.420") ?? "");
        }

        public CyleTiaControllerLicense(
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert) : base(cert)
        {
            // Rejects a certificate issued for another application before any extension is parsed,
            // so a server certificate cannot produce a controller license.
            if (AppName != "CyleTiaController")
                throw new Exception("This license is not valid for the CyleTia Controller product");

            Licensed4K = (int) (GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.402") ?? 0);
            LicensedChannels = (int) (GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.401") ?? 0) + Licensed4K;
            AvrModule = new AvrModule(GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.410") ?? 0L, GetExtensionValue(Cert, "1.3.6.1.4.1.29228.411") ?? "");
            RoomLightModule = new RoomLightModule(GetExtensionValue(Cert, "1.3.6.1.4.1.29228.420") ?? "");
        }
    }

    /// <summary>
    /// Server counterpart of the controller license, holding per-module entitlements that are each
    /// decoded from a separate extension.
    /// </summary>
    internal sealed class CyleTiaServerLicense : BaseLicense
    {
        public readonly int? ConcurrentClientRestriction;
        public readonly WorkflowModule WorkflowModule;
        public readonly ImportExportModule ImportExportModule;
        public readonly MobileServicesModule MobileServicesModule;
        public readonly EnterpriseModule EnterpriseModule;
        public readonly ClientOptionsModule ClientOptionsModule;
        public readonly string CommonName = "CyleTia R4 Server";

        public CyleTiaServerLicense(Version appVersion) : base("CyleTiaServer", appVersion)
        {
            LoadLicense();

            // The nullable cast keeps an absent extension as null, unlike the module values below,
            // so callers can tell "no restriction" apart from a limit of 0.
            ConcurrentClientRestriction = (int?) GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.101");
            // One local is reused for each module's extension; a missing extension becomes 0,
            // which turns off every flag of that module.
            var value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.500");
            WorkflowModule = new WorkflowModule(value ?? 0);
            value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.503");
            ImportExportModule = new ImportExportModule(value ?? 0);
            value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.502");
            MobileServicesModule = new MobileServicesModule(value ?? 0);
            value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.501");
            EnterpriseModule = new EnterpriseModule(value ?? 0);
            value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.105");
            ClientOptionsModule = new ClientOptionsModule(value ?? 0);
        }

        public CyleTiaServerLicense(
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert) : base(cert)
        {
            // Same application-name check as the controller license, this time for the server
            // name.
            if (AppName != "CyleTiaServer")
                throw new Exception("This license is not valid for the CyleTia Server product");

            ConcurrentClientRestriction = (int?) GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.101");
            var value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.500");
            WorkflowModule = new WorkflowModule(value ?? 0);
            value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.503");
            ImportExportModule = new ImportExportModule(value ?? 0);
            value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.502");
            MobileServicesModule = new MobileServicesModule(value ?? 0);
            value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.501");
            EnterpriseModule = new EnterpriseModule(value ?? 0);
            value = GetExtensionValueAsLong(Cert, "1.3.6.1.4.1.29228.105");
            ClientOptionsModule = new ClientOptionsModule(value ?? 0);
        }
    }

    /// <summary>
    /// Decodes the import/export bit field: single bits for DICOM export and import, and an 8-bit
    /// count held in bits 16 to 23.
    /// </summary>
    internal sealed class ImportExportModule
    {
        internal const long EXPORT_DICOM = 0x000010;
        internal const long IMPORT_DICOM = 0x001000;
        private const long MODALITY_RECEIVE_MIN = 0x200000; // bit 21
        private const long MODALITY_RECEIVE_MAX = 0x40000000; // bit 30

        public readonly bool DicomExport;
        public readonly bool DicomImport;
        public readonly int DicomModalityReceive;

        public ImportExportModule(long oidValue)
        {
            DicomExport = (oidValue & EXPORT_DICOM) != 0L;
            DicomImport = (oidValue & IMPORT_DICOM) != 0L;
            // Shifts the third byte down. For 0x051010, export (0x10) and import (0x1000) are both
            // set, and the count is (0x051010 >> 16) & 0xff = 5.
            DicomModalityReceive = (int) ((oidValue >> 16) & 0xff);
        }
    }

    internal sealed class EnterpriseModule
    {
        internal const long PARTNER_SERVICES = 0x000010;
        internal const long ATNA_LOGGING = 0x000020;

        public readonly bool PartnerServices;
        public readonly bool AtnaLogging;

        public EnterpriseModule(long oidValue)
        {
            // Each mask is a single bit, so comparing with the mask gives the same result as
            // testing for non-zero: 0x30 sets both flags, while 0x20 sets only AtnaLogging.
            PartnerServices = (oidValue & PARTNER_SERVICES) == PARTNER_SERVICES;
            AtnaLogging = (oidValue & ATNA_LOGGING) == ATNA_LOGGING;
        }
    }

    internal sealed class WorkflowModule
    {
        internal const long WORKFLOW_DICOM_MWL = 0x000010;
        internal const long WORKFLOW_PROVISIO = 0x000020;
        internal const long WORKFLOW_IAN = 0x000100;
        internal const long WORKFLOW_PDQ = 0x000400;

        public readonly bool DicomModalityWorklist;
        public readonly bool ImageAvailabilityNotification;
        public readonly bool PatientDemographicQuery;
        public readonly bool ProvisioIntegration;

        /// <summary>
        /// Reads four independent bits; other bits of the value are ignored and the order of the
        /// assignments does not matter.
        /// </summary>
        public WorkflowModule(long oidValue)
        {
            DicomModalityWorklist = (oidValue & WORKFLOW_DICOM_MWL) != 0L;
            ImageAvailabilityNotification = (oidValue & WORKFLOW_IAN) != 0L;
            PatientDemographicQuery = (oidValue & WORKFLOW_PDQ) != 0L;
            ProvisioIntegration = (oidValue & WORKFLOW_PROVISIO) != 0L;
        }
    }
}
