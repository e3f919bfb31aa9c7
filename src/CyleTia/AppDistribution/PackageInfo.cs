using System;
using System.Runtime.Serialization;

namespace CyleTia.AppDistribution
{
	/// <summary>
	/// Describes one client app package that the server offers.
	/// </summary>
	[DataContract(Namespace = "http://contracts.imaging.example/2018/03/")]
	public class PackageInfo
	{
		[DataMember]
		public string Filename { get; set; }

		[DataMember]
		public string Sha1Checksum { get; set; }

		[DataMember]
		public Version AppVersion { get; set; }

		[DataMember]
		public Version MinOsVersion { get; set; }

		[DataMember]
		public bool Requires64bitOs { get; set; }
	}
}
