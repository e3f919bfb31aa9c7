/*
 * Marks a property or field with one maximum length, and AllowMultiple is false, so only one is
 * allowed per member.
 */
using System;

namespace QuataTro.CyleTia.Api
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class MaxLengthAttribute : Attribute
	{
		public int MaxLength
		{
			get;
			private set;
		}
		public MaxLengthAttribute(int maxLength)
		{
			MaxLength = maxLength;
		}
	}
}
