/*
 * Describes a partner service host as a data contract, and
 * ServerConfigurationEntity.EnterprisePartners holds an array of these.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.DirectoryServices;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.Management;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

namespace QuataTro.CyleTia.Api.Entity
{
	[DataContract]
	public class ServiceHostEntity
	{
		[DataMember]
		public Guid ServiceHostId
		{
			get;
			set;
		}
		[DataMember]
		public string Name
		{
			get;
			set;
		}
		/// <summary>
		/// Type is carried as a plain long, and nothing here maps it to an enum.
		/// </summary>
		[DataMember]
		public long Type
		{
			get;
			set;
		}
		[DataMember]
		public string PartnerConnection
		{
			get;
			set;
		}
		[DataMember]
		public string Specifics
		{
			get;
			set;
		}
	}
}
