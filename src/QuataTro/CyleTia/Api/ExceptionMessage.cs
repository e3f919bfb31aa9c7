/*
 * Defines error payloads as data contracts: ExceptionMessage carries a code, descriptions, a time,
 * the application's name and version, and name/value ErrorProperty pairs.
 */
using System;
using System.Runtime.Serialization;

namespace QuataTro.CyleTia.Api
{
	[DataContract]
	public class ExceptionMessage
	{
		/// <summary>
		/// Private setters keep these read-only to callers, while DataContractSerializer can still
		/// fill them during deserialization.
		/// </summary>
		[DataMember]
		public int ErrorCode
		{
			get;
			private set;
		}
		[DataMember]
		public string InternalDescription
		{
			get;
			private set;
		}
		[DataMember]
		public string ExceptionInfo
		{
			get;
			private set;
		}
		[DataMember]
		public DateTime Time
		{
			get;
			private set;
		}
		[DataMember]
		public string ApplicationName
		{
			get;
			private set;
		}
		[DataMember]
		public Version ApplicationVersion
		{
			get;
			private set;
		}
		[DataMember]
		public string Message
		{
			get;
			private set;
		}
		[DataMember]
		public ErrorProperty[] Properties
		{
			get;
			private set;
		}
	}

	/// <summary>
	/// Unlike ExceptionMessage, ErrorProperty has public setters, so callers can build entries
	/// directly.
	/// </summary>
	[DataContract]
	public class ErrorProperty
	{
		[DataMember]
		public string Name
		{
			get;
			set;
		}
		[DataMember]
		public string Value
		{
			get;
			set;
		}
	}

}
