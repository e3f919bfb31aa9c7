using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.DirectoryServices;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ComponentModel;
using System.Management;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace QuataTro.CyleTia.Api.Entity
{
	/// <summary>
	/// DataContractSerializer writes members without Order first, alphabetically. It then writes
	/// the Order 2 group (ClientContextManagement, PatientIdConformance, PatientIdConformanceFlags)
	/// alphabetically, and PatientIdFormat last at Order 3. A new member's Order decides where its
	/// element sits in this sequence.
	/// </summary>
	[DataContract]
	public class ServerConfigurationEntity
	{
		public ServerConfigurationEntity()
		{
		}

		/// <summary>
		/// This runs before members are read, so 14 stays when the payload has no
		/// WorklistSearchMaxDays element. The constructor does not set it, so a locally created
		/// instance starts at 0.
		/// </summary>
		[OnDeserializing]
		private void BeforeDeserialization(StreamingContext ctx)
		{
			this.WorklistSearchMaxDays = 14;
		}

		[DataMember]
		public Guid ServerId
		{
			get;
			set;
		}
		[DataMember]
		public Version ServerVersion
		{
			get;
			set;
		}
		[DataMember]
		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the port which is used by video server for playback of prerecorded data.
		/// </summary>
		[DataMember]
		public int PlaybackTcpPort
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the port which is used by server for conference purposes.
		/// </summary>
		[DataMember]
		public int ConferenceUdpPort
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the default Windows authentication domain, that the user does not need to supply or client can assume regardless.
		/// </summary>
		/// <value>
		/// Specified Windows authentication domain.
		/// </value>
		[DataMember]
		public string DefaultWindowsDomain
		{
			get;
			set;
		}

		/// <summary>
		/// With EmitDefaultValue false, a value of 0 is not written, so a sender's 0 arrives as 14.
		/// </summary>
		[DataMember(EmitDefaultValue=false)]
		public int WorklistSearchMaxDays
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the person name format.
		/// </summary>
		[DataMember]
		public string PersonNameFormat
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether person names should be displayed in all-caps style.
		/// </summary>
		[DataMember]
		public bool PersonNameAllCaps
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets preferred, optional client UI language.
		/// </summary>
		[DataMember]
		public string ClientUiLanguage
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the client context management.
		/// </summary>
		[DataMember(Order=2)]
		public string ClientContextManagement
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the patient ID conformance.
		/// </summary>
		[DataMember(Order = 2)]
		public string PatientIdConformance
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the patient ID format.
		/// </summary>
		[DataMember(Order = 3)]
		public string PatientIdFormat
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the Patient ID conformance settings flags.
		/// </summary>
		[DataMember(Order=2)]
		public long PatientIdConformanceFlags
		{ 
			get; 
			set; 
		}

		[DataMember]
		public string[] TrustedIssuerCertificates
		{
			get;
			set;
		}

		[DataMember]
		public string SmartCardRemovalPolicy
		{
			get;
			set;
		}

		[DataMember]
		public bool SupportsWindowsAuthentication
		{
			get;
			set;
		}

		[DataMember]
		public bool SupportsAppTokenAuthentication
		{
			get;
			set;
		}

		[DataMember]
		public bool SupportsCyleTiaAuthentication
		{
			get;
			set;
		}

		[DataMember]
		public ServiceHostEntity[] EnterprisePartners
		{
			get;
			set;
		}
	}
}
